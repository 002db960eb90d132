/*
 * Runs an interaction in which a pet routes near an IDanceable sound source and loops a sing-along
 * animation for as long as the target still allows it. The nested Definition decides availability:
 * autonomous use is filtered by trait and distance, and every use needs the target's
 * AllowsPetSingAlong. Run routes, enters the state machine and starts a reaction broadcaster, then
 * loops. LoopDelegate ends the loop once the target stops allowing sing-alongs. Each Sim entering
 * the broadcast area goes through OnEnterLaughAtPetBroadcaster, which may queue a watch
 * interaction. The broadcaster field is state shared by Run and Cleanup, and both end it.
 */
using Sims3.SimIFace;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ActorSystems;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.InteractionsShared
{
    public class PetSingAlong : Interaction<Sim, IDanceable>
    {
        /// <summary>
        /// Test compares squared distances, so the default of 10 becomes a limit of 100 on the
        /// squared distance.
        /// </summary>
        [Tunable, TunableComment("The distance from the sound source a pet should autonomously choose to do this interactions. 0.0+")]
        private static float kDistanceFromSoundToSingAlongAutonomously = 10f;

        /// <summary>
        /// Together with kMaxDistanceToRoute this gives the radial band passed to
        /// RouteToObjectRadialRange, 0.5 to 4 by default.
        /// </summary>
        [Tunable, TunableComment("The minimum distance from the sound source to route to before starting the sing/dance animation. 0.0+")]
        private static float kMinDistanceToRoute = 0.5f;

        [Tunable, TunableComment("The maximum distance from the sound source to route to before starting the sing/dance animation. 0.0+, greater than kMinDistanceToRoute")]
        private static float kMaxDistanceToRoute = 4f;

        [Tunable, TunableComment("Broadcaster parameters for when a sim see's a pet singing along to music.")]
        private static ReactionBroadcasterParams kLaughAtPetBroadcastParams = new ReactionBroadcasterParams();

        /// <summary>
        /// This is the base probability, and OnEnterLaughAtPetBroadcaster adds the trait bonuses to
        /// it. With the defaults, an animal lover who is also a cat person and watches a cat gets
        /// .8 + .1 + .1 = 1.0.
        /// </summary>
        [Tunable, TunableComment("The chance a sim will react to a pet singing along to music, 0.0 - 1.0")]
        private static float kChanceToLaughAtPet = .8f;

        [Tunable, TunableComment("The added chance a cat person will watch cats. This will be added to kChanceToLaughAtPet 0.0 - 1.0")]
        private static float kAddedChanceToLaughForCatPerson = .1f;

        [Tunable, TunableComment("The added chance a dog person will watch the dogs. This will be added to kChanceToLaughAtPet 0.0 - 1.0")]
        private static float kAddedChanceToLaughForDogPerson = .1f;

        [Tunable, TunableComment("The added chance an equestrian will watch the horses. This will be added to kChanceToLaughAtPet 0.0 - 1.0")]
        private static float kAddedChanceToLaughForEquestrian = .1f;

        [Tunable, TunableComment("The added chance an animal lover will watch the pets. This will be added to kChanceToLaughAtPet 0.0 - 1.0")]
        private static float kAddedChanceToLaughForAnimalLovers = .1f;
        

        public static readonly InteractionDefinition Singleton = new Definition();

        private sealed class Definition : InteractionDefinition<Sim, IDanceable, PetSingAlong>
        {
            /// <summary>
            /// User-directed use skips the trait and distance checks, but both paths still require
            /// target.AllowsPetSingAlong.
            /// </summary>
            protected override bool Test(Sim a, IDanceable target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (isAutonomous)
                {
                    if (a.HasTrait(TraitNames.QuietPet))
                    {
                        return false;
                    }
                    else if (a.GetDistanceToObjectSquared(target) > kDistanceFromSoundToSingAlongAutonomously * kDistanceFromSoundToSingAlongAutonomously)
                    {
                        // A pet 11 units away has a squared distance of 121, which is more than
                        // 100, so it is refused autonomously.
                        return false;
                    }
                }

                return target.AllowsPetSingAlong;
            }

            protected override string GetInteractionName(Sim actor, IDanceable target, InteractionObjectPair iop)
            {
                // Horses, cats and both dog species each get their own localized name, and any
                // other species falls back to the base name.
                switch ( actor.SimDescription.Species )
                {
                    case CASAgeGenderFlags.Horse:
                        return Sim.LocalizeString(actor.IsFemale, "TapHoof");

                    case CASAgeGenderFlags.Cat:
                        return Sim.LocalizeString(actor.IsFemale, "YowlAlong");

                    case CASAgeGenderFlags.Dog:
                    case CASAgeGenderFlags.LittleDog:
                        return Sim.LocalizeString(actor.IsFemale, "HowlAlong");
                }

                return base.GetInteractionName(actor, target, iop);
            }
        }

        /// <summary>
        /// Setting the field to null makes a second call do nothing, so Run and Cleanup can both
        /// call this without ending the broadcast twice.
        /// </summary>
        private void KillBroadcaster()
        {
            if (mLaughAtPetBroadcaster != null)
            {
                mLaughAtPetBroadcaster.EndBroadcast();
                mLaughAtPetBroadcaster = null;
            }
        }

        /// <summary>
        /// This also covers any path on which Run does not reach its own KillBroadcaster call.
        /// </summary>
        public override void Cleanup()
        {
            KillBroadcaster();
            base.Cleanup();
        }

        /// <summary>
        /// Holds the broadcaster only between its creation in Run and KillBroadcaster, and is null
        /// at other times.
        /// </summary>
        ReactionBroadcaster mLaughAtPetBroadcaster;
        protected override bool Run()
        {
            // If routing fails, Run returns before StandardEntry, so no state machine, commodity
            // updates or broadcaster have been started.
            if (!Actor.RouteToObjectRadialRange(Target, kMinDistanceToRoute, kMaxDistanceToRoute))
            {
                return false;
            }

            StandardEntry(false);
            BeginCommodityUpdates();
            
            EnterStateMachine("ListenToMusic", "Enter", "x");

            // The broadcaster is created after the state machine is entered, so nearby Sims only
            // start reacting once the pet is in place and animating.
            mLaughAtPetBroadcaster = new ReactionBroadcaster(Actor, kLaughAtPetBroadcastParams, OnEnterLaughAtPetBroadcaster);

            AnimateSim("Loop");

            EventTracker.SendEvent(EventTypeId.kPetSingAlong, Actor, Target);

            // DoLoop calls LoopDelegate on each iteration until an exit reason is added.
            DoLoop(ExitReason.Default, new InsideLoopFunction(LoopDelegate), null);

            AnimateSim("Exit");
            // The broadcast is ended right after the exit animation, so Sims stop reacting before
            // the commodity updates end.
            KillBroadcaster();

            EndCommodityUpdates(true);
            StandardExit(false);

            return true;
        }

        /// <summary>
        /// Turns a target that no longer allows sing-alongs into ExitReason.Finished, which ends
        /// the DoLoop in Run.
        /// </summary>
        public void LoopDelegate(StateMachineClient smc, LoopData loopData)
        {
            if (!Target.AllowsPetSingAlong)
            {
                Actor.AddExitReason(ExitReason.Finished);
                return;
            }
        }

        /// <summary>
        /// Called for each Sim s that enters the broadcast. It builds s's chance to watch, then
        /// rolls it once.
        /// </summary>
        void OnEnterLaughAtPetBroadcaster(Sim s, ReactionBroadcaster broadcaster)
        {
            float chanceToWatch = kChanceToLaughAtPet;

            if (s.CurrentInteraction is IPlayInstrumentInteraction)
            {
                // If we're currently playing music on an instrument, don't go laugh at the pet.
                return;
            }

            // The animal-lover bonus applies to any species, while each later bonus needs a trait
            // that matches the pet's species.
            if (s.HasTrait(TraitNames.AnimalLover))
            {
                chanceToWatch += kAddedChanceToLaughForAnimalLovers;
            }

            if ((s.HasTrait(TraitNames.CatPerson)) && (Actor.IsCat))
            {
                chanceToWatch += kAddedChanceToLaughForCatPerson;
            }

            if (s.HasTrait(TraitNames.DogPerson) && Actor.IsADogSpecies)
            {
                chanceToWatch += kAddedChanceToLaughForDogPerson;
            }

            if (s.HasTrait(TraitNames.Equestrian) && Actor.IsHorse)
            {
                chanceToWatch += kAddedChanceToLaughForEquestrian;
            }

            // On success, s gets WatchPetSingAlong aimed at the singing pet, at user-directed
            // priority, with this interaction's Autonomous and CancellableByPlayer values.
            if (RandomUtil.RandomChance01(chanceToWatch))
            {
                InteractionInstance ii = Sim.WatchPetSingAlong.Singleton.CreateInstance(Actor, s, new InteractionPriority(InteractionPriorityLevel.UserDirected), Autonomous, CancellableByPlayer);
                // AddNextIfPossible places the watch interaction next in s's queue when the queue
                // allows it.
                s.InteractionQueue.AddNextIfPossible(ii);
            }
        }
    }

}
