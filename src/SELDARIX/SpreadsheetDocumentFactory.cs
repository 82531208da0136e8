/*
 * Picks and connects a spreadsheet generator for reports. Outside Windows only the
 * OpenOffice/LibreOffice (UNO) generator is tried. On Windows, Excel and UNO are tried in the
 * order set by preferExcel, and the second is used when the first cannot be built or connected.
 * The constructors store three delegates, and TryCreate calls them afresh on each call. TryCreate
 * returns the first connected document or null, and reports through out parameters which kind was
 * chosen and the errors met along the way.
 */
using System;
using SpreadsheetWorks;
using SpreadsheetWorks.ExcelReportGenerating;
using SpreadsheetWorks.PythonUnoReportGenerating;

namespace SELDARIX
{
    public sealed class SpreadsheetDocumentFactory : ISpreadsheetDocumentFactory
    {
        /// <summary>
        /// Default for the preferExcel constructor argument, so when no argument is given, Windows
        /// tries Excel first.
        /// </summary>
        private const bool PreferExcel = true;
        private readonly Func<bool> isWindows;
        private readonly Func<ISpreadsheetDocument> openOfficeDocumentFactory;
        private readonly Func<ISpreadsheetDocument> excelDocumentFactory;
        private readonly bool preferExcel;

        /// <summary>
        /// Production wiring: the platform check comes from OperatingSystem.IsWindows, UNO from
        /// PythonUnoSpreadsheetGenerator and Excel from ExcelSpreadsheetGenerator. The other
        /// constructor lets all three be replaced.
        /// </summary>
        public SpreadsheetDocumentFactory()
            : this(
                () => OperatingSystem.IsWindows(),
                () => new PythonUnoSpreadsheetGenerator(),
                () => new ExcelSpreadsheetGenerator())
        {
        }

        public SpreadsheetDocumentFactory(
            Func<bool> isWindows,
            Func<ISpreadsheetDocument> openOfficeDocumentFactory,
            Func<ISpreadsheetDocument> excelDocumentFactory,
            bool preferExcel = PreferExcel)
        {
            // Null delegates are rejected here with ArgumentNullException, so TryCreate can call
            // all three without checks.
            this.isWindows = isWindows ?? throw new ArgumentNullException(nameof(isWindows));
            this.openOfficeDocumentFactory = openOfficeDocumentFactory ?? throw new ArgumentNullException(nameof(openOfficeDocumentFactory));
            this.excelDocumentFactory = excelDocumentFactory ?? throw new ArgumentNullException(nameof(excelDocumentFactory));
            this.preferExcel = preferExcel;
        }

        /// <summary>
        /// On a null return, exception holds the error of the last failed attempt, or a generic
        /// InvalidOperationException if none was reported. unoFallbackException is non-null only
        /// when the UNO-first order fell back to Excel and Excel connected. isUsingOpenOffice is
        /// true only when the UNO document is returned. A constructor throw and a false TryConnect
        /// both count as a failed attempt and move on to the next generator.
        /// </summary>
        public ISpreadsheetDocument? TryCreate(
            out bool isUsingOpenOffice,
            out Exception? exception,
            out Exception? unoFallbackException)
        {
            exception = null;
            unoFallbackException = null;

            // Outside Windows, Excel is never tried; only the UNO generator is built and
            // connected.
            if (!isWindows())
            {
                try
                {
                    ISpreadsheetDocument? document = null;
                    try
                    {
                        document = openOfficeDocumentFactory();
                    }
                    catch (Exception ex)
                    {
                        // The construction error is kept. Because document is null, TryConnect is
                        // skipped below, so this error reaches the caller.
                        exception = ex;
                        document = null;
                    }

                    // TryConnect overwrites exception with its own out value. When it returns
                    // false, the caller sees that connection error, or the generic message below
                    // if the value is null.
                    if (document != null && document.TryConnect(out exception))
                    {
                        isUsingOpenOffice = true;
                        return document;
                    }

                    isUsingOpenOffice = false;
                    exception ??= new InvalidOperationException("Не удалось подключиться к OpenOffice/LibreOffice генератору.");
                    return null;
                }
                catch (Exception ex)
                {
                    isUsingOpenOffice = false;
                    exception = ex;
                    return null;
                }
            }

            try
            {
                // На Windows поддерживаются только два варианта:
                //   1) Excel (через Microsoft Excel COM);
                //   2) OpenOffice/LibreOffice (через UNO).
                // При preferExcel = true (по умолчанию) сначала пробуем Excel и только если он недоступен,
                // то fallback-им на OpenOffice/LibreOffice.
                if (preferExcel)
                {
                    // Excel's error is kept apart from exception so that a later UNO error can
                    // take precedence when both fail.
                    Exception? excelException = null;
                    ISpreadsheetDocument? excelDoc = null;
                    try
                    {
                        excelDoc = excelDocumentFactory();
                    }
                    catch (Exception ex)
                    {
                        excelException = ex;
                    }

                    if (excelDoc != null && excelDoc.TryConnect(out excelException))
                    {
                        isUsingOpenOffice = false;
                        return excelDoc;
                    }

                    ISpreadsheetDocument? openOfficeDoc = null;
                    try
                    {
                        openOfficeDoc = openOfficeDocumentFactory();
                    }
                    catch (Exception ex)
                    {
                        exception = ex;
                    }

                    if (openOfficeDoc != null && openOfficeDoc.TryConnect(out exception))
                    {
                        isUsingOpenOffice = true;
                        return openOfficeDoc;
                    }

                    isUsingOpenOffice = false;
                    // When both fail, the UNO error is reported if there is one, then the Excel
                    // error, then a generic message. For example, if Excel's TryConnect fails with
                    // E1 and the UNO constructor throws E2, exception is E2.
                    exception ??= excelException ?? new InvalidOperationException("Не удалось подключиться ни к Microsoft Excel, ни к OpenOffice/LibreOffice генератору.");
                    return null;
                }

                // OpenOffice/LibreOffice первым (fallback Excel).
                Exception? unoException = null;
                ISpreadsheetDocument? openOfficeFirstDoc = null;
                try
                {
                    openOfficeFirstDoc = openOfficeDocumentFactory();
                }
                catch (Exception ex)
                {
                    unoException = ex;
                }

                if (openOfficeFirstDoc != null && openOfficeFirstDoc.TryConnect(out unoException))
                {
                    isUsingOpenOffice = true;
                    return openOfficeFirstDoc;
                }

                // Recorded before Excel is tried, so that if Excel then connects, the caller still
                // learns why UNO was passed over.
                unoFallbackException = unoException;

                ISpreadsheetDocument? excelFallbackDoc = null;
                try
                {
                    excelFallbackDoc = excelDocumentFactory();
                }
                catch (Exception ex)
                {
                    exception = ex;
                }

                if (excelFallbackDoc != null && excelFallbackDoc.TryConnect(out exception))
                {
                    isUsingOpenOffice = false;
                    return excelFallbackDoc;
                }

                isUsingOpenOffice = false;
                // In this order Excel's error wins over the UNO one; the UNO error is used only
                // when Excel reported none. unoFallbackException is then cleared because no
                // fallback document is returned.
                exception ??= unoFallbackException ?? new InvalidOperationException("Не удалось подключиться ни к OpenOffice/LibreOffice, ни к Microsoft Excel генератору.");
                unoFallbackException = null;
                return null;
            }
            catch (Exception ex)
            {
                // Any exception escaping the attempts above, such as one thrown by a TryConnect,
                // ends the call with null and no fallback error.
                isUsingOpenOffice = false;
                exception = ex;
                unoFallbackException = null;
                return null;
            }
        }
    }
}
