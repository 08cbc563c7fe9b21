using System;
using UnityEngine;

namespace MVC.EntityProperty.Object3D.Movement
{
    public class SceneObjectDragController : MonoBehaviour
    {
        public event Action<IEntityContext> OnEntityContextChanged;

        public void Init() => throw new System.NotImplementedException("TODO-FILL");

        public void Enable(IEntityClipContext context) => throw new System.NotImplementedException("TODO-FILL");

        public void Disable() => throw new System.NotImplementedException("TODO-FILL");
    }
}
