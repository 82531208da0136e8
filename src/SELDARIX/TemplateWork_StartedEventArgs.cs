/*
 * Event data for run notifications. The started form carries only the Report. The passed form adds
 * a success flag and two error message strings.
 */
using ReportsTemplatesWorks;

namespace SELDARIX;

public class TemplateWork_StartedEventArgs : EventArgs
{
    public Report Report;

    public TemplateWork_StartedEventArgs(Report report)
    {
        Report = report;
    }
}

public class TemplateWork_PassedEventArgs : EventArgs
{
    public bool IsSuccessful;

    public Report Report;
    /// <summary>
    /// Errors are kept as message strings rather than exception objects, and the constructor stores
    /// them as given.
    /// </summary>
    public string MeasureFileSaveErrorExMessage;
    public string AlgorythmErrorExMessage;

    public TemplateWork_PassedEventArgs(bool isSuccessful,
                                        Report report,
                                        string measureFileSaveErrorExMessage,
                                        string algorythmErrorExMessage)
    {
        IsSuccessful = isSuccessful;
        Report = report;
        MeasureFileSaveErrorExMessage = measureFileSaveErrorExMessage;
        AlgorythmErrorExMessage = algorythmErrorExMessage;
    }
}
