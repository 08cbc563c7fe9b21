// Stand-in for UnityEngine.Rendering.HighDefinition (Unity HDRP): sky volume components and camera data (inert holders).
namespace UnityEngine.Rendering.HighDefinition
{
    public enum SkyType
    {
        HDRI = 1,
        Gradient = 3,
        PhysicallyBased = 4,
        Custom
    }

    public class VisualEnvironment : VolumeComponent
    {
        public IntParameter skyType = new IntParameter(0);
    }

    /// <summary>
    /// Empty here, unlike HDRP's HDRISky, whose cubemap, exposure and rotation parameters a volume
    /// profile sets.
    /// </summary>
    public class HDRISky : VolumeComponent
    {
    }

    public class PhysicallyBasedSky : VolumeComponent
    {
    }

    public class IndirectLightingController : VolumeComponent
    {
        public MinFloatParameter indirectDiffuseLightingMultiplier = new MinFloatParameter(1f, 0f);
    }

    public class HDAdditionalCameraData : MonoBehaviour
    {
        public enum ClearColorMode
        {
            Sky,
            Color,
            None
        }

        public ClearColorMode clearColorMode = ClearColorMode.Sky;
        public Color backgroundColorHDR;
    }
}
