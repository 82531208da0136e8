/*
 * Drives a Python script, uno_bridge.py, in a child process that edits spreadsheets through
 * LibreOffice UNO, over a line-based JSON protocol on stdin and stdout. Each public operation
 * sends one JSON object with a "cmd" field plus its arguments through _Cmd, then reads exactly one
 * reply line; most then check that the reply's "ok" is true through _ReadOk. The process and its
 * three streams are shared state: _StartProcess sets them and _Kill clears them, and any command
 * sent while they are null throws. Connect_And_CreateDocument must come first; CloseDocument or
 * Dispose ends the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;
using SpreadsheetWorks.UnoReportGenerating;

namespace SpreadsheetWorks.PythonUnoReportGenerating
{
    public sealed class PythonUnoSpreadsheetGenerator : ISpreadsheetDocument, IDisposable
    {
        /// <summary>
        /// Null while no bridge is running; every command needs it and its streams, and _Kill puts
        /// all four back to null.
        /// </summary>
        private Process? _process;
        private StreamWriter? _stdin;
        private StreamReader? _stdout;
        /// <summary>
        /// Collects all of the bridge's stderr until the stream closes; it is read only when stdout
        /// closes without a reply.
        /// </summary>
        private Task<string>? _stderr;
        /// <summary>
        /// Makes Dispose run its cleanup only once.
        /// </summary>
        private bool _disposed;

        // ─── Diagnostic connectivity ──────────────────────────────────
        public bool TryConnect(out Exception? exception)
        {
            exception = null;
            try
            {
                // Any failure here becomes false with a wrapped exception: no script file, no
                // interpreter, a failed bootstrap or an error reply.
                _StartProcess();
                _Cmd("try_connect");
                _ReadOk();
                // The bridge is ended again, so nothing is left running when the caller gives up
                // (a cancelled save dialog); Connect_And_CreateDocument starts it anew.
                _Kill();
                return true;
            }
            catch (Exception ex)
            {
                // The original exception is kept as the inner exception, and its message is
                // appended after the setup hints.
                exception = new InvalidOperationException(
                    $"Python UNO bridge (uno_bridge.py) не запустился или UNO bootstrap провалился.\n" +
                    $"Убедитесь, что python3 и LibreOffice установлены и `python3 -c 'import uno'` работает.\n" +
                    $"Детали: {ex.Message}", ex);
                _Kill();
                return false;
            }
        }

        // ─── Document lifecycle ───────────────────────────────────────
        public void Connect_And_CreateDocument(string documentFullPath)
        {
            // Starts a bridge only when none is running; TryConnect ends its own process, so a
            // call made after it always gets a fresh one.
            if (_process == null) _StartProcess();
            _Cmd("connect_and_create", w => w.WriteString("path", documentFullPath));
            _ReadOk();
        }

        public void ExportToPdf(string pdfPath)
        {
            _Cmd("export_pdf", w => w.WriteString("path", pdfPath));
            _ReadOk();
        }

        /// <summary>
        /// Saves only; the bridge keeps running until CloseDocument or Dispose.
        /// </summary>
        public void SaveDocument()
        {
            _Cmd("save_document");
            _ReadOk();
        }

        public void CloseDocument()
        {
            // With no bridge running this returns at once, so calling it twice or before
            // connecting does nothing.
            if (_process == null) return;
            try
            {
                _Cmd("close_document");
                _ReadOk();
            }
            finally
            {
                // The process is ended even when close_document fails or the bridge has died, and
                // the exception still propagates.
                _Kill();
            }
        }

        /// <summary>
        /// Every argument is sent as given, defaults included, so the script always receives all
        /// six fields.
        /// </summary>
        public void SetDocumentPrintParams(int marginLeft = 2000, int marginRight = 2000, int marginTop = 2000, int marginBottom = 2000, bool paperOrientationLandscape = false, int printScale = 100)
        {
            _Cmd("set_document_print_params", w =>
            {
                w.WriteNumber("margin_left", marginLeft);
                w.WriteNumber("margin_right", marginRight);
                w.WriteNumber("margin_top", marginTop);
                w.WriteNumber("margin_bottom", marginBottom);
                w.WriteBoolean("landscape", paperOrientationLandscape);
                w.WriteNumber("print_scale", printScale);
            });
            _ReadOk();
        }

        public void SetPrintArea(int endColumn, int endRow, int pageHeight)
        {
            _Cmd("set_print_area", w =>
            {
                w.WriteNumber("end_column", endColumn);
                w.WriteNumber("end_row", endRow);
                w.WriteNumber("page_height", pageHeight);
            });
            _ReadOk();
        }

        public void SetDefaultRowsHeightsAndColsWidths(double rowHeight, double colWidth, int columnCount = 0)
        {
            _Cmd("set_default_rows_heights_and_cols_widths", w =>
            {
                w.WriteNumber("row_height", rowHeight);
                w.WriteNumber("col_width", colWidth);
            });
            _ReadOk();
        }

        public void SetDefaultFontName(string fontName)
        {
            _Cmd("set_default_font_name", w => w.WriteString("font_name", fontName));
            _ReadOk();
        }

        public void SetDefaultFontHeight(float fontHeight)
        {
            _Cmd("set_default_font_height", w => w.WriteNumber("font_height", fontHeight));
            _ReadOk();
        }

        public void SetRowHeight(int cellRow, int sizeInMmDiv100)
        {
            _Cmd("set_row_height", w =>
            {
                w.WriteNumber("cell_row", cellRow);
                w.WriteNumber("size", sizeInMmDiv100);
            });
            _ReadOk();
        }

        // ─── Structure ────────────────────────────────────────────────
        public int SpreadsheetsCount
        {
            get
            {
                _Cmd("get_spreadsheets_count");
                var resp = _ReadResponse();
                // Unlike most methods, the reply's "ok" is not checked here: a reply without
                // "count" yields -1 rather than an exception.
                return resp.TryGetProperty("count", out var c) ? c.GetInt32() : -1;
            }
        }

        public void SetWorkingSpreadsheet(int index)
        {
            _Cmd("set_working_spreadsheet", w => w.WriteNumber("index", index));
            _ReadOk();
        }

        public void InsertSpreadsheet(string name, short index)
        {
            _Cmd("insert_spreadsheet", w =>
            {
                w.WriteString("name", name);
                w.WriteNumber("index", index);
            });
            _ReadOk();
        }

        // ─── Cell ops ─────────────────────────────────────────────────
        public void JustSetCellNumericValue(string cellCol, int cellRow, double numericValue)
        {
            _Cmd("just_set_cell_numeric_value", w =>
            {
                w.WriteString("col", cellCol);
                w.WriteNumber("row", cellRow);
                w.WriteNumber("value", numericValue);
            });
            _ReadOk();
        }

        public void JustSetCellStringValue(string cellCol, int cellRow, string stringValue)
        {
            _Cmd("just_set_cell_string_value", w =>
            {
                w.WriteString("col", cellCol);
                w.WriteNumber("row", cellRow);
                // A null value is sent as an empty string, so the JSON field is never null; the
                // other text methods below do the same.
                w.WriteString("value", stringValue ?? "");
            });
            _ReadOk();
        }

        public void JustSetCellTextOnVCenter(string cellCol, int cellRow, string cellText)
        {
            _Cmd("just_set_cell_text_on_v_center", w =>
            {
                w.WriteString("col", cellCol);
                w.WriteNumber("row", cellRow);
                w.WriteString("text", cellText ?? "");
            });
            _ReadOk();
        }

        public void JustSetCellTextOnVCenterWithBoldSuffix(string cellCol, int cellRow, string normalText, string boldText)
        {
            _Cmd("just_set_cell_text_on_v_center_with_bold_suffix", w =>
            {
                w.WriteString("col", cellCol);
                w.WriteNumber("row", cellRow);
                w.WriteString("normal_text", normalText ?? "");
                w.WriteString("bold_text", boldText ?? "");
            });
            _ReadOk();
        }

        public void JustSetCellTextOnVCenterWithBoldSegments(string cellCol, int cellRow, string normal1, string bold1, string normal2, string bold2)
        {
            _Cmd("just_set_cell_text_on_v_center_with_bold_segments", w =>
            {
                w.WriteString("col", cellCol);
                w.WriteNumber("row", cellRow);
                w.WriteString("normal1", normal1 ?? "");
                w.WriteString("bold1", bold1 ?? "");
                w.WriteString("normal2", normal2 ?? "");
                w.WriteString("bold2", bold2 ?? "");
            });
            _ReadOk();
        }

        public void JustMergeSetTextAtCenterWithUnderline(string c1, int r1, string c2, int r2, string cellText)
        {
            _Cmd("just_merge_set_text_at_center_with_underline", w =>
            {
                w.WriteString("c1", c1); w.WriteNumber("r1", r1);
                w.WriteString("c2", c2); w.WriteNumber("r2", r2);
                w.WriteString("text", cellText ?? "");
            });
            _ReadOk();
        }

        /// <summary>
        /// The enums travel as their integer values, so the script has to map the same numbers back
        /// to alignments.
        /// </summary>
        public void JustMergeSetTextAlignWrap(string c1, int r1, string c2, int r2, string cellText,
            CellHoriJustify hAlign = CellHoriJustify.CENTER, CellVertJustify vAlign = CellVertJustify.CENTER, bool wrap = false)
        {
            _Cmd("just_merge_set_text_align_wrap", w =>
            {
                w.WriteString("c1", c1); w.WriteNumber("r1", r1);
                w.WriteString("c2", c2); w.WriteNumber("r2", r2);
                w.WriteString("text", cellText ?? "");
                w.WriteNumber("h_align", (int)hAlign);
                w.WriteNumber("v_align", (int)vAlign);
                w.WriteBoolean("wrap", wrap);
            });
            _ReadOk();
        }

        public void JustMergeIntervalAsTableCellAndSetText(string c1, int r1, string c2, int r2, string cellText)
        {
            // The two overloads send different command names, one per argument form, so the script
            // can tell column letters from numeric column indices.
            _Cmd("just_merge_interval_as_table_cell_by_name", w =>
            {
                w.WriteString("c1", c1); w.WriteNumber("r1", r1);
                w.WriteString("c2", c2); w.WriteNumber("r2", r2);
                w.WriteString("text", cellText ?? "");
            });
            _ReadOk();
        }

        public void JustMergeIntervalAsTableCellAndSetText(int c1, int r1, int c2, int r2, string cellText)
        {
            _Cmd("just_merge_interval_as_table_cell_by_pos", w =>
            {
                w.WriteNumber("c1", c1); w.WriteNumber("r1", r1);
                w.WriteNumber("c2", c2); w.WriteNumber("r2", r2);
                w.WriteString("text", cellText ?? "");
            });
            _ReadOk();
        }

        /// <summary>
        /// If values or widths is null, the callback throws inside _Cmd before anything is written
        /// to stdin, so the bridge never sees half a command. Array lengths are not compared here.
        /// </summary>
        public void JustPrintTableRow(int c1, int r1, string[] values, int[] widths, int height)
        {
            _Cmd("just_print_table_row", w =>
            {
                w.WriteNumber("c1", c1);
                w.WriteNumber("r1", r1);
                w.WriteNumber("height", height);
                _WriteStrArr(w, "values", values);
                _WriteIntArr(w, "widths", widths);
            });
            _ReadOk();
        }

        public void JustPrintTableRowWithNumberFormats(int c1, int r1, string[] values, int[] widths, int height, string[] formats)
        {
            _Cmd("just_print_table_row_with_formats", w =>
            {
                w.WriteNumber("c1", c1);
                w.WriteNumber("r1", r1);
                w.WriteNumber("height", height);
                _WriteStrArr(w, "values", values);
                _WriteIntArr(w, "widths", widths);
                _WriteStrArr(w, "formats", formats);
            });
            _ReadOk();
        }

        public void JustPrintTableRowWithNumberFormatsAndRedPaint(int c1, int r1, string[] values, int[] widths, int height, string[] formats, bool[] redPaint)
        {
            _Cmd("just_print_table_row_with_formats_and_red", w =>
            {
                w.WriteNumber("c1", c1);
                w.WriteNumber("r1", r1);
                w.WriteNumber("height", height);
                _WriteStrArr(w, "values", values);
                _WriteIntArr(w, "widths", widths);
                _WriteStrArr(w, "formats", formats);
                _WriteBoolArr(w, "red", redPaint);
            });
            _ReadOk();
        }

        /// <summary>
        /// The style flags are always sent; a null font name or number format leaves that field out
        /// of the JSON entirely (see _WriteTextStyleArgs).
        /// </summary>
        public void JustSetRangeTextStyle(string c1, int r1, string c2, int r2,
            bool setCharColor = false, int charColor = 0, float charHeight = -1,
            bool setBold = false, bool setItalic = false, string? setFontName = null,
            bool setWrap = false, CellHoriJustify setHoriJustify = CellHoriJustify.STANDARD,
            CellVertJustify setVertJustify = CellVertJustify.STANDARD, string? setNumberFormat = null)
        {
            _Cmd("just_set_range_text_style_by_name", w =>
            {
                w.WriteString("c1", c1); w.WriteNumber("r1", r1);
                w.WriteString("c2", c2); w.WriteNumber("r2", r2);
                _WriteTextStyleArgs(w, setCharColor, charColor, charHeight, setBold, setItalic, setFontName, setWrap, setHoriJustify, setVertJustify, setNumberFormat);
            });
            _ReadOk();
        }

        public void JustSetRangeTextStyle(int c1, int r1, int c2, int r2,
            bool setCharColor = false, int charColor = 0, float charHeight = -1,
            bool setBold = false, bool setItalic = false, string? setFontName = null,
            bool setWrap = false, CellHoriJustify setHoriJustify = CellHoriJustify.STANDARD,
            CellVertJustify setVertJustify = CellVertJustify.STANDARD, string? setNumberFormat = null)
        {
            _Cmd("just_set_range_text_style_by_pos", w =>
            {
                w.WriteNumber("c1", c1); w.WriteNumber("r1", r1);
                w.WriteNumber("c2", c2); w.WriteNumber("r2", r2);
                _WriteTextStyleArgs(w, setCharColor, charColor, charHeight, setBold, setItalic, setFontName, setWrap, setHoriJustify, setVertJustify, setNumberFormat);
            });
            _ReadOk();
        }

        /// <summary>
        /// A null lineStyle leaves out the "line_style" object; fillColor is sent even when
        /// isNeedToFill is false.
        /// </summary>
        public void JustSetRangeCellsStyle(string c1, int r1, string c2, int r2,
            BorderLine? lineStyle = null, bool isNoneBorders = false, bool isAllOuterBorders = false,
            bool isAllBorders = false, bool lb = false, bool rb = false, bool tb = false,
            bool bb = false, bool ivb = false, bool ihb = false, bool isNeedToFill = false, int fillColor = 0xFFFFFF)
        {
            _Cmd("just_set_range_cells_style_by_name", w =>
            {
                w.WriteString("c1", c1); w.WriteNumber("r1", r1);
                w.WriteString("c2", c2); w.WriteNumber("r2", r2);
                _WriteBorderFillArgs(w, lineStyle, isNoneBorders, isAllOuterBorders, isAllBorders, lb, rb, tb, bb, ivb, ihb, isNeedToFill, fillColor);
            });
            _ReadOk();
        }

        public void JustSetRangeCellsStyle(int c1, int r1, int c2, int r2,
            BorderLine? lineStyle = null, bool isNoneBorders = false, bool isAllOuterBorders = false,
            bool isAllBorders = false, bool lb = false, bool rb = false, bool tb = false,
            bool bb = false, bool ivb = false, bool ihb = false, bool isNeedToFill = false, int fillColor = 0xFFFFFF)
        {
            _Cmd("just_set_range_cells_style_by_pos", w =>
            {
                w.WriteNumber("c1", c1); w.WriteNumber("r1", r1);
                w.WriteNumber("c2", c2); w.WriteNumber("r2", r2);
                _WriteBorderFillArgs(w, lineStyle, isNoneBorders, isAllOuterBorders, isAllBorders, lb, rb, tb, bb, ivb, ihb, isNeedToFill, fillColor);
            });
            _ReadOk();
        }

        // ─── Images ───────────────────────────────────────────────────
        public void InsertImage(string fullFilepath, int x, int y, int width, int height)
        {
            _Cmd("insert_image", w =>
            {
                w.WriteString("path", fullFilepath);
                w.WriteNumber("x", x);
                w.WriteNumber("y", y);
                w.WriteNumber("width", width);
                w.WriteNumber("height", height);
            });
            _ReadOk();
        }

        // ─── Geometry ─────────────────────────────────────────────────
        public int GetRowHeightMmMul100(int rowIndex)
        {
            // The geometry queries check "ok" themselves and throw a fixed message without the
            // bridge's error text; a reply without "ok" makes GetProperty throw
            // KeyNotFoundException.
            _Cmd("get_row_height", w => w.WriteNumber("row_index", rowIndex));
            var resp = _ReadResponse();
            if (!resp.GetProperty("ok").GetBoolean())
                throw new InvalidOperationException("Python UNO bridge: get_row_height failed");
            return resp.GetProperty("height").GetInt32();
        }

        public bool IsRowEmpty(int rowIndex, int colCount)
        {
            _Cmd("is_row_empty", w =>
            {
                w.WriteNumber("row_index", rowIndex);
                w.WriteNumber("col_count", colCount);
            });
            var resp = _ReadResponse();
            if (!resp.GetProperty("ok").GetBoolean())
                throw new InvalidOperationException("Python UNO bridge: is_row_empty failed");
            // A missing "empty" field makes GetProperty throw rather than return false.
            return resp.GetProperty("empty").GetBoolean();
        }

        public int GetColWidthMmMul100(int colIndex)
        {
            _Cmd("get_col_width", w => w.WriteNumber("col_index", colIndex));
            var resp = _ReadResponse();
            if (!resp.GetProperty("ok").GetBoolean())
                throw new InvalidOperationException("Python UNO bridge: get_col_width failed");
            return resp.GetProperty("width").GetInt32();
        }

        public bool IsColEmpty(int colIndex, int rowCount)
        {
            _Cmd("is_col_empty", w =>
            {
                w.WriteNumber("col_index", colIndex);
                w.WriteNumber("row_count", rowCount);
            });
            var resp = _ReadResponse();
            if (!resp.GetProperty("ok").GetBoolean())
                throw new InvalidOperationException("Python UNO bridge: is_col_empty failed");
            return resp.GetProperty("empty").GetBoolean();
        }

        public void SetColWidth(int colIndex, int widthMmMul100)
        {
            _Cmd("set_col_width", w =>
            {
                w.WriteNumber("col_index", colIndex);
                w.WriteNumber("width", widthMmMul100);
            });
            _ReadOk();
        }

        /// <summary>
        /// This class always reports itself as the LibreOffice-based generator.
        /// </summary>
        public bool IsOpenOfficeGenerator() => true;

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            _Kill();
        }

        // ─── Process plumbing ─────────────────────────────────────────
        private void _StartProcess()
        {
            // The script is located before anything is started, so a missing script throws
            // FileNotFoundException with no process created.
            var scriptPath = _FindBridgeScript();
            // An empty string means no LibreOffice install was found; then no UNO environment
            // variables are set below.
            var loDir =  _FindLoDir();

            // Use python.exe (console) rather than pythonw.exe (no console)
            // so the bridge round-trips on stdout work reliably.
            string pythonExe;
            if (OperatingSystem.IsWindows() && !string.IsNullOrEmpty(loDir))
            {
                var candidate = Path.Combine(loDir, "python.exe");
                // On Windows the interpreter inside the LibreOffice program directory is
                // preferred; if it is missing, "python" from PATH is used.
                pythonExe = File.Exists(candidate) ? candidate : "python";
            }
            else
            {
                // Debian's python3-uno belongs to /usr/bin/python3, which another python3 may shadow on PATH.
                pythonExe = OperatingSystem.IsLinux() && File.Exists("/usr/bin/python3") ? "/usr/bin/python3" : "python3";
            }

            // The script path is quoted so a directory with spaces stays one argument.
            var psi = new ProcessStartInfo(pythonExe, $"\"{scriptPath}\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardInputEncoding = new UTF8Encoding(false),
                StandardOutputEncoding = new UTF8Encoding(false),
                StandardErrorEncoding = new UTF8Encoding(false)
            };
            // These make Python read and write UTF-8 whatever the system locale, and write stdout
            // without buffering, so each reply line reaches ReadLine as soon as it is printed.
            psi.Environment["PYTHONIOENCODING"] = "utf-8";
            psi.Environment["PYTHONUTF8"] = "1";
            psi.Environment["PYTHONUNBUFFERED"] = "1";

            // Make Python's `import uno` find LibreOffice's bundled UNO libs,
            // even when the interpreter is an unrelated system Python (where
            // pyuno was never installed to site-packages).
            if (!string.IsNullOrEmpty(loDir))
            {
                // Both variables point at the same LibreOffice program directory.
                psi.Environment["LO_PROGRAM_DIR"] = loDir;
                psi.Environment["UNO_PATH"] = loDir;
                if (OperatingSystem.IsWindows())
                {
                    // pyuno's native loader reads `fundamental_ini` from
                    // LO_PROGRAM_DIR${UNO_INIFILE_PATTERN}. The actual INI
                    // shipped by LibreOffice for Windows is `fundamental.ini`,
                    // not `fundamentalrc` (the 'rc' name is Unix-only). Pick
                    // whichever exists to avoid the default 'fundamentalrc'
                    // fallback that triggers "'fundamentalrc' not found".
                    string iniName = Path.Combine(loDir, "fundamental.ini");
                    if (!File.Exists(iniName))
                        iniName = Path.Combine(loDir, "fundamentalrc");
                    // Backslashes become forward slashes for the pathname URL form, e.g.
                    // C:\LO\program\fundamental.ini turns into
                    // vnd.sun.star.pathname:C:/LO/program/fundamental.ini.
                    psi.Environment["URE_BOOTSTRAP"] = "vnd.sun.star.pathname:" + iniName.Replace('\\', '/');
                    var origPath = Environment.GetEnvironmentVariable("PATH") ?? "";
                    // The LibreOffice directory goes before the parent's PATH with the Windows ';'
                    // separator, e.g. "C:\Windows" becomes loDir + ";C:\Windows"; an empty PATH
                    // becomes loDir alone.
                    psi.Environment["PATH"] = string.IsNullOrEmpty(origPath) ? loDir : loDir + ";" + origPath;
                }
                else
                {
                    // Off Windows the rc file name is used without checking that it exists.
                    psi.Environment["URE_BOOTSTRAP"] = "vnd.sun.star.pathname:" + loDir + "/fundamentalrc";
                    psi.Environment["SAL_ENABLE_FILE_LOCKING"] = "1";
                }
            }

            // The streams are taken only after a successful start; if Start throws, the fields
            // keep their previous values.
            _process = Process.Start(psi) ?? throw new InvalidOperationException("Process.Start вернул null");
            _stdin = _process.StandardInput;
            _stdout = _process.StandardOutput;
            // Stderr is drained from the start, so warnings never fill its pipe and block the bridge.
            _stderr = _process.StandardError.ReadToEndAsync();
        }

        /// <summary>
        /// Looks in the host's base directory first, then in the directory of this assembly; the
        /// first existing uno_bridge.py wins.
        /// </summary>
        private static string _FindBridgeScript()
        {
            // Output dir of the running host
            var baseDir = AppContext.BaseDirectory;
            var candidate = Path.Combine(baseDir, "uno_bridge.py");
            if (File.Exists(candidate)) return candidate;
            // Directory of the executing assembly
            candidate = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? ".", "uno_bridge.py");
            if (File.Exists(candidate)) return candidate;
            throw new FileNotFoundException(
                "uno_bridge.py не найден в output-директории приложения. " +
                "Убедитесь, что файл включён в csproj как Content с CopyToOutputDirectory.", "uno_bridge.py");
        }

        private static string _FindLoDir()
        {
            // Returns "" when no soffice executable is found, which turns off the
            // LibreOffice-specific setup in _StartProcess.
            var soffice = LibreOfficeLocator.FindLibreOfficeExecutable();
            if (soffice == null) return "";
            var dir = Path.GetDirectoryName(soffice) ?? "";
            // install_path semantics: directory containing fundamentalrc/bootstrap.ini.
            // If the detected soffice isn't in an install with fundamentalrc, try well-known program dirs.
            var iniName = OperatingSystem.IsWindows() ? "fundamental.ini" : "fundamentalrc";
            // The fixed fallback directories are tried only when the ini file is not next to
            // soffice; if none of them has it, the soffice directory is still returned. On Windows
            // the name sought is fundamental.ini, which is not expected in those directories, so
            // the soffice directory comes back.
            if (!File.Exists(Path.Combine(dir, iniName)))
            {
                var candidates = new[]
                {
                    "/usr/lib/libreoffice/program",
                    "/usr/lib64/libreoffice/program"
                };
                foreach (var c in candidates)
                    if (File.Exists(Path.Combine(c, iniName))) return c;
            }
            return dir;
        }

        private void _Cmd(string cmd, Action<Utf8JsonWriter>? body = null)
        {
            if (_stdin == null) throw new InvalidOperationException("Python UNO bridge process не запущен");
            using var ms = new MemoryStream();
            // The writer is disposed before ToArray so its buffered output is flushed into the
            // stream; without that the line could be empty or cut short.
            using (var w = new Utf8JsonWriter(ms))
            {
                w.WriteStartObject();
                w.WriteString("cmd", cmd);
                body?.Invoke(w);
                w.WriteEndObject();
            }
            _stdin.WriteLine(Encoding.UTF8.GetString(ms.ToArray()));
            // Flushed at once: the caller next blocks on ReadLine, and an unflushed command would
            // leave both processes waiting on each other.
            _stdin.Flush();
        }

        /// <summary>Read one response line and assert {"ok": true}; throw otherwise.</summary>
        private void _ReadOk()
        {
            var resp = _ReadResponse();
            // A reply without "ok" throws KeyNotFoundException here instead of the bridge error.
            if (!resp.GetProperty("ok").GetBoolean())
            {
                // The bridge's "error" text is put into the exception; without one, "unknown
                // error" is used.
                var err = resp.TryGetProperty("error", out var e) ? e.GetString() : "unknown error";
                throw new InvalidOperationException($"Python UNO bridge: {err}");
            }
        }

        /// <summary>
        /// A null line means the bridge closed stdout, usually because it crashed. Stderr, drained
        /// in the background since the start, is shown only then, so that the error message can
        /// include Python's output.
        /// </summary>
        private JsonElement _ReadResponse()
        {
            if (_stdout == null) throw new InvalidOperationException("Python UNO bridge process не запущен");
            // Blocks until the bridge writes a full line; one read per command keeps requests and
            // replies paired, so skipping a read would shift every later reply.
            var line = _stdout.ReadLine();
            if (line == null)
            {
                // Try to surface stderr from the bridge to make diagnosis possible.
                string stderrText = "";
                // Result waits until stderr closes; any failure in getting it is swallowed so the
                // stdout-closed message is still thrown.
                try { stderrText = _stderr?.Result.Trim() ?? ""; } catch { }
                var msg = "Python UNO bridge завершился неожиданно (stdout закрыт)";
                if (stderrText.Length > 0) msg += "\nPython stderr:\n" + stderrText;
                throw new InvalidOperationException(msg);
            }
            // A line that is not valid JSON makes Parse throw JsonException.
            return JsonDocument.Parse(line).RootElement;
        }

        /// <summary>
        /// Each step is wrapped separately so one failure does not skip the rest, and the fields
        /// are cleared at the end, so a later command throws "not started" and
        /// Connect_And_CreateDocument starts a new bridge.
        /// </summary>
        private void _Kill()
        {
            // Closing stdin sends end-of-input, which is the script's signal to shut down by
            // itself.
            try { _stdin?.Close(); } catch { }
            // On end-of-input the script closes the document and ends soffice; the tree kill is the
            // fallback for a bridge that does not exit in time.
            try { _process?.WaitForExit(10000); } catch { }
            // true kills the whole process tree, including any office process the bridge started.
            try { _process?.Kill(true); } catch { }
            try { _process?.Dispose(); } catch { }
            _stdin = null;
            _stdout = null;
            _stderr = null;
            _process = null;
        }

        /// <summary>
        /// Null elements become empty strings, while a null array throws from foreach.
        /// </summary>
        private static void _WriteStrArr(Utf8JsonWriter w, string name, string[] values)
        {
            w.WriteStartArray(name);
            foreach (var v in values) w.WriteStringValue(v ?? "");
            w.WriteEndArray();
        }

        private static void _WriteIntArr(Utf8JsonWriter w, string name, int[] values)
        {
            w.WriteStartArray(name);
            foreach (var v in values) w.WriteNumberValue(v);
            w.WriteEndArray();
        }

        private static void _WriteBoolArr(Utf8JsonWriter w, string name, bool[] values)
        {
            w.WriteStartArray(name);
            foreach (var v in values) w.WriteBooleanValue(v);
            w.WriteEndArray();
        }

        private static void _WriteTextStyleArgs(Utf8JsonWriter w,
            bool setCharColor, int charColor, float charHeight,
            bool setBold, bool setItalic, string? setFontName,
            bool setWrap, CellHoriJustify setHoriJustify, CellVertJustify setVertJustify,
            string? setNumberFormat)
        {
            // Every flag is written whether or not it is set; charHeight's default of -1 is sent
            // as -1.
            w.WriteBoolean("set_char_color", setCharColor);
            w.WriteNumber("char_color", charColor);
            w.WriteNumber("char_height", charHeight);
            w.WriteBoolean("set_bold", setBold);
            w.WriteBoolean("set_italic", setItalic);
            w.WriteBoolean("set_wrap", setWrap);
            w.WriteNumber("hori_justify", (int)setHoriJustify);
            w.WriteNumber("vert_justify", (int)setVertJustify);
            if (setFontName != null) w.WriteString("font_name", setFontName);
            if (setNumberFormat != null) w.WriteString("number_format", setNumberFormat);
        }

        private static void _WriteBorderFillArgs(Utf8JsonWriter w,
            BorderLine? lineStyle, bool isNoneBorders, bool isAllOuterBorders,
            bool isAllBorders, bool lb, bool rb, bool tb, bool bb, bool ivb, bool ihb,
            bool isNeedToFill, int fillColor)
        {
            // Without a line style, the "line_style" object is left out instead of sent empty.
            if (lineStyle != null)
            {
                w.WriteStartObject("line_style");
                w.WriteNumber("color", lineStyle.Color);
                // The border weight enum goes out as its integer value.
                w.WriteNumber("weight", (int)lineStyle.BorderWeight);
                w.WriteEndObject();
            }
            w.WriteBoolean("none_borders", isNoneBorders);
            w.WriteBoolean("all_outer", isAllOuterBorders);
            w.WriteBoolean("all_borders", isAllBorders);
            w.WriteBoolean("lb", lb);
            w.WriteBoolean("rb", rb);
            w.WriteBoolean("tb", tb);
            w.WriteBoolean("bb", bb);
            w.WriteBoolean("ivb", ivb);
            w.WriteBoolean("ihb", ihb);
            w.WriteBoolean("need_fill", isNeedToFill);
            w.WriteNumber("fill_color", fillColor);
        }
    }
}
