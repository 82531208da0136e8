/*
 * Event data pairing a Report with the zero-amplitude current, which TemplateWorkView subtracts as
 * mA0 on the 4–20 mA interface.
 */
using ReportsTemplatesWorks;

namespace SELDARIX;

public class TemplateWork_NeedGenerateReportEventArgs : EventArgs
{
    public Report Report;
    public double TmpVarFor420CurrentAtZeroAmpl;

    public TemplateWork_NeedGenerateReportEventArgs(Report report, double tmpVarFor420CurrentAtZeroAmpl)
    {
        Report = report;
        TmpVarFor420CurrentAtZeroAmpl = tmpVarFor420CurrentAtZeroAmpl;
    }
}
