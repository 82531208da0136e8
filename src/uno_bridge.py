"""LibreOffice Calc bridge for PythonUnoSpreadsheetGenerator.

Reads one JSON command a line on stdin ({"cmd": name, ...arguments}) and answers each with one
JSON line on stdout: {"ok": true, ...} or {"ok": false, "error": text}. The office runs headless
as a child process with its own profile; it ends when the document is closed or stdin ends.
"by_name" commands take a column letter and a 1-based row, "by_pos" ones 0-based indices;
sizes are in 1/100 mm, as in UnoSpreadsheetGenerator.
"""
import json
import os
import shutil
import signal
import subprocess
import sys
import tempfile
import time

import uno
from com.sun.star.beans import PropertyValue
from com.sun.star.lang import Locale
from com.sun.star.table import BorderLine, CellRangeAddress, TableBorder
from com.sun.star.awt import Point, Size

HORI = ["STANDARD", "LEFT", "CENTER", "RIGHT", "BLOCK", "REPEAT"]  # SpreadsheetWorks.CellHoriJustify order
CENTER = 2  # CellHoriJustify.CENTER and CellVertJustify.CENTER
CONTENT = 1 | 2 | 4 | 16  # CellFlags VALUE | DATETIME | STRING | FORMULA
LOCALE = Locale("ru", "RU", "")  # the formats ("0,00") use a decimal comma
FILTERS = {".ods": "calc8", ".xls": "MS Excel 97", ".pdf": "calc_pdf_Export"}

st = {"office": None, "profile": None, "ctx": None, "doc": None, "sheet": None, "path": None,
      "font_name": "Times New Roman", "font_height": 14.0}


def _soffice():
    for d in (os.environ.get("LO_PROGRAM_DIR", ""), "/usr/lib/libreoffice/program", "/usr/lib64/libreoffice/program"):
        if d and os.path.isfile(os.path.join(d, "soffice")):
            return os.path.join(d, "soffice")
    found = shutil.which("soffice") or shutil.which("libreoffice")
    if not found:
        raise RuntimeError("soffice not found")
    return found


def _start_office():
    if st["ctx"] is not None:
        return
    st["profile"] = tempfile.mkdtemp(prefix="uno_bridge_")
    pipe = "uno_bridge_%d" % os.getpid()
    st["office"] = subprocess.Popen(
        [_soffice(), "--headless", "--invisible", "--nologo", "--norestore", "--nodefault", "--nolockcheck",
         "-env:UserInstallation=" + uno.systemPathToFileUrl(st["profile"]),
         "--accept=pipe,name=%s;urp;StarOffice.ComponentContext" % pipe],
        stdin=subprocess.DEVNULL, stdout=subprocess.DEVNULL, stderr=subprocess.DEVNULL, start_new_session=True)
    local = uno.getComponentContext()
    resolver = local.ServiceManager.createInstanceWithContext("com.sun.star.bridge.UnoUrlResolver", local)
    deadline = time.time() + 120
    while True:
        try:
            st["ctx"] = resolver.resolve("uno:pipe,name=%s;urp;StarOffice.ComponentContext" % pipe)
            return
        except Exception:
            if st["office"].poll() is not None or time.time() > deadline:
                _stop_office()
                raise RuntimeError("LibreOffice (soffice) did not start")
            time.sleep(0.2)


def _stop_office():
    if st["doc"] is not None:
        try:
            st["doc"].close(True)
        except Exception:
            pass  # the office is ended below all the same
    if st["ctx"] is not None:
        try:
            _create("com.sun.star.frame.Desktop").terminate()
        except Exception:
            pass  # the connection drops while the office quits
    if st["office"] is not None:
        try:
            st["office"].wait(30)
        except subprocess.TimeoutExpired:
            os.killpg(st["office"].pid, signal.SIGKILL)
            st["office"].wait()
    if st["profile"]:
        shutil.rmtree(st["profile"], ignore_errors=True)
    st.update(office=None, profile=None, ctx=None, doc=None, sheet=None)


def _create(name):
    return st["ctx"].ServiceManager.createInstanceWithContext(name, st["ctx"])


def _prop(name, value):
    return PropertyValue(Name=name, Value=value)


def _url(path):
    return uno.systemPathToFileUrl(os.path.abspath(path))


def _cell(col, row):
    return st["sheet"].getCellRangeByName("%s%d" % (col, row)).getCellByPosition(0, 0)


def _range_by_name(c1, r1, c2, r2):
    return st["sheet"].getCellRangeByName("%s%d:%s%d" % (c1, r1, c2, r2))


def _range_by_pos(c1, r1, c2, r2):
    return st["sheet"].getCellRangeByPosition(c1, r1, c2, r2)


def _twips_floor(size):
    # Calc keeps row heights and column widths in whole twips: a size rounded up would make the rows
    # or columns that the generator fits to a page exceed it, spilling onto extra pages.
    return int(int(size * 72 / 127) * 127 / 72)


def _format_key(fmt):
    formats = st["doc"].NumberFormats
    key = formats.queryKey(fmt, LOCALE, False)
    return key if key != -1 else formats.addNew(fmt, LOCALE)


def _text_style(obj, set_char_color=False, char_color=0, char_height=-1, set_bold=False, set_italic=False,
                font_name=None, set_wrap=False, hori_justify=0, vert_justify=0, number_format=None):
    # As UnoSpreadsheetGenerator.SetStyleOfCellsText: only what is asked for is changed.
    if set_char_color:
        obj.CharColor = char_color
    if char_height is not None and char_height >= 0:
        obj.CharHeight = float(char_height)
    if set_bold:
        obj.CharWeight = 150.0
    if set_italic:
        obj.CharPosture = uno.Enum("com.sun.star.awt.FontSlant", "ITALIC")
    if font_name is not None:
        obj.CharFontName = font_name
    if hori_justify:
        obj.HoriJustify = uno.Enum("com.sun.star.table.CellHoriJustify", HORI[hori_justify])
    if vert_justify:
        obj.VertJustify = vert_justify
    if set_wrap:
        obj.IsTextWrapped = True
    if number_format is not None:
        obj.NumberFormat = _format_key(number_format)


def _default_text(obj, wrap, hori, vert):
    _text_style(obj, char_height=st["font_height"], font_name=st["font_name"], set_wrap=wrap,
                hori_justify=hori, vert_justify=vert)


def _borders(obj, line_style=None, none_borders=False, all_outer=False, all_borders=False, lb=False, rb=False,
             tb=False, bb=False, ivb=False, ihb=False, need_fill=False, fill_color=0xFFFFFF):
    # As UnoSpreadsheetGenerator.SetStyleOfCellsBorderFilling.
    if line_style is not None:
        line = BorderLine(line_style["color"] & 0xFFFFFF, 35 * line_style["weight"], 0, 0)  # an ARGB alpha would hide it
    else:
        line = BorderLine(0, 35, 0, 0)
    if none_borders:
        flags = (False,) * 6
    elif all_outer:
        flags = (True, True, True, True, False, False)
    elif all_borders:
        flags = (True,) * 6
    else:
        flags = (lb, rb, tb, bb, ivb, ihb)
    border = TableBorder()
    border.TopLine = border.BottomLine = border.LeftLine = border.RightLine = line
    border.VerticalLine = border.HorizontalLine = line  # inner lines too, or ivb/ihb would clear them
    (border.IsLeftLineValid, border.IsRightLineValid, border.IsTopLineValid, border.IsBottomLineValid,
     border.IsVerticalLineValid, border.IsHorizontalLineValid) = flags
    obj.TableBorder = border
    if need_fill:
        obj.CellBackColor = fill_color


def _table_cell(rng, text):
    # A merged block that looks like one table cell: centred, wrapped, outer borders.
    rng.merge(True)
    _default_text(rng, True, CENTER, CENTER)
    _borders(rng, all_outer=True)
    rng.getCellByPosition(0, 0).setFormula(text)


def _rich_text(col, row, parts):
    # parts: (text, bold) runs written one after another with their own weight.
    cell = _cell(col, row)
    _default_text(cell, False, 0, CENTER)
    cursor = cell.createTextCursor()
    for i, (text, bold) in enumerate(parts):
        if i == 0 or text:
            cursor.CharWeight = 150.0 if bold else 100.0
            cell.insertString(cursor, text, False)


def _table_row(c1, r1, values, widths, height, formats=None, red=None):
    if len(values) != len(widths) or (formats is not None and len(formats) != len(values)) \
            or (red is not None and len(red) != len(values)):
        raise ValueError("values, widths, formats and red differ in length")
    col = c1
    for i, value in enumerate(values):
        if widths[i] <= 0 or height <= 0:
            continue
        rng = _range_by_pos(col, r1, col + widths[i] - 1, r1 + height - 1)
        _table_cell(rng, value)
        if formats is not None and formats[i]:  # "" stands for a null format: the value stays text
            rng.NumberFormat = _format_key(formats[i])
            try:
                rng.getCellByPosition(0, 0).setValue(float(value.replace(",", ".")))
            except ValueError:
                pass
        if red is not None and red[i]:
            _borders(rng, need_fill=True, fill_color=0xFF0000)
            rng.CharColor = 0xFFFFFF
        col += widths[i]


# ─── commands ─────────────────────────────────────────────────────────────────
def try_connect():
    _start_office()


def connect_and_create(path):
    _start_office()
    desktop = _create("com.sun.star.frame.Desktop")
    st["doc"] = desktop.loadComponentFromURL("private:factory/scalc", "_blank", 0, (_prop("Hidden", True),))
    st["doc"].CharLocale = LOCALE
    st["path"] = path
    if st["doc"].Sheets.Count == 0:
        st["doc"].Sheets.insertNewByName("Лист1", 0)
    st["sheet"] = st["doc"].Sheets.getByIndex(0)


def export_pdf(path):
    st["doc"].storeToURL(_url(path), (_prop("FilterName", "calc_pdf_Export"),))


def save_document():
    # As UnoDocHelper.SaveDocument: a copy is stored by the path's extension, then the document is closed.
    ext = os.path.splitext(st["path"])[1].lower()
    if ext not in FILTERS:
        raise ValueError('Bad savefile extension: "%s"' % ext)
    st["doc"].storeToURL(_url(st["path"]), (_prop("FilterName", FILTERS[ext]),))
    close_document()


def close_document():
    _stop_office()


def set_document_print_params(margin_left, margin_right, margin_top, margin_bottom, landscape, print_scale):
    style = st["doc"].StyleFamilies.getByName("PageStyles").getByName(st["sheet"].PageStyle)
    style.IsLandscape = landscape
    style.Width, style.Height = (29700, 21000) if landscape else (21000, 29700)  # A4
    style.LeftMargin, style.RightMargin = margin_left, margin_right
    style.TopMargin, style.BottomMargin = margin_top, margin_bottom
    style.HeaderIsOn = style.FooterIsOn = False
    style.PageScale = print_scale
    style.PrintGrid = style.PrintHeaders = False


def set_print_area(end_column, end_row, page_height):
    # Rows 0..end_row in bands of page_height rows, each band printed on its own page.
    sheet_index = st["sheet"].RangeAddress.Sheet
    bands = (end_row + page_height) // page_height if page_height > 0 else 1
    ranges = []
    for i in range(bands):
        start = i * page_height
        end = min(start + page_height - 1, end_row) if page_height > 0 else end_row
        ranges.append(CellRangeAddress(sheet_index, 0, start, end_column, end))
    st["sheet"].setPrintAreas(tuple(ranges))


def set_default_rows_heights_and_cols_widths(row_height, col_width):
    st["sheet"].Rows.Height = _twips_floor(row_height)
    st["sheet"].Columns.Width = _twips_floor(col_width)


def set_default_font_name(font_name):
    st["font_name"] = font_name


def set_default_font_height(font_height):
    st["font_height"] = float(font_height)


def set_row_height(cell_row, size):
    st["sheet"].Rows.getByIndex(cell_row - 1).Height = _twips_floor(size)


def get_spreadsheets_count():
    return {"count": st["doc"].Sheets.Count if st["doc"] is not None else -1}


def set_working_spreadsheet(index):
    st["sheet"] = st["doc"].Sheets.getByIndex(index)


def insert_spreadsheet(name, index):
    st["doc"].Sheets.insertNewByName(name, index)


def just_set_cell_numeric_value(col, row, value):
    _cell(col, row).setValue(value)


def just_set_cell_string_value(col, row, value):
    _cell(col, row).setFormula(value)


def just_set_cell_text_on_v_center(col, row, text):
    cell = _cell(col, row)
    _default_text(cell, False, 0, CENTER)
    cell.setFormula(text)


def just_set_cell_text_on_v_center_with_bold_suffix(col, row, normal_text, bold_text):
    _rich_text(col, row, [(normal_text, False), (bold_text, True)])


def just_set_cell_text_on_v_center_with_bold_segments(col, row, normal1, bold1, normal2, bold2):
    _rich_text(col, row, [(normal1, False), (bold1, True), (normal2, False), (bold2, True)])


def just_merge_set_text_at_center_with_underline(c1, r1, c2, r2, text):
    rng = _range_by_name(c1, r1, c2, r2)
    rng.merge(True)
    _default_text(rng, False, CENTER, CENTER)
    _borders(rng, bb=True)
    rng.getCellByPosition(0, 0).setFormula(text)


def just_merge_set_text_align_wrap(c1, r1, c2, r2, text, h_align, v_align, wrap):
    rng = _range_by_name(c1, r1, c2, r2)
    rng.merge(True)
    _default_text(rng, wrap, h_align, v_align)
    rng.getCellByPosition(0, 0).setFormula(text)


def just_merge_interval_as_table_cell_by_name(c1, r1, c2, r2, text):
    _table_cell(_range_by_name(c1, r1, c2, r2), text)


def just_merge_interval_as_table_cell_by_pos(c1, r1, c2, r2, text):
    _table_cell(_range_by_pos(c1, r1, c2, r2), text)


def just_print_table_row(c1, r1, height, values, widths):
    _table_row(c1, r1, values, widths, height)


def just_print_table_row_with_formats(c1, r1, height, values, widths, formats):
    _table_row(c1, r1, values, widths, height, formats)


def just_print_table_row_with_formats_and_red(c1, r1, height, values, widths, formats, red):
    _table_row(c1, r1, values, widths, height, formats, red)


def just_set_range_text_style_by_name(c1, r1, c2, r2, **style):
    _text_style(_range_by_name(c1, r1, c2, r2), **style)


def just_set_range_text_style_by_pos(c1, r1, c2, r2, **style):
    _text_style(_range_by_pos(c1, r1, c2, r2), **style)


def just_set_range_cells_style_by_name(c1, r1, c2, r2, **style):
    _borders(_range_by_name(c1, r1, c2, r2), **style)


def just_set_range_cells_style_by_pos(c1, r1, c2, r2, **style):
    _borders(_range_by_pos(c1, r1, c2, r2), **style)


def insert_image(path, x, y, width, height):
    shape = st["doc"].createInstance("com.sun.star.drawing.GraphicObjectShape")
    shape.Graphic = _create("com.sun.star.graphic.GraphicProvider").queryGraphic((_prop("URL", _url(path)),))
    shape.setPosition(Point(x, y))
    shape.setSize(Size(width, height))
    st["sheet"].DrawPage.add(shape)


def get_row_height(row_index):
    return {"height": st["sheet"].Rows.getByIndex(row_index).Height}


def is_row_empty(row_index, col_count):
    return {"empty": col_count <= 0 or
            _range_by_pos(0, row_index, col_count - 1, row_index).queryContentCells(CONTENT).Count == 0}


def get_col_width(col_index):
    return {"width": st["sheet"].Columns.getByIndex(col_index).Width}


def is_col_empty(col_index, row_count):
    return {"empty": row_count <= 0 or
            _range_by_pos(col_index, 0, col_index, row_count - 1).queryContentCells(CONTENT).Count == 0}


def set_col_width(col_index, width):
    st["sheet"].Columns.getByIndex(col_index).Width = _twips_floor(width)


COMMANDS = {f.__name__: f for f in (
    try_connect, connect_and_create, export_pdf, save_document, close_document, set_document_print_params,
    set_print_area, set_default_rows_heights_and_cols_widths, set_default_font_name, set_default_font_height,
    set_row_height, get_spreadsheets_count, set_working_spreadsheet, insert_spreadsheet,
    just_set_cell_numeric_value, just_set_cell_string_value, just_set_cell_text_on_v_center,
    just_set_cell_text_on_v_center_with_bold_suffix, just_set_cell_text_on_v_center_with_bold_segments,
    just_merge_set_text_at_center_with_underline, just_merge_set_text_align_wrap,
    just_merge_interval_as_table_cell_by_name, just_merge_interval_as_table_cell_by_pos, just_print_table_row,
    just_print_table_row_with_formats, just_print_table_row_with_formats_and_red,
    just_set_range_text_style_by_name, just_set_range_text_style_by_pos, just_set_range_cells_style_by_name,
    just_set_range_cells_style_by_pos, insert_image, get_row_height, is_row_empty, get_col_width, is_col_empty,
    set_col_width)}


def main():
    try:
        for line in sys.stdin:
            if not line.strip():
                continue
            try:
                args = json.loads(line)
                reply = {"ok": True, **(COMMANDS[args.pop("cmd")](**args) or {})}
            except Exception as e:
                reply = {"ok": False, "error": "%s: %s" % (type(e).__name__, getattr(e, "Message", "") or e)}
            print(json.dumps(reply, ensure_ascii=False), flush=True)
    finally:
        _stop_office()  # stdin closed: the host is done (or gone)


if __name__ == "__main__":
    main()
