/*
 * Sends an NPC police officer to a teen's home lot and moves it through three states held by this
 * root situation. CreateCopAndRoute finds a police station and a free officer from the police
 * pool, spawns or dresses that officer, creates a police service car and forces GoToTeenLocation
 * to drive it to the lot. When that completes, TalkToTeen forces RouteToTeenAndComplain on the
 * officer, which lectures the party host and sends guests home, or just chats, and then
 * RideOffIntoTheSunset drives away and exits. The states share the Cop, CopCar and Station fields
 * on the parent, and Dispose destroys the car.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.Objects.Vehicles;

namespace Sims3.Gameplay.Situations
{
    public class PoliceBreakTeenPartySituation : RootSituation
    {
        /// <summary>
        /// The teen passed to Create; the officer's complaint interaction targets this sim, and its
        /// home lot decides who gets spoken to.
        /// </summary>
        protected Sim mTeen;

        /// <summary>
        /// Set in CreateCopAndRoute; if this sim is deleted while the situation runs,
        /// OnParticipantDeleted exits the situation.
        /// </summary>
        public Sim Cop;
        /// <summary>
        /// Created in CreateCopAndRoute, used by GoToTeenLocation to drive in and by
        /// RideOffIntoTheSunset to drive off, and destroyed in Dispose.
        /// </summary>
        public CarService CopCar;
        /// <summary>
        /// Picked at random from every police station found when the first state starts.
        /// </summary>
        public IPoliceStation Station;

        #region State Classes

        /// <summary>
        /// First state: spawns the officer and the car, then drives to the teen's lot.
        /// </summary>
        class CreateCopAndRoute : ChildSituation<PoliceBreakTeenPartySituation>
        {
            protected CreateCopAndRoute() { }

            public CreateCopAndRoute(PoliceBreakTeenPartySituation parent)
                : base(parent) {
            }

            /// <summary>
            /// Each early return exits this state before any officer or car is created, so a lot
            /// with no station or no free officer gets no visit.
            /// </summary>
            public override void Init(PoliceBreakTeenPartySituation parent) {
                IPoliceStation[] array = Queries.GetObjects<IPoliceStation>();
                if (array.Length == 0) {
                    this.Exit();
                    return;
                }
                else {
                    IPoliceStation policeStation = RandomUtil.GetRandomObjectFromList<IPoliceStation>(array);
                    parent.Station = policeStation;
                }

                SimDescription description = CreateNewCopFromPool();
                if (description == null) {
                    this.Exit();
                    return;
                }
                Sim sim = description.CreatedSim;
                // An officer who already exists in the world is reused and just changed into
                // career clothes without the spin animation.
                if (sim != null) {
                    parent.Cop = sim;
                    parent.Cop.SwitchToOutfitWithoutSpin(OutfitCategories.Career);
                }
                else {
                    // Otherwise the officer is spawned at its home lot, in its first career outfit
                    // when it has one and in the default outfit when it does not.
                    SimOutfit outfit = description.GetOutfit(OutfitCategories.Career, 0);
                    if (outfit == null) {
                        parent.Cop = description.Instantiate(description.LotHome);
                    }
                    else {
                        parent.Cop = description.Instantiate(description.LotHome, outfit.Key);
                    }
                }

                parent.CopCar = CarNpcManager.Singleton.CreateServiceCar(ServiceType.Police);

                // The officer gets its role here, after Cop is set and before the drive
                // interaction is forced on it.
                parent.Cop.AssignRole(parent);
                // Completion moves on to TalkToTeen and failure exits; the definition carries
                // Parent so that GoToTeenLocation can read Cop, CopCar and Lot from it.
                base.ForceSituationSpecificInteraction(parent.Cop, parent.Cop, new GoToTeenLocation.Definition(Parent), null, OnCompletion, OnFailure,
                    new InteractionPriority(InteractionPriorityLevel.RequiredNPCBehavior));
            }

            private void OnCompletion(Sim actor, float x) {
                // Create the next state
                Parent.SetState(new TalkToTeen(Parent));
            }

            private void OnFailure(Sim actor, float x) {
                this.Exit();
            }
        }

        /// <summary>
        /// Second state: has the officer walk to the teen and deal with the party.
        /// </summary>
        class TalkToTeen : ChildSituation<PoliceBreakTeenPartySituation>
        {
            protected TalkToTeen() { }

            public TalkToTeen(PoliceBreakTeenPartySituation parent)
                : base(parent) {
            }

            public override void Init(PoliceBreakTeenPartySituation parent) {
                Sim cop = parent.Cop;
                Sim mTeen = parent.mTeen;

                // The teen is the target and the officer the actor; the interaction itself sets
                // RideOffIntoTheSunset from its own completion callbacks.
                this.ForceSituationSpecificInteraction(mTeen, cop, RouteToTeenAndComplain.Singleton, null, null, new Callback(this.BreakUpPartyFinished));
            }

            private void BreakUpPartyFinished(Sim actor, float x) {
                Parent.SetState(new RideOffIntoTheSunset(Parent));
            }
        }

        /// <summary>
        /// Last state: the officer leaves in the service car.
        /// </summary>
        class RideOffIntoTheSunset : ChildSituation<PoliceBreakTeenPartySituation>
        {
            protected RideOffIntoTheSunset() { }

            public RideOffIntoTheSunset(PoliceBreakTeenPartySituation parent)
                : base(parent) {
            }

            /// <summary>
            /// Completion and failure both exit, so the situation ends whether or not the drive
            /// away succeeds.
            /// </summary>
            public override void Init(PoliceBreakTeenPartySituation parent) {
                // Ride off into the sunset (driveaway)
                base.ForceSituationSpecificInteraction(Parent.Lot, Parent.Cop, new DriveAwayInServiceCar.Definition(Parent.CopCar),
                    null, ExitSituation, ExitSituation);
            }

            private void ExitSituation(Sim actor, float x) {
                Exit();
            }
        }

        #endregion Break party states

        #region Static utility functions

        public static PoliceBreakTeenPartySituation Create(Lot lot, Sim teen) {
            return new PoliceBreakTeenPartySituation(lot, teen);
        }

        /// <summary>
        /// Gathers each pool officer that the police service has not already assigned and returns
        /// one at random; for a pool of three with two assigned, the single free one is returned.
        /// Returns null when the police service is missing or no officer is free.
        /// </summary>
        public static SimDescription CreateNewCopFromPool() {
            List<SimDescription> results = new List<SimDescription>();

            Police police = Police.Instance;
            if (police != null) {
                foreach (SimDescription description in police.Pool) {
                    if (!Police.Instance.IsServiceAssigned(description)) {
                        results.Add(description);
                    }
                }
            }

            if (results.Count > 0) {
                return RandomUtil.GetRandomObjectFromList(results);
            }
            return null;
        }
        #endregion utility functions

        #region Create/dispose

        private PoliceBreakTeenPartySituation() { }
        /// <summary>
        /// The teen gets its role before the first state starts, because that state's Init runs
        /// inside SetState and begins spawning the officer straight away.
        /// </summary>
        private PoliceBreakTeenPartySituation(Lot lot, Sim teen)
            : base(lot) {
            mTeen = teen;
            mTeen.AssignRole(this);

            SetState(new CreateCopAndRoute(this));
        }

        /// <summary>
        /// Only the officer's deletion ends the situation; losing other participants is ignored.
        /// </summary>
        protected override void OnParticipantDeleted(Sim participant) {
            if (participant == Cop) {
                Exit();
            }
        }

        /// <summary>
        /// The car is nulled after it is destroyed, so a second Dispose call does not destroy it
        /// again.
        /// </summary>
        public override void Dispose() {
            if (CopCar != null) {
                CopCar.Destroy();
                CopCar = null;
            }
            base.Dispose();
        }
        #endregion

        #region Interactions

        /// <summary>
        /// Drives the officer to the situation's lot and gets it out of the car.
        /// </summary>
        public sealed class GoToTeenLocation : Interaction<Sim, IGameObject>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run() {
                Definition instanceDefinition = this.InteractionDefinition as Definition;
                Sim cop = instanceDefinition.breakupSituation.Cop;
                CarService copCar = instanceDefinition.breakupSituation.CopCar;
                Lot teenLot = instanceDefinition.breakupSituation.Lot;

                // Returning false fires the state's failure callback, which exits; this happens
                // when there is no car or the drive does not finish within the limit of 40 passed
                // here.
                if (copCar == null || !CarNpcManager.Singleton.DriveToLotInServiceCarWithinTime(copCar, cop, teenLot, 40f, true)) {
                    return false;
                }
                // Get out service car.
                copCar.GetOut(cop);
                return true;
            }

            /// <summary>
            /// The parameterless constructor, which Singleton uses, leaves breakupSituation null,
            /// so Run needs a definition built with a situation.
            /// </summary>
            [DoesntRequireTuning]
            public sealed class Definition : InteractionDefinition<Sim, IGameObject, GoToTeenLocation>
            {
                public PoliceBreakTeenPartySituation breakupSituation;

                public Definition() { }

                public Definition(PoliceBreakTeenPartySituation situation) {
                    breakupSituation = situation;
                }

                protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction) {
                    return "BreakUpParty";
                }

                protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    return true;
                }
            }
        }

        /// <summary>
        /// Picks whom the officer speaks to on the teen's home lot and queues either a lecture or a
        /// chat.
        /// </summary>
        private sealed class RouteToTeenAndComplain : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            #region Definition

            private sealed class Definition : InteractionDefinition<Sim, Sim, RouteToTeenAndComplain>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback) {
                    return true;
                }
            }
            #endregion

            protected override bool Run() {
                // Identify a bunch of important people.
                Lot lot = Target.LotHome;
                Actor.GreetSimOnLot(lot);
                TeenParty situationOfType = Target.GetSituationOfType<TeenParty>();
                Sim sim = null;
                IEnumerable<Sim> enumerable = null;
                // Chooses whom to face: the TeenParty host when the teen is in a party, otherwise
                // the teen when it stands on its home lot, otherwise a random sim on that lot.
                if (situationOfType != null) {
                    sim = situationOfType.Host;
                } else if (Target.LotCurrent == lot) {
                    sim = Target;
                } else {
                    enumerable = lot.GetSims();
                    if (lot.GetSimsCount() > 0) {
                        sim = RandomUtil.GetRandomObjectFromList(enumerable as IList<Sim>);
                    }
                }
                // With no one to face, the interaction fails and none of the completion callbacks
                // below run.
                if (sim == null) {
                    return false;
                }
                enumerable = lot.GetSims();
                int num = 0;
                // Counts sims other than the officer that are able to leave, and only when there
                // is a party, so without a TeenParty the officer always just chats.
                if (situationOfType != null) {
                    foreach (Sim current in enumerable) {
                        if (current != Actor && SocialCallback.IsSimValidForLeaving(current)) {
                            num++;
                        }
                    }
                }
                // With at least one guest able to leave, the officer lectures the chosen sim; both
                // outcomes of that social call OnScoldCompletion.
                if (num > 0) {
                    Actor.RouteToDynamicObjectRadius(sim, 1f, null, null);
                    SocialInteractionA.Definition definition = new SocialInteractionA.Definition("Cop Lecture Teen", new string[0], null, false);
                    InteractionInstance interactionInstance = definition.CreateInstanceWithCallbacks(sim, Actor, new InteractionPriority(InteractionPriorityLevel.RequiredNPCBehavior), false, false, null, new Callback(this.OnScoldCompletion), new Callback(this.OnScoldCompletion));
                    Actor.InteractionQueue.PushAsContinuation(interactionInstance, true);
                } else {
                    Actor.RouteToDynamicObjectRadius(sim, 1f, null, null);
                    SocialInteractionA.Definition definition2 = new SocialInteractionA.Definition("Chat", new string[0], null, false);
                    InteractionInstance interactionInstance2 = definition2.CreateInstanceWithCallbacks(sim, Actor, new InteractionPriority(InteractionPriorityLevel.RequiredNPCBehavior), false, false, null, new Callback(this.OnWarningCompletion), new Callback(this.OnWarningCompletion));
                    Actor.InteractionQueue.PushAsContinuation(interactionInstance2, true);
                }
                return true;
            }

            /// <summary>
            /// After the lecture, shows the "calling parents" notice, sends the party home with a
            /// list holding only the officer, and moves the officer's situation to the drive-away
            /// state.
            /// </summary>
            public void OnScoldCompletion(Sim s, float f) {
                this.Target.ShowTNSIfSelectable(TNSNames.TeenPartyPoliceCallingParents, this.Actor, this.Target, new object[] {
                    this.Actor,
                    this.Target
                });
                List<Sim> sims = new List<Sim>();
                sims.Add(this.Actor);
                TeenParty.MakeEveryoneGoHome(this.Target, sims);
                PoliceBreakTeenPartySituation situationOfType = this.Actor.GetSituationOfType<PoliceBreakTeenPartySituation>();
                if (situationOfType == null) {
                    return;
                }
                situationOfType.SetState(new PoliceBreakTeenPartySituation.RideOffIntoTheSunset(situationOfType));
                // If the teen's parents are away in a ParentsLeavingTownSituation, it is flagged
                // that the police called them and the parents are brought back after the tuned
                // delay.
                ParentsLeavingTownSituation situationOfType2 = this.Target.GetSituationOfType<ParentsLeavingTownSituation>();
                if (situationOfType2 == null) {
                    return;
                }
                situationOfType2.PoliceCalledParents = true;
                situationOfType2.BringParentsBackWithDelay(ParentsLeavingTownSituation.kMinutesForParentsToReturnAfterPolice);
            }

            /// <summary>
            /// After a chat, shows the "not calling parents" notice and moves the officer's
            /// situation to the drive-away state without sending anyone home.
            /// </summary>
            public void OnWarningCompletion(Sim s, float f) {
                this.Target.ShowTNSIfSelectable(TNSNames.TeenPartyPoliceNotCallingParents, this.Actor, this.Target, new object[] {
                    this.Actor,
                    this.Target
                });
                PoliceBreakTeenPartySituation situationOfType = this.Actor.GetSituationOfType<PoliceBreakTeenPartySituation>();
                if (situationOfType == null) {
                    return;
                }
                situationOfType.SetState(new PoliceBreakTeenPartySituation.RideOffIntoTheSunset(situationOfType));
            }
        }

        #endregion
    }
}
