/*
 * Event data naming a template. NeedDoAgain starts false, and a handler may set it.
 */
namespace SELDARIX;

public class TemplateWork_NeedDoAgainEventArgs : EventArgs
{
    public string TemplateName;

    public bool NeedDoAgain;

    public TemplateWork_NeedDoAgainEventArgs(string templateName)
    {
        NeedDoAgain = false;
        TemplateName = templateName;
    }
}
