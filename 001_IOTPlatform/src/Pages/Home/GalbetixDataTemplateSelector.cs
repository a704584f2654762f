/*
 * Chooses between a normal, a writable and a lamp-image template for PointDataModel items, using
 * RwMode, Store, SignalType and Name. Read-mode points with Store 1 get the lamp image when the
 * name contains 远程, 故障 or 急停, and NormalTemplate otherwise. Points with SignalType 1, RwMode 1 and
 * Store 2 get WriteTemplate. Every other item, and any exception such as one from a null Name,
 * ends at NormalTemplate.
 */
using IOTPlatform.Model;
using Xamarin.Forms;

namespace IOTPlatform.Pages.Home
{
    public class DantongdaoSFJDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// 正常模板
        /// </summary>
        public DataTemplate NormalTemplate { get; set; }

        /// <summary>
        /// 可写模板
        /// </summary>
        public DataTemplate WriteTemplate { get; set; }


        /// <summary>
        /// 灰绿色
        /// </summary>
        public DataTemplate BoolLampImageTemplate { get; set; }


        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            try
            {
                PointDataModel pointDataModel = item as PointDataModel;
                if (pointDataModel != null)
                {
                    if (pointDataModel.RwMode == 0 && pointDataModel.Store == 1)
                    {
                        if (pointDataModel.Name.Contains("远程") || pointDataModel.Name.Contains("故障") || pointDataModel.Name.Contains("急停"))
                        {
                            return BoolLampImageTemplate;
                        }
                        else
                        {
                            return NormalTemplate;
                        }
                    }
                    else if (pointDataModel.SignalType == 1 && pointDataModel.RwMode == 1 && pointDataModel.Store == 2)
                    {
                        return WriteTemplate;
                    }
                }
            }
            catch (System.Exception)
            {
            }

            return NormalTemplate;
        }
    }

}
