/*
 * Shows a Xamarin.Forms ChartView on Android as a bar chart built with the MikePhil.Charting
 * library. OnElementChanged creates the BarChart inside a LinearLayout and sets up the axes and
 * legend once. After that, a change to either of the view's two update properties clears the chart
 * and rebuilds it from the view's Data list or its Lines array. Time strings are sorted and parsed
 * with Utils.dateFormat, and each point becomes a bar whose x value is its distance from the
 * earliest time divided by 1000. The renderer is also the axis value formatter, and a
 * CustomChartMarker shows the date and value of a touched bar.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Java.Text;
using MikePhil.Charting.Charts;
using MikePhil.Charting.Components;
using MikePhil.Charting.Data;
using MikePhil.Charting.Formatter;
using MikePhil.Charting.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using zaldeVia.Views;
using Color = Android.Graphics.Color;
using Entry = MikePhil.Charting.Data.Entry;
using Matrix = Android.Graphics.Matrix;
using RelativeLayout = Android.Widget.RelativeLayout;

[assembly: ExportRenderer(typeof(ChartView), typeof(IOTPlatform.Droid.Renderer.BarChartRenderer))]
namespace IOTPlatform.Droid.Renderer
{
    //自定义图表标记，显示选中点的时间和数值
    public class CustomChartMarker : MikePhil.Charting.Components.MarkerView
    {
        /// <summary>
        /// Found once in the constructor; RefreshContent and the Offset getter both read it.
        /// </summary>
        private readonly TextView m_tvContent;
        private string m_startDateStr;    //起始时间
        /// <summary>
        /// Must be set before the marker draws, because Format adds x to this time; both chart
        /// methods set it to the earliest sorted time.
        /// </summary>
        public string StartDateStr { set { m_startDateStr = value; } get { return m_startDateStr; } }

        public CustomChartMarker(Context context, int layoutResource)
            : base(context, layoutResource)
        {
            // The layout passed in must contain a view with id tvContent, or this is null and the
            // next two lines throw.
            m_tvContent = FindViewById<TextView>(Resource.Id.tvContent);
            m_tvContent.SetTextColor(Color.OrangeRed);
            m_tvContent.SetBackgroundColor(Color.ParseColor("#00000000"));
        }

        public override void RefreshContent(Entry e, MikePhil.Charting.Highlight.Highlight highlight)
        {
            // The first text line is the date rebuilt from the bar's x value; the second is its y
            // value passed through Utils.FormatTwoDecimal.
            m_tvContent.Text = Format(e.GetX()) + "\n" + Utils.FormatTwoDecimal(Convert.ToString(e.GetY()));
        }

        public string Format(float x)
        {
            // Reverses the x calculation in the chart methods by adding the x offset to
            // StartDateStr with the same date format, so the marker date matches the x axis
            // labels.
            string currentDate = Utils.AddDateMinut(StartDateStr, Utils.dateFormat, x);
            return currentDate;
        }

        public override MPPointF Offset
        {
            set
            {
                base.Offset = value;
            }
            get
            {
                // Offset is half the text width to the left and the full height upward, so the
                // marker sits centred above the point; an 80 by 40 text gives (-40, -40).
                float width = m_tvContent.Width;
                float height = m_tvContent.Height;
                return new MPPointF(-width / 2f, -height);
            }
        }
    }

    /// <summary>
    /// SetXAxis and SetYAxis assign this instance as the value formatter, so GetFormattedValue
    /// serves both the x axis and the left y axis.
    /// </summary>
    public class BarChartRenderer : ViewRenderer<ChartView, RelativeLayout>, IAxisValueFormatter
    {
        private ChartView m_view;
        private LinearLayout layout;       //BarChart的外层layout
        private BarChart m_barChart;

        private XAxis m_xAxis;    //底部的x轴
        private YAxis m_leftYAxis;  //左边的y轴
        private YAxis m_rightYaxis; //右边的y轴
        private Legend m_legend;    //图例

        /// <summary>
        /// The chart methods set these four limits and then pass them to SetXAxis and SetYAxis.
        /// </summary>
        private float m_maxX;
        private float m_minX;
        private float m_maxY;
        private float m_minY;

        /// <summary>
        /// Holds the time strings of the sorted points; index 0 is the earliest time, and
        /// GetFormattedValue adds x values to it.
        /// </summary>
        private string[] m_xList; //x轴上对应的值
        private readonly int m_xLabelCount = 5;
        private readonly int m_yLabelCount = 5;

        /// <summary>
        /// ChartMoreLines cycles through these six colours by data set index; the first also
        /// colours the single data set and the no-data text.
        /// </summary>
        private readonly string ChartLine_color = "#0496bc";
        private readonly string ChartLine2_color = "#1676FE";
        private readonly string ChartLine3_color = "#32CD32";
        private readonly string ChartLine4_color = "#00FFFF";
        private readonly string ChartLine5_color = "#0000FF";
        private readonly string ChartLine6_color = "#FF00FF";
        /// <summary>
        /// Divisor that turns parsed time differences into x values.
        /// </summary>
        private readonly int m_timeDegree = 1000;
        public BarChartRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<ChartView> e)
        {
            base.OnElementChanged(e);

            // Native views are built only when an element is first attached; detaching or swapping
            // elements returns here, so the existing chart and m_view are kept.
            if (e.NewElement == null || e.OldElement != null)
            {
                return;
            }

            m_view = e.NewElement;

            int width = LinearLayout.LayoutParams.MatchParent;
            int height = LinearLayout.LayoutParams.MatchParent;
            // The chart fills its wrapper layout in both directions.
            m_barChart = new BarChart(Context) { LayoutParameters = new LinearLayout.LayoutParams(width, height) };
            layout = new LinearLayout(Context);
            layout.AddView(m_barChart);
            AddView(layout);

            // This sets m_xAxis and m_leftYAxis, which the refresh and axis methods use without
            // null checks, so no refresh can run before it.
            InitChartLine(m_barChart);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // These properties act as triggers: any change to either one rebuilds the chart from
            // the view's current data.
            if (e.PropertyName == ChartView.IsSingleLineUpdateDatasProperty.PropertyName)
            {
                SingleLineRefreshChart();
            }
            else if (e.PropertyName == ChartView.IsMoreLinesUpdateDatasProperty.PropertyName)
            {
                MoreLinesRefreshChart();
            }
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);
            // The wrapper is measured and laid out to exactly the renderer's size, and its
            // position is relative to the renderer, so it starts at (0, 0).
            int widthMeasureSpec = MeasureSpec.MakeMeasureSpec(r - l, MeasureSpecMode.Exactly);
            int heightMeasureSpec = MeasureSpec.MakeMeasureSpec(b - t, MeasureSpecMode.Exactly);
            layout.Measure(widthMeasureSpec, heightMeasureSpec);
            layout.Layout(0, 0, r - l, b - t);
        }

        //刷新柱状图表
        public void SingleLineRefreshChart()
        {
            // The order matters: clear the old data, reset zoom and viewport through
            // SetEmptyLineData, then fill with the new data.
            m_barChart.Clear();
            SetEmptyLineData();
            ChartSingleLine(m_view.Data);
        }

        //刷新多条曲线的柱状图表
        public void MoreLinesRefreshChart()
        {
            m_barChart.Clear();
            SetEmptyLineData();
            ChartMoreLines(m_view.Lines, m_view.LineNames);
        }

        //设置空的缺省数据
        public void SetEmptyLineData()
        {
            // Assigning an empty BarData makes BarData non-null, so the block below resets the x
            // maximum and clears the chart again.
            m_barChart.Data = new BarData();

            var barData = m_barChart.BarData;
            if (barData != null)
            {
                m_xAxis.ResetAxisMaximum();

                m_barChart.Clear();
                m_barChart.SetVisibleXRangeMaximum(0);
            }

            // Scale minima of 1 and an identity matrix drop any earlier zoom or pan, so new data
            // starts unzoomed.
            m_barChart.SetScaleMinima(1, 1);
            m_barChart.ViewPortHandler.Refresh(new Matrix(), m_barChart, false);
            m_barChart.Invalidate();
        }

        //初始柱状图的设置
        public void InitChartLine(BarChart barChart)
        {
            //设置一些属性,这些属性可以根据需要再设置
            barChart.SetDrawGridBackground(false); //是否绘制网格背景
            barChart.SetDrawBorders(false); // 是否绘制边框线

            barChart.DragXEnabled = true;  //x轴拖拽
            barChart.SetNoDataText("没有数据!");
            barChart.SetNoDataTextColor(Color.ParseColor(ChartLine_color));

            barChart.SetScaleEnabled(true); //启动缩放
            barChart.ScaleXEnabled = true;
            barChart.ScaleYEnabled = false; //y轴不缩放
            //双击缩放
            barChart.DoubleTapToZoomEnabled = true;

            //关闭拖拽后的惯性滑动
            barChart.DragDecelerationEnabled = false;

            //获取右下角的图标对象
            Description description = new Description() { Enabled = false };
            barChart.Description = description; //右下角的图标

            //设置X轴的属性
            m_xAxis = barChart.XAxis; //获取X轴
            m_xAxis.Position = XAxis.XAxisPosition.Bottom; //让X轴在底部显示
            m_xAxis.TextColor = Color.Black; //字体的颜色
            m_xAxis.SetDrawGridLines(false); //不绘制方格
            m_xAxis.SetDrawAxisLine(true);
            m_xAxis.SetAvoidFirstLastClipping(false); // 不避免第一个和最后一个标签在图表或屏幕的边缘被裁剪
            m_xAxis.AxisLineColor = Color.Black;
            m_xAxis.AxisLineWidth = 1f; //轴线粗度

            m_leftYAxis = barChart.AxisLeft; //获取左边的Y轴
            m_rightYaxis = barChart.AxisRight; //获取右边的Y轴
            m_rightYaxis.Enabled = false; //关闭右边的Y轴

            barChart.SetXAxisRenderer(new CustomXAxisRenderer(barChart.ViewPortHandler, m_xAxis, barChart.GetTransformer((YAxis.AxisDependency.Left))));

            if (m_leftYAxis != null)
            {
                m_leftYAxis.SetDrawAxisLine(true);
                m_leftYAxis.AxisLineColor = Color.Black;
                m_leftYAxis.AxisLineWidth = 1f; //轴线粗度
            }

            if (m_rightYaxis != null)
            {
                m_rightYaxis.SetDrawAxisLine(true);
                m_rightYaxis.AxisLineColor = Color.Black;
                m_rightYaxis.AxisLineWidth = 1f; //轴线粗度
            }

            //图例：相当于图上的注释
            m_legend = barChart.Legend; //获取图例类对象
            m_legend.Form = Legend.LegendForm.Square; //图标的样式
            m_legend.TextColor = Color.Black;
            m_legend.TextSize = 12; //字的大小
            m_legend.VerticalAlignment = Legend.LegendVerticalAlignment.Bottom;
            m_legend.HorizontalAlignment = Legend.LegendHorizontalAlignment.Right;
            m_legend.Orientation = Legend.LegendOrientation.Horizontal;
            m_legend.SetDrawInside(false);
            m_legend.ResetCustom();
        }

        //图表显示单个数据项数据
        public void ChartSingleLine(List<DataValue> datas)
        {
            // If the list is empty the chart stays cleared and shows its no-data text; m_xList
            // keeps its old contents.
            if (datas.Count == 0) return;

            // An existing array is reused, cleared and resized so its length equals the number of
            // points.
            if (m_xList == null)
            {
                m_xList = new String[datas.Count];
            }
            else
            {
                Array.Clear(m_xList, 0, m_xList.Length);
                Array.Resize(ref m_xList, datas.Count);
            }

            //根据时间排序
            datas.Sort(delegate (DataValue x, DataValue y)
            {
                return x.Time.CompareTo(y.Time);
            });
            m_minX = 0;
            m_maxX = 0;
            DataValue item = datas[0];
            // This parse is outside the try, so a bad first time throws out of the method; only
            // the parse of the last time is caught, which leaves m_maxX at 0.
            long startTime = Utils.dateFormat.Parse(item.Time).Time;
            try
            {
                // Span of the data in x units; times of 10:00:00 and 10:01:30, parsed to
                // milliseconds, give 90000 / 1000 = 90.
                m_maxX = Math.Abs(Utils.dateFormat.Parse(datas[(datas.Count - 1)].Time).Time - startTime) / (float)m_timeDegree;
            }
            catch (ParseException e)
            {
                e.PrintStackTrace();
            }

            // The minimum and maximum start from the first point and widen inside the loop.
            m_maxY = item.Value;
            m_minY = m_maxY;

            List<BarEntry> entries = new List<BarEntry>();
            int index = 0;
            foreach (DataValue item_ in datas)
            {
                if (item_.Value < m_minY)
                {
                    m_minY = item_.Value;
                }
                if (item_.Value > m_maxY)
                {
                    m_maxY = item_.Value;
                }
                m_xList[index++] = item_.Time;

                // Each bar's x is its distance from the first time; because the list is sorted,
                // the values rise from 0 to m_maxX.
                float timeDiff = Math.Abs(startTime - Utils.dateFormat.Parse(item_.Time).Time) / (float)m_timeDegree;
                entries.Add(new BarEntry(timeDiff, item_.Value));

                // index is already incremented here, so the loop stops after 4097 bars.
                if (index > 4096) break;
            }

            // For flat data, setting the minimum to 0 makes the axis run from 0 up to the value
            // instead of having zero height.
            if (m_maxY == m_minY)
            {
                m_minY = 0;
            }
            // Pads each end by 20% of one label step; with min 10 and max 60 the step is 10, the
            // offset is 2, and the axis runs from 8 to 62.
            float offset = (float)(0.2 * (m_maxY - m_minY) / m_yLabelCount);
            m_maxY += offset;
            m_minY -= offset;

            BarDataSet barDataSet = new BarDataSet(entries, string.Empty);
            InitSingleLineDataSet(barDataSet, Color.ParseColor(ChartLine_color));

            BarData data = new BarData(barDataSet);
            data.SetDrawValues(false);

            // The marker's base time is the same earliest time used for the x labels, so the
            // marker and axis agree.
            m_barChart.Marker = new CustomChartMarker(Context, Resource.Layout.mpchart_markerview) { StartDateStr = datas[0].Time };

            //填数据
            m_barChart.Data = data;
            m_barChart.SetVisibleXRangeMinimum(0);
            // The visible range is the whole span, so all bars fit on screen before any zoom.
            m_barChart.SetVisibleXRangeMaximum(m_maxX);
            //刷新
            if (m_barChart != null)
                m_barChart.Invalidate();

            //设置X轴
            if (m_xLabelCount > m_xList.Length)
            {
                SetXAxis(m_maxX, m_minX, m_xList.Length, 1);
            }
            else
            {
                SetXAxis(m_maxX, m_minX, m_xLabelCount, 1);
            }
            SetYAxis(m_maxY, m_minY, m_yLabelCount);

            // Reached only when every value is 0: the minimum was already 0 and the offset is 0,
            // so the axis is forced to run from -1 to 1.
            if ((m_minY == 0f) && (m_maxY == 0f))
            {
                if (m_leftYAxis != null)
                {
                    m_leftYAxis.AxisMinimum = -1;
                    m_leftYAxis.AxisMaximum = 1;
                }
                if (m_rightYaxis != null)
                {

                    m_rightYaxis.AxisMaximum = 1;
                    m_rightYaxis.AxisMinimum = -1;
                }
            }

        }

        //图表显示多个数据项数据，每项一个数据集，图例为各项名称
        public void ChartMoreLines(List<DataValue>[] lines, List<string> names)
        {
            // All lines are merged to find one shared start time and one range, so every data set
            // is measured from the same x origin.
            List<DataValue> datas = lines.SelectMany(line => line).ToList();
            if (datas.Count == 0) return;

            //根据时间排序
            datas.Sort(delegate (DataValue x, DataValue y)
            {
                return x.Time.CompareTo(y.Time);
            });
            // After sorting, index 0 is the earliest time across all lines, which
            // GetFormattedValue uses as its base.
            m_xList = datas.Select(item_ => item_.Time).ToArray();
            m_minX = 0;
            long startTime = Utils.dateFormat.Parse(datas[0].Time).Time;
            // Unlike ChartSingleLine, nothing catches a ParseException here, so a bad time string
            // throws out of the method.
            m_maxX = Math.Abs(Utils.dateFormat.Parse(datas[(datas.Count - 1)].Time).Time - startTime) / (float)m_timeDegree;
            m_maxY = datas.Max(item_ => item_.Value);
            m_minY = datas.Min(item_ => item_.Value);
            if (m_maxY == m_minY)
            {
                m_minY = 0;
            }
            float offset = (float)(0.2 * (m_maxY - m_minY) / m_yLabelCount);
            m_maxY += offset;
            m_minY -= offset;

            string[] colors = { ChartLine_color, ChartLine2_color, ChartLine3_color, ChartLine4_color, ChartLine5_color, ChartLine6_color };
            List<BarDataSet> dataSets = new List<BarDataSet>();
            for (int i = 0; i < lines.Length; i++)
            {
                List<BarEntry> entries = new List<BarEntry>();
                foreach (DataValue item_ in lines[i])
                {
                    float timeDiff = Math.Abs(startTime - Utils.dateFormat.Parse(item_.Time).Time) / (float)m_timeDegree;
                    entries.Add(new BarEntry(timeDiff, item_.Value));
                }
                // A line without a matching name gets an empty legend label; colours repeat by
                // modulo, so a seventh line reuses the first colour.
                BarDataSet barDataSet = new BarDataSet(entries, i < names.Count ? names[i] : string.Empty);
                InitSingleLineDataSet(barDataSet, Color.ParseColor(colors[i % colors.Length]));
                dataSets.Add(barDataSet);
            }

            BarData data = new BarData(dataSets.ToArray());
            data.SetDrawValues(false);

            m_barChart.Marker = new CustomChartMarker(Context, Resource.Layout.mpchart_markerview) { StartDateStr = datas[0].Time };
            m_barChart.Data = data;
            m_barChart.SetVisibleXRangeMinimum(0);
            m_barChart.SetVisibleXRangeMaximum(m_maxX);
            m_barChart.Invalidate();

            //设置X轴
            SetXAxis(m_maxX, m_minX, Math.Min(m_xLabelCount, m_xList.Length), lines.Length);
            SetYAxis(m_maxY, m_minY, m_yLabelCount);

            // Same case as in ChartSingleLine: all values are 0, so the axis is forced to run from
            // -1 to 1.
            if ((m_minY == 0f) && (m_maxY == 0f))
            {
                m_leftYAxis.AxisMinimum = -1;
                m_leftYAxis.AxisMaximum = 1;
            }
        }

        //柱状图上数据集的颜色设置
        private void InitSingleLineDataSet(BarDataSet barDataSet, int color)
        {

            barDataSet.HighLightColor = Color.OrangeRed;
            // The callers then call SetDrawValues(false) on the BarData that holds this set, so
            // the values are not drawn on the bars.
            barDataSet.SetDrawValues(true); //绘制各个点的值
            barDataSet.ValueTextColor = Color.Black;
            barDataSet.ValueTextSize = 10;
            barDataSet.Color = color;//设置柱的颜色
        }

        //设置显示单个数据的X轴的格式化
        public string GetFormattedValue(float value, AxisBase axis)
        {
            // X labels add the axis value to the earliest time in m_xList; left axis labels get
            // two decimals; any other axis gets an empty string.
            if (axis == m_xAxis)
                return Utils.AddDateMinut(m_xList[0], Utils.dateFormat, value);
            else if (axis == m_leftYAxis)
            {
                return Utils.FormatTwoDecimal(Convert.ToString(value));
            }
            return "";
        }

        //设置X轴
        public void SetXAxis(float max, float min, int labelCount, int nLineCount)
        {
            m_xAxis.AxisMaximum = max;
            m_xAxis.AxisMinimum = min;
            // Forcing the count places labels evenly between min and max rather than at bar
            // positions; a max of 120 with 5 labels gives 0, 30, 60, 90 and 120.
            m_xAxis.SetLabelCount(labelCount, true);

            // With no time strings the formatter is not set, so the x axis keeps its previous
            // formatter.
            if (m_xList == null || m_xList.Length == 0)
            {
                return;
            }

            m_xAxis.ValueFormatter = this;  //设置x轴的格式显示
            int cut = m_xList.Length / nLineCount; //x轴坐标系应该显示值总个数

            if (m_barChart != null)
                m_barChart.Invalidate();
        }

        //设置Y轴
        public void SetYAxis(float max, float min, int labelCount)
        {
            // A reversed range is ignored, and the axis keeps its previous limits.
            if (max < min)
            {
                return;
            }
            m_leftYAxis.AxisMaximum = max;
            m_leftYAxis.AxisMinimum = min;
            m_leftYAxis.SetLabelCount(labelCount, true);

            // The left axis uses this renderer's GetFormattedValue, so its labels show two
            // decimals.
            m_leftYAxis.ValueFormatter = this;

            if (m_barChart != null)
                m_barChart.Invalidate();
        }
    }
}
