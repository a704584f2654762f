// Stand-in for Plugin.SimpleAudioPlayer: a silent player that keeps whether it plays.
using System;
using System.IO;

namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer
    {
        bool IsPlaying { get; }
        bool Load(Stream audioStream);
        void Play();
        void Stop();
    }

    public static class CrossSimpleAudioPlayer
    {
        static readonly Lazy<ISimpleAudioPlayer> s_current = new Lazy<ISimpleAudioPlayer>(() => new SimpleAudioPlayer());

        public static ISimpleAudioPlayer Current => s_current.Value;

        public static ISimpleAudioPlayer CreateSimpleAudioPlayer()
        {
            return new SimpleAudioPlayer();
        }

        sealed class SimpleAudioPlayer : ISimpleAudioPlayer
        {
            bool m_loaded;

            public bool IsPlaying { get; private set; }

            public bool Load(Stream audioStream)
            {
                m_loaded = audioStream != null;
                return m_loaded;
            }

            /// <summary>
            /// Plays no sound. IsPlaying stays true until Stop, while a real player clears it when
            /// playback ends.
            /// </summary>
            public void Play()
            {
                IsPlaying = m_loaded;
            }

            public void Stop()
            {
                IsPlaying = false;
            }
        }
    }
}
