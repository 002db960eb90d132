/*
 * Lets a Sim change the diaper of a baby or toddler they are carrying. The nested definition
 * offers it only on toddler-or-younger targets and picks the menu label from whether the child is
 * Smelly. Run wraps one carrying animation in the shared ChildUtils start and finish calls. In
 * between, it refills the child's Hygiene motive.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems.Children
{
	internal sealed class ChangeDiaper : SocialInteraction
	{
        private sealed class Definition : InteractionDefinition<Sim, Sim, ChangeDiaper>
        {
            #region InteractionDefinition members
            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Only the age is checked here. Carrying is handled by ChildUtils when Run starts,
                // which returns false if it cannot begin.
                return target.SimDescription.ToddlerOrBelow;
            }

            protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
            {
                string localizationKey;

                // A Smelly buff is read as a dirty diaper, so the menu shows the "dirty" label.
                // Otherwise it shows the normal label.
                if (IsDiaperDirty(target))
                {
                    localizationKey = kInteractionNameKeyDirty;
                }
                else
                {
                    localizationKey = kInteractionNameKeyNormal;
                }

                // The target's sex is passed along so the localized text can use gendered wording.
                return Localization.LocalizeString(target.IsFemale, localizationKey);
            }
            #endregion

            private static bool IsDiaperDirty(Sim target)
            {
                return target.BuffManager.HasElement(BuffNames.Smelly);
            }
        }

		#region SocialInteraction overrides
		protected override bool Run()
		{
            // On failure, the interaction returns before BeginCommodityUpdates, so Begin and End
            // calls stay paired.
            if (ChildUtils.StartInteractionWithCarriedChild(this, "HaveDiaperChanged") == false)
            {
				return false;
            }

            BeginCommodityUpdates();

            // Play the dance ...
            Actor.CarryingChildPosture.AnimateInteractionWithCarriedChild("ChangeDiaper");

            // Sims remove dirty diapers when someone changes a child's diaper.
            Target.Motives.SetMax(CommodityKind.Hygiene);

            // Passing true reports the commodity updates as successful. The refill has already
            // happened at this point.
            EndCommodityUpdates(true);

            return ChildUtils.FinishInteractionWithCarriedChild(this);
        }
        #endregion

        public static readonly InteractionDefinition Singleton = new Definition();

        public static readonly string kInteractionNameKeyNormal = "Gameplay/Actors/Sim/ChangeDiaper:InteractionName";

        public static readonly string kInteractionNameKeyDirty = "Gameplay/Actors/Sim/ChangeDirtyDiaper:InteractionName";
    }
}
