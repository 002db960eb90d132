/*
 * Runs the Grim Reaper's visit to a lot. The constructor prepares the reaper sim and routes it to
 * the lot, then hands off to the ReapSouls child state. ReapSouls queues the dead sims it finds
 * and forces one ReapSoul or ReapPetSoul interaction at a time, and each interaction's callback
 * starts the next. When the queue is empty, an alarm waits before the reaper leaves, rescanning
 * first for any new dead. Each reap places a grave, removes the sim from its household, finalizes
 * the death and destroys the sim. The static helpers decide whether a death should play out as an
 * event and send social services to households left without a caretaker.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Services
{
    public class GrimReaperSituation : ServiceSituation
    {
        public class ReapSouls : ChildSituation<GrimReaperSituation>
        {
            /// <summary>
            /// Queue of souls still to be forced, worked from the front.
            /// </summary>
            private List<Sim> mSoulsToReap = new List<Sim>();

            protected ReapSouls()
            {
            }

            public ReapSouls(GrimReaperSituation parent)
                : base(parent)
            {
            }

            /// <summary>
            /// Every soul seen during this visit. A sim is queued only the first time it is found,
            /// so a rescan never queues the same sim twice.
            /// </summary>
            private List<Sim> mSoulsFound = new List<Sim>();

            /// <summary>
            /// Alarm for the delayed departure. It is kept so CleanUp can cancel it if the
            /// situation ends first.
            /// </summary>
            private AlarmHandle mAlarmHandle = AlarmHandle.kInvalidHandle;

            public override void Init(GrimReaperSituation parent)
            {
                FindSouls();
                ReapNext();
            }

            /// <summary>
            /// Scans everyone on the lot, skipping the reaper himself, and adds newly found dead
            /// sims to both lists.
            /// </summary>
            private void FindSouls()
            {
                foreach (Sim sim in Lot.GetSims())
                {
                    if (sim != Parent.Worker && sim.SimDescription.IsDead && !mSoulsFound.Contains(sim))
                    {
                        mSoulsFound.Add(sim);
                        mSoulsToReap.Add(sim);
                    }
                }
            }

            /// <summary>
            /// Takes souls off the front of the queue until one accepts the forced interaction,
            /// then returns and waits for OnReaped. Souls already destroyed are skipped, and so is
            /// any soul whose interaction can't be forced (a null result), so a single failure
            /// doesn't stall the visit. Pets get the pet variant of the interaction.
            /// </summary>
            private void ReapNext()
            {
                while (mSoulsToReap.Count > 0)
                {
                    Sim soul = mSoulsToReap[0];
                    mSoulsToReap.RemoveAt(0);
                    if (soul.HasBeenDestroyed)
                    {
                        continue;
                    }
                    InteractionDefinition definition = soul.IsPet ? ReapPetSoul.PetSingleton : ReapSoul.Singleton;
                    if (ForceSituationSpecificInteraction(soul, Parent.Worker, definition, null, OnReaped, OnReaped) != null)
                    {
                        return;
                    }
                }
                // A sim who dies while the reaper is here finds him assigned and makes no request, so he
                // waits DelayBeforeLeaving hours and takes any soul found then before he leaves.
                mAlarmHandle = AlarmManager.AddAlarm(GrimReaper.DelayBeforeLeaving, TimeUnit.Hours, TimeToLeave, "Grim Reaper waiting to leave", AlarmType.DeleteOnReset, Parent.Worker);
            }

            /// <summary>
            /// When the wait ends, a rescan that finds new dead restarts the reaping. ReapNext then
            /// sets a fresh alarm once those souls are done, so the reaper leaves only after a wait
            /// in which no new dead turn up.
            /// </summary>
            private void TimeToLeave()
            {
                FindSouls();
                if (mSoulsToReap.Count > 0)
                {
                    ReapNext();
                    return;
                }
                Parent.SetState(new LeaveLot<GrimReaperSituation>(Parent));
            }

            /// <summary>
            /// Serves as both the success and the failure callback, so the chain moves to the next
            /// soul however the last reap ended.
            /// </summary>
            private void OnReaped(Sim reaper, float x)
            {
                ReapNext();
            }

            /// <summary>
            /// Removing the alarm keeps TimeToLeave from firing after this state is gone.
            /// </summary>
            protected override void CleanUp()
            {
                AlarmManager.RemoveAlarm(mAlarmHandle);
                base.CleanUp();
            }
        }

        /// <summary>
        /// Reaps one dead sim. Its Run needs the reaper in range and then makes the death final.
        /// </summary>
        public class ReapSoul : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                // The reaper must get within 1.5 meters of the body, or the reap fails and the
                // callback moves to the next soul.
                if (!Actor.RouteToObjectRadius(Target, 1.5f))
                {
                    return false;
                }
                // Description, household and position are read now because the Target sim is
                // destroyed at the end and the later steps still need them.
                SimDescription soul = Target.SimDescription;
                Household household = soul.Household;
                Vector3 position = Target.Position;
                // Marks the soul's current interaction to exit, which ends the dying sequence that
                // is still running.
                Target.AddExitReason(ExitReason.HigherPriorityNext);
                // The soul is taken, so the death is final: the dying sim's KillSim, ended by the destroy below, must not
                // bring it back to life (no death style) while its grave is made.
                Urnstone.KillSim killSim = Target.CurrentInteraction as Urnstone.KillSim;
                if (killSim != null)
                {
                    killSim.CancelDeath = false;
                }
                // Drops any other queued copies of this reap from the soul's queue.
                Target.RemoveInteractionByType(InteractionDefinition);
                // What else the soul has queued (a bitten sim's turning, queued as its bite ended in the death) ends now,
                // while the soul still belongs to its household, which those interactions' cleanup reaches.
                Target.InteractionQueue.CancelAllInteractions();
                // The grave goes where the body lay, not at the reaper's position.
                Urnstone grave = Urnstone.CreateGrave(soul, true, false);
                if (grave != null)
                {
                    grave.SetPosition(position);
                    grave.AddToWorld();
                }
                // The soul leaves its household before FinalizeSimDeath runs, so the finalizing
                // step sees a household without the soul. A sim with no household skips this step.
                if (household != null)
                {
                    household.Remove(soul);
                }
                Urnstone.FinalizeSimDeath(soul, household);
                // The check avoids destroying a sim that an earlier step has already destroyed.
                if (!Target.HasBeenDestroyed)
                {
                    Target.Destroy();
                }
                return true;
            }

            private sealed class Definition : InteractionDefinition<Sim, Sim, ReapSoul>
            {
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString(actor.IsFemale, "Gameplay/Actors/Sim/ReapSoul:InteractionName");
                }

                /// <summary>
                /// Only a sim working for the GrimReaper service can reap, and only a sim that is
                /// already dead.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return a.Service is GrimReaper && target.SimDescription.IsDead;
                }
            }
        }

        /// <summary>
        /// Uses the same Run as ReapSoul but has its own definition and name, so pets are reaped
        /// the same way under a pet label.
        /// </summary>
        public class ReapPetSoul : ReapSoul
        {
            public static readonly InteractionDefinition PetSingleton = new PetDefinition();

            private sealed class PetDefinition : InteractionDefinition<Sim, Sim, ReapPetSoul>
            {
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString(actor.IsFemale, "Gameplay/Actors/Sim/ReapPetSoul:InteractionName");
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    // Adds the requirement that the target is a pet.
                    return a.Service is GrimReaper && target.IsPet && target.SimDescription.IsDead;
                }
            }
        }

        public GrimReaperSituation()
        {
        }

        /// <summary>
        /// The reaper's motives are maxed and all decay is frozen, and meta autonomy is turned off,
        /// so needs don't pull him away during the visit. The visit starts by routing to the lot,
        /// with ReapSouls as the state that follows arrival.
        /// </summary>
        public GrimReaperSituation(Service service, Lot lot, Sim worker, int cost)
            : base(service, lot, worker, cost)
        {
            worker.AssignRole(this);
            Worker.Autonomy.Motives.MaxEverything();
            Worker.Autonomy.Motives.FreezeDecayEverythingExcept();
            Worker.Autonomy.AllowedToRunMetaAutonomy = false;
            SetState(new RouteToLot<GrimReaperSituation, ReapSouls>(this));
        }

        /// <summary>
        /// True when the sim belongs to the active household or stands on the active lot. For
        /// example, a visiting townie who dies on the active lot counts, but the same townie dying
        /// on an unloaded lot doesn't. A null sim gives false.
        /// </summary>
        public static bool ShouldDoDeathEvent(Sim sim)
        {
            return sim != null && ((sim.Household != null && sim.Household.IsActive) || (sim.LotCurrent != null && sim.LotCurrent == LotManager.ActiveLot));
        }

        /// <summary>
        /// Sorts the members of a sim household into caretakers and dependents. Caretakers are
        /// teens and older who are alive or playable ghosts. Dependents are children and younger,
        /// or pets. With dependents and no caretaker, a household that has no home lot is disposed;
        /// otherwise the child-abuse social worker is requested. If there are caretakers but none
        /// is home while a child is, a babysitter is requested instead. For example, a living adult
        /// at work and a toddler at home leads to a babysitter, while the same adult away from home
        /// with only a pet at home leads to nothing.
        /// </summary>
        public static void CheckForAbandonedChildren(Household household)
        {
            if (household == null || household.IsPetHousehold)
            {
                return;
            }
            bool caretaker = false;
            bool dependents = false;
            bool caretakerAtHome = false;
            bool childAtHome = false;
            foreach (SimDescription member in household.AllSimDescriptions)
            {
                Sim sim = member.CreatedSim;
                bool atHome = sim != null && sim.LotCurrent == sim.LotHome;
                if (member.IsPet)
                {
                    dependents = true;
                }
                else if (member.ChildOrBelow)
                {
                    dependents = true;
                    childAtHome |= atHome;
                }
                else if (member.TeenOrAbove && (!member.IsDead || member.IsPlayableGhost))
                {
                    caretaker = true;
                    caretakerAtHome |= atHome;
                }
            }
            if (!caretaker && dependents)
            {
                if (household.LotHome == null)
                {
                    household.Dispose();
                }
                else if (SocialWorkerChildAbuse.Instance != null)
                {
                    SocialWorkerChildAbuse.Instance.MakeServiceRequest(household.LotHome, true, ObjectGuid.InvalidObjectGuid);
                }
            }
            else if (!caretakerAtHome && childAtHome && Babysitter.Instance != null && household.LotHome != null)
            {
                Babysitter.Instance.MakeServiceRequest(household.LotHome, true, ObjectGuid.InvalidObjectGuid, true);
            }
        }

        protected override void CleanUp()
        {
            // The lot is read before base.CleanUp runs, so the check below still has it.
            Lot lot = Lot;
            base.CleanUp();
            // A sim who died while the reaper was leaving found him assigned and made no request.
            if (lot != null && lot.DoesSimExist(sim => sim.SimDescription.IsDead && !sim.HasBeenDestroyed))
            {
                GrimReaper.Instance.MakeServiceRequest(lot, true, ObjectGuid.InvalidObjectGuid);
            }
        }

        /// <summary>
        /// The frozen, maxed motives are restored and the sim is unlinked from the service before
        /// the situation exits.
        /// </summary>
        public override void EndService()
        {
            RestoreMotives();
            Worker.Service = null;
            Exit();
        }
    }
}
