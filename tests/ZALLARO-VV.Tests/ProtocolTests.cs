/*
 * Tests the path from a measurement file to a protocol. MakeReport builds one report, and the
 * tests save it as CSV, read it back and check it. They then pick a base point through
 * BasePointSelectViewModel and produce protocols through MainWindowViewModel, with
 * RecordingDialogs giving the chosen files and save path and keeping the messages shown. Other
 * tests exercise smaller pieces: parsing the file's first line, the unevenness graph of the
 * special protocol, and table paging. Globe's settings and lists are static, and XDG_CONFIG_HOME
 * is set for the whole process, so earlier tests leave state behind. xUnit runs the tests of one
 * class one at a time. The first test needs pdftotext on the path.
 */
using System.Diagnostics;
using System.Reflection;
using Avalonia.Platform.Storage;
using MsBox.Avalonia.Enums;
using ReportsTemplatesWorks;
using SELDARIX;
using TorvaDor;
using Xunit;

namespace ZALLARO_VV.Tests;

public class ProtocolTests
{
    [Fact]
    public async Task MeasurementFileBecomesPdfProtocolThroughLibreOffice()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        string csv = Path.Combine(folder, "замер.csv"), pdf = Path.Combine(folder, "протокол.pdf");
        // Uses mode A and sensor 0815, with the base point at 159.2 Hz. Its response of 1.0 is the
        // reference for the percentages asserted below.
        MakeReport(Settings.ParameterValues.A, "0815", baseAt: 159.2).SaveToFile(csv);
        var dialogs = new RecordingDialogs(new[] { csv }, pdf);
        var viewModel = NewMainWindowViewModel(folder, dialogs);
        // Globe.ReportSettings is static, so this protocol number stays set for the tests that run
        // after this one.
        Globe.ReportSettings.ProtocolNumber = "7/26";

        await viewModel.ReadReportAndGenerateProtocolAsync();
        string text = PdfText(pdf);
        // The folder is removed before the asserts, so a failed assert leaves no files behind.
        // Everything checked has already been read into text or into the dialogs object.
        Directory.Delete(folder, true);

        // The suggested save name is the parameters' Name followed by the sensor number taken from
        // the file.
        Assert.Equal("ДН-3 0815", dialogs.SuggestedName);
        Assert.Equal("Протокол успешно сформирован.", dialogs.Messages.Last());
        // pdftotext ends each page with a form feed, so splitting on it and dropping the empty
        // tail counts the pages.
        Assert.Equal(2, text.Split('\f', StringSplitOptions.RemoveEmptyEntries).Length);
        Assert.Equal(2, CountOf(text, "7/26")); // page 1 and, through its formula, page 2
        Assert.Equal(2, CountOf(text, "0815")); // the header and, through its formula, the conclusion
        Assert.Contains("Нормативный документ по поверке: МИ 2070-90, номер в госреестре: 12345-67", text);
        Assert.Contains("0,098000", text); // the coefficient at 1 m/s²: 0.098 V / 1 m/s²
        Assert.Contains("-4,00", text); // the frequency response at 10 Hz against the base point
        Assert.Contains("не соответствует", text); // 6 % at 5 kHz is outside ±5 %
    }

    [Theory]
    [InlineData("Обозначение;ДН-3;ARM_v1.2.0.7;Stand_v12", "ДН-3", "1.2.0.7", 12)]
    [InlineData("Обозначение;ДН-3", "ДН-3", null, 0)]
    [InlineData("Обозначение;ДН-3;v1;Stand_v12", "ДН-3", "-", 0)]
    [InlineData("Обозначение;ДН-3;ARM_v1;Stand_vX", "ДН-3", "-", 0)]
    public void FirstLineOfMeasurementFileGivesNameAndVersions(string line, string name, string? armVersion, int standVersion)
    {
        // The cases expect the following. A line with only the name gives a null ARM version and
        // stand version 0. A version field with an ARM_v prefix and four parts gives that version,
        // and Stand_v12 gives 12. A field without the prefix, a one-part ARM_v1, or a Stand_vX
        // that is not a number gives "-" and 0.
        ReportTextFormat.ParseReportFirstLine(line, out string readName, out string readArmVersion, out int readStandVersion);

        Assert.Equal((name, armVersion, standVersion), (readName, readArmVersion, readStandVersion));
    }

    [Fact]
    public void MeasurementFileReadsBackAsTheRunSavedIt()
    {
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
        MakeReport(Settings.ParameterValues.V, "1002", baseAt: 80).SaveToFile(path);

        // The file is deleted right after loading, so CheckReport below runs on the loaded object.
        var report = Report.LoadFromFile(path, out _);
        File.Delete(path);
        report.CheckReport();

        Assert.Equal(("ДН-3", "1.0.0.0", 12, true), (report.Parameters.Name, report.MeasureFileGeneratorVersion, report.MeasureFileStandVersion, report.IsReportGeneratorIsArm));
        Assert.Equal((Settings.ParameterValues.V, Settings.InterfaceValues.ICP, true), (report.Parameters.Parameter, report.Parameters.Interface, report.Parameters.UseBasePointCoeff));
        Assert.Equal(("1002", "SN-0417", "МИ 2070-90", "12345-67"), (report.Parameters.SensorNumber, report.Parameters.StandNumber, report.Parameters.VerificationDocument, report.Parameters.RegistryNumber));
        Assert.Equal(new[] { 0.002, 0.098, 0.495, 1.0, 2.02, 5.1 }, report.ReportAmplX.Select(m => m.Measured));
        // 80 Hz is the fourth frequency in MakeReport, so the base index is 3 and the measured
        // value 0.995.
        Assert.Equal((80.0, 3, 0.995), (report.BaseX.Frequency, report.BaseXIndex, report.BaseX.Measured));
    }

    [Theory]
    [InlineData("damaged", "Файл поврежден.")]
    [InlineData("unknown detector", "Файл поврежден - некорректное значение параметра \"Детектор\".")]
    [InlineData("no points", "Файл пуст.")]
    [InlineData("no base point", Report.BasePointNotFoundString)]
    [InlineData("amplitudes only", null)]
    public void MeasurementFileIsCheckedBeforeTheProtocol(string fault, string? message)
    {
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
        // A base point of 0 Hz matches none of MakeReport's frequencies, so no row gets the
        // base-point marker.
        var report = MakeReport(Settings.ParameterValues.A, "1003", baseAt: fault == "no base point" ? 0 : 159.2);
        if (fault == "unknown detector") report.Parameters.Detector = Settings.DetectorValues.Unknown;
        // The amplitudes-only case clears only the frequency response. Its null message means such
        // a file passes the check, while clearing both lists gives the empty-file message.
        if (fault == "no points" || fault == "amplitudes only") report.ReportGFCX.Clear();
        if (fault == "no points") report.ReportAmplX.Clear();
        report.SaveToFile(path);
        // The row is appended after saving, so the rest of the file stays well formed. It carries
        // a word where a number belongs.
        if (fault == "damaged") File.AppendAllText(path, "10.0;десять;0;0;0;0;0;0;0\r\n");

        // Record.Exception returns null when nothing throws, so the last case's null message
        // compares against a null error.
        var error = Record.Exception(() => Report.LoadFromFile(path, out _).CheckReport());
        File.Delete(path);

        Assert.Equal(message, error?.Message);
    }

    [Theory]
    [InlineData(-1, true, "1", "Не указана базовая точка", null, null)]
    [InlineData(2, false, "один", "Неправильно задан коэффициент преобразования", null, null)]
    [InlineData(2, false, "2", null, true, 2.0)]
    [InlineData(2, true, "один", null, true, Template.CoeffValueWhenBasePointUsing)]
    public void BasePointIsTakenFromTheMarkedRow(int markedRow, bool useBasePointCoeff, string coefficient, string? message, bool? dialogResult, double? coefficientSet)
    {
        // baseAt 0 leaves every row unmarked, so only the row marked through the view model can
        // become the base point.
        var report = MakeReport(Settings.ParameterValues.A, "1004", baseAt: 0);
        var dialogs = new RecordingDialogs(Array.Empty<string>(), null);
        // The initializer sets the opposite value first. The later assignment, made after
        // subscribing, is then a real change and must raise PropertyChanged for
        // IsCoefficientEnabled.
        var viewModel = new BasePointSelectViewModel(report, dialogs) { UseBasePointCoeff = !useBasePointCoeff };
        var changed = new List<string?>();
        viewModel.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
        viewModel.UseBasePointCoeff = useBasePointCoeff;
        viewModel.CoefficientText = coefficient;
        // Row 2 of MakeReport's frequency response is 40 Hz, the frequency the base point is
        // expected to get.
        if (markedRow >= 0) viewModel.ReportGFCXViews[markedRow].IsBasePoint = true;

        viewModel.OkCommand.Execute(null);

        Assert.Contains(nameof(BasePointSelectViewModel.IsCoefficientEnabled), changed);
        Assert.Equal(!useBasePointCoeff, viewModel.IsCoefficientEnabled);
        // The two failing cases expect exactly one message and a null DialogResult. The others
        // expect no message and true.
        Assert.Equal(message, dialogs.Messages.SingleOrDefault());
        Assert.Equal(dialogResult, viewModel.DialogResult);
        if (dialogResult == true)
        {
            // When the base-point coefficient is used, the typed text is ignored even if it is not
            // a number, and Template.CoeffValueWhenBasePointUsing is stored. Otherwise the parsed
            // 2 is stored.
            Assert.Equal((40.0, coefficientSet, useBasePointCoeff), (report.BaseX.Frequency, (double?)report.Parameters.Coefficient, report.Parameters.UseBasePointCoeff));
            // Tolerance 1 is the base-point marker MakeReport uses, and it must end up on exactly
            // one row.
            Assert.Single(report.ReportGFCX, m => m.Tolerance == 1);
        }
    }

    [Theory]
    [InlineData(Settings.ParameterValues.V, "Выбранные файлы должны иметь одинаковые режим и детектор.", false)]
    [InlineData(Settings.ParameterValues.A, null, true)]
    public async Task ThroughChannelsProtocolTakesFilesOfOneModeAndDetector(Settings.ParameterValues secondMode, string? message, bool saveAsked)
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        string first = Path.Combine(folder, "1.csv"), second = Path.Combine(folder, "2.csv");
        MakeReport(Settings.ParameterValues.A, "1005", baseAt: 159.2).SaveToFile(first);
        MakeReport(secondMode, "1006", baseAt: 159.2).SaveToFile(second);
        var dialogs = new RecordingDialogs(new[] { first, second }, null); // the save dialog is cancelled
        var viewModel = NewMainWindowViewModel(folder, dialogs);

        await viewModel.GenerateThroughChannelsProtocolFromFilesAsync();
        Directory.Delete(folder, true);

        // Messages beginning with the date-settings text are dropped. That leaves at most the
        // mode-and-detector message to compare.
        Assert.Equal(message, dialogs.Messages.Where(m => !m.StartsWith("Проверьте настройки даты")).SingleOrDefault());
        // The save dialog is reached only when the files agree. Its suggested name comes from the
        // first file, sensor 1005.
        Assert.Equal(saveAsked ? "ДН-3 1005" : null, dialogs.SuggestedName);
    }

    [Fact]
    public void SpecialProtocolGraphsTheUnevennessInPercentAsItsLimits()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        var report = MakeReport(Settings.ParameterValues.A, "1006", baseAt: 159.2);
        var generator = new ReportGenerating.ReportGeneratorSpecial(Path.Combine(folder, "ach.png"), Path.Combine(folder, "afch.png"));

        // AnyDocument answers every call the generator makes on the spreadsheet with 0, false or
        // null. The same report is passed as both report arguments.
        generator.GenerateProtocol(DispatchProxy.Create<SpreadsheetWorks.ISpreadsheetDocument, AnyDocument>(), report, report,
            ReportGenerating.ProtocolSettings.GetFrom(Globe.ReportSettings, 0, null, true, isUsingSpecialProtocol: true));
        Directory.Delete(folder, true);

        // Rounding to six places absorbs floating-point error in the percentage computed from 0.96
        // against 1.0. The limits −5 and +5 come from MakeReport's MinusNonLine and PlusNonLine.
        Assert.Equal((-4, -5, 5), (Math.Round(Globe.GraphGFClist[0].Value, 6), Globe.GraphGFClist[0].Minus, Globe.GraphGFClist[0].Plus)); // 0.96 against the base 1.0
    }

    /// <summary>A table whose rows fill the first page and one later page exactly.</summary>
    private sealed class TwoPageTable : ReportGenerating.Table_generator
    {
        public TwoPageTable()
        {
            // The proxy takes every spreadsheet call GenerateTable makes, so only the page
            // arithmetic is exercised. That arithmetic comes from content_last_row 20,
            // cellsCountForStdListHeight 25, header_height 3 and content_row_height 1.
            SpreadsheetWorksLink = DispatchProxy.Create<SpreadsheetWorks.ISpreadsheetDocument, AnyDocument>();
            (content_last_row, next_lists_start_row, cellsCountForStdListHeight, header_height, content_row_height) = (20, 0, 25, 3, 1);
            header_content = new string[2];
            // Enumerable.Repeat puts the same two-element array in each of the 26 rows. Only the
            // row count matters to the paging.
            table_content = Enumerable.Repeat(new string[2], 8 + 18).ToArray(); // 8 rows below row 10, then 18 on a page
            forRedPaint = new();
        }
    }

    [Fact]
    public void TableThatFillsItsLastPageGoesOnBelowItsLastRow()
    {
        new TwoPageTable().GenerateTable(false, 0, 10, 0, out int reachedList, out int reachedRow);

        // List 1 is the list after the starting list 0. Row 21 is its 3 header rows plus its 18
        // content rows, the row directly below the last one rather than the start of another list.
        Assert.Equal((1, 3 + 18), (reachedList, reachedRow));
    }

    /// <summary>A measurement file's content as a run fills it: X amplitudes at 159.2 Hz, X frequency response at 10 m/s².</summary>
    private static Report MakeReport(Settings.ParameterValues parameter, string sensor, double baseAt)
    {
        var report = new Report { IsReportGeneratorIsArm = true, MeasureFileGeneratorVersion = "1.0.0.0", MeasureFileStandVersion = 12 };
        var p = report.Parameters;
        (p.Name, p.Parameter, p.Detector, p.Interface, p.ChannelDetector) = ("ДН-3", parameter, Settings.DetectorValues.RMS, Settings.InterfaceValues.ICP, Settings.ChannelDetectorValues.ChRMS);
        (p.CurrentICP, p.Delay, p.UseBasePointCoeff, p.Coefficient) = (Settings.CurrentICPValues.I3, "3000", true, Template.CoeffValueWhenBasePointUsing);
        (p.Date, p.StandDate, p.StandNumber, p.SensorNumber) = (new DateTime(2026, 3, 14), new DateTime(2025, 11, 20), "SN-0417", sensor);
        (p.VerificationDocument, p.RegistryNumber) = ("МИ 2070-90", "12345-67");
        // Amplitude 1 gives 0.098, the coefficient the PDF test looks for. The zero-amplitude row
        // gets tolerance 0.01 instead of 3.
        double[] amplitudes = { 0, 1, 5, 10, 20, 50 }, measured = { 0.002, 0.098, 0.495, 1.0, 2.02, 5.1 };
        for (int i = 0; i < amplitudes.Length; i++)
            report.ReportAmplX.Add(new Measure { Frequency = 159.2, Amplitude = amplitudes[i], MinusNonLine = -5, PlusNonLine = 5, Tolerance = i == 0 ? 0.01 : 3, Fixed = amplitudes[i], Measured = measured[i], Delay = 3 });
        // The responses are relative, with 1.0 at 159.2 Hz. 0.96 at 10 Hz is −4 %, and 1.06 at
        // 5000 Hz is +6 %, outside the ±5 of MinusNonLine and PlusNonLine.
        double[] frequencies = { 10, 20, 40, 80, 159.2, 315, 630, 1250, 2500, 5000 }, response = { 0.96, 0.98, 0.99, 0.995, 1.0, 1.004, 1.008, 1.015, 1.03, 1.06 };
        for (int i = 0; i < frequencies.Length; i++)
            report.ReportGFCX.Add(new Measure { Frequency = frequencies[i], Amplitude = 10, MinusNonLine = -5, PlusNonLine = 5, Tolerance = frequencies[i] == baseAt ? 1 : 0, Fixed = 10, Measured = response[i], Delay = 3 });
        report.InitializeBasePointMeasures();
        return report;
    }

    /// <summary>The main window's view model with its settings and files in the given folder.</summary>
    private static MainWindowViewModel NewMainWindowViewModel(string folder, RecordingDialogs dialogs)
    {
        // The view model's settings are then read and written under the temporary folder. The
        // variable stays set for the rest of the process.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
        // The storage-provider factory yields a proxy that throws on any call. The same
        // RecordingDialogs object fills both dialog parameters.
        return new MainWindowViewModel(() => DispatchProxy.Create<IStorageProvider, NoStorageProvider>(), null, dialogs, dialogs);
    }

    private static string PdfText(string pdf)
    {
        // The "-" output argument sends the text to standard output. It is read to the end before
        // WaitForExit, so a full pipe cannot stall pdftotext.
        using var process = Process.Start(new ProcessStartInfo("pdftotext", $"\"{pdf}\" -") { RedirectStandardOutput = true })!;
        string text = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return text;
    }

    /// <summary>
    /// Counts occurrences from the length removed. For example, two copies of "7/26" shorten the
    /// text by 8, and 8 / 4 gives 2.
    /// </summary>
    private static int CountOf(string text, string part) => (text.Length - text.Replace(part, "").Length) / part.Length;

    /// <summary>A spreadsheet that takes every call and answers with empty values.</summary>
    public class AnyDocument : DispatchProxy
    {
        /// <summary>
        /// The result for a value-type return is its default, for example 0 for int or false for
        /// bool. Reference types and void get null.
        /// </summary>
        protected override object? Invoke(MethodInfo? targetMethod, object?[]? args) =>
            targetMethod!.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void) ? Activator.CreateInstance(targetMethod.ReturnType) : null;
    }

    /// <summary>Only passed on: the file dialogs below answer in its place.</summary>
    public class NoStorageProvider : DispatchProxy
    {
        /// <summary>
        /// Any call fails with NotSupportedException carrying the method's name. The tests
        /// therefore only pass this provider on and never use it.
        /// </summary>
        protected override object? Invoke(MethodInfo? targetMethod, object?[]? args) => throw new NotSupportedException(targetMethod?.Name);
    }
}
