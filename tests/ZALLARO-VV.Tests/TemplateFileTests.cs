/*
 * Checks that a template saved to a temporary CSV file and loaded back keeps its parameters and
 * its measurement points. The test builds the template in memory, writes it with SaveToFile
 * (second argument false), reads it with Template.LoadFromFile and deletes the file. It then
 * compares the loaded copy field by field and checks that tables that were never filled come back
 * empty.
 */
using ReportsTemplatesWorks;
using Xunit;

// The program keeps its settings and state in statics (TorvaDor.Globe, the UI dispatcher) and the
// tests set XDG_CONFIG_HOME: the test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZALLARO_VV.Tests;

public class TemplateFileTests
{
    [Fact]
    public void SavedTemplateReadsBackWithItsPointsAndParameters()
    {
        var template = new Template();
        template.Parameters.Name = "Датчик 1";
        template.Parameters.Parameter = Settings.ParameterValues.V;
        template.Parameters.Detector = Settings.DetectorValues.Amplitude;
        template.Parameters.Interface = Settings.InterfaceValues.ICP;
        template.Parameters.ChannelDetector = Settings.ChannelDetectorValues.ChRMS;
        template.Parameters.CurrentICP = Settings.CurrentICPValues.I6;
        template.Parameters.Coefficient = 2.5;
        // Both AmplX points share one frequency but have different amplitudes and delays, so the
        // read-back order of the points can be checked.
        template.ReportAmplX.Add(new Measure { Frequency = 159.2, Amplitude = 10, MinusNonLine = 5, Delay = 3 });
        template.ReportAmplX.Add(new Measure { Frequency = 159.2, Amplitude = 20, MinusNonLine = 5, Delay = 16.1 });
        template.ReportGFCY.Add(new Measure { Frequency = 80, Amplitude = 10, MinusNonLine = 1, PlusNonLine = 2, Tolerance = 1, Delay = 4 });
        // A GUID file name keeps repeated runs from reading each other's files.
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");

        template.SaveToFile(path, false);
        var loaded = Template.LoadFromFile(path);
        File.Delete(path);

        Assert.Equal("Датчик 1", loaded.Parameters.Name);
        Assert.Equal(Settings.ParameterValues.V, loaded.Parameters.Parameter);
        Assert.Equal(Settings.DetectorValues.Amplitude, loaded.Parameters.Detector);
        Assert.Equal(Settings.CurrentICPValues.I6, loaded.Parameters.CurrentICP);
        Assert.Equal(2.5, loaded.Parameters.Coefficient);
        Assert.Equal(new[] { 10.0, 20.0 }, loaded.ReportAmplX.Select(m => m.Amplitude));
        Assert.Equal(new[] { 3.0, 16.1 }, loaded.ReportAmplX.Select(m => m.Delay));
        // This asserts on the saved template, not the loaded one: after SaveToFile its Delay holds
        // "16100", which is 16.1 from the second AmplX point times 1000.
        Assert.Equal("16100", template.Parameters.Delay); // whole milliseconds, as the header is read back
        var point = Assert.Single(loaded.ReportGFCY);
        // One tuple comparison checks all five fields of the single GFCY point in one assertion.
        Assert.Equal((80.0, 10.0, 1.0, 2.0, 1.0), (point.Frequency, point.Amplitude, point.MinusNonLine, point.PlusNonLine, point.Tolerance));
        // Tables that received no points are read back as empty lists.
        Assert.Empty(loaded.ReportAmplY);
        Assert.Empty(loaded.ReportGFCX);
    }
}
