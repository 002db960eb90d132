/*
 * Defines the Talk About Wealth social, a single entry placed directly under the Try To Impress
 * menu. Its test adds a household net worth floor on top of the shared celebrity test, and
 * explains a failure with a greyed-out tooltip.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;

namespace Sims3.Gameplay.CelebritySystem {
    sealed class TalkAboutWealth : SocialInteractionA, ICelebrityImpressInteraction {
        [Tunable, TunableComment("When running 'Talk About Wealth' interaction on a not-yet-impressed " +
            "Celebrity Sim, it will only be selectable from the pie menu if the playable Sim's net " +
            "worth is greater than or equal to this value (otherwise greyed-out tooltip saying not " +
            "rich enough).")]
        public static int kMinNetWorthForTalkAboutWealth = 500;

        /// <summary>
        /// Shared definition instance used to create TalkAboutWealth interactions.
        /// </summary>
        public static readonly InteractionDefinition Singleton = new Definition();

        public sealed class Definition : SocialInteractionA.Definition {
            const string kLocalizationKeyNotRichEnough = "NotRichEnough";

            /// <summary>
            /// Stored only by the bool constructor; GetPath localizes with its own argument.
            /// </summary>
            bool mIsFemale;

            /// <summary>
            /// Relies on the base defaults; the bool constructor passes the fixed name and an empty
            /// path instead.
            /// </summary>
            public Definition() {}
            public Definition( bool isFemale ) : base("Talk About Wealth", new string[0], null,
                false)
            {
                mIsFemale = isFemale;
            }

            protected override InteractionInstance CreateInstance( ref InteractionInstanceParameters parameters ) {
                SocialInteractionA interaction = new TalkAboutWealth();
                interaction.Init(ref parameters);
                return interaction;
            }

            protected override string GetInteractionName( Sim s, Sim target, InteractionObjectPair interaction ) {
                return CelebrityManager.LocalizeString(s.IsFemale, "TalkAboutWealthMenuName");
            }

            public override string[] GetPath( bool isFemale ) {
                // A one-element path places the entry straight under the impress menu, with no
                // submenu.
                return new string[] { CelebrityManager.GetLocalizedImpressPieMenuPath(isFemale) };
            }

            protected override bool Test( Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback ) {
                // The shared celebrity test runs first; if it fails, the method returns false
                // without setting a tooltip.
                if (CelebrityManager.CelebrityInteractionsCommonTest(a, target)) {
                    // Compares the whole household's net worth: with the default of 500, a worth
                    // of 499 greys the option out and 500 passes. The tooltip is localized with
                    // the actor's gender and receives the actor as its argument.
                    if (a.Household.NetWorth() < TalkAboutWealth.kMinNetWorthForTalkAboutWealth) {
                        greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(CelebrityManager.
                            LocalizeString(a.IsFemale, kLocalizationKeyNotRichEnough, a));

                        return false;
                    }

                    return true;
                }

                return false;
            }
        }
    }
}
