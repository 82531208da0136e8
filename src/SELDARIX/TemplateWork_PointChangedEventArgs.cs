/*
 * Arguments of PointChanged: the report being filled, the tab, and the point about to be measured.
 * A Point equal to the tab's count means the tab has finished.
 */
using ReportsTemplatesWorks;
using System;

namespace SELDARIX
{
    public class TemplateWork_PointChangedEventArgs : EventArgs
    {
        public Report Report;
        public TemplateWork.Tab Tab;
        public int Point;

        public TemplateWork_PointChangedEventArgs(Report report, TemplateWork.Tab tab, int point)
        {
            Report = report;
            Tab = tab;
            Point = point;
        }
    }
}
