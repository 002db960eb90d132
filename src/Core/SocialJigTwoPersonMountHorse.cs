/*
 * Configures the left/right jig for a sim beside a horse with fixed slot and footprint values.
 * LeftIsMirroredSide is false, so IsMirrored holds while the right side is used. When the
 * initiator is about equally near both side slots, the side stored on the target's horse manager
 * settles the tie instead of a coin flip.
 */
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Seating;
using Sims3.Gameplay.Roles;
using Sims3.UI.CAS;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.StoryProgression;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Objects.Electronics;



namespace Sims3.Gameplay.Core
{
    public class SocialJigTwoPersonMountHorse : SocialJigTwoPersonLeftRight
    {
        protected override Slot TargetRoutingSlot
        {
            get
            {
                return (Slot)824351308u;
            }
        }

        protected override Slot LeftRoutingSlot
        {
            get
            {
                return (Slot)824351309u;
            }
        }

        protected override Slot RightRoutingSlot
        {
            get
            {
                return (Slot)824351310u;
            }
        }

        protected override uint LeftFootprintHash
        {
            get
            {
                return 1965160441u;
            }
        }

        protected override uint RightFootprintHash
        {
            get
            {
                return 752775979u;
            }
        }

        protected override bool LeftIsMirroredSide
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// A tie follows SimB's HorseManager.mWasMountedFromLeft. If SimB is null or has no
        /// HorseManager, the base coin flip decides.
        /// </summary>
        protected override bool UseLeftSideWhenEquidistant()
        {
            if (SimB != null)
            {
                HorseManager horseManager = SimB.SimDescription.HorseManager;
                if (horseManager != null)
                {
                    return horseManager.mWasMountedFromLeft;
                }
            }
            return base.UseLeftSideWhenEquidistant();
        }
    }
}
