/*
 * A root situation that sends a police officer to a teen's juice kegger party through three child
 * states: create the cop and drive to the lot, talk to the student, then drive away. The
 * constructor assigns the student a role and enters the first state. That state needs a police
 * station and an unassigned officer from the police pool, instantiates the officer if needed, and
 * creates a service car. The complain interaction either lectures, when a kegger party has sims
 * who can leave, and sends everyone home, or chats as a warning. Afterwards a chance taken from
 * the party decides whether the cop joins the party or drives off. Deleting the cop exits the
 * situation, and disposal destroys the car if it is still held.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Situations
{
    public class PoliceBreakJuiceKeggerPartySituation : RootSituation
    {
        private class CreateCopAndRoute : ChildSituation<PoliceBreakJuiceKeggerPartySituation>
        {
            protected CreateCopAndRoute()
            {
            }

            public CreateCopAndRoute(PoliceBreakJuiceKeggerPartySituation parent)
                : base(parent)
            {
            }

            /// <summary>
            /// Picks a station only when one exists; with none it calls Exit and returns before
            /// any cop or car is created.
            /// </summary>
            public override void Init(PoliceBreakJuiceKeggerPartySituation parent)
            {
                // The station is chosen at random among all police stations and stored on the
                // parent.
                IPoliceStation[] objects = Queries.GetObjects<IPoliceStation>();
                if (objects.Length == 0)
                {
                    Exit();
                    return;
                }
                else
                {
                    IPoliceStation randomObjectFromList = RandomUtil.GetRandomObjectFromList(objects);
                    parent.Station = randomObjectFromList;
                }
                // Null when the police pool is absent or every officer is already assigned; Exit
                // then runs before a car is created.
                SimDescription sd = CreateNewCopFromPool();
                if (sd == null)
                {
                    Exit();
                    return;
                }
                // An officer already in the world just switches to the career outfit. Otherwise
                // the officer is instantiated at their home lot, in the first career outfit when
                // one exists.
                Sim createdSim = sd.CreatedSim;
                if (createdSim != null)
                {
                    parent.Cop = createdSim;
                    parent.Cop.SwitchToOutfitWithoutSpin(OutfitCategories.Career);
                }
                else
                {
                    SimOutfit outfit = sd.GetOutfit(OutfitCategories.Career, 0);
                    if (outfit == null)
                    {
                        parent.Cop = sd.Instantiate(sd.LotHome);
                    }
                    else
                    {
                        parent.Cop = sd.Instantiate(sd.LotHome, outfit.Key);
                    }
                }
                // The car is created only after a cop exists; Dispose destroys it when the
                // situation ends.
                parent.CopCar = CarNpcManager.Singleton.CreateServiceCar(ServiceType.Police);
                // Gives the cop a role in this situation, as the constructor does for the student.
                parent.Cop.AssignRole(parent);
                // The cop is both target and actor. The definition carries Parent, so Run can read
                // Cop, CopCar and Lot. Completion moves on to TalkToStudent, and failure exits.
                ForceSituationSpecificInteraction(parent.Cop, parent.Cop, new GoToStudentLocation.Definition(Parent), null, OnCompletion, OnFailure, new InteractionPriority(InteractionPriorityLevel.RequiredNPCBehavior));
            }

            private void OnCompletion(Sim actor, float x)
            {
                Parent.SetState(new TalkToStudent(Parent));
            }

            private void OnFailure(Sim actor, float x)
            {
                Exit();
            }
        }

        private class TalkToStudent : ChildSituation<PoliceBreakJuiceKeggerPartySituation>
        {
            protected TalkToStudent()
            {
            }

            public TalkToStudent(PoliceBreakJuiceKeggerPartySituation parent)
                : base(parent)
            {
            }

            public override void Init(PoliceBreakJuiceKeggerPartySituation parent)
            {
                // Reads the cop and student from the parent; both are set before this state is
                // entered.
                Sim cop = parent.Cop;
                Sim mStudent = parent.mStudent;
                // The student is the target and the cop the actor. Only a failure callback is
                // passed; otherwise the next state is chosen by the scold or warning completion
                // handlers inside RouteToStudentAndComplain.
                ForceSituationSpecificInteraction(mStudent, cop, RouteToStudentAndComplain.Singleton, null, null, BreakUpPartyFinished);
            }

            /// <summary>
            /// Used as the failure callback of the complain interaction, so the cop drives away.
            /// </summary>
            private void BreakUpPartyFinished(Sim actor, float x)
            {
                Parent.SetState(new RideOffIntoTheSunset(Parent));
            }
        }

        private class RideOffIntoTheSunset : ChildSituation<PoliceBreakJuiceKeggerPartySituation>
        {
            protected RideOffIntoTheSunset()
            {
            }

            public RideOffIntoTheSunset(PoliceBreakJuiceKeggerPartySituation parent)
                : base(parent)
            {
            }

            public override void Init(PoliceBreakJuiceKeggerPartySituation parent)
            {
                // Targets the lot and passes the stored car. Success and failure both end the
                // situation.
                ForceSituationSpecificInteraction(Parent.Lot, Parent.Cop, new DriveAwayInServiceCar.Definition(Parent.CopCar), null, ExitSituation, ExitSituation);
            }

            private void ExitSituation(Sim actor, float x)
            {
                Exit();
            }
        }

        /// <summary>
        /// Drives the cop to the situation's lot; Run reads everything it needs through the
        /// definition's breakupSituation.
        /// </summary>
        public sealed class GoToStudentLocation : Interaction<Sim, IGameObject>
        {
            [DoesntRequireTuning]
            public sealed class Definition : InteractionDefinition<Sim, IGameObject, GoToStudentLocation>
            {
                /// <summary>
                /// Set only by the one-argument constructor.
                /// </summary>
                public PoliceBreakJuiceKeggerPartySituation breakupSituation;

                public Definition()
                {
                }

                public Definition(PoliceBreakJuiceKeggerPartySituation situation)
                {
                    breakupSituation = situation;
                }

                protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction)
                {
                    // Returns a fixed, non-localized name.
                    return "BreakUpParty";
                }

                protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Returns false when there is no car or the timed drive to the lot fails, which
            /// triggers the caller's failure callback and exits. On success the cop gets out of the
            /// car.
            /// </summary>
            protected override bool Run()
            {
                Definition definition = InteractionDefinition as Definition;
                Sim parkingPerson = definition.breakupSituation.Cop;
                CarService copCar = definition.breakupSituation.CopCar;
                Lot lot = definition.breakupSituation.Lot;
                if (copCar == null || !CarNpcManager.Singleton.DriveToLotInServiceCarWithinTime(copCar, parkingPerson, lot, 40f, true))
                {
                    return false;
                }
                copCar.GetOut(parkingPerson);
                return true;
            }
        }

        private sealed class RouteToStudentAndComplain : Interaction<Sim, Sim>
        {
            private sealed class Definition : InteractionDefinition<Sim, Sim, RouteToStudentAndComplain>
            {
                /// <summary>
                /// Always passes, so the forced push is never refused by the test.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Chooses whom to approach. If the student is in a kegger party, the cop goes to the
            /// party's lot and host; if the student is on their home lot, to the student; otherwise
            /// to a random sim on the home lot, if any. The cop greets the lot before the null
            /// check, so greeting happens even when nobody is found.
            /// </summary>
            protected override bool Run()
            {
                Lot lotHome = Target.LotHome;
                JuiceKeggerParty situationOfType = Target.GetSituationOfType<JuiceKeggerParty>();
                Sim sim = null;
                IEnumerable<Sim> enumerable = null;
                if (situationOfType != null)
                {
                    lotHome = situationOfType.Lot;
                    sim = situationOfType.Host;
                }
                else if (Target.LotCurrent == lotHome)
                {
                    sim = Target;
                }
                else
                {
                    enumerable = lotHome.GetSims();
                    if (lotHome.GetSimsCount() > 0)
                    {
                        sim = RandomUtil.GetRandomObjectFromList(enumerable as IList<Sim>);
                    }
                }
                Actor.GreetSimOnLot(lotHome);
                if (sim == null)
                {
                    return false;
                }
                // Counts the sims on the lot, other than the cop, who are valid for leaving, but
                // only when a kegger party was found. With a party and 3 such sims, num is 3 and
                // the lecture runs; without a party num stays 0 and the warning chat runs.
                enumerable = lotHome.GetSims();
                int num = 0;
                if (situationOfType != null)
                {
                    foreach (Sim item in enumerable)
                    {
                        if (!(item == Actor) && SocialCallback.IsSimValidForLeaving(item))
                        {
                            num++;
                        }
                    }
                }
                if (num > 0)
                {
                    // The same handler is given for completion and failure, so the situation moves
                    // on either way. The social is pushed as a continuation of this interaction.
                    Actor.RouteToDynamicObjectRadius(sim, 1f, null, null);
                    SocialInteractionA.Definition definition = new SocialInteractionA.Definition("Cop Lecture Student", new string[0], null, false);
                    InteractionInstance interactionInstance = definition.CreateInstanceWithCallbacks(sim, Actor, new InteractionPriority(InteractionPriorityLevel.RequiredNPCBehavior), false, false, null, OnScoldCompletion, OnScoldCompletion);
                    Actor.InteractionQueue.PushAsContinuation(interactionInstance, true);
                }
                else
                {
                    Actor.RouteToDynamicObjectRadius(sim, 1f, null, null);
                    SocialInteractionA.Definition definition2 = new SocialInteractionA.Definition("Chat", new string[0], null, false);
                    InteractionInstance interactionInstance2 = definition2.CreateInstanceWithCallbacks(sim, Actor, new InteractionPriority(InteractionPriorityLevel.RequiredNPCBehavior), false, false, null, OnWarningCompletion, OnWarningCompletion);
                    Actor.InteractionQueue.PushAsContinuation(interactionInstance2, true);
                }
                return true;
            }

            /// <summary>
            /// Shows the breakup notice to the student and sends everyone at the party home,
            /// exempting only the cop. If the party's chance succeeds, the cop is invited and the
            /// car destroyed, and no new state is set here. Otherwise, or with no party, the cop
            /// drives away.
            /// </summary>
            public void OnScoldCompletion(Sim s, float f)
            {
                Target.ShowTNSIfSelectable(TNSNames.JuiceKeggerPartyPoliceBreakupTNS, null, null, Target);
                List<Sim> list = new List<Sim>();
                list.Add(Actor);
                JuiceKeggerParty juiceKeggerParty = Party.GetPartyForSim(Target) as JuiceKeggerParty;
                if (juiceKeggerParty != null)
                {
                    JuiceKeggerParty.MakeEveryoneGoHome(Target, juiceKeggerParty.Lot, list);
                }
                PoliceBreakJuiceKeggerPartySituation situationOfType = Actor.GetSituationOfType<PoliceBreakJuiceKeggerPartySituation>();
                if (situationOfType != null)
                {
                    if (juiceKeggerParty != null)
                    {
                        if (RandomUtil.RandomChance(juiceKeggerParty.ChanceCopWillJoinParty()))
                        {
                            juiceKeggerParty.InviteNewSim(Actor.SimDescription);
                            if (situationOfType.CopCar != null)
                            {
                                situationOfType.CopCar.Destroy();
                            }
                        }
                        else
                        {
                            situationOfType.SetState(new RideOffIntoTheSunset(situationOfType));
                        }
                    }
                    else
                    {
                        situationOfType.SetState(new RideOffIntoTheSunset(situationOfType));
                    }
                }
            }

            /// <summary>
            /// Works like the scold handler, but sends nobody home and keeps the car when the cop
            /// joins the party.
            /// </summary>
            public void OnWarningCompletion(Sim s, float f)
            {
                Target.ShowTNSIfSelectable(TNSNames.JuiceKeggerPartyPoliceWarningTNS, null, null, Target);
                PoliceBreakJuiceKeggerPartySituation situationOfType = Actor.GetSituationOfType<PoliceBreakJuiceKeggerPartySituation>();
                if (situationOfType != null)
                {
                    JuiceKeggerParty juiceKeggerParty = Party.GetPartyForSim(Target) as JuiceKeggerParty;
                    if (juiceKeggerParty != null)
                    {
                        if (RandomUtil.RandomChance(juiceKeggerParty.ChanceCopWillJoinParty()))
                        {
                            juiceKeggerParty.InviteNewSim(Actor.SimDescription);
                        }
                        else
                        {
                            situationOfType.SetState(new RideOffIntoTheSunset(situationOfType));
                        }
                    }
                    else
                    {
                        situationOfType.SetState(new RideOffIntoTheSunset(situationOfType));
                    }
                }
            }
        }

        /// <summary>
        /// Set once by the constructor; TalkToStudent reads it as the interaction target.
        /// </summary>
        protected Sim mStudent;

        /// <summary>
        /// Assigned by CreateCopAndRoute; it is the only participant whose deletion ends the
        /// situation.
        /// </summary>
        public Sim Cop;

        /// <summary>
        /// Created in CreateCopAndRoute and destroyed by Dispose or when the cop joins the party.
        /// </summary>
        public CarService CopCar;

        public IPoliceStation Station;

        private PoliceBreakJuiceKeggerPartySituation()
        {
        }

        /// <summary>
        /// The student is assigned before the first state is entered, because later states read
        /// mStudent.
        /// </summary>
        private PoliceBreakJuiceKeggerPartySituation(Lot lot, Sim student)
            : base(lot)
        {
            mStudent = student;
            mStudent.AssignRole(this);
            SetState(new CreateCopAndRoute(this));
        }

        /// <summary>
        /// The only way to build the situation outside the class, since both constructors are
        /// private.
        /// </summary>
        public static PoliceBreakJuiceKeggerPartySituation Create(Lot lot, Sim teen)
        {
            return new PoliceBreakJuiceKeggerPartySituation(lot, teen);
        }

        /// <summary>
        /// Collects the pool members the police service has not assigned, then picks one at random.
        /// With a pool of 3 and 2 of them assigned, the one free officer is returned. It returns
        /// null when the service instance is missing or nobody is free.
        /// </summary>
        public static SimDescription CreateNewCopFromPool()
        {
            List<SimDescription> list = new List<SimDescription>();
            Police instance = Police.Instance;
            if (instance != null)
            {
                foreach (SimDescription item in instance.Pool)
                {
                    if (!Police.Instance.IsServiceAssigned(item))
                    {
                        list.Add(item);
                    }
                }
            }
            if (list.Count > 0)
            {
                return RandomUtil.GetRandomObjectFromList(list);
            }
            return null;
        }

        /// <summary>
        /// Only the cop's deletion exits here; deleting the student does not end the situation in
        /// this method.
        /// </summary>
        protected override void OnParticipantDeleted(Sim participant)
        {
            if (participant == Cop)
            {
                Exit();
            }
        }

        /// <summary>
        /// The car is nulled after destruction, so a repeated Dispose does not destroy it twice.
        /// </summary>
        public override void Dispose()
        {
            if (CopCar != null)
            {
                CopCar.Destroy();
                CopCar = null;
            }
            base.Dispose();
        }
    }
}
