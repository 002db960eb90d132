/*
 * Defines a Try To Impress pie menu entry whose test fails in every case, so it can only appear
 * disabled. A Definition built with a localization key supplies a greyed-out tooltip that explains
 * the refusal; the Singleton is built without a key and sets no tooltip.
 */
using System;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Socializing;

namespace Sims3.Gameplay.CelebritySystem {
    sealed class TryToImpressCelebrity : Interaction<Sim, Sim> {
        public const string kLocalizationKeyImpressCooldown = "ImpressCooldown";

        public const string kLocalizationKeyTooYoungToImpress = "TooYoungToImpress";

        public static readonly InteractionDefinition Singleton = new Definition();

        public sealed class Definition : InteractionDefinition <Sim, Sim, TryToImpressCelebrity> {
            string mGreyedOutTooltipLocalizationKey;

            public Definition() : base() {}
            public Definition( string greyedOutTooltipLocalizationKey ) {
                mGreyedOutTooltipLocalizationKey = greyedOutTooltipLocalizationKey;
            }

            protected override string GetInteractionName( Sim actor, Sim target, InteractionObjectPair iop ) {
                // Uses the same localized text as the impress menu path, so the entry reads like
                // the Try To Impress menu itself.
                return CelebrityManager.GetLocalizedImpressPieMenuPath(actor.IsFemale);
            }

            protected override bool Test( Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback ) {
                // The tooltip is localized with the target's gender and receives the target and
                // actor as arguments; a null or empty key leaves the tooltip untouched.
                if (!String.IsNullOrEmpty(mGreyedOutTooltipLocalizationKey)) {
                    greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(CelebrityManager.LocalizeString(target.IsFemale, mGreyedOutTooltipLocalizationKey, target, a));
                }

                // Returns false in every case, so this entry can never run.
                return false;
            }
        }
    }
}
