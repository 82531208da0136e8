/*
 * Drives a LibreOffice Calc document in-process through UNO. The constructor points the process
 * environment at a located installation, and Connect_And_CreateDocument bootstraps UNO, opens a
 * new hidden Calc document and fills the protected fields that all later calls read. Sheet lookup
 * and insert throw when no document exists. SaveDocument picks an export filter from the file
 * extension, writes the file, then closes the document, and CloseDocument clears the UNO
 * references, so the instance must be connected again before further use. TryConnect only tests
 * that bootstrap works and returns any failure as an exception object instead of throwing it.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using unoidl.com.sun.star.awt;
using unoidl.com.sun.star.beans;
using unoidl.com.sun.star.container;
using unoidl.com.sun.star.document;
using unoidl.com.sun.star.frame;
using unoidl.com.sun.star.lang;
using unoidl.com.sun.star.sheet;
using unoidl.com.sun.star.table;
using unoidl.com.sun.star.util;

namespace SpreadsheetWorks.UnoReportGenerating;

/// <summary>
/// Обертка над UNO API для работы с LibreOffice Calc.
/// Инициализирует UNO bootstrap, создает документы, управляет числовыми форматами.
/// </summary>
/// <remarks>
/// Это low-level UNO wrapper. В конструкторе: попытка найти LibreOffice и
/// установить environment variables. Bootstrap выполняется при подключении; без выброса
/// исключений можно проверить его через <see cref="TryConnect(out Exception)"/>.
/// 
/// Пример базового flow:
/// <code>
/// using var helper = new UnoDocHelper();
/// helper.Connect_And_CreateDocument(@"C:\\temp\\report.ods");
/// var sheet = helper.WorkingSpreadsheet;
/// // ... работа с sheet ...
/// helper.SaveDocument(); // Сохранит и закроет документ
/// </code>
/// 
/// Исключения: InvalidOperationException (при ошибках UNO bootstrap), Exception (при ошибках работы с документом).
/// </remarks>
public class UnoDocHelper : IDisposable
{
    /// <summary>
    /// Set by Connect_And_CreateDocument and read only by SaveDocument, where its extension chooses
    /// the export filter and the path becomes the target URL.
    /// </summary>
    protected String DocumentFullPath;
    /// <summary>
    /// The context and global factory come from bootstrap, and the remaining references come from
    /// the document created on that factory. CloseDocument nulls the context, both factories, the
    /// document, the dispatch objects, the window and the working sheet together.
    /// </summary>
    protected unoidl.com.sun.star.uno.XComponentContext _xContext;
    protected unoidl.com.sun.star.lang.XMultiServiceFactory _xMSFactory;
    /// <summary>
    /// The new document itself, cast to a service factory, for creating objects bound to this
    /// document rather than through the global service manager.
    /// </summary>
    protected unoidl.com.sun.star.lang.XMultiServiceFactory _xMSDocumentFactory;
    protected unoidl.com.sun.star.sheet.XSpreadsheetDocument _xDocument;
    protected unoidl.com.sun.star.frame.XDispatchHelper _xDispatchHelper;
    protected unoidl.com.sun.star.frame.XDispatchProvider _xDispatchProvider;
    protected unoidl.com.sun.star.sheet.XSpreadsheet _xWorkingSpreadsheet;
    /// <summary>
    /// Container window of the document's frame; only SaveDocument uses it.
    /// </summary>
    protected unoidl.com.sun.star.awt.XWindow _xWindow;
    /// <summary>
    /// Filled by InitializeNumberFormats; CloseDocument leaves these two untouched.
    /// </summary>
    protected unoidl.com.sun.star.util.XNumberFormats _xNumberFormats;
    protected unoidl.com.sun.star.lang.Locale _currentLocale;

    public unoidl.com.sun.star.uno.XComponentContext Context
    { get { return _xContext; } }

    public unoidl.com.sun.star.lang.XMultiServiceFactory MSBaseFactory
    { get { return _xMSFactory; } }

    public unoidl.com.sun.star.lang.XMultiServiceFactory MSDocumentFactory
    { get { return _xMSDocumentFactory; } }

    public unoidl.com.sun.star.sheet.XSpreadsheetDocument Document
    { get { return _xDocument; } }

    public unoidl.com.sun.star.frame.XDispatchHelper DispatchHelper
    { get { return _xDispatchHelper; } }

    public unoidl.com.sun.star.frame.XDispatchProvider DispatchProvider
    { get { return _xDispatchProvider; } }

    public unoidl.com.sun.star.sheet.XSpreadsheet WorkingSpreadsheet
    { get { return _xWorkingSpreadsheet; } }

    /// <summary>
    /// Конструктор подготавливает окружение процесса для UNO.
    /// </summary>
    public UnoDocHelper()
    {
        // Only the environment is prepared here, and its bool result is not checked; no UNO
        // connection exists until Connect_And_CreateDocument or TryConnect runs.
        UnoEnvironmentInit();
    }

    /// <summary>
    /// Подключается к UNO, создает документ и инициализирует service factory.
    /// После вызова готова к работе: <see cref="Document"/>, <see cref="WorkingSpreadsheet"/>.
    /// </summary>
    /// <param name="documentFullPath">Путь к создаваемому/открываемому документу.</param>
    public void Connect_And_CreateDocument(string documentFullPath)
    {
        // Order matters because each step needs the object made before it: the context for the
        // factory, the factory for the document, and the document for its controller, frame and
        // window.
        DocumentFullPath = documentFullPath;
        _xContext = createAndGetUnoWorkingContext();
        _xMSFactory = createAndGetFactory(_xContext);
        _xDocument = createAndInitCalcDocument(_xMSFactory, true);
        _xMSDocumentFactory = (XMultiServiceFactory)_xDocument;
        // The dispatch helper comes from the global factory, while the dispatch provider is the
        // document's frame; together they let callers run dispatch commands against this document.
        _xDispatchHelper = (XDispatchHelper)MSBaseFactory.createInstance("com.sun.star.frame.DispatchHelper");
        XFrame frame = ((XModel)Document).getCurrentController().getFrame();
        _xDispatchProvider = (XDispatchProvider)frame;
        _xWindow = frame.getContainerWindow();
        
        // Lист1 is inserted at position 0 only when the count is exactly zero; -1, which means no
        // document, does not trigger it.
        if (SpreadsheetsCount == 0)
            InsertSpreadsheet("Лист1", 0);
        
        // The first sheet becomes the working sheet; SetWorkingSpreadsheet can change it later.
        _xWorkingSpreadsheet = GetSpreadsheet(0);
        if (_xWorkingSpreadsheet == null)
            throw new Exception("Failed to initialize SpreadsheetWorks (but base init succeeded)");

        // Number formats are read from the document, so this has to run after the document exists.
        InitializeNumberFormats();
    }

    /// <summary>
    /// Подготавливает окружение процесса для UNO bootstrap.
    /// Прогоняет PATH/LD_LIBRARY_PATH/URE_BOOTSTRAP/UNO_PATH по найденной установке LibreOffice.
    /// </summary>
    /// <returns>true если найден executable и переменные установлены.</returns>
    private bool UnoEnvironmentInit()
    {
        // Example: for /usr/lib/libreoffice/program/soffice the runtime directory is
        // /usr/lib/libreoffice/program and its parent is /usr/lib/libreoffice; with
        // LD_LIBRARY_PATH empty, the result is /usr/lib/libreoffice/program:/usr/lib/libreoffice.
        string executable = LibreOfficeLocator.FindLibreOfficeExecutable();

        if (executable != null)
        {  
            string runtimeDirectory = Path.GetDirectoryName(executable);

            if (runtimeDirectory != null)
            { 
              string pathEnv = Environment.GetEnvironmentVariable("PATH");
              // The runtime directory is appended, not prepended, so directories already on PATH
              // are searched first.
              string newPath = string.IsNullOrEmpty(pathEnv) ? runtimeDirectory : pathEnv + Path.PathSeparator + runtimeDirectory;
              Environment.SetEnvironmentVariable("PATH", newPath, EnvironmentVariableTarget.Process);

              string ldLibraryPath = Environment.GetEnvironmentVariable("LD_LIBRARY_PATH");
              string newLd = string.IsNullOrEmpty(ldLibraryPath) ? runtimeDirectory : ldLibraryPath + Path.PathSeparator + runtimeDirectory;
              Environment.SetEnvironmentVariable("LD_LIBRARY_PATH", newLd, EnvironmentVariableTarget.Process);

              // The parent of the program directory is also added to LD_LIBRARY_PATH, after the
              // program directory itself.
              string runtimeRoot = Path.GetDirectoryName(runtimeDirectory);

              if (runtimeRoot != null)
              {
                  string newLdRuntime = newLd + Path.PathSeparator + runtimeRoot;
                  Environment.SetEnvironmentVariable("LD_LIBRARY_PATH", newLdRuntime, EnvironmentVariableTarget.Process);
              }

              string fundamentalPath = Path.Combine(runtimeDirectory, "fundamentalrc");

              // URE_BOOTSTRAP is set only when fundamentalrc exists beside the executable, written
              // as a vnd.sun.star.pathname: URL; otherwise any existing value stays.
              if (File.Exists(fundamentalPath))
                  Environment.SetEnvironmentVariable("URE_BOOTSTRAP", "vnd.sun.star.pathname:" + fundamentalPath, EnvironmentVariableTarget.Process);

              // UNO_PATH is always set to the program directory once one is found, and the method
              // returns true even if fundamentalrc was missing.
              Environment.SetEnvironmentVariable("UNO_PATH", runtimeDirectory, EnvironmentVariableTarget.Process);

              if (OperatingSystem.IsLinux())
              {
                  // Linux only: selects the gtk3 VCL plugin and enables file locking through
                  // process variables.
                  Environment.SetEnvironmentVariable("SAL_USE_VCLPLUGIN", "gtk3", EnvironmentVariableTarget.Process);
                  Environment.SetEnvironmentVariable("SAL_ENABLE_FILE_LOCKING", "1", EnvironmentVariableTarget.Process);
              }

              return true;
            }
        }

        // false means no executable or no directory was found; no variable is changed in that
        // case.
        return false;
    }

    /// <summary>
    /// Безопасная инициализация UNO без выброса исключений.
    /// </summary>
    /// <param name="exception">Ошибка bootstrap; null при success.</param>
    /// <returns>false если UNO не загружен. Можно проверить <paramref name="exception"/>.</returns>
    public bool TryConnect(out Exception exception)
    {
        exception = null;
        bool isConnected;

        try
        {
            isConnected = UnoEnvironmentInit();

            // The context built here is only tested for null and then dropped;
            // Connect_And_CreateDocument runs its own bootstrap.
            if (isConnected)
                isConnected = createAndGetUnoWorkingContext() != null;
            else
            {
                isConnected = false;
                // A missing installation is reported as FileNotFoundException without attempting
                // bootstrap.
                exception = new FileNotFoundException("Не найден LibreOffice для UNO bootstrap.");
            }
        }
        catch (InvalidOperationException ex)
        {
            // An InvalidOperationException comes from createAndGetUnoWorkingContext already
            // carrying diagnostics, so it is passed on unchanged.
            isConnected = false;
            exception = ex;
        }
        catch (Exception ex)
        {
            // Any other exception type is wrapped with its type name and message.
            isConnected = false;
            exception = new InvalidOperationException(
                $"Критическая ошибка при UNO bootstrap.\n" +
                $"Тип ошибки: {ex.GetType().Name}\n" +
                $"Сообщение: {ex.Message}",
                ex);
        }

        return isConnected;
    }

    /// <summary>
    /// Запускает UNO bootstrap и возвращает рабочий XComponentContext.
    /// </summary>
    /// <returns>Контекст UNO (через него получается service manager).</returns>
    private unoidl.com.sun.star.uno.XComponentContext createAndGetUnoWorkingContext()
    {
      // The variables are read before bootstrap so each error message shows the values in effect
      // for this attempt.
      string unoPath = Environment.GetEnvironmentVariable("UNO_PATH");
      string ldLibPath = Environment.GetEnvironmentVariable("LD_LIBRARY_PATH");
      string ureBootstrap = Environment.GetEnvironmentVariable("URE_BOOTSTRAP");
      string pathEnv = Environment.GetEnvironmentVariable("PATH");

      try
      {  
          // Every failure leaves this method as InvalidOperationException, which TryConnect relies
          // on to pass it through unchanged.
          return uno.util.Bootstrap.bootstrap();
      }
      catch (BadImageFormatException ex)
      {
          // Only this message cuts PATH to its first 100 characters; the DllNotFoundException
          // message shows it in full.
          throw new InvalidOperationException(
              $"Ошибка загрузки UNO: native компонента имеет некорректный формат (вероятно .dll вместо .so на Linux).\n" +
              $"Деталь:\n" +
              $"  Файл: {ex.FileName}\n" +
              $"  ОС: {(OperatingSystem.IsLinux() ? "Linux" : OperatingSystem.IsWindows() ? "Windows" : "Other")}\n" +
              $"Переменные окружения:\n" +
              $"  UNO_PATH: {unoPath ?? "(не установлена)"}\n" +
              $"  LD_LIBRARY_PATH: {ldLibPath ?? "(не установлена)"}\n" +
              $"  URE_BOOTSTRAP: {ureBootstrap ?? "(не установлена)"}\n" +
              $"  PATH: {(string.IsNullOrEmpty(pathEnv) ? "(не установлена)" : pathEnv.Substring(0, Math.Min(100, pathEnv.Length)) + "...")}\n" +
              $"Оригинальная ошибка: {ex.Message}",
              ex);
      }
      catch (DllNotFoundException ex)
      {
          throw new InvalidOperationException(
              $"Ошибка загрузки UNO: не найдена UNO native библиотека.\n" +
              $"Деталь: {ex.Message}\n" +
              $"ОС: {(OperatingSystem.IsLinux() ? "Linux" : OperatingSystem.IsWindows() ? "Windows" : "Other")}\n" +
              $"Переменные окружения:\n" +
              $"  LD_LIBRARY_PATH: {ldLibPath ?? "(не установлена)"}\n" +
              $"  PATH: {pathEnv ?? "(не установлена)"}\n" +
              $"  UNO_PATH: {unoPath ?? "(не установлена)"}",
              ex);
      }
      catch (EntryPointNotFoundException ex)
      {
          throw new InvalidOperationException(
              "Ошибка загрузки UNO: не найден entry point в native библиотеке. Возможно, несовместимая версия LibreOffice.\n" +
              "Деталь: " + ex.Message,
              ex);
      }
      catch (Exception ex) when (ex.GetType().Name == "BadImageFormatException" || 
                          ex.Message.Contains("incorrect format") || 
                          ex.Message.Contains("неправильного формата"))
      {
          // Reached by exceptions of other types whose type name, or whose English or Russian
          // message, points to a bad image format; the typed catch above already takes the real
          // BadImageFormatException.
          throw new InvalidOperationException(
              $"Ошибка загрузки UNO: некорректный формат native компоненты.\n" +
              $"Это часто происходит на Linux, когда система пытается загрузить Windows .dll вместо Linux .so.\n" +
              $"Деталь: {ex.Message}\n" +
              $"ОС: {(OperatingSystem.IsLinux() ? "Linux" : OperatingSystem.IsWindows() ? "Windows" : "Other")}\n" +
              $"Переменные окружения:\n" +
              $"  UNO_PATH: {unoPath ?? "(не установлена)"}\n" +
              $"  LD_LIBRARY_PATH: {ldLibPath ?? "(не установлена)"}",
              ex);
      }
      catch (Exception ex)
      {
          // Last resort: any other bootstrap exception is wrapped with its type, the OS and the
          // UNO variables.
          throw new InvalidOperationException(
              $"Неожиданная ошибка при UNO bootstrap.\n" +
              $"Тип: {ex.GetType().Name}\n" +
              $"Сообщение: {ex.Message}\n" +
              $"ОС: {(OperatingSystem.IsLinux() ? "Linux" : OperatingSystem.IsWindows() ? "Windows" : "Other")}\n" +
              $"Окружение:\n" +
              $"  UNO_PATH: {unoPath ?? "(не установлена)"}\n" +
              $"  LD_LIBRARY_PATH: {ldLibPath ?? "(не установлена)"}\n" +
              $"  URE_BOOTSTRAP: {ureBootstrap ?? "(не установлена)"}",
              ex);
      }
    }

    /// <summary>
    /// Создает service factory из UNO context для доступа к сервисам (com.sun.star.*).
    /// </summary>
    private unoidl.com.sun.star.lang.XMultiServiceFactory createAndGetFactory(unoidl.com.sun.star.uno.XComponentContext xContext)
    {
        // A null context gives a null factory, and the cast throws if the service manager lacks
        // XMultiServiceFactory.
        if (xContext != null)
            return (XMultiServiceFactory)xContext.getServiceManager();

        return null;
    }
    
    /// <summary>
    /// Создает документ Calc через Desktop service.
    /// </summary>
    private unoidl.com.sun.star.sheet.XSpreadsheetDocument createAndInitCalcDocument(unoidl.com.sun.star.lang.XMultiServiceFactory xMSFactory, bool startInHiddenMode)
    {
        unoidl.com.sun.star.lang.XComponent xDoc = null;
        // private:factory/scalc asks the loader for a new empty Calc document, and the _blank
        // target opens it in a new frame.
        string docURL = "private:factory/scalc";
        
        if (xMSFactory != null)
        {
            unoidl.com.sun.star.frame.XComponentLoader desktop = (unoidl.com.sun.star.frame.XComponentLoader)xMSFactory.createInstance("com.sun.star.frame.Desktop");
            // The array always has one slot; when startInHiddenMode is true, that slot holds
            // Hidden=true so the document window is not shown.
            unoidl.com.sun.star.beans.PropertyValue[] loadProperties = new unoidl.com.sun.star.beans.PropertyValue[1];
            
            if (startInHiddenMode)
            {
                loadProperties[0] = new unoidl.com.sun.star.beans.PropertyValue();
                loadProperties[0].Name = "Hidden";
                loadProperties[0].Value = new uno.Any(true);
            }
            
            if (desktop != null)
                xDoc = desktop.loadComponentFromURL(docURL, "_blank", 0, loadProperties);
        }

        // If the factory or the Desktop is null, xDoc stays null and the cast returns null.
        return (XSpreadsheetDocument)xDoc;
    }

    /// <summary>
    /// Загружает и регистрирует кастомные форматы ячеек.
    /// Инициализирует: "0,0", "0,00", "0,0000", "0,000000".
    /// </summary>
    private void InitializeNumberFormats()
    {
        // The document is cast to XNumberFormatsSupplier, and its format table is kept in
        // _xNumberFormats for later lookups.
        XNumberFormatsSupplier aNumberFormatsSupplier = (XNumberFormatsSupplier)Document;
        _xNumberFormats = aNumberFormatsSupplier.getNumberFormats();
        // A default Locale with empty fields is used for every lookup and registration, and
        // _currentLocale keeps it so later calls can pass the same Locale.
        _currentLocale = new Locale();
        // The returned keys are not stored; these calls only make sure each format code exists in
        // the document.
        FindOrRegisterNumberFormat(_xNumberFormats, _currentLocale, "0,0");
        FindOrRegisterNumberFormat(_xNumberFormats, _currentLocale, "0,00");
        FindOrRegisterNumberFormat(_xNumberFormats, _currentLocale, "0,0000");
        FindOrRegisterNumberFormat(_xNumberFormats, _currentLocale, "0,000000");
    }

    /// <summary>
    /// Ищет числовой формат по строке, или создает новый если не найден.
    /// </summary>
    /// <returns>Ключ формата в таблице числовых форматов документа.</returns>
    private int FindOrRegisterNumberFormat(XNumberFormats xNumberFormats, Locale aLocale, String numberFormat)
    {
        // queryKey looks up the exact code and returns -1 when it is absent; addNew then registers
        // the code and returns the new key. Example: the first call for a code not in the table
        // gets -1 and adds it, and a second call finds that key and adds nothing.
        int formatKey = xNumberFormats.queryKey(numberFormat, aLocale, false);

        if (formatKey == -1)
            return xNumberFormats.addNew(numberFormat, aLocale);

        return formatKey;
    }

    /// <summary>
    /// Количество листов (sheets) в документе.
    /// </summary>
    public int SpreadsheetsCount
    {
        get
        {
            // -1 signals that no document exists, which is distinct from a real count of 0.
            if (_xDocument != null)
            {
                XIndexAccess xIndexSpreadsheets = (XIndexAccess)_xDocument.getSheets();
                return xIndexSpreadsheets.getCount();
            }
            
            return -1;
        }
    }

    /// <summary>
    /// Устанавливает активный лист для операций (WorkingSpreadsheet).
    /// </summary>
    /// <param name="nIndex">Индекс листа (0-based).</param>
    public void SetWorkingSpreadsheet(int nIndex)
    {
        // The sheet is fetched before assignment, so if getByIndex throws, the previous working
        // sheet stays.
        if (_xDocument != null)
            _xWorkingSpreadsheet = GetSpreadsheet(nIndex);
        else
            throw new Exception("Document not created");
    }

    /// <summary>
    /// Возвращает лист по индексу.
    /// </summary>
    public unoidl.com.sun.star.sheet.XSpreadsheet GetSpreadsheet(int nIndex)
    {
        if (_xDocument != null)
        {
            XIndexAccess xIndexSpreadsheets = (XIndexAccess)_xDocument.getSheets();
            // getByIndex returns a uno.Any whose Value is cast to XSpreadsheet; an index outside
            // 0..count-1 makes getByIndex throw.
            return (XSpreadsheet)xIndexSpreadsheets.getByIndex(nIndex).Value;
        }
        else
            throw new Exception("Document not created");
    }

    /// <summary>
    /// Создает новый лист с указанным именем и индексом.
    /// </summary>
    public void InsertSpreadsheet(String aName, short nIndex)
    {
        if (_xDocument != null)
        {
            XSpreadsheets xSpreadsheets = _xDocument.getSheets();
            // nIndex is the position of the new sheet among the existing ones; the name lookup
            // that follows reads the new sheet back, and its result is not kept.
            xSpreadsheets.insertNewByName(aName, nIndex);
            XSpreadsheet xSheet = (XSpreadsheet)((XNameAccess)xSpreadsheets).getByName(aName).Value;
        }
        else
            throw new Exception("Document not created");
    }

    /// <summary>
    /// Сохраняет документ и закрывает его. 
    /// После вызова объект становится "dead" (значения недоступны).
    /// </summary>
    public void SaveDocument()
    {
        // Both the document and the global factory must exist, so calling this after CloseDocument
        // throws.
        if (_xDocument != null && _xMSFactory != null)
        {
            XStorable xStorable = (XStorable)_xDocument;
            string filterName;
            // The extension is lowercased, so REPORT.ODS maps like report.ods: .ods gives calc8,
            // .xls gives MS Excel 97 and .pdf gives calc_pdf_Export; any other extension throws
            // before anything is written.
            string extension = Path.GetExtension(DocumentFullPath).ToLower();

            switch (extension)
            {
                case ".ods": filterName = "calc8"; break;
                case ".xls": filterName = "MS Excel 97"; break;
                case ".pdf": filterName = "calc_pdf_Export"; break;
                default: throw new Exception("Bad savefile extension: \"" + extension + "\"");
            }

            PropertyValue[] storeProperties = { new PropertyValue("FilterName", 0, new uno.Any(filterName), PropertyState.DIRECT_VALUE) };
            xStorable.storeToURL(winPath2OOoPath(DocumentFullPath), storeProperties);
            _xWindow.setVisible(true);
            System.Threading.Thread.Sleep(1);  
            // Closing clears the references, so the helper cannot be used again until
            // Connect_And_CreateDocument runs.
            CloseDocument();
        }
        else
            throw new Exception("File or factory not created");
    }

    /// <summary>
    /// Экспортирует документ в PDF формат.
    /// </summary>
    public void ExportToPdf(string pdfPath)
    {
        // Unlike SaveDocument, this writes to the given path and leaves the document open, so it
        // can be called before SaveDocument.
        if (_xDocument == null)
            throw new InvalidOperationException("Документ не открыт.");

        XStorable xStorable = (XStorable)_xDocument;
        PropertyValue[] storeProperties = { new PropertyValue("FilterName", 0, new uno.Any("calc_pdf_Export"), PropertyState.DIRECT_VALUE) };
        xStorable.storeToURL(winPath2OOoPath(pdfPath), storeProperties);
    }

    /// <summary>
    /// Закрывает документ без сохранения. Очищает ссылки на UNO объекты.
    /// </summary>
    public void CloseDocument()
    {
        if (_xDocument != null)
        {
            // Dispose also lands here; after SaveDocument, _xDocument is already null, so a later
            // Dispose does nothing.
            XCloseable xCloseable = (XCloseable)_xDocument;
            xCloseable.close(true);
            _xContext = null;
            _xMSFactory = null;
            _xDocument = null;
            _xMSDocumentFactory = null;
            _xDispatchHelper = null;
            _xDispatchProvider = null;
            _xWindow = null;
            _xWorkingSpreadsheet = null;
        }
    }

    /// <summary>
    /// Определяет тип документа по его URL (через TypeDetection service).
    /// </summary>
    private string detectFilterName(string docName)
    {
        if (_xMSFactory != null)
        {
            XTypeDetection typeDetection = (XTypeDetection)_xMSFactory.createInstance("com.sun.star.document.TypeDetection");

            PropertyValue[] detectProperties = new PropertyValue[1];
            // queryTypeByURL returns a type name derived from the file URL; calc_MS_Excel_40 is
            // replaced with MS Excel 97, and a missing factory gives an empty string.
            string filterName = typeDetection.queryTypeByURL(winPath2OOoPath(docName));

            if (filterName == "calc_MS_Excel_40")
                filterName = "MS Excel 97";

            return filterName;
        }

        return "";
    }

   /// <summary>
   /// Преобразует Windows путь в OOo path (file:// URI).
   /// </summary>
   public string winPath2OOoPath(string docName)
   {
       Uri aUri = new Uri(Path.GetFullPath(docName));
       return aUri.AbsoluteUri;
   }

    /// <summary>
    /// Dispose only closes the document; it never saves.
    /// </summary>
    public void Dispose() => CloseDocument();
}
