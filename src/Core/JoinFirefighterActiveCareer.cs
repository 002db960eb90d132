/*
 * Offers a sim the choice to join the firefighter active career while on a fire station lot.
 * Overrides of JoinLotBasedActiveCareer members supply the career identity, its icon and the test
 * that decides when the option appears.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.SimIFace;
using Sims3.SimIFace.RouteDestinations;
using Effect = Sims3.SimIFace.VisualEffect;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace.CAS;
using ProductVersion = Sims3.SimIFace.ProductVersion;

namespace Sims3.Gameplay.Core
{
    internal sealed class JoinFirefighterActiveCareer : JoinLotBasedActiveCareer
    {
        public static readonly InteractionDefinition Singleton = new Definition();
        /// <summary>
        /// The icon name is hashed once when the type loads, and every GetIconKey call reuses that
        /// hash.
        /// </summary>
        public static readonly ulong kIconNameHash = ResourceUtils.HashString64("w_firefighter_career_large");

        public override OccupationNames OccupationName
        {
            get
            {
                return OccupationNames.Firefighter;
            } // get
        }

        public override ThumbnailKey GetIconKey()
        {
            // Builds a medium thumbnail key from the hashed icon name, a fixed resource type value
            // and the group id of the base game.
            return new ThumbnailKey(new ResourceKey(kIconNameHash, 796721156u, ResourceUtils.ProductVersionToGroupId(ProductVersion.BaseGame)), ThumbnailSize.Medium);
        }

        public override Sim GetNpc()
        {
            // No NPC is tied to joining this career, so callers always receive null.
            return null;
        }

        private sealed class Definition : InteractionDefinition<Sim, Lot, JoinFirefighterActiveCareer>
        {
            protected override string GetInteractionName(Sim actor, Lot target, InteractionObjectPair iop)
            {
                return Localization.LocalizeString(actor.IsFemale, "Gameplay/Excel/Socializing/Action:JoinFirefighterActiveCareer", new object[0]);
            }
            protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // The option appears only when three checks all pass: the lot's commercial subtype
                // is the fire station, the sim is not already an active firefighter, and the
                // firefighter active career reports itself available.
                if (target.CommercialLotSubType != CommercialLotSubType.kEP5_FireStation)
                    return false;
                if (a.IsActiveFirefighter)
                    return false;
                return ActiveCareer.ActiveCareers.ActiveFireFighter.IsFireFighterActiveCareerAvailable();
            }
        }
    }
}
