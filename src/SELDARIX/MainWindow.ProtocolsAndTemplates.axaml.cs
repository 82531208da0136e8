/*
 * Implements the main window's protocol and template actions: loading a measurement report,
 * building a PDF protocol through a spreadsheet backend, creating, opening and saving templates,
 * and validating and editing six data grids (amplitude and GFC, each for the X, Y and Z axes). The
 * async user actions catch failures, show them through MessageDialogService and return early. The
 * *Base template methods instead rethrow wrapped exceptions, which their async callers catch and
 * display. Each grid keeps one trailing phantom row: EnsurePhantomRows rebuilds it after a
 * template is created or opened, committing a value into it promotes it, and deletion skips it. A
 * validation failure located at a table type, axis, row and column is mapped back to a tab and
 * grid cell by LookupTableCell, so the user lands on the bad value.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using TorvaDor;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using ReportGenerating;
using ReportsTemplatesWorks;
using ScottPlot.Plottables;
using SpreadsheetWorks;

namespace SELDARIX
{
    public partial class MainWindow : Window
	{
        #region REPORTS AND PROTOCOLS
        /// <summary>
        /// Returns the loaded and checked report, or null after showing an error. A failure whose
        /// message is exactly BASE_POINT_NOT_FOUND is treated as recoverable: the file is loaded
        /// again and the user picks a base point in a modal dialog. In both success paths, a
        /// non-zero time-error code is reported before the report is returned.
        /// </summary>
        private async Task<Report?> LoadReportFromPathAsync(string path)
        {
            // After a load, a non-zero value means the date/time warning must be shown; the value
            // selects the wording in GetTimeErrorMessage.
            int isNeedShowTimeError = 0;
            Report report;
            try
            {
                report = Report.LoadFromFile(path, out isNeedShowTimeError);
                // CheckReport may throw. The catch below tells the base-point case apart from
                // other failures only by the exact exception message text.
                report.CheckReport();

                if (isNeedShowTimeError != 0)
                    await MessageDialogService.ShowErrorAsync("Файл замеров", GetTimeErrorMessage(isNeedShowTimeError));

                return report;
            }
            catch (Exception ex)
            {
                if (ex.Message == "BASE_POINT_NOT_FOUND")
                {
                    try
                    {
                        // A fresh Report is loaded here, and the dialog and its view model work on
                        // it. CheckReport is not run again on this path.
                        report = Report.LoadFromFile(path, out isNeedShowTimeError);
                        var vm = new BasePointSelectViewModel(report, MessageDialogService);
                        var win = new BasePointSelectWindow(report, vm);
                        await win.ShowDialog(this);
                        // DialogResult is nullable. Only an explicit true accepts, so closing the
                        // window without confirming yields null.
                        if (vm.DialogResult == true)
                        {
                            if (isNeedShowTimeError != 0)
                                await MessageDialogService.ShowErrorAsync("Файл замеров", GetTimeErrorMessage(isNeedShowTimeError));

                            return report;
                        }
                        else return null;
                    }
                    catch (Exception reloadEx)
                    {
                        // Any failure during the reload or the dialog ends the load with a null
                        // result.
                        await MessageDialogService.ShowErrorAsync("Файл замеров", "Не удалось загрузить файл замеров:\n" + reloadEx.Message);
                        return null;
                    }
                }
                else
                {
                    // Covers every failure other than the base-point case, including exceptions
                    // thrown by CheckReport.
                    await MessageDialogService.ShowErrorAsync("Файл замеров", "Не удалось загрузить файл замеров:\n" + ex.Message);
                    return null;
                }
            }
        }

        /// <summary>
        /// Fills a temporary .xls through the spreadsheet backend and exports it to a PDF path the
        /// user chooses. The report argument takes priority over chReport; when both are null, the
        /// generation step throws and the user sees that message. Returns true only after export,
        /// save and the success box. Returns false when there is no backend, the picker fails, the
        /// dialog is cancelled or generation fails.
        /// </summary>
        private async Task<bool> GenerateProtocolAsync(Report report,
                             ThroughChannelsReport? chReport,
                             double tmpVarFor420CurrentAtZeroAmpl,
                             string suggestedFileName)
        {
            bool isUsingOpenOffice;
            Exception? exception, unoFallbackException;
            // The backend is created before the save dialog is shown, so without a backend the
            // user is never asked for a path.
            ISpreadsheetDocument? spreadsheetDocument = TryCreateSpreadsheetDocument(out isUsingOpenOffice, out exception, out unoFallbackException);
            if (spreadsheetDocument == null)
            {
                // When the office suite failed with an exception, its full text (including stack)
                // is shown; only when no exception was recorded is the generic "no office
                // application" message used. The UNO fallback exception is not shown.
                var msg = exception != null ? exception.ToString()
                                                      : "Не удалось создать протокол: на компьютере не найдено приложение LibreOffice/OpenOffice или Excel.";
                await MessageDialogService.ShowErrorAsync("Протокол", msg);
                return false;
            }

            string outputPath;
            try
            {
                // The suggested name is offered as is in a dialog limited to the PDF filter.
                outputPath = await ShowSaveFileDialog_AndGet_SelectedFilePathAsync("Укажите имя протокола",
                                                           "pdf",
                                                           GetProtocolFileTypeFilters(),
                                                           suggestedFileName);
            }
            catch (Exception ex)
            {
                await MessageDialogService.ShowErrorAsync("Протокол", "Internal error in StorageProvider.SaveFilePickerAsync():\n" + ex.Message);
                return false;
            }

            // A null path means the user cancelled the dialog.
            if (outputPath == null) return false;

            // The debug string is built only for a standard report; a through-channel protocol
            // passes null.
            var debugStr = report != null ? new ProtocolDebugString(
                report.IsReportGeneratorIsArm,
                report.MeasureFileGeneratorVersion,
                report.MeasureFileStandVersion,
                StorageWorksLink.GetCurrentVersionAsString(),
                isUsingOpenOffice) : null;
            // Settings come from the global ReportSettings, combined with the value for the 420
            // current at zero amplitude and the backend flag.
            var options = ProtocolSettings.GetFrom(Globe.ReportSettings, tmpVarFor420CurrentAtZeroAmpl, debugStr, isUsingOpenOffice, false);
            if (report != null)
            {
                // Null or empty parameters become "-". For example, an empty RegistryNumber is
                // printed as "-".
                options.VerificationDocument = !string.IsNullOrEmpty(report.Parameters.VerificationDocument) ? report.Parameters.VerificationDocument : "-";
                options.RegistryNumber = !string.IsNullOrEmpty(report.Parameters.RegistryNumber) ? report.Parameters.RegistryNumber : "-";
            }
            var reportGenerator = new ReportGeneratorDefault(StorageWorksLink.ACHImageFilePath, StorageWorksLink.AFCHImageFilePath);

            // CreateDirectory does nothing when the folder already exists, so every call can run
            // it.
            string tmpDir = Path.Combine(Path.GetTempPath(), "АРМ Вибростенда ТИК-ВВ");
            Directory.CreateDirectory(tmpDir);
            // The "N" GUID format gives 32 hex digits with no dashes, so each generation gets its
            // own temporary file name.
            string tempXlsPath = Path.Combine(tmpDir, $"~report_tmp_{Guid.NewGuid():N}.xls");

            try
            {
                // The order matters: connect and create the document, fill it, export the PDF,
                // then save the .xls.
                spreadsheetDocument.Connect_And_CreateDocument(tempXlsPath);
                if (report != null)
                    reportGenerator.GenerateStandartProtocol(spreadsheetDocument, report, options);
                else if (chReport != null)
                    reportGenerator.GenerateThroughChannelProtocol(spreadsheetDocument, chReport, options);
                else
                    throw new InvalidOperationException("Нет данных для генерации протокола.");
                spreadsheetDocument.ExportToPdf(outputPath);
                spreadsheetDocument.SaveDocument();
            }
            catch (Exception ex)
            {
                await MessageDialogService.ShowErrorAsync("Протокол", "Не удалось сформировать протокол:\n" + ex.Message);
                return false;
            }
            finally
            {
                // Runs on success and after the catch's return false alike. Cleanup errors are
                // swallowed, so they cannot replace the result or the error already shown.
                try { spreadsheetDocument.CloseDocument(); } catch { }
                try { if (File.Exists(tempXlsPath)) File.Delete(tempXlsPath); } catch { }
            }

            var messageBoxStandardParams = new MessageBoxStandardParams()
            {
                ContentTitle = "Протокол",
                ContentMessage = "Протокол успешно сформирован.",
                ButtonDefinitions = ButtonEnum.Ok,
                Icon = MsBox.Avalonia.Enums.Icon.Info,
                Topmost = true
            };
            // The success box is shown only when no step above threw.
            await this.ShowPinnedMsBoxAsync(MessageBoxManager.GetMessageBoxStandard(messageBoxStandardParams));
            return true;
        }
        /// <summary>
        /// Thin wrapper over the factory. isUsingOpenOffice reports which backend was chosen, and
        /// the two exceptions carry the main and UNO fallback failures, both null when nothing
        /// failed.
        /// </summary>
        private static ISpreadsheetDocument? TryCreateSpreadsheetDocument(
            out bool isUsingOpenOffice,
            out Exception? exception,
            out Exception? unoFallbackException)
        {
            return new SpreadsheetDocumentFactory().TryCreate(out isUsingOpenOffice, out exception, out unoFallbackException);
        }

        /// <summary>
        /// Returns a single filter, so the save dialog offers only *.pdf.
        /// </summary>
        private static FilePickerFileType[] GetProtocolFileTypeFilters()
        {
            return new[]{  new FilePickerFileType("PDF - Portable Document Format (*.pdf)")
                           { Patterns = new[] {"*.pdf"}
                }
            };
        }

        /// <summary>
        /// Replaces ReportAmplX with a new list in ascending amplitude order. OrderBy is stable, so
        /// rows with equal amplitude keep their relative order.
        /// </summary>
        private static void SortParsedAmplData(Report report)
        {
            report.ReportAmplX = report.ReportAmplX.OrderBy(x => x.Amplitude).ToList();
        }

        /// <summary>
        /// For the I420 interface, returns Measured of the first row whose Amplitude is below 0.01,
        /// or 4 when there is none. For example, rows at 0.5 then 0.0 return the 0.0 row's
        /// Measured. Any other interface returns the fixed -1.005e+08 without scanning.
        /// </summary>
        private static double Get420CurrentAtZeroAmpl(Report report)
        {
            if(report.Parameters.Interface != Settings.InterfaceValues.I420)
                return -1.005e+08;
            foreach (var item in report.ReportAmplX)
            {
                if(item.Amplitude < 0.01)
                    return item.Measured;
            }
            return 4d;
        }

        /// <summary>
        /// Maps the time-error code to the device(s) named in the message. An unknown code leaves
        /// the subject empty, but the message is still built.
        /// </summary>
        private static string GetTimeErrorMessage(int isNeedShowTimeError)
        {
            string subject = isNeedShowTimeError switch {
                (int)TimeErrorCode.vchAndStand => "вибропреобразователя и вибростенда",
                (int)TimeErrorCode.stand => "вибростенда",
                (int)TimeErrorCode.vch => "вибропреобразователя",
                _ => "" };
            return "Проверьте настройки даты и времени в вибростенде.\r\nВ протоколе будет указана текущая дата поверки " + subject + ".";
        }
        #endregion


        #region MAIN WINDOW

        /// <summary>
        /// Null becomes empty. Each character invalid for the current OS becomes '_', then
        /// surrounding whitespace and trailing dots are removed. For example, "A/B." becomes "A_B".
        /// </summary>
        private static string SanitizeFileName(string fileName)
        {
            string safeFileName = fileName ?? string.Empty;
            foreach (char invalidChar in Path.GetInvalidFileNameChars())
            {
                safeFileName = safeFileName.Replace(invalidChar, '_');
            }

            return safeFileName.Trim().TrimEnd('.');
        }

        /// <summary>
        /// Does nothing when no view model is attached.
        /// </summary>
        private async Task ShowHelpAsync()
        {
            if (_viewModel != null)
                await _viewModel.ShowHelpAsync();
        }

        /// <summary>
        /// Builds the About text one line per field and skips blank fields. The version line is
        /// always present. Product is left out when it equals the title under ordinal comparison.
        /// </summary>
        private async Task ShowAboutAsync()
        {
            List<string> infoLines = new();
            string title = AppInfo.Current.Title;
            if (!string.IsNullOrWhiteSpace(title))
                infoLines.Add(title);

            infoLines.Add("Версия: " + AppInfo.GetCurrentVersionAsString());

            string description = AppInfo.Current.Description;
            if (!string.IsNullOrWhiteSpace(description))
                infoLines.Add(description);

            string product = AppInfo.Current.Product;
            if (!string.IsNullOrWhiteSpace(product) &&
                !string.Equals(product, title, StringComparison.Ordinal))
            {
                infoLines.Add(product);
            }

            string company = AppInfo.Current.Company;
            if (!string.IsNullOrWhiteSpace(company))
                infoLines.Add(company);

            string copyright = AppInfo.Current.Copyright;
            if (!string.IsNullOrWhiteSpace(copyright))
                infoLines.Add(copyright);

            await MessageDialogService.ShowInfoAsync("О программе",
                                                     string.Join(Environment.NewLine, infoLines));
        }


        /// <summary>
        /// Creates a blank template and resets the shown flags of both point-window controllers.
        /// The callback runs only if all of that succeeded; on failure an error is shown and the
        /// callback is skipped.
        /// </summary>
        private async Task NewTemplateAsync(Action? templateCreated = null)
        {
            try
            {
                NewTemplateBase();
                ZeroPointWindowController.ResetShownFlag();
                BasePointWindowController.ResetShownFlag();
            }
            catch (Exception ex)
            {
                await MessageDialogService.ShowErrorAsync("Ошибка", "Internal error in TemplateControls.SetControlsFromTemplate()\n:" + ex.Message);
                return;
            }

            templateCreated?.Invoke();
        }

        /// <summary>
        /// Lets the user pick one CSV template and loads it. The callback runs only after a
        /// successful load and the zero-point check.
        /// </summary>
        private async Task OpenTemplateAsync(Action? templateLoaded = null)
        {
            string[] paths;
            try
            {
                paths = await ShowOpenFileDialog_AndGet_SelectedFilesPathsAsync("Укажите файл шаблона",
                                                                    false,
                                                                    new[] { this.CsvFileTypeFilter },
                                                                    null);


            }
            catch (Exception ex)
            {
                await MessageDialogService.ShowErrorAsync("Ошибка", "Internal error in StorageProvider.OpenFilePickerAsync():\n" + ex.Message);
                return;
            }

            // An empty array means the user cancelled the picker.
            if (paths.Length == 0)
            {
                return;
            }

            try
            {
                OpenTemplateBase(paths[0]);
                ZeroPointWindowController.ResetShownFlag();
                BasePointWindowController.ResetShownFlag();

                // Only the X amplitude table is scanned. The first parsable amplitude below 0.01
                // opens the zero-point window.
                foreach (DataGridItemAmpl item in TemplateControlsLink.DataGridViewAmplX)
                {
                    if (!string.IsNullOrEmpty(item.Amplitude))
                    {
                        try
                        {
                            // Commas become dots before parsing with the invariant culture, so
                            // "0,005" and "0.005" both give 0.005, which is below 0.01 and
                            // triggers the window.
                            double amp = double.Parse(item.Amplitude.Replace(',', '.'), CultureInfo.InvariantCulture);
                            if (amp < 0.01)
                            {
                                await ZeroPointWindowController.ShowAsync(true);
                                // Stops the scan, so the zero-point window is shown at most once
                                // per open.
                                break;
                            }
                        }
                        catch { /* в случае любой ошибки разбора - ничего не делаем и переходим к следующему элементу*/ }
                    }
                }
            }
            catch (Exception ex)
            {
                await MessageDialogService.ShowErrorAsync("Ошибка", ex.Message);
                return;
            }

            templateLoaded?.Invoke();
        }

        /// <summary>
        /// Validates only the tables (settings checks off) before asking for a path; invalid data
        /// aborts with the error already shown. The template is saved with
        /// isNeedTemplateToWriteOnStand set to false, and the callback runs only after a successful
        /// save.
        /// </summary>
        public async Task SaveTemplateAsync(Action? templateSaved = null)
        {
            string? path = null;
            if (!await CheckDataAsync(false))
            {
                return;
            }

            try
            {
                path = await ShowSaveFileDialog_AndGet_SelectedFilePathAsync("Укажите файл шаблона",
                                                             "csv",
                                                             new[] { this.CsvFileTypeFilter },
                                                             null);
            }
            catch (Exception ex)
            {
                await MessageDialogService.ShowErrorAsync("Ошибка", "Internal error in StorageProvider.SaveFilePickerAsync():\n" + ex.Message);
                return;
            }

            // Null means the save dialog was cancelled.
            if (path == null)
            {
                return;
            }

            try
            {
                SaveTemplateBase(path, false);
            }
            catch (Exception ex)
            {
                await MessageDialogService.ShowErrorAsync("Ошибка", ex.Message);
                return;
            }

            templateSaved?.Invoke();
        }


        /// <summary>
        /// Binds a default Template to the controls. Each stage rethrows with its own message, and
        /// callers show ex.Message. The phantom rows are rebuilt afterwards.
        /// </summary>
        public void NewTemplateBase()
        {
            Template tmp;
            try
            {
                tmp = new Template();
            }
            catch (Exception ex)
            {
                throw new Exception("Ошибка при создании шаблона:\n" + ex.Message);
            }

            try
            {
                TemplateControlsLink.SetControlsFromTemplate(tmp);
            }
            catch (Exception ex)
            {
                throw new Exception("Internal error in TemplateControls.SetControlsFromTemplate()\n:" + ex.Message);
            }
            // Leaves exactly one phantom row at the end of each of the six tables.
            EnsurePhantomRows();
        }

        /// <summary>
        /// Same steps as NewTemplateBase, but the template is loaded from filePath. Failures are
        /// wrapped per stage and thrown to the caller.
        /// </summary>
        public void OpenTemplateBase(string filePath)
        {
            Template tmp;
            try
            {
                tmp = ReportsTemplatesWorks.Template.LoadFromFile(filePath);
            }
            catch (Exception ex)
            {
                throw new Exception("Ошибка при открытии шаблона:\n" + ex.Message);
            }

            try
            {
                TemplateControlsLink.SetControlsFromTemplate(tmp);
            }
            catch (Exception ex)
            {
                throw new Exception("Internal error in TemplateControls.SetControlsFromTemplate()\n:" + ex.Message);
            }

            // A loaded template gets the same single trailing phantom row in each table.
            EnsurePhantomRows();
        }

        /// <summary>
        /// Reads the template from the controls using the global report settings and writes it to
        /// filePath. The stand flag is passed straight to SaveToFile.
        /// </summary>
        public void SaveTemplateBase(string filePath, bool isNeedTemplateToWriteOnStand)
        {
            Template tmp;

            try
            {
                tmp = TemplateControlsLink.GetTemplateFromControls(Globe.ReportSettings);
            }
            catch (Exception ex)
            {
                throw new Exception("Internal error in TemplateControls.SetControlsFromTemplate()\n:" + ex.Message);
            }


            try
            {
                tmp.SaveToFile(filePath, isNeedTemplateToWriteOnStand);
            }
            catch (Exception ex)
            {
                throw new Exception("Ошибка при сохранении шаблона:\n" + ex.Message);
            }
        }


        // DataGrids, DataGridControls, CRUD, TEXTBOX CONTROL  --------------------------------------------------------
        public async Task<bool> CheckDataAsync(bool isNeedToCheckSettings)
        {
            // These stay at -1 and null unless ValidateTables fills them through ref before
            // throwing. A null table type means the failure was not located in a table, for
            // example from ValidateParams.
            int table = -1, row = -1, col = -1;
            bool? tableType_trueAmpl_falseGFC = null;
            // Committing all six grids first makes sure values still being edited are part of the
            // validation.
            DataGridViewAmpl.CommitEdit();
            DataGridViewAmplY.CommitEdit();
            DataGridViewAmplZ.CommitEdit();
            DataGridViewGFC.CommitEdit();
            DataGridViewGFCY.CommitEdit();
            DataGridViewGFCZ.CommitEdit();

            try
            {
                if (isNeedToCheckSettings)
                    TemplateControlsLink.ValidateParams();
                TemplateControlsLink.ValidateTables(ref tableType_trueAmpl_falseGFC, ref table, ref row, ref col);
            }
            catch (Exception ex)
            {
                await ShowErrorMessage(tableType_trueAmpl_falseGFC, table, col, ex.Message, true);
                // Navigation happens only when a table location was reported.
                if (tableType_trueAmpl_falseGFC != null)
                    LookupTableCell(tableType_trueAmpl_falseGFC.Value, table, row, col);

                return false;
            }
            return true;
        }

        /// <summary>
        /// Validates one edited cell. Amplitude cells also need the amplitude-to-NPA coefficient
        /// and the 420 interface flag; GFC cells do not. On failure, shows the error, selects the
        /// cell and returns false.
        /// </summary>
        public async Task<bool> CheckCellInputAsync(bool tableType_trueAmpl_falseGFC, int table, int row, int col)
        {
            TemplateControlsLink.Get_Coefficient_IsInterface420(out double coeffAmplToNPA, out bool isInterface420);
            try
            {
                if (tableType_trueAmpl_falseGFC == true)
                    GetAmplTable(table).ValidateCell(row, col, coeffAmplToNPA, isInterface420);
                else
                    GetGfcTable(table).ValidateCell(row, col);
            }
            catch (Exception ex)
            {
                await ShowErrorMessage(tableType_trueAmpl_falseGFC, table, col, ex.Message, false);
                LookupTableCell(tableType_trueAmpl_falseGFC, table, row, col);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Prefixes the message with the table name when the table type is known. The exact message
        /// "ParseError" from a table gets a column-specific "must be a number" text. Any other
        /// message is translated by Validation, with printCheckCellMessage passed through: true
        /// from whole-table checks and false from single-cell checks.
        /// </summary>
        public async Task ShowErrorMessage(bool? tableType_trueAmpl_falseGFC,
                                   int table,
                                   int col,
                                   string exMessage,
                                   bool printCheckCellMessage)
        {
            string header = tableType_trueAmpl_falseGFC != null
                ? "Ошибка в таблице \"" + (tableType_trueAmpl_falseGFC.Value ? "Амплитуда" : "АЧХ") + "\".\n"
                : "";
            string message;
            if (tableType_trueAmpl_falseGFC != null && exMessage == "ParseError")
            {
                string columnHeader = Validation.GetTableColumnName(tableType_trueAmpl_falseGFC.Value, col);
                await MessageDialogService.ShowErrorAsync("Ошибка", header + "Значение в столбце \"" + columnHeader + "\" должно быть числом.");
                return;
            }

            message = Validation.ProcessErrorCode_InExMessage_And_GetExceptionMessage(exMessage, printCheckCellMessage);
            await MessageDialogService.ShowErrorAsync("Ошибка", header + message + ".");
        }



        /// <summary>
        /// Maps an axis value to the bound amplitude collection; any other value throws.
        /// </summary>
        private ReportsTemplatesWorks.ObservableCollection_DataGridItemAmpl GetAmplTable(int table)
        {
            return table switch
            {
                (int)Axis.XAxis => TemplateControlsLink.DataGridViewAmplX,
                (int)Axis.YAxis => TemplateControlsLink.DataGridViewAmplY,
                (int)Axis.ZAxis => TemplateControlsLink.DataGridViewAmplZ,
                _ => throw new ArgumentOutOfRangeException(nameof(table))
            };
        }


        /// <summary>
        /// Maps an axis value to the bound GFC collection; any other value throws.
        /// </summary>
        private ReportsTemplatesWorks.ObservableCollection_DataGridItemGFC GetGfcTable(int table)
        {
            return table switch
            {
                (int)Axis.XAxis => TemplateControlsLink.DataGridViewGFCX,
                (int)Axis.YAxis => TemplateControlsLink.DataGridViewGFCY,
                (int)Axis.ZAxis => TemplateControlsLink.DataGridViewGFCZ,
                _ => throw new ArgumentOutOfRangeException(nameof(table))
            };
        }


        /// <summary>
        /// Switches to the table's tab, focuses its grid and selects the row and column. col must
        /// be a valid index into Columns, or the indexer throws.
        /// </summary>
        public void LookupTableCell(bool tableType_trueAmpl_falseGFC, int table, int row, int col)
        {
            TabControl1.SelectedIndex = GetTableTabIndex(tableType_trueAmpl_falseGFC, table);
            DataGrid dataGrid = GetTableGrid(tableType_trueAmpl_falseGFC, table);

            dataGrid.Focus();
            dataGrid.SelectedIndex = row;
            dataGrid.CurrentColumn = dataGrid.Columns[col];
        }

        /// <summary>
        /// Amplitude tables sit on tabs starting at 1, and GFC tables on tabs starting at 4. For
        /// example, a table value of 2 gives tab 3 for amplitude and tab 6 for GFC.
        /// </summary>
        private static int GetTableTabIndex(bool tableType_trueAmpl_falseGFC, int table)
        {
            return tableType_trueAmpl_falseGFC
                ? 1 + table
                : 4 + table;
        }

        /// <summary>
        /// Returns the grid control rather than the collection. The X-axis grids are the unsuffixed
        /// DataGridViewAmpl and DataGridViewGFC.
        /// </summary>
        private DataGrid GetTableGrid(bool tableType_trueAmpl_falseGFC, int table)
        {
            if (tableType_trueAmpl_falseGFC)
            {
                return table switch
                {
                    (int)Axis.XAxis => DataGridViewAmpl,
                    (int)Axis.YAxis => DataGridViewAmplY,
                    (int)Axis.ZAxis => DataGridViewAmplZ,
                    _ => throw new ArgumentOutOfRangeException(nameof(table))
                };
            }

            return table switch
            {
                (int)Axis.XAxis => DataGridViewGFC,
                (int)Axis.YAxis => DataGridViewGFCY,
                (int)Axis.ZAxis => DataGridViewGFCZ,
                _ => throw new ArgumentOutOfRangeException(nameof(table))
            };
        }

        /// <summary>
        /// Routes the edit to shared validation, with the axis found from which amplitude grid
        /// raised the event.
        /// </summary>
        private void DataGrid_CellEditEnded_Ampl(object? sender, DataGridCellEditEndedEventArgs e)
        {
            DataGrid_ValidateInput(true, GetAmplTableIndex(sender), e);
        }
        /// <summary>
        /// Routes the edit to shared validation, with the axis found from which GFC grid raised the
        /// event.
        /// </summary>
        private void DataGrid_CellEditEnded_GFC(object? sender, DataGridCellEditEndedEventArgs e)
        {
            DataGrid_ValidateInput(false, GetGfcTableIndex(sender), e);
        }

        /// <summary>
        /// Compares by reference against the three amplitude grids; any other sender throws.
        /// </summary>
        private int GetAmplTableIndex(object? sender)
        {
            if (sender == DataGridViewAmpl) return (int)Axis.XAxis;
            if (sender == DataGridViewAmplY) return (int)Axis.YAxis;
            if (sender == DataGridViewAmplZ) return (int)Axis.ZAxis;
            throw new ArgumentOutOfRangeException(nameof(sender));
        }

        /// <summary>
        /// Compares by reference against the three GFC grids; any other sender throws.
        /// </summary>
        private int GetGfcTableIndex(object? sender)
        {
            if (sender == DataGridViewGFC) return (int)Axis.XAxis;
            if (sender == DataGridViewGFCY) return (int)Axis.YAxis;
            if (sender == DataGridViewGFCZ) return (int)Axis.ZAxis;
            throw new ArgumentOutOfRangeException(nameof(sender));
        }

        /// <summary>
        /// async void because it is called from event handlers, so exceptions are not returned to a
        /// caller. Edits that were cancelled rather than committed are ignored.
        /// </summary>
        private async void DataGrid_ValidateInput(bool tableType_trueAmpl_falseGFC, int table, DataGridCellEditEndedEventArgs e)
        {
            if (e.EditAction != DataGridEditAction.Commit) return;

            // Фантом-строка: при вводе после коммита — промоутим эту ячейку в реальную
            if (tableType_trueAmpl_falseGFC)
            {
                if (e.Row.DataContext is DataGridItemAmpl itemAmpl && itemAmpl.IsPhantom)
                {
                    // Only a non-empty Amplitude promotes the phantom row. Either way the phantom
                    // row skips cell validation.
                    if (!string.IsNullOrEmpty(itemAmpl.Amplitude))
                        PromotePhantomAmpl(GetAmplTable(table));
                    return;
                }
            }
            else
            {
                if (e.Row.DataContext is DataGridItemGFC itemGfc && itemGfc.IsPhantom)
                {
                    // For GFC rows, Frequency is the field that decides promotion.
                    if (!string.IsNullOrEmpty(itemGfc.Frequency))
                        PromotePhantomGFC(GetGfcTable(table));
                    return;
                }
            }

            // Regular rows are validated using the row index and the column's DisplayIndex.
            await CheckCellInputAsync(tableType_trueAmpl_falseGFC, table, e.Row.Index, e.Column.DisplayIndex);
        }

        private void DataGrid_SelectionChanged_Ampl(object? sender, SelectionChangedEventArgs e)
        {
            // Keeps the selected row visible when the selection is set from code, such as
            // LookupTableCell or row deletion.
            if (sender is DataGrid grd) grd.ScrollIntoView(grd.SelectedItem, null);
        }

        private void DataGrid_SelectionChanged_GFC(object? sender, SelectionChangedEventArgs e)
        {
            if (sender is DataGrid grd) grd.ScrollIntoView(grd.SelectedItem, null);
        }

        /// <summary>
        /// Maps a grid to its table type and axis for the deletion logic; an unknown grid throws.
        /// </summary>
        private (bool isAmpl, int tableIndex) GetTableInfo(DataGrid grid)
        {
            if (grid == DataGridViewAmpl) return (true, (int)Axis.XAxis);
            if (grid == DataGridViewAmplY) return (true, (int)Axis.YAxis);
            if (grid == DataGridViewAmplZ) return (true, (int)Axis.ZAxis);
            if (grid == DataGridViewGFC) return (false, (int)Axis.XAxis);
            if (grid == DataGridViewGFCY) return (false, (int)Axis.YAxis);
            if (grid == DataGridViewGFCZ) return (false, (int)Axis.ZAxis);
            throw new ArgumentException("Unknown grid", nameof(grid));
        }

        /// <summary>
        /// Handles Delete only when no earlier handler has handled it, and then marks it handled.
        /// </summary>
        private void DataGrid_KeyDown_TableCRUD(object? sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete && !e.Handled)
            {
                if (sender is DataGrid grid)
                {
                    DeleteRowFromGrid(grid);
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Lets typing on a selected row start editing, with the typed characters as the new cell
        /// text.
        /// </summary>
        private void DataGrid_TextInput_CellActivate(object? sender, TextInputEventArgs e)
        {
            // A TextBox source means a cell is already being edited, so the text goes to it
            // normally.
            if (e.Handled || e.Source is TextBox)
                return;

            if (sender is not DataGrid grid)
                return;

            if (grid.SelectedIndex < 0)
                return;

            // Editing is blocked while template work is running or started.
            if (TemplateWorkControllerLink.IsRunning || TemplateWorkControllerLink.IsStarted)
                return;

            // Control characters, such as Enter or Tab arriving as text input, do not start an
            // edit.
            if (string.IsNullOrEmpty(e.Text) || e.Text.Any(char.IsControl))
                return;

            // Read-only and checkbox columns cannot take text, so the first editable text column
            // is used instead. If there is none, the input is ignored.
            if (grid.CurrentColumn == null || grid.CurrentColumn.IsReadOnly || grid.CurrentColumn is DataGridCheckBoxColumn)
            {
                DataGridTextColumn? editableColumn = grid.Columns
                    .OfType<DataGridTextColumn>()
                    .FirstOrDefault(c => !c.IsReadOnly);
                if (editableColumn == null)
                    return;

                grid.CurrentColumn = editableColumn;
            }

            // If the grid refuses to enter edit mode, the event is left unhandled.
            if (!grid.BeginEdit())
                return;

            string typedText = e.Text;
            // The event is marked handled only after BeginEdit succeeded, so the grid does not
            // also process the text.
            e.Handled = true;

            // The editor is found through the focused element after BeginEdit returns. If no
            // TextBox has focus by then, the typed text is dropped.
            Dispatcher.UIThread.Post(() =>
            {
                if (TopLevel.GetTopLevel(grid)?.FocusManager?.GetFocusedElement() is TextBox editor)
                {
                    editor.Text = typedText;
                    editor.CaretIndex = typedText.Length;
                }
            }, DispatcherPriority.Input);
        }

        /// <summary>
        /// Removes the selected row unless template work is running, nothing is selected, or the
        /// row is the phantom row. Selection then stays at the same index, clamped to the last row.
        /// For example, with four real rows plus a phantom, deleting index 3 leaves 4 items and
        /// selects index 3, the phantom.
        /// </summary>
        private void DeleteRowFromGrid(DataGrid grid)
        {
            if (TemplateWorkControllerLink.IsRunning || TemplateWorkControllerLink.IsStarted)
                return;

            int selectedIndex = grid.SelectedIndex;
            if (selectedIndex < 0)
                return;

            (bool isAmpl, int tableIndex) = GetTableInfo(grid);

            if (isAmpl)
            {
                var table = GetAmplTable(tableIndex);
                if (selectedIndex < table.Count && !table[selectedIndex].IsPhantom)
                {
                    table.RemoveAt(selectedIndex);
                    // If the table is empty after removal, Count - 1 is -1, which clears the
                    // selection.
                    grid.SelectedIndex = Math.Min(selectedIndex, table.Count - 1);
                }
            }
            else
            {
                var table = GetGfcTable(tableIndex);
                if (selectedIndex < table.Count && !table[selectedIndex].IsPhantom)
                {
                    table.RemoveAt(selectedIndex);
                    grid.SelectedIndex = Math.Min(selectedIndex, table.Count - 1);
                }
            }
        }

        /// <summary>
        /// Applies the phantom-row rule to all six tables.
        /// </summary>
        private void EnsurePhantomRows()
        {
            EnsurePhantomAmpl(TemplateControlsLink.DataGridViewAmplX);
            EnsurePhantomAmpl(TemplateControlsLink.DataGridViewAmplY);
            EnsurePhantomAmpl(TemplateControlsLink.DataGridViewAmplZ);
            EnsurePhantomGFC(TemplateControlsLink.DataGridViewGFCX);
            EnsurePhantomGFC(TemplateControlsLink.DataGridViewGFCY);
            EnsurePhantomGFC(TemplateControlsLink.DataGridViewGFCZ);
        }

        /// <summary>
        /// Walks backwards so RemoveAt never shifts indices not yet visited. After this, the table
        /// has exactly one phantom row, at its end.
        /// </summary>
        private void EnsurePhantomAmpl(ObservableCollection_DataGridItemAmpl table)
        {
            for (int i = table.Count - 1; i >= 0; i--)
            {
                if (table[i].IsPhantom)
                    table.RemoveAt(i);
            }
            AddPhantomAmpl(table);
        }

        /// <summary>
        /// Same as EnsurePhantomAmpl, for GFC rows.
        /// </summary>
        private void EnsurePhantomGFC(ObservableCollection_DataGridItemGFC table)
        {
            for (int i = table.Count - 1; i >= 0; i--)
            {
                if (table[i].IsPhantom)
                    table.RemoveAt(i);
            }
            AddPhantomGFC(table);
        }

        /// <summary>
        /// The new row has IsPhantom set and every other field at its default.
        /// </summary>
        private void AddPhantomAmpl(ObservableCollection_DataGridItemAmpl table)
        {
            table.Add(new DataGridItemAmpl { IsPhantom = true });
        }

        /// <summary>
        /// Same as AddPhantomAmpl, for GFC rows: IsPhantom is set and every other field is left at
        /// its default.
        /// </summary>
        private void AddPhantomGFC(ObservableCollection_DataGridItemGFC table)
        {
            table.Add(new DataGridItemGFC { IsPhantom = true });
        }
        #endregion
    }
}
