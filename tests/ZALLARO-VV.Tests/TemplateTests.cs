/*
 * Tests the template workflow around the window's control model. A template with six tables
 * (amplitude and frequency response for axes X, Y and Z) is saved and reopened into the controls,
 * then checked by parameter and table validation. Other tests cover committing a cell, turning
 * error codes into user messages, the one-time warning dialogs and writing to a stand drive
 * folder. Most tests start from OpenedControls, so each one begins from a state that passes
 * validation and breaks a single thing. Validation reports a failure as a plain Exception whose
 * Message is an error code. The table check also passes back the failing table, row and column
 * through its ref arguments.
 */
using ReportsTemplatesWorks;
using SELDARIX;
using Xunit;

namespace ZALLARO_VV.Tests;

public class TemplateTests
{
    /// <summary>
    /// Every axis gets the same four points. The amplitude table has one point at zero amplitude
    /// and one at 10, and the frequency-response table has points at 20 and 160 Hz. Only the 160 Hz
    /// point has Tolerance 1, and after loading it shows as the single ticked base point.
    /// </summary>
    private static Template MultiPointTemplate()
    {
        var template = new Template();
        template.Parameters.Name = "Датчик 7";
        template.Parameters.Parameter = Settings.ParameterValues.V;
        template.Parameters.Detector = Settings.DetectorValues.RMS;
        template.Parameters.Interface = Settings.InterfaceValues.ICP;
        template.Parameters.ChannelDetector = Settings.ChannelDetectorValues.ChRMS;
        template.Parameters.CurrentICP = Settings.CurrentICPValues.I6;
        template.Parameters.Coefficient = 2.5;
        // Each tuple pairs one axis's amplitude list with its frequency-response list, so one loop
        // fills all six tables.
        foreach (var (ampl, gfc) in new[] { (template.ReportAmplX, template.ReportGFCX), (template.ReportAmplY, template.ReportGFCY), (template.ReportAmplZ, template.ReportGFCZ) })
        {
            ampl.Add(new Measure { Frequency = 159.2, Amplitude = 0, MinusNonLine = 0, PlusNonLine = 0, Tolerance = 0.05, Delay = 5 });
            ampl.Add(new Measure { Frequency = 159.2, Amplitude = 10, MinusNonLine = -5, PlusNonLine = 5, Tolerance = 3, Delay = 5 });
            gfc.Add(new Measure { Frequency = 20, Amplitude = 10, MinusNonLine = -10, PlusNonLine = 10, Tolerance = 0, Delay = 5 });
            gfc.Add(new Measure { Frequency = 160, Amplitude = 10, MinusNonLine = -10, PlusNonLine = 10, Tolerance = 1, Delay = 5 });
        }
        return template;
    }

    /// <summary>The controls as the window fills them on F3 from a template file.</summary>
    private static FormMainTemplateControls OpenedControls()
    {
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
        MultiPointTemplate().SaveToFile(path, false);
        var controls = new FormMainTemplateControls();
        // The file is loaded before it is deleted, so the controls are filled from what was
        // actually written to disk.
        controls.SetControlsFromTemplate(Template.LoadFromFile(path));
        File.Delete(path);
        return controls;
    }

    [Fact]
    public void OpenedTemplateFillsParametersAndAllSixTablesAndPassesTheFullCheck()
    {
        var controls = OpenedControls();
        bool? tableKind = null;
        int table = -1, row = -1, col = -1;

        controls.ValidateParams();
        controls.ValidateTables(ref tableKind, ref table, ref row, ref col);

        // The expected combo box indices follow from the template: V gives parameter index 1, ICP
        // gives interface 0, ChRMS gives 0 and I6 gives 2. BaseZ takes 159.2, the frequency of the
        // amplitude points.
        Assert.Equal(("Датчик 7", 1, 0, 0, 2, 2.5m, 159.2m),
            (controls.Params.TextBoxLabel, controls.Params.ComboBoxParameterIndex, controls.Params.ComboBoxInterfaceIndex,
             controls.Params.ComboBoxChannelDetectorIndex, controls.Params.ComboBoxCurrentICPIndex,
             controls.Params.NumericUpDownCoefficient, controls.Params.NumericUpDownBaseZ));
        foreach (var ampl in new[] { controls.DataGridViewAmplX, controls.DataGridViewAmplY, controls.DataGridViewAmplZ })
            Assert.Equal(new[] { "0", "10" }, ampl.Select(r => r.Amplitude));
        foreach (var gfc in new[] { controls.DataGridViewGFCX, controls.DataGridViewGFCY, controls.DataGridViewGFCZ })
            Assert.Equal(new[] { false, true }, gfc.Select(r => r.Tolerance));
        // The ranges use the coefficient of the template just opened (2.5), not the one before it.
        Assert.Equal("24,25...-...25,75", controls.DataGridViewAmplY[1].ValuesRange);
        // The 10-amplitude row gives 10 × 2.5 = 25 ± 3 % (0.75), which is 24,25 to 25,75. The
        // zero-amplitude row gives ±0,05 around 0, using its tolerance of 0.05.
        Assert.Equal("-0,05...-...0,05", controls.DataGridViewAmplY[0].ValuesRange);
    }

    [Theory]
    [InlineData(nameof(Validation.ErrorCode.LabelEmpty))]
    [InlineData(nameof(Validation.ErrorCode.ParameterNotSet))]
    [InlineData(nameof(Validation.ErrorCode.DetectorNotSet))]
    [InlineData(nameof(Validation.ErrorCode.InterfaceNotSet))]
    [InlineData(nameof(Validation.ErrorCode.ChannelDetectorNotSet))]
    [InlineData(nameof(Validation.ErrorCode.CurrentICPNotSet))]
    [InlineData(nameof(Validation.ErrorCode.CoefficientNotSet))]
    [InlineData(nameof(Validation.ErrorCode.CoeffTypeNotSet))]
    [InlineData(nameof(Validation.ErrorCode.WrongBaseFreq))]
    [InlineData(nameof(Validation.ErrorCode.TablesEmpty))]
    public void ParameterCheckStopsAtTheFirstMissingFieldWithItsCode(string code)
    {
        var controls = OpenedControls();
        var p = controls.Params;
        // Each case breaks exactly one field of an otherwise valid form, so the thrown code must
        // be the one for that field.
        switch (code)
        {
            case "LabelEmpty": p.TextBoxLabel = "  "; break;
            case "ParameterNotSet": p.ComboBoxParameterIndex = -1; break;
            case "DetectorNotSet": p.ComboBoxDetectorIndex = -1; break;
            case "InterfaceNotSet": p.ComboBoxInterfaceIndex = -1; break;
            case "ChannelDetectorNotSet": p.ComboBoxChannelDetectorIndex = -1; break;
            case "CurrentICPNotSet": p.ComboBoxCurrentICPIndex = -1; break;
            case "CoefficientNotSet": p.NumericUpDownCoefficient = 0; break;
            case "CoeffTypeNotSet": p.UseEnteredCoefficientRadioButton = false; break;
            case "WrongBaseFreq": p.NumericUpDownBaseX = 10001; break;
            // Reloads the controls with valid parameters but no points at all.
            case "TablesEmpty": controls.SetControlsFromTemplate(new Template { Parameters = MultiPointTemplate().Parameters }); break;
        }

        // xUnit's Assert.Throws requires the exact type Exception, not a subclass.
        var ex = Assert.Throws<Exception>(controls.ValidateParams);

        Assert.Equal(code, ex.Message);
        // The raw code must be turned into different text before the user sees it.
        Assert.NotEqual(code, Validation.ProcessErrorCode_InExMessage_And_GetExceptionMessage(ex.Message, true));
    }

    [Fact]
    public void BasePointCoefficientNeedsNoEnteredCoefficientAndAnyChannelButIcpNoCurrent()
    {
        // With the base-point coefficient mode selected, the form has a zero coefficient,
        // interface index 2 and no ICP current. ValidateParams must still pass without throwing.
        var controls = OpenedControls();
        controls.Params.UseEnteredCoefficientRadioButton = false;
        controls.Params.UseBasePointCoefficientRadioButton = true;
        controls.Params.NumericUpDownCoefficient = 0;
        controls.Params.ComboBoxInterfaceIndex = 2;
        controls.Params.ComboBoxCurrentICPIndex = -1;

        controls.ValidateParams();
    }

    [Theory]
    // table kind (true amplitude), table (axis), row, property/column, value, code
    [InlineData(true, 0, 1, 0, "", "EmptyValue")]
    [InlineData(true, 1, 0, 1, "abc", "ParseError")]
    [InlineData(true, 2, 1, 2, "-1", "LessZero")]
    [InlineData(true, 0, 0, 3, "0,5", "WrongDelay")]
    [InlineData(false, 1, 0, 0, "1", "WrongFreq")]
    [InlineData(false, 2, 1, 1, "-0.1", "LessZero")]
    [InlineData(false, 0, 1, 2, "10", "PlusLessMinus")]
    [InlineData(false, 0, 1, 3, null, "EmptyValue")] // the -NonLine cell before it takes the empty side as 0
    [InlineData(false, 0, 0, 4, "0", "WrongDelay")]
    public void TableCheckPointsAtTheFirstWrongCell(bool ampl, int axis, int row, int col, string? value, string code)
    {
        // For a table failure the test expects back: tableKind true for an amplitude table and
        // false for frequency response, t as the axis index, r as the row, and c as the column.
        var controls = OpenedControls();
        object item = ampl ? new[] { controls.DataGridViewAmplX, controls.DataGridViewAmplY, controls.DataGridViewAmplZ }[axis][row]
                           : new[] { controls.DataGridViewGFCX, controls.DataGridViewGFCY, controls.DataGridViewGFCZ }[axis][row];
        // The column number picks the row item's property by its position in GetProperties. The
        // same number is expected back as c.
        item.GetType().GetProperties()[col].SetValue(item, value);
        bool? tableKind = null;
        int t = -1, r = -1, c = -1;

        var ex = Assert.Throws<Exception>(() => controls.ValidateTables(ref tableKind, ref t, ref r, ref c));

        Assert.Equal((code, (bool?)ampl, axis, row, col), (ex.Message, tableKind, t, r, c));
    }

    [Theory]
    [InlineData(0, "BasePointNotSet")]
    [InlineData(2, "BasePointTooMany")]
    public void FrequencyResponseTableNeedsExactlyOneBasePointAndPointsAtItsColumn(int basePoints, string code)
    {
        var controls = OpenedControls();
        var gfcY = controls.DataGridViewGFCY;
        // With basePoints 0 both rows are unticked, and with 2 both are ticked. Both break the
        // exactly-one rule, on the GFCY table (t = 1).
        gfcY[0].Tolerance = basePoints == 2;
        gfcY[1].Tolerance = basePoints > 0;
        bool? tableKind = null;
        int t = -1, r = -1, c = -1;

        var ex = Assert.Throws<Exception>(() => controls.ValidateTables(ref tableKind, ref t, ref r, ref c));

        // Column c is not compared as a number: the next line checks that its name is the
        // base-point column.
        Assert.Equal((code, (bool?)false, 1, 0), (ex.Message, tableKind, t, r));
        // The window selects Columns[c] of the 7-column grid: the base-point check box column.
        Assert.Equal("Базовая точка", Validation.GetTableColumnName(false, c));
    }

    [Fact]
    public void EmptyLastRowIsSkippedUntilSomethingIsTypedIntoIt()
    {
        var controls = OpenedControls();
        // The phantom rows become row 2 of AmplX and of GFCZ.
        controls.DataGridViewAmplX.Add(new DataGridItemAmpl { IsPhantom = true });
        controls.DataGridViewGFCZ.Add(new DataGridItemGFC { IsPhantom = true });
        bool? tableKind = null;
        int t = -1, r = -1, c = -1;
        // Untouched phantom rows pass the check.
        controls.ValidateTables(ref tableKind, ref t, ref r, ref c);

        // Once a value is typed into the phantom row, the row is checked like any other. Its
        // still-empty first column (c = 0) fails with EmptyValue.
        controls.DataGridViewAmplX[2].NonLine = "5";
        var ex = Assert.Throws<Exception>(() => controls.ValidateTables(ref tableKind, ref t, ref r, ref c));

        Assert.Equal(("EmptyValue", (bool?)true, 0, 2, 0), (ex.Message, tableKind, t, r, c));
    }

    [Fact]
    public void CommittedCellIsWrittenBackNormalisedAndRefreshesItsRange()
    {
        var controls = OpenedControls();
        var amplX = controls.DataGridViewAmplX;
        amplX[1].Tolerance = "1.50";

        // The dot-decimal input "1.50" is written back as "1,5". The range becomes 25 ± 1.5 %
        // (0.375), which is 24.625 to 25.375, shown with two decimals.
        amplX.ValidateCell(1, 2, 2.5, false);

        Assert.Equal(("1,5", "24,62...-...25,38"), (amplX[1].Tolerance, amplX[1].ValuesRange));
    }

    [Fact]
    public void CheckingABasePointClearsTheOtherOne()
    {
        var gfcX = OpenedControls().DataGridViewGFCX;
        // Row 1 is already the base point, so after the commit only row 0 stays ticked.
        gfcX[0].Tolerance = true;

        gfcX.ValidateCell(0, 5);

        Assert.Equal(new[] { true, false }, gfcX.Select(r => r.Tolerance));
    }

    [Theory]
    [InlineData("EmptyValue", true, "Проверьте значение в выделенной ячейке таблицы:\nЗначение не должно быть пустым")]
    [InlineData("EmptyValue", false, "Значение не должно быть пустым")]
    [InlineData("BasePointNotSet", true, "Не выбрана базовая точка для АЧХ")]
    [InlineData("Файл поврежден.", true, "Файл поврежден.")]
    public void ErrorCodesBecomeTheUsersMessage(string exMessage, bool cellPrefix, string expected)
    {
        // Known codes map to Russian user text, optionally prefixed with a line pointing at the
        // selected cell. A message that is not a code passes through unchanged.
        Assert.Equal(expected, Validation.ProcessErrorCode_InExMessage_And_GetExceptionMessage(exMessage, cellPrefix));
    }

    [Theory]
    // What the user answers in the warning window: true = OK with "do not show again" ticked.
    [InlineData(true, 1)]
    [InlineData(false, 2)]
    public async Task WarningShowsOncePerTemplateAndNeverAgainOnceTheUserAsks(bool doNotShowAgain, int shownAfterReopen)
    {
        int shown = 0;
        // The zero-amplitude stub adds 1 and the base-point stub adds 10, so one counter records
        // both dialogs.
        var zero = new ZeroAmplWarningController((_, _, _, _) => { shown++; return Task.FromResult<bool?>(doNotShowAgain); });
        var basePoint = new BasePointWarningController((_, _, _, _) => { shown += 10; return Task.FromResult<bool?>(doNotShowAgain); });

        await zero.ShowAsync(true);
        await zero.ShowAsync(true);
        zero.ResetShownFlag(); // a new or opened template
        await zero.ShowAsync(true);
        await basePoint.ShowAsync();
        await basePoint.ShowAsync();

        // When the user ticks "do not show again", the zero warning shows once, even after
        // ResetShownFlag, and the total is 11. Otherwise it shows at the first call and again
        // after the reset, giving 12. The base-point warning shows once in both cases.
        Assert.Equal(shownAfterReopen + 10, shown);
    }

    /// <summary>The real file system, with the drive mount folders (/media/, /run/media/) under a temporary root.</summary>
    private sealed class TempMediaFileSystem(string root) : IFileSystemService
    {
        public string GetApplicationDataPath() => Path.Combine(root, "appdata");
        public string Combine(params string[] paths)
        {
            string path = Path.Combine(paths);
            // Only drive mount paths are moved under the temporary root, so drive lookup scans
            // temporary folders while other paths stay real.
            return path.StartsWith("/media/") || path.StartsWith("/run/media/") ? root + path : path;
        }
        public string[] GetDirectories(string path) => Directory.GetDirectories(path);
        public bool DirectoryExists(string path) => Directory.Exists(path);
        public void CreateDirectory(string path) => Directory.CreateDirectory(path);
        public bool FileExists(string path) => File.Exists(path);
        public Stream OpenRead(string path) => File.OpenRead(path);
        public Stream OpenWrite(string path, bool append) => new FileStream(path, append ? FileMode.Append : FileMode.Create);
        public void DeleteFile(string path) => File.Delete(path);
        public void CopyFile(string sourceFileName, string destinationFileName, bool overwrite) => File.Copy(sourceFileName, destinationFileName, overwrite);
    }

    [Fact]
    public void TemplateWrittenToTheStandDriveFolderInTheStandFormat()
    {
        string root = Directory.CreateTempSubdirectory().FullName;
        var storage = new StorageWorks(true, null, "ZALLARO-VV-Avalonia", new TempMediaFileSystem(root));
        // Before the mount folder exists, no drive is found.
        string? noDrive = storage.GetSeldaRixDrivePath();
        Directory.CreateDirectory(root + "/media/ZALLARO-VV");

        // F5: the checked template goes to a local temporary file in the stand format, then onto the drive.
        string drive = storage.GetSeldaRixDrivePath();
        string destination = storage.Combine(drive, "templates", "Датчик 7.csv");
        Directory.CreateDirectory(Path.GetDirectoryName(destination)!);
        // The report settings come from the static TorvaDor.Globe, which is why parallel test runs
        // are disabled.
        OpenedControls().GetTemplateFromControls(TorvaDor.Globe.ReportSettings).SaveToFile(storage.TempCsvFilePath, true);
        storage.CopyFile(storage.TempCsvFilePath, destination, true);
        // The stand file is read back as Windows-1251 text to check its raw lines.
        var lines = File.ReadAllLines(destination, System.Text.Encoding.GetEncoding(1251));
        var loaded = Template.LoadFromFile(destination);
        Directory.Delete(root, true);

        Assert.Null(noDrive);
        Assert.Equal(root + "/media/ZALLARO-VV", drive);
        // The 20 Hz frequency-response point appears as a semicolon-separated line with dot
        // decimals.
        Assert.Contains("20;10;-10;10;0;0.0;", lines);
        Assert.Equal(new[] { 0.0, 10.0 }, loaded.ReportAmplZ.Select(m => m.Amplitude));
        Assert.Equal(new[] { 5.0, 5.0 }, loaded.ReportAmplZ.Select(m => m.Delay));
    }
}
