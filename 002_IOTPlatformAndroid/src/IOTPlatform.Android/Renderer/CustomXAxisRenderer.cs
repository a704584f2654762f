/*
 * An X-axis renderer for the chart that passes its view port, axis and transformer to the base and
 * changes nothing else.
 */
using MikePhil.Charting.Components;
using MikePhil.Charting.Util;

namespace IOTPlatform.Droid.Renderer
{
    /// <summary>
    /// 图表X轴绘制
    /// </summary>
    public class CustomXAxisRenderer : MikePhil.Charting.Renderer.XAxisRenderer
    {
        public CustomXAxisRenderer(ViewPortHandler viewPortHandler, XAxis xAxis, Transformer trans)
            : base(viewPortHandler, xAxis, trans)
        {
        }
    }
}
