/*
 * Chooses a DataTemplate for each bound item from its signal type, read/write mode, store flag and
 * name, and falls back to NormalTemplate for anything unmatched, including items that are not
 * PointDataModel.
 */
using System;
using Xamarin.Forms;

namespace IOTPlatform.Pages.Me.ShuiFei
{
    public class ChumoPingPLCDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NormalTemplate { get; set; }
        public DataTemplate HigherTemplate { get; set; }

        public DataTemplate ElectTemplate { get; set; }

        public DataTemplate KaiGuanTemplate { get; set; }

        public DataTemplate WriteTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is Model.PointDataModel vm)
            {
                #region 储煤平
                if (vm.SignalType == 1)
                {
                    // Write mode or the store flag is checked before any name, so a writable EC
                    // point still gets WriteTemplate.
                    if (vm.RwMode == 1 || vm.Store ==1)
                    {
                        return WriteTemplate;
                    }
                    else
                    {
                        // The RwMode 0 condition applies only to the level name; an EC name
                        // matches in any mode.
                        if (vm.Name.Contains("EC") || (vm.RwMode == 0 && vm.Name.Contains("水池液位")))
                        {
                            return HigherTemplate;
                        }
                    }
                }
                //开关
                else
                {
                    // Any SignalType other than 1 with RwMode 0 uses KaiGuanTemplate; for example,
                    // SignalType 0 with RwMode 1 falls through to NormalTemplate.
                    if (vm.RwMode == 0)
                    {
                        return KaiGuanTemplate;
                    }
                }
                #endregion

            }

            return NormalTemplate;
        }
    }
}
