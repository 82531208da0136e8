/*
 * Event data for NeedChangeUiEnableVisible. Each nullable field asks for one UI change, and null
 * means leave that part as it is. TemplateWorkView acts only on Label4maZeroPtVisible and
 * ControlButtonsEnabled.
 */
namespace SELDARIX;

public class TemplateWork_NeedChangeUiEnableVisibleEventArgs : EventArgs
{
    public bool? Label4maZeroPtVisible;

    public bool? ControlButtonsEnabled;
    /// <summary>
    /// These two template-controls flags are carried but not read by TemplateWorkView.
    /// </summary>
    public bool? TemplateControlsEnabledFully;
    public bool? TemplateControlsEnabledForPause;

    public TemplateWork_NeedChangeUiEnableVisibleEventArgs(bool? label4maZeroPtVisible,
                                                           bool? controlButtonsEnabled,
                                                           bool? templateControlsEnabledFully,
                                                           bool? templateControlsEnabledForPause)
    {
        Label4maZeroPtVisible = label4maZeroPtVisible;
        ControlButtonsEnabled = controlButtonsEnabled;
        TemplateControlsEnabledFully = templateControlsEnabledFully;
        TemplateControlsEnabledForPause = templateControlsEnabledForPause;
    }
}
