/*
 * Switches an HDRP Volume's sky at runtime between physically based and HDRI. SetSky uses the
 * assigned Volume or one on this object, makes sure it has its own profile, adds missing
 * VisualEnvironment, HDRISky and PhysicallyBasedSky overrides, selects the sky type and activates
 * only the matching sky. It then sets the indirect diffuse multiplier if the profile has an
 * IndirectLightingController.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

public class HdrpSkyRuntimeSwitch : MonoBehaviour
{
    [SerializeField] private Volume volume;

    public void SetToPBR()  => SetSky(SkyType.PhysicallyBased);
    public void SetToHDRI() => SetSky(SkyType.HDRI);

    public void SetSky(SkyType target)
    {
        // 1) Волюм
        if (volume == null && !TryGetComponent(out volume)) return;

        // 2) Профіль
        if (volume.profile == null)
        {
            // A shared profile is cloned so runtime edits leave the shared asset alone; without
            // one, an empty profile is created.
            if (volume.sharedProfile == null)
                volume.profile = ScriptableObject.CreateInstance<VolumeProfile>();
            else
                volume.profile = Instantiate(volume.sharedProfile);
        }

        var profile = volume.profile;

        // 3) Компоненти
        if (!profile.TryGet(out VisualEnvironment visualEnv))
            visualEnv = profile.Add<VisualEnvironment>(overrides: true);

        if (!profile.TryGet(out HDRISky hdriSky))
            hdriSky = profile.Add<HDRISky>(overrides: true);

        if (!profile.TryGet(out PhysicallyBasedSky pbSky))
            pbSky = profile.Add<PhysicallyBasedSky>(overrides: true);

        // 4) Перемикання неба + enable/disable
        visualEnv.skyType.overrideState = true;
        // skyType holds the sky as an int, hence the cast.
        visualEnv.skyType.value = (int)target;
        hdriSky.active = target == SkyType.HDRI;
        pbSky.active   = target == SkyType.PhysicallyBased;

        // 5) Яскравість непрямого світла
        // Перевіримо, чи існує контролер освітлення у профілі.
        if (profile.TryGet(out IndirectLightingController indirectCtrl))
        {
            switch (target)
            {
                case SkyType.Custom:
                case SkyType.Gradient:
                    // Ці типи небосхилу нам не потрібні,
                    // але якщо комусь колись знадобиться - найімовірніше, 
                    // наявний колір світла буде доречним.
                    break;
                case SkyType.HDRI:
                    indirectCtrl.indirectDiffuseLightingMultiplier.value = 1000f;
                    break;
                case SkyType.PhysicallyBased:
                    indirectCtrl.indirectDiffuseLightingMultiplier.value = 0.4f;
                    break;
                default:
                    // Other SkyType values throw only when an IndirectLightingController exists,
                    // and by then the sky has already been switched.
                    throw new System.ArgumentOutOfRangeException(nameof(target), target, null);
            }
        }
    }
}
