/*
 * Connects a TrackPropView to the current TrackContext. The constructor initializes the view and
 * subscribes to its events. Turning the active toggle writes IsActive into the track table and
 * raises OnChanged with the context. Name changes and the lay-on-terrain event only raise
 * OnChanged.
 */
using System;

namespace MVC.EntityProperty
{
    public class TrackPropController:IPropertySource
    {
        private readonly TrackPropView _view;
        private TrackContext _currentContext;
        
        public event Action<IEntityContext> OnChanged;
        public int EventId { get; set; }

        public TrackPropController(TrackPropView view)
        {
            _view = view;
            _view.Init();
            _view.OnLayTrackOnTerrain += HandleLayTrackChanged;
            _view.OnTrackActive += HandleTrackActiveChanged;
        }

        public void SetEntityContext(IEntityContext context)
        {
            // A context that is not a TrackContext becomes null here, and Build then throws when
            // it reads Table.
            _currentContext = context as TrackContext;
            _view.Build(_currentContext);
        }

        private void HandleLayTrackChanged(bool isOn)
        {
            // This cast, like the one for the active toggle, needs SetEntityContext to have run
            // with a track first.
            var entityData = (TrackTable)_currentContext.Table;
            OnChanged?.Invoke(_currentContext);
        }

        private void HandleTrackActiveChanged(bool isOn)
        {
            var trackData = (TrackTable)_currentContext.Table;
            // The table is changed in place before listeners are told, so OnChanged handlers
            // already see the new value.
            trackData.IsActive = isOn;
            OnChanged?.Invoke(_currentContext);
        }

        public void OnNameChanged()
        {
            OnChanged?.Invoke(_currentContext);
        }
    }
}
