/*
 * Lets a Sim already in a pool wander around inside it. The Definition's Test admits only Sims
 * whose posture container is this pool, and the menu name varies with party involvement, traits
 * and the blizzard buff. Run shows hydrophobic Sims a dislike balloon, then wanders within the
 * current room and returns the wander's result.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Situations;
using Sims3.UI;


namespace Sims3.Gameplay.Pools
{
    internal sealed class SwimAround : Interaction<Sim, Pool>
    {
        /// <summary>
        /// Run wanders at least this far and at most twice this far, 2 to 4 m by default.
        /// </summary>
        [Tunable, TunableComment("The wander distance (in meters) for Sims swimming around in the pool autonomously.")]
        static float kSwimAroundWanderDistance = 2f;

        public static readonly InteractionDefinition Singleton = new Definition();

        private const string sLocalizationKey = "Gameplay/Pools/SwimAround";

        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(SwimAround.sLocalizationKey + ":" + name, parameters);
        }

        protected override bool Run()
        {
            StandardEntry(false);
            BeginCommodityUpdates();
            // Hydrophobic Sims still swim; the balloon only shows their dislike.
            if (Actor.HasTrait(TraitNames.Hydrophobic))
            {
                ThoughtBalloonManager.BalloonData bd = new ThoughtBalloonManager.BalloonData("balloon_swimmingpool");
                bd.LowAxis = ThoughtBalloonAxis.kDislike;
                Actor.ThoughtBalloonManager.ShowBalloon(bd);
            }
            // The room list holds only the Sim's current room id, which keeps the wander inside
            // the room the Sim is swimming in.
            bool succeeded = Actor.Wander(SwimAround.kSwimAroundWanderDistance, 2f * SwimAround.kSwimAroundWanderDistance, 0, new int[]
            {
                this.Actor.RoomId
            }, false);
            EndCommodityUpdates(succeeded);
            StandardExit(false, false);
            return succeeded;
        }

        private sealed class Definition : InteractionDefinition<Sim, Pool, SwimAround>
        {
            protected override string GetInteractionName(Sim actor, Pool target, InteractionObjectPair iop)
            {
                // A party animal or blizzard-buffed Sim at any party gets one of three names from
                // the hour of day modulo 3; for example, hour 14 gives 2 and the Rocking name.
                // Outside a party, the blizzard buff falls through to the Extreme name below.
                if (actor.HasTrait(TraitNames.PartyAnimal) || actor.BuffManager.HasElement(BuffNames.Blizzard))
                {
					if (Party.IsInvolvedInAnyTypeOfParty(actor))
                    {
                        int rand = (int)(SimClock.HoursPassedOfDay % 3);
                        switch (rand)
                        {
                            case 0:
                                return SwimAround.LocalizeString("EpicInteractionName", new object[0]);
                            case 1:
                                return SwimAround.LocalizeString("AwesomeInteractionName", new object[0]);
                            case 2:
                            default:
                                return SwimAround.LocalizeString("RockingInteractionName", new object[0]);
                        }
                    }
                }
                if (actor.HasTrait(TraitNames.Daredevil) || actor.BuffManager.HasElement(BuffNames.Blizzard))
                {
                    return SwimAround.LocalizeString("ExtremeInteractionName", new object[0]);
                }
                return base.GetInteractionName(actor, target, iop);
            }

            protected override bool Test(Sim a, Pool target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Only Sims whose posture container is this pool, that is, Sims already swimming
                // in it, qualify.
                if (a.Posture.Container != target)
                {
                    return false;
                }
                return true;
            }
        }
    }
}
