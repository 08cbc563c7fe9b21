/*
 * Shows a track's active flag in a toggle and reports user changes to it through OnTrackActive.
 * Init must run once to wire the toggle, and Build loads the flag from a track context.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace MVC.EntityProperty 
{
    public class TrackPropView : MonoBehaviour
    {
        [SerializeField] private Toggle TrackActiveToggle;
        
        public event Action<bool> OnLayTrackOnTerrain;
        public event Action<bool> OnTrackActive;
        
        public void Init()
        {
            TrackActiveToggle.onValueChanged.AddListener(OnTrackActiveChanged);
        }

        public void Build(TrackContext context)
        {
            var data = (TrackTable)context.Table;
            // Using SetIsOnWithoutNotify means loading a track does not raise OnTrackActive.
            // Otherwise the controller would write the value back and raise OnChanged.
            TrackActiveToggle.SetIsOnWithoutNotify(data.IsActive);
        }

        private void OnTrackActiveChanged(bool isOn)
        {
            OnTrackActive?.Invoke(isOn);
        }
    }
}
