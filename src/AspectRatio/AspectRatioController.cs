/*
 * Turns aspect-ratio choices raised by an AspectRatioView into pixel resolutions. The constructor
 * subscribes to the view's event, and each change is looked up in an AspectRatioData table and
 * passed on through OnResolutionChanged. Dispose detaches the handler.
 */
using System;

namespace AspectRatio
{
    public class AspectRatioController
    {
        private AspectRatioData _data = new AspectRatioData();
        private AspectRatioView _view;
        public Action<(int width, int height)> OnResolutionChanged;

        public AspectRatioController(AspectRatioView view)
        {
            _view = view;
            Subscribe();
        }

        private void Subscribe()
        {
            _view.OnAspectRatioChanged += HandleAspectRatioChanged;
        }

        private void HandleAspectRatioChanged(AspectRatio ratio)
        {
            var res = _data.GetResolution(ratio);
            OnResolutionChanged?.Invoke(res);
        }

        public void Dispose()
        {
            _view.OnAspectRatioChanged -= HandleAspectRatioChanged;
        }
    }
}
