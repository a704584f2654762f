#pragma warning disable 1591

namespace IOTPlatform.Droid
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.0.93")]
    public partial class Resource
    {
        static Resource()
        {
            global::Android.Runtime.ResourceIdManager.UpdateIdValues();
        }

        public partial class Drawable
        {
            public const int iot_devicewatch = 0x7f080001;
            public const int iot_levelnone = 0x7f080002;
            public const int iot_location = 0x7f080003;
        }

        public partial class Id
        {
            public const int markerImage = 0x7f0a0001;
            public const int nameText = 0x7f0a0002;
            public const int desText = 0x7f0a0003;
            public const int infoDetailLayout = 0x7f0a0004;
            public const int codeText = 0x7f0a0005;
            public const int w_name = 0x7f0a0006;
            public const int districtText = 0x7f0a0007;
            public const int devName = 0x7f0a0008;
            public const int devNavTo = 0x7f0a0009;
            public const int tvContent = 0x7f0a000a;
        }

        public partial class Layout
        {
            public const int mapview_markver = 0x7f0b0001;
            public const int mapview_window_info = 0x7f0b0002;
            public const int mpchart_markerview = 0x7f0b0003;
        }
    }
}
