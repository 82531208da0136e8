// Stand-in for Excel's interop assembly (Microsoft.Office.Interop.Excel, with the MsoTriState of office.dll).
// Excel is a host program and is not rebuilt here: this file declares only the types and members that
// src/SpreadsheetWorks/ExcelReportGenerating names. Creating the Application fails as it does where Excel is
// not installed (the COM class is not registered), so ExcelDocHelper.TryConnect returns false.
// Excel's indexed properties (Range.Address[...], Range.Characters[...]) are written as indexers.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    /// <summary>
    /// Office's own MsoTriState also has msoCTrue, msoTriStateMixed and msoTriStateToggle. This
    /// stub declares only msoTrue and msoFalse, with the same values as Office.
    /// </summary>
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0
    }
}

namespace Microsoft.Office.Interop.Excel
{
    public interface _Application
    {
        bool UserControl { get; set; }
        bool ScreenUpdating { get; set; }
        Workbooks Workbooks { get; }
        object ActiveSheet { get; }
        ErrorCheckingOptions ErrorCheckingOptions { get; }
        double CentimetersToPoints(double Centimeters);
        void Quit();
    }

    /// <summary>
    /// `new Application()` creates the COM class ApplicationClass, as with the real interop assembly.
    /// </summary>
    [ComImport, Guid("000208D5-0000-0000-C000-000000000046"), CoClass(typeof(ApplicationClass))]
    public interface Application : _Application
    {
    }

    /// <summary>
    /// Excel's COM class {00024500-0000-0000-C000-000000000046}: not registered on this machine.
    /// </summary>
    public class ApplicationClass
    {
        /// <summary>
        /// This constructor throws on every call, whether or not Excel is installed. The exception
        /// is a COMException with HRESULT 0x80040154. The real class starts or attaches to Excel's
        /// COM server and returns a working Application.
        /// </summary>
        public ApplicationClass()
        {
            throw new COMException(
                "Retrieving the COM class factory for component with CLSID {00024500-0000-0000-C000-000000000046} failed due to the following error: 80040154 Class not registered (0x80040154 (REGDB_E_CLASSNOTREG)).",
                unchecked((int)0x80040154));
        }
    }

    public interface ErrorCheckingOptions
    {
        bool BackgroundChecking { get; set; }
        bool NumberAsText { get; set; }
        bool InconsistentFormula { get; set; }
    }

    public interface Workbooks
    {
        Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password,
            object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable,
            object Notify, object Converter, object AddToMru, object Local, object CorruptLoad);
    }

    public interface Workbook
    {
        Sheets Worksheets { get; }
        void Save();
        void Close(object SaveChanges, object Filename, object RouteWorkbook);
        void ExportAsFixedFormat(XlFixedFormatType Type, object Filename, object Quality, object IncludeDocProperties,
            object IgnorePrintAreas, object From, object To, object OpenAfterPublish, object FixedFormatExtClassPtr);
    }

    public interface Sheets
    {
        int Count { get; }
        object this[object Index] { get; }
        object Add(object Before, object After, object Count, object Type);
    }

    public interface _Worksheet
    {
        string Name { get; set; }
        PageSetup PageSetup { get; }
        Range Cells { get; }
        Range Columns { get; }
        HPageBreaks HPageBreaks { get; }
        Shapes Shapes { get; }
        void ResetAllPageBreaks();
        Range get_Range(object Cell1, object Cell2);
    }

    public interface Worksheet : _Worksheet
    {
    }

    public interface PageSetup
    {
        double TopMargin { get; set; }
        double BottomMargin { get; set; }
        double LeftMargin { get; set; }
        double RightMargin { get; set; }
        double HeaderMargin { get; set; }
        double FooterMargin { get; set; }
        XlPaperSize PaperSize { get; set; }
        XlPageOrientation Orientation { get; set; }
        object Zoom { get; set; }
        bool PrintHeadings { get; set; }
        bool PrintGridlines { get; set; }
        bool Draft { get; set; }
        string PrintArea { get; set; }
    }

    public interface HPageBreaks
    {
        HPageBreak Add(object Before);
    }

    public interface HPageBreak
    {
    }

    public interface Range
    {
        object this[object RowIndex, object ColumnIndex] { get; set; }
        Address Address { get; }
        Characters Characters { get; }
        Borders Borders { get; }
        Font Font { get; }
        Interior Interior { get; }
        object WrapText { get; set; }
        object HorizontalAlignment { get; set; }
        object VerticalAlignment { get; set; }
        object NumberFormatLocal { get; set; }
        object RowHeight { get; set; }
        object ColumnWidth { get; set; }
        object Height { get; }
        object Width { get; }
        object Merge(object Across);
    }

    /// <summary>
    /// Range.Address[RowAbsolute, ColumnAbsolute, ReferenceStyle, External, RelativeTo].
    /// </summary>
    public interface Address
    {
        string this[object RowAbsolute, object ColumnAbsolute, XlReferenceStyle ReferenceStyle, object External, object RelativeTo] { get; }
    }

    /// <summary>
    /// Range.Characters[Start, Length] gives the characters of that span.
    /// </summary>
    public interface Characters
    {
        Characters this[object Start, object Length] { get; }
        Font Font { get; }
    }

    public interface Borders
    {
        Border this[XlBordersIndex Index] { get; }
    }

    public interface Border
    {
        object LineStyle { get; set; }
        object Color { get; set; }
        object Weight { get; set; }
    }

    public interface Font
    {
        object Color { get; set; }
        object Size { get; set; }
        object Bold { get; set; }
        object Italic { get; set; }
        object Name { get; set; }
    }

    public interface Interior
    {
        object Color { get; set; }
    }

    public interface Shapes
    {
        Shape AddPicture(string Filename, Microsoft.Office.Core.MsoTriState LinkToFile, Microsoft.Office.Core.MsoTriState SaveWithDocument,
            float Left, float Top, float Width, float Height);
    }

    public interface Shape
    {
        float Left { get; set; }
        float Top { get; set; }
        float Width { get; set; }
        float Height { get; set; }
        Microsoft.Office.Core.MsoTriState LockAspectRatio { get; set; }
        XlPlacement Placement { get; set; }
    }

    public enum XlHAlign
    {
        xlHAlignCenter = -4108,
        xlHAlignDistributed = -4117,
        xlHAlignJustify = -4130,
        xlHAlignLeft = -4131,
        xlHAlignRight = -4152
    }

    public enum XlVAlign
    {
        xlVAlignBottom = -4107,
        xlVAlignCenter = -4108,
        xlVAlignJustify = -4130,
        xlVAlignTop = -4160
    }

    public enum XlBorderWeight
    {
        xlHairline = 1,
        xlThin = 2,
        xlMedium = -4138,
        xlThick = 4
    }

    public enum XlBordersIndex
    {
        xlEdgeLeft = 7,
        xlEdgeTop = 8,
        xlEdgeBottom = 9,
        xlEdgeRight = 10,
        xlInsideVertical = 11,
        xlInsideHorizontal = 12
    }

    public enum XlLineStyle
    {
        xlContinuous = 1,
        xlLineStyleNone = -4142
    }

    /// <summary>
    /// Excel's XlPaperSize lists many paper sizes, and this stub keeps only A4. The other Xl enums
    /// below are cut down the same way. For example, XlReferenceStyle lacks xlR1C1,
    /// XlFixedFormatType lacks xlTypeXPS, and XlPlacement lacks xlMoveAndSize and xlMove. Every
    /// value that is present matches Excel.
    /// </summary>
    public enum XlPaperSize
    {
        xlPaperA4 = 9
    }

    public enum XlPageOrientation
    {
        xlPortrait = 1,
        xlLandscape = 2
    }

    public enum XlReferenceStyle
    {
        xlA1 = 1
    }

    public enum XlPlacement
    {
        xlFreeFloating = 3
    }

    public enum XlFixedFormatType
    {
        xlTypePDF = 0
    }

    public enum XlFixedFormatQuality
    {
        xlQualityStandard = 0
    }
}
