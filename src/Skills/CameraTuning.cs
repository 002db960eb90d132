/*
 * Groups the tunable settings for one camera: its market price factor, extra photo cost, the photo
 * size and zoom limits, skill and value multipliers, shortcut priority and quality level, plus a
 * way to copy them. Six fields carry initial values, while the zoom limits, shortcut priority and
 * quality start at their types' defaults.
 */
using Sims3.SimIFace;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;
using Sims3.UI.GameEntry;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.UI;

namespace Sims3.Gameplay.Skills
{
    public class CameraTuning
    {
        [TunableComment("Proportion of normal price the camera should cost at the market stall (vs. a normal store).")]
        public float ParisMarketDiscountFactor = 0.2f;
        public int AdditionalCostToTakePhoto = 10;

        [TunableComment("The minimum PhotographSize that this camera is capable of taking pictures using")]
        public PhotographSize MinimumSize = PhotographSize.Small;

        [TunableComment("Maximum available zoom without ZoomUpgrade.")]
        public PhotographZoom MaximumZoom;

        [TunableComment("Maximum available zoom with ZoomUpgrade.")]
        public PhotographZoom MaximumZoomWithZoomUpgrade;

        [TunableComment("Maximum available photo size.  May be gated by skill.")]
        public PhotographSize MaximumSize = PhotographSize.Small;

        [TunableComment("If non-zero, photos taken will contribute to skill and be sellable, a zero here makes a camera work like the base game cellphone camera.")]
        public float SkillGainMultiplier = 1.0f;

        [TunableComment("Photo value multiplier.")]
        public float ValueMultiplier = 1.0f;

        [TunableComment("Priority for chosing this camera when player uses the Shift-C shortcut.  Ideally each camera should have a distinct value.")]
        public int ShortcutPriority;

        [TunableComment("Quality level of this camera.")]
        public CameraQuality CameraQuality;

        public CameraTuning Clone()
        {
            // MemberwiseClone makes a shallow copy, so assigning a field on the copy leaves this
            // instance unchanged.
            return MemberwiseClone() as CameraTuning;
        }
    }
}
