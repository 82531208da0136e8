/*
 * Event data carrying StandReadenParams. Handlers may set MainTemplate and Cancel, which start as
 * null and false.
 */
using ReportsTemplatesWorks;

namespace SELDARIX;

public class TemplateWork_ShowSettingsEventArgs : EventArgs
{
    public StandReadenParams StandReadenParams;
    public Template? MainTemplate;
    public bool Cancel;

    public TemplateWork_ShowSettingsEventArgs(StandReadenParams standReadenParams)
    {
        StandReadenParams = standReadenParams;
        MainTemplate = null;
        Cancel = false;
    }
}
