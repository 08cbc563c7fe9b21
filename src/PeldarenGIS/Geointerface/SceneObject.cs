/*
 * Base of all selectable map objects. It holds the entity context and sends a shared style state
 * to a subclass-supplied style controller. While enabled, it listens on the default dispatcher for
 * timeline-hover and video-playback messages. Either of these marks the style as seeking.
 * Subclasses that return null for StyleState or ObjectStyle turn every style operation into a
 * no-op.
 */
using Nenuacho.SimpleMessenger.Scripts;
using ClipTimeline;
using UnityEngine;

namespace PeldarenGIS.Geointerface
{
    public abstract class SceneObject : MonoBehaviour
    {
        public IEntityContext Context { get; private set; }
        public abstract GeoPoint Coordinate { get; set; }
        public abstract StyleState StyleState { get; }
        public abstract IObjectStyleUpdatable ObjectStyle { get; }
        /// <summary>
        /// Both flags are kept so that one signal ending does not clear seeking while the other is
        /// still active.
        /// </summary>
        private bool _isTimelineHovered;
        private bool _isVideoPlaying;

        protected virtual void OnEnable() {
            Dispatcher.Default.Sub<TimelineHoverChangedMsg>(OnTimelineHoverChanged);
            Dispatcher.Default.Sub<VideoPlaybackChangedMsg>(OnVideoPlaybackChanged);
        }
        
        protected virtual void OnDisable() {
            Dispatcher.Default.Unsub<TimelineHoverChangedMsg>(OnTimelineHoverChanged);
            Dispatcher.Default.Unsub<VideoPlaybackChangedMsg>(OnVideoPlaybackChanged);
        }

        private void OnTimelineHoverChanged(TimelineHoverChangedMsg msg) {
            if (StyleState == null) {
                return;
            }
            _isTimelineHovered = msg.IsHovered;
            // Seeking is the OR of both flags. If hover ends while the video still plays,
            // IsSeeking stays true.
            StyleState.IsSeeking = _isTimelineHovered || _isVideoPlaying;
            RefreshStyle();
        }
        
        private void OnVideoPlaybackChanged(VideoPlaybackChangedMsg msg) {
            if (StyleState == null) {
                return;
            }
            _isVideoPlaying = msg.IsPlaying;
            StyleState.IsSeeking = _isTimelineHovered || _isVideoPlaying;
            RefreshStyle();
        }

        public virtual void Init(IEntityContext context)
        {
            Context = context;
            RefreshStyle();
        }

        /// <summary>
        /// Replaces the context without refreshing the style; callers must call RefreshStyle if the
        /// visuals should change.
        /// </summary>
        public virtual void UpdateContext(IEntityContext context)
        {
            Context = context;
        }

        public virtual void RefreshStyle()
        {
            var clipContext = Context as IEntityClipContext;
            
            if (StyleState == null || ObjectStyle == null) {
                return;
            }
            
            // Visibility is copied only from clip contexts; any other context leaves IsVisible as
            // it was.
            if (clipContext != null) {
                StyleState.IsVisible = clipContext.IsVisible;
            }

            ObjectStyle.UpdateStyle(StyleState);
        }

        public virtual void Highlight(bool isActive)
        {
            if (StyleState == null || ObjectStyle == null) {
                return;
            }
            
            // Returns early when the flag is unchanged, so repeated calls do not restyle.
            if (StyleState.IsRevealed == isActive) {
                return;
            }
            
            StyleState.IsRevealed = isActive;
            RefreshStyle();
        }

        public void ResetStyle()
        {
            if (StyleState == null) {
                return;
            }

            StyleState.Reset();
            RefreshStyle();
        }      
    }
}
