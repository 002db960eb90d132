/*
 * Decides whether Sims may leave the current world and moves households between the home world and
 * the vacation, university and future worlds. The Can... methods return false to hide an option,
 * or return false with a greyed-out tooltip callback to disable it. The Trigger... methods build
 * travel interactions and queue them on a lead Sim. Those interactions gather the group, may spawn
 * a moving van and a suitcase, route the group, and then call GameStates to change worlds; on
 * arrival, other methods choose a home lot and place the Sims. The static PlayerMadeTravelRequest
 * flag is shared by all of these paths: it is set when a trip is requested and cleared when a
 * travel interaction finishes.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Telemetry;
using Sims3.Gameplay.TimeTravel;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Route = Sims3.SimIFace.Route;
using Sims3.UI.CAS;
using Sims3.Gameplay.RealEstate;

namespace Sims3.Gameplay.Visa
{
    public static class TravelUtil
    {
        /// <summary>
        /// Joined to each key with ":" by both LocalizeString overloads, so "ChinaFull" is looked
        /// up as "Gameplay/Visa/TravelUtil:ChinaFull".
        /// </summary>
        private const string sLocalizationKey = "Gameplay/Visa/TravelUtil";
        /// <summary>
        /// Only read by HasBlockingTransformBuff. When certain transform buffs are being ignored, a
        /// transform buff whose Guid equals this value does not block travel.
        /// </summary>
        private const ulong kCyberneticEnhancementsBuffStore = 5462585249724625664UL;
        /// <summary>
        /// Paired with each class's kIconNameHash to build the ThumbnailKey of the travel
        /// interactions that do not use the moving-van icon.
        /// </summary>
        private const uint kTravelIconGroupId = 0x2F7D0004;

        #region Tunables

        /// <summary>
        /// SpecialStoryProgressionAtUniversity does nothing when the day count is below this value.
        /// With the default of 1, a return on the same calendar day (0 days) simulates no terms.
        /// </summary>
        [Tunable, TunableComment("Positive Integer. The minimum number of home world days that must have elapsed "
            + "since last visiting a university world in order that academic story progression will occur "
            + "when returning to the university world")]
        private static int kAcademicStoryNumDaysThreshold = 1;

        /// <summary>
        /// Multiplied by the day count and rounded with Math.Round, which rounds halves to even.
        /// With the default of 0.5, 3 days gives 1.5, which rounds to 2 terms, while 5 days gives
        /// 2.5, which rounds to 2 terms.
        /// </summary>
        [Tunable, TunableComment("Float > 0. The number of academic terms that will be simulated in academic story progression "
            + "for each day that elapses in the home world since last visiting the university world")]
        private static float kNumTermsPerHomeWorldDay = 0.5f;

        [TunableComment("Float 0.0-1.0f. The percentage chance that if a Sim chooses a new degree from ChooseWeightRandomSuitableDegree() "
            + "that he will actually start it during StoryProgression when returning to the university world")]
        [Tunable]
        public static float kAcademicStoryChanceOfNewStart = 0.5f;

        /// <summary>
        /// Used by GetUniversityLotRentalRatio for non-dormitory lots only. The ratio is this value
        /// times the integer term length, so a term length of 2 gives 0.2 of the lot's Cost as
        /// rent.
        /// </summary>
        [Tunable, TunableComment("Float 0.0-1.0f. The percentage applied to lot values for determining rental move-in "
            + "price in University world")]
        public static float kRentalPercentageOfWorth = 0.10f;
        #endregion

        /// <summary>
        /// Shared across all travel paths. ShowTravelToVacationWorldDialog sets it when the dialog
        /// returns a result. The Can... checks read it to grey out a second request. The finally
        /// blocks of the travel interactions clear it, as does
        /// SitInMovingVanToTriggerTravelToUniversity.Cleanup and a cancelled EP11 confirmation.
        /// </summary>
        public static bool PlayerMadeTravelRequest = false;
        /// <summary>
        /// A value greater than zero replaces the interaction's TravelDuration in both the
        /// university and the vacation triggers. Zero or a negative value keeps the chosen
        /// duration.
        /// </summary>
        public static int sOverriddenTripLength = 0;

        /// <summary>
        /// Copied into a new list for each TripPlannerDialog, so the dialog never holds this
        /// tunable array itself.
        /// </summary>
        [Tunable, TunableComment("Range:  +ints  Description:  Trip duration lengths")]
        private static int[] kTravelDurations = new int[] { 1, 3, 5, 7, 11 };

        /// <summary>
        /// Read only by GetCostForSimWithAge, indices 0 to 4. Ages outside these five cost 0.
        /// </summary>
        [TunableComment("Range:  +ints  Description:  Cost to travel per age. This indexed for Child, Teen, YoungAdult, Adult, Elder.")]
        [Tunable]
        private static int[] kCostOfTravelingPerAge = new int[] { 10, 30, 150, 70, 70 };

        /// <summary>
        /// Only GetTripCost reads this array, by world name: France is 0, Egypt is 1 and China is
        /// 2. This differs from the China, Egypt, France order of kVacationWorldNames, so it must
        /// not be indexed by DestinationInfo.Index.
        /// </summary>
        [TunableComment("Range:  +ints  Description:  Cost to travel per day in France, Egypt, China.")]
        [Tunable]
        private static int[] kCostOfTravelingPerDay = new int[] { 100, 200, 300 };

        /// <summary>
        /// SitInCarToTriggerTravel arms an alarm with this many minutes. When the alarm fires,
        /// AddExitReasonToAllSims cancels the group route, so Run moves on to the world change even
        /// if the group never reaches the lot.
        /// </summary>
        [TunableComment("As soon as you are done using the phone or computer to trigger travel, we'll force "
            + "the household to travel within this time interval. Units: Sim Minutes. Positive Integer. "
            + "Initial GPE Default: 20.")]
        [Tunable]
        private static int kTravelToVacationWorldTimeout = 20;

        /// <summary>
        /// Used for the forced-travel alarm of both moving-van interactions, to the university and
        /// back home. SeeOffHouseholdMembersThatAreTravelling uses half of it with integer
        /// division, so the default of 40 gives a 20-minute wave and 41 would also give 20.
        /// </summary>
        [Tunable, TunableComment("As soon as you are done pulling out the suitcase during the travel to University "
            + "flow, we'll force the household to travel within this time interval. Units: Sim Minutes. Positive Integer. "
            + "Initial GPE Default: 40.")]
        private static int kTravelToUniversityWorldTimeout = 40;

        /// <summary>
        /// Index 0 becomes mfMinRadius and index 1 becomes mfMaxRadius in both arrival routes, so
        /// the array needs at least two entries. The defaults give a ring of 3 to 7 around the door
        /// or target.
        /// </summary>
        [Tunable, TunableComment("When the sims arrive at vacation world, this is the radial range around the front door "
            + "where they attempt to perform the Arrive interaction. For mailbox and PostBox, we use the minimum value. "
            + "Type: float array. Fixed length 2. Minimum then maximum number. Initial GPE Default: {3, 7}.")]
        public static float[] kMinimumAndMaximumDistanceForRadialRangeRouteOnArrival = new float[] { 3f, 7f };

        #region Vacation World Name Stuff
        /// <summary>
        /// The order here defines destination indices 0 = China, 1 = Egypt, 2 = France.
        /// DestinationInfoIndex, GetVisas and GetPartnershipBonuses all rely on it, so the parallel
        /// DestinationInfo arrays below must keep the same length and order.
        /// </summary>
        internal static WorldName[] kVacationWorldNames = new WorldName[] { WorldName.China, WorldName.Egypt, WorldName.France };
        private static string[] kVacationWorldFileNames = new string[] { "", "Egypt.world", "" };
        private static string[] DestinationInfoImage = new string[] { "glb_i_beijing", "glb_i_cairo", "glb_i_paris" };
        private static string[] DestinationInfoConfirmImage = new string[] { "trip_planner_beijing", "trip_planner_egypt", "trip_planner_paris" };
        /// <summary>
        /// These strings are localized once, when the class is first initialized, not each time the
        /// dialog opens.
        /// </summary>
        private static string[] DestinationInfoName = new string[] { TravelUtil.LocalizeString("ChinaFull"), TravelUtil.LocalizeString("EgyptFull"), TravelUtil.LocalizeString("FranceFull") };
        private static string[] DestinationInfoDescription = new string[] { TravelUtil.LocalizeString("ChinaDescription"), TravelUtil.LocalizeString("EgyptDescription"), TravelUtil.LocalizeString("FranceDescription") };
        private static string[] DestinationInfoComfirmDescription = new string[] { TravelUtil.LocalizeString("ChinaConfirmDescription"), TravelUtil.LocalizeString("EgyptConfirmDescription"), TravelUtil.LocalizeString("FranceConfirmDescription") };
        /// <summary>
        /// Becomes DestinationInfo.Index. SimTravelInfo uses it to index the per-world visa list
        /// and the partnership bonus array.
        /// </summary>
        private static int[] DestinationInfoIndex = new int[] { 0, 1, 2 };

        /// <summary>
        /// An immutable description of one destination, handed to TripPlannerDialog. WorldName is
        /// internal so that TriggerTravelToVacationWorld can cast the dialog's chosen destination
        /// back and read the world.
        /// </summary>
        public class DestinationInfo : TripPlannerDialog.IDestinationInfo
        {
            private string mImage;
            private string mName;
            private string mDescription;
            private string mConfirmImage;
            private string mConfirmDescription;
            private int mIndex;
            private WorldName mWorldName;

            public string Image
            {
                get
                {
                    return mImage;
                }
            }

            public string Name
            {
                get
                {
                    return mName;
                }
            }

            public string Description
            {
                get
                {
                    return mDescription;
                }
            }

            public string ConfirmImage
            {
                get
                {
                    return mConfirmImage;
                }
            }

            public string ConfirmDescription
            {
                get
                {
                    return mConfirmDescription;
                }
            }

            public int Index
            {
                get
                {
                    return mIndex;
                }
            }

            internal WorldName WorldName
            {
                get
                {
                    return mWorldName;
                }
            }

            public DestinationInfo(string image, string name, string description, string confirmImage, string confirmDescription, int index, WorldName worldName)
            {
                mImage = image;
                mName = name;
                mDescription = description;
                mConfirmImage = confirmImage;
                mConfirmDescription = confirmDescription;
                mIndex = index;
                mWorldName = worldName;
            }

            /// <summary>
            /// The dialog passes in a Sim's visa level; the day limit comes entirely from
            /// VisaManager.GetMaxTripDuration.
            /// </summary>
            public int MaxBaseDuration(int visaLevel)
            {
                return VisaManager.GetMaxTripDuration(visaLevel);
            }

            /// <summary>
            /// Covers only the per-day part of the price. Per-Sim age costs travel separately in
            /// SimTravelInfo.Cost.
            /// </summary>
            public int BaseCost(int simDays)
            {
                return GetTripCost(simDays, mWorldName);
            }
        }

        /// <summary>
        /// One row per household member in the trip planner, built by
        /// ShowTravelToVacationWorldDialog. A non-null InvalidReason marks a Sim who cannot go.
        /// </summary>
        public class SimTravelInfo : TripPlannerDialog.ISimTravelInfo
        {
            private SimDescription mSimDesc;
            private int mCost;
            private int mDurationModifier;
            private string mInvalidReason;
            private List<int> mVisaLevels;
            private int[] mPartnershipBonus;

            public ISimDescription SimDescription
            {
                get
                {
                    return mSimDesc;
                }
            }

            public int Cost
            {
                get
                {
                    return mCost;
                }
            }

            /// <summary>
            /// Adds the trait bonus to the partnership bonus of the chosen destination. For
            /// example, a durationMod of 1 plus 2 bonus days at index 1 (Egypt) gives 3.
            /// locationIndex must be 0 to 2, because GetPartnershipBonuses always builds three
            /// entries.
            /// </summary>
            public int DurationModifier(int locationIndex)
            {
                return mDurationModifier + mPartnershipBonus[locationIndex];
            }

            public string InvalidReason
            {
                get
                {
                    return mInvalidReason;
                }
            }

            public SimTravelInfo(SimDescription desc, int cost, int durationMod, string reason, List<int> visaLevels, int[] partnershipBonus)
            {
                mSimDesc = desc;
                mCost = cost;
                mDurationModifier = durationMod;
                mInvalidReason = reason;
                mVisaLevels = visaLevels;
                mPartnershipBonus = partnershipBonus;
            }

            /// <summary>
            /// mVisaLevels comes from GetVisas in kVacationWorldNames order, so destInfo.Index
            /// addresses the matching world's level.
            /// </summary>
            public int VisaLevel(TripPlannerDialog.IDestinationInfo destInfo)
            {
                return mVisaLevels[destInfo.Index];
            }
        }

        #endregion Vacation World Name Stuff

        /// <summary>
        /// Stores the Sim and key so the tooltip text is localized only when the UI invokes the
        /// callback, not when the check runs.
        /// </summary>
        private class GreyedOutTooltipHelper
        {
            private Sim mActor;
            private string mKey;
            private bool bUseActorAsLocalizationArgument;

            internal GreyedOutTooltipHelper(Sim actor, string localizationKey, bool useActorAsLocalizationArgument)
            {
                this.mActor = actor;
                this.mKey = localizationKey;
                this.bUseActorAsLocalizationArgument = useActorAsLocalizationArgument;
            }

            /// <summary>
            /// Localizes with the actor's gender, passing the actor as a format argument only when
            /// requested. The EditTownInvalid keys are built with the flag off.
            /// </summary>
            public string TextTextAndAway()
            {
                if (bUseActorAsLocalizationArgument)
                    return TravelUtil.LocalizeString(this.mActor.IsFemale, this.mKey, new object[] { this.mActor });
                else
                    return TravelUtil.LocalizeString(this.mActor.IsFemale, this.mKey);
            }
        }

        #region TravelImplementationStuff

        /// <summary>
        /// Returns false without setting callback for hard blocks: no actor, a Sim younger than
        /// young adult, on vacation, in the future world, EP9 missing, or Ensorcelled. These hide
        /// the option. Every other block sets callback to a greyed-out tooltip, and the first check
        /// that creates a tooltip normally decides which key is shown.
        /// </summary>
        public static bool CanSimTriggerTravelToUniversityWorld(Sim actor, ref GreyedOutTooltipCallback callback)
        {
            if (actor == null || !actor.SimDescription.YoungAdultOrAbove) return false;
            if (GameUtils.IsOnVacation()) return false;
            if (GameUtils.IsFutureWorld()) return false;
            if (!GameUtils.IsInstalled(ProductVersion.EP9)) return false;
            if (actor.BuffManager.HasElement(BuffNames.Ensorcelled)) return false;

            GreyedOutTooltipHelper tooltip = null;

            if (tooltip == null && actor.DegreeManager != null && actor.DegreeManager.HasCompletedAllDegrees())
            {
                tooltip = new GreyedOutTooltipHelper(actor, "AlreadyHasAllDegrees", true);
            }
            if (tooltip == null && (actor.SimDescription.IsVisuallyPregnant || actor.SimDescription.IsPregnant) || actor.BuffManager.HasElement(BuffNames.MalePregnancy))
            {
                tooltip = new GreyedOutTooltipHelper(actor, "IsPregnant", true);
            }

            if (tooltip == null && actor.BuffManager.HasElement(BuffNames.VampireBite))
            {
                tooltip = new GreyedOutTooltipHelper(actor, "VampireBite", true);
            }


            if (tooltip == null && Passport.Passport.IsHouseholdSimAwayInPassport(actor.Household))
            {
                tooltip = new GreyedOutTooltipHelper(actor, "SimInPassport", true);
            }

            if (tooltip == null)
            {
                // Inside this loop, the dying and aging-down tooltips can be replaced by a later
                // household member. ParentsOutOfTown ends the loop at once, so it wins whenever it
                // is reached.
                foreach (Sim sim in actor.Household.AllActors)
                {
                    if (sim.IsDying())
                    {
                        tooltip = new GreyedOutTooltipHelper(actor, "FamilyMemberIsDying", true);
                    }
                    else if (sim.Autonomy.SituationComponent.InSituationOfType(typeof(ParentsLeavingTownSituation)))
                    {
                        tooltip = new GreyedOutTooltipHelper(actor, "ParentsOutOfTown", true);
                        break;
                    }
                    else if (sim.InteractionQueue.HasInteractionOfType(AgeDown.Singleton))
                    {
                        tooltip = new GreyedOutTooltipHelper(actor, "SomeoneIsAgingDown", true);
                    }
                }
            }

            // Another trip was already requested and has not finished yet, so a second request is
            // greyed out.
            if (tooltip == null && PlayerMadeTravelRequest)
            {
                tooltip = new GreyedOutTooltipHelper(actor, "AnotherTravelRequested", true);
            }

            if (tooltip == null && actor.BuffManager != null && actor.BuffManager.HasTransformBuff())
            {
                tooltip = new GreyedOutTooltipHelper(actor, "NoTravelWhileTransformed", true);
            }

            string errMsg = null;
            // The error text is discarded here, so the generic EditTownInvalid key is always used.
            // The key is shown without the actor as an argument.
            if (tooltip == null && !InWorldSubState.IsEditTownValid(actor.LotHome, ref errMsg))
            {
                tooltip = new GreyedOutTooltipHelper(actor, "EditTownInvalid", false);
            }

            if (tooltip != null)
            {
                callback = new GreyedOutTooltipCallback(tooltip.TextTextAndAway);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Picks a lead Sim: the selected Sim if it is travelling, otherwise the first traveler. It
        /// queues SitInMovingVanToTriggerTravelToUniversity on the lead, targeting a far lot, and
        /// queues a see-off interaction on every household member who stays. Nothing is queued when
        /// the traveler list is null or empty, or when no lot can be found.
        /// </summary>
        public static void TriggerTravelToUniversityWorld(List<SimDescription> travelers, int tuitionCost)
        {
            if (travelers == null || travelers.Count < 1)
                return;

            List<ulong> simGuids = new List<ulong>();
            List<Sim> simList = new List<Sim>();
            Sim selectedSim = null;
            if (travelers.Contains(PlumbBob.SelectedActor.SimDescription))
                selectedSim = PlumbBob.SelectedActor;

            foreach (SimDescription sd in travelers)
            {
                Sim simObj = sd.CreatedSim;
                // simGuids receives every traveler's id, the lead's included, because the world
                // change needs all of them. simList only collects Sims once a lead is known; it is
                // handed to the interaction as the followers who route with the lead.
                simGuids.Add(sd.SimDescriptionId);
                if (selectedSim == null)
                    selectedSim = simObj;
                else
                    simList.Add(simObj);
            }

            // With EP11 installed, banned opportunities are removed for the whole party. The lead
            // is added only for that call and then removed, so simList returns to being the
            // follower list the interaction expects.
            if (GameUtils.IsInstalled(ProductVersion.EP11))
            {
                ITimePortal ogp = CauseEffectService.OpportunityPortal;

                simList.Add(selectedSim);
                if (ogp != null)
                    ogp.RemoveBannedOpportunities(simList);
                simList.Remove(selectedSim);
            }

            // The van drives toward the lot farthest from where the lead stands. If there is none,
            // the world lot is used. If both are null, the method returns before any interaction
            // is queued, so no one waves either.
            Lot lotToUse = LotManager.GetFarthestLot(selectedSim.LotCurrent);
            if (lotToUse == null)
                lotToUse = LotManager.GetWorldLot();

            if (lotToUse == null)
                return;

            // Create a list of the other household members
            List<Sim> otherHouseholdSims = new List<Sim>();
            // Non-travelers are taken from Household.Sims by checking whether their descriptions
            // are in the traveler list.
            foreach (Sim sim in selectedSim.Household.Sims)
            {
                if (!travelers.Contains(sim.SimDescription))
                {
                    otherHouseholdSims.Add(sim);
                }
            }

            // Plan and trigger the journey
            Vector3 gatherLocation = GatheringPointOnLot(selectedSim.LotHome);
            SitInMovingVanToTriggerTravelToUniversity intr = SitInMovingVanToTriggerTravelToUniversity.Singleton.CreateInstance(
                lotToUse, selectedSim, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), false, false) as SitInMovingVanToTriggerTravelToUniversity;
            if (intr != null)
            {
                intr.TravelingSims = simList;
                intr.TravelingSimsGuids = simGuids;
                intr.TravelCost = tuitionCost;
                // The trip length is the integer value of GlobalTermLength times 7 days. For
                // example, a value of 2 gives 14 days.
                intr.TravelDuration = (int)AcademicCareer.GlobalTermLength * 7;
                intr.GatherLocation = gatherLocation;
                // AddNext places the trip directly after the lead's current interaction instead of
                // at the end of the queue.
                selectedSim.InteractionQueue.AddNext(intr);
            }

            // Have household members see the traveler off
            foreach (Sim sim in otherHouseholdSims)
            {
                // Each staying Sim targets itself and shares gatherLocation, so it walks to the
                // same point the travelers gather at and waves.
                SeeOffHouseholdMembersThatAreTravelling intr3 = SeeOffHouseholdMembersThatAreTravelling.Singleton.CreateInstance(
                     sim, sim, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), false, true) as SeeOffHouseholdMembersThatAreTravelling;
                intr3.GatherLocation = gatherLocation;
                sim.InteractionQueue.AddNext(intr3);
            }
        }

        /// <summary>
        /// The same lead-selection and queuing pattern as the trip to the university, but the
        /// caller decides who stays, no cost is charged, and there is no EP11 opportunity step.
        /// Null or empty travelers returns without doing anything.
        /// </summary>
        public static void TriggerTravelHomeFromUniversity(List<Sim> travelers, List<Sim> nonTravelers)
        {
            if (travelers == null || travelers.Count == 0) return;

            List<ulong> simGuids = new List<ulong>();
            List<Sim> simList = new List<Sim>();
            Sim selectedSim = null;

            if (travelers.Contains(PlumbBob.SelectedActor))
                selectedSim = PlumbBob.SelectedActor;

            foreach (Sim sim in travelers)
            {
                simGuids.Add(sim.SimDescription.SimDescriptionId);
                if (selectedSim == null)
                    selectedSim = sim;
                else
                    simList.Add(sim);
            }

            // Uses the same farthest-lot and world-lot fallback as the outbound trip. When both
            // are null, nothing is queued.
            Lot lotToUse = LotManager.GetFarthestLot(selectedSim.LotCurrent);
            if (lotToUse == null)
                lotToUse = LotManager.GetWorldLot();

            if (lotToUse != null)
            {
                // Plan and trigger the journey
                Vector3 gatherLocation = GatheringPointOnLot(selectedSim.LotHome);
                SitInMovingVanToTriggerTravelHome intr = SitInMovingVanToTriggerTravelHome.Singleton.CreateInstance(
                lotToUse, selectedSim, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), false, false) as SitInMovingVanToTriggerTravelHome;
                if (intr != null)
                {
                    intr.TravelingSims = simList;
                    intr.TravelingSimsGuids = simGuids;
                    intr.GatherLocation = gatherLocation;
                    selectedSim.InteractionQueue.AddNext(intr);
                }

                // Staying Sims are optional here; a null list simply means nobody waves.
                if (nonTravelers != null)
                {
                    foreach (Sim sim in nonTravelers)
                    {
                        SeeOffHouseholdMembersThatAreTravelling intr2 = SeeOffHouseholdMembersThatAreTravelling.Singleton.CreateInstance(sim
                        , sim, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), false, true)
                        as SeeOffHouseholdMembersThatAreTravelling;
                        intr2.GatherLocation = gatherLocation;
                        sim.InteractionQueue.AddNext(intr2);
                    }
                }
            }
        }

        /// <summary>
        /// A Sim targets itself, walks to within 3 units of the gathering point, then repeats a
        /// wave-goodbye animation until its single timed stage runs out.
        /// </summary>
        public sealed class SeeOffHouseholdMembersThatAreTravelling : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            private Vector3 mGatherLocation = Vector3.Empty;
            public Vector3 GatherLocation
            {
                get { return mGatherLocation; }
                set { mGatherLocation = value; }
            }

            /// <summary>
            /// Uses one TimedStage of half the university travel timeout, 20 minutes with the
            /// default of 40. The stage must be assigned before base.ConfigureInteraction runs.
            /// </summary>
            public override void ConfigureInteraction()
            {
                List<Stage> stages = new List<Stage>();
                TimedStage stage = new TimedStage(GetInteractionName(), kTravelToUniversityWorldTimeout / 2, false, false, false);
                stages.Add(stage);

                Stages = stages;

                base.ConfigureInteraction();
            }

            /// <summary>
            /// If the route to the gathering point fails, no stage starts, no wave plays, and Run
            /// returns false.
            /// </summary>
            protected override bool Run()
            {
                bool bSucceeded = RouteToGatheringLocation();
                if (bSucceeded)
                {
                    StartStages();
                    // DoLoop calls PerformLoop on each iteration until an exit reason appears,
                    // such as the timed stage ending.
                    bSucceeded = DoLoop(ExitReason.Default, new InteractionInstance.InsideLoopFunction(PerformLoop), mCurrentStateMachine);
                }
                return bSucceeded;
            }

            public void PerformLoop(StateMachineClient smc, InteractionInstance.LoopData loopData)
            {
                // Wave goodbye to the travelers
                this.Actor.PlaySoloAnimation("a_react_wave_goodbye_x", true, ProductVersion.EP9);
            }

            /// <summary>
            /// The route counts as a success only if both the plan to the point and the route
            /// itself succeed; a failed plan skips DoRoute.
            /// </summary>
            private bool RouteToGatheringLocation()
            {
                float minDist = 3f;
                Route r = Actor.CreateRoute();
                return r.PlanToPointRadius(mGatherLocation, minDist).Succeeded() && Actor.DoRoute(r);
            }

            /// <summary>
            /// Test always passes because this interaction is only created and queued in code,
            /// never offered in a menu.
            /// </summary>
            private sealed class Definition : InteractionDefinition<Sim, Sim, SeeOffHouseholdMembersThatAreTravelling>
            {
                protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Run charges the tuition and warns when young children or pets stay behind. It then
        /// routes the group to the gathering point, spawns a van and a suitcase, and routes
        /// everyone toward the target lot under a forced-travel alarm. Finally it tries the world
        /// change, which refunds the tuition if the boarding check fails.
        /// </summary>
        public sealed class SitInMovingVanToTriggerTravelToUniversity : RouteWithSuitcaseAndMovingVanBase<Lot>
        {
            private readonly ulong kIconNameHash = ResourceUtils.HashString64("w_goonvacation");
            private readonly WorldName kUniversityWorldName = WorldName.University;

            private int mTravelCost;
            private int mTravelDuration;
            /// <summary>
            /// The followers only. The lead is the Actor and is added separately when boarding is
            /// checked.
            /// </summary>
            private List<Sim> mAdditionalTravelingSims;
            /// <summary>
            /// The ids of everyone travelling, lead included, passed unchanged to
            /// GameStates.TravelToVacationWorld.
            /// </summary>
            private List<ulong> mTravelingSimsGuids;
            private Vector3 mGatherLocation = Vector3.Empty;
            /// <summary>
            /// kInvalidHandle means no alarm is armed. RemoveTriggerAlarm resets the handle to this
            /// value so the alarm is removed at most once.
            /// </summary>
            private AlarmHandle mTriggerWorldTransition = AlarmHandle.kInvalidHandle;

            public int TravelCost
            {
                get { return mTravelCost; }
                set { mTravelCost = value; }
            }

            public int TravelDuration
            {
                get { return mTravelDuration; }
                set { mTravelDuration = value; }
            }

            public List<Sim> TravelingSims
            {
                get { return mAdditionalTravelingSims; }
                set { mAdditionalTravelingSims = value; }
            }

            public List<ulong> TravelingSimsGuids
            {
                get { return mTravelingSimsGuids; }
                set { mTravelingSimsGuids = value; }
            }

            public Vector3 GatherLocation
            {
                get { return mGatherLocation; }
                set { mGatherLocation = value; }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Uses the "w_enroll_university" PNG in the group id that ProductVersionToGroupId
            /// gives for EP9.
            /// </summary>
            public override ThumbnailKey GetIconKey()
            {
                ThumbnailKey newKey = new ThumbnailKey(ResourceKey.CreatePNGKey("w_enroll_university",
                        ResourceUtils.ProductVersionToGroupId(ProductVersion.EP9)), ThumbnailSize.Large);
                return newKey;
            }

            /// <summary>
            /// Whatever step fails (gathering, van, suitcase or routing),
            /// TriggerTravelToUniversityWorld still runs and Run returns true. The finally block
            /// clears PlayerMadeTravelRequest even if an exception escapes.
            /// </summary>
            protected override bool Run()
            {
                try
                {
                    // Pay tuition / book and cleaning service / etc
                    Actor.ModifyFunds(-TravelCost);

                    AssurePlayerThatBabiesAndToddlersAreFine();

                    // A failed gathering route skips the van, the suitcase and the lot route, and
                    // goes straight to the travel attempt.
                    if (RouteGroupToGatheringLocation())
                    {
                        //Play tense music for a while
                        Audio.StartObjectSound(Actor.ObjectId, "sting_ep9_goodbye_move", false);

                        if (CreateMovingVan())
                        {
                            // When the target is the world-lot fallback, the group is not walked
                            // anywhere and travel is attempted immediately.
                            if (!Target.IsWorldLot)
                            {
                                // Pick up and carry the suitcase
                                CreateAndCarrySuitCase();

                                // Set an alarm to force the group to travel after N minutes have lapsed
                                mTriggerWorldTransition = AlarmManager.Global.AddAlarm(kTravelToUniversityWorldTimeout, TimeUnit.Minutes, new AlarmTimerCallback(AddExitReasonToAllSims), "AlarmForceTransitionToUniversityWorld", AlarmType.AlwaysPersisted, Actor);

                                // Route the entire group
                                mRoute = Actor.CreateRoute();
                                // The lot route is stored in mRoute. The base OnRouteFinished
                                // destroys the van only when the finished route is this stored
                                // one.
                                this.Target.PlanToLot(mRoute);

                                // The result is ignored, so a failed or cancelled route still
                                // leads to the suitcase being put away and to the travel attempt.
                                Actor.DoRouteWithFollowers(mRoute, mAdditionalTravelingSims);

                                // Put the suitcase into the inventory
                                PutAwayAndDestorySuitCase(true);
                            }
                        }
                    }

                    // Trigger travel
                    TriggerTravelToUniversityWorld();
                    return true;
                }
                finally
                {
                    PlayerMadeTravelRequest = false;
                }
            }

            /// <summary>
            /// Clears the flag and removes the alarm before the base Cleanup destroys any suitcase
            /// and van, so an armed alarm cannot fire against a finished interaction.
            /// </summary>
            public override void Cleanup()
            {
                PlayerMadeTravelRequest = false;
                RemoveTriggerAlarm();
                base.Cleanup();
            }

            private void RemoveTriggerAlarm()
            {
                if (mTriggerWorldTransition != AlarmHandle.kInvalidHandle)
                {
                    AlarmManager.Global.RemoveAlarm(mTriggerWorldTransition);
                    mTriggerWorldTransition = AlarmHandle.kInvalidHandle;
                }
            }

            /// <summary>
            /// Removes the alarm first so it cannot cancel Sims in the middle of the transition. It
            /// then checks every traveler and either changes worlds or refunds and cancels.
            /// </summary>
            private void TriggerTravelToUniversityWorld()
            {
                RemoveTriggerAlarm();

                // Copies the list so that adding the Actor below does not change TravelingSims
                // itself.
                List<Sim> gatheredTravelers
                    = new List<Sim>(TravelingSims);        // make a copy of the original list

                // Make sure the selected Sim is in the traveling list
                gatheredTravelers.Add(Actor);

                // Lets figure out if anyone cancelled
                if (TravelUtil.FinalBoardingCall(Actor.Household, gatheredTravelers, WorldName.University, false))
                {
                    // Tell the vendor situation to get lost
                    ForeignVisitorsSituation.ForceKillForeignVisitorsSituation();
                    HolographicProjectionSituation.ForceKillHolographicVisitorsSituation();

                    Camera.SetView(Sims3.UI.CameraView.Subject, false, true);

                    int duration = 0;
                    if (sOverriddenTripLength > 0)
                        duration = sOverriddenTripLength;
                    else
                        duration = TravelDuration;

                    // Takes the largest LastTimeAtUniversity among the travelers, starting from
                    // int.MinValue so that any recorded value wins.
                    int daysSpentInUniversity = int.MinValue;
                    foreach (Sim sim in gatheredTravelers)
                    {
                        if (daysSpentInUniversity < sim.DegreeManager.LastTimeAtUniversity)
                        {
                            daysSpentInUniversity = sim.DegreeManager.LastTimeAtUniversity;
                        }
                    }

                    // The day count stays -1 when no traveler has a value of 0 or more. For
                    // example, a latest visit on day 10 with 15 elapsed calendar days gives 5.
                    int numDaysSinceLastInUniversity = -1;
                    if (daysSpentInUniversity >= 0)
                    {
                        numDaysSinceLastInUniversity = SimClock.ElapsedCalendarDays() - daysSpentInUniversity;
                    }

                    GameStates.TravelToVacationWorld(kUniversityWorldName, mTravelingSimsGuids, duration, numDaysSinceLastInUniversity);
                }
                else
                {
                    // Boarding failed. The notification carries the tuition amount, the money is
                    // returned, and every Sim that is not dying is cancelled by script so queued
                    // routing stops.
                    Actor.ShowTNSIfSelectable(TravelUtil.LocalizeString(Actor.IsFemale, "CantTravelTNS", new object[] { TravelCost }),
                        Sims3.UI.StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid);
                    Actor.ModifyFunds(TravelCost);

                    foreach (Sim sim in gatheredTravelers)
                    {
                        if (!sim.IsDying())
                            sim.AddExitReason(ExitReason.CanceledByScript);
                    }
                }
            }

            private void AssurePlayerThatBabiesAndToddlersAreFine()
            {
                TravelUtil.AssurePlayerThatBabiesAndToddlersAreFine(Actor, mAdditionalTravelingSims, false);
            }

            /// <summary>
            /// Callback of the forced-travel alarm. It snaps the camera to the subject and gives
            /// every follower and the lead a Canceled exit reason, which ends their current route.
            /// </summary>
            internal void AddExitReasonToAllSims()
            {
                Camera.SetView(Sims3.UI.CameraView.Subject, false, true);

                if (mAdditionalTravelingSims != null)
                {
                    foreach (Sim sim in mAdditionalTravelingSims)
                    {
                        sim.AddExitReason(ExitReason.Canceled);
                    }
                }
                Actor.AddExitReason(ExitReason.Canceled);
            }
            /// <summary>
            /// The lead routes within 1 unit of the gathering point with the followers in tow. The
            /// route is kept in mRoute, the field the base class compares in OnRouteFinished.
            /// </summary>
            private bool RouteGroupToGatheringLocation()
            {
                float minDist = 1f;
                this.mRoute = Actor.CreateRoute();
                return mRoute.PlanToPointRadius(mGatherLocation, minDist).Succeeded() && Actor.DoRouteWithFollowers(mRoute, mAdditionalTravelingSims);
            }

            /// <summary>
            /// The caller has already checked eligibility, so Test always passes.
            /// </summary>
            private sealed class Definition : InteractionDefinition<Sim, Lot, SitInMovingVanToTriggerTravelToUniversity>
            {
                protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;    // we're coming from the UI so let the menu item deal with the tests
                }
            }
        }

        /// <summary>
        /// This Interaction is executed by a sim only when his or her travel party (family) is arriving back
        /// at the University in a moving van. The sim in charge gets out with his or her suit case
        /// and routes to the front door.In addition this Interaction will idle for a short amount of
        /// of time before bringing out the suit case and entering the house.
        /// </summary>
        public sealed class ArrivalRouteHomeInMovingVanInUniversityWorld : RouteWithSuitcaseAndMovingVanBase<IGameObject>
        {
            #region Tunables

            /// <summary>
            /// Applied at the end of Run whether or not the route succeeded. The default of 0
            /// leaves arriving Sims with an empty social motive.
            /// </summary>
            [TunableComment("This is the value that sims entering university world will have their social motives set to. " +
                "Everyone gets lonely when they go to university right?")]
            [Tunable]
            public static float kEnteringUniversitySocialValue = 0f;

            /// <summary>
            /// Idle time is this value plus a random float between the min and max below. With the
            /// defaults, 1 + [0, 5] gives between 1 and 6 Sim minutes.
            /// </summary>
            [Tunable]
            [TunableComment("The fixed, base amount of time in Sim Minutes that a Sim will Idle before pulling out their suit case " +
              "and entering the house.")]
            private static float kFixTimeToWaitAndIdle = 1f;

            [TunableComment("The min amount of time additional time in Sim Minutes that a Sim will Idle before pulling out their suit case " +
              "and entering the house. kFixTimeToWaitAndIdle + RandomValueBetween(kMinOfRandomTimeToWaitAndIdle, kMaxOfRandomTimeToWaitAndIdle) == Time To Idle.")]
            [Tunable]
            private static float kMinOfRandomTimeToWaitAndIdle = 0f;

            [TunableComment("The max amount of time additional time in Sim Minutes that a Sim will Idle before pulling out their suit case " +
              "and entering the house. kFixTimeToWaitAndIdle + RandomValueBetween(kMinOfRandomTimeToWaitAndIdle, kMaxOfRandomTimeToWaitAndIdle) == Time To Idle.")]
            [Tunable]
            private static float kMaxOfRandomTimeToWaitAndIdle = 5f;

            /// <summary>
            /// When false, only Sims the player cannot select idle before walking in; selectable
            /// Sims go straight to the van and route.
            /// </summary>
            [TunableComment("Should the Player Selectable Sims Idle?")]
            [Tunable]
            private static bool kDoesSelectableSimsIdle = true;
            #endregion

            private static readonly ulong kIconNameHash = ResourceUtils.HashString64("w_goonvacation");

            public static readonly InteractionDefinition Singleton = new Definition();

            public override ThumbnailKey GetIconKey()
            {
                ThumbnailKey newKey = new ThumbnailKey(ResourceKey.CreatePNGKey("w_enroll_university",
                        ResourceUtils.ProductVersionToGroupId(ProductVersion.EP9)), ThumbnailSize.Large);
                return newKey;
            }

            /// <summary>
            /// Idles for a random time, spawns a van if the Actor is not already on the target's
            /// lot, carries a suitcase, and routes to a ring around the target or its door. The
            /// suitcase is then put away, and the social motive is reset in every case.
            /// </summary>
            protected override bool Run()
            {
                bool success = true;

                float time = kFixTimeToWaitAndIdle + RandomUtil.GetFloat(kMinOfRandomTimeToWaitAndIdle, kMaxOfRandomTimeToWaitAndIdle);

                if (time > 0)
                {
                    if (!Actor.IsSelectable || kDoesSelectableSimsIdle)
                    {
                        // If the timed loop reports failure, the van, suitcase and route steps are
                        // all skipped.
                        success = DoTimedLoop(time);											// doing a timed loop so we can hook an alarm on a 6 tick event.

                        // Clears exit reasons collected while idling, so the route that follows
                        // starts without pending ones.
                        Actor.ClearExitReasons();
                    }
                }

                if (success)
                {
                    // A Sim already on the target's lot gets no van, and success stays true so the
                    // suitcase and route still happen.
                    if (Actor.LotCurrent != Target.LotCurrent)
                    {
                        success = CreateMovingVan();
                    }

                    if (success)
                    {
                        // Re-Create suitcase for arrival
                        CreateAndCarrySuitCase();

                        // A Door target supplies room connections. Any other target, or a door
                        // without connections, uses the cone branch below.
                        Door door = Target as Door;
                        int[] connections = null;
                        if (door != null) connections = door.GetRoomConnections();

                        RouteDestinations.RadialRangeDestination rangedDest = new RouteDestinations.RadialRangeDestination();
                        // Without rooms, the destination is a cone in front of the target with an
                        // angle of PI - PI/8, about 2.75 radians. The Sim may end up facing any
                        // direction.
                        if (connections == null)
                        {
                            rangedDest.mTargetObject = Target;
                            rangedDest.mCenterPoint = Target.Position;
                            rangedDest.mConeVector = Target.ForwardVector;
                            rangedDest.mfConeAngle = MathUtils.PI - MathUtils.PI / 8.0f;
                            rangedDest.mFacingPreference = RouteOrientationPreference.NoPreference;
                        }
                        else
                        {
                            // With rooms, the destination is centered on the door and the Sim ends
                            // up facing it.
                            rangedDest.mTargetObject = door;
                            rangedDest.mCenterPoint = door.Position;
                            rangedDest.mFacingPreference = RouteOrientationPreference.TowardsObject;
                        }
                        rangedDest.mfMinRadius = kMinimumAndMaximumDistanceForRadialRangeRouteOnArrival[0];
                        rangedDest.mfMaxRadius = kMinimumAndMaximumDistanceForRadialRangeRouteOnArrival[1];
                        rangedDest.ScoreFunctionWeights[6] = 1f;

                        mRoute = Actor.CreateRoute();
                        mRoute.AddDestination(rangedDest);
                        // Limits the route's valid destinations to the rooms the door connects, on
                        // the door's own lot.
                        if (connections != null) mRoute.SetValidRooms(door.LotCurrent.LotId, connections);
                        mRoute.Plan();

                        // The suitcase is put away after the route whether or not the route
                        // succeeded, so the Sim never stays carrying it.
                        success = Actor.DoRoute(mRoute);

                        PutAwayAndDestorySuitCase(true);
                    }
                }

                // Reset the social motive on entering the university world
                Actor.Motives.SetValue(CommodityKind.Social, kEnteringUniversitySocialValue);

                return success;
            }

            private sealed class Definition : InteractionDefinition<Sim, IGameObject, ArrivalRouteHomeInMovingVanInUniversityWorld>
            {
                protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;    // we're coming from the UI so let the menu item deal with the tests
                }
            }
        }

        /// <summary>
        /// The return trip from the university. Saving is disabled for the whole run. The group
        /// gathers and boards a van as on the way out. Then either the whole household returns
        /// through GameStates.ReturnFromVacationWorld, or, when the household has an
        /// academic-career member, each traveler is pulled out through an early departure.
        /// </summary>
        public sealed class SitInMovingVanToTriggerTravelHome : RouteWithSuitcaseAndMovingVanBase<Lot>
        {
            private List<Sim> mAdditionalTravelingSims;
            private List<ulong> mTravelingSimsGuids;
            private Vector3 mGatherLocation = Vector3.Empty;
            private AlarmHandle mTriggerWorldTransition = AlarmHandle.kInvalidHandle;

            public List<Sim> TravelingSims
            {
                get { return mAdditionalTravelingSims; }
                set { mAdditionalTravelingSims = value; }
            }

            public List<ulong> TravelingSimsGuids
            {
                get { return mTravelingSimsGuids; }
                set { mTravelingSimsGuids = value; }
            }

            public Vector3 GatherLocation
            {
                get { return mGatherLocation; }
                set { mGatherLocation = value; }
            }

            public static readonly InteractionDefinition Singleton = new Definition();

            public override ThumbnailKey GetIconKey()
            {
                ThumbnailKey newKey = new ThumbnailKey(ResourceKey.CreatePNGKey("w_enroll_university",
                        ResourceUtils.ProductVersionToGroupId(ProductVersion.EP9)), ThumbnailSize.Large);
                return newKey;
            }

            /// <summary>
            /// Returns true once the van exists, whichever departure branch runs. The finally block
            /// re-enables saving and clears PlayerMadeTravelRequest, even on exceptions.
            /// </summary>
            protected override bool Run()
            {
                bool processSucceeded = false;
                try
                {
                    // Registered with this interaction as the owner so that the matching
                    // EnableSave in finally releases exactly this lock. While disabled, save
                    // attempts show the given caption key.
                    Gameflow.Singleton.DisableSave(this, "Ui/Caption/HUD/DisasterSaveError:Traveling");

                    processSucceeded = RouteGroupToGatheringLocation();
                    if (processSucceeded)
                    {
                        //play tense music for a while
                        Audio.StartObjectSound(Actor.ObjectId, "sting_ep9_leave_univ", false);

                        processSucceeded = CreateMovingVan();
                        if (processSucceeded)
                        {
                            // A world-lot target skips the suitcase, the alarm and the lot route,
                            // but the departure logic below still runs.
                            if (!Target.IsWorldLot)
                            {
                                // Pickup and carry the suitcase
                                CreateAndCarrySuitCase();

                                // Set an alarm to force the group to travel after N minutes have lapsed
                                mTriggerWorldTransition = AlarmManager.Global.AddAlarm(kTravelToUniversityWorldTimeout, TimeUnit.Minutes, new AlarmTimerCallback(AddExitReasonToAllSims), "AlarmForceTransitionToHomeWorld", AlarmType.AlwaysPersisted, Actor);

                                // Route the entire group
                                this.mRoute = Actor.CreateRoute();
                                this.Target.PlanToLot(mRoute);

                                Actor.DoRouteWithFollowers(mRoute, mAdditionalTravelingSims);

                                // Put the suitcase into the inventory
                                PutAwayAndDestorySuitCase(true);
                            }

                            // HandleEarlySingleDeparture returns false when no non-NPC-roommate
                            // household member has an academic career. In that case the whole
                            // household travels home together. Otherwise the Actor has already
                            // been removed and faded out.
                            if (HandleEarlySingleDeparture(this.Actor) == false)
                            {
                                // Trigger travel and pass along the list of Sims that are traveling
                                this.Actor.SimDescription.IsDroppingOut = false;
                                foreach (Sim sim in mAdditionalTravelingSims)
                                {
                                    if (sim != this.Actor)
                                        sim.SimDescription.IsDroppingOut = false;
                                }

                                // No boarding check runs on this path. The term-over dialog pauses
                                // the simulator until it is dismissed, and then the world returns
                                // home.
                                TriggerTravelToHomeWorld();
                            }
                            else
                            {
                                //handle early departure for the rest of the travelers
                                Actor.SimDescription.IsDroppingOut = false;
                                foreach (Sim s in mAdditionalTravelingSims)
                                {
                                    if (s != this.Actor)
                                    {
                                        HandleEarlySingleDeparture(s);
                                        s.SimDescription.IsDroppingOut = false;
                                    }
                                }
                            }
                            // Set to true even when the early-departure path ran, because the van
                            // was created successfully.
                            processSucceeded = true;

                        }
                    }
                    return processSucceeded;
                }
                finally
                {
                    Gameflow.Singleton.EnableSave(this);
                    PlayerMadeTravelRequest = false;
                }
            }

            /// <summary>
            /// Removes the alarm before the base Cleanup destroys the suitcase and van.
            /// </summary>
            public override void Cleanup()
            {
                RemoveTriggerAlarm();
                base.Cleanup();
            }

            private void RemoveTriggerAlarm()
            {
                if (mTriggerWorldTransition != AlarmHandle.kInvalidHandle)
                {
                    AlarmManager.Global.RemoveAlarm(mTriggerWorldTransition);
                    mTriggerWorldTransition = AlarmHandle.kInvalidHandle;
                }
            }

            private void TriggerTravelToHomeWorld()
            {
                SimpleMessageDialog.Show(TravelUtil.LocalizeString("TermOverCaption")
                    , TravelUtil.LocalizeString("TermOverText"), ModalDialog.PauseMode.PauseSimulator);
                GameStates.ReturnFromVacationWorld();
            }

            /// <summary>
            /// The same alarm callback as on the outbound van: it snaps the camera and cancels
            /// every follower and the lead.
            /// </summary>
            internal void AddExitReasonToAllSims()
            {
                Camera.SetView(Sims3.UI.CameraView.Subject, false, true);

                if (mAdditionalTravelingSims != null)
                {
                    foreach (Sim sim in mAdditionalTravelingSims)
                    {
                        sim.AddExitReason(ExitReason.Canceled);
                    }
                }
                Actor.AddExitReason(ExitReason.Canceled);
            }

            private bool RouteGroupToGatheringLocation()
            {
                float minDist = 1f;
                this.mRoute = Actor.CreateRoute();
                return mRoute.PlanToPointRadius(mGatherLocation, minDist).Succeeded()
                            && Actor.DoRouteWithFollowers(mRoute, mAdditionalTravelingSims);
            }

            /// <summary>
            /// Only Sims of a household with at least one non-roommate academic-career member leave
            /// this way. The order is: register the departure, move selection away if this Sim is
            /// active, store opportunities and buffs while the Sim is still in the household,
            /// remove the Sim from the household, then freeze it, disable it and fade it out.
            /// </summary>
            private bool HandleEarlySingleDeparture(Sim sim)
            {
                int occupationSimcount = 0;
                foreach (Sim s in sim.Household.AllActors)
                {
                    if (!Household.RoommateManager.IsNPCRoommate(s))
                    {
                        if (s.OccupationAsAcademicCareer != null)
                        {
                            occupationSimcount++;
                        }
                    }

                }

                // Returns false without changing anything, which tells the caller to use the
                // whole-household return instead.
                if (occupationSimcount == 0)
                    return false;

                GameStates.AddEarlyDepartureSim(sim);

                // Selection moves to another Sim before this one leaves the household, so control
                // does not stay on a departed Sim.
                if (sim.IsActiveSim)
                    LotManager.SelectNextSim();

                if (sim.OpportunityManager != null)
                    sim.OpportunityManager.StoreOpportunitiesForTravel();

                if (sim.BuffManager != null)
                {
                    sim.BuffManager.StoreBuffsForTravel(sim.SimDescription);
                }
                sim.Household.RemoveSim(sim);
                sim.NullDnPManager();

                sim.Motives.FreezeDecayEverythingExcept();
                // Autonomy is disabled by incrementing a counter, so it stays off until a matching
                // decrement happens.
                sim.Autonomy.IncrementAutonomyDisabled();
                sim.DisablePieMenuOnSim = true;
                // The try/finally turns the pie menu back on even if FadeOut throws.
                try
                {
                    sim.FadeOut(true, false, 1f);
                }
                finally
                {
                    sim.DisablePieMenuOnSim = false;
                }
                return true;
            }

            private sealed class Definition : InteractionDefinition<Sim, Lot, SitInMovingVanToTriggerTravelHome>
            {
                protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;    // we're coming from the UI so let the menu item deal with the tests
                }
            }
        }

        /// <summary>
        /// This Interaction is executed by a sim only when his or her travel party (family) is arriving back
        /// at home in a moving van. The sim in charge gets out with his or her suit case and
        /// routes into the home lot together with the followers.
        /// </summary>
        public sealed class ArrivalRouteHomeInMovingVanInHomeWorld : RouteWithSuitcaseAndMovingVanBase<Lot>
        {
            public static readonly InteractionDefinition Singleton = new Definition();
            private List<Sim> mFollowers;

            public List<Sim> Followers
            {
                get
                {
                    return mFollowers;
                }
                set
                {
                    mFollowers = value;
                }
            }

            public override ThumbnailKey GetIconKey()
            {
                ThumbnailKey newKey = new ThumbnailKey(ResourceKey.CreatePNGKey("w_enroll_university",ResourceUtils.ProductVersionToGroupId(ProductVersion.EP9)), ThumbnailSize.Large);
                return newKey;
            }

            /// <summary>
            /// Saving is disabled here and enabled again only in Cleanup, so it stays off until the
            /// interaction ends, including when van creation fails. The suitcase, route and
            /// dream-job steps run only when the van exists.
            /// </summary>
            protected override bool Run()
            {
                Gameflow.Singleton.DisableSave(this, "Ui/Caption/HUD/DisasterSaveError:Traveling");

                bool success = CreateMovingVan();

                if (success)
                {
                    // Re-Create suitcase for arrival
                    CreateAndCarrySuitCase();

                    mRoute = Actor.CreateRoute();
                    // PlanRouteIntoLot fills mRoute with a route into the target lot, planned for
                    // the Actor, so OnRouteFinished can match it and remove the van.
                    this.Target.PlanRouteIntoLot(mRoute, true, this.Actor);

                    success = Actor.DoRouteWithFollowers(mRoute, Followers);

                    PutAwayAndDestorySuitCase(true);
                    // Called after the route whether or not the route succeeded.
                    InfluenceSkill.ShowInfluenceDreamJobs(Actor);
                }

                return success;
            }

            public override void Cleanup()
            {
                Gameflow.Singleton.EnableSave(this);
                base.Cleanup();
            }

            private sealed class Definition : InteractionDefinition<Sim, Lot, ArrivalRouteHomeInMovingVanInHomeWorld>
            {
                protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;    // we're coming from the UI so let the menu item deal with the tests
                }
            }
        }

        /// <summary>
        /// Holds the van, route and suitcase shared by the moving-van interactions. Subclasses call
        /// CreateMovingVan so that SelectedVehicle returns the van while they route,
        /// CreateAndCarrySuitCase before the route, and PutAwayAndDestorySuitCase after it. Cleanup
        /// removes anything still left.
        /// </summary>
        public abstract class RouteWithSuitcaseAndMovingVanBase<TTarget> : Interaction<Sim, TTarget>, Sim.ISelectVehicleInteraction
            where TTarget : class, IGameObject
        {
            protected Vehicle mMovingVan;
            protected Route mRoute;
            protected Suitcase mSuitcase;

            /// <summary>
            /// Cleanup exits the carry without an animation, then destroys the suitcase and the
            /// van, so an interrupted interaction leaves no props behind.
            /// </summary>
            public override void Cleanup()
            {
                PutAwayAndDestorySuitCase(false);
                DestroyMovingVan();
                base.Cleanup();
            }

            #region ISelectVehicleInteraction Members

            /// <summary>
            /// Null until CreateMovingVan succeeds, and null again after DestroyMovingVan.
            /// </summary>
            public Vehicle SelectedVehicle
            {
                get
                {
                    return mMovingVan;
                }
            }

            #endregion

            //moving van should be destroyed when we're done carrying the suit case into the house.
            //this is because I don't want to to leave when the carry to the door takes place.
            public void OnRouteFinished(Route r, bool routeSuccess, bool atDestination)
            {
                // Other routes, such as the gathering route before the van exists, leave the van
                // alone. The check is against the exact route object stored in mRoute.
                if (r == mRoute)
                {
                    DestroyMovingVan();
                }
            }

            /// <summary>
            /// The van is created outside the world. Returns false when creation yields nothing or
            /// an object that is not a Vehicle, since the cast then gives null.
            /// </summary>
            protected bool CreateMovingVan()
            {
                mMovingVan = GlobalFunctions.CreateObjectOutOfWorld("carTruckMoving", ProductVersion.EP9, "Sims3.Gameplay.Objects.Vehicles.CarMovingVanWithDriver")
                            as Vehicle;

                if (mMovingVan == null)
                {
                    return false;
                }

                return true;
            }

            protected void DestroyMovingVan()
            {
                if (mMovingVan != null)
                {
                    mMovingVan.Destroy();
                    mMovingVan = null;
                }
            }

            /// <summary>
            /// Returns true only if the suitcase is created, added to the Actor's inventory and
            /// then picked up from it. On a partial failure mSuitcase is still kept, so
            /// PutAwayAndDestorySuitCase or Cleanup destroys it later.
            /// </summary>
            protected bool CreateAndCarrySuitCase()
            {
                bool isSuccessful = false;

                mSuitcase = GlobalFunctions.CreateObjectOutOfWorld("suitcaseVintage", ProductVersion.EP9) as Suitcase;

                if (mSuitcase != null)
                {
                    isSuccessful = Actor.TryAddObjectToInventory(mSuitcase);
                    if (isSuccessful)
                    {
                        isSuccessful = CarrySystem.PickUpFromSimInventory(Actor, mSuitcase, true);
                    }
                }

                return isSuccessful;
            }

            /// <summary>
            /// Only puts the suitcase away if the Actor is holding it. playAnimation chooses an
            /// animated put-in-inventory or a plain exit from the carry. In every case the suitcase
            /// is then destroyed and the field cleared.
            /// </summary>
            protected void PutAwayAndDestorySuitCase(bool playAnimation)
            {
                if (mSuitcase != null)
                {
                    if (mSuitcase.Parent == Actor)
                    {
                        if (playAnimation)
                            CarrySystem.PutInSimInventory(Actor);
                        else
                            CarrySystem.ExitCarry(Actor);
                    }

                    mSuitcase.Destroy();
                    mSuitcase = null;
                }
            }
        }

        /// <summary>
        /// The vacation counterpart of the university van. It runs only when the household can
        /// afford TravelCost, with no van or suitcase. It parks boats, routes the group to the lot
        /// under an alarm, then boards, changes worlds and sends telemetry.
        /// </summary>
        public sealed class SitInCarToTriggerTravel : Interaction<Sim, Lot>
        {
            private static readonly ulong kIconNameHash = ResourceUtils.HashString64("w_goonvacation");

            public static readonly InteractionDefinition Singleton = new Definition();

            public bool IsGoingToUniversity;
            public int TravelCost;
            public int TravelDuration;
            public List<Sim> Followers;
            /// <summary>
            /// The ids of every Sim listed in the trip planner, initiator included. Followers holds
            /// only the other created Sims.
            /// </summary>
            public List<ulong> TravelingSimGuids;
            public WorldName DestinationWorldName;

            private AlarmHandle mTriggerWorldTransition = AlarmHandle.kInvalidHandle;

            public override ThumbnailKey GetIconKey()
            {
                return new ThumbnailKey(new ResourceKey(kIconNameHash, kTravelIconGroupId, 0), ThumbnailSize.ExtraLarge);
            }

            /// <summary>
            /// With funds of 900 and a cost of 1000, nothing happens and Run returns false.
            /// PlayerMadeTravelRequest is still cleared by the finally block.
            /// </summary>
            protected override bool Run()
            {
                try
                {
                    bool success = false;

                    if (Actor.FamilyFunds >= TravelCost)
                    {
                        Actor.ModifyFunds(-TravelCost);

                        AssurePlayerThatBabiesAndToddlersAreFine();

                        // Each Sim is taken off any boat first so the group can walk to the lot.
                        Boat.MakeSimExitAndParkBoatIfPossible(Actor);
                        if (Followers != null)
                        {
                            foreach (Sim sim in Followers)
                            {
                                Boat.MakeSimExitAndParkBoatIfPossible(sim);
                            }
                        }

                        if (!Target.IsWorldLot)
                        {
                            // Set an alarm to force the group to travel after N minutes have lapsed
                            mTriggerWorldTransition = AlarmManager.Global.AddAlarm(kTravelToVacationWorldTimeout, TimeUnit.Minutes, new AlarmTimerCallback(AddExitReasonToAllSims), "Travel to vacation world", AlarmType.AlwaysPersisted, Actor);

                            // Route the entire group
                            Route r = Actor.CreateRoute();
                            this.Target.PlanToLot(r);

                            // The route result is ignored; travel is attempted even when the group
                            // never arrives.
                            Actor.DoRouteWithFollowers(r, Followers);
                        }

                        // now move everybody to the vacation world
                        TriggerTravelToVacationWorld();
                        success = true;
                    }

                    return success;
                }
                finally
                {
                    TravelUtil.PlayerMadeTravelRequest = false;
                }
            }

            public override void Cleanup()
            {
                RemoveTriggerAlarm();

                base.Cleanup();
            }

            private void RemoveTriggerAlarm()
            {
                if (mTriggerWorldTransition != AlarmHandle.kInvalidHandle)
                {
                    AlarmManager.Global.RemoveAlarm(mTriggerWorldTransition);
                    mTriggerWorldTransition = AlarmHandle.kInvalidHandle;
                }
            }

            /// <summary>
            /// Removes the alarm, runs the boarding check, and then either changes worlds and sends
            /// telemetry, or refunds the cost and cancels the party.
            /// </summary>
            public void TriggerTravelToVacationWorld()
            {
                RemoveTriggerAlarm();

                List<Sim> gatheredTravelers = new List<Sim>(Followers);        // make a copy of the original list
                // Make sure the selected Sim is in the traveling list
                gatheredTravelers.Add(Actor);

                // Lets figure out if anyone cancelled
                if (TravelUtil.FinalBoardingCall(Actor.Household, gatheredTravelers, DestinationWorldName, false))
                {
                    // Tell the vendor situation to get lost
                    ForeignVisitorsSituation.ForceKillForeignVisitorsSituation();
                    HolographicProjectionSituation.ForceKillHolographicVisitorsSituation();

                    // Takes the latest LastTimeOnVacation among the travelers.
                    int daysSpentLastInDestinationWorld = int.MinValue;
                    foreach (Sim sim in gatheredTravelers)
                    {
                        if (daysSpentLastInDestinationWorld < sim.VisaManager.LastTimeOnVacation)
                        {
                            daysSpentLastInDestinationWorld = sim.VisaManager.LastTimeOnVacation;
                        }
                    }

                    // Only a positive latest day counts. For example, a latest day of 20 with 26
                    // elapsed days gives 6, while a latest day of 0 or less leaves -1.
                    int numDaysInDestinationWorld = -1;
                    if (daysSpentLastInDestinationWorld > 0)
                    {
                        numDaysInDestinationWorld = SimClock.ElapsedCalendarDays() - daysSpentLastInDestinationWorld;
                    }

                    Camera.SetView(Sims3.UI.CameraView.Subject, false, true);

                    int tripLength = sOverriddenTripLength > 0 ? sOverriddenTripLength : TravelDuration;

                    // Trigger travel and pass along the list of Sims that are traveling
                    GameStates.TravelToVacationWorld(DestinationWorldName, TravelingSimGuids, tripLength, numDaysInDestinationWorld);

                    // Send telemetry
                    TelemetryStats.VacationTelemetryInfo info = new TelemetryStats.VacationTelemetryInfo();

                    info.LeavingHomeWorld = true;
                    info.WorldId = DestinationWorldName;
                    // The household size is read after boarding; every traveler is still a member
                    // at this point.
                    info.NumberOfSimsInHoushold = Actor.Household.NumMembers;
                    info.NumberOfSimsThatDidTravel = gatheredTravelers.Count;
                    // Counts household members who would pass CheckForReasonsToFailTravel for this
                    // world, whether or not they actually came.
                    int simAbleToTravelCount = 0;
                    foreach (Sim sim in Actor.Household.AllActors)
                    {
                        if (null == TravelUtil.CheckForReasonsToFailTravel(sim.SimDescription, DestinationWorldName, false))
                        {
                            simAbleToTravelCount++;
                        }
                    }
                    info.NumberOfSimsAbleToTravel = simAbleToTravelCount;

                    // Records each traveler's visa level for the destination, keyed by the Sim
                    // description id.
                    info.VisaLevels = new PairedListDictionary<ulong, int>();
                    foreach (Sim sim in gatheredTravelers)
                    {
                        int visaLevel = sim.VisaManager.GetVisaLevel(DestinationWorldName);
                        info.VisaLevels.Add(sim.SimDescription.SimDescriptionId, visaLevel);
                    }

                    info.TravelDateAndTime = SimClock.CurrentTime();
                    EventTracker.SendEvent(new VacationInfoEvent(EventTypeId.kVacationTelemetryInfo, info));
                }
                else
                {
                    // The future world gets its own cancel notification key. Both notifications
                    // carry TravelCost, and both paths refund the same amount.
                    if (DestinationWorldName == WorldName.FutureWorld)
                    {
                        Actor.ShowTNSIfSelectable(TravelUtil.LocalizeString(Actor.IsFemale, "CantTravelFutureTNS", new object[] { TravelCost }),
                            Sims3.UI.StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid);
                    }
                    else
                    {
                        Actor.ShowTNSIfSelectable(TravelUtil.LocalizeString(Actor.IsFemale, "CantTravelTNS", new object[] { TravelCost }),
                            Sims3.UI.StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid);
                    }
                    Actor.ModifyFunds(TravelCost);
                    foreach (Sim sim in gatheredTravelers)
                    {
                        if (!sim.IsDying())
                            sim.AddExitReason(ExitReason.CanceledByScript);
                    }
                }
            }

            private void AssurePlayerThatBabiesAndToddlersAreFine()
            {
                TravelUtil.AssurePlayerThatBabiesAndToddlersAreFine(Actor, Followers, false);
            }

            /// <summary>
            /// Unlike the van interactions, this callback does not move the camera; it only cancels
            /// the followers and the lead.
            /// </summary>
            internal void AddExitReasonToAllSims()
            {
                if (Followers != null)
                {
                    foreach (Sim sim in Followers)
                    {
                        sim.AddExitReason(ExitReason.Canceled);
                    }
                }

                Actor.AddExitReason(ExitReason.Canceled);
            }

            private sealed class Definition : InteractionDefinition<Sim, Lot, SitInCarToTriggerTravel>
            {
                protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;    // we're coming from the UI so let the menu item deal with the tests
                }
            }
        }

        /// <summary>
        /// Walks an arriving Sim to a ring around the target, or around its door when the door has
        /// room connections. It uses the same destination settings as the university arrival,
        /// without a van or suitcase.
        /// </summary>
        internal sealed class TriggerArrivalRouteWithinHomeLotAtVacationWorld : Interaction<Sim, IGameObject>
        {
            private static readonly ulong kIconNameHash = ResourceUtils.HashString64("w_goonvacation");

            public static readonly InteractionDefinition Singleton = new Definition();

            public override ThumbnailKey GetIconKey()
            {
                return new ThumbnailKey(new ResourceKey(kIconNameHash, kTravelIconGroupId, 0), ThumbnailSize.ExtraLarge);
            }

            protected override bool Run()
            {
                Door door = Target as Door;
                int[] connections = null;
                if (door != null) connections = door.GetRoomConnections();

                RouteDestinations.RadialRangeDestination rangedDest = new RouteDestinations.RadialRangeDestination();
                if (connections == null)
                {
                    rangedDest.mTargetObject = Target;
                    rangedDest.mCenterPoint = Target.Position;
                    rangedDest.mConeVector = Target.ForwardVector;
                    rangedDest.mfConeAngle = MathUtils.PI - MathUtils.PI / 8.0f;
                    rangedDest.mFacingPreference = RouteOrientationPreference.NoPreference;
                }
                else
                {
                    rangedDest.mTargetObject = door;
                    rangedDest.mCenterPoint = door.Position;
                    rangedDest.mFacingPreference = RouteOrientationPreference.TowardsObject;
                }
                rangedDest.mfMinRadius = kMinimumAndMaximumDistanceForRadialRangeRouteOnArrival[0];
                rangedDest.mfMaxRadius = kMinimumAndMaximumDistanceForRadialRangeRouteOnArrival[1];
                rangedDest.ScoreFunctionWeights[6] = 1f;

                Route r = Actor.CreateRoute();
                r.AddDestination(rangedDest);
                // Restricts destinations to the door's connected rooms on its lot, so the Sim ends
                // inside rather than just outside.
                if (connections != null) r.SetValidRooms(door.LotCurrent.LotId, connections);
                r.Plan();

                return Actor.DoRoute(r);
            }

            private sealed class Definition : InteractionDefinition<Sim, IGameObject, TriggerArrivalRouteWithinHomeLotAtVacationWorld>
            {
                protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;    // we're coming from the UI so let the menu item deal with the tests
                }
            }
        }

        /// <summary>
        /// Queued on a Sim by TriggerTravelToHomeWorld. When everyone leaves, it records visa days,
        /// breaks betrayed romances and parks boats for the whole active household before the world
        /// change. Otherwise it sends each departing Sim to the same lot through an early-departure
        /// interaction.
        /// </summary>
        private sealed class TriggerTravelBackToHomeWorld : Interaction<Sim, Sim>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Comes from GatherReturnHomeAttributes: true when the selected Sims plus the
            /// Ensorcelled members make up the whole household.
            /// </summary>
            public bool mbEveryoneLeaves;
            public List<Sim> mDepartingSims;

            protected override bool Run()
            {
                if (mbEveryoneLeaves)
                {
                    foreach (Sim s in Household.ActiveHousehold.AllActors)
                    {
                        UpdateRomancesAndVisaManager(s);
                        Boat.MakeSimExitAndParkBoatIfPossible(s);
                    }
                    // Visa days and romances are updated for every member before this call,
                    // because the world changes from here on.
                    GameStates.UpdateTelemetryAndTriggerTravelBackToHomeWorld();
                    return true;
                }
                else if (mDepartingSims != null)
                {
                    //handle early departures
                    if (IsValidEarlyDeparture())
                    {
                        // Computed once so that every early leaver is sent to the same lot.
                        Lot destinationLot = GetDestinationLotForEarlyDepartureSims();

                        foreach (Sim sim in mDepartingSims)
                        {
                            UpdateRomancesAndVisaManager(sim);
                            Boat.MakeSimExitAndParkBoatIfPossible(sim);
                            // Queued at MaxDeath priority with Add rather than AddNext, on each
                            // departing Sim's own queue.
                            GameStates.PerformEarlyDepartureToHomeWorld intr = GameStates.PerformEarlyDepartureToHomeWorld.Singleton.CreateInstance(
                            sim, sim, new InteractionPriority(InteractionPriorityLevel.MaxDeath), false, false) as GameStates.PerformEarlyDepartureToHomeWorld;
                            if (intr != null)
                            {
                                intr.DestinationLot = destinationLot;
                                sim.InteractionQueue.Add(intr);
                            }
                        }
                        return true;
                    }
                }
                // Reached when mbEveryoneLeaves is false and either mDepartingSims is null or
                // IsValidEarlyDeparture refused.
                return false;
            }

            /// <summary>
            /// Starts from the first departing Sim standing on a non-world lot, or else the active
            /// household's home. It returns the farthest lot from there relative to the first
            /// departing Sim. An empty or null list gives null.
            /// </summary>
            private Lot GetDestinationLotForEarlyDepartureSims()
            {
                if (mDepartingSims == null || mDepartingSims.Count == 0)
                    return null;

                // Get New Lot
                Lot homeLot = null;

                foreach (Sim sim in mDepartingSims)
                {
                    Lot currentLot = sim.LotCurrent;
                    if (currentLot != null && !currentLot.IsWorldLot)
                    {
                        homeLot = currentLot;
                        break;
                    }
                }

                if (homeLot == null && Household.ActiveHousehold != null)
                    homeLot = Household.ActiveHousehold.LotHome;

                return LotManager.GetFarthestLot(homeLot, mDepartingSims[0], true);
            }

            /// <summary>
            /// Days spent are recorded against the current world using the HUD's current trip day.
            /// </summary>
            private void UpdateRomancesAndVisaManager(Sim actor)
            {
                RomanceVisibilityState.BreakUpBetrayedRomancesWhenLeavingHome(actor);
                actor.VisaManager.UpdateDaysSpentInWorld(GameUtils.GetCurrentWorld(), Sims3.Gameplay.UI.Responder.Instance.HudModel.CurrentTripDay);
            }

            /// <summary>
            /// Passes true for isKidAgeLimitChild, so children as well as toddlers count as young.
            /// Leaving a child with no teen or older Sim shows a notification and refuses the
            /// departure. Pets left alone do not block it.
            /// </summary>
            private bool IsValidEarlyDeparture()
            {
                bool atLeastOneTeenOrAboveSim = false;
                bool atLeastOneYoungKid = false;
                bool atLeastOnePet = false;

                // Make sure not to doom the Sims that are left behind!
                if (TravelUtil.GatherAgeCornerCases(mDepartingSims, true, out atLeastOneYoungKid, out atLeastOneTeenOrAboveSim, out atLeastOnePet))
                {
                    if (atLeastOneYoungKid && !atLeastOneTeenOrAboveSim)
                    {
                        // Tell the player that this is a really bad idea
                        StyledNotification.Format format = new StyledNotification.Format(TravelUtil.LocalizeString("IllegalEarlyDeparture"),
                            Sims3.UI.StyledNotification.NotificationStyle.kSystemMessage);
                        StyledNotification.Show(format);
                        return false;
                    }
                }
                return true;
            }

            private sealed class Definition : InteractionDefinition<Sim, Sim, TriggerTravelBackToHomeWorld>
            {
                protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Routes the actor and followers into the target lot and then shows influence dream jobs,
        /// whatever the route result.
        /// </summary>
        internal sealed class SitInCarToReturnHomeWithinHomeWorld : Interaction<Sim, Lot>
        {
            public List<Sim> Followers;

            public static readonly InteractionDefinition Singleton = new Definition();

            public override ThumbnailKey GetIconKey()
            {
                // Reuses the GoHome icon hash with the travel icon group id.
                return new ThumbnailKey(new ResourceKey(Sims3.Gameplay.Core.GoHome.kIconNameHash,
                    kTravelIconGroupId, 0), ThumbnailSize.ExtraLarge);
            }

            protected override bool Run()
            {
                Route r = Actor.CreateRoute();
                Target.PlanRouteIntoLot(r, true, Actor);
                bool success = Actor.DoRouteWithFollowers(r, Followers);
                InfluenceSkill.ShowInfluenceDreamJobs(Actor);
                return success;
            }

            private sealed class Definition : InteractionDefinition<Sim, Lot, SitInCarToReturnHomeWithinHomeWorld>
            {
                protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;    // we're coming from the UI so let the menu item deal with the tests
                }
            }
        }
        #endregion

        #region ObjectImplementationTools
        /// <summary>
        /// Does anything only in the University world. A household without a home is moved into a
        /// random candidate lot. Then the home is cleaned, rent is charged unless real estate was
        /// free, everyone is enrolled and the mailbox is set up to offer the return trip. If no
        /// candidate lot exists, the household stays homeless and none of these steps run.
        /// </summary>
        private static void MoveIntoUniversityHousehold(Household household)
        {
            WorldName currWorld = GameUtils.GetCurrentWorld();
            if (currWorld == WorldName.University)
            {
                Lot homeLot = household.LotHome;
                if (homeLot == null)
                {
                    // collect the candidate home lots and pick one of them at random
                    List<Lot> emptyLots = new List<Lot>();
                    foreach (Lot lot in LotManager.AllLots)
                    {
                        // A lot qualifies if it is a coed dormitory, or a residential lot that has
                        // no household and is not empty of objects. In either case it must not be
                        // the world lot.
                        bool condition = (lot.IsCoedDormitoryLot);
                        condition = condition || (lot.IsResidentialLot && lot.Household == null && !lot.IsLotEmptyFromObjects());
                        condition = condition && !lot.IsWorldLot;

                        if (condition)
                        {
                            emptyLots.Add(lot);
                        }
                    }

                    if (emptyLots.Count > 0)
                    {
                        homeLot = RandomUtil.GetRandomObjectFromList<Lot>(emptyLots);
                        // Dormitory lots take the household as roommates; any other lot gets a
                        // normal move-in.
                        if (homeLot != null && homeLot.IsDormitoryLot)
                        {
                            homeLot.MoveSelectableIntoRoommateLot(household);
                        }
                        else
                        {
                            homeLot.MoveIn(household);
                        }
                    }
                }

                if (homeLot != null)
                {
                    // Deactivate the lot and cleanup objects and such that would have been obsoleted by returning
                    homeLot.MagicallyCleanUp(true);

                    // Cleanup things from the old home that need to be.
                    homeLot.CleanUpForMoving();

                    //deduct the rent
                    int cost = -(int)(homeLot.Cost * GetUniversityLotRentalRatio(homeLot));

                    //make sure free university still retries the rental fee as 0!
                    if (!BinModel.Singleton.WasFreeRealEstate)
                    {
                        household.ModifyFamilyFunds(cost);
                    }


                    // Automatically enroll all members into their degree programs
                    AcademicCareer.EnrollHouseholdInAcademicCareer(household);

                    // Try setting the mailbox to return from the university world
                    Mailbox mail = Mailbox.GetMailboxOnLot(homeLot);
                    if (mail != null) mail.ListenToReturnFromWorld();
                }
            }
        }

        /// <summary>
        /// Dormitories cost nothing. Other lots pay kRentalPercentageOfWorth for each unit of the
        /// integer term length, so 0.10 with a term length of 2 gives 0.2.
        /// </summary>
        public static float GetUniversityLotRentalRatio(Lot lotToRental)
        {
            float ratio = 0.0f;
            if (!lotToRental.IsDormitoryLot)
            {
                ratio = kRentalPercentageOfWorth * (int)AcademicCareer.GlobalTermLength;
            }
            return ratio;
        }

        /// <summary>
        /// Returns the mailbox position when the lot has a mailbox. Otherwise it returns a random
        /// position on the lot, requested with the arguments false, true and TerrainType.PoolHigh.
        /// </summary>
        private static Vector3 GatheringPointOnLot(Lot lotToGatherOn)
        {
            Vector3 gatheringPoint = Vector3.Empty;

            IGameObject mailbox = null;
            if (lotToGatherOn != null)
            {
                mailbox = lotToGatherOn.FindMailbox();
                if (mailbox != null) gatheringPoint = mailbox.Position;
            }

            if (gatheringPoint == Vector3.Empty)
            {
                gatheringPoint = lotToGatherOn.GetRandomPosition(false, true, TerrainType.PoolHigh);
            }

            return gatheringPoint;
        }

        /// <summary>
        /// Simulates academic terms for every human Sim outside the active household that has a
        /// degree manager. For example, 4 days at 0.5 terms per day gives 2 terms, and 0 days is
        /// skipped under the default threshold of 1.
        /// </summary>
        private static void SpecialStoryProgressionAtUniversity(int numDaysSinceLastInDestWorld)
        {
            if (numDaysSinceLastInDestWorld >= kAcademicStoryNumDaysThreshold)
            {
                int numTermsToSimulate = (int)Math.Round(numDaysSinceLastInDestWorld * kNumTermsPerHomeWorldDay);

                // Regardless of Sim's household, all Sims living off lot need academic story progression
                List<SimDescription> simDescriptions = Household.EveryHumanSimDescription();
                foreach (SimDescription simDesc in simDescriptions)
                {
                    // Don't simulate for first home sim!
                    if (simDesc.Household != Household.ActiveHousehold && simDesc.CareerManager != null)
                    {
                        AcademicDegreeManager manager = simDesc.CareerManager.DegreeManager;
                        if (manager != null)
                        {
                            manager.SimulateNumberOfTerms(simDesc, numTermsToSimulate);
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Sent once per household Sim by CompleteLocationHomePurchase, with the world the lot was
        /// bought in.
        /// </summary>
        public class BoughtVacationHomeEvent : Event
        {
            private WorldName mPurchaseWorld;

            public WorldName PurchaseWorld
            {
                get
                {
                    return mPurchaseWorld;
                }
            }

            /// <summary>
            /// Parameterless constructor kept protected, so outside code must supply an actor and a
            /// world.
            /// </summary>
            protected BoughtVacationHomeEvent() { }

            public BoughtVacationHomeEvent(Sim actor, WorldName world)
                : base(EventTypeId.kBoughtLocationHome, actor)
            {
                mPurchaseWorld = world;
            }
        }

        /// <summary>
        /// An event that carries a destination and a trip length. Target casts the event's target
        /// object and gives null when it is not a Sim.
        /// </summary>
        public class TravelEvent : Event
        {
            private WorldName mDestination;
            private int mDuration;

            public WorldName Destination
            {
                get
                {
                    return mDestination;
                }
            }

            public int Duration
            {
                get
                {
                    return mDuration;
                }
            }

            public Sim Target
            {
                get
                {
                    return TargetObject as Sim;
                }
            }

            protected TravelEvent() { }
            public TravelEvent(EventTypeId travelEventType, Sim actor, Sim target, WorldName destination, int duration)
                : base(travelEventType, actor, target)
            {
                mDestination = destination;
                mDuration = duration;
            }
        }

        /// <summary>
        /// Localizes without gender; parameters are passed on as format arguments.
        /// </summary>
        public static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Gendered variant, used wherever the text refers to a particular Sim.
        /// </summary>
        public static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(
                isFemale, sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Price of a vacation in a given world, before the per-Sim age cost. France uses entry 0,
        /// Egypt entry 1 and China entry 2 of kCostOfTravelingPerDay. Any other world, including
        /// University and FutureWorld, costs 0 per day. With the defaults, 5 days in China cost 5 ×
        /// 300 = 1500.
        /// </summary>
        public static int GetTripCost(int simDays, WorldName worldName)
        {
            int costPerDay;
            switch (worldName)
            {
                case WorldName.France:
                    costPerDay = kCostOfTravelingPerDay[0];
                    break;

                case WorldName.China:
                    costPerDay = kCostOfTravelingPerDay[2];
                    break;

                case WorldName.Egypt:
                    costPerDay = kCostOfTravelingPerDay[1];
                    break;

                default:
                    costPerDay = 0;
                    break;
            }
            return simDays * costPerDay;
        }

        /// <summary>
        /// Identical to CanMoveFutureWorlds except that every transform buff blocks here, while the
        /// future-world variant ignores a fixed set.
        /// </summary>
        public static bool CanMoveWorlds(Sim actor, bool testFamilyPregnancy, ref GreyedOutTooltipCallback callback)
        {
            return CanMoveWorldsInternal(actor, testFamilyPregnancy, false, ref callback);
        }

        public static bool CanMoveFutureWorlds(Sim actor, bool testFamilyPregnancy, ref GreyedOutTooltipCallback callback)
        {
            return CanMoveWorldsInternal(actor, testFamilyPregnancy, true, ref callback);
        }

        /// <summary>
        /// Returns false silently for hard blocks: no actor, on vacation, Ensorcelled, HeartOfGold,
        /// NPC roommate or pet. Every other block returns false with a greyed-out callback. Outside
        /// the household loop, the first tooltip created wins. Only visible pregnancy is tested
        /// here, not IsPregnant.
        /// </summary>
        private static bool CanMoveWorldsInternal(Sim actor, bool testFamilyPregnancy, bool ignoreCertainTransformBuffs, ref GreyedOutTooltipCallback callback)
        {
            if (actor == null || GameUtils.IsOnVacation()) return false;
            if (actor.BuffManager.HasElement(BuffNames.Ensorcelled)) return false;
            if (actor.BuffManager.HasElement(BuffNames.HeartOfGold)) return false;
            if (Household.RoommateManager.IsNPCRoommate(actor)) return false;
            if (actor.IsPet) return false;

            GreyedOutTooltipHelper tooltip = null;

            if (tooltip == null && actor.SimDescription.IsVisuallyPregnant)
            {
                tooltip = new GreyedOutTooltipHelper(actor, "IsPregnant", true);
            }

            if (tooltip == null && actor.BuffManager.HasElement(BuffNames.MalePregnancy))
            {
                tooltip = new GreyedOutTooltipHelper(actor, "ConditionPreventsTravel", true);
            }

            if (tooltip == null && actor.BuffManager.HasElement(BuffNames.VampireBite))
            {
                tooltip = new GreyedOutTooltipHelper(actor, "VampireBite", true);
            }


            if (tooltip == null && Passport.Passport.IsHouseholdSimAwayInPassport(actor.Household))
            {
                tooltip = new GreyedOutTooltipHelper(actor, "SimInPassport", true);
            }

            // The checks in this loop are not guarded by tooltip == null, so a later member or a
            // later check for the same member can replace an earlier key. ParentsOutOfTown breaks
            // out at once, so nothing replaces it.
            if (tooltip == null)
            {
                foreach (Sim sim in actor.Household.AllActors)
                {
                    if (sim.IsDying())
                    {
                        tooltip = new GreyedOutTooltipHelper(actor, "FamilyMemberIsDying", true);
                    }
                    else if (sim.Autonomy.SituationComponent.InSituationOfType(typeof(ParentsLeavingTownSituation)))
                    {
                        tooltip = new GreyedOutTooltipHelper(actor, "ParentsOutOfTown", true);
                        break;
                    }
                    else if (sim.InteractionQueue.HasInteractionOfType(AgeDown.Singleton))
                    {
                        tooltip = new GreyedOutTooltipHelper(actor, "SomeoneIsAgingDown", true);
                    }

                    // Only applies when testFamilyPregnancy is true. It covers every visibly
                    // pregnant member, the actor included.
                    if (sim.SimDescription.IsVisuallyPregnant)
                    {
                        if (testFamilyPregnancy)
                        {
                            tooltip = new GreyedOutTooltipHelper(actor, "SomeonePregnant", true);
                        }
                    }

                    // Another member already running a move interaction counts as a competing
                    // travel request.
                    if (sim != actor && sim.InteractionQueue.HasInteractionOfType(typeof(IAmMovingInteraction)))
                    {
                        tooltip = new GreyedOutTooltipHelper(actor, "AnotherTravelRequested", true);
                    }
                }
            }

            // A world move already requested through GameStates uses the same key as a pending
            // trip request.
            if (tooltip == null && GameStates.WorldMoveRequested)
            {
                tooltip = new GreyedOutTooltipHelper(actor, "AnotherTravelRequested", true);
            }

            if (tooltip == null && PlayerMadeTravelRequest)
            {
                tooltip = new GreyedOutTooltipHelper(actor, "AnotherTravelRequested", true);
            }

            if (tooltip == null && HasBlockingTransformBuff(actor, ignoreCertainTransformBuffs))
            {
                tooltip = new GreyedOutTooltipHelper(actor, "NoTravelWhileTransformed", true);
            }

            string errMsg = null;            

            // If the error text is non-empty and the key made of the prefix, ":EditTownInvalid"
            // and that text exists, the specific key is shown. Otherwise the generic
            // EditTownInvalid key is used.
            if (tooltip == null && !InWorldSubState.IsEditTownValid(actor.LotHome, ref errMsg))
            {
                if (!string.IsNullOrEmpty(errMsg))
                {
                    string keyForTest = sLocalizationKey + ":EditTownInvalid" + errMsg;
                    if (Localization.HasLocalizationString(keyForTest))
                    {                    
                        tooltip = new GreyedOutTooltipHelper(actor, "EditTownInvalid" + errMsg, false);
                    }                    
                }
                
                if (tooltip == null)
                {
                    tooltip = new GreyedOutTooltipHelper(actor, "EditTownInvalid", false);
                }                
            }

            if (tooltip != null)
            {
                callback = new GreyedOutTooltipCallback(tooltip.TextTextAndAway);
                return false;
            }

            return true;
        }


        /// <summary>
        /// Returns false with no buff manager or no transform buff. Any transform blocks unless
        /// ignoreCertainTransformBuffs is set and the buff is one of the listed BuffGuid values or
        /// has the Guid in kCyberneticEnhancementsBuffStore.
        /// </summary>
        private static bool HasBlockingTransformBuff(Sim Actor, bool ignoreCertainTransformBuffs)
        {
            if (Actor.BuffManager == null)
            {
                return false;
            }

            BuffTransformation transformBuff = Actor.BuffManager.TransformBuff;

            if (transformBuff == null)
            {
                return false;
            }

            if (ignoreCertainTransformBuffs)
            {
                switch (transformBuff.BuffGuid)
                {
                    case BuffNames.RobotForm:
                    case BuffNames.Dwarf:
                    case BuffNames.BabyForm:
                    case BuffNames.Fairy:
                    case BuffNames.Pixie:
                    case BuffNames.Mermaid:
                    case BuffNames.Valla:
                    case BuffNames.BatFly:
                        return false;
                }

                if (transformBuff.Guid == kCyberneticEnhancementsBuffStore)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Requires EP1 and passes the shared world-move checks without the family pregnancy test.
        /// It then greys out a Sim who still has the WentToLocation buff. A callback set by
        /// CanMoveWorlds is kept when that call fails.
        /// </summary>
        public static bool CanSimTriggerTravelToVacationWorld(Sim actor, ref GreyedOutTooltipCallback callback)
        {
            if (!GameUtils.IsInstalled(ProductVersion.EP1)) return false;
            if (!CanMoveWorlds(actor, false, ref callback)) return false;

            GreyedOutTooltipHelper tooltip = null;

            if (actor.BuffManager.HasElement(BuffNames.WentToLocation))
            {
                tooltip = new GreyedOutTooltipHelper(actor, "RecoveringFromVacation", true);
            }

            if (tooltip != null)
            {
                callback = new GreyedOutTooltipCallback(tooltip.TextTextAndAway);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Requires EP11 and uses the future-world variant, which lets the listed transform forms
        /// travel.
        /// </summary>
        public static bool CanSimTriggerTravelToFutureWorld(Sim actor, ref GreyedOutTooltipCallback callback)
        {
            if (!GameUtils.IsInstalled(ProductVersion.EP11)) return false;
            if (!CanMoveFutureWorlds(actor, false, ref callback)) return false;
            return true;
        }

        /// <summary>
        /// Returns true and sets PlayerMadeTravelRequest only when the player confirms a trip.
        /// Every early exit leaves tripPlannerResult null and the flag unchanged.
        /// </summary>
        public static bool ShowTravelToVacationWorldDialog(Sim travelInitiator, out TripPlannerDialog.Result tripPlannerResult)
        {
            tripPlannerResult = null;
            // Only a selectable Sim in a household can open the planner.
            if (travelInitiator == null || travelInitiator.Household == null || !travelInitiator.IsSelectable)
                return false;

            // Before doing anything, verify that it's ok to show the dialog
            if (!UIUtils.IsOkayToStartModalDialog()) return false;

            if (!CommonTravelTests(travelInitiator.LotHome)) return false;

            List<TripPlannerDialog.IDestinationInfo> possibleDestinations = new List<TripPlannerDialog.IDestinationInfo>();
            // Builds one DestinationInfo per vacation world from the parallel arrays, in
            // kVacationWorldNames order.
            for (int i = 0; i < kVacationWorldNames.Length; i++)
            {
                DestinationInfo destInfo = new DestinationInfo(
                    DestinationInfoImage[i],
                    DestinationInfoName[i],
                    DestinationInfoDescription[i],
                    DestinationInfoConfirmImage[i],
                    DestinationInfoComfirmDescription[i],
                    DestinationInfoIndex[i],
                    kVacationWorldNames[i]
                    );
                possibleDestinations.Add(destInfo);
            }

            SimTravelInfo initialSimTravelInfo = null;
            List<TripPlannerDialog.ISimTravelInfo> otherSimTravelInfoList = new List<TripPlannerDialog.ISimTravelInfo>();
            // NPC roommates are left out of the planner entirely, so they can neither travel nor
            // pay.
            foreach (SimDescription visaSimDescription in travelInitiator.Household.SimDescriptions)
            {
                if (!Household.RoommateManager.IsNPCRoommate(visaSimDescription.SimDescriptionId))
                {
                    List<int> visas = GetVisas(visaSimDescription);
                    int[] partnershipBonus = GetPartnershipBonuses(visaSimDescription);

                    // The age cost comes first. For example, a young adult costs 150, and with a
                    // Jetsetter multiplier of 0.5 that becomes 75 after the int cast.
                    int cost = GetCostForSimWithAge(visaSimDescription.Age);
                    int durationMod = 0;

                    // Account for prepared traveler and jetsetter traits
                    if (visaSimDescription.TraitManager.HasElement(TraitNames.PreparedTraveler))
                        durationMod = TraitTuning.PreparedTravelerDurationIncrease;
                    if (visaSimDescription.TraitManager.HasElement(TraitNames.Jetsetter))
                        cost = (int)(cost * TraitTuning.JetsetterCostMultiplier);

                    // The initiator's row never carries an invalid reason. Every other member is
                    // checked against GameStates.DestinationTravelWorld and can appear disabled.
                    if (visaSimDescription == travelInitiator.SimDescription)
                    {
                        initialSimTravelInfo = new SimTravelInfo(visaSimDescription, cost, durationMod, null, visas, partnershipBonus);
                    }
                    else
                    {
                        string invalidReason = CheckForReasonsToFailTravel(visaSimDescription);
                        SimTravelInfo simTravelInfo = new SimTravelInfo(visaSimDescription, cost, durationMod, invalidReason, visas, partnershipBonus);
                        otherSimTravelInfoList.Add(simTravelInfo);
                    }
                }
            }

            // Double check that someone didn't beat us to the punch
            if (PlayerMadeTravelRequest) return false;

            List<int> calcedTripDurations = new List<int>(kTravelDurations);
            tripPlannerResult = TripPlannerDialog.Show(possibleDestinations, calcedTripDurations, otherSimTravelInfoList, initialSimTravelInfo);

            // A cancelled dialog returns null, which leaves the flag false so travel can be
            // requested again.
            PlayerMadeTravelRequest = (tripPlannerResult != null);
            return PlayerMadeTravelRequest;
        }

        /// <summary>
        /// Returns one visa level per vacation world in kVacationWorldNames order, or an empty list
        /// for a null description.
        /// </summary>
        private static List<int> GetVisas(SimDescription actor)
        {
            List<int> visas = new List<int>();
            if (actor != null)
            {
                foreach (WorldName world in kVacationWorldNames)
                {
                    int visaLevel = actor.VisaManager.GetVisaLevel(world);
                    visas.Add(visaLevel);
                }
            }
            return visas;
        }

        /// <summary>
        /// Starts with zero bonus for every world and fills the slot of each partnership
        /// certificate found in the Sim's inventory. Several certificates for one world do not add
        /// up; the last one found sets the value.
        /// </summary>
        private static int[] GetPartnershipBonuses(SimDescription simDesc)
        {
            int[] values = new int[] { 0, 0, 0 };
            if (simDesc != null && simDesc.CreatedSim != null)
            {
                Inventory inventory = simDesc.CreatedSim.Inventory;
                List<ICertificateOfPartnership> certificates = inventory.FindAll<ICertificateOfPartnership>(false);
                foreach (ICertificateOfPartnership certificate in certificates)
                {
                    int index = Array.IndexOf(kVacationWorldNames, certificate.CertificatesWorld);
                    values[index] = certificate.BonusDaysOfTravel;
                }
            }
            return values;
        }

        /// <summary>
        /// Turns a planner result into a queued SitInCarToTriggerTravel on the initiator. Every
        /// listed Sim's id goes to TravelingSimGuids, but only created Sims other than the
        /// initiator become followers.
        /// </summary>
        public static void TriggerTravelToVacationWorld(Sim travelInitiator, TripPlannerDialog.Result travelInfo)
        {
            if (travelInitiator == null || travelInfo == null) return;
            DestinationInfo destinationInfo = travelInfo.Destination as DestinationInfo;
            WorldName world = destinationInfo.WorldName;

            // Gather the Guids of the actors that are traveling
            List<ulong> simGuids = new List<ulong>();
            List<Sim> simList = new List<Sim>();
            foreach (ISimDescription simDesc in travelInfo.Sims)
            {
                // Gather the Guid or ulong value of the SimDescriptionId and assign it to the Guid List
                simGuids.Add(simDesc.SimDescriptionId);
                SimDescription sd = simDesc as SimDescription;
                if (sd != null)
                {
                    Sim sim = sd.CreatedSim;
                    if (sim != null)
                        if (sim != travelInitiator)
                            simList.Add(sim);
                }
            }

            // With EP11, the player must confirm a warning first. Declining clears
            // PlayerMadeTravelRequest and returns without queuing anything.
            if (GameUtils.IsInstalled(ProductVersion.EP11))
            {
                if (!AcceptCancelDialog.Show(
                    Sims3.UI.Responder.Instance.LocalizationModel.LocalizeString("Gameplay/Objects/Miscellaneous/TimePortal:ConfirmWarningTravelWith")))
                {
                    PlayerMadeTravelRequest = false;
                    return;
                }

                ITimePortal ogp = CauseEffectService.OpportunityPortal;

                // The initiator is added only for the banned-opportunity removal and then removed
                // again, so the followers list stays initiator-free.
                simList.Add(travelInitiator);
                if (ogp != null)
                    ogp.RemoveBannedOpportunities(simList);
                simList.Remove(travelInitiator);
            }

            // The car drives toward the lot farthest from the initiator's current lot, falling
            // back to the world lot. With neither, nothing is queued.
            Lot lotToUse = LotManager.GetFarthestLot(travelInitiator.LotCurrent);
            if (lotToUse == null)
                lotToUse = LotManager.GetWorldLot();
            // Trigger travel and pass along the list of Sims that are traveling
            if (lotToUse != null)
            {
                SitInCarToTriggerTravel intr = SitInCarToTriggerTravel.Singleton.CreateInstance(lotToUse, travelInitiator,
                                                                                    new InteractionPriority(InteractionPriorityLevel.High),
                                                                                    false, false) as SitInCarToTriggerTravel;
                if (intr != null)
                {
                    intr.IsGoingToUniversity = false;
                    intr.Followers = simList;
                    intr.TravelingSimGuids = simGuids;
                    intr.TravelCost = travelInfo.Cost;
                    intr.TravelDuration = travelInfo.Duration;
                    intr.DestinationWorldName = world;

                    // Pushed as a continuation of the initiator's current interaction rather than
                    // placed in the normal queue.
                    travelInitiator.InteractionQueue.PushAsContinuation(intr, true);
                }
            }
        }

        /// <summary>
        /// Arrival setup. It first gives the household a home (a university lot, or a base camp or
        /// owned vacation home), then triggers tutorials, then places every Sim. simToSelect is set
        /// to the household's first Sim when placement runs.
        /// </summary>
        public static void LocateHomeAndPlaceSimsAtVacationWorld(Household household, ref Sim simToSelect)
        {
            if (household != null)
            {
                if (GameStates.DestinationTravelWorld == WorldName.University)
                {
                    MoveIntoUniversityHousehold(household);
                }
                else
                {
                    ProcessDeedsAndMoveInHousehold(household);
                }
                
                TriggerTutorial(household);

                PlaceSimsOnSafeSpots(household, ref simToSelect);
            }
        }

        /// <summary>
        /// Refunds and drops deeds whose lots were rezoned away from vacation use, with one
        /// notification for the total. It then lets ChooseHomeLot pick from the remaining deeds and
        /// moves in. For example, rezoned deeds worth 5000 and 8000 refund 13000.
        /// </summary>
        private static void ProcessDeedsAndMoveInHousehold(Household household)
        {
            if (household == null) return;

            int refundAmount = 0;
            WorldName currWorld = GameUtils.GetCurrentWorld();
            List<PropertyData> properties = household.RealEstateManager.GetAllVacationHomesInWorld(currWorld);
            // Removing an entry invalidates the enumerator, so the scan restarts on the shortened
            // list. Entries already kept are checked again and simply pass a second time.
            List<PropertyData>.Enumerator propertyEnumerator = properties.GetEnumerator();
            while (propertyEnumerator.MoveNext())
            {
                PropertyData properData = propertyEnumerator.Current;

                Lot lot = LotManager.GetLot(properData.LotId);
                if (lot != null && lot.ResidentialLotSubType != ResidentialLotSubType.kVacationLot)
                {
                    refundAmount += properData.StoredValue;

                    //the lot was rezoned. remove it from results
                    properties.Remove(properData);

                    //start the search over on the shortened list
                    propertyEnumerator = properties.GetEnumerator();
                }
            }

            if (refundAmount > 0)
            {
                // Inform the player that they are being refunded
                StyledNotification.Format format = new StyledNotification.Format(TravelUtil.LocalizeString("LotRezoned"),
                    Sims3.UI.StyledNotification.NotificationStyle.kSystemMessage);
                StyledNotification.Show(format);

                // Refund them
                household.ModifyFamilyFunds(refundAmount);
            }


            // With no deeds left, ChooseHomeLot returns the base camp directly.
            Lot homeLot = ChooseHomeLot(household, properties);

            if (homeLot != null)
            {
                // Move the Sims in to the RealEstate
                homeLot.MoveIn(household);

                // Try setting the mailbox to return from the vacation world
                Mailbox mail = Mailbox.GetMailboxOnLot(homeLot);
                if (mail != null) mail.ListenToReturnFromWorld();
            }
        }

        /// <summary>
        /// Uses the future base camp in future worlds and the normal base camp elsewhere. The map
        /// picker is shown only when there are deeds and a modal dialog is allowed. The base camp
        /// is always listed first, duplicate lots are dropped, and cancelling returns the base
        /// camp.
        /// </summary>
        private static Lot ChooseHomeLot(Household household, List<PropertyData> properties)
        {
            WorldType currworldType = GameUtils.GetCurrentWorldType();
            Lot baseCampLot = null;
            switch (currworldType)
            {
                case WorldType.Future:
                    baseCampLot = LotManager.GetBaseCampLotFuture();
                    break;
                default:
                    baseCampLot = LotManager.GetBaseCampLot();
                    break;
            }
            if (properties.Count == 0) return baseCampLot;

            // See if it's ok to show the map tag picker
            if (!UIUtils.IsOkayToStartModalDialog(false, true))
            {
                return baseCampLot;
            }

            // Base camp is always available to go home to
            List<IMapTagPickerInfo> list = new List<IMapTagPickerInfo>();
            list.Add(new MapTagPickerLotInfo(baseCampLot, MapTagType.SelectedRealEstate));

            // Tracks the lot ids already added, so two deeds for the same lot give one picker
            // entry.
            Dictionary<ulong, bool> dict = new Dictionary<ulong, bool>();

            // Dynamically create the list, filtering out duplicate lots
            foreach (PropertyData deed in properties)
            {
                Lot lot = LotManager.GetLot(deed.LotId);
                if (lot != null && !dict.ContainsKey(lot.LotId))
                {
                    dict.Add(lot.LotId, true);
                    list.Add(new MapTagPickerLotInfo(lot, MapTagType.OwnedRealEstate));
                }
            }

            // Does a loading screen need to be shown?
            // Note: Calling LoadingScreenController.Unload() will set the visibility of LoadingScreenController
            // to false regardless of whether the loading screen was just told to unload.
            // So if the Loading screen gets Unloaded and then the Map tag picker comes up, the loading screen will be invisible.
            GameUtils.EnableSceneDraw(true);
            LoadingScreenController.Unload();

            // This ensures that a loading screen won't show up while another modal dialog is up
            while ((object)LoadingScreenController.Instance != null) Simulator.Sleep(0);

            IMapTagPickerInfo resultHome = MapTagPickerDialog.Show(list, LocalizeString("ChooseHomeLot"), LocalizeString("Accept"), false);

            if (resultHome == null)
            {
                return baseCampLot;
            }

            // Resolves the chosen entry's LotId back to a Lot.
            Lot homeLot = LotManager.GetLot(resultHome.LotId);
            return homeLot;
        }

        /// <summary>
        /// The Arrival lesson always triggers. The BaseCamp lesson is added only when the home is a
        /// FishingTrip commercial lot.
        /// </summary>
        private static void TriggerTutorial(Household household)
        {
            Tutorialette.TriggerLesson(Lessons.Arrival, null);

            if (household != null && household.LotHome != null && household.LotHome.CommercialLotSubType == CommercialLotSubType.FishingTrip)
            {
                Tutorialette.TriggerLesson(Lessons.BaseCamp, null);
            }
        }

        /// <summary>
        /// Finds one start point: the exit slot of a time portal, or a spot near the post box or
        /// mailbox. The first household Sim is placed exactly there and becomes simToSelect. The
        /// others are put nearby, with fallbacks when no point is found. The arrival alarm is set
        /// once everyone is placed.
        /// </summary>
        private static void PlaceSimsOnSafeSpots(Household household, ref Sim simToSelect)
        {
            bool firstTimeVisitorToVacationWorld = false;

            if (household == null) return;

            Lot home = household.LotHome;
            if (home != null)
            {
                PostBoxJobBoard postBox = null;
                Mailbox mailbox = home.FindMailbox();
                // Only FishingTrip lots use a post box as the entry point.
                if (home.CommercialLotSubType == CommercialLotSubType.FishingTrip)
                {
                    postBox = home.FindPostBox();
                }

                // Arriving in or returning from the future world marks the Sims to start
                // invisible.
                if (GameStates.DestinationTravelWorld == WorldName.FutureWorld || GameStates.ReturningFromWorld == WorldType.Future)
                {
                    firstTimeVisitorToVacationWorld = true;
                }

                bool bIsSelectableSim = true;         // what sim are we phsyically moving into the house?
                Vector3 start;
                bool startPointFound;

                ITimePortal[] goingDirectlyHomePortals;
                bool goingDirectlyHome = ArriveHomeBehaviorInVacationWorld.ShouldArriveByTimePortal(home
                    , out goingDirectlyHomePortals);

                if (goingDirectlyHome)
                {
                    // The first portal's PortalExit0 slot is the shared start, so Sims arriving by
                    // portal appear at its exit.
                    start = goingDirectlyHomePortals[0].GetSlotPosition(Slot.PortalExit0);
                    startPointFound = true;
                }
                else
                {
                    startPointFound = TryGetGoodSpawnPointOnLotAtVacationWorld(home, mailbox, postBox, out start);
                }

                foreach (SimDescription sim in household.AllSimDescriptions)
                {
                    AdventurousTraitBenefit(sim);

                    // When this household was generated their "created sim" should have been populated.
                    Sim s = sim.CreatedSim;

                    if (bIsSelectableSim)
                    {
                        bIsSelectableSim = false;
                        // Want to select the first household member on arrival
                        simToSelect = s;
                    }

                    bool pointFound = false;
                    if (startPointFound)
                    {
                        // The selected Sim lands exactly on start. The others go through
                        // FindGoodLocation near it, and any failure falls back to the other
                        // overload.
                        pointFound = PositionSimInSafeSpotAtVacationWorld(s, home, start, (simToSelect == s));
                    }
                    if (!pointFound)
                    {
                        PositionSimInSafeSpotAtVacationWorld(s, home, postBox);
                    }

                    if (sim.CreatedSim != null)
                    {
                        // Sims arriving by portal, or under the future-world flag, are made fully
                        // transparent at once.
                        if (goingDirectlyHome || (!goingDirectlyHome && firstTimeVisitorToVacationWorld))
                        {
                            sim.CreatedSim.SetOpacity(0, 0f);
                        }
                    }

                    // Yields to the simulator after each Sim so that placing a large household
                    // does not hold up the simulation.
                    Simulator.Sleep(0);
                }

                ArriveHomeBehaviorInVacationWorld.SetupArriveHomeInteractionAlarm();
            }
        }

        /// <summary>
        /// Adventurous Sims get the Adventuring buff only on their first recorded visit to the
        /// current world.
        /// </summary>
        private static void AdventurousTraitBenefit(SimDescription simDescription)
        {
            if (simDescription != null && simDescription.CreatedSim != null)
            {
                WorldName curent = GameUtils.GetCurrentWorld();

                if (simDescription.TraitManager.HasElement(TraitNames.Adventurous) &&
                    simDescription.VisaManager.GetWorldVisits(curent) == 1)
                {
                    simDescription.CreatedSim.BuffManager.AddElement(BuffNames.Adventuring, Origin.FromTravel);
                }
            }
        }

        /// <summary>
        /// Uses the post box or, failing that, the mailbox as the entry point; with neither it
        /// returns false. The four points below are the midpoints of the lot's edges. The spawn
        /// point lies three quarters of the way from the entry toward the nearest midpoint, snapped
        /// to the floor.
        /// </summary>
        private static bool TryGetGoodSpawnPointOnLotAtVacationWorld(Lot home, Mailbox mailbox
            , PostBoxJobBoard postBox, out Vector3 spawnPoint)
        {
            spawnPoint = Vector3.Invalid;

            if (home == null)
                return false;

            Vector3 entryPoint;
            if (postBox != null)
            {
                entryPoint = postBox.Position;
            }
            else if (mailbox != null)
            {
                entryPoint = mailbox.Position;
            }
            else
            {
                return false;
            }

            Corners homeCorners = home.Corners;

            Vector3[] points = new Vector3[] {
                (homeCorners[Corner.Origin] + homeCorners[Corner.XAxis]) / 2f,
                (homeCorners[Corner.XAxis] + homeCorners[Corner.Extent]) / 2f,
                (homeCorners[Corner.Extent] + homeCorners[Corner.YAxis]) / 2f,
                (homeCorners[Corner.YAxis] + homeCorners[Corner.Origin]) / 2f, };

            Vector3 nearestCornerOrMidpoint = entryPoint;
            float distanceToNearestCornerOrMidpoint = float.MaxValue;

            for (int i = 0; i < points.Length; i++)
            {
                Vector3 cornerOrMidpoint = points[i];

                Vector3 difference = cornerOrMidpoint - entryPoint;
                float distanceSquared = difference.LengthSqr();

                // Compares squared lengths, which picks the same nearest point as real distances
                // without a square root.
                if (distanceSquared < distanceToNearestCornerOrMidpoint)
                {
                    distanceToNearestCornerOrMidpoint = distanceSquared;
                    nearestCornerOrMidpoint = cornerOrMidpoint;
                }
            }

            // For example, an entry at (10, 0, 10) and a nearest midpoint at (10, 0, 0) give (10,
            // 0, 2.5) before snapping.
            Vector3 other = entryPoint * 0.25f + nearestCornerOrMidpoint * 0.75f;

            // entry point middle of the lot a different high, we need to snap to the floor point

            spawnPoint = World.SnapToFloor(other);

            return true;
        }

        /// <summary>
        /// Without a post box, the Sim is moved inside near the front door. The success flag stays
        /// false on that path, so AttemptToPutInSafeLocation then runs as well. With a post box,
        /// the Sim is searched for a good location near it first.
        /// </summary>
        private static bool PositionSimInSafeSpotAtVacationWorld(Sim actor, Lot home, PostBoxJobBoard postBox)
        {
            bool validendpositionfound = false;
            if (home == null || actor == null)
                return validendpositionfound;

            if (postBox == null)
            {
                actor.MoveToRoutablePointInsideNearFrontDoor(home);
            }
            else
            {
                validendpositionfound = PositionSimInSafeSpotAtVacationWorld(actor, home, postBox.Position, false);
            }

            if (!validendpositionfound)
            {
                validendpositionfound = actor.AttemptToPutInSafeLocation(true);
            }

            return validendpositionfound;
        }

        /// <summary>
        /// Rejects a missing Sim or lot and a start of Invalid or Origin. The active Sim is placed
        /// exactly on start, facing +X. Others need a FindGoodLocation result that stays in the
        /// world and is safely routable inside the home lot.
        /// </summary>
        private static bool PositionSimInSafeSpotAtVacationWorld(Sim actor, Lot home, Vector3 startPosition, bool actorIsActive)
        {
            if (actor == null || home == null)
            {
                return false;
            }

            if (startPosition == Vector3.Invalid || startPosition == Vector3.Origin)
                return false;


            if (actorIsActive)
            {
                actor.SetForward(Vector3.UnitX);
                actor.SetPosition(startPosition);
                return true;
            }
            else
            {
                Vector3 fwd;
                Vector3 endPosition;
                World.FindGoodLocationParams fglp = new World.FindGoodLocationParams(startPosition);
                fglp.BooleanConstraints |= FindGoodLocationBooleans.StayInWorld;

                if (((GlobalFunctions.FindGoodLocation(actor, fglp, out endPosition, out fwd)) && actor.IsPointInLotSafelyRoutable(home, endPosition)))
                {
                    actor.SetForward(fwd);
                    actor.SetPosition(endPosition);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Runs the academic catch-up only in the university world; in any other world it does
        /// nothing.
        /// </summary>
        public static void SpecialStoryProgression(int numDaysSinceLastInDestWorld)
        {
            if (GameUtils.IsUniversityWorld())
            {
                SpecialStoryProgressionAtUniversity(numDaysSinceLastInDestWorld);
            }
        }

        /// <summary>
        /// Hidden unless on vacation with EP1 installed. A transform buff or an invalid edit-town
        /// state greys the option out.
        /// </summary>
        public static bool CanSimTriggerTravelToHomeWorld(Sim actor, ref GreyedOutTooltipCallback callback)
        {
            if (actor == null || !GameUtils.IsOnVacation()) return false;
            if (!GameUtils.IsInstalled(ProductVersion.EP1)) return false;

            // See if we should grey out
            GreyedOutTooltipHelper tooltip = null;

            if (tooltip == null && actor.BuffManager != null && actor.BuffManager.HasTransformBuff())
            {
                tooltip = new GreyedOutTooltipHelper(actor, "NoTravelWhileTransformed", true);
                callback = new GreyedOutTooltipCallback(tooltip.TextTextAndAway);
                return false;
            }

            string errMsg = null;            
            
            if (!InWorldSubState.IsEditTownValid(actor.LotHome, ref errMsg))
            {
                tooltip = new GreyedOutTooltipHelper(actor, "EditTownInvalid", false);
                callback = new GreyedOutTooltipCallback(tooltip.TextTextAndAway);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Keeps the selected objects that are active-household Sims. If those Sims plus the
        /// Ensorcelled members make up the whole household, everyone leaves and the Ensorcelled
        /// buffs are removed. For example, with four members, one Ensorcelled and three selected, 1
        /// + 3 = 4, so departingSims becomes null and bEveryoneLeaves becomes true.
        /// </summary>
        public static bool GatherReturnHomeAttributes(List<object> SelectedObjects, out bool bEveryoneLeaves, out List<Sim> departingSims)
        {
            bEveryoneLeaves = false;
            departingSims = null;

            Household activeHousehold = Household.ActiveHousehold;


            if (SelectedObjects == null || activeHousehold == null) return false;

            if (!CommonTravelTests(activeHousehold.LotHome)) return false;

            int numSelected = SelectedObjects.Count;
            int numEnsorcelled = 0;
            departingSims = new List<Sim>(numSelected);
            for (int i = 0; i < numSelected; i++)
            {
                Sim simToTravel = SelectedObjects[i] as Sim;
                if (activeHousehold.Contains(simToTravel.SimDescription))
                {
                    departingSims.Add(simToTravel);
                }
            }


            // A selection with no household Sim is rejected, and the out list is set back to null.
            if (departingSims.Count == 0)
            {
                departingSims = null;
                return false;
            }

            foreach (Sim s in activeHousehold.AllActors)
            {
                if (s.BuffManager.HasElement(BuffNames.Ensorcelled))
                {
                    numEnsorcelled++;
                }
            }

            if (numEnsorcelled + departingSims.Count == activeHousehold.AllActors.Count)
            {
                departingSims = null;
                bEveryoneLeaves = true;

                foreach (Sim s in activeHousehold.AllActors)
                {
                    if (s.BuffManager.HasElement(BuffNames.Ensorcelled))
                    {
                        s.BuffManager.RemoveElement(BuffNames.Ensorcelled);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Pushes TriggerTravelBackToHomeWorld, targeting the actor itself, as a continuation of
        /// the actor's current interaction. A null actor does nothing.
        /// </summary>
        public static void TriggerTravelToHomeWorld(Sim actor, bool bEveryoneLeaves, List<Sim> departingSims)
        {
            if (actor != null)
            {
                TriggerTravelBackToHomeWorld intr = TriggerTravelBackToHomeWorld.Singleton.CreateInstance(actor, actor,
                                                                                new InteractionPriority(InteractionPriorityLevel.High),
                                                                                 false, false) as TriggerTravelBackToHomeWorld;
                if (intr != null)
                {
                    intr.mbEveryoneLeaves = bEveryoneLeaves;
                    intr.mDepartingSims = departingSims;
                    actor.InteractionQueue.PushAsContinuation(intr, true);
                }
            }
        }

        #region PassportImplemtationTools
        /// <summary>
        /// Fails when RealEstateManager refuses the purchase or when no lot is purchaseable.
        /// </summary>
        public static bool PurchaseLocationHomeInteractionTest(Sim actor)
        {
            if (RealEstateManager.CanPurchaseLocationHome(actor) == false)
                return false;

            List<Lot> allVacationHomes = RealEstateManager.GetPurchaseableLots();
            return allVacationHomes.Count > 0;
        }

        /// <summary>
        /// Buys the lot only when family funds cover its Cost, then sends one
        /// BoughtVacationHomeEvent per household Sim. For example, 40000 in funds against a 45000
        /// lot shows the NotEnoughMoney notice and returns false.
        /// </summary>
        public static bool CompleteLocationHomePurchase(Sim actor, Lot chosenLot)
        {
            if (chosenLot != null)
            {
                if (actor.FamilyFunds >= chosenLot.Cost)
                {
                    // Buy It
                    actor.Household.RealEstateManager.PurchaseVacationHome(actor, chosenLot);
                    List<Sim> allHouseholdMembers = actor.Household.Sims;
                    foreach (Sim sim in allHouseholdMembers)
                    {
                        EventTracker.SendEvent(new BoughtVacationHomeEvent(sim, GameUtils.GetCurrentWorld()));
                    }

                    return true;
                }
                else
                {
                    actor.ShowTNSIfSelectable(LocalizeString("NotEnoughMoney"), StyledNotification.NotificationStyle.kSystemMessage);
                }
            }
            return false;
        }

        /// <summary>
        /// Worlds other than China, Egypt and France keep the plain "MagicGnome" name.
        /// </summary>
        public static string GetWorldSpecificGnomeName()
        {
            WorldName worldName = GameUtils.GetCurrentWorld();
            string gnomeName = "MagicGnome";

            switch (worldName)
            {
                case WorldName.China:
                    gnomeName = "MagicGnomeChina";
                    break;
                case WorldName.Egypt:
                    gnomeName = "MagicGnomeEgypt";
                    break;
                case WorldName.France:
                    gnomeName = "MagicGnomeFrance";
                    break;
            }

            return gnomeName;
        }
        #endregion

        #region ImplementationStuff
        /// <summary>
        /// Fails while a household move is in progress, for a null lot, or when edit-town
        /// validation rejects the lot.
        /// </summary>
        private static bool CommonTravelTests(Lot lot)
        {
            if (Moving.MovingSituation.MovingInProgress) return false;

            string errMsg = null;

            if (lot == null || !InWorldSubState.IsEditTownValid(lot, ref errMsg))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks against GameStates.DestinationTravelWorld, which the trip planner uses for the
        /// rows of Sims other than the initiator.
        /// </summary>
        private static string CheckForReasonsToFailTravel(SimDescription simDescription)
        {
            return CheckForReasonsToFailTravel(simDescription, GameStates.DestinationTravelWorld, false);
        }

        /// <summary>
        /// Returns a localized reason or null. The first block applies only to trips, not world
        /// moves: it rejects toddlers and younger except for the future world, and rejects Sims
        /// recovering from a vacation except for the university and future worlds. Any match in the
        /// second chain replaces the first block's reason, and within that chain the first match
        /// wins.
        /// </summary>
        private static string CheckForReasonsToFailTravel(SimDescription simDescription, WorldName worldName, bool isWorldMove)
        {
            string invalidReason = null;
            if (simDescription != null)
            {
                bool isFutureWorld = (worldName == WorldName.FutureWorld);

                Sim sim = simDescription.CreatedSim;
                if (!isWorldMove)
                {
                    if (worldName != WorldName.FutureWorld && simDescription.ToddlerOrBelow)
                    {
                        invalidReason = TravelUtil.LocalizeString(simDescription.IsFemale, "TooYoungToTravel", simDescription);
                    }
                    else
                    {
                        switch (worldName)
                        {
                            case WorldName.University:
                            case WorldName.FutureWorld:
                                break;

                            default:
                                if (sim != null && sim.BuffManager.HasElement(BuffNames.WentToLocation))
                                {
                                    invalidReason = TravelUtil.LocalizeString(simDescription.IsFemale, "RecoveringFromVacation", simDescription);
                                }
                                break;
                        }
                    }
                }

                if (sim != null && sim.BuffManager.HasElement(BuffNames.VampireBite))
                {

                    invalidReason = TravelUtil.LocalizeString(simDescription.IsFemale, "VampireBite", simDescription);
                }

                else if (simDescription.IsVisuallyPregnant)
                {
                    invalidReason = TravelUtil.LocalizeString(simDescription.IsFemale, "IsPregnant", simDescription);
                }
                else if (sim != null && sim.BuffManager.HasElement(BuffNames.MalePregnancy))
                {
                    invalidReason = TravelUtil.LocalizeString(simDescription.IsFemale, "ConditionPreventsTravel", simDescription);
                }
                else if (sim != null && sim.IsDying())
                {
                    invalidReason = TravelUtil.LocalizeString(simDescription.IsFemale, "IsDying", simDescription);
                }
                else if (sim != null && sim.CurrentInteraction is IGoToJail)
                {
                    invalidReason = TravelUtil.LocalizeString(simDescription.IsFemale, "IsInJail", simDescription);
                }
                else if (simDescription.IsEnrolledInBoardingSchool())
                {
                    invalidReason = TravelUtil.LocalizeString(simDescription.IsFemale, "IsInBoardingSchool", simDescription);
                }
                else if (ParentsLeavingTownSituation.Adults != null && ParentsLeavingTownSituation.Adults.Contains(simDescription.SimDescriptionId))
                {
                    invalidReason = TravelUtil.LocalizeString(simDescription.IsFemale, "RecoveringFromVacation", simDescription);
                }
                else if (simDescription.mCurrentPassportChallengeID != 0)
                {
                    invalidReason = TravelUtil.LocalizeString(simDescription.IsFemale, "AwayInPassport", simDescription);
                }
                else if (sim != null && sim.BuffManager.HasElement(BuffNames.Ensorcelled))
                {
                    invalidReason = TravelUtil.LocalizeString(simDescription.IsFemale, "Ensorcelled", simDescription);
                }
                else if (sim != null && HasBlockingTransformBuff(sim, isFutureWorld))
                {
                    invalidReason = TravelUtil.LocalizeString(simDescription.IsFemale, "NoTravelWhileTransformed");
                }
            }
            return invalidReason;
        }

        /// <summary>
        /// The mask strips gender bits before matching. For example, a teen of either gender costs
        /// 30, while a toddler or baby matches no case and costs 0.
        /// </summary>
        private static int GetCostForSimWithAge(CASAgeGenderFlags age)
        {
            age &= CASAgeGenderFlags.AgeMask;
            switch (age)
            {
                case CASAgeGenderFlags.Child: return kCostOfTravelingPerAge[0];
                case CASAgeGenderFlags.Teen: return kCostOfTravelingPerAge[1];
                case CASAgeGenderFlags.YoungAdult: return kCostOfTravelingPerAge[2];
                case CASAgeGenderFlags.Adult: return kCostOfTravelingPerAge[3];
                case CASAgeGenderFlags.Elder: return kCostOfTravelingPerAge[4];
            }
            return 0;
        }

        /// <summary>
        /// Classifies everyone who would stay behind: active household actors plus home-daycare
        /// children, minus the excluded Sims. With isKidAgeLimitChild true, children count as young
        /// kids; with false, only toddlers and younger do. Returns false only when there is no
        /// active household.
        /// </summary>
        private static bool GatherAgeCornerCases(List<Sim> excludingSims, bool isKidAgeLimitChild, out bool bAtLeastOneYoungKid, out bool bAtLeastOneTeenOrAboveSim, out bool bAtLeastOnePet)
        {
            bAtLeastOneYoungKid = false;
            bAtLeastOneTeenOrAboveSim = false;
            bAtLeastOnePet = false;

            Household activeHousehold = Household.ActiveHousehold;
            if (activeHousehold == null)
                return false;

            // Everyone in the household plus the children cared for at the home daycare
            List<Sim> remainingSims = new List<Sim>(activeHousehold.AllActors);
            DaycareWorkdaySituation daycareSituation = DaycareWorkdaySituation.GetDaycareWorkdaySituationForLot(activeHousehold.LotHome);
            if (daycareSituation != null)
            {
                foreach (ulong childId in daycareSituation.ChildSimDescriptionIds)
                {
                    SimDescription childDescription = SimDescription.Find(childId);
                    if (childDescription != null && childDescription.CreatedSim != null)
                    {
                        remainingSims.Add(childDescription.CreatedSim);
                    }
                }
            }

            if (excludingSims != null)
            {
                foreach (Sim sim in excludingSims)
                {
                    // Removes one matching entry per excluded Sim. Excluded Sims not in the list
                    // are ignored.
                    remainingSims.Remove(sim);
                }
            }

            foreach (Sim sim in remainingSims)
            {
                if (sim.IsHuman)
                {
                    if (sim.SimDescription.ChildOrBelow)
                    {
                        if (isKidAgeLimitChild || sim.SimDescription.ToddlerOrBelow)
                        {
                            bAtLeastOneYoungKid = true;
                        }
                    }
                    else
                    {
                        bAtLeastOneTeenOrAboveSim = true;
                    }
                }
                else
                {
                    bAtLeastOnePet = true;
                }
            }

            return true;
        }

        /// <summary>
        /// Warns when the Sims staying behind include no teen or older Sim but do include toddlers,
        /// babies or pets. The message uses a babysitter as the speaker when the pool has one, and
        /// a plain negative notice otherwise. Null actor or no travelers does nothing.
        /// </summary>
        public static void AssurePlayerThatBabiesAndToddlersAreFine(Sim actor, List<Sim> travelingSims, bool ignorePets)
        {
            if (actor == null)
                return;

            if (travelingSims == null || travelingSims.Count == 0)
                return;

            bool hasAtLeastOneAdultOrAbove = false;
            bool hasAtLeastOneChild = false;
            bool hasAtLeastOnePet = false;

            string localizedString = null;

            // The actor leaves too, so he or she must not count as staying behind
            List<Sim> departingSims = new List<Sim>(travelingSims);
            if (!departingSims.Contains(actor))
                departingSims.Add(actor);

            // Passes false, so only toddlers and younger trigger the message. A child left alone
            // with no pet produces no notice.
            if (GatherAgeCornerCases(departingSims, false, out hasAtLeastOneChild, out hasAtLeastOneAdultOrAbove, out hasAtLeastOnePet))
            {
                if (!hasAtLeastOneAdultOrAbove)
                {
                    // With ignorePets set, pets staying behind cannot trigger a message on their
                    // own.
                    if (ignorePets)
                        hasAtLeastOnePet = false;

                    if (hasAtLeastOneChild && hasAtLeastOnePet)
                    {
                        localizedString = "TravelAutoNanyToddlerAndPetTns";
                    }
                    else if (hasAtLeastOneChild)
                    {
                        localizedString = "TravelAutoNanyTns";
                    }
                    else if (hasAtLeastOnePet)
                    {
                        localizedString = "TravelAutoNanyPetTns";
                    }
                    
                    if (!string.IsNullOrEmpty(localizedString))
                    {
                        SimDescription babysitterSimDescription = null;
                        IEnumerable<SimDescription> sitters = Babysitter.Instance.Pool;
                        foreach (SimDescription sitter in sitters)
                        {
                            if (sitter != null)
                            {
                                babysitterSimDescription = sitter;
                                break;
                            }
                        }

                        if (babysitterSimDescription != null)
                        {
                            actor.ShowTNSAndPlayStingIfSelectable(LocalizeString(localizedString),
                                StyledNotification.NotificationStyle.kSimTalking, babysitterSimDescription, actor.SimDescription,
                                String.Empty);
                        }
                        else
                        {
                            StyledNotification.Format format = new StyledNotification.Format(LocalizeString(localizedString),
                                Sims3.UI.StyledNotification.NotificationStyle.kGameMessageNegative);
                            StyledNotification.Show(format);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses NoWorld, so toddlers fail and the recovering-from-vacation check applies, as for
        /// any ordinary vacation.
        /// </summary>
        public static bool FinalBoardingCall(Household travelingHousehold, List<Sim> allTravelers)
        {
            return FinalBoardingCall(travelingHousehold, allTravelers, WorldName.NoWorld, false);
        }

        /// <summary>
        /// The name is parsed only for trips. For world moves, and for names that fail to parse,
        /// NoWorld is used.
        /// </summary>
        public static bool FinalBoardingCall(Household travelingHousehold, List<Sim> allTravelers, string worldNameString, bool isWorldMove)
        {
            WorldName worldName = WorldName.NoWorld;

            if (!isWorldMove)
            {
                ParserFunctions.TryParseEnum<WorldName>(worldNameString, out worldName, WorldName.NoWorld, true);
            }

            return FinalBoardingCall(travelingHousehold, allTravelers, worldName, isWorldMove);
        }

        /// <summary>
        /// Returns false at the first traveler with any fail reason or from another household. An
        /// empty list returns true.
        /// </summary>
        public static bool FinalBoardingCall(Household travelingHousehold, List<Sim> allTravelers, WorldName worldName, bool isWorldMove)
        {
            foreach (Sim sim in allTravelers)
            {
                if (!string.IsNullOrEmpty(CheckForReasonsToFailTravel(sim.SimDescription, worldName, isWorldMove)))
                {
                    return false;
                }

                if (sim.Household != travelingHousehold)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Telemetry for the return home. It counts early leavers plus the active household and
        /// records each Sim's visa level for the current world once per id. Household size and
        /// able-to-travel counts are sent as -1.
        /// </summary>
        public static void UpdateVacationTelemetry()
        {
            TelemetryStats.VacationTelemetryInfo info = new TelemetryStats.VacationTelemetryInfo();

            info.LeavingHomeWorld = false; // This path is used for returning to Home World
            info.WorldId = GameUtils.GetCurrentWorld();
            info.NumberOfSimsInHoushold = -1;

            // Include the Sims that already departed early as well as the active household
            List<Sim> actorsThatLeftHome = GameStates.GetEarlyDepartureSims();
            List<Sim> households = new List<Sim>();
            if (actorsThatLeftHome != null)
            {
                households.AddRange(actorsThatLeftHome);
            }

            Household h = Household.ActiveHousehold;
            if (h != null)
            {
                households.AddRange(h.AllActors);
            }

            info.NumberOfSimsThatDidTravel = households.Count;
            info.NumberOfSimsAbleToTravel = -1;

            info.VisaLevels = new PairedListDictionary<ulong, int>();
            foreach (Sim sim in households)
            {
                ulong id = sim.SimDescription.SimDescriptionId;

                if (!info.VisaLevels.ContainsKey(id))
                {
                    int visaLevel = sim.VisaManager.GetVisaLevel(GameUtils.GetCurrentWorld());
                    info.VisaLevels.Add(id, visaLevel);
                }
            }

            info.TravelDateAndTime = SimClock.CurrentTime();
            EventTracker.SendEvent(new VacationInfoEvent(EventTypeId.kVacationTelemetryInfo, info));
        }
        #endregion
    }
}
