/*
 * Collects the section views under this object and exposes them as one unit. Each section's
 * Changed event is forwarded as a single PropertyChanged event, and Init passes the same clip
 * context to every section. Show and Hide do nothing.
 */
using System;
using UnityEngine;

namespace MVC.EntityProperty.Object3D.Properties
{
    public class PropertiesView : MonoBehaviour
    {
        private SectionViewBase[] _properties;
        public event Action PropertyChanged;
        
        private void Awake()
        {
            // Called without arguments, GetComponentsInChildren skips inactive children. A section
            // that is inactive at Awake is never given Init and never forwards Changed.
            _properties = GetComponentsInChildren<SectionViewBase>();

            foreach (var prop in _properties)
            {
                prop.Changed += OnSectionPropertyChanged;
            }
        }
        
        public void Show()
        {
        }

        public void Hide()
        {
        }

        public void Init(IEntityClipContext ctx)
        {
            foreach (var section in _properties)
            {
                section.Init(ctx);
            }
        }

        private void OnSectionPropertyChanged()
        {
            PropertyChanged?.Invoke();
        }
    }
}
