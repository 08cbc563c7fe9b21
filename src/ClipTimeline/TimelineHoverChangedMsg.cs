/*
 * Message carrying whether the timeline is hovered.
 */
namespace ClipTimeline
{
    public class TimelineHoverChangedMsg
    {
        public bool IsHovered { get; }

        public TimelineHoverChangedMsg(bool isHovered)
        {
            IsHovered = isHovered;
        }
    }
}
