/*
 * Plain data holder pairing an integer Id with an integer WaterStatus.
 */
using System;

namespace IOTPlatform.Model
{
    public class MessagePushLand
    {
        public Int32 Id { get; set; }

        public Int32 WaterStatus { get; set; }
    }
}
