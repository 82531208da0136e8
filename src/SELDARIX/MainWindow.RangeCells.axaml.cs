using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;

namespace SELDARIX;

public partial class MainWindow : Window
{
    /// <summary>
    /// Шаблон ячейки с подсветкой значения вне диапазона
    /// </summary>
    private FuncDataTemplate<object> FirstRangeCellTemplate =>
        new((_, _) => BuildRangeCell("IsMeasuredOutOfRange", "MeasuredValue"));

    /// <summary>
    /// Шаблон ячейки с подсветкой значения вне диапазона
    /// </summary>
    private FuncDataTemplate<object> SecondRangeCellTemplate =>
        new((_, _) => BuildRangeCell("IsMeasuredOutOfRange", "MeasuredValue"));

    /// <summary>
    /// The last ("Значение") column of the amplitude grids gets the first template, that of the
    /// frequency-response grids the second; set before the grids build their rows.
    /// </summary>
    protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
    {
        base.OnApplyTemplate(e);
        foreach (var grid in new[] { DataGridViewAmpl, DataGridViewAmplY, DataGridViewAmplZ })
            ((DataGridTemplateColumn)grid.Columns[^1]).CellTemplate = FirstRangeCellTemplate;
        foreach (var grid in new[] { DataGridViewGFC, DataGridViewGFCY, DataGridViewGFCZ })
            ((DataGridTemplateColumn)grid.Columns[^1]).CellTemplate = SecondRangeCellTemplate;
    }

    /// <summary>
    /// Background, text colour and weight all read the same range path, so the three always agree
    /// for one value.
    /// </summary>
    private Control BuildRangeCell(string rangePath, string textPath)
    {
        var border = new Border();
        border.Bind(Border.BackgroundProperty, RangeBinding(rangePath, "OutOfRangeToBrushConverter"));

        var text = new TextBlock();
        // The text sits inside the border so the background fills the whole cell, not just the
        // text.
        border.Child = text;
        text.Bind(TextBlock.TextProperty, new Binding(textPath));
        text.VerticalAlignment = VerticalAlignment.Center;
        text.Padding = new Thickness(6, 0, 6, 0);
        text.Bind(TextBlock.ForegroundProperty, RangeBinding(rangePath, "OutOfRangeToForegroundConverter"));
        text.Bind(TextBlock.FontWeightProperty, RangeBinding(rangePath, "OutOfRangeToFontWeightConverter"));

        return border;
    }

    /// <summary>
    /// The converter is looked up by resource key each time a binding is made; if no resource has
    /// that key or it is not an IValueConverter, the binding runs without a converter.
    /// </summary>
    private Binding RangeBinding(string path, string converterKey) =>
        new(path) { Converter = this.FindResource(converterKey) as IValueConverter };
}
