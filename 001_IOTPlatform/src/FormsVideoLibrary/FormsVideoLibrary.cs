/*
 * Defines a three-state playback status, a controller exposing status and duration, and an async
 * video file picker returning a string.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FormsVideoLibrary
{
    public enum VideoStatus
    {
        NotReady,
        Playing,
        Paused
    }



    public interface IVideoPlayerController
    {
        VideoStatus Status { set; get; }
        TimeSpan Duration { set; get; }
       
    }
    public interface IVideoPicker
    {
        Task<string> GetVideoFileAsync();
    }
}
