using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using static TorvaDor.Globe;
using ScottPlot;
using ScottPlot.Panels;
using ScottPlot.TickGenerators;
using SELDARIX;
using ZedGraph;
using Color = ScottPlot.Color;
using ScottImage = ScottPlot.Image;

namespace ReportGenerating
{
    /// <summary>
    /// Renders measurement graphs into standalone PNG images.
    /// </summary>
    public static class GraphImageRenderer
    {
        public static void SaveAmplitudeGraph(
            string imageFilePath,
            IEnumerable<GraphAmplitude> graphData,
            string xAxisTitle,
            string yAxisTitle,
            string? caption = null,
            IFileSystemService? fileSystemService = null)
        {
            if (graphData is null)
            {
                throw new ArgumentNullException(nameof(graphData));
            }

            // The input is materialised once, because it is read many times for minimums, maximums
            // and curves.
            var points = graphData.ToList();

            // An empty list would make Min and Max throw further in, so it is rejected here with a
            // clearer message.
            if (points.Count == 0)
            {
                throw new ArgumentException("Graph data must contain at least one point.", nameof(graphData));
            }

            // ZedGraph relies on System.Drawing, which is Windows-only, so every other OS goes to
            // ScottPlot.
            if (OperatingSystem.IsWindows())
            {
                SaveAmplitudeGraphZedGraph(imageFilePath, points, xAxisTitle, yAxisTitle, caption, fileSystemService);
            }
            else
            {
                SaveAmplitudeGraphScottPlot(imageFilePath, points, xAxisTitle, yAxisTitle, caption, fileSystemService);
            }
        }

        public static void SaveFrequencyGraph(
            string imageFilePath,
            IEnumerable<GraphGFC> graphData,
            string xAxisTitle,
            string yAxisTitle,
            string? caption = null,
            IFileSystemService? fileSystemService = null)
        {
            if (graphData is null)
            {
                throw new ArgumentNullException(nameof(graphData));
            }

            var points = graphData.ToList();

            if (points.Count == 0)
            {
                throw new ArgumentException("Graph data must contain at least one point.", nameof(graphData));
            }

            if (OperatingSystem.IsWindows())
            {
                SaveFrequencyGraphZedGraph(imageFilePath, points, xAxisTitle, yAxisTitle, caption, fileSystemService);
            }
            else
            {
                SaveFrequencyGraphScottPlot(imageFilePath, points, xAxisTitle, yAxisTitle, caption, fileSystemService);
            }
        }

        [SupportedOSPlatform("windows")]
        private static void SaveAmplitudeGraphZedGraph(
            string imageFilePath,
            List<GraphAmplitude> points,
            string xAxisTitle,
            string yAxisTitle,
            string? caption,
            IFileSystemService? fileSystemService)
        {
            var pane = CreatePane(xAxisTitle, yAxisTitle, caption);

            pane.XAxis.Type = AxisType.Linear;
            pane.XAxis.Scale.Min = Math.Floor(points.Min(p => p.Level));
            pane.XAxis.Scale.Max = Math.Ceiling(points.Max(p => p.Level));

            var yMin = points.Min(p => Math.Min(p.Value, p.Measured));
            var yMax = points.Max(p => Math.Max(p.Value, p.Measured));
            var yAxis = ComputeYAxis(yMin, yMax, step: 1d);
            pane.YAxis.Scale.Min = yAxis.Min;
            pane.YAxis.Scale.Max = yAxis.Max;
            pane.YAxis.Scale.MajorStep = yAxis.TickInterval;
            // Automatic major steps are turned off, so the computed interval is not replaced when
            // AxisChange runs.
            pane.YAxis.Scale.MajorStepAuto = false;

            var nominalCurve = new PointPairList();
            var measuredCurve = new PointPairList();

            foreach (var point in points)
            {
                nominalCurve.Add(point.Level, point.Value);
                measuredCurve.Add(point.Level, point.Measured);
            }

            pane.AddCurve("Номинальное значение", nominalCurve, System.Drawing.Color.Blue, SymbolType.Square);
            pane.AddCurve("Измеренное значение", measuredCurve, System.Drawing.Color.Red, SymbolType.Triangle);

            SavePaneImage(pane, imageFilePath, fileSystemService);
        }

        [SupportedOSPlatform("windows")]
        private static void SaveFrequencyGraphZedGraph(
            string imageFilePath,
            List<GraphGFC> points,
            string xAxisTitle,
            string yAxisTitle,
            string? caption,
            IFileSystemService? fileSystemService)
        {
            var pane = CreatePane(xAxisTitle, yAxisTitle, caption);

            pane.XAxis.Type = AxisType.Log;
            // Rounding to whole powers of ten makes the log axis start and end on decades. For
            // example, 50 to 2000 Hz becomes 10 to 10000.
            pane.XAxis.Scale.Min = Math.Pow(10, Math.Floor(Math.Log10(points.Min(p => p.Frequency))));
            pane.XAxis.Scale.Max = Math.Pow(10, Math.Ceiling(Math.Log10(points.Max(p => p.Frequency))));

            // The Y range spans the value and both limits, so every curve stays inside the axis.
            var yMin = points.Min(p => Math.Min(p.Value, Math.Min(p.Plus, p.Minus)));
            var yMax = points.Max(p => Math.Max(p.Value, Math.Max(p.Plus, p.Minus)));
            var yAxis = ComputeYAxis(yMin, yMax, step: 10d);
            pane.YAxis.Scale.Min = yAxis.Min;
            pane.YAxis.Scale.Max = yAxis.Max;
            pane.YAxis.Scale.MajorStep = yAxis.TickInterval;
            pane.YAxis.Scale.MajorStepAuto = false;

            var valueCurve = new PointPairList();
            var upperCurve = new PointPairList();
            var lowerCurve = new PointPairList();

            foreach (var point in points)
            {
                valueCurve.Add(point.Frequency, point.Value);
                upperCurve.Add(point.Frequency, point.Plus);
                lowerCurve.Add(point.Frequency, point.Minus);
            }

            pane.AddCurve("Отклонение значения", valueCurve, System.Drawing.Color.Green, SymbolType.Square);
            pane.AddCurve("Верхний предел", upperCurve, System.Drawing.Color.Red, SymbolType.None);
            pane.AddCurve("Нижний предел", lowerCurve, System.Drawing.Color.Blue, SymbolType.None);

            SavePaneImage(pane, imageFilePath, fileSystemService);
        }

        [SupportedOSPlatform("windows")]
        private static GraphPane CreatePane(string xAxisTitle, string yAxisTitle, string? caption)
        {
            // ZedGraph needs a string title, so a null caption becomes empty and the title is then
            // hidden below.
            var pane = new GraphPane(new RectangleF(0f, 0f, 1f, 1f), caption ?? string.Empty, xAxisTitle, yAxisTitle);

            pane.Legend.IsVisible = true;
            // Font scaling is off, so the fixed 12-point axis titles are not resized with the
            // pane.
            pane.IsFontsScaled = false;

            if (caption is null)
            {
                pane.Title.IsVisible = false;
            }

            pane.XAxis.Title.Text = xAxisTitle;
            pane.XAxis.Title.FontSpec.Size = 12;
            pane.XAxis.MajorGrid.IsVisible = true;
            // Major gridlines take the minor gridline colour and differ from them only in dash
            // pattern.
            pane.XAxis.MajorGrid.Color = pane.XAxis.MinorGrid.Color;
            pane.XAxis.MajorGrid.DashOn = 1f;
            pane.XAxis.MajorGrid.DashOff = 1f;
            pane.XAxis.MinorGrid.IsVisible = true;
            pane.XAxis.MinorGrid.DashOn = 1f;
            pane.XAxis.MinorGrid.DashOff = 3f;

            pane.YAxis.Title.Text = yAxisTitle;
            pane.YAxis.Title.FontSpec.Size = 12;
            pane.YAxis.MajorGrid.IsVisible = true;
            pane.YAxis.MajorGrid.Color = pane.YAxis.MinorGrid.Color;
            pane.YAxis.MajorGrid.DashOn = 1f;
            pane.YAxis.MajorGrid.DashOff = 1f;
            pane.YAxis.MinorGrid.IsVisible = false;
            pane.YAxis.MinorGrid.DashOn = 1f;
            pane.YAxis.MinorGrid.DashOff = 3f;

            return pane;
        }

        [SupportedOSPlatform("windows")]
        private static void SavePaneImage(GraphPane pane, string imageFilePath, IFileSystemService? fileSystemService)
        {
            // A bare file name has no directory part, and creation is skipped for it.
            var directory = Path.GetDirectoryName(imageFilePath);

            if (!string.IsNullOrEmpty(directory))
            {
                (fileSystemService ?? new SystemFileSystemService()).CreateDirectory(directory);
            }

            // AxisChange must run after the scales and curves are set and before the image is
            // drawn, so the layout reflects them.
            pane.AxisChange();

            // The size is 867 by 332 pixels at 72 dpi, the same size the other path uses when
            // saving its PNG.
            using var image = pane.GetImage(867, 332, 72f, false);
            image.Save(imageFilePath);
        }

        /// <summary>
        /// A nice axis range (step-aligned) and a matching tick interval.
        /// </summary>
        private readonly struct YAxisLayout
        {
            public YAxisLayout(double min, double max, double tickInterval)
            {
                Min = min;
                Max = max;
                TickInterval = tickInterval;
            }

            public double Min { get; }

            public double Max { get; }

            public double TickInterval { get; }
        }

        private static void SaveAmplitudeGraphScottPlot(
            string imageFilePath,
            List<GraphAmplitude> points,
            string xAxisTitle,
            string yAxisTitle,
            string? caption,
            IFileSystemService? fileSystemService)
        {
            EnsureDirectory(imageFilePath, fileSystemService);

            var plot = new Plot();

            // Both series share this X array, so nominal and measured points line up level for
            // level.
            var xValues = points.Select(p => p.Level).ToArray();
            var ideal = plot.Add.Scatter(xValues, points.Select(p => p.Value).ToArray());
            ideal.Label = "Номинальное значение";
            ideal.Color = new Color(0, 0, 220);
            ideal.MarkerStyle.Shape = MarkerShape.OpenCircle;

            var measured = plot.Add.Scatter(xValues, points.Select(p => p.Measured).ToArray());
            measured.Label = "Измеренное значение";
            measured.Color = new Color(220, 0, 0);
            measured.MarkerStyle.Shape = MarkerShape.FilledDiamond;

            // Horizontal grid lines only.
            plot.Grid.YAxisStyle.IsVisible = false;

            AddZeroLine(plot);
            plot.Grid.XAxisStyle.MajorLineStyle.Color = new Color(0, 0, 0, 80);

            plot.XLabel(xAxisTitle);
            plot.YLabel(yAxisTitle);

            if (caption is not null)
            {
                plot.Title(caption);
            }

            // This gives a minimum height for the top edge.
            plot.Axes.Top.MinimumSize = 10f;

            var scottLegend = plot.ShowLegend(Edge.Top);
            scottLegend.Legend.Orientation = Orientation.Horizontal;
            ApplyLegendLayout(scottLegend);

            // Data-fit X range with no excess, Y range step-aligned with a nice
            // tick interval, so ticks always land on integer data values.
            plot.Axes.AutoScale();
            // The X limits are floored and ceiled to integers, matching the Windows path.
            plot.Axes.SetLimitsX(Math.Floor(xValues.Min()), Math.Ceiling(xValues.Max()));
            var amplitudeYMin = points.Min(p => Math.Min(p.Value, p.Measured));
            var amplitudeYMax = points.Max(p => Math.Max(p.Value, p.Measured));
            var amplitudeY = ComputeYAxis(amplitudeYMin, amplitudeYMax, step: 1d);
            // The Y range comes from both nominal and measured values, so neither series is
            // clipped.
            plot.Axes.SetLimitsY(amplitudeY.Min, amplitudeY.Max);
            // Explicit ticks replace the automatic ones, so the tick spacing always equals the
            // computed interval.
            plot.Axes.Left.TickGenerator = BuildYTickGenerator(amplitudeY);

            plot.SavePng(imageFilePath, 867, 332);
        }

        private static void SaveFrequencyGraphScottPlot(
            string imageFilePath,
            List<GraphGFC> points,
            string xAxisTitle,
            string yAxisTitle,
            string? caption,
            IFileSystemService? fileSystemService)
        {
            EnsureDirectory(imageFilePath, fileSystemService);

            var plot = new Plot();

            // Logarithmic base-10 axis: the data is plotted against log10 of
            // the frequency (major gridline + label at each decade), with the
            // minor decades between them drawn without labels.
            var xLog = points.Select(p => Math.Log10(p.Frequency)).ToArray();

            var deviation = plot.Add.Scatter(xLog, points.Select(p => p.Value).ToArray());
            deviation.Label = "Отклонение значения";
            deviation.Color = new Color(0, 160, 0);
            deviation.MarkerStyle.Shape = MarkerShape.OpenCircle;

            var upper = plot.Add.Scatter(xLog, points.Select(p => p.Plus).ToArray());
            upper.Label = "Верхний предел";
            upper.Color = new Color(220, 0, 0);
            upper.MarkerStyle.Shape = MarkerShape.None;

            var lower = plot.Add.Scatter(xLog, points.Select(p => p.Minus).ToArray());
            lower.Label = "Нижний предел";
            lower.Color = new Color(0, 0, 220);
            lower.MarkerStyle.Shape = MarkerShape.None;

            var minFrequency = points.Min(p => p.Frequency);
            var maxFrequency = points.Max(p => p.Frequency);

            // Each decade within the data range gets a labelled major tick written
            // as a power of ten; the multiples 2 to 9 of every decade get
            // unlabelled minor ticks.
            var firstDecade = (int)Math.Floor(Math.Log10(minFrequency));
            // With frequencies 50 to 2000, firstDecade is 1 and lastDecade is 4, giving labelled
            // majors 10¹ to 10⁴.
            var lastDecade = (int)Math.Ceiling(Math.Log10(maxFrequency));
            var tickGenerator = new NumericManual();

            // The loop runs one decade beyond each end, so the minor ticks also cover the decades
            // just outside the shown range.
            for (int decade = firstDecade - 1; decade <= lastDecade + 1; decade++)
            {
                if (decade >= firstDecade && decade <= lastDecade)
                {
                    // Major ticks sit at integer positions because the X data is log10 of the
                    // frequency. The label is built as "10" plus a superscript exponent.
                    tickGenerator.AddMajor(decade, "10" + ToSuperscript(decade));
                }

                for (int multiplier = 2; multiplier <= 9; multiplier++)
                {
                    // log10(multiplier) places each minor tick inside its decade. For example, 200
                    // Hz lands at 2 + 0.301.
                    tickGenerator.AddMinor(decade + Math.Log10(multiplier));
                }
            }

            plot.Axes.Bottom.TickGenerator = tickGenerator;
            plot.Grid.XAxisStyle.MajorLineStyle.Color = new Color(0, 0, 0, 80);

            // Guide lines at every decade multiple (the natural log-scale
            // gridding). Thinner and dotted so they sit under the data curves
            // without adding clutter; excluded from the legend.
            for (int decade = firstDecade - 1; decade <= lastDecade + 1; decade++)
            {
                for (int multiplier = 2; multiplier <= 9; multiplier++)
                {
                    // This adds a dotted line at every minor tick position, including those in the
                    // extra decades outside the shown range.
                    var line = plot.Add.VerticalLine(decade + Math.Log10(multiplier));
                    line.LineStyle.Width = 0.5f;
                    line.LineStyle.Color = new Color(0, 0, 0, 180);
                    line.LineStyle.Pattern = ScottPlot.LinePattern.Dotted;
                    line.ExcludeFromLegend = true;
                    // Autoscale must ignore these lines, or the extra decades would widen the X
                    // range before the limits are set.
                    line.EnableAutoscale = false;
                }
            }

            // Horizontal grid lines only.
            plot.Grid.YAxisStyle.IsVisible = false;

            AddZeroLine(plot);
            plot.XLabel(xAxisTitle);
            plot.YLabel(yAxisTitle);

            if (caption is not null)
            {
                plot.Title(caption);
            }

            plot.Axes.Top.MinimumSize = 10f;

            var scottLegend = plot.ShowLegend(Edge.Top);
            scottLegend.Legend.Orientation = Orientation.Horizontal;
            ApplyLegendLayout(scottLegend);

            // Log range kept exactly on the full decades of the data, Y range
            // padded by at least one step and step-aligned to a nice tick
            // interval, so ticks always land on integer data values.
            plot.Axes.AutoScale();
            // The limits are whole decades, matching the decade bounds used on the Windows path.
            plot.Axes.SetLimitsX(firstDecade, lastDecade);
            var frequencyYMin = points.Min(p => Math.Min(p.Value, Math.Min(p.Plus, p.Minus)));
            var frequencyYMax = points.Max(p => Math.Max(p.Value, Math.Max(p.Plus, p.Minus)));
            var frequencyY = ComputeYAxis(frequencyYMin, frequencyYMax, step: 10d);
            plot.Axes.SetLimitsY(frequencyY.Min, frequencyY.Max);
            plot.Axes.Left.TickGenerator = BuildYTickGenerator(frequencyY);

            plot.SavePng(imageFilePath, 867, 332);
        }

        private static void ApplyLegendLayout(LegendPanel legendPanel)
        {
            // Leave a small gap between the legend row and the plot area.
            legendPanel.Padding = new PixelPadding(0f, 0f, 0f, 2f);

            // Left-align the legend entries.
            legendPanel.Alignment = Alignment.MiddleLeft;
        }

        /// <summary>
        /// Solid coordinate axis at Y=0, excluded from the legend.
        /// </summary>
        private static void AddZeroLine(Plot plot)
        {
            var zeroLine = plot.Add.HorizontalLine(0);
            zeroLine.LineStyle.Color = new Color(0, 0, 0);
            zeroLine.LineStyle.Width = 1;
            zeroLine.ExcludeFromLegend = true;

            // Must not inflate the autoscaled Y range.
            zeroLine.EnableAutoscale = false;
        }

        /// <summary>
        /// Picks a step-aligned Y range around the data and a tick interval
        /// that is a multiple of the step, derived from 1, 2, 5 or 10 times a
        /// power of ten so the range is covered by roughly four ticks. Keeping
        /// the interval a multiple of the step guarantees every tick lands
        /// exactly on a data value.
        /// </summary>
        private static YAxisLayout ComputeYAxis(double min, double max, double step)
        {
            // Relative rounding tolerance so values already on the grid stay
            // put instead of being pushed a whole extra step away by float
            // error (e.g. 20.000000000000004).
            var epsilon = step * 1e-9;

            // Floor and ceiling snap the range outward to the step grid. With min 3.2, max 7.8 and
            // step 1 this gives 3 to 8 before any padding.
            var axisMin = Math.Floor(min / step) * step;
            var axisMax = Math.Ceiling(max / step) * step;

            // The bounding grid line must never sit on the data boundary.
            if (min - axisMin <= epsilon)
            {
                axisMin -= step;
            }

            if (axisMax - max <= epsilon)
            {
                axisMax += step;
            }

            // With the 3 to 8 range the span is 5. With the frequency case of min -3 and max 2 at
            // step 10, the axis runs -10 to 10 and the span is 20.
            var tickInterval = NiceTickInterval(axisMax - axisMin, step);

            return new YAxisLayout(axisMin, axisMax, tickInterval);
        }

        private static double NiceTickInterval(double span, double step)
        {
            // Aims for about four intervals. With span 5, target 1.25, magnitude 1 and factor
            // 1.25, the nice value is 2.
            var target = span / 4d;
            var magnitude = Math.Pow(10, Math.Floor(Math.Log10(target)));
            var factor = target / magnitude;

            // The factor is always in [1, 10), so the result is 1, 2, 5 or 10 times the magnitude.
            var nice = (factor <= 1 ? 1 : factor <= 2 ? 2 : factor <= 5 ? 5 : 10) * magnitude;

            // Round up to a multiple of the step.
            var tickInterval = Math.Ceiling(nice / step) * step;

            // Step the interval back down while it is more than half the span,
            // so the range always holds at least two intervals. A relative
            // tolerance guards against float drift.
            var relTolerance = step * 1e-9;

            // The second condition stops the loop once the interval is a single step, so it never
            // reaches zero or goes negative.
            while (tickInterval > span / 2d + relTolerance && tickInterval - step >= step - relTolerance)
            {
                tickInterval -= step;
            }

            // Covers the case where the nice value rounds below one step.
            return Math.Max(tickInterval, step);
        }

        /// <summary>
        /// Explicit Y ticks at the chosen interval: a tick every interval
        /// starting at the (step-aligned) axis minimum, up to the maximum.
        /// Every tick is a multiple of the data step, so ticks land exactly on
        /// data values.
        /// </summary>
        private static NumericManual BuildYTickGenerator(YAxisLayout layout)
        {
            var ticks = new NumericManual();

            var epsilon = layout.TickInterval * 1e-9;
            var step = layout.TickInterval;
            // The first tick is the first interval multiple at or above the axis minimum, not the
            // minimum itself. With axis 3 to 8 and interval 2, the ticks are 4, 6 and 8.
            var start = Math.Ceiling(layout.Min / step) * step;

            // The epsilon keeps the top tick when repeated addition leaves the value slightly
            // above Max.
            for (var value = start; value <= layout.Max + epsilon; value += step)
            {
                // Avoid a stray "-0" label from floating point error.
                var label = Math.Abs(value) < epsilon ? 0d : value;
                // Invariant culture keeps the decimal separator independent of the machine locale.
                // The "0.##" format drops trailing zeros and keeps at most two decimals.
                ticks.AddMajor(label, label.ToString("0.##", CultureInfo.InvariantCulture));
            }

            return ticks;
        }

        /// <summary>
        /// Each digit and the minus sign map to superscript characters. For example, -3 becomes ⁻³.
        /// </summary>
        private static string ToSuperscript(int n) => new(
            n.ToString()
                .Select(c => c switch
                {
                    '0' => '⁰',
                    '1' => '¹',
                    '2' => '²',
                    '3' => '³',
                    '4' => '⁴',
                    '5' => '⁵',
                    '6' => '⁶',
                    '7' => '⁷',
                    '8' => '⁸',
                    '9' => '⁹',
                    '-' => '⁻',
                    _ => c
                })
                .ToArray());

        private static void EnsureDirectory(string filePath, IFileSystemService? fileSystemService)
        {
            var directory = Path.GetDirectoryName(filePath);

            // An empty directory means the path is a bare file name, so there is nothing to
            // create.
            if (!string.IsNullOrEmpty(directory))
            {
                (fileSystemService ?? new SystemFileSystemService()).CreateDirectory(directory);
            }
        }
    }
}
