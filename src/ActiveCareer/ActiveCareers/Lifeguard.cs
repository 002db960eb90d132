/*
 * Runs a lifeguard career: the career object counts rescues, keeps a rescue outfit that matches
 * the career level, and creates a BeachSurvey job for each shift on a beach lot. The job's
 * repeating alarm picks a random pending task and a random eligible Sim on the lot, then pushes a
 * PanicAttack (drowning) or a FakeInjury on that Sim and links it back to the job and the
 * lifeguard. Victims register themselves with the job while they wait, and the lifeguard answers
 * with Rescue or GiveCPR. Each of these routes to the SimB slot of the victim's jig, links to the
 * victim's interaction and drives the victim's state machine as actor "x". After a drowning rescue
 * the victim is continued into RouteToShore, which passes the rescue tube on to a real FakeInjury,
 * while the lifeguard is continued into a scripted GiveCPR. GoHereLifeguardTone lets the player
 * change walk style during the Rescue route, and its slow-motion style makes nearby Sims react.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Island;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Objects.Misc;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.TuningValues;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
    #region CAREER

    /// <summary>
    /// Lifeguard Active Career Career. YEah!
    /// </summary>
    public class Lifeguard : ActiveCareer
    {
        /// <summary>
        /// Prefix for every string that LocalizeString looks up; the interaction names "Injury",
        /// "PanicAttack", "Rescue" and "giveCPR" are entries under it.
        /// </summary>
        const string kLocalizationKey = "Gameplay/ActiveCareer/ActiveCareers/Lifeguard";
        /// <summary>
        /// Query radius around the lifeguard's position used by PlayLifeguardRunReactions; every
        /// other Sim inside it plays one reaction per callback.
        /// </summary>
        [TunableComment("Radius for max distance for sims to react to the lifeguard running in slow motion mode.  Float  GPE default 10.0f")]
        [Tunable]
        public static float kSlowMoReactRadius = 10.0f;
        /// <summary>
        /// Passed as the interval to AddTravellingEventCallback when the LifeguardRun tone begins,
        /// so a smaller value makes bystanders react more often during the route.
        /// </summary>
        [TunableComment("Time in ??? when the lifeguard route should check if sims should react to him running in slow motion.  Float  GPE default 10.0f which is approximately every 8 sim minutes")]
        [Tunable]
        public static float kSlowMoReactionTimeToCheck = 10.0f;
        /// <summary>
        /// GoHereLifeguardTone.Test compares the lifeguard's CareerLevel against this with &gt;=;
        /// below it the LifeguardRun tone fails its test.
        /// </summary>
        [TunableComment("Lifeguard required level to allow slow motion run to be avaliable.  Float  GPE default 8")]
        [Tunable]
        public static int kSlowMoLevelRequired = 8;
        /// <summary>
        /// Each bystander draws one entry at random on its own, so Sims in the same crowd can react
        /// differently.
        /// </summary>
        [TunableComment("Possible reaction types for sims to react when lifeguard is running in slow motion")]
        [Tunable]
        public static ReactionTypes[] kSlowMoReactionTypes = new ReactionTypes[] { ReactionTypes.Cheer, ReactionTypes.Awe, ReactionTypes.Giggle };
        [Tunable]
        [TunableComment("Lifeguard required level unlock custom beach towel and umbrella.  Float  GPE default 5")]
        public static int kCustomLevelForTowel = 5;
        /// <summary>
        /// IncrementNumRescues checks this with &gt;=, so with 5 the fifth rescue attempts the
        /// discovery, and every later rescue tries again.
        /// </summary>
        [TunableComment("Number of rescues required by the Lifeguard in order to unlock The Cay To the City uncharted island. Integer.")]
        [Tunable]
        public static int kNumRescuesToUnlockUnchartedIsland = 5;
        [TunableComment("Lifeguard required level unlock Demonstrate Mouth to Mouth.  Float  GPE default 7")]
        [Tunable]
        public static int kCustomLevelForM2M = 7;
        /// <summary>
        /// ShouldUseRescueSwimWade returns true only for Lifeguard Sims at or above this level.
        /// </summary>
        [TunableComment("Lifeguard required level unlock lifeguardswim.  Float  GPE default 5")]
        [Tunable]
        public static int kCustomLevelForLifeguardSwim = 5;
        /// <summary>
        /// Kept squared so PanicAttack can compare it directly with GetDistanceToObjectSquared; 20
        /// * 20 = 400, so a lifeguard 15 away (225) is close enough and one 25 away (625) is not.
        /// </summary>
        [Tunable]
        [TunableComment("Square of the maximum distance a lifeguard can be for a panicing sim to complain")]
        public static float kMaxDistanceToComplainSquared = 20 * 20;

        /// <summary>
        /// GetRescueOutfitKey tests this tier before kRescueOutfit2Level. With the defaults, levels
        /// 1–3 get outfit 01, levels 4–6 get 02, and level 7 and up get 03.
        /// </summary>
        [TunableComment("Level for outfit 3 GPE default 7")]
        [Tunable]
        public static int kRescueOutfit3Level = 7;
        [Tunable]
        [TunableComment("Level for outfit 2 GPE default 4")]
        public static int kRescueOutfit2Level = 4;

        /// <summary>
        /// How long GiveCPR has the lifeguard wander when the target is not yet in FakeInjury,
        /// before it starts polling.
        /// </summary>
        const float sRouteDelayTime = 3f;

        /// <summary>
        /// Property key under which ExportContent writes mNumRescues and ImportContent reads it
        /// back; both must use the same key.
        /// </summary>
        const uint kHashNumRescues = 0x36734DD7;

        /// <summary>
        /// Rescue count for this career. It grows in IncrementNumRescues and is persisted through
        /// ExportContent and ImportContent.
        /// </summary>
        int mNumRescues;

        /// <summary>
        /// Builds the key as prefix + ":" + name; for example, "Rescue" becomes kLocalizationKey +
        /// ":Rescue". isFemale selects the gendered text.
        /// </summary>
        static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, kLocalizationKey + ":" + name, parameters);
        }

        public Lifeguard()
        { }

        public Lifeguard(OccupationNames guid)
            : base(guid)
        {
        }

        /// <summary>
        /// Every job this career creates is a BeachSurvey. Its constructor starts the event alarm
        /// and, when the Sim is already on the job lot, sets up tasks at once.
        /// </summary>
        protected override Job CreateJob(JobCreationSpec spec)
        {
            return new BeachSurvey(spec);
        }

        /// <summary>
        /// Returns whether the conditions for receiving this career are currently met for
        /// any of the Sims in the household.
        /// </summary>
        /// <returns></returns>
        public override bool IsActiveCareerAvailable()
        {
            //Need a commercial lot to do this career
            if (LotManager.GetCommercialLots(CommercialLotSubType.kLifeguard_Beach) == null)
            {
                return false;
            }

            //return just the normal availability.
            return true;
        }

        /// <summary>
        /// Checks whether or not a given Sim can accept a career if offered.
        /// </summary>
        /// <param name="simGuid">The guid of the Sim in question.</param>
        /// <param name="greyedOutTooltipCallback">Function that returns the tooltip (or possibly null) if the career can't be accepted.</param>
        /// <returns>True if the Sim can take the career, false otherwise.</returns>
        public override bool CanAcceptCareer(ObjectGuid simGuid, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            // When no Sim object exists for the guid, the exclusions below are skipped and only
            // the base rules decide.
            Sim actor = GameObject.GetObject<Sim>(simGuid);
            if (actor != null)
            {
                // SimBots and mummies are refused before the base checks run.
                if (actor.IsSimBot || actor.SimDescription.IsMummy)
                {
                    return false;
                }
            }

            return base.CanAcceptCareer(simGuid, ref greyedOutTooltipCallback);
        }

        /// <summary>
        /// Gives the owner a lasting "Lifeguard Career" conversation topic.
        /// </summary>
        public override void AddUnforgettableActiveTopics()
        {
            ActiveTopic.AddToSim(OwnerSim, "Lifeguard Career");
        }

        /// <summary>
        /// Rejects a missing job id, a null lot and the world lot; any other lot qualifies unless
        /// it is a pool deck.
        /// </summary>
        protected override bool IsJobValidForCreation(JobId jobId, Lot lot)
        {
            if (jobId == JobId.None || lot == null || lot.IsWorldLot)
                return false;

            // Do not generate a job for lots that are pool decks.
            if (lot.CommercialLotSubType == CommercialLotSubType.kWork_PoolDeck)
                return false;

            return true;
        }

        /// <summary>
        /// Reports that no household member has a job on any candidate lot, whatever household and
        /// lot are passed.
        /// </summary>
        protected override bool AnySimInHouseholdHasJobOnLot(Household household, Lot candidateLot)
        {
            return false;
        }

        /// <summary>
        /// After the base handling, makes sure a newly selectable owner has the rescue outfit for
        /// their current level. It is created only when the key is not already filed under
        /// ActiveCareer.
        /// </summary>
        public override void OnOwnerBecameSelectable()
        {
            base.OnOwnerBecameSelectable();
            SimDescription desc = OwnerDescription;

            ResourceKey key = GetRescueOutfitKey(desc);
            int outfit = 0;
            // Only the returned category matters here; the outfit index is discarded.
            OutfitCategories oc = desc.GetOutfitCategoryFromResKey(key, out outfit);

            if (oc != OutfitCategories.ActiveCareer)
            {
                OutfitUtils.CreateOutfitForSim(desc, key,OutfitCategories.ActiveCareer, true);
            }
        }

        /// <summary>
        /// A new job replaces any ActiveCareer outfits with the level-appropriate rescue outfit.
        /// </summary>
        public override void SetAttributesForNewJob(CareerLocation location, ulong lotId, bool bRequestFromCharacterImport)
        {
            base.SetAttributesForNewJob(location, lotId, bRequestFromCharacterImport);

            AddToRescueOutfit(OwnerDescription);
        }       

        /// <summary>
        /// Adds the rescue outfit only for a selectable owner who has no ActiveCareer outfit at
        /// all; an existing one is left untouched.
        /// </summary>
        public override void EnsureSimHasOccupationOutfit()
        {
            base.EnsureSimHasOccupationOutfit();

            SimDescription desc = OwnerDescription;
            if (IsOwnerSelectable() && desc.GetOutfitCount(OutfitCategories.ActiveCareer) == 0)
            {
                AddToRescueOutfit(OwnerDescription);
            }
        }

        /// <summary>
        /// Quitting or being fired clears every ActiveCareer outfit, so the next career starts
        /// without the rescue outfit.
        /// </summary>
        protected override void LeaveJobNow(Career.LeaveJobReason reason)
        {
            base.LeaveJobNow(reason);
            OwnerDescription.RemoveOutfits(OutfitCategories.ActiveCareer, true);
        }

        /// <summary>
        /// Swaps the rescue outfit when a level-up crosses a tier. For example, at level 4 the key
        /// moves from 01 to 02; 02 is not yet filed under ActiveCareer, so the old outfit is
        /// removed and 02 is created. At level 5 the key is still 02, is found under ActiveCareer,
        /// and nothing changes.
        /// </summary>
        protected override void OnLevelUp()
        {
            base.OnLevelUp();
            if (IsOwnerSelectable())
            {
                SimDescription desc = OwnerDescription;

                //Remove first outfit.
                ResourceKey key = GetRescueOutfitKey(desc);
                // An invalid key means the owner's occupation is not Lifeguard, so the outfits are
                // left alone.
                if (key == ResourceKey.kInvalidResourceKey)
                    return;
                int outfit = 0;
                switch(OwnerDescription.GetOutfitCategoryFromResKey(key,out outfit))
                {
                    case OutfitCategories.ActiveCareer:
                        return;
                    default:
                        break;
                }

                desc.RemoveOutfits(OutfitCategories.ActiveCareer, true);
                //Add second outfit
                OutfitUtils.CreateOutfitForSim(desc, key, OutfitCategories.ActiveCareer, true);
            }
        }

        /// <summary>
        /// Called once per completed drowning rescue (Rescue.Run) and once per answered fake injury
        /// (FakeInjury.Run).
        /// </summary>
        public void IncrementNumRescues()
        {
            mNumRescues++;

            // When a modal dialog cannot start, the count still rises; because the test is >=, the
            // discovery is simply tried again on the next rescue.
            if (mNumRescues >= kNumRescuesToUnlockUnchartedIsland && UIUtils.IsOkayToStartModalDialog())
            {

                // The dialog appears only when DiscoverByType reports a discovery for the owner's
                // Sim.
                if (UnchartedIslandMarker.DiscoverByType(OwnerDescription.CreatedSim, UnchartedIslandMarker.DiscoveryType.CayToTheCity))
                {
                    string Headline = Localization.LocalizeString("Ui/Caption/CayToTheCityDialog:CayToTheCityTitle");
                    string Description = Localization.LocalizeString("Ui/Caption/CayToTheCityDialog:CayToTheCityText");
                    SimpleMessageDialog.Show(Headline, Description);
                }
            }
        }

        /// <summary>
        /// Writes the rescue count under its own key before the base career data.
        /// </summary>
        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            writer.WriteInt32(kHashNumRescues, mNumRescues);

            return base.ExportContent(resKeyTable, objIdTable, writer);
        }

        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            // Data without the key loads a count of 0.
            reader.ReadInt32(kHashNumRescues, out mNumRescues, 0);

            return base.ImportContent(resKeyTable, objIdTable, reader);
        }

        /// <summary>
        /// Travelling-event handler for the slow-motion run. Each Sim within kSlowMoReactRadius,
        /// except the runner, plays a random reaction aimed at the runner, at UserDirected priority
        /// and Immediate speed.
        /// </summary>
        public static void PlayLifeguardRunReactions(Sim Actor)
        {
            foreach (Sim s in Queries.GetObjects<Sim>(Actor.Position, kSlowMoReactRadius))
            {
                if (Actor == s)
                {
                    continue;
                }

                ReactionTypes r = RandomUtil.GetRandomObjectFromList<ReactionTypes>(kSlowMoReactionTypes);
                
                s.PlayReaction(r, new InteractionPriority(InteractionPriorityLevel.UserDirected), Actor, ThoughtBalloonAxis.kLike, ReactionSpeed.Immediate);
            }
        }

        /// <summary>
        /// Builds the outfit name as "activeCareer_" + gender letter + tier suffix. For example, a
        /// female at level 5 with default tuning gets "activeCareer_fa_Lifeguard02_Rescue". Any
        /// gender other than Male uses "f".
        /// </summary>
        internal static ResourceKey GetRescueOutfitKey(SimDescription simDesc)
        {
            Occupation work = simDesc.Occupation;

            // Non-lifeguards and Sims without an occupation get kInvalidResourceKey; OnLevelUp
            // relies on this to bail out.
            if (work == null || work.mCareerGuid != OccupationNames.Lifeguard)
            {
                return ResourceKey.kInvalidResourceKey;
            }

            string outfitKeyName = "activeCareer_";
            // Gender
            if (simDesc.Gender == CASAgeGenderFlags.Male)
            {
                outfitKeyName += "m";
            }
            else
            {
                outfitKeyName += "f";
            }

            int level = work.Level;

            if (level >= kRescueOutfit3Level)
            {
                outfitKeyName += "a_Lifeguard03_Rescue";
            }
            else if (level >= kRescueOutfit2Level)
            {
                outfitKeyName += "a_Lifeguard02_Rescue";
            }
            else
            {
                outfitKeyName += "a_Lifeguard01_Rescue"; 
            }

            // The name is resolved as an outfit key belonging to ProductVersion.EP10 content.
            return ResourceKey.CreateOutfitKeyFromProductVersion(outfitKeyName, ProductVersion.EP10);
        }

        /// <summary>
        /// Removes all ActiveCareer outfits first, so the rescue outfit created next is the only
        /// one in that category.
        /// </summary>
        private static void AddToRescueOutfit(SimDescription simDesc)
        {
            ResourceKey key = GetRescueOutfitKey(simDesc);

            simDesc.RemoveOutfits(OutfitCategories.ActiveCareer, true); //Kill first outfit
            
            OutfitUtils.CreateOutfitForSim(simDesc, key, OutfitCategories.ActiveCareer,OutfitCategories.Everyday, true);
        }

        /// <summary>
        /// A null occupation, a non-Lifeguard career or a level below kCustomLevelForLifeguardSwim
        /// all give false.
        /// </summary>
        public static bool ShouldUseRescueSwimWade(Sim sim)
        {
            return (sim.Occupation != null && sim.Occupation.mCareerGuid == OccupationNames.Lifeguard && sim.Occupation.Level >= kCustomLevelForLifeguardSwim);
        }

        #region Job
        //Only the beach survey job is used
        public class BeachSurvey : Job
        {
            /// <summary>
            /// Interval in minutes between calls to CheckLifeguardEvents once the alarm is running.
            /// </summary>
            [Tunable]
            [TunableComment("Time for the repeating alarm to trigger a lifeguard event during a job.")]
            static float kLifeguardEventRepeat = 15f;

            /// <summary>
            /// Delay in minutes before the first CheckLifeguardEvents call after the job is
            /// constructed.
            /// </summary>
            [Tunable]
            [TunableComment("Time for the repeating alarm start triggering events when job is initialized.")]
            static float kLifeguardEventStart = 10f;

            /// <summary>
            /// Rolled with RandomChance at the start of each alarm tick; when the roll fails, that
            /// tick creates no event.
            /// </summary>
            [TunableComment("Probability of an event happening when event alarm gets called.  This is mostly for making events more random.")]
            [Tunable]
            static float kChanceOfEventHappening = 60f;

            /// <summary>
            /// Ids of victims currently waiting in a panic or injury loop. They are added by
            /// RegisterSimForRescue and removed by the interactions' Cleanup. GetSimToRescue picks
            /// from it, and IsValidSim skips these Sims.
            /// </summary>
            List<ulong> mSimsToHelp = null;
            List<ulong> mSimsPushed = null; //Sims in this List are Sims that are already helping someone (a rescue interaction pushed by the JOB was pushed on them).
            /// <summary>
            /// Handle of the repeating event alarm; RemoveAlarm resets it to kInvalidHandle after
            /// removing the alarm.
            /// </summary>
            AlarmHandle mEventTriggerAlarm = AlarmHandle.kInvalidHandle;
            /// <summary>
            /// Set by Cleanup. PanicAttack reads it after its swim, so a Sim still swimming when
            /// the shift ends does not start drowning.
            /// </summary>
            internal bool mFinished = false;

            private BeachSurvey()
            { }

            /// <summary>
            /// The alarm is persisted and owned by the lifeguard Sim. When the Sim is already on
            /// the job lot, location and tasks are set up here and the introduction notice is
            /// shown; if task setup fails, the job cleans itself up instead.
            /// </summary>
            public BeachSurvey(JobCreationSpec spec)
                : base(spec)
            {
                if (mEventTriggerAlarm == AlarmHandle.kInvalidHandle)
                {
                    mEventTriggerAlarm = AlarmManager.Global.AddAlarmRepeating(
                        kLifeguardEventStart, TimeUnit.Minutes,
                        CheckLifeguardEvents,
                        kLifeguardEventRepeat, TimeUnit.Minutes,
                        "Lifeguard - Check Beach Events", AlarmType.AlwaysPersisted, Actor);
                }

                if (Lot == Actor.LotCurrent)
                {
                    SetCurrentJobLocation();
                    if (!SetupTasks())
                    {
                        Cleanup();
                        return;
                    }
                    OnStartDisplayIntroductoryTns();
                }
            }

            /// <summary>
            /// Accepts every task id without preparing anything; events are driven by the alarm in
            /// CheckLifeguardEvents instead.
            /// </summary>
            protected override bool SetupTask(TaskId taskId)
            {
                return true;
            }

            /// <summary>
            /// No per-task resources exist, so there is nothing to release.
            /// </summary>
            protected override void CleanupTask(TaskId taskId)
            {
            }

            /// <summary>
            /// The timeout alarm has already fired, so its handle is only reset after Cleanup
            /// rather than removed.
            /// </summary>
            protected override void OnJobTimeout()
            {
                Cleanup();
                mTimeoutAlarmHandle = AlarmHandle.kInvalidHandle;
            }

            /// <summary>
            /// The handle check makes repeated calls harmless.
            /// </summary>
            private void RemoveAlarm()
            {
                if (mEventTriggerAlarm != AlarmHandle.kInvalidHandle)
                {
                    AlarmManager.Global.RemoveAlarm(mEventTriggerAlarm);
                    mEventTriggerAlarm = AlarmHandle.kInvalidHandle;
                }
            }

            /// <summary>
            /// Marks the job finished and drops both victim lists before the alarm goes away. A
            /// late RegisterSimForRescue afterwards starts a fresh list.
            /// </summary>
            public override void Cleanup()
            {
                mFinished = true;
                mSimsToHelp = null;
                mSimsPushed = null;
                RemoveAlarm();
                base.Cleanup();
            }

            /// <summary>
            /// Going to work runs Terrain.SurveyBeach on the terrain singleton.
            /// </summary>
            public override void GetInteractionDefinitionAndTargetToGoToWork(out InteractionDefinition definition, out GameObject target)
            {
                definition = Terrain.SurveyBeach.Singleton;
                target = Terrain.Singleton;
            }

            /// <summary>
            /// Flow per alarm tick: roll the event chance, refill tasks if none are pending, pick a
            /// random task and a random candidate, then push PanicAttack for TaskId.Rescue or
            /// FakeInjury for TaskId.AtendInjured. Any other task id, or having no candidate,
            /// produces nothing.
            /// </summary>
            private void CheckLifeguardEvents()
            {
                if (!RandomUtil.RandomChance(kChanceOfEventHappening))
                {
                    return;
                }

                // Refilling when empty gives the random pick below a list of tasks to choose from.
                if (mPendingTasks == null || mPendingTasks.Count == 0)
                {
                    SetupTasks();
                }

                TaskId task = RandomUtil.GetRandomObjectFromList(mPendingTasks);
                List<Sim> candidates = GetLifeguardEventCandidates();
                
                // The candidate helper returns null rather than an empty list when nobody
                // qualifies.
                if (candidates == null)
                {
                    return;
                }

                Sim victim = RandomUtil.GetRandomObjectFromList(candidates);

                switch (task)
                {
                    case TaskId.Rescue:
                        // OnFailedToNeedRescue is passed as the last callback; when it runs, the
                        // victim's id leaves mSimsPushed and the Sim becomes eligible again.
                        PanicAttack a = PanicAttack.Singleton.CreateInstanceWithCallbacks(
                            victim, victim, new InteractionPriority(InteractionPriorityLevel.UserDirected),
                            false, false, null, null, OnFailedToNeedRescue) as PanicAttack;
                        // The job and the lifeguard's description id are stored before queueing,
                        // so the victim can register for rescue and find the lifeguard later.
                        a.mSurveyJob = this;
                        a.mLifeguardID = Actor.SimDescription.SimDescriptionId;
                        // AddNext places the event next in the victim's queue; the Sim is recorded
                        // in mSimsPushed only when the add succeeds.
                        if (victim.InteractionQueue.AddNext(a))
                        {
                            OnSuccessfullInteractionPush(victim);
                        }
                        break;
                    case TaskId.AtendInjured:
                        FakeInjury i = FakeInjury.Singleton.CreateInstanceWithCallbacks(
                            victim, victim, new InteractionPriority(InteractionPriorityLevel.UserDirected),
                            false, false, null, null, OnFailedToNeedRescue) as FakeInjury;
                        i.mSurveyJob = this;
                        i.mLifeguardID = Actor.SimDescription.SimDescriptionId;
                        if (victim.InteractionQueue.AddNext(i))
                        {
                            OnSuccessfullInteractionPush(victim);
                        }
                        break;
                    default:
                        break;
                }
            }

            /// <summary>
            /// Lazily creates the list. IsValidSim already excludes pushed Sims, so a given id is
            /// normally added once per job.
            /// </summary>
            public void OnSuccessfullInteractionPush(Sim s)
            {
                if (mSimsPushed == null)
                {
                    mSimsPushed = new List<ulong>();
                }

                mSimsPushed.Add(s.SimDescription.SimDescriptionId);
            }

            /// <summary>
            /// The signature matches the interaction callback; the float argument is not used.
            /// </summary>
            public void OnFailedToNeedRescue(Sim s, float f)
            {
                if (mSimsPushed != null)
                {
                    mSimsPushed.Remove(s.SimDescription.SimDescriptionId);
                }
            }

            /// <summary>
            /// Collects the Sims on the job lot that pass IsValidSim. The list is created only on
            /// the first match.
            /// </summary>
            private List<Sim> GetLifeguardEventCandidates()
            {
                List<Sim> list = null;
                foreach (Sim s in this.Lot.GetSims())
                {
                    if (IsValidSim(s))
                    {
                        if (list == null)
                        {
                            list = new List<Sim>();
                        }
                        list.Add(s);
                    }
                }
                return list;

            }

            /// <summary>
            /// A candidate must not be the lifeguard or a selectable Sim. It must be human, older
            /// than a child, not visibly pregnant, and not a mummy, robot or mermaid. It must also
            /// not already be waiting for help or already have an event pushed on it.
            /// </summary>
            private bool IsValidSim(Sim sim)
            {
                SimDescription desc = sim.SimDescription;

                if (sim == Actor || sim.IsSelectable)
                {
                    return false;
                }

                if (!desc.IsHuman)
                {
                    return false;
                }

                if (desc.ChildOrBelow || desc.IsVisuallyPregnant)
                {
                    return false;
                }

                if (desc.IsMummy || desc.IsRobot || desc.IsMermaid)
                {
                    return false;
                }

                if (mSimsToHelp != null && mSimsToHelp.Contains(desc.SimDescriptionId))
                {
                    return false;
                }

                // Ids leave mSimsPushed only through OnFailedToNeedRescue or when Cleanup drops
                // the list. A Sim whose event ran therefore stays ineligible for the rest of the
                // job.
                if (mSimsPushed != null && mSimsPushed.Contains(desc.SimDescriptionId))
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// On false, simID is left untouched. On true it receives a random waiting victim, not
            /// the one that has waited longest.
            /// </summary>
            public bool GetSimToRescue(ref ulong simID)
            {
                if (mSimsToHelp == null || mSimsToHelp.Count == 0)
                {
                    return false;
                }

                simID = RandomUtil.GetRandomObjectFromList(mSimsToHelp);
                return true;

            }

            /// <summary>
            /// Called by PanicAttack and FakeInjury when their waiting loop begins. List.Add keeps
            /// duplicates, and each Unregister removes one occurrence.
            /// </summary>
            public void RegisterSimForRescue(SimDescription sim)
            {
                if (mSimsToHelp == null)
                {
                    mSimsToHelp = new List<ulong>();
                }

                mSimsToHelp.Add(sim.SimDescriptionId);
            }

            /// <summary>
            /// Does nothing once Cleanup has dropped the list, so victims finishing after the shift
            /// need no special handling.
            /// </summary>
            public void UnregisterSimForRescue(SimDescription sim)
            {
                if (mSimsToHelp == null)
                {
                    return;
                }

                mSimsToHelp.Remove(sim.SimDescriptionId);
            }
        }

        //Everything past this point is part of the lifeguard sim routine 
        #endregion
        #region Interactions

        #region FakeInjury

        public class FakeInjury : Interactions.Interaction<Sim, Sim>, IPreventSocialization
        {
            /// <summary>
            /// InjuryDelegate ends the waiting loop once the loop's mLifeTime reaches this value
            /// without a lifeguard arriving.
            /// </summary>
            [Tunable]
            [TunableComment("Time for the Sim to get up from an injury when no lifeguard comes for help.")]
            private static float kInjuryTimeout = 45f;

            /// <summary>
            /// Rescue tube handed over by RouteToShore after a water rescue; DestroyTube removes it
            /// during Cleanup.
            /// </summary>
            public ObjectGuid mTubeGuid = ObjectGuid.InvalidObjectGuid;
            /// <summary>
            /// True for injuries pushed by the job on adults. RouteToShore sets it to false for a
            /// real injury after a drowning, and Run forces it to false for teens. It drives the
            /// "isFake" animation parameter and chooses between the flirt path and the thank path.
            /// </summary>
            public bool mIsFake = true;
            /// <summary>
            /// Set by SetLifeGuardArrived when GiveCPR reaches the victim; it ends the waiting loop
            /// and selects the synced exit.
            /// </summary>
            bool mWasRescued = false;

            /// <summary>
            /// Two-person jig near the injured Sim: the victim routes to slot SimA and GiveCPR
            /// routes the lifeguard to slot SimB.
            /// </summary>
            public SocialJigTwoPerson mJig = null;
            /// <summary>
            /// Second jig placed at the same spot; both jigs are ignored by the victim's route and
            /// destroyed in Cleanup.
            /// </summary>
            public Jig mJigRouting = null;
            /// <summary>
            /// Null when the injury comes from RouteToShore, in which case the victim is never
            /// registered with a job.
            /// </summary>
            public BeachSurvey mSurveyJob = null;
            public ulong mLifeguardID = 0;

            /// <summary>
            /// Head effect marking the Sim as needing help; Cleanup stops and disposes it.
            /// </summary>
            VisualEffect mLifeguardSymbol = null;

            public static readonly ISoloInteractionDefinition Singleton = new FakeInjury.Definition();

            private sealed class Definition : SoloSimInteractionDefinition<FakeInjury>
            {
                /// <summary>
                /// Accepts every Sim; eligibility is decided by the job's IsValidSim before the
                /// push.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "Injury");
                }
            }


            //Set relevant information run interaction
            protected override bool Run()
            {
                // A teen's injury is always treated as real, so a successful rescue ends with a
                // Thank social instead of the flirt branch.
                if (Actor.SimDescription.Teen)
                {
                    mIsFake = false;
                }

                // The lifeguard may have no instantiated Sim, in which case the early thank notice
                // is skipped.
                SimDescription lifeguardDesc = SimDescription.Find(mLifeguardID);
                Sim Lifeguard = null;
                if (lifeguardDesc != null)
                {
                    Lifeguard = lifeguardDesc.CreatedSim;                   
                }
                SimDescription injuredDesc = Actor.SimDescription;

                // Half of the real injuries (CoinFlip) end at once: the lifeguard gets a thank
                // notice and Run returns true without routing, jigs or animation.
                if (!mIsFake && RandomUtil.CoinFlip())
                {
                    if (Lifeguard != null)
                    {
                        Lifeguard.ShowTNSIfSelectable(
                                TNSNames.LifeguardThank,
                                injuredDesc.CreatedSim, Lifeguard);
                    }

                    
                    return true;
                }

                // Walks the victim to the SimA slot of a jig placed near where they stand. A
                // failure returns false, and Cleanup destroys any jigs already created.
                Route r = FindRouteForInjury();
                if (r == null)
                {
                    return false;
                }

                if (!Actor.DoRoute(r))
                {
                    return false;
                }

                mLifeguardSymbol = VisualEffect.Create("ep10LifeguardHeadline");
                mLifeguardSymbol.ParentTo(Actor, Sim.FXJoints.Head);
				mLifeguardSymbol.Start();
                
                
                // Registering makes the victim visible to GetSimToRescue and excludes them from
                // further events.
                if (mSurveyJob != null)
                {
                    mSurveyJob.RegisterSimForRescue(Actor.SimDescription);
                }

                // The victim enters "lifeguardcpr" as actor "y". GiveCPR later takes over this
                // same state machine and adds the lifeguard as "x", so it must exist before the
                // lifeguard arrives.
                EnterStateMachine("lifeguardcpr", "EnterInjured", "y");
                SetParameter("isFake", mIsFake);
                BeginCommodityUpdates();

                // Removing before adding keeps a single GiveCPR entry on the victim; Cleanup
                // removes it again.
                Actor.RemoveInteractionByType(typeof(GiveCPR.Definition));
                Actor.AddInteraction(GiveCPR.Singleton);

                Animate("y", "InjuryLoop");

                // Loops until InjuryDelegate adds Finished, either on rescue or at kInjuryTimeout;
                // the result becomes Run's return value.
                bool succeeded = DoLoop(ExitReason.Default,InjuryDelegate,mCurrentStateMachine);

                if (mWasRescued)
                {
                    // The Finished reason added by InjuryDelegate is cleared so the victim can
                    // sync with GiveCPR. The victim then waits for the lifeguard's master
                    // interaction before both exit together.
                    Actor.ClearExitReasons();

                    if (StartSync(false))
                    {

                        WaitForMasterInteractionToFinish();
                        FinishLinkedInteraction(false);
                        EndCommodityUpdates(true);
                        StandardExit(false, false);
                        WaitForSyncComplete();
                    }
                }
                else
                {
                    Animate("y", "Exit");
                }
                EndCommodityUpdates(succeeded);

                // A victim left waiting until the timeout shows annoyance instead of thanking
                // anyone.
                if (!mWasRescued)
                {
                    Actor.PlayReaction(ReactionTypes.Annoyed, ReactionSpeed.Immediate);
                }
                else
                {
                    // Looked up again because SetLifeGuardArrived may have replaced mLifeguardID
                    // with the Sim who actually arrived.
                    lifeguardDesc = SimDescription.Find(mLifeguardID);
                    Lifeguard = lifeguardDesc.CreatedSim;
                    if (mIsFake)
                    {
                        // Flirting happens only when the lifeguard's gender preference matches the
                        // victim's sex and romance between them is allowed. For example, a
                        // lifeguard who prefers females and a female victim pass the first test.
                        if (lifeguardDesc.GenderPreferenceIsFemale() == injuredDesc.IsFemale && lifeguardDesc.CanHaveRomanceWith(injuredDesc))
                        {
                            // The love letter needs ProductVersion.EP5 installed; the forced Flirt
                            // social runs either way.
                            if (GameUtils.IsInstalled(ProductVersion.EP5))
                            {
                                LoveLetter.CreateLetterAndPlaceInMailbox(Lifeguard, injuredDesc.SimDescriptionId, false);
                            }
                            Sim.ForceSocial(Actor, Lifeguard, "Flirt", InteractionPriorityLevel.UserDirected, true, false, false);

                            Lifeguard.ShowTNSIfSelectable(
                                TNSNames.LifeguardFlirt,
                                injuredDesc.CreatedSim, Lifeguard);
                        }
                        else
                        {
                            Lifeguard.ShowTNSIfSelectable(
                                TNSNames.LifeguardThank,
                                injuredDesc.CreatedSim, Lifeguard);
                        }

                        // Fake-injury rescues count toward the island unlock here. Real injuries
                        // follow a Rescue, which has already counted them.
                        Lifeguard lifeguardCareer = Lifeguard.Occupation as Lifeguard;
                        if (lifeguardCareer != null)
                        {
                            lifeguardCareer.IncrementNumRescues();
                        }

                    }
                    else
                    {
                        // The real victim's thanks are queued as a continuation aimed at the
                        // lifeguard.
                        Actor.InteractionQueue.PushAsContinuation(new SocialInteractionA.Definition("Thank", new string[0], null, false), Lifeguard, true);
                        Lifeguard.ShowTNSIfSelectable(
                                TNSNames.LifeguardThank,
                                injuredDesc.CreatedSim, Lifeguard);
                    }

                    
                }

                return succeeded;
            }

            //We need to find a route to take the sim to the pool where he is injured
            Route FindRouteForInjury()
            {
                // Creates both jigs out of the world, then looks for a free spot near the Sim's
                // current position and facing.
                Vector3 pos = Actor.Position;
                Vector3 dir = Actor.ForwardVector;

                mJig = GlobalFunctions.CreateObjectOutOfWorld("lifeguardFakeInjury_jig", ProductVersion.EP10) as SocialJigTwoPerson;
                mJigRouting = GlobalFunctions.CreateObjectOutOfWorld("lifeguardFakeInjuryRouting_jig", ProductVersion.EP10) as Jig;
                
                // On failure the jigs stay out of the world but remain referenced, so Cleanup
                // still destroys them.
                if (!GlobalFunctions.FindGoodLocationNearby(mJig, ref pos, ref dir))
                    return null;

                mJig.SetPosition(pos);
                mJig.SetForward(dir);
                mJig.AddToWorld();

                mJigRouting.SetPosition(pos);
                mJigRouting.SetForward(dir);
                mJigRouting.AddToWorld();

                // The route ignores both jigs so they do not block the Sim's own path to slot
                // SimA; slot SimB is left for the lifeguard.
                Route r = Actor.CreateRoute();
                r.AddObjectToIgnoreForRoute(mJig.ObjectId);
                r.AddObjectToIgnoreForRoute(mJigRouting.ObjectId);

                if (r.PlanToSlot(mJig, SocialJigTwoPerson.RoutingSlots.SimA).Succeeded())
                {
                    return r;
                }

                return null;
            }

            /// <summary>
            /// Runs on every exit and releases, in order: the tube, the job registration, the head
            /// effect, both jigs, and the GiveCPR entry on the victim.
            /// </summary>
            public override void Cleanup()
            {
                DestroyTube();

                if (mSurveyJob != null)
                {
                    mSurveyJob.UnregisterSimForRescue(Actor.SimDescription);
                }

                if (mLifeguardSymbol != null)
                {
                    mLifeguardSymbol.Stop();
                    mLifeguardSymbol.Dispose();
                    mLifeguardSymbol = null;
                }

                if (mJig != null)
                {
                    mJig.Destroy();
                    mJig = null;
                }

                if (mJigRouting != null)
                {
                    mJigRouting.Destroy();
                    mJigRouting = null;
                }

                Actor.RemoveInteractionByType(typeof(GiveCPR.Definition));
                base.Cleanup();
            }

            /// <summary>
            /// Added interactions are re-attached after a load, so the lifeguard can still find
            /// GiveCPR on a Sim who was injured when the game was saved.
            /// </summary>
            public override bool OnLoadFixup()
            {
                Actor.RemoveInteractionByType(typeof(GiveCPR.Definition));
                Actor.AddInteraction(GiveCPR.Singleton);

                if (mLifeguardSymbol != null)
                {
                    mLifeguardSymbol = VisualEffect.Create("ep10LifeguardHeadline"); 					mLifeguardSymbol.ParentTo(Actor, Sim.FXJoints.Head); 					mLifeguardSymbol.Start();
                }
                return base.OnLoadFixup();
            }

            /// <summary>
            /// Resetting the guid makes repeated calls harmless.
            /// </summary>
            public void DestroyTube()
            {
                if (mTubeGuid != ObjectGuid.InvalidObjectGuid)
                {
                    Simulator.DestroyObject(mTubeGuid);
                    mTubeGuid = ObjectGuid.InvalidObjectGuid;
                }
            }

            /// <summary>
            /// Checked on every loop iteration. With kInjuryTimeout at 45, the loop ends when
            /// mLifeTime reaches 45, or earlier if the lifeguard arrives.
            /// </summary>
            private void InjuryDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                if (mWasRescued || loopData.mLifeTime >= kInjuryTimeout)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                }
            }

            /// <summary>
            /// Called by GiveCPR after it routes in. It stores the arriving Sim's id so the thanks
            /// or flirt go to whoever actually responded.
            /// </summary>
            public void SetLifeGuardArrived(ulong lifeguardId)
            {
                mLifeguardID = lifeguardId;

                mWasRescued = true;
            }


            #region IPreventSocialization Members

            /// <summary>
            /// Socials are allowed only when simA's current interaction is GiveCPR; otherwise the
            /// tooltip below explains the greyed-out option.
            /// </summary>
            public bool SocializationAllowed(Sim simA, Sim simB)
            {
                if (simA.CurrentInteraction is GiveCPR)
                    return true;
                else
                    return false;
            }

            public string GreyedOutTooltipText(Sim simA, Sim simB)
            {
                return Localization.LocalizeString("Gameplay/Socializing/SocialInteractionA:CannotSocializeWithLifeguardInjured");
            }

            #endregion
        }


        #endregion
        #region GiveCPR 

        public class GiveCPR : Interactions.Interaction<Sim, Sim>, ICountsAsWorking
        {
            /// <summary>
            /// CPRDelegate ends the shared CPR loop once its mLifeTime reaches this value.
            /// </summary>
            [Tunable]
            [TunableComment("Time in sim minutes for the CPR animations to last.")]
            static float kCPRTime = 15f;

            /// <summary>
            /// Scripted instances, created with true by Rescue, pass Test even before the target
            /// reaches FakeInjury, because the victim first runs RouteToShore.
            /// </summary>
            public sealed class Definition : InteractionDefinition<Sim, Sim, GiveCPR>
            {
                bool mCalledByScript = false;

                public Definition()
                { }

                public Definition(bool scriptCalled)
                {
                    mCalledByScript = scriptCalled;
                }

                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return ((mCalledByScript) || (target.CurrentInteraction is FakeInjury));
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    // The name shows "giveCPR" while the target is injured and "Rescue" otherwise.
                    if (target.CurrentInteraction is FakeInjury)
                    {
                        return LocalizeString(actor.IsFemale, "giveCPR");
                    }
                    else
                    {
                        return LocalizeString(actor.IsFemale, "Rescue");
                    }
                }
            }

            /// <summary>
            /// Plain, non-scripted definition that FakeInjury adds to injured Sims; its Test passes
            /// only while the target is in FakeInjury.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();

            public Route mRoute = null;
            public Sim.WalkStyle mCurrentWalkstyle;
            /// <summary>
            /// Tracks whether the target's look-ats are switched off, so Cleanup can switch them
            /// back on if Run exits early.
            /// </summary>
            bool mLookAtsDisabled = false;

            protected override bool Run()
            {

                // When the target is not yet injured (the scripted case after Rescue), the
                // lifeguard wanders briefly, then polls once per tick. The wait is abandoned with
                // a thank notice when the target's head interaction is not FakeInjury, and ends
                // silently when the lifeguard is cancelled.
                FakeInjury fakeInjury = Target.CurrentInteraction as FakeInjury;
                if (fakeInjury == null)
                {
                    Actor.Wander(Lifeguard.sRouteDelayTime);

                    Actor.LoopIdle();

                    while (fakeInjury == null)
                    {
                        fakeInjury = Target.InteractionQueue.GetHeadInteraction() as FakeInjury;
                        if (fakeInjury == null)
                        {
                            Actor.ShowTNSIfSelectable(
                                TNSNames.LifeguardThank,
                                Target, Actor);
                            return false;
                        }

                        if (Actor.HasExitReason(ExitReason.Default))
                        {
                            return false;
                        }

                        Simulator.Sleep(1);

                        fakeInjury = Target.CurrentInteraction as FakeInjury;
                    }
                }

                InstanceActor.InteractionQueue.FireQueueChanged();
                mRoute = Actor.CreateRoute();

                // The lifeguard routes to slot SimB of the jig the victim already occupies at
                // SimA.
                SocialJigTwoPerson j = fakeInjury.mJig;
                mRoute.AddObjectToIgnoreForRoute(j.ObjectId);
                mRoute.PlanToSlot(j, SocialJigTwoPerson.RoutingSlots.SimB);

                // The tone and the Run walk style apply only to the approach; the tone is
                // deactivated once the lifeguard arrives.
                ActivateTone();
                bool success = false;

                RequestWalkStyle(Sim.WalkStyle.Run);

           
                    success = Actor.DoRoute(mRoute);

                if (!success)
                {
                    return false;
                }

                DeactivateTone();

                if (!SafeToSync())
                {
                    return false;
                }

                StandardEntry(false);

                // Links to the victim and flags the arrival, which makes InjuryDelegate finish the
                // victim's loop. The victim then joins with StartSync(false) while this
                // interaction starts the sync as master.
                LinkedInteractionInstance = fakeInjury;
                fakeInjury.SetLifeGuardArrived(Actor.SimDescription.SimDescriptionId);

                if (!StartSync(true, true))
                {
                    StandardExit(false, false);
                    return false;
                }

                // Once both Sims are synced, the player can no longer cancel the CPR.
                CancellableByPlayer = false;

                BeginCommodityUpdates();

                // Takes over the victim's state machine as actor "x". Both actors then request
                // "Cpr loop", victim first, and later exit together with AnimateJoinSims.
                mCurrentStateMachine = fakeInjury.mCurrentStateMachine;

                SetActor("x", Actor);
                EnterState("x", "EnterLifeguard");
                Target.LookAtManager.DisableLookAts();
                mLookAtsDisabled = true;

                mCurrentStateMachine.RequestState(false, "y", new string[] { "Cpr loop" });
                mCurrentStateMachine.RequestState(true, "x", new string[] { "Cpr loop" });

                success = DoLoop(ExitReason.Default, CPRDelegate, mCurrentStateMachine);
                AnimateJoinSims("Exit");
               
                Target.LookAtManager.EnableLookAts();
                mLookAtsDisabled = false;
                EndCommodityUpdates(true);
                FinishLinkedInteraction(true);
                StandardExit(false);
                WaitForSyncComplete();

                // Credit for TaskId.AtendInjured is given only when the CPR loop succeeded,
                // whether the injury was fake or followed a drowning.
                if (success)
                {
                    Occupation.SimCompletedTask(Actor, TaskId.AtendInjured, Target);
                }

                return success;
             
            }

            /// <summary>
            /// With kCPRTime at 15, the loop ends on the first check after mLifeTime reaches 15.
            /// </summary>
            private void CPRDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                if (loopData.mLifeTime >= kCPRTime)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                }
            }

            public override void Cleanup()
            {

                // Out of the pool, the lifeguard changes back to Everyday clothes, replacing the
                // career outfit Rescue put on, but only when the current context allows yielding.
                if (!(Actor.Posture is SwimmingInPool))
                {
                    if (Simulator.CheckYieldingContext(false))
                    {
                        Actor.SwitchToOutfitWithSpin(Sim.ClothesChangeReason.GoingToWork, OutfitCategories.Everyday);
                    }
                }
                else
                {

                    // In the pool, a queued GetOutOfPool at the head is cancelled when nothing
                    // follows it or when the next interaction needs the swimming posture anyway.
                    if (Actor.InteractionQueue.GetHeadInteraction() is GetOutOfPool)
                    {
                        InteractionInstance head = Actor.InteractionQueue.GetNextInteraction();
                        if (head == null || head.PosturePreconditions.ContainsPosture(CommodityKind.SwimmingInPool))
                        {
                            Actor.InteractionQueue.CancelNthInteraction(0, false, ExitReason.CancelExternal);
                        }
                    }

                }
                // Re-enables the target's look-ats if Run left before doing so itself.
                if (mLookAtsDisabled)
                {
                    Target.LookAtManager.EnableLookAts();
                    mLookAtsDisabled = false;
                }
                base.Cleanup();
            }
        }

        #endregion
        #region Panic Attack 

        public class PanicAttack : Interactions.Interaction<Sim, Sim>
        {
            /// <summary>
            /// DrownDelegate ends drowning after this much loop time, but restarts the count while
            /// the lifeguard is still in Rescue.
            /// </summary>
            [Tunable]
            [TunableComment("Time in Sim minutes for the Panic animations to time out.")]
            private static float kDrownTimeout = 30f;
            /// <summary>
            /// One entry is chosen at random as the complaint social when no lifeguard arrived in
            /// time.
            /// </summary>
            [Tunable]
            [TunableComment("Possible socials to push on sim when its not rescued by lifeguard. Array of strings.")]
            static string[] kSocialReactions = new string[] { "LifeguardSlap", "LifeguardInsult", "LifeguardYellAt" };
            /// <summary>
            /// Run draws a swim duration between kMinSwimTime and kMaxSwimTime; for example, a draw
            /// of 45 keeps the swim-around loop going for 45 sim minutes.
            /// </summary>
            [TunableComment("Min Time in Sim minutes for the sim to swim before panicking")]
            [Tunable]
            static float kMinSwimTime = 30f;
            [Tunable]
            [TunableComment("Max Time in Sim minutes for the sim to swim before panicking")]
            static float kMaxSwimTime = 60.0f;
            /// <summary>
            /// Radius around the first swim point from which each new swim destination is picked.
            /// </summary>
            [TunableComment("Distance from initial swim target that sim will swim around in")]
            [Tunable]
            static float kDistanceSwimAround = 40f;
            /// <summary>
            /// Passed to RandomChance01 after the swim; when the roll fails, the Sim just finishes
            /// swimming.
            /// </summary>
            [TunableComment("Chance of sim panicking")]
            [Tunable]
            static float kChanceToPanic = 0.2f;

            [DoesntRequireTuning]
            private sealed class Definition : SoloSimInteractionDefinition<PanicAttack>
            {


                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "PanicAttack");
                }
            }

            public static readonly ISoloInteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Water jig placed by RouteToOcean. The victim is at SimA, Rescue routes the lifeguard
            /// to SimB, and Rescue later copies its position for the RouteToShore jig.
            /// </summary>
            public SocialJigTwoPerson mJig = null;
            private VisualEffect mLifeguardSymbol = null;

            /// <summary>
            /// Run reads mSurveyJob.mFinished directly, so an instance must be given its job before
            /// it runs.
            /// </summary>
            public BeachSurvey mSurveyJob = null;
            public ulong mLifeguardID = 0;

            public SocialJigTwoPerson Jig
            {
                get { return mJig; }
            }

            /// <summary>
            /// Set by Rescue through SetLifeGuardArrived; DrownDelegate then ends the drowning
            /// loop.
            /// </summary>
            private bool mLifeguardArrived = false;

            protected override bool Run()
            {

                // The centre of the swim stays fixed at the nearest swimming point. Each pass
                // routes to the current destination, excluding pools, and then picks a new point
                // within kDistanceSwimAround of that centre.
                Vector3 originOfSwim = Actor.Position;
                Vector3 currentSwimTarget = Actor.Position;
                Vector3 worldNearestSwim = Vector3.Zero;
                DateAndTime initialTime = SimClock.CurrentTime();
                float swimTime = RandomUtil.GetFloat(kMinSwimTime, kMaxSwimTime);
                bool swimSucceded = true;

                if (!World.GetNearestSwimmingPoint(currentSwimTarget, ref worldNearestSwim, ref originOfSwim))
                {
                    return false;
                }

                currentSwimTarget = originOfSwim;

                BeginCommodityUpdates();

                // Swimming stops when the drawn time has elapsed, the interaction is cancelled, or
                // a DoRoute fails. A failed plan leaves swimSucceded as it was, and a new point is
                // tried.
                while (SimClock.ElapsedTime(TimeUnit.Minutes, initialTime) < swimTime && !Actor.HasExitReason(ExitReason.Default) && swimSucceded != false)
                {
                    Route r = Actor.CreateRoute();
                    r.SetOption(Route.RouteOption.IsPositionGoal, true);
                    r.SetOption(Route.RouteOption.DontFaceDestination, true);
                    r.SetOption2(Route.RouteOption2.UseSwimPools, false);

                    if (r.PlanToPoint(originOfSwim).Succeeded())
                    {
                        swimSucceded = Actor.DoRoute(r);
                    }

                    if (swimSucceded && !World.FindNearbyPointToSwimTo(currentSwimTarget, kDistanceSwimAround, SwimAroundInOcean.kSwimAroundDepth, ref originOfSwim))
                    {
                        return false;
                    }
                }
                //Sim should be drowning (will not happen everytime.

                if (!mSurveyJob.mFinished && RandomUtil.RandomChance01(kChanceToPanic) && !Actor.HasExitReason(ExitReason.Default))
                {

                    // Drowning starts only while the job is unfinished, the panic roll passes and
                    // the Sim is not cancelled; the victim first swims to a jig in deeper water.
                    if (!RouteToOcean())
                    {
                        EndCommodityUpdates(false);
                        return false;
                    }


                    // The head effect and registration show the victim to the player and to
                    // GetSimToRescue until Cleanup.
                    mLifeguardSymbol = VisualEffect.Create("ep10LifeguardHeadline");
                    mLifeguardSymbol.ParentTo(Actor, Sim.FXJoints.Head);
                    mLifeguardSymbol.Start();

                    if (mSurveyJob != null)
                    {
                        mSurveyJob.RegisterSimForRescue(Actor.SimDescription);
                    }

                    // The victim enters "lifeguardrescue" as actor "y"; Rescue later takes over
                    // this state machine as actor "x".
                    EnterStateMachine("lifeguardrescue", "EnterDrown", "y");

                    // Removing before adding keeps one Rescue entry on the victim while drowning;
                    // Cleanup removes it.
                    Actor.RemoveInteractionByType(typeof(Rescue.Definition));
                    Actor.AddInteraction(Rescue.Singleton);

                    Animate("y", "DrownLoop");

                    DoLoop(ExitReason.Default, DrownDelegate, mCurrentStateMachine);


                    if (mLifeguardArrived)
                    {
                        // Clears the Finished reason added by DrownDelegate so the victim can sync
                        // with Rescue and wait for its master interaction.
                        Actor.ClearExitReasons();

                        if (StartSync(false))
                        {

                            WaitForMasterInteractionToFinish();
                            EndCommodityUpdates(true);
                            StandardExit(false, false);
                            WaitForSyncComplete();
                        }
                        else
                        {
                            Animate("y", "Exit");
                        }
                    }
                    else
                    {
                        Animate("y", "Exit");

                        string choice = RandomUtil.GetRandomStringFromList(kSocialReactions);

                        // The complaint is queued only when the lifeguard Sim exists and is either
                        // on the job lot or within kMaxDistanceToComplainSquared.
                        SimDescription lifeguardDesc = SimDescription.Find(mLifeguardID);
                        if (lifeguardDesc != null)
                        {
                            Sim Lifeguard = lifeguardDesc.CreatedSim;
                            if (Lifeguard != null)
                            {
                                if (Lifeguard.LotCurrent == mSurveyJob.Lot || Actor.GetDistanceToObjectSquared(Lifeguard) < kMaxDistanceToComplainSquared)
                                {
                                    SocialInteractionA.Definition complain = new SocialInteractionA.Definition(choice, null, null, false);
                                    // The victim is the actor and the lifeguard the target;
                                    // OnInsultCancelled is passed as its callback.
                                    Actor.InteractionQueue.AddNext(complain.CreateInstanceWithCallbacks(Lifeguard, Actor, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true, null, null, new Sims3.Gameplay.Autonomy.Callback(OnInsultCancelled)));
                                }
                            }
                        }
                    }
                }
                EndCommodityUpdates(true);
                return true;
            }

            /// <summary>
            /// Shows the lifeguard a complaint notice, if selectable, when the complaint social's
            /// callback fires.
            /// </summary>
            private void OnInsultCancelled(Sim sim, float f)
            {
                SimDescription lifeguardDesc = SimDescription.Find(mLifeguardID);
                
                if (lifeguardDesc != null)
                {
                    Sim Lifeguard = lifeguardDesc.CreatedSim;
                    if (Lifeguard != null)
                    {
                        Lifeguard.ShowTNSIfSelectable(
                        TNSNames.LifeguardComplain,
                        Actor, Lifeguard, null);
                    }
                }
                
                
            }


            /// <summary>
            /// Per-iteration check. With kDrownTimeout at 30, reaching 30 while the lifeguard's
            /// current interaction is Rescue resets mLifeTime to 0, giving the swimmer another full
            /// 30 to arrive.
            /// </summary>
            private void DrownDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                //Shortcircuit this if the lifeguard arrived
                if (mLifeguardArrived)
                {
                    Actor.AddExitReason(ExitReason.Finished);
                    return;
                }

                if (loopData.mLifeTime >= kDrownTimeout)
                {
                    SimDescription lifeguardDesc = SimDescription.Find(mLifeguardID);
                    if (lifeguardDesc != null)
                    {
                        Sim Lifeguard = lifeguardDesc.CreatedSim;
                        if (Lifeguard != null && Lifeguard.CurrentInteraction is Rescue)
                        {
                            loopData.mLifeTime = 0f;
                            return;
                        }
                    }
                    Actor.AddExitReason(ExitReason.Finished);
                }
            }

            /// <summary>
            /// Finds the nearest swimming point and places the water jig near it at a depth between
            /// 3 and 999. The Sim then swims to slot SimA, excluding pools, with ForceSwim
            /// steering, which Cleanup turns off again.
            /// </summary>
            private bool RouteToOcean()
            {
                Vector3 POint = new Vector3();
                Vector3 POint2 = new Vector3();

                if (!World.GetNearestSwimmingPoint(Actor.Position, ref POint2, ref POint))
                {
                    return false;
                }
               
                Vector3 Direction = Actor.ForwardVector;

                mJig = GlobalFunctions.CreateObjectOutOfWorld("lifeguardRescueWater_jig", ProductVersion.EP10) as SocialJigTwoPerson;

                World.FindGoodLocationParams fglParams = new World.FindGoodLocationParams(POint);
                // On failure the jig stays out of the world but referenced, so Cleanup destroys
                // it.
                if (!GlobalFunctions.FindGoodLocationOnWorldAtCustomDepth(mJig, fglParams, 3f, 999.0f, out POint, out Direction))
                    return false;

                

                mJig.SetPosition(POint);
                mJig.SetForward(Direction);
                mJig.AddToWorld();

                Route r = Actor.CreateRoute();
                r.AddObjectToIgnoreForRoute(mJig.ObjectId);

                r.SetOption(Route.RouteOption.IsPositionGoal,true);
                r.SetOption(Route.RouteOption.DontFaceDestination, true);
                r.SetOption2(Route.RouteOption2.UseSwimRoute, true);
                r.SetOption2(Route.RouteOption2.UseSwimPools, false);

                RoutePlanResult result = r.PlanToSlot(mJig, SocialJigTwoPerson.RoutingSlots.SimA);
                bool success = false;

                if (result.Succeeded())
                {
                    Actor.SimRoutingComponent.SetSteeringOption(Route.SteeringOptions.ForceSwim, true);
                    success = Actor.DoRoute(r);
                }

                return success;
            }

            /// <summary>
            /// Called by Rescue after it reaches the victim and links to this interaction, before
            /// the sync starts.
            /// </summary>
            public void SetLifeGuardArrived()
            {
                mLifeguardArrived = true;
            }

            /// <summary>
            /// Undoes everything Run set up, in whatever stage Run stopped: ForceSwim, the job
            /// registration, the head effect, the water jig and the Rescue entry.
            /// </summary>
            public override void Cleanup()
            {
                Actor.SimRoutingComponent.SetSteeringOption(Route.SteeringOptions.ForceSwim, false);

                if (mSurveyJob != null)
                {
                    mSurveyJob.UnregisterSimForRescue(Actor.SimDescription);
                }

                if (mLifeguardSymbol != null)
                {
                    mLifeguardSymbol.Stop();
                    mLifeguardSymbol.Dispose();
                    mLifeguardSymbol = null;
                }

                if (mJig != null)
                {
                    mJig.Destroy();
                    mJig = null;
                }

                Actor.RemoveInteractionByType(typeof(Rescue.Definition));
                base.Cleanup();
            }

            /// <summary>
            /// Re-attaches Rescue after a load, so a Sim who was drowning at save time can still be
            /// rescued.
            /// </summary>
            public override bool OnLoadFixup()
            {
                Actor.RemoveInteractionByType(typeof(Rescue.Definition));
                Actor.AddInteraction(Rescue.Singleton);

                if (mLifeguardSymbol != null)
                {
                    mLifeguardSymbol = VisualEffect.Create("ep10LifeguardHeadline");
                    mLifeguardSymbol.ParentTo(Actor, Sim.FXJoints.Head);
                    mLifeguardSymbol.Start();
                }
                return base.OnLoadFixup();
            }
        }
        #endregion
        #region Rescue

	    /// <summary>
	    /// The lifeguard's answer to a PanicAttack: swim to the victim, play the joint rescue
	    /// animation, then continue the victim into RouteToShore and the lifeguard into a scripted
	    /// GiveCPR.
	    /// </summary>
	    public class Rescue : Interactions.Interaction<Sim, Sim>, ILifeguardInteraction, ICountsAsWorking
        {
            public sealed class Definition : InteractionDefinition<Sim, Sim, Rescue>
            {
                /// <summary>
                /// Offered only while the target is currently in PanicAttack and the actor's
                /// occupation is Lifeguard.
                /// </summary>
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (!(target.CurrentInteraction is PanicAttack))
                    {
                        return false;
                    }
                    return a.Occupation is Lifeguard;
                }

                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    return LocalizeString(actor.IsFemale, "Rescue");
                }
            }

            public static readonly InteractionDefinition Singleton = new Definition();
		    /// <summary>
		    /// Route being travelled. GoHereLifeguardTone can replace it through
		    /// ILifeguardInteraction.CurrentRoute when the walk style changes, and Run's loop then
		    /// follows the replacement.
		    /// </summary>
		    public Route mRoute = null;

            /// <summary>
            /// Tube prop created during the rescue. Ownership passes to RouteToShore when the
            /// victim's continuation is accepted; otherwise Cleanup destroys it.
            /// </summary>
            private ObjectGuid mTubeGuid = ObjectGuid.InvalidObjectGuid;
            public Sim.WalkStyle mCurrentWalkstyle = Sim.WalkStyle.Run;

            Tone[] mTones;

            /// <summary>
            /// Creates one tone per walk style, in the order Walk, Run, LifeguardRun, before
            /// base.Init. ConfigureInteraction relies on index 1 being Run.
            /// </summary>
            public override void Init(ref InteractionInstanceParameters parameters)
            {
               Sim actor = parameters.Actor as Sim;
               mTones = new Tone[]
                {
                    new GoHereLifeguardTone(actor, Sim.WalkStyle.Walk),
                    new GoHereLifeguardTone(actor, Sim.WalkStyle.Run),
                    new GoHereLifeguardTone(actor, Sim.WalkStyle.LifeguardRun)
                };
                SetAvailableTones(mTones);
                base.Init(ref parameters);
            }

            public override void ConfigureInteraction()
            {
                base.ConfigureInteraction();

                if (mTones != null)
                {
                    // Our default is run
                    this.CurrentTone = mTones[1];
                }
            }

            protected override bool Run()
            {

                // Bails out if the target has stopped panicking between Test and Run.
                PanicAttack p = Target.CurrentInteraction as PanicAttack;
                if (p == null)
                {
                    return false;
                }


                // Puts on the rescue outfit; GiveCPR.Cleanup changes back to Everyday once out of
                // the pool.
                Actor.SwitchToOutfitWithSpin(OutfitCategories.ActiveCareer, 0);

                
                
                    // Swims, excluding pools, to slot SimB of the victim's water jig, ignoring the
                    // jig itself as an obstacle.
                    mRoute = Actor.CreateRoute();

                    Jig j = p.mJig;
                    mRoute.SetOption(Route.RouteOption.IsPositionGoal, true);
                    mRoute.SetOption(Route.RouteOption.DontFaceDestination, true);
                    mRoute.SetOption2(Route.RouteOption2.UseSwimRoute,true);
                    mRoute.SetOption2(Route.RouteOption2.UseSwimPools,false);
                    mRoute.AddObjectToIgnoreForRoute(j.ObjectId);
                    mRoute.PlanToSlot(j, SocialJigTwoPerson.RoutingSlots.SimB);

                    ActivateTone();
                    bool mSucceded = false;

                    // A tone change during DoRoute stores a rebuilt route in mRoute. For example,
                    // picking LifeguardRun mid-swim makes the loop run that new route next. The
                    // loop ends when no replacement is left, and the last route's result decides.
                    while (mRoute != null)
                    {
                        Route route = mRoute;
                        mRoute = null;
                        mSucceded = Actor.DoRoute(route);
                    }

                    if (!mSucceded)
                    {
                        return false;
                    }

                    
                

                DeactivateTone();
                bool success = false;

                if (!SafeToSync())
                {
                    return false;
                }

                // SetLifeGuardArrived makes DrownDelegate finish the victim's loop, so the victim
                // is ready to join the sync started here as master.
                StandardEntry(false);
                LinkedInteractionInstance = p;
                p.SetLifeGuardArrived();
                Actor.LoopIdle();

                if (!StartSync(true, true))
                {
                    StandardExit(false, false);
                    return false;
                }

                BeginCommodityUpdates();

                // Takes over the victim's state machine and binds a new tube prop to it as
                // "rescuetube" before both actors play "RescueSim" and the joint exit.
                mCurrentStateMachine = p.mCurrentStateMachine;
               
                mTubeGuid = GlobalFunctions.CreateProp("accessoryRescueTube", ProductVersion.EP10, Vector3.OutOfWorld, 0, Vector3.UnitZ);

                mCurrentStateMachine.SetPropActor("rescuetube", mTubeGuid);

                SetActor("x", Actor);
                EnterState("x", "EnterLifeguard");

                mCurrentStateMachine.RequestState(false, "y", new string[] { "RescueSim" });
                mCurrentStateMachine.RequestState(true, "x", new string[] { "RescueSim" });

                AnimateJoinSims("ExitBoth");
                FinishLinkedInteraction(true);

                // The victim continues into RouteToShore. The lifeguard's GiveCPR uses the
                // scripted definition so its Test passes before the victim's injury begins.
                RouteToShore routeToShore = RouteToShore.Singleton.CreateInstance(Target, Target, GetPriority(), false, true) as RouteToShore;

                GiveCPR.Definition definition = new GiveCPR.Definition(true);
                GiveCPR Cpr = definition.CreateInstance(Target, Actor, GetPriority(), false, true) as GiveCPR;
                
                // Only when the victim accepts the continuation: a routing jig is copied from the
                // water jig, which PanicAttack.Cleanup destroys, and the tube is handed to
                // RouteToShore.
                if (Target.InteractionQueue.PushAsContinuation(routeToShore, true))
                {
                    SocialJigTwoPerson pJig = p.Jig;
                    if (pJig != null)
                    {
                        Jig routingJig = GlobalFunctions.CreateObjectOutOfWorld("lifeguardRescueWaterRouting_jig", ProductVersion.EP10) as Jig;

                        routingJig.SetPosition(pJig.Position);
                        routingJig.SetForward(pJig.ForwardVector);

                        routingJig.AddToWorld();

                        routeToShore.mJig = routingJig;
                    }
                    routeToShore.mTubeGuid = mTubeGuid;
                    mTubeGuid = ObjectGuid.InvalidObjectGuid;
                }
                
                // CPR is queued whether or not RouteToShore was accepted; GiveCPR waits for, or
                // gives up on, the injury itself.
                Actor.InteractionQueue.PushAsContinuation(Cpr, true);
                
                EndCommodityUpdates(true);
                StandardExit(false);
                
                // Task credit and the rescue count come after the joint animation and before Run
                // returns.
                Occupation.SimCompletedTask(Actor, TaskId.Rescue, Target);

               Lifeguard lifeguardCareer = Actor.Occupation as Lifeguard;

                if (lifeguardCareer != null)
                {
                    lifeguardCareer.IncrementNumRescues();

                }

                return success;
            }

            /// <summary>
            /// Destroys the tube only if it was never handed over, and removes the travelling
            /// callback the LifeguardRun tone may have added.
            /// </summary>
            public override void Cleanup()
            {
                if (mTubeGuid != ObjectGuid.InvalidObjectGuid)
                {
                    Simulator.DestroyObject(mTubeGuid);
                    mTubeGuid = ObjectGuid.InvalidObjectGuid;
                }
                Actor.RoutingComponent.RemoveTravellingEventCallback(LifeguardRunRouteCallback);
                base.Cleanup();
            }

            /// <summary>
            /// Travelling-event handler added by GoHereLifeguardTone.Begin; it fires every
            /// kSlowMoReactionTimeToCheck while the slow-motion run is active.
            /// </summary>
            public void LifeguardRunRouteCallback(RouteEvent re, Sim.WalkStyle walkStyle)
            {
                PlayLifeguardRunReactions(Actor);
            }

            #region ILifeguardInteraction Members

            /// <summary>
            /// Explicit interface members let GoHereLifeguardTone read and replace this
            /// interaction's walk style and route.
            /// </summary>
            Sim.WalkStyle ILifeguardInteraction.CurrentWalkStyle
            {
                get
                {
                    return this.mCurrentWalkstyle;
                }
                set
                {
                    this.mCurrentWalkstyle = value;
                }
            }

            Route ILifeguardInteraction.CurrentRoute
            {
                get
                {
                    return this.mRoute;
                }
                set
                {
                    this.mRoute = value;
                }
            }
            #endregion
        }

        #endregion
        #region Route To Shore

        /// <summary>
        /// The victim's step after a water rescue: marks the swim posture as rescued, idles, then
        /// continues into a real FakeInjury that takes over the tube.
        /// </summary>
        private sealed class RouteToShore : Interactions.Interaction<Sim, Sim>
        {
            /// <summary>
            /// Routing jig placed by Rescue at the water jig's spot; destroyed in Cleanup.
            /// </summary>
            public Jig mJig = null;
            /// <summary>
            /// Tube received from Rescue; passed on to FakeInjury if that push succeeds, otherwise
            /// destroyed in Cleanup.
            /// </summary>
            public ObjectGuid mTubeGuid = ObjectGuid.InvalidObjectGuid;

            public RouteToShore() { }

            public static readonly InteractionDefinition Singleton = new Definition();
            private sealed class Definition : SoloSimInteractionDefinition<RouteToShore>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                   return true;
                }
                protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
                {
                    // Shares the "PanicAttack" display name with the drowning interaction.
                    return LocalizeString(actor.IsFemale, "PanicAttack");
                }
            }
            protected override bool Run()
            {

                // When still swimming, both the posture flag and its state machine's "Rescued"
                // parameter are set.
                SwimmingInPool swimming = Actor.Posture as SwimmingInPool;
                if (swimming != null)
                {
                    swimming.mRescued = true;
                    if (swimming.CurrentStateMachine != null)
                    {
                        swimming.CurrentStateMachine.SetParameter("Rescued", true);
                    }
                }

                Actor.LoopIdle();
                // Short idle before the injury begins.
                DoTimedLoop(3f, ExitReason.Default);

                // mIsFake is false, so this is a real injury; no job is set, so the victim is not
                // registered for rescue.
                FakeInjury fi = FakeInjury.Singleton.CreateInstance(Actor, Actor, GetPriority(), false, true) as FakeInjury;
                fi.mIsFake = false;

                if (Actor.InteractionQueue.PushAsContinuation(fi, true))
                {
                    fi.mTubeGuid = mTubeGuid;
                    mTubeGuid = ObjectGuid.InvalidObjectGuid;
                }

                return true;
            }

            public override void Cleanup()
            {
                if (mJig != null)
                {
                    mJig.Destroy();
                    mJig = null;
                }

                if (mTubeGuid != ObjectGuid.InvalidObjectGuid)
                {
                    Simulator.DestroyObject(mTubeGuid);
                    mTubeGuid = ObjectGuid.InvalidObjectGuid;
                }
                base.Cleanup();
            }
        }

        #endregion
        #region Lifeguard Run Tone

        /// <summary>
        /// One tone per walk style for the Rescue route: it requests that walk style, reroutes a
        /// route already under way, and for LifeguardRun adds the bystander-reaction callback.
        /// </summary>
        public class GoHereLifeguardTone : Tone
        {
            private const string sLocalizationKey = "Gameplay/Core/Terrain/GoHere";

            /// <summary>
            /// Sim captured at construction; its routing component is the one checked and rerouted
            /// in Begin and End.
            /// </summary>
            private Sim mActor;
            private Sim.WalkStyle mWalkStyle;

            protected static string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString("Gameplay/Core/Terrain/GoHere" + ":" + name, parameters);
            }

            private GoHereLifeguardTone()
            { }

            public GoHereLifeguardTone(Sim actor, Sim.WalkStyle type)
            {
                mActor = actor;
                mWalkStyle = type;
            }

            /// <summary>
            /// Unknown walk styles fall back to a fixed English placeholder instead of a localized
            /// name.
            /// </summary>
            public override string Name()
            {
                switch (mWalkStyle)
                {
                    case Sim.WalkStyle.Run:
                        return LocalizeString("Run");
                    case Sim.WalkStyle.Walk:
                        return LocalizeString("Walk");
                    case Sim.WalkStyle.LifeguardRun:
                        return LocalizeString("LifeguardRun");
                    default:
                        return "You need to localize any new walkStyle Tone.";
                }
            }

            public override string Description()
            {
                switch (mWalkStyle)
                {
                    case Sim.WalkStyle.Run:
                        return LocalizeString("RunTooltip");
                    case Sim.WalkStyle.Walk:
                        return LocalizeString("WalkTooltip");
                    case Sim.WalkStyle.LifeguardRun:
                        return LocalizeString("LifeguardRunTooltip");
                    default:
                        return "You need to localize any new walkStyle Tone descriptions.";
                }
            }

            /// <summary>
            /// LifeguardRun needs a Lifeguard occupation and a CareerLevel of at least
            /// kSlowMoLevelRequired. For example, a level 7 lifeguard with default tuning gets only
            /// Walk and Run; other tones defer to the base test.
            /// </summary>
            public override bool Test(InteractionInstance ii, out StringDelegate reason)
            {
                // If this tone requires the lifeguard run and the actor doesn't qualify, disallow it.
                if (mWalkStyle == Sim.WalkStyle.LifeguardRun)
                {
                    Sim actor = ii.InstanceActor;
                    bool validOccupation = actor.Occupation != null;
                    bool lifeguard = validOccupation && actor.Occupation.mCareerGuid == OccupationNames.Lifeguard;
                    bool sufficientLevel = validOccupation && actor.Occupation.CareerLevel >= kSlowMoLevelRequired;
                    if (!lifeguard || !sufficientLevel)
                    {
                        reason = null;
                        return false;
                    }
                }

                return base.Test(ii, out reason);
            }

            public override void Begin(InteractionInstance interactionInstance)
            {
                // For LifeguardRun, the interaction is cast to ILifeguardInteraction to get its
                // travelling callback, so only such interactions may carry this tone.
                interactionInstance.RequestWalkStyle(this.mWalkStyle);

                if (this.mWalkStyle == Sim.WalkStyle.LifeguardRun)
                {
                    ILifeguardInteraction guardInteraction = interactionInstance as ILifeguardInteraction;
                    this.mActor.RoutingComponent.AddTravellingEventCallback(guardInteraction.LifeguardRunRouteCallback, kSlowMoReactionTimeToCheck);
                }

                // If the Sim is already routing on its own route with a different walk style, the
                // route is rebuilt via OnWalkStyleChange and stored as CurrentRoute for Rescue's
                // loop to follow.
                if (this.mActor.RoutingComponent.IsRouting && this.mActor.RoutingComponent.GetCurrentRouteAction() != null && this.mActor.RoutingComponent.RoutingParent == null
                    && this.mActor.SimRoutingComponent.CurrentWalkStyle != this.mWalkStyle)
                {
                    ILifeguardInteraction lifeguardInteraction = interactionInstance as ILifeguardInteraction;
                    lifeguardInteraction.CurrentRoute = this.mActor.RoutingComponent.GetCurrentRouteAction().OnWalkStyleChange();
                    lifeguardInteraction.CurrentWalkStyle = this.mWalkStyle;
                }
            }

            public override void End(InteractionInstance interactionInstance, Tone newTone)
            {
                // Only the walk-style request is withdrawn here; the travelling callback from
                // Begin is removed by Rescue.Cleanup.
                interactionInstance.UnrequestWalkStyle(this.mWalkStyle);

                //Implying the interaction is done and the new tone is null.
                if (newTone == null)
                {
                    // With no following tone the interaction is ending, so a route still under way
                    // is rebuilt without this walk style and stored as CurrentRoute.
                    ILifeguardInteraction lifeguardInteraction = interactionInstance as ILifeguardInteraction;
                    if (this.mActor.RoutingComponent.IsRouting && this.mActor.RoutingComponent.GetCurrentRouteAction() != null && this.mActor.RoutingComponent.RoutingParent == null)
                    {
                        lifeguardInteraction.CurrentRoute = this.mActor.RoutingComponent.GetCurrentRouteAction().OnWalkStyleChange();
                    }
                }
            }

        }

        #endregion

        #endregion
    }

    #endregion

}
