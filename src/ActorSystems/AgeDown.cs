/*
 * Turns an eligible sim back into a young adult, or into an adult for pets, through a queued
 * interaction. Execute checks the sim and queues an AgeDown at aging priority. Run waits until no
 * other sim holds the static ActiveAgingInteraction flag, then claims it and blocks saving for
 * selectable sims. It then hands off to RunNonPersistable. That method animates the sim and builds
 * the new model with a SimBuilderTask. It then swaps the rig, sets the age and rebuilds motives.
 * Cleanup releases the state machine, builder, save lock and flag on every exit path.
 */
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;

namespace Sims3.Gameplay.ActorSystems
{
    public sealed class AgeDown : Interaction<Sim, Sim>
    {
        /// <summary>
        /// Captured in Run before anything changes; it later picks the sound sting, decides whether
        /// a pet's model is swapped, and triggers the dye and cane reset for elders.
        /// </summary>
        public CASAgeGenderFlags OriginalAge;
        public CASAgeGenderFlags NewAge;
        /// <summary>
        /// Invoked only after a successful run, never on an abort.
        /// </summary>
        public VoidEventHandler CallbackOnCompletion;
        public SimOutfit OriginalSimOutfit;

        private SimBuilderTask mBuilder;

        /// <summary>
        /// True only while this instance owns the static flag. An interaction that gave up while
        /// waiting therefore cannot clear another sim's hold in Cleanup.
        /// </summary>
        private bool mHoldsAgingFlag;

        /// <summary>
        /// Every wait in this class ends early only when a higher-priority interaction is next in
        /// the queue.
        /// </summary>
        private readonly ExitReason AgingExitReasons = ExitReason.HigherPriorityNext;

        public static readonly InteractionDefinition Singleton = new Definition();

        private sealed class Definition : InteractionDefinition<Sim, Sim, AgeDown>
        {
            /// <summary>
            /// Rejects pregnant sims and sims with a transform buff; Execute repeats both checks
            /// before queueing.
            /// </summary>
            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (a.SimDescription.IsPregnant)
                {
                    return false;
                }
                if (a.BuffManager.HasTransformBuff())
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Used in RunNonPersistable to send bystanders in front of the actor away before the
        /// camera focuses.
        /// </summary>
        [Tunable, TunableComment("The minimum distance a sim will move away from the sim who's having a birthday")]
        public static float kMinDistanceToMoveAwayFromBirthdaySim = 1.5f;
        [Tunable, TunableComment("The maximum distance a sim will move away from the sim who's having a birthday")]
        public static float kMaxDistanceToMoveAwayFromBirthdaySim = 4f;

        /// <summary>
        /// Adult and young adult originals share the same sting; other ages get none.
        /// </summary>
        public const string kElderToYoungAdultAgeDownSound = "sting_ageregress_e_h";
        public const string kAdultToYoungAdultAgeDownSound = "sting_ageregress_a_h";
        public const string kYoungAdultToYoungAdultAgeDownSound = "sting_ageregress_a_h";

        /// <summary>
        /// Static, so only one aging interaction across all sims proceeds at a time.
        /// </summary>
        internal static bool ActiveAgingInteraction = false;

        /// <summary>
        /// Always passes; eligibility is enforced by Definition.Test and Execute instead.
        /// </summary>
        public override bool Test()
        {
            return true;
        }

        /// <summary>
        /// Clearing SwapPending keeps the builder from staying flagged for a swap when the
        /// interaction ends early.
        /// </summary>
        public override void Cleanup()
        {
            if (mCurrentStateMachine != null)
            {
                mCurrentStateMachine.Dispose();
                mCurrentStateMachine = null;
            }

            if (mBuilder != null)
            {
                mBuilder.SwapPending = false;
                mBuilder = null;
            }

            // Runs on every cleanup, including when Run never reached DisableSave.
            Gameflow.Singleton.EnableSave(this);

            if (mHoldsAgingFlag)
            {
                ActiveAgingInteraction = false;
                mHoldsAgingFlag = false;
            }

            base.Cleanup();
        }

        protected override bool Run()
        {
            // Any privacy situation in the actor's room aborts before age, outfit or flag are
            // touched.
            if (!CheckForPrivacy())
            {
                return false;
            }

            OriginalAge = Actor.SimDescription.Age;
            OriginalSimOutfit = Actor.CurrentOutfit;
            Actor.SimDescription.AgingState.mOriginalOutfitKey = OriginalSimOutfit.Key;

            // Polls in default-time slices while another sim ages. A higher-priority arrival exits
            // here before the flag is claimed, so Cleanup leaves it alone.
            while (ActiveAgingInteraction)
            {
                if (Actor.WaitForExitReason(Sim.kWaitForExitReasonDefaultTime, AgingExitReasons))
                {
                    StandardExit(false);
                    return false;
                }
            }

            if (Actor.IsSelectable)
            {
                Gameflow.Singleton.DisableSave(this, AgingManager.sLocalizationKey + ":SaveDisableReason");
            }

            // The flag is claimed only after the wait loop, paired with mHoldsAgingFlag so Cleanup
            // releases exactly this hold.
            ActiveAgingInteraction = true;
            mHoldsAgingFlag = true;

            // Success, callback and notification all depend on this result; a false return skips
            // them.
            bool succeeded = RunNonPersistable();

            if (succeeded)
            {
                // When the actor is still the selected sim, selection is forced again after the
                // model swap.
                if (PlumbBob.SelectedActor == Actor)
                {
                    PlumbBob.ForceSelectActor(Actor);
                }

                if (CallbackOnCompletion != null)
                {
                    CallbackOnCompletion();
                }

                string str = Actor.IsPet ? "Gameplay/Objects/HobbiesSkills/YoungAgainPetPotion:AgeDownPetTNS" : "Gameplay/Objects/HobbiesSkills/YoungAgainPotion:AgeDownTNS";
                Actor.ShowTNSIfSelectable(Localization.LocalizeGenderString(str, Actor, Actor), StyledNotification.NotificationStyle.kGameMessagePositive);
            }

            return succeeded;
        }

        private bool CheckForPrivacy()
        {
            List<PrivacySituation> roomPrivacySituations = Actor.LotCurrent.GetRoomPrivacySituations(Actor.RoomId);
            if (roomPrivacySituations != null && roomPrivacySituations.Count > 0)
            {
                return false;
            }
            return true;
        }

        [TaskSaveSafe(false)]
        private bool RunNonPersistable()
        {
            SimDescription simDescription = Actor.SimDescription;

            StandardEntry(false);

            simDescription.AgingState.AgeTransitionStarted(true);

            Household currentHouse = Actor.Household;

            // Bystander routing, selection, camera and wall changes happen only for the active
            // household.
            if ((currentHouse != null) && currentHouse.IsActive)
            {
                // Any other sim within 1 unit of the point one unit ahead of the actor routes
                // away, 1.5 to 4 units by default.
                foreach (Sim sim in Queries.GetObjects<Sim>(Actor.Position + Actor.ForwardVector, 1f))
                {
                    if (sim != Actor)
                    {
                        sim.RouteAway(kMinDistanceToMoveAwayFromBirthdaySim, kMaxDistanceToMoveAwayFromBirthdaySim, true);
                    }
                }

                PlumbBob.SelectActor(Actor);

                Camera.LerpParams per = AgingManager.AgeUpCameraLerp;
                Camera.FocusOnSim(Actor, per.Zoom, per.Pitch, per.Time, false, false);

                // Only one specific walls view mode is switched, and then the cutaway centers on
                // the actor.
                if (LotManager.GetWallsViewMode() == 300)
                {
                    LotManager.SetWallsViewMode(302);
                    World.SetWallCutawayFocusPos(Actor.Position);
                }
            }

            simDescription.RemoveSpecialOutfit("Growing Hair");
            EnterStateMachine("AgeReversal", "Enter", "x");
            AnimateSim("Cheer");

            // Taken before the builder wait so that wait counts toward the minimum cheer time
            // below.
            float elapsedTimeInMinutes = SimClock.ElapsedTime(TimeUnit.Minutes);

            if (simDescription.AgingState == null)
            {
                return false;
            }

            // Without a builder, the method exits this interaction and queues a fresh AgeDown
            // through Execute without the original callback.
            mBuilder = simDescription.AgingState.StartSimBuilderTask(true);
            if (mBuilder == null)
            {
                StandardExit(false);

                Execute(Actor.SimDescription, null);

                return false;
            }

            mBuilder.SwapPending = true;

            int i;

            // Waits at most kOutfitBuilderWaitMinutes slices, leaving early once the builder
            // reports Done.
            for (i = AgingManager.kOutfitBuilderWaitMinutes; i > 0; i--)
            {
                if (mBuilder == null)
                {
                    StandardExit(false);

                    Execute(Actor.SimDescription, null);

                    return false;
                }

                if (mBuilder.Done)
                {
                    break;
                }

                if (Actor.WaitForExitReason(Sim.kWaitForExitReasonDefaultTime, AgingExitReasons))
                {
                    StandardExit(false);
                    return false;
                }
            }

            // Covers a timeout as well as a failed build; the age has not been changed yet.
            if ((!mBuilder.Done) || mBuilder.Failed)
            {
                StandardExit(false);
                return false;
            }

            float elapsedTime = SimClock.ElapsedTimeInMinutes(ref elapsedTimeInMinutes);

            float minimumCheerTime = simDescription.IsPet ? AgingManager.PetYoungAgainMinimumCheerTime : AgingManager.AgeUpMinimumCheerTime;

            // Pads the cheer animation: with a minimum of 5 and 2 already elapsed, it waits 3
            // more.
            if (elapsedTime < minimumCheerTime)
            {
                if (Actor.WaitForExitReason(minimumCheerTime - elapsedTime, AgingExitReasons))
                {
                    StandardExit(false);
                    return false;
                }
            }

            AddOneShotScriptEventHandler(0, PlayAgeDownSting);
            AnimateSim("Part 1");
            // Non-pets always get a new model; pets only when they started as elders, since a
            // pet's target age is Adult.
            if (!Actor.IsPet || OriginalAge == CASAgeGenderFlags.Elder)
            {
                SwapModel(null, null);
            }
            // The age is set after the rig swap. Motives are then rebuilt with their old values
            // and queued interactions are cancelled. Finally the actor is re-bound to the state
            // machine's x slot.
            simDescription.Age = NewAge;
            RecreateAllMotivesPreservingValues();
            FixupBuffsOnAging();
            Actor.InteractionQueue.CancelAllInteractions();
            Actor.ResetSacsDefaultParameters();
            SetActor("x", Actor);
            simDescription.UpdateBodyShape(0f, Actor.ObjectId);
            AnimateSim("Part 2");
            AnimateSimNoYield("Idle");

            Simulator.Sleep(45);

            simDescription.AgingState.AgeTransitionCompleted(mCurrentStateMachine, true, true);

            AgingManager.Singleton.CancelAgingAlarmsForSim(Actor);

            AnimateSim("Exit");

            // Elders lose dye on the first four hair and facial hair colors plus eyebrow and body
            // hair. Each value is read, changed and written back through its property. A held cane
            // is also turned off.
            if (OriginalAge == CASAgeGenderFlags.Elder)
            {
                GeneticColor[] hairColors = simDescription.HairColors;
                GeneticColor[] facialHairColors = simDescription.FacialHairColors;
                for (int j = 0; j < 4; j++)
                {
                    hairColors[j].UseDye = false;
                    facialHairColors[j].UseDye = false;
                }
                simDescription.HairColors = hairColors;
                simDescription.FacialHairColors = facialHairColors;
                GeneticColor eyebrow = simDescription.EyebrowColor;
                eyebrow.UseDye = false;
                simDescription.EyebrowColor = eyebrow;
                GeneticColor bodyhair = simDescription.BodyHairColor;
                bodyhair.UseDye = false;
                simDescription.BodyHairColor = bodyhair;

                Cane cane = Actor.GetActiveCane();
                if (cane != null)
                {
                    cane.UsingCane = false;
                }
            }

            StandardExit(false);
            return true;
        }

        private void FixupBuffsOnAging()
        {
        }

        /// <summary>
        /// Ages other than elder, adult and young adult return without playing anything.
        /// </summary>
        private void PlayAgeDownSting(StateMachineClient smc, IEvent evt)
        {
            string ageDownSound = null;
            switch (OriginalAge)
            {
                case CASAgeGenderFlags.Elder:
                    ageDownSound = kElderToYoungAdultAgeDownSound;
                    break;

                case CASAgeGenderFlags.Adult:
                    ageDownSound = kAdultToYoungAdultAgeDownSound;
                    break;

                case CASAgeGenderFlags.YoungAdult:
                    ageDownSound = kYoungAdultToYoungAdultAgeDownSound;
                    break;

                default:
                    return;
            }

            Actor.Play3dStingIfSelectable(ageDownSound);
        }

        /// <summary>
        /// Snapshots each motive's value by commodity, recreates the motive set for the new age,
        /// then writes the old values back.
        /// </summary>
        private void RecreateAllMotivesPreservingValues()
        {
            Dictionary<CommodityKind, float> values = new Dictionary<CommodityKind, float>();

            foreach (Motive motive in Actor.Motives.AllMotives)
            {
                values[motive.Commodity] = motive.Value;
            }

            Actor.Autonomy.RecreateAllMotives();

            foreach (KeyValuePair<CommodityKind, float> keyValuePair in values)
            {
                Actor.Motives.SetValue(keyValuePair.Key, keyValuePair.Value);
            }
        }

        /// <summary>
        /// The rig key combines NewAge with the builder's gender and species. The old outfit is
        /// then uncached if valid, or has its large thumbnail invalidated if only its key remains.
        /// Nulling it means the outfit is handled at most once.
        /// </summary>
        private void SwapModel(StateMachineClient smc, IEvent evt)
        {
            AnimationUtil.SetRig(Actor, CASUtils.GetRigKeyForAgeGenderSpecies(NewAge | mBuilder.SimBuilder.Gender | mBuilder.SimBuilder.Species));
            Actor.SimDescription.AgingState.SimBuilderTask.SwapModel();
            Actor.MoodManager.TriggerMoodChanged();

            if (OriginalSimOutfit != null)
            {
                if (OriginalSimOutfit.IsValid)
                {
                    SimDescription.SafeUncacheOutfit(OriginalSimOutfit);
                }
                else if (OriginalSimOutfit.Key != ResourceKey.kInvalidResourceKey)
                {
                    ThumbnailKey key = new ThumbnailKey(OriginalSimOutfit.Key, ThumbnailSize.Large);
                    ThumbnailManager.InvalidateThumbnail(key);
                }
                OriginalSimOutfit = null;
            }
        }

        private void ShowModel(StateMachineClient smc, IEvent evt)
        {
            Actor.SetHiddenFlags(HiddenFlags.None);
        }

        /// <summary>
        /// Silently does nothing for pregnant sims, sims without an instantiated Sim, or sims with
        /// a transform buff.
        /// </summary>
        public static void Execute(SimDescription simDescription, VoidEventHandler callbackOnCompletion)
        {
            Sim createdSim = simDescription.CreatedSim;
            if (simDescription.IsPregnant || (createdSim == null))
            {
                return;
            }
            if ((createdSim != null) && (createdSim.BuffManager != null) && createdSim.BuffManager.HasTransformBuff())
            {
                return;
            }

            InteractionPriority priority = new InteractionPriority(InteractionPriorityLevel.Aging);

            AgeDown interaction = Singleton.CreateInstance(createdSim, createdSim, priority, 
                                                           false, false) as AgeDown;
            // Pets regress to adult, every other sim to young adult.
            interaction.NewAge = simDescription.IsPet ? CASAgeGenderFlags.Adult : CASAgeGenderFlags.YoungAdult;
            interaction.CallbackOnCompletion = callbackOnCompletion;
            createdSim.InteractionQueue.Add(interaction);
            createdSim.ObjectStateChanged();
        }
    }
}
