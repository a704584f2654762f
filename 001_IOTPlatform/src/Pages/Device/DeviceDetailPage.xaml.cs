/*
 * Four Xamarin.Forms template selectors each pick a DataTemplate for one PointDataModel row, using
 * the point's name, unit, read/write mode, store flag, type and value. Every selector first falls
 * back to NormalTemplate when the item is not a PointDataModel. It then tests a fixed sequence of
 * cases, and the first match decides the template. Any template property left unset is returned as
 * null.
 */
using System;
using IOTPlatform.Model;
using IOTPlatform.Utils;
using Xamarin.Forms;

namespace IOTPlatform.Pages.Device
{
    public class BengFangDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NormalTemplate { get; set; }
        public DataTemplate HigherTemplate { get; set; }
        public DataTemplate ElectTemplate { get; set; }
        public DataTemplate KaiTemplate { get; set; }
        public DataTemplate GuanTemplate { get; set; }
        /// <summary>
        /// The order of the checks decides the result. A point with PointA set gets ElectTemplate
        /// even when its name would match one of the named cases below.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var report = item as PointDataModel;
            if (report == null)
            {
                return NormalTemplate;
            }
            if(report.PointA != null)
            {
                return ElectTemplate;
            }
            // Only these three exact names pick between the two switch templates. A true
            // BooleanValue gives KaiTemplate and false gives GuanTemplate.
            if (report.Name.Equals("1号电机") ||report.Name.Equals("2号电机") || report.Name.Equals("运行模式"))
            {
                if (report.BooleanValue)
                {
                    return KaiTemplate;
                }
                return GuanTemplate;
            }
            // This is an exact, case-sensitive name match through string.Equals. A name that only
            // contains this text falls through to NormalTemplate.
            if (report.Name.Equals("电源电压"))
            {
                return HigherTemplate;
            }    
            return NormalTemplate;
        }
    }
    public class HBHengyaGongshuiDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NormalTemplate { get; set; }
        public DataTemplate BoolLampImageTemplate { get; set; }
        /// <summary>
        /// Lamp rows are limited to points with no unit, RwMode 0 and Store 1. Every other point,
        /// null included, gets NormalTemplate.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var report = item as PointDataModel;
            if (report == null)
            {
                return NormalTemplate;
            }
            // A point with any non-empty unit is shown as a plain value, whatever its mode or
            // store flag.
            if (!String.IsNullOrEmpty(report.Unit))
            {
                return NormalTemplate;
            }
            if (report.RwMode == 0 && report.Store == 1)
            {
                return BoolLampImageTemplate;
            }
            return NormalTemplate;
        }
    }
    public class SXWenShiDa1DataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NormalTemplate { get; set; }
        public DataTemplate HongseTemplate { get; set; }
        public DataTemplate LvseTemplate { get; set; }
        public DataTemplate HuiseTemplate { get; set; }
        public DataTemplate BoolLampImageTemplate { get; set; }
        /// <summary>
        /// Points with no unit, RwMode 0 and Store 1 are split into two groups. Names containing
        /// any of three markers get a lamp image, and ShortInt values get a coloured template
        /// chosen by their code.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var report = item as PointDataModel;
            if (report == null)
            {
                return NormalTemplate;
            }
            if (!String.IsNullOrEmpty(report.Unit))
            {
                return NormalTemplate;
            }
            if (report.RwMode == 0 && report.Store == 1)
            {
                // Contains matches the marker anywhere in the name. This name test is made before
                // the type test, so a ShortInt point whose name carries a marker still gets the
                // lamp.
                if (report.Name.Contains("远程") || report.Name.Contains("故障") || report.Name.Contains("急停"))
                {
                    return BoolLampImageTemplate;
                }
                else if (report.DataType == ItemDataType.ShortInt && BitUtils.IsVoildInt(report.Value))
                {
                    // The value is converted only after the ShortInt type check and
                    // BitUtils.IsVoildInt both pass. Code 0 gives HuiseTemplate, 1 gives
                    // LvseTemplate and 2 gives HongseTemplate. A value of 3, for example, leaves
                    // the switch unmatched and reaches NormalTemplate.
                    var value = Convert.ToInt32(report.Value);
                    switch (value)
                    {
                        case 0:
                            {
                                return HuiseTemplate;
                            }
                        case 1:
                            {
                                return LvseTemplate;
                            }
                        case 2:
                            {
                                return HongseTemplate;
                            }
                    }
                }
            }
            // This is reached by mode or store mismatches, unmarked non-ShortInt points and
            // unmatched codes.
            return NormalTemplate;
        }
    }
    public class SXWenShiDa2DataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NormalTemplate { get; set; }
        public DataTemplate HongseTemplate { get; set; }
        public DataTemplate LvseTemplate { get; set; }
        public DataTemplate HuiseTemplate { get; set; }
        public DataTemplate BoolLampImageTemplate { get; set; }
        /// <summary>
        /// The rules here match SXWenShiDa1DataTemplateSelector case for case, including the marker
        /// names and the code-to-colour mapping.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var report = item as PointDataModel;
            if (report == null)
            {
                return NormalTemplate;
            }
            if (!String.IsNullOrEmpty(report.Unit))
            {
                return NormalTemplate;
            }
            if (report.RwMode == 0 && report.Store == 1)
            {
                if (report.Name.Contains("远程") || report.Name.Contains("故障") || report.Name.Contains("急停"))
                {
                    return BoolLampImageTemplate;
                }
                else if (report.DataType == ItemDataType.ShortInt && BitUtils.IsVoildInt(report.Value))
                {
                    // As in the first SXWenShiDa selector, codes 0, 1 and 2 map to grey, green and
                    // red templates by property name. Any other code returns NormalTemplate.
                    var value = Convert.ToInt32(report.Value);
                    switch (value)
                    {
                        case 0:
                            {
                                return HuiseTemplate;
                            }
                        case 1:
                            {
                                return LvseTemplate;
                            }
                        case 2:
                            {
                                return HongseTemplate;
                            }
                    }
                }
            }
            return NormalTemplate;
        }
    }
}
