// Stand-in for FormsVideoLibrary's VideoPlayer (the native player is not available here): it keeps the
// stream's source and shows its address.
using Xamarin.Forms;

namespace FormsVideoLibrary
{
    /// <summary>
    /// 视频源
    /// </summary>
    public class VideoSource
    {
        /// <summary>
        /// Uri can only be set through FromUri, so a source always keeps the string it was created
        /// with, null included.
        /// </summary>
        public string Uri { get; private set; }

        public static VideoSource FromUri(string uri)
        {
            return new VideoSource { Uri = uri };
        }
    }

    /// <summary>
    /// 视频播放器：显示视频流地址
    /// </summary>
    public class VideoPlayer : ContentView
    {
        /// <summary>
        /// On each change the label text follows the new source. A null source or a null Uri shows
        /// an empty string instead of the old address.
        /// </summary>
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(VideoSource), typeof(VideoPlayer), null,
            propertyChanged: (b, o, n) => ((VideoPlayer)b).m_address.Text = ((VideoSource)n)?.Uri ?? string.Empty);

        /// <summary>
        /// Defaults to true and is held as a bindable value.
        /// </summary>
        public static readonly BindableProperty AutoPlayProperty = BindableProperty.Create(nameof(AutoPlay), typeof(bool), typeof(VideoPlayer), true);

        /// <summary>
        /// The field initialiser creates the label before the constructor body runs, so the Source
        /// callback always finds it.
        /// </summary>
        private readonly Label m_address = new Label { TextColor = Color.White, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };

        public VideoPlayer()
        {
            Content = m_address;
        }

        public VideoSource Source
        {
            get => (VideoSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public bool AutoPlay
        {
            get => (bool)GetValue(AutoPlayProperty);
            set => SetValue(AutoPlayProperty, value);
        }
    }
}
