/*
 * Backs the grids with two row collections, one for amplitude rows and one for GFC rows. Each
 * converts between Measure lists and string cells, validates single cells and whole tables, and
 * turns rows back into Measure lists. Cells hold numbers as strings with a comma decimal
 * separator; on read the comma is replaced by a dot and the string is parsed with the invariant
 * culture, so either separator is accepted. A column number is an index into the property array
 * returned by GetProperties for the item type. Validation failures are thrown as an Exception
 * whose message is an ErrorCode name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using static ReportsTemplatesWorks.Validation;

namespace ReportsTemplatesWorks
{
    public class ObservableCollection_DataGridItemAmpl : ObservableCollection<DataGridItemAmpl>
    {
        /// <summary>
        /// Property list of the item type, cached once; every col argument below indexes into it.
        /// </summary>
        PropertyInfo[] AmplItemProps;

        public ObservableCollection_DataGridItemAmpl()
        {
            AmplItemProps = typeof(DataGridItemAmpl).GetProperties();
        }


        /// <summary>
        /// Replaces all rows with one row per measure, copying Amplitude, PlusNonLine as NonLine,
        /// Tolerance and Delay. The return value is the base frequency: the first measure's
        /// Frequency, or DefaultFreqValue when the list is empty.
        /// </summary>
        public decimal SetGridFromReportAmpl(List<Measure> reportAmpl)
        {
            this.Clear();
            if (reportAmpl.Count > 0)
            {
                for (int i = 0; i < reportAmpl.Count; i++)
                {
                    DataGridItemAmpl ampl_item = new DataGridItemAmpl();
                    // Invariant formatting followed by swapping the dot for a comma gives comma
                    // cells regardless of machine culture, for example 0.25 becomes "0,25".
                    ampl_item.Amplitude = reportAmpl[i].Amplitude.ToString(CultureInfo.InvariantCulture).Replace('.', ',');
                    ampl_item.NonLine = reportAmpl[i].PlusNonLine.ToString(CultureInfo.InvariantCulture).Replace('.', ',');
                    ampl_item.Tolerance = reportAmpl[i].Tolerance.ToString(CultureInfo.InvariantCulture).Replace('.', ',');
                    ampl_item.Delay = reportAmpl[i].Delay.ToString(CultureInfo.InvariantCulture).Replace('.', ',');
                    Add(ampl_item);
                }
                    // Only the first measure's frequency is read; later rows' frequencies are not
                    // carried into the grid.
                    return Convert.ToDecimal(reportAmpl[0].Frequency, CultureInfo.InvariantCulture);
            }
            return DefaultFreqValue;
        }


        /// <summary>
        /// Checks every row that is real or has typed input. When ValidateCellBase throws, row and
        /// col still point at the failing cell, which is how the caller learns the location.
        /// Columns that are not values return null and pass.
        /// </summary>
        public void ValidateTable(ref int row, ref int col)
        {
            PropertyInfo[] props = typeof(DataGridItemAmpl).GetProperties();
            for (row = 0; row < Count; row++)
            {
                if (!this[row].IsPhantom || HasUserInput(this[row]))
                {
                    for (col = 0; col < props.Length; col++)
                    {
                        ValidateCellBase(row, col);
                    }
                }
            }
        }

        public static bool HasUserInput(DataGridItemAmpl item)
        {
            // Whitespace-only cells count as empty, so a phantom row holding only spaces is
            // skipped by validation and counting.
            return !string.IsNullOrWhiteSpace(item.Amplitude) ||
                   !string.IsNullOrWhiteSpace(item.NonLine) ||
                   !string.IsNullOrWhiteSpace(item.Tolerance) ||
                   !string.IsNullOrWhiteSpace(item.Delay);
        }


        /// <summary>
        /// Validates one edited cell and rewrites it in normalized comma form, for example "1.50"
        /// parses to 1.5 and is stored as "1,5". A validation exception propagates before the cell
        /// is rewritten or the range refreshed.
        /// </summary>
        public void ValidateCell(int row, int col, double coefficient, bool isInterface420)
        {
            double? cellValue = ValidateCellBase(row, col);
            if (cellValue != null)
            {
                AmplItemProps[col].SetValue(this[row], cellValue.Value.ToString(CultureInfo.InvariantCulture).Replace('.', ','));
            }
            // Edits at property positions 0, 2 and 4 recompute this row's range; edits in any
            // other column leave the range as it is.
            switch (col)
            {
                case 0:
                case 2:
                case 4:
                    RefreshMeasIntervalAt(row, coefficient, isInterface420);
                    break;
            }
            return;
        }


        /// <summary>
        /// Returns null for non-value properties. Any other cell must be non-empty, parse as a
        /// number, not be negative, and for Delay be at least MinDelayValue. The parsed number is
        /// returned so ValidateCell can write it back normalized.
        /// </summary>
        protected double? ValidateCellBase(int row, int col)
        {
            string propName = AmplItemProps[col].Name;

            switch (propName)
            {
                case "ValuesRange":
                case "MeasuredValue":
                case "IsMeasuredOutOfRange":
                case "IsPhantom":
                    return null;
                default:
                    string cellValue = (string)AmplItemProps[col].GetValue(this[row]);
                    if (string.IsNullOrEmpty(cellValue))
                        throw new Exception(ErrorCode.EmptyValue.ToString());
                    if (!double.TryParse(cellValue.Replace(',', '.'), CultureInfo.InvariantCulture, out double d))
                        throw new Exception(ErrorCode.ParseError.ToString());
                    if (d < 0)
                        throw new Exception(ErrorCode.LessZero.ToString());
                    if (propName == "Delay" && d < MinDelayValue)
                        throw new Exception(ErrorCode.WrongDelay.ToString());
                    return d;
            }
        }

        /// <summary>
        /// Turns every non-phantom row into a Measure at the axis base frequency; phantom rows are
        /// skipped even if typed. Cells are parsed without checks, so rows must pass validation
        /// first or double.Parse throws. A null frequency converts to 0.
        /// </summary>
        public List<Measure> GetReportAmplFromGrid(decimal? frequencyNumericUpDown)
        {
            List<Measure> reportAmplXYZ = [];
            double frequency_inBase = Convert.ToDouble(frequencyNumericUpDown, CultureInfo.InvariantCulture);
            for (int rows = 0; rows < Count; rows++)
            {
                if (!this[rows].IsPhantom)
                {
                    Measure calibrationRow = new();
                    calibrationRow.Frequency = frequency_inBase;
                    calibrationRow.Amplitude = double.Parse(this[rows].Amplitude.Replace(',', '.'), CultureInfo.InvariantCulture);
                    // The single NonLine cell becomes a symmetric pair, for example "0,5" gives
                    // MinusNonLine -0.5 and PlusNonLine 0.5.
                    calibrationRow.MinusNonLine = -1 * double.Parse(this[rows].NonLine.Replace(',', '.'), CultureInfo.InvariantCulture);
                    calibrationRow.PlusNonLine = double.Parse(this[rows].NonLine.Replace(',', '.'), CultureInfo.InvariantCulture);
                    calibrationRow.Tolerance = double.Parse(this[rows].Tolerance.Replace(',', '.'), CultureInfo.InvariantCulture); //процент для амплитуды   
                    calibrationRow.Delay = double.Parse(this[rows].Delay.Replace(',', '.'), CultureInfo.InvariantCulture); //задержка в миллисекундах
                    reportAmplXYZ.Add(calibrationRow);
                }
            }
            return reportAmplXYZ;
        }

        public void RefreshMeasInterval(double coefficient, bool isInterface420)
        {
            // Recomputes every row, including the phantom row.
            for (int i = 0; i < Count; i++)
            {
                RefreshMeasIntervalAt(i, coefficient, isInterface420);
            }
        }

        /// <summary>
        /// Builds "low...-...high" with two decimals and comma separators from the amplitude scaled
        /// by the coefficient, with 4 added to both bounds on the I420 interface. For example,
        /// amplitude 10, coefficient 1, tolerance 5 and I420, with 10 not below MinAmplNonZero,
        /// gives 9.5+4 and 10.5+4, shown as "13,50...-...14,50".
        /// </summary>
        public void RefreshMeasIntervalAt(int row, double coefficient, bool isInterface420)
        {
            try
            {
                if (this[row].Amplitude != null && this[row].Tolerance != null)
                {
                    double amplitude = Convert.ToDouble(this[row].Amplitude.Replace(',', '.'), CultureInfo.InvariantCulture);
                    double amplitude_withCoeff = amplitude * coefficient;
                    double tolerance = Convert.ToDouble(this[row].Tolerance.Replace(',', '.'), CultureInfo.InvariantCulture);
                    double interfaceOffset = isInterface420 ? 4 : 0;
                    if (amplitude < MinAmplNonZero) //в этом случае нельзя вычитать 1%, чтобы получить 0,99% от амплитуды, так как получится отрицательное НИЖНЕЕ значение
                    {
                        // Below the threshold the tolerance is taken as an absolute amount added
                        // to and subtracted from the scaled amplitude.
                        this[row].ValuesRange = (Math.Round(amplitude_withCoeff - (tolerance) + interfaceOffset, 2)).ToString("F2", CultureInfo.InvariantCulture).Replace('.', ',')
                            + "...-..." + (Math.Round(amplitude_withCoeff + tolerance + interfaceOffset, 2)).ToString("F2", CultureInfo.InvariantCulture).Replace('.', ',');
                    }
                    else
                    {
                        // Otherwise the tolerance is a percentage of the scaled amplitude: with a
                        // scaled amplitude of 200 and tolerance 1, the bounds are 198 and 202.
                        this[row].ValuesRange = (Math.Round(amplitude_withCoeff - (amplitude_withCoeff * tolerance / 100) + interfaceOffset, 2)).ToString("F2", CultureInfo.InvariantCulture).Replace('.', ',')
                            + "...-..." + (Math.Round(amplitude_withCoeff + (amplitude_withCoeff * tolerance / 100) + interfaceOffset, 2)).ToString("F2", CultureInfo.InvariantCulture).Replace('.', ',');
                    }
                }
                else
                {
                    this[row].ValuesRange = "";
                }
            }
            catch
            {
                this[row].ValuesRange = "";
            }
        }

    }

    public class ObservableCollection_DataGridItemGFC : ObservableCollection<DataGridItemGFC>
    {
        PropertyInfo[] GfcItemProps;

        public ObservableCollection_DataGridItemGFC()
        {
            GfcItemProps = typeof(DataGridItemGFC).GetProperties();
        }

        /// <summary>
        /// Replaces all rows with one row per measure. Each row keeps its own frequency, amplitude,
        /// both non-lines and delay. Nothing is returned, because GFC rows carry no shared base
        /// frequency.
        /// </summary>
        public void SetGridFromReportGFC(List<Measure> reportGFC)
        {
            this.Clear();
            if (reportGFC.Count > 0)
            {
                for (int i = 0; i < reportGFC.Count; i++)
                {
                    DataGridItemGFC gFC_item = new DataGridItemGFC();
                    gFC_item.Frequency = reportGFC[i].Frequency.ToString(CultureInfo.InvariantCulture).Replace('.', ',');
                    gFC_item.Amplitude = reportGFC[i].Amplitude.ToString(CultureInfo.InvariantCulture).Replace('.', ',');
                    gFC_item.MinusNonLine = reportGFC[i].MinusNonLine.ToString(CultureInfo.InvariantCulture).Replace('.', ',');
                    gFC_item.PlusNonLine = reportGFC[i].PlusNonLine.ToString(CultureInfo.InvariantCulture).Replace('.', ',');
                    gFC_item.Delay = reportGFC[i].Delay.ToString(CultureInfo.InvariantCulture).Replace('.', ',');
                    // A stored 1 becomes a checked base point and 0 stays unchecked, matching the
                    // 1 or 0 written back by GetReportGFCFromGrid.
                    gFC_item.Tolerance = (reportGFC[i].Tolerance > 0.5); //along as user can change value, this is enough for the moment
                    Add(gFC_item);
                }
            }
        }


        /// <summary>
        /// Beyond checking each cell, a table with any real or typed row must have exactly one base
        /// point. On that failure the indices are set to row 0 and the base-point (Tolerance) column.
        /// </summary>
        public void ValidateTable(ref int row, ref int col)
        {
            int countOfBasePoints = 0;
            bool? freqIsBase_perLine;
            PropertyInfo[] props = typeof(DataGridItemGFC).GetProperties();
            for (row = 0; row < Count; row++)
            {
                if (!this[row].IsPhantom || HasUserInput(this[row]))
                {
                    for (col = 0; col < props.Length; col++)
                    {
                        if (props[col].Name == "Tolerance")
                        {
                            freqIsBase_perLine = ((bool?)props[col].GetValue(this[row]));
                            // A null value counts as not a base point. Counting runs before the
                            // cell is validated, so a cell error can throw before the count is
                            // complete.
                            if (freqIsBase_perLine ?? false)
                            {
                                countOfBasePoints++;
                            }
                        }
                        ValidateCellBase(row, col);
                    }
                }
            }
            // The base-point rule applies only when the table has content; an empty table passes.
            if (this.Any(x => !x.IsPhantom || HasUserInput(x)))
            {
                row = 0; col = 5; //tolerance boolean checkbox (base point) column
                // For example, no checked rows gives BasePointNotSet, and two checked rows give
                // BasePointTooMany.
                if (countOfBasePoints < 1)
                    throw new Exception(ErrorCode.BasePointNotSet.ToString());
                if (countOfBasePoints > 1)
                    throw new Exception(ErrorCode.BasePointTooMany.ToString());
            }
        }

        public static bool HasUserInput(DataGridItemGFC item)
        {
            return !string.IsNullOrWhiteSpace(item.Frequency) ||
                   !string.IsNullOrWhiteSpace(item.Amplitude) ||
                   !string.IsNullOrWhiteSpace(item.MinusNonLine) ||
                   !string.IsNullOrWhiteSpace(item.PlusNonLine) ||
                   !string.IsNullOrWhiteSpace(item.Delay) ||
                   item.Tolerance == true;
        }


        public void ValidateCell(int row, int col)
        {
            double? cellValue = ValidateCellBase(row, col);
            if (cellValue != null)
            {
                GfcItemProps[col].SetValue(this[row], cellValue.Value.ToString(CultureInfo.InvariantCulture).Replace('.', ','));
            }
            // Checking the box at position 5 clears every other row's box, so at most one stays
            // checked. Unchecking leaves none checked, which ValidateTable reports later.
            switch (col)
            {
                case 5://tolerance boolean checkbox
                    if (this[row].Tolerance)
                        SetOnlyOneBasePointAt(row);//any point can be a base, but the user checked some point as base
                    break;
            }
            return;
        }

        protected double? ValidateCellBase(int row, int col)
        {
            // Frequency must lie within MinFreqValue to MaxFreqValue inclusive, Amplitude must not
            // be negative and Delay must be at least MinDelayValue. The non-lines may be negative;
            // they are only compared with each other.
            string propName = GfcItemProps[col].Name;

            switch (propName)
            {
                case "Tolerance":
                case "MeasuredValue":
                case "IsMeasuredOutOfRange":
                case "IsPhantom":
                    return null;
                default:
                    string cellValue = (string)GfcItemProps[col].GetValue(this[row]);
                    if (string.IsNullOrEmpty(cellValue))
                        throw new Exception(ErrorCode.EmptyValue.ToString());
                    if (!double.TryParse(cellValue.Replace(',', '.'), CultureInfo.InvariantCulture, out double d))
                        throw new Exception(ErrorCode.ParseError.ToString());
                    if ((propName == "Frequency") && ((d < MinFreqValue) || (d > MaxFreqValue)))
                        throw new Exception(ErrorCode.WrongFreq.ToString());
                    if ((propName == "Amplitude") && (d < 0))
                        throw new Exception(ErrorCode.LessZero.ToString());
                    // Whichever of the two is edited, both are re-read from the row and +NonLine
                    // must be strictly greater than -NonLine. An unparsable or empty (null) other
                    // side counts as 0.
                    if (propName == "PlusNonLine" || propName == "MinusNonLine")//проверка что - не больше +
                    {
                        string str_plusnonline = this[row].PlusNonLine;
                        string str_minusnonline = this[row].MinusNonLine;
                        _ = double.TryParse(str_plusnonline?.Replace(',', '.'), CultureInfo.InvariantCulture, out double d_plusnonline);
                        _ = double.TryParse(str_minusnonline?.Replace(',', '.'), CultureInfo.InvariantCulture, out double d_minusnonline);
                        // For example, PlusNonLine "0,2" with MinusNonLine empty compares 0.2 with
                        // 0 and passes. PlusNonLine "-0,1" with MinusNonLine empty fails, and
                        // equal values fail too.
                        if (d_plusnonline <= d_minusnonline)
                            throw new Exception(ErrorCode.PlusLessMinus.ToString());
                    }
                    if ((propName == "Delay") && (d < MinDelayValue))
                        throw new Exception(ErrorCode.WrongDelay.ToString());
                    return d;
            }
        }

        /// <summary>
        /// Turns every non-phantom row into a Measure with the values as entered, including each
        /// row's own frequency. Cells are parsed without checks, so the table must pass validation
        /// first.
        /// </summary>
        public List<Measure> GetReportGFCFromGrid()
        {
            List<Measure> reportGFCXYZ = [];
            for (int rows = 0; rows < Count; rows++)
            {
                if (!this[rows].IsPhantom)
                {
                    Measure calibrationRow = new();
                    calibrationRow.Frequency = double.Parse(this[rows].Frequency.Replace(',', '.'), CultureInfo.InvariantCulture);
                    calibrationRow.Amplitude = double.Parse(this[rows].Amplitude.Replace(',', '.'), CultureInfo.InvariantCulture);
                    calibrationRow.MinusNonLine = double.Parse(this[rows].MinusNonLine.Replace(',', '.'), CultureInfo.InvariantCulture);
                    calibrationRow.PlusNonLine = double.Parse(this[rows].PlusNonLine.Replace(',', '.'), CultureInfo.InvariantCulture);
                    calibrationRow.Delay = double.Parse(this[rows].Delay.Replace(',', '.'), CultureInfo.InvariantCulture); //задержка в миллисекундах
                    calibrationRow.Tolerance = this[rows].Tolerance ? 1 : 0; //граничная точка   
                    reportGFCXYZ.Add(calibrationRow);
                }
            }
            return reportGFCXYZ;
        }

        /// <summary>
        /// set some point (which connected with row of dataGridGFC table) as base and unset others
        /// </summary>
        /// <param name="row">point number that must be base</param>
        protected void SetOnlyOneBasePointAt(int row)
        {
            // Every row, including the phantom one, is cleared before the chosen row is set.
            foreach (var item in this)
            {
                item.Tolerance = false;
            }
            this[row].Tolerance = true;
        }
    }
}
