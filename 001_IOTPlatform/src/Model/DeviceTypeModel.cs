/*
 * Pairs a DeviceType with a background colour string for data binding. Setting BgkColor stores it
 * in bgColor and raises PropertyChanged named "BgkColor"; changing DeviceType raises nothing.
 */
using IOTPlatform.Api.Models;
using Iiot.Api.Models;
using System.ComponentModel;

namespace IOTPlatform.Model
{
    public class DeviceTypeModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public DeviceType DeviceType { get; set; }
        private string bgColor;
        public string BgkColor
        {
            get
            {
                return bgColor;
            }
            set
            {
                bgColor = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BgkColor"));
            }
        }
    }
}
