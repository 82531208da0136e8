/*
 * Runs Excel through COM interop to fill in a copy of a template workbook.
 * Connect_And_CreateDocument must run first: it copies the template, starts Excel, opens the copy
 * and sets the three shared fields that ExportToPdf, SaveDocument and CloseDocument use.
 * CloseDocument quits Excel and clears those fields, so after SaveDocument or Dispose the helper
 * needs a new Connect_And_CreateDocument call before further work. TryConnect stands apart: it
 * starts and quits its own Excel instance to test whether one can be created.
 */
using System;
using System.IO;
using System.Threading;

using Excel = Microsoft.Office.Interop.Excel;

using Microsoft.Office.Interop.Excel;

using SELDARIX;

namespace SpreadsheetWorks.ExcelReportGenerating
{
    public class ExcelDocHelper : IDisposable
    {
        /// <summary>
        /// Excel instance, open workbook and active sheet; all three are set by
        /// Connect_And_CreateDocument and set back to null by CloseDocument.
        /// </summary>
        protected Excel._Application m_app;
        protected Excel.Workbook m_workBook;
        protected Excel.Worksheet m_workSheet;
        private readonly IFileSystemService fileSystemService;

        public ExcelDocHelper(IFileSystemService fileSystemService = null)
        {
            // With no service passed in, a SystemFileSystemService is used.
            this.fileSystemService = fileSystemService ?? new SystemFileSystemService();
        }

        public void Connect_And_CreateDocument(string documentFullPath)
        {
            // The template shipped in the application's base directory is copied to the target
            // path, and the workbook is opened from that copy.
            fileSystemService.CopyFile(Path.Combine(AppContext.BaseDirectory, "tempreport.dat"), documentFullPath, true);

            m_app = new Excel.Application();
            m_app.UserControl = true;
            m_workBook = m_app.Workbooks.Open(documentFullPath, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            m_workSheet = m_app.ActiveSheet as Excel.Worksheet;
            // Screen redraw is turned off while the report is filled in.
            m_app.ScreenUpdating = false;

            // Turns off Excel's background error checking and its number-stored-as-text and
            // inconsistent-formula flags.
            m_app.ErrorCheckingOptions.BackgroundChecking = false;
            m_app.ErrorCheckingOptions.NumberAsText = false;
            m_app.ErrorCheckingOptions.InconsistentFormula = false;
        }
        public bool TryConnect(out Exception exception)
        {
            bool res;
            Excel._Application app = null;
            exception = null;

            try
            {
                app = new Excel.Application();
                res = app != null;
            }
            catch (Exception e)
            {
                res = false;
                exception = e;
            }

            try
            {
                if (app != null)
                {
                    // Waits 100 ms before quitting the test instance; errors from Quit are
                    // swallowed, so only a failure to create the instance makes the result false.
                    Thread.Sleep(100);
                    app.Quit();
                }
            }
            catch { }
            app = null;

            GC.Collect();
            GC.Collect();

            return res;
        }

        #region Structure

        public void ExportToPdf(string pdfPath)
        {
            this.m_workBook.ExportAsFixedFormat(
                Microsoft.Office.Interop.Excel.XlFixedFormatType.xlTypePDF,
                pdfPath,
                Microsoft.Office.Interop.Excel.XlFixedFormatQuality.xlQualityStandard,
                Type.Missing,
                false,
                Type.Missing,
                Type.Missing,
                false,
                Type.Missing);
        }

        public void SaveDocument()
        {
            // Saving also closes the workbook and quits Excel.
            m_workBook.Save();
            this.CloseDocument();
        }

        public void CloseDocument()
        {
            // The null checks make a second call, or a call before connecting, do nothing.
            if (m_workBook != null)
                m_workBook.Close(false, "", null);

            if (m_app != null)
                m_app.Quit();

            m_app = null;
            m_workBook = null;
            m_workSheet = null;
        }

        public void Dispose()
        {
            this.CloseDocument();
        }

        #endregion
    }
}
