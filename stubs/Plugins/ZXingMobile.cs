// Stand-in for ZXing.Net.Mobile: the phone's camera. Scan() opens the camera and waits; the phone reads the code the
// user types with its `scan <text>` command (or `back`, which closes the camera: Scan() then returns null).
using System;
using System.Threading.Tasks;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanner
    {
        static TaskCompletionSource<string> s_open;

        /// <summary>True while the camera is open and waiting for a code.</summary>
        public static bool IsScanning => s_open != null && !s_open.Task.IsCompleted;

        /// <summary>The camera reads this code (null: the user closed the camera); false when no camera is open.</summary>
        public static bool Read(string text)
        {
            var open = s_open;
            if (open == null || open.Task.IsCompleted)
                return false;
            s_open = null;
            open.TrySetResult(text);
            return true;
        }

        public string TopText { get; set; }
        public string BottomText { get; set; }

        public async Task<Result> Scan()
        {
            s_open = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            string text = await s_open.Task;
            return text == null ? null : new Result(text, null, null, BarcodeFormat.QR_CODE);
        }
    }
}
