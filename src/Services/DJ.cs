/*
 * Provides the DJ service NPC and the show step it performs at a turntable. DJ is a per-world
 * singleton: Create builds it only when the current world allows the DJ service type, and the
 * constructor stores each new instance as the shared one. As a performer, it hands out
 * DoDjSituation as its trick situation. That situation picks a turntable on the lot and forces the
 * worker to run DoDj on it. When the interaction ends, it counts an audience to decide whether to
 * wait, restart the show, begin another round, or move to the show's next state.
 */
using System;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Misc;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.Core;

namespace Sims3.Gameplay.Services
{
    public class DJ : PerformerBase
    {
        /// <summary>
        /// Shared instance returned by Instance; the constructor sets it and Destroy clears it.
        /// </summary>
        private static DJ sDjService = null;

        [Tunable]
        private static ServiceTuning kServiceTuning = new ServiceTuning();
        [Tunable]
        private static PerformerServiceTuning kPerformerServiceTuning = new PerformerServiceTuning();

        protected override ServiceTuning Tuning
        {
            get { return kServiceTuning; }
        }

        public override PerformerServiceTuning PerformerTuning
        {
            get { return kPerformerServiceTuning; }
        }

        public DJ()
        {
            sDjService = this;
        }

        public static DJ Instance
        {
            get { return sDjService; }
        }

        /// <summary>
        /// A second DJ is built only while none is stored, so repeated calls keep one instance. In
        /// a world where the DJ service is not valid, any stored instance is destroyed instead.
        /// </summary>
        public static void Create()
        {
            if (ServiceNPCSpecifications.ValidForCurrentWorld(ServiceType.DJ))
            {
                if (sDjService == null)
                {
                    new DJ();
                }
            }
            else
            {
                Destroy();
            }
        }

        /// <summary>
        /// Hands the stored instance to Service.Destroy and then drops the reference, so Instance
        /// returns null afterwards.
        /// </summary>
        public static void Destroy()
        {
            Service.Destroy(sDjService);
            sDjService = null;
        }

        public override ServiceType ServiceType
        {
            get { return ServiceType.DJ; }
        }

        public override string GetServiceTopic(Sim serviceSim)
        {
            return "DJ Service";
        }

        /// <summary>
        /// The parent is cast with as, so a parent that is not a ShowSituation reaches
        /// DoDjSituation as null.
        /// </summary>
        public override Situation GetTrickSituation(Situation parent)
        {
            return new DoDjSituation(parent as PerformerSituation.ShowSituation);
        }

        public override string JigName
        {
            get { return "MeditateSoloJig"; }
        }

        public override Slot TargetRoutingSlot
        {
            get { return Slot.MeditateSolo1; }
        }
    }

    public class DoDjSituation : ChildSituation<PerformerSituation.ShowSituation>
    {
        /// <summary>
        /// Alarm that retries DoSomething five minutes later while the worker is busy; CleanUp
        /// removes it.
        /// </summary>
        private AlarmHandle mDelayHandle;
        /// <summary>
        /// Records that the worker has already been sent through StartShow once with no audience,
        /// so an empty room triggers one restart attempt before the DJ simply carries on.
        /// </summary>
        private bool mHasCheckedLocation = false;

        private DoDjSituation()
        { }

        public DoDjSituation(PerformerSituation.ShowSituation parent)
            : base(parent)
        { }

        /// <summary>
        /// With no turntable on the lot, the worker's service ends at once and no interaction is
        /// queued.
        /// </summary>
        public override void Init(PerformerSituation.ShowSituation parent)
        {
            IDjTurntable[] turntables = Queries.GetObjects<IDjTurntable>(parent.Parent.Lot);

            if (turntables.Length == 0)
            {
                DJ service = parent.Parent.Worker.Service as DJ;
                service.EndService(parent.Parent.Worker.SimDescription);
                return;
            }

            // Chooses one of the turntables found on the lot at random as the DJ's target.
            int turntableIndex = RandomUtil.GetInt(turntables.Length - 1);
            IDjTurntable turntable = turntables[turntableIndex] as IDjTurntable;

            InteractionDefinition singletonDoPlay = DoDj.Singleton;

            // The same callback is passed for completion and failure, so DoSomething runs however
            // the interaction ends.
            InteractionInstance greetAttempt = CreateSituationSpecificInteraction(turntable, parent.Parent.Worker, singletonDoPlay, PerformerBase.InteractionPriority, null, InteractionDone, InteractionDone);

            ForceSituationSpecificInteraction(parent.Parent.Worker, greetAttempt);
        }

        private void InteractionDone(Sim s, float x)
        {
            DoSomething();
        }

        /// <summary>
        /// Each pass counts as one trick. While the show has no next state, the DJ waits, restarts
        /// the show, or begins another DJ round; once a next state exists, the show moves to it.
        /// </summary>
        private void DoSomething()
        {
            Parent.Parent.TrickCount++;

            if (Parent.Parent.NextState == null)
            {
                foreach (InteractionInstance ii in Parent.Parent.Worker.InteractionQueue.InteractionList)
                {
                    // Any queued interaction at or above the performer priority means the worker
                    // is busy, so the step is retried five game minutes later instead.
                    if (ii.GetPriority().CompareTo(PerformerBase.InteractionPriority) >= 0)
                    {
                        mDelayHandle = AlarmManager.Global.AddAlarm(5, TimeUnit.Minutes, DoSomething, "DJ Pause", AlarmType.DeleteOnReset, Parent.Parent.Worker);
                        return;
                    }
                }

                // The audience is first the referring Sims that are running Watch. Only if there
                // are none are the awake Sims within kWatchMaxRadius in the worker's room counted,
                // leaving out the worker.
                int numAudience = 0;
                foreach (Sim child in Parent.Parent.Worker.GetReferrersUsersAndContainedActors())
                {
                    if (child.CurrentInteraction is PerformerSituation.Watch)
                    {
                        numAudience++;
                    }
                }

                if (numAudience == 0)
                {
                    Sim[] objects = Queries.GetObjects<Sim>(Parent.Parent.Worker.Position, PerformerBase.kWatchMaxRadius);
                    for (int i = 0; i < objects.Length; i++)
                    {
                        if (objects[i].IsSleeping)
                        {
                            continue;
                        }

                        if (objects[i] == Parent.Parent.Worker)
                        {
                            continue;
                        }

                        if (objects[i].RoomId != Parent.Parent.Worker.RoomId)
                        {
                            continue;
                        }

                        numAudience++;
                    }
                }

                // Example: no audience on a first pass sends the worker through StartShow, whose
                // end calls DoSomething again. If there is still no audience, the flag is already
                // set, so the else branch clears it and starts a fresh round.
                if (numAudience == 0 && !mHasCheckedLocation)
                {
                    mHasCheckedLocation = true;
                InteractionDefinition interaction = PerformerSituation.StartShow.Singleton;
                InteractionInstance greetAttempt = CreateSituationSpecificInteraction(Parent.Parent.Worker, Parent.Parent.Worker, interaction, PerformerBase.InteractionPriority, null, InteractionDone, InteractionDone);
                ForceSituationSpecificInteraction(Parent.Parent.Worker, greetAttempt);
                }
                else
                {
                    mHasCheckedLocation = false;
            // A new DoDjSituation replaces this one under the same show, which runs Init again and
            // picks a turntable anew.
            Parent.SetState(new DoDjSituation(Parent));
                }
                return;
            }

            Parent.Parent.SetState(Parent.Parent.NextState);
        }

        /// <summary>
        /// Removing the pending retry alarm keeps DoSomething from firing after this situation is
        /// gone.
        /// </summary>
        protected override void CleanUp()
        {
            AlarmManager.RemoveAlarm(mDelayHandle);
            mDelayHandle = AlarmHandle.kInvalidHandle;
            base.CleanUp();
        }

        public override bool ShouldPauseFakeMetaAutonomy
        {
            get { return true; }
        }
    }

    /// <summary>
    /// Interaction forced by DoDjSituation; it hands the actor over to the turntable's own play
    /// interaction.
    /// </summary>
    public class DoDj : Interaction<Sim, IGameObject>
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        [DoesntRequireTuning]
        private class Definition : InteractionDefinition<Sim, IGameObject, DoDj>
        {
            protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction)
            {
                return "NeverShown: DoDj";
            }

            /// <summary>
            /// Has no conditions, so any Sim and target pass.
            /// </summary>
            protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                return true;
            }
        }

        /// <summary>
        /// Fails when the target is not a turntable or the turntable does not start its play
        /// interaction for the actor.
        /// </summary>
        protected override bool Run()
        {
            IDjTurntable turntable = Target as IDjTurntable;
            return (turntable != null && turntable.StartDoPlayInteraction(Actor));
        }
    }
}
