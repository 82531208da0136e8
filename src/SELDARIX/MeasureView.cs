/*
 * Exposes one Measure's values for binding, and each property reads the wrapped object again on
 * every access.
 */
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Media;
using ReportsTemplatesWorks;
using System.Runtime.CompilerServices;

namespace SELDARIX;
public class MeasureView : ViewModelBase
{
    private readonly Measure _measure;

    public MeasureView(Measure measure)
    {
        _measure = measure;
    }
    public double Frequency => _measure.Frequency;
    public double Amplitude => _measure.Amplitude;
    public double MinusNonLine => _measure.MinusNonLine;
    public double PlusNonLine => _measure.PlusNonLine;
    public double Tolerance => _measure.Tolerance;    
    /// <summary>
    /// A point counts as a base point only when Tolerance is exactly 1; setting writes 1 or 0 into
    /// the measure, so a tolerance of 0.5 reads false and becomes 1 after setting true.
    /// </summary>
    public bool IsBasePoint { get => Tolerance == 1; set => _measure.Tolerance = value ? 1 : 0; }
    public double Fixed => _measure.Fixed;
    public double Measured => _measure.Measured;
    public double SideAmpl => _measure.SideAmpl;
    public double Delay => _measure.Delay;
    public double ForReport => _measure.ForReport;
}
