/*
 * Exposes one DataReceived event carrying TimePickerDataReceivedEventArgs to subscribers.
 */
using System;

namespace IOTPlatform.Services
{
    public interface ITimePickerReciver
    {
        event EventHandler<TimePickerDataReceivedEventArgs> DataReceived;
    }
}
