// Stand-in for the CLI UNO bridge of LibreOffice/OpenOffice (cli_uno, cli_cppuhelper, cli_oootypes:
// the namespaces uno.* and unoidl.com.sun.star.*). The bridge is not installed here: this file declares only
// the types and members that src/SpreadsheetWorks/UnoReportGenerating names, for the build. Bootstrapping
// fails as it does where the bridge's native part is missing (DllNotFoundException from
// uno.util.Bootstrap.bootstrap), which UnoDocHelper reports and TryConnect turns into false.
// On Linux reports go through PythonUnoSpreadsheetGenerator and the real python3-uno instead.

namespace uno
{
    /// <summary>
    /// A UNO value together with its type.
    /// </summary>
    public struct Any
    {
        /// <summary>
        /// The real uno.Any has more constructors (char, byte, long, double, Type, Any) and a VOID
        /// value. This stub offers only these and the five typed ones below.
        /// </summary>
        public Any(Type type, object value)
        {
            Type = type;
            Value = value;
        }

        public Any(bool value) : this(typeof(bool), value) { }
        public Any(short value) : this(typeof(short), value) { }
        public Any(int value) : this(typeof(int), value) { }
        public Any(float value) : this(typeof(float), value) { }
        public Any(string value) : this(typeof(string), value) { }

        public Type Type { get; }
        public object Value { get; }
    }
}

namespace uno.util
{
    public static class Bootstrap
    {
        /// <summary>
        /// The real bridge loads its native part (cli_cppuhelper) and starts the office; here it is absent.
        /// </summary>
        public static unoidl.com.sun.star.uno.XComponentContext bootstrap()
        {
            // Every call throws before any office process or UNO connection is started, so no
            // XComponentContext is ever returned. The real bootstrap starts the office and returns
            // its context.
            throw new DllNotFoundException(
                "Unable to load shared library 'cli_cppuhelper' or one of its dependencies: the CLI UNO bridge is not installed.");
        }
    }
}

namespace unoidl.com.sun.star.uno
{
    public interface XComponentContext
    {
        unoidl.com.sun.star.lang.XMultiComponentFactory getServiceManager();
    }
}

namespace unoidl.com.sun.star.lang
{
    public interface XMultiComponentFactory
    {
    }

    public interface XMultiServiceFactory
    {
        object createInstance(string aServiceSpecifier);
    }

    public interface XComponent
    {
    }

    /// <summary>
    /// The real Locale struct carries Language, Country and Variant fields and has a constructor
    /// that sets them. Here it is an empty class, so an instance names no locale.
    /// </summary>
    public class Locale
    {
    }
}

namespace unoidl.com.sun.star.beans
{
    /// <summary>
    /// UNO's PropertyState also has DEFAULT_VALUE and AMBIGUOUS_VALUE. Only DIRECT_VALUE is
    /// declared here.
    /// </summary>
    public enum PropertyState
    {
        DIRECT_VALUE
    }

    public class PropertyValue
    {
        public string Name;
        public int Handle;
        public global::uno.Any Value;
        public PropertyState State;

        public PropertyValue()
        {
        }

        public PropertyValue(string Name, int Handle, global::uno.Any Value, PropertyState State)
        {
            this.Name = Name;
            this.Handle = Handle;
            this.Value = Value;
            this.State = State;
        }
    }

    public interface XPropertySet
    {
        void setPropertyValue(string aPropertyName, global::uno.Any aValue);
        global::uno.Any getPropertyValue(string PropertyName);
    }
}

namespace unoidl.com.sun.star.container
{
    public interface XIndexAccess
    {
        int getCount();
        global::uno.Any getByIndex(int Index);
    }

    public interface XNameAccess
    {
        global::uno.Any getByName(string aName);
    }
}

namespace unoidl.com.sun.star.style
{
    public interface XStyleFamiliesSupplier
    {
        unoidl.com.sun.star.container.XNameAccess getStyleFamilies();
    }
}

namespace unoidl.com.sun.star.document
{
    public interface XTypeDetection
    {
        string queryTypeByURL(string URL);
    }
}

namespace unoidl.com.sun.star.awt
{
    public class Point
    {
        public int X;
        public int Y;

        public Point(int X, int Y)
        {
            this.X = X;
            this.Y = Y;
        }
    }

    public class Size
    {
        public int Width;
        public int Height;

        public Size(int Width, int Height)
        {
            this.Width = Width;
            this.Height = Height;
        }
    }

    public enum FontSlant
    {
        NONE,
        OBLIQUE,
        ITALIC,
        DONTKNOW,
        REVERSE_OBLIQUE,
        REVERSE_ITALIC
    }

    public interface XWindow
    {
        void setVisible(bool Visible);
    }
}

namespace unoidl.com.sun.star.frame
{
    public interface XComponentLoader
    {
        unoidl.com.sun.star.lang.XComponent loadComponentFromURL(string URL, string TargetFrameName, int SearchFlags,
            unoidl.com.sun.star.beans.PropertyValue[] Arguments);
    }

    public interface XModel
    {
        XController getCurrentController();
    }

    public interface XController
    {
        XFrame getFrame();
    }

    public interface XFrame
    {
        unoidl.com.sun.star.awt.XWindow getContainerWindow();
    }

    public interface XDispatchProvider
    {
    }

    public interface XDispatchHelper
    {
        global::uno.Any executeDispatch(XDispatchProvider xDispatchProvider, string URL, string TargetFrameName, int SearchFlags,
            unoidl.com.sun.star.beans.PropertyValue[] Arguments);
    }

    public interface XStorable
    {
        void storeToURL(string sURL, unoidl.com.sun.star.beans.PropertyValue[] lArguments);
    }
}

namespace unoidl.com.sun.star.util
{
    public interface XCloseable
    {
        void close(bool DeliverOwnership);
    }

    public interface XMergeable
    {
        void merge(bool bMerge);
    }

    public interface XNumberFormats
    {
        int queryKey(string aFormat, unoidl.com.sun.star.lang.Locale nLocale, bool bScan);
        int addNew(string aFormat, unoidl.com.sun.star.lang.Locale nLocale);
    }

    public interface XNumberFormatsSupplier
    {
        XNumberFormats getNumberFormats();
    }
}

namespace unoidl.com.sun.star.table
{
    public enum CellHoriJustify
    {
        STANDARD,
        LEFT,
        CENTER,
        RIGHT,
        BLOCK,
        REPEAT
    }

    public enum CellVertJustify
    {
        STANDARD,
        TOP,
        CENTER,
        BOTTOM
    }

    public enum CellContentType
    {
        EMPTY,
        VALUE,
        TEXT,
        FORMULA
    }

    /// <summary>
    /// The bridge's struct classes also have a parameterless constructor. This stub's BorderLine
    /// has only the four-argument one.
    /// </summary>
    public class BorderLine
    {
        public int Color;
        public short InnerLineWidth;
        public short OuterLineWidth;
        public short LineDistance;

        public BorderLine(int Color, short InnerLineWidth, short OuterLineWidth, short LineDistance)
        {
            this.Color = Color;
            this.InnerLineWidth = InnerLineWidth;
            this.OuterLineWidth = OuterLineWidth;
            this.LineDistance = LineDistance;
        }
    }

    /// <summary>
    /// UNO's TableBorder also carries HorizontalLine, VerticalLine, Distance and IsDistanceValid.
    /// This stub keeps the validity flags for the inner lines but not the lines themselves.
    /// </summary>
    public class TableBorder
    {
        public BorderLine TopLine;
        public bool IsTopLineValid;
        public BorderLine BottomLine;
        public bool IsBottomLineValid;
        public BorderLine LeftLine;
        public bool IsLeftLineValid;
        public BorderLine RightLine;
        public bool IsRightLineValid;
        public bool IsHorizontalLineValid;
        public bool IsVerticalLineValid;
    }

    public class CellRangeAddress
    {
        public short Sheet;
        public int StartColumn;
        public int StartRow;
        public int EndColumn;
        public int EndRow;

        public CellRangeAddress(short Sheet, int StartColumn, int StartRow, int EndColumn, int EndRow)
        {
            this.Sheet = Sheet;
            this.StartColumn = StartColumn;
            this.StartRow = StartRow;
            this.EndColumn = EndColumn;
            this.EndRow = EndRow;
        }
    }

    public interface XCell
    {
        CellContentType getType();
        void setValue(double nValue);
        void setFormula(string aFormula);
    }

    public interface XCellRange
    {
        XCell getCellByPosition(int nColumn, int nRow);
        XCellRange getCellRangeByPosition(int nLeft, int nTop, int nRight, int nBottom);
        XCellRange getCellRangeByName(string aRange);
    }

    public interface XColumnRowRange
    {
        XTableColumns getColumns();
        XTableRows getRows();
    }

    public interface XTableColumns
    {
    }

    public interface XTableRows
    {
    }
}

namespace unoidl.com.sun.star.sheet
{
    public interface XSpreadsheet
    {
    }

    public interface XSpreadsheets
    {
        void insertNewByName(string aName, short nPosition);
    }

    public interface XSpreadsheetDocument
    {
        XSpreadsheets getSheets();
    }

    public interface XPrintAreas
    {
        void setPrintAreas(unoidl.com.sun.star.table.CellRangeAddress[] aPrintAreas);
    }
}

namespace unoidl.com.sun.star.text
{
    public interface XTextRange
    {
    }

    public interface XTextCursor : XTextRange
    {
    }

    public interface XText
    {
        XTextCursor createTextCursor();
        void insertString(XTextRange xRange, string aString, bool bAbsorb);
    }
}

namespace unoidl.com.sun.star.drawing
{
    public interface XShape
    {
        void setPosition(unoidl.com.sun.star.awt.Point aPosition);
        void setSize(unoidl.com.sun.star.awt.Size aSize);
    }

    public interface XShapes
    {
        void add(XShape xShape);
    }

    public interface XDrawPage
    {
    }

    public interface XDrawPageSupplier
    {
        XDrawPage getDrawPage();
    }
}

namespace unoidl.com.sun.star.graphic
{
    public interface XGraphic
    {
    }

    public interface XGraphicProvider
    {
        XGraphic queryGraphic(unoidl.com.sun.star.beans.PropertyValue[] MediaProperties);
    }
}
