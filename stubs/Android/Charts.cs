// Stand-in for MPAndroidChart (MikePhil.Charting) and the Java date/number formats BarChartRenderer calls: the bar
// chart keeps the bars it was given and its axes' formatters (the phone prints one line a bar, through those formatters,
// after a legend line naming the data sets when they have names).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MikePhil.Charting.Charts
{
    public class BarChart : Android.Widget.RelativeLayout
    {
        public BarChart(Android.Content.Context context) : base(context)
        {
        }

        public Data.ChartData Data { get; set; }
        public Data.BarData BarData => Data as Data.BarData;
        public Util.ViewPortHandler ViewPortHandler { get; } = new Util.ViewPortHandler();
        public Components.XAxis XAxis { get; } = new Components.XAxis();
        public Components.YAxis AxisLeft { get; } = new Components.YAxis();
        public Components.YAxis AxisRight { get; } = new Components.YAxis();
        public Components.Legend Legend { get; } = new Components.Legend();
        public Components.Description Description { get; set; }
        public Components.MarkerView Marker { get; set; }
        public string NoDataText { get; private set; }
        public bool DragXEnabled { get; set; }
        public bool ScaleXEnabled { get; set; }
        public bool ScaleYEnabled { get; set; }
        public bool DoubleTapToZoomEnabled { get; set; }
        public bool DragDecelerationEnabled { get; set; }

        public void Clear() => Data = null;
        /// <summary>
        /// These range and scale setters do nothing in this stub; MPAndroidChart limits the visible
        /// x range and the zoom with them.
        /// </summary>
        public void SetVisibleXRangeMaximum(float max) { }
        public void SetVisibleXRangeMinimum(float min) { }
        public void SetScaleMinima(float x, float y) { }
        public void SetDrawGridBackground(bool enabled) { }
        public void SetDrawBorders(bool enabled) { }
        public void SetNoDataText(string text) => NoDataText = text;
        public void SetNoDataTextColor(int color) { }
        public void SetScaleEnabled(bool enabled) { }
        /// <summary>
        /// The renderer is ignored here; MPAndroidChart draws the x axis with it.
        /// </summary>
        public void SetXAxisRenderer(Renderer.XAxisRenderer renderer) { }
        /// <summary>
        /// This stub returns a new empty transformer on each call; MPAndroidChart returns the
        /// chart's own transformer for that axis.
        /// </summary>
        public Util.Transformer GetTransformer(Components.YAxis.AxisDependency which) => new Util.Transformer();

        /// <summary>One line a bar: its time and value through the axes' formatters, else the no-data text.</summary>
        public IEnumerable<string> Describe()
        {
            var sets = BarData?.DataSets.Where(s => s.Entries.Count > 0).ToList();
            if (sets == null || sets.Count == 0)
            {
                yield return "[chart] " + NoDataText;
                yield break;
            }
            if (Legend.Enabled && sets.Any(s => s.Label != ""))
                yield return "[legend] " + string.Join(" ", sets.Select(s => s.Label));
            foreach (var set in sets)
                foreach (var bar in set.Entries)
                {
                    string x = XAxis.ValueFormatter?.GetFormattedValue(bar.GetX(), XAxis) ?? bar.GetX().ToString(CultureInfo.InvariantCulture);
                    string y = AxisLeft.ValueFormatter?.GetFormattedValue(bar.GetY(), AxisLeft) ?? bar.GetY().ToString(CultureInfo.InvariantCulture);
                    yield return set.Label == "" ? $"[bar] {x} {y}" : $"[bar] {set.Label} {x} {y}";
                }
        }
    }
}

namespace MikePhil.Charting.Components
{
    public class ComponentBase
    {
        public bool Enabled { get; set; } = true;
        public int TextColor { get; set; }
        public float TextSize { get; set; }
    }

    public class Description : ComponentBase
    {
    }

    public class AxisBase : ComponentBase
    {
        public int AxisLineColor { get; set; }
        public float AxisLineWidth { get; set; }
        public float AxisMaximum { get; set; }
        public float AxisMinimum { get; set; }
        public Formatter.IAxisValueFormatter ValueFormatter { get; set; }

        public void SetDrawGridLines(bool enabled) { }
        public void SetDrawAxisLine(bool enabled) { }
        /// <summary>
        /// This stub sets the maximum to 0; MPAndroidChart drops the custom maximum so the axis
        /// computes it from the data.
        /// </summary>
        public void ResetAxisMaximum() => AxisMaximum = 0;
        public void SetLabelCount(int count, bool force) { }
    }

    public class XAxis : AxisBase
    {
        public enum XAxisPosition
        {
            Top,
            Bottom
        }

        public XAxisPosition Position { get; set; }

        public void SetAvoidFirstLastClipping(bool enabled) { }
    }

    public class YAxis : AxisBase
    {
        public enum AxisDependency
        {
            Left,
            Right
        }
    }

    public class Legend : ComponentBase
    {
        public enum LegendForm { Square, Circle, Line }
        public enum LegendVerticalAlignment { Top, Center, Bottom }
        public enum LegendHorizontalAlignment { Left, Center, Right }
        public enum LegendOrientation { Horizontal, Vertical }

        public LegendForm Form { get; set; }
        public LegendVerticalAlignment VerticalAlignment { get; set; }
        public LegendHorizontalAlignment HorizontalAlignment { get; set; }
        public LegendOrientation Orientation { get; set; }

        public void SetDrawInside(bool inside) { }
        public void ResetCustom() { }
    }

    /// <summary>The view shown over a tapped bar, made from a layout resource.</summary>
    public class MarkerView : Android.Widget.RelativeLayout
    {
        public MarkerView(Android.Content.Context context, int layoutResource) : base(context)
        {
        }

        public virtual Util.MPPointF Offset { get; set; }

        public virtual void RefreshContent(Data.Entry e, Highlight.Highlight highlight) { }
    }
}

namespace MikePhil.Charting.Data
{
    public class Entry
    {
        readonly float m_x;
        readonly float m_y;

        public Entry(float x, float y)
        {
            m_x = x;
            m_y = y;
        }

        public float GetX() => m_x;
        public float GetY() => m_y;
    }

    public class BarEntry : Entry
    {
        public BarEntry(float x, float y) : base(x, y)
        {
        }
    }

    public class BarDataSet
    {
        public BarDataSet(IList<BarEntry> entries, string label)
        {
            Entries = entries.ToList();
            Label = label;
        }

        public IReadOnlyList<BarEntry> Entries { get; }
        /// <summary>The set's name, shown in the legend.</summary>
        public string Label { get; }
        public int HighLightColor { get; set; }
        public int ValueTextColor { get; set; }
        public float ValueTextSize { get; set; }
        public int Color { get; set; }

        public void SetDrawValues(bool enabled) { }
    }

    public class ChartData
    {
        public void SetDrawValues(bool enabled) { }
    }

    public class LineData : ChartData
    {
    }

    public class BarData : ChartData
    {
        public BarData(params BarDataSet[] dataSets)
        {
            DataSets = dataSets.ToList();
        }

        public IReadOnlyList<BarDataSet> DataSets { get; }
    }
}

namespace MikePhil.Charting.Formatter
{
    public interface IAxisValueFormatter
    {
        string GetFormattedValue(float value, Components.AxisBase axis);
    }
}

namespace MikePhil.Charting.Highlight
{
    public class Highlight
    {
    }
}

namespace MikePhil.Charting.Renderer
{
    public class XAxisRenderer
    {
        public XAxisRenderer(Util.ViewPortHandler viewPortHandler, Components.XAxis xAxis, Util.Transformer trans)
        {
        }
    }
}

namespace MikePhil.Charting.Util
{
    public class MPPointF
    {
        public MPPointF(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; }
        public float Y { get; }
    }

    public class ViewPortHandler
    {
        /// <summary>
        /// The matrix is returned unchanged and the chart and invalidate arguments are ignored;
        /// MPAndroidChart applies it to the chart's touch matrix within its limits and can redraw
        /// the chart.
        /// </summary>
        public Android.Graphics.Matrix Refresh(Android.Graphics.Matrix newMatrix, Android.Views.View chart, bool invalidate) => newMatrix;
    }

    public class Transformer
    {
    }
}

namespace Android.Graphics
{
    public class Matrix
    {
    }
}

namespace Java.Util
{
    public class Date
    {
        internal readonly DateTime Value;

        internal Date(DateTime value)
        {
            Value = value;
        }

        /// <summary>Milliseconds since 1970-01-01.</summary>
        public long Time => (Value.Ticks - new DateTime(1970, 1, 1).Ticks) / TimeSpan.TicksPerMillisecond;
    }

    public enum CalendarField
    {
        Minute = 12,
        Second = 13
    }

    public class Calendar
    {
        /// <summary>
        /// This starts at local time, and Date.Time counts milliseconds from 1970 on that local
        /// value without converting to UTC, so it differs from Java's getTime by the zone's offset,
        /// for example eight hours in a UTC+8 zone.
        /// </summary>
        DateTime m_value = DateTime.Now;

        public static Calendar Instance => new Calendar();

        public Date Time
        {
            get => new Date(m_value);
            set => m_value = value.Value;
        }

        public void Add(CalendarField field, int amount)
        {
            // Any field other than Minute adds seconds in this stub; Java's Calendar adds to the
            // field that is named.
            m_value = field == CalendarField.Minute ? m_value.AddMinutes(amount) : m_value.AddSeconds(amount);
        }
    }
}

namespace Java.Text
{
    public class ParseException : Exception
    {
        public ParseException(string message) : base(message)
        {
        }

        public void PrintStackTrace() => Console.Error.WriteLine(this);
    }

    /// <summary>A Java date pattern; the patterns the app uses (yyyy-MM-dd HH:mm:ss) read the same in .NET.</summary>
    public class SimpleDateFormat
    {
        readonly string m_pattern;

        public SimpleDateFormat(string pattern)
        {
            m_pattern = pattern;
        }

        public Java.Util.Date Parse(string text)
        {
            // This stub requires the whole text to match the pattern exactly; Java's
            // SimpleDateFormat is lenient by default and parses a leading match while ignoring
            // trailing text.
            if (!DateTime.TryParseExact(text, m_pattern, CultureInfo.InvariantCulture, DateTimeStyles.None, out var value))
                throw new ParseException("Unparseable date: \"" + text + "\"");
            return new Java.Util.Date(value);
        }

        public string Format(Java.Util.Date date) => date.Value.ToString(m_pattern, CultureInfo.InvariantCulture);
    }

    public class DecimalFormat
    {
        readonly string m_pattern;

        public DecimalFormat(string pattern)
        {
            m_pattern = pattern;
        }

        public string Format(double value) => value.ToString(m_pattern, CultureInfo.InvariantCulture);
    }
}
