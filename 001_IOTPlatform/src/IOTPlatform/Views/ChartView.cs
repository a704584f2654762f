/*
 * A chart view that stores either one series or several named series of time/value points and
 * shows a text summary of them in a centred label. Each Chart or MoreCharts call replaces the
 * stored data and flips one of two bindable bool flags; the flag's value carries no meaning, only
 * its change does, so whatever watches that property can re-read Data or Lines and LineNames. A
 * single-series call clears the multi-series data, but a multi-series call leaves Data as it was.
 */
using System.Collections.Generic;
using System.Linq;
using Iiot.Api;
using Xamarin.Forms;

namespace zaldeVia.Views
{
    /// <summary>
    /// 历史数据图表（Android 上由 BarChartRenderer 绘制）
    /// </summary>
    public class ChartView : ContentView
    {
        public static readonly BindableProperty IsSingleLineUpdateDatasProperty =
            BindableProperty.Create(nameof(IsSingleLineUpdateDatas), typeof(bool), typeof(ChartView), false);
        public static readonly BindableProperty IsMoreLinesUpdateDatasProperty =
            BindableProperty.Create(nameof(IsMoreLinesUpdateDatas), typeof(bool), typeof(ChartView), false);

        /// <summary>
        /// This label is the whole content; its text switches between the no-data text and the
        /// summary.
        /// </summary>
        private readonly Label m_summary = new Label { Text = "没有数据!", HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };

        public ChartView()
        {
            Content = m_summary;
        }

        /// <summary>
        /// 单条曲线数据更新标志（每次更新翻转一次）
        /// </summary>
        public bool IsSingleLineUpdateDatas
        {
            get => (bool)GetValue(IsSingleLineUpdateDatasProperty);
            set => SetValue(IsSingleLineUpdateDatasProperty, value);
        }

        /// <summary>
        /// 多条曲线数据更新标志（每次更新翻转一次）
        /// </summary>
        public bool IsMoreLinesUpdateDatas
        {
            get => (bool)GetValue(IsMoreLinesUpdateDatasProperty);
            set => SetValue(IsMoreLinesUpdateDatasProperty, value);
        }

        /// <summary>
        /// 单条曲线数据
        /// </summary>
        public List<DataValue> Data { get; private set; } = new List<DataValue>();

        /// <summary>
        /// 多条曲线数据及名称
        /// </summary>
        public List<DataValue>[] Lines { get; private set; } = new List<DataValue>[0];
        public List<string> LineNames { get; private set; } = new List<string>();

        /// <summary>
        /// 显示单条曲线，null 为没有数据
        /// </summary>
        public void Chart(DataValue[] datas)
        {
            // A null or an empty array both end as an empty list and the no-data text.
            Data = datas == null ? new List<DataValue>() : datas.ToList();
            Lines = new List<DataValue>[0];
            LineNames = new List<string>();
            m_summary.Text = Data.Count == 0 ? "没有数据!" : Summary(Data);
            // Toggling makes the property change on every call, even when the new data equals the
            // old: false becomes true, and the next call sets it back to false.
            IsSingleLineUpdateDatas = !IsSingleLineUpdateDatas;
        }

        /// <summary>
        /// 显示多条曲线
        /// </summary>
        public void MoreCharts(List<DataValue>[] datas, List<string> names)
        {
            Lines = datas ?? new List<DataValue>[0];
            LineNames = names ?? new List<string>();
            // Names pair with lines by index, and a line without a name gets no prefix; a line
            // with values 1, 5, 3 and the name "A" gives "A 3个数据 1~5".
            var texts = Lines.Select((line, i) => (i < LineNames.Count ? LineNames[i] + " " : "") + Summary(line)).ToList();
            // Only an empty Lines array gives the no-data text alone; an empty line inside it
            // shows the no-data text in its own part of the joined summary.
            m_summary.Text = texts.Count == 0 ? "没有数据!" : string.Join("；", texts);
            IsMoreLinesUpdateDatas = !IsMoreLinesUpdateDatas;
        }

        private static string Summary(List<DataValue> datas)
        {
            if (datas == null || datas.Count == 0)
            {
                return "没有数据!";
            }
            return $"{datas.Count}个数据 {datas.Min(d => d.Value)}~{datas.Max(d => d.Value)}";
        }
    }
}
