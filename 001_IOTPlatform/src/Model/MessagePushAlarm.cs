/*
 * Plain data holder with a content string and a group path string.
 */
namespace IOTPlatform.Model
{
    public class MessagePushAlarm
    {       
        public string Content { get; set; }

        public string GroupPath { get; set; }
    }
}
