using System;

namespace IOTPlatform.Services
{
    /// <summary>
    /// 原生时间选择器返回数据
    /// </summary>
    public class TimePickerDataReceivedEventArgs : EventArgs
    {
    }
}
