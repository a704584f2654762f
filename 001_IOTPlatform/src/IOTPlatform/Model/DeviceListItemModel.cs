/*
 * Row model for the general device list. It adds protocol, model, template, link and visibility
 * fields to the shared base, plus a list of PostPoints; none of these raise change notices.
 */
using Iiot.Timing.Models;
using System.Collections.Generic;

namespace IOTPlatform.Model
{
    /// <summary>
    /// 设备列表项
    /// </summary>
    public class DeviceListItemModel : BaseDeviceList
    {
        public string ComCode { get; set; }
        public int TypeId { get; set; }
        public int TempletId { get; set; }
        public string Protocol { get; set; }
        public string Model { get; set; }
        public string LastDate { get; set; }
        public bool IsVisible { get; set; }
        public string LinkUrl { get; set; }
        public List<PostPoints> CheckPoints { get; set; }
    }
}
