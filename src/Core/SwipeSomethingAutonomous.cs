/*
 * The autonomous entry point for a kleptomaniac sim to steal something nearby. Definition.Test
 * requires the Kleptomaniac trait, a lot other than home, the tuned time window, the daily theft
 * cap not yet reached, a spot outside tomb or hidden rooms, no other sim in the same room outside
 * a rabbit hole, and at least one stealable object within the tuned distance. Run then builds a
 * SwipeSomething interaction on the terrain at the sim's position and queues it as a continuation.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;

using Sim = Sims3.Gameplay.Actors.Sim;
using Lot = Sims3.Gameplay.Core.Lot;
using Sims3.Gameplay.ActorSystems;
using static Sims3.Gameplay.ActorSystems.TraitFunctions;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Interfaces;
using System.Collections.Generic;

namespace Sims3.Gameplay.Core
{
    internal sealed class SwipeSomethingAutonomous : ImmediateInteraction<Sim, Lot>
    {
        private const string sLocalizationKey = "Gameplay/Core/SwipeSomethingAutonomous";

        public static readonly InteractionDefinition Singleton = new Definition();

        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString("Gameplay/Core/SwipeSomethingAutonomous:" + name, parameters);
        }

        protected override bool Run()
        {
            // A terrain hit at the actor's own position stands in for a clicked location, so
            // SwipeSomething starts from where the sim stands.
            GameObjectHit hitInfo = new GameObjectHit(GameObjectHitType.Terrain);
            hitInfo.mPoint = Actor.Position;

            InteractionObjectPair interaction = new InteractionObjectPair(SwipeSomething.Singleton, Terrain.Singleton);
            // The instance keeps this interaction's priority and carries the terrain hit built
            // above.
            InteractionInstanceParameters param = new InteractionInstanceParameters(interaction, Actor, mPriority, false, true, hitInfo);

            InteractionInstance mInteractionInstance = SwipeSomething.Singleton.CreateInstanceFromParameters(ref param);

            // The push result is ignored, so Run always reports success.
            Actor.InteractionQueue.PushAsContinuation(mInteractionInstance, true);
            return true;
        }

        private sealed class Definition : InteractionDefinition<Sim, Lot, SwipeSomethingAutonomous>
        {
            protected override string GetInteractionName(Sim a, Lot target, InteractionObjectPair iop)
            {
                return LocalizeString("InteractionName");
            }

            protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (!a.HasTrait(TraitNames.Kleptomaniac))
                {
                    return false;
                }

                // Never on the sim's home lot.
                if (target == a.LotHome)
                {
                    return false;
                }

                // Only within the tuned start and end hours of the day.
                if (!SimClock.IsTimeBetweenTimes(SimClock.HoursPassedOfDay, TraitTuning.KleptomaniacTraitSwipeStartTime, TraitTuning.KleptomaniacTraitSwipeEndTime))
                {
                    return false;
                }

                // The stolen count blocks only when the last theft happened today. For example, a
                // cap reached on an earlier day does not block today.
                if (a.KleptomaniacObjectsStolenToday >= TraitTuning.KleptomaniacTraitObjectsStealPerDay && a.KleptomaniacLastObjectStolenDay == SimClock.ElapsedCalendarDays())
                {
                    return false;
                }

                // Sims inside a tomb or hidden room are excluded.
                if (TombRoomManager.IsObjectInATombOrHiddenRoom(a))
                {
                    return false;
                }

                IEnumerable<Sim> sims = a.LotCurrent.GetSims();
                foreach (Sim sim in sims)
                {
                    // Any other sim in the same room who is not inside a rabbit hole blocks
                    // stealing, so thefts happen only unobserved.
                    if ((sim != a && sim.RoomId == a.RoomId) && sim.RabbitHoleCurrent == null)
                    {
                        return false;
                    }
                }

                // The test passes at the first object within the tuned distance that
                // SwipeSomething says can be stolen, with no specific lot location given.
                GameObject[] objects = Queries.GetObjects<GameObject>(a.Position, TraitTuning.KleptomaniacTraitSwipeDistance);
                foreach (GameObject obj in objects)
                {
                    if (SwipeSomething.CanStealObject(obj, LotLocation.Invalid, a))
                    {
                        return true;
                    }
                }

                return false;
            }
        }
    }
}
