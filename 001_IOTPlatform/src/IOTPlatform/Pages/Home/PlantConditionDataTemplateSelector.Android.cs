/*
 * Chooses a row template for each PointDataModel by keyword matching on its Name, and writes
 * display fields onto the item itself before returning. On/off points get a label and a color.
 * Mode, motor, conveyor and direction points get a text label mapped from their integer value, and
 * all of these use BoolLampTemplate. Names with the chamber-number keyword use NonUnitTemplate,
 * and everything else uses NormalTemplate. The branches are tested from top to bottom, so the
 * first keyword that matches decides.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace IOTPlatform.Pages.Home
{
    public class PlantConditionDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NormalTemplate { get; set; }
        public DataTemplate BoolLampTemplate { get; set; }
        public DataTemplate NonUnitTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var pointData = item as IOTPlatform.Model.PointDataModel;
            if (pointData != null)
            {
                // Seven on/off keywords share this branch. It is tested first, so a name
                // containing both "上虫仓" and "当前电机" lands here rather than in the motor branch.
                if (pointData.Name.Contains("加热") || pointData.Name.Contains("补光灯") || pointData.Name.Contains("诱虫灯") ||
                    pointData.Name.Contains("屏幕电源") || pointData.Name.Contains("振动") || pointData.Name.Contains("上虫仓") || pointData.Name.Contains("下虫仓"))
                {
                    // Only a converted value of exactly 1 counts as on: 1 gives "开启" in green,
                    // while 0 or 2 give "关闭" in gray.
                    if (Convert.ToInt32(pointData.Value) == 1)
                    {
                        pointData.BooleanLamp = "开启";
                        pointData.ValueColor = Color.FromHex("#23AC38");
                    }
                    else
                    {
                        pointData.BooleanLamp = "关闭";
                        pointData.ValueColor = Color.Gray;
                    }
                    // The fields are written onto the item before the template is returned, so
                    // they reflect the item's Value at the moment the template is chosen.
                    return BoolLampTemplate;
                }
                else if (pointData.Name.Contains("运行模式"))
                {
                    switch (Convert.ToInt32(pointData.Value))
                    {
                        case 0:
                            pointData.BooleanLamp = "休眠";
                            break;
                        case 1:
                            pointData.BooleanLamp = "时控";
                            break;
                        case 2:
                            pointData.BooleanLamp = "手动";
                            break;
                        case 3:
                            pointData.BooleanLamp = "雨控";
                            break;
                        case 4:
                            pointData.BooleanLamp = "清虫";
                            break;
                        // Values 0 to 4 map to fixed labels, and any other value, for example 5 or
                        // -1, falls to "光控".
                        default:
                            pointData.BooleanLamp = "光控";
                            break;
                    }
                    // The running-mode branch is the only one that also sets an Image on the item.
                    pointData.Image = "cq_yunxingmoshi.png";
                    return BoolLampTemplate;
                }
                else if (pointData.Name.Contains("当前电机"))
                {
                    switch (Convert.ToInt32(pointData.Value))
                    {
                        case 0:
                            pointData.BooleanLamp = "上虫仓";
                            break;
                        case 1:
                            pointData.BooleanLamp = "下虫仓";
                            break;
                        case 2:
                            pointData.BooleanLamp = "传送带";
                            break;
                        case 3:
                            pointData.BooleanLamp = "旋转仓";
                            break;
                        case 4:
                            pointData.BooleanLamp = "清理仓";
                            break;
                        // Any value outside 0 to 4 is shown as "雨仓".
                        default:
                            pointData.BooleanLamp = "雨仓";
                            break;
                    }
                    return BoolLampTemplate;
                }
                else if (pointData.Name.Contains("传送带"))
                {
                    switch (Convert.ToInt32(pointData.Value))
                    {
                        case 0:
                            pointData.BooleanLamp = "接虫位置";
                            break;
                        case 1:
                            pointData.BooleanLamp = "拍照位置";
                            break;
                        // Values other than 0 and 1 are shown as "转动中".
                        default:
                            pointData.BooleanLamp = "转动中";
                            break;
                    }

                    return BoolLampTemplate;
                }
                else if (pointData.Name.Contains("电机方向"))
                {
                    switch (Convert.ToInt32(pointData.Value))
                    {
                        case 0:
                            pointData.BooleanLamp = "未开启";
                            break;
                        case 1:
                            pointData.BooleanLamp = "正转";
                            break;
                        // 0 and 1 have their own labels, and any other value, for example 2, shows
                        // "反转".
                        default:
                            pointData.BooleanLamp = "反转";
                            break;
                    }
                    return BoolLampTemplate;
                }
                else if (pointData.Name.Contains("虫仓号"))
                {
                    // Chamber-number points get NonUnitTemplate without any field being written.
                    return NonUnitTemplate;
                }

            }

            // Names that match no keyword, and items that are not PointDataModel, get
            // NormalTemplate.
            return NormalTemplate;

        }
    }
}
