using System;
using MVC.EntityProperty.Object3D.Properties.Animation;
using MVC.EntityProperty.Object3D.Properties.Axis;
using MVC.EntityProperty.Object3D.Properties.HorizontalMovement;
using MVC.EntityProperty.Object3D.Properties.Levitation;
using MVC.EntityProperty.Object3D.Properties.Operator;
using MVC.EntityProperty.Object3D.Properties.VerticalMovement;
using UnityEngine;
using Object = UnityEngine.Object;

namespace MVC.EntityProperty.Object3D.Properties
{
    public class PropertiesView : MonoBehaviour
    {
        private SectionViewBase[] _properties;
        public event Action PropertyChanged;
        
        private void Awake()
        {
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
