/*
 * Ages up a non-player sim in stages. The constructor records the sim's current and next age, and
 * first updates celebrity status for a toddler or moves a teen in one specific career into the
 * Film career. GoHome sends the sim onto its home lot. If that succeeds, DematerializeAndAgeUp
 * waits until the sim is off screen and dematerializes it through a placeholder. Once no sim
 * instance remains, it runs the age-up on the description alone. The static shutdown flag, shared
 * by every instance, decides whether cleanup rematerializes or destroys that placeholder.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.ActorSystems
{
    public class AgeUpNpcSituation : RootSituation
    {
        /// <summary>
        /// Shared by all instances. StaticStartup clears it and StaticShutdown sets it; CleanUp and
        /// AgingIsShutDown read it.
        /// </summary>
        private static bool sbShutdown;

        private Sim Actor;

        public SimDescription SimDescription;

        private AgingState AgingState;

        private CASAgeGenderFlags OldAge;

        private CASAgeGenderFlags NewAge;

        public static void StaticStartup()
        {
            sbShutdown = false;
        }

        public static void StaticShutdown()
        {
            sbShutdown = true;
        }

        public static bool AgingIsShutDown =>
            sbShutdown;

        private AgeUpNpcSituation()
        {
        }

        public AgeUpNpcSituation(Sim npc)
            : base(npc.LotHome)
        {
            Actor = npc;
            SimDescription = Actor.SimDescription;
            AgingState = SimDescription.AgingState;
            // Captured before any career or celebrity change, so the next age below is derived
            // from the age the sim had on entry.
            OldAge = npc.SimDescription.Age;
            if (Actor.SimDescription.Toddler)
            {
                CelebrityManager celebrityManager = npc.CelebrityManager;
                if (celebrityManager != null)
                {
                    celebrityManager.MakeToddlerTransitioningToChildACelebrity();
                }
            }
            else if (Actor.SimDescription.Teen)
            {
                Occupation occupation = npc.Occupation;
                // Only a teen whose occupation has this exact career GUID is moved; any other teen
                // keeps its occupation.
                if (occupation != null && occupation.CareerGuid == 15904462303006038944u)
                {
                    Career career = CareerManager.GetStaticCareer(OccupationNames.Film);
                    int careerLevel = occupation.CareerLevel;
                    string curLevelBranchName = occupation.CurLevelBranchName;
                    CareerLocation careerLocation = null;
                    RabbitHole owner = occupation.CareerLoc.Owner;
                    // Picks the first Film location whose rabbit hole is the one the current job
                    // uses; if none matches, the career switch is skipped entirely.
                    foreach (CareerLocation location in career.Locations)
                    {
                        if (location.Owner == owner)
                        {
                            careerLocation = location;
                            break;
                        }
                    }
                    if (careerLocation != null)
                    {
                        // Looks up the same branch name and level number in the Film career, so
                        // the sim keeps its rank rather than starting over.
                        CareerLevel careerLevel2 = career.CareerLevels[curLevelBranchName][careerLevel];
                        if (careerLevel2 != null)
                        {
                            // Jump-starts at that level without granting promotion awards, and
                            // forces the change without asking.
                            AcquireOccupationParameters acquireOccupationParameters = new AcquireOccupationParameters(OccupationNames.Film, careerLocation, false, true)
                            {
                                JumpStartLevel = careerLevel2,
                                JumpStartJob = true,
                                GiftPromotionAwards = false,
                                ForceAutomaticChange = true
                            };
                            Actor.AcquireOccupation(acquireOccupationParameters);
                        }
                    }
                }
            }
            NewAge = AgingState.GetNextOlderAge(OldAge, SimDescription.Species);
        }

        public override void Initialize(Situation parent)
        {
            base.Initialize(parent);
            // Every run starts by sending the sim home; no later state is reachable without GoHome
            // succeeding.
            SetState(new GoHome(this));
        }

        public override bool ShouldPauseFakeMetaAutonomy =>
            true;

        protected override void OnParticipantDeleted(Sim participant)
        {
        }

        public override void Destructor()
        {
            if (SimDescription.CreatedSim != null)
            {
                // After a normal finish CreatedSim is already null, so the role is only removed
                // when the situation ends while the sim still exists.
                SimDescription.CreatedSim.Autonomy.SituationComponent.RemoveRole(this);
            }
        }

        private class GoHome : ChildSituation<AgeUpNpcSituation>
        {
            private GoHome()
            {
            }

            public GoHome(AgeUpNpcSituation parent)
                : base(parent)
            {
            }

            public override void Init(AgeUpNpcSituation parent)
            {
                base.Init(parent);
                // Moves the sim onto its home lot first; the proxy interaction queued after it
                // carries the callbacks that choose the next state.
                ForceSituationSpecificInteraction(Lot, parent.Actor, GoInsideLot.Singleton, null, null, null);
                ForceSituationSpecificInteraction(parent.Actor, parent.Actor, PostureTransitionProxyInteraction.Singleton, null, Succeeded, Failed);
            }

            private void Succeeded(Sim s, float f)
            {
                // Reaching this callback moves the situation to the dematerialize step; Failed
                // ends it with no age change.
                Parent.SetState(new DematerializeAndAgeUp(Parent));
            }

            private void Failed(Sim s, float f)
            {
                Parent.Exit();
            }
        }

        private class DematerializeAndAgeUp : ChildSituation<AgeUpNpcSituation>
        {
            private AlarmHandle mAlarmHandle;

            private Sim.Placeholder mPlaceholder;

            private OneShotFunction mDematerializeOneShot;

            private DematerializeAndAgeUp()
            {
            }

            public DematerializeAndAgeUp(AgeUpNpcSituation parent)
                : base(parent)
            {
            }

            public override void Init(AgeUpNpcSituation parent)
            {
                base.Init(parent);
                // A pregnant sim is not aged here; the situation ends at once.
                if (Parent.SimDescription.IsPregnant)
                {
                    Exit();
                }
                else
                {
                    // Polls once per game minute, starting after one minute. The alarm is
                    // persisted and owned by this state.
                    mAlarmHandle = AlarmManager.AddAlarmRepeating(1f, TimeUnit.Minutes, Dematerialize, 1f, TimeUnit.Minutes, "AgeUpOutOfWorldHelper", AlarmType.AlwaysPersisted, this);
                }
            }

            private void Dematerialize()
            {
                if (Parent.Actor.HasBeenDestroyed)
                {
                    Exit();
                }
                else if (!Parent.Actor.Autonomy.IsSufficientlyOnScreenForHighLODSimulation)
                {
                    // Removes the minute poll before replacing mAlarmHandle, so only one polling
                    // alarm is held at a time.
                    AlarmManager.RemoveAlarm(mAlarmHandle);
                    mPlaceholder = Sim.Placeholder.CreatePlaceholder(Parent.Actor);
                    mDematerializeOneShot = mPlaceholder.RunDematerialize(Parent.Actor);
                    // After dematerializing starts, checks every two seconds whether the sim
                    // instance is gone.
                    mAlarmHandle = AlarmManager.AddAlarmRepeating(2f, TimeUnit.Seconds, WaitForDestruction, 2f, TimeUnit.Seconds, "AgeUpOutOfWorldHelper", AlarmType.AlwaysPersisted, this);
                }
            }

            private void WaitForDestruction()
            {
                // A null CreatedSim means dematerialization finished, so aging can act on the
                // description without a live sim.
                if (Parent.SimDescription.CreatedSim == null)
                {
                    AlarmManager.RemoveAlarm(mAlarmHandle);
                    AgeUp.Execute(Parent.SimDescription, false, false, null);
                    Parent.Exit();
                }
            }

            protected override void CleanUp()
            {
                // Removes whichever alarm is current, since every exit path, including the
                // pregnancy and destroyed-sim exits, ends up here.
                AlarmManager.RemoveAlarm(mAlarmHandle);
                if (mDematerializeOneShot != null)
                {
                    mDematerializeOneShot.Destroy();
                }
                if (mPlaceholder != null)
                {
                    // If the instance is gone and the game is not shutting down (the normal path
                    // after AgeUp), the placeholder rematerializes the sim. Otherwise the
                    // placeholder is just destroyed.
                    if (Parent.SimDescription.CreatedSim == null && !sbShutdown)
                    {
                        mPlaceholder.RunRematerialize();
                    }
                    else
                    {
                        mPlaceholder.Destroy();
                    }
                    // Cleared so that a repeated cleanup does not rematerialize or destroy it
                    // twice.
                    mPlaceholder = null;
                }
                base.CleanUp();
            }
        }
    }
}
