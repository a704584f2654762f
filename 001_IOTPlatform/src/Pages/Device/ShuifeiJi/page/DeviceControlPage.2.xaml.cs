/*
 * Handles a tap on the single-channel switch. Unless a switch action is already in progress, it
 * marks one as running, wraps channel 0 and the current on/off value in a one-item TrybeSwitch
 * list, and passes it to msc.Send after Delay(500).
 */
using IOTPlatform.Header.Command;
using IOTPlatform.Header.Common;
using IOTPlatform.Header.HttpHelper;
using IOTPlatform.Pages.Device.ShuifeiJi.Controller;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device.ShuifeiJi.@set
{
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DeviceControlPage : ContentPage
	{
		#region 双控/单控开关处理
        private void DFSwitch_Toggled(object sender, EventArgs e)
        {
            // A true Switching1 means a request is already pending, so repeated taps send nothing.
            if (VM.Switching1)
            {
                return;
            }
            vm.Switching1 = true;
           
            vm.Switching1 = true;
            List<TrybeSwitch> list = new List<TrybeSwitch>();

            DeviceControl_Parameter parameter = new DeviceControl_Parameter(0, "1", VM.DeviceInfo);

            var trybe = new TrybeSwitch();
            trybe.index = 0;
            trybe.parameter = parameter;
            trybe.StatusValue = VM.BooleanValue;
            list.Add(trybe);

            Delay(500);

            msc.Send(list, true);
        }
        #endregion
	}
}
