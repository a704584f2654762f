/*
 * Plain data holder with integer Id, RoundIndex and GroupIndex, plus an ActTime string.
 */
using System;

namespace IOTPlatform.Model
{
    public class MessagePushTimeDown
    {
        public Int32 Id { get; set; }

        public Int32 RoundIndex { get; set; }

        public Int32 GroupIndex { get; set; }

        public string ActTime { get; set; }
    }
}
