// Stand-in for UnityEngine.Rendering (Unity render pipeline core): Volume, VolumeProfile, VolumeComponent and parameters (inert holders).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public class VolumeParameter<T>
    {
        public VolumeParameter(T value = default, bool overrideState = false)
        {
            this.value = value;
            this.overrideState = overrideState;
        }

        public T value { get; set; }
        public bool overrideState { get; set; }
    }

    public class IntParameter : VolumeParameter<int>
    {
        public IntParameter(int value, bool overrideState = false) : base(value, overrideState)
        {
        }
    }

    public class MinFloatParameter : VolumeParameter<float>
    {
        /// <summary>
        /// The min argument is dropped, so a value below it is kept, whereas Unity's
        /// MinFloatParameter clamps its value to min.
        /// </summary>
        public MinFloatParameter(float value, float min, bool overrideState = false) : base(value, overrideState)
        {
        }
    }

    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }

        public T Add<T>(bool overrides = false) where T : VolumeComponent
        {
            var c = CreateInstance<T>();
            components.Add(c);
            return c;
        }
    }

    public class Volume : MonoBehaviour
    {
        private VolumeProfile instance;

        public VolumeProfile sharedProfile { get; set; }

        public VolumeProfile profile
        {
            get
            {
                if (instance == null && sharedProfile != null)
                {
                    instance = Instantiate(sharedProfile);
                }
                return instance;
            }
            set => instance = value;
        }
    }
}
