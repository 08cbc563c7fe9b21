/*
 * Message carrying whether video playback is running.
 */
namespace ClipTimeline
{
    public class VideoPlaybackChangedMsg
    {
        public bool IsPlaying { get; }

        public VideoPlaybackChangedMsg(bool isPlaying)
        {
            IsPlaying = isPlaying;
        }
    }
}
