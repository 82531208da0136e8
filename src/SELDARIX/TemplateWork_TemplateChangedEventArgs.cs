/*
 * Arguments of TemplateChanged, carrying the template after it has been prepared for a run.
 */
using ReportsTemplatesWorks;
using System;

namespace SELDARIX
{
    public class TemplateWork_TemplateChangedEventArgs : EventArgs
    {
        public Template Template;

        public TemplateWork_TemplateChangedEventArgs(Template template)
        {
            Template = template;
        }
    }
}
