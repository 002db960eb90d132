using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;

using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Utilities;

using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Pools;

namespace Sims3.Gameplay.Opportunities
{
    public partial class OpportunityManager : GenericManager<OpportunityNames, Opportunity, Opportunity>
    {
        /// <summary>
        /// Gate for placing a new opportunity phone call in a category. If the option is set, every
        /// call is blocked. A category outside the counter array is allowed without any limit.
        /// Otherwise the category's count for today must be below its daily maximum. Example: with
        /// two calls already counted for index 1 and a maximum of 2, 2 &lt; 2 is false, so no
        /// further call is allowed.
        /// </summary>
        public static bool IsAllowedToPlaceOpportunityPhoneCall(OpportunityCategory cat)
        {
            uint value;
            // When the option reads back as 1, every category is refused before the counter arrays
            // are even looked at.
            if (OptionsModel.GetOptionSetting("SupressOpportunityDialogs", out value) && value == 1) return false;

            int cat_int = (int)cat;
            // A negative or too-large cast of the enum would index past the counter array, so such
            // a category skips the limit instead.
            if (cat_int >= sNumOpportunityCallsToday.Length || cat_int < 0)
            {
                return true; // Default to ok
            }

            // MaxNumOpportunityCallsPerDay is indexed with the same value as the counter array, so
            // both must keep matching category slots.
            return sNumOpportunityCallsToday[cat_int] < MaxNumOpportunityCallsPerDay[cat_int];
        }

        /// <summary>
        /// Records one call against a category and should be called once for each call placed,
        /// since no other shown code increments the counters. Out-of-range categories are ignored,
        /// which matches the permissive answer of IsAllowedToPlaceOpportunityPhoneCall.
        /// </summary>
        public static void OpportunityPhoneCallPlacedWithCategory(OpportunityCategory cat)
        {
            int cat_int = (int)cat;
            if (cat_int >= sNumOpportunityCallsToday.Length || cat_int < 0)
            {
                return;
            }

            sNumOpportunityCallsToday[cat_int]++;
        }

        /// <summary>
        /// Zeroes every category counter. This is the only shown code that lowers them, so without
        /// it each category stops admitting calls once its limit is reached.
        /// </summary>
        public static void ResetOpportunityPhoneCallDailyLimit()
        {
            for (int i = 0; i < sNumOpportunityCallsToday.Length; i++)
            {
                sNumOpportunityCallsToday[i] = 0;
            }
        }

        /// <summary>
        /// Column names for the numbered slots of one kind of data, in slot order. The length of
        /// each array sets how many slots are listed: four here and for the other reward, modifier
        /// and requirement lists, three for event listeners.
        /// </summary>
        private static readonly string[] sCompletionWinRewardColumns = new string[]
        {
            "CompletionWinReward1",
            "CompletionWinReward2",
            "CompletionWinReward3",
            "CompletionWinReward4"
        };

        private static readonly string[] sCompletionLossRewardColumns = new string[]
        {
            "CompletionLossReward1",
            "CompletionLossReward2",
            "CompletionLossReward3",
            "CompletionLossReward4"
        };

        private static readonly string[] sFailureRewardColumns = new string[]
        {
            "FailureReward1",
            "FailureReward2",
            "FailureReward3",
            "FailureReward4"
        };

        private static readonly string[] sCompletionModifierColumns = new string[]
        {
            "CompletionModifier1",
            "CompletionModifier2",
            "CompletionModifier3",
            "CompletionModifier4"
        };

        private static readonly string[] sEventListenerColumns = new string[]
        {
            "EventListenerInfo1",
            "EventListenerInfo2",
            "EventListenerInfo3"
        };

        private static readonly string[] sRequirementColumns = new string[]
        {
            "Requirement1",
            "Requirement2",
            "Requirement3",
            "Requirement4"
        };

        /// <summary>
        /// Count of opportunity calls placed today, one slot per category. The OpportunityCategory
        /// value cast to int is the index, and the slots line up with
        /// kMaxNumOpportunityCallsPerDay.
        /// </summary>
        public static int[] sNumOpportunityCallsToday = new int[3];

        public static bool sDoValidation = false;

        public static Dictionary<string, bool> sKeystonesThatComeFromAdventures = new Dictionary<string, bool>();
        private static Dictionary<OpportunityNames, Opportunity> sLocationBasedOpportunityList = new Dictionary<OpportunityNames, Opportunity>();
        private static Dictionary<OpportunityNames, Opportunity> sSkillOpportunityList = new Dictionary<OpportunityNames, Opportunity>();
        private static Dictionary<OpportunityNames, Opportunity> sCareerPhoneCallOpportunityList = new Dictionary<OpportunityNames, Opportunity>();
        private static Dictionary<OpportunityNames, Opportunity> sAdventureChinaOpportunityList = new Dictionary<OpportunityNames, Opportunity>();
        private static Dictionary<OpportunityNames, Opportunity> sAdventureEgyptOpportunityList = new Dictionary<OpportunityNames, Opportunity>();
        private static Dictionary<OpportunityNames, Opportunity> sAdventureFranceOpportunityList = new Dictionary<OpportunityNames, Opportunity>();
        private static Dictionary<OpportunityNames, Opportunity> sDayJobOpportunityList = new Dictionary<OpportunityNames, Opportunity>();
        private static Dictionary<OpportunityNames, Opportunity> sSocialGroupOpportunityList = new Dictionary<OpportunityNames, Opportunity>();
        private static Dictionary<OpportunityNames, Opportunity> sDareOpportunityList = new Dictionary<OpportunityNames, Opportunity>();
        /// <summary>
        /// Starts as null, unlike the other category lists, which begin empty.
        /// </summary>
        private static Dictionary<OpportunityNames, Opportunity> sCelebritySystemOpportunityList = null;

        [Tunable, TunableComment("The minimum number of days between opportunity calls.")]
        private static int kMinDaysToOpportunity = 1;

        [Tunable, TunableComment("The maximum number of days between opportunity calls.")]
        private static int kMaxDaysToOpportunity = 3;

        [Tunable, TunableComment("The minimum number of days between opportunity calls when on vacation.")]
        public static int kMinDaysToOpportunityOnVacation = 1;

        [Tunable, TunableComment("The maximum number of days between opportunity calls when on vacation.")]
        public static int kMaxDaysToOpportunityOnVacation = 2;

        [Tunable, TunableComment("Timeout of opportunity calls in minutes")]
        private static float kPhoneCallTimeout = 30f;

        [Tunable, TunableComment("Max number of opportunity calls that will occur during a given day (reset at midnight). Each opp type {Career, Skill, Special} has its own limit.")]
        private static int[] kMaxNumOpportunityCallsPerDay = new int[3] { 2, 2, 2 };

        [Tunable, TunableComment("The number of location-based opportunities to choose per week.")]
        public static int kNumLocationBasedOpportunities = 2;

        [Tunable, TunableComment("The hour of the day on Sunday to choose new location-based opportunities.")]
        public static float kHourToChooseLocationBasedOpportunities = 12;

        [Tunable, TunableComment("The radial distance the player sim will attempt to route to the target sim when using the 'Go To' maptag interaction when the target is on the world lot.")]
        public static float kGoToRouteRadius = 3.0f;

        [Tunable, TunableComment("Chance multiplier on location based pet opportunities.")]
        public static float kLocationBasedPetOpportunityChanceMultiplier = 2f;

        /// <summary>
        /// Marked PersistableStatic. Maps each location-based opportunity name to a ulong value.
        /// </summary>
        [PersistableStatic]
        public static Dictionary<OpportunityNames, ulong> sLocationBasedOpportunities = new Dictionary<OpportunityNames, ulong>();

        /// <summary>
        /// Bundles what is carried along when an opportunity's source or target is propagated: the
        /// object itself, an arbitrary custom object, a data string, the target kind and the
        /// source-or-target info record.
        /// </summary>
        public class OpportunityPropagateInfo
        {
            public GameObject Obj;		// The actual object passed in.
            public object CustomObj;	// This is to allow for custom objects to be passed through opportunities.
            public string Data;			// A provided set of data from the source that specifies exactly what we are targeting.
            public OpportunityTargetTypes Type;
            public Opportunity.SourceOrTargetInfo Info;

            /// <summary>
            /// Stores each argument unchanged. No argument is checked, so any of them may be null.
            /// </summary>
            public OpportunityPropagateInfo(GameObject obj, string data, OpportunityTargetTypes type, object customObj, Opportunity.SourceOrTargetInfo info)
            {
                Obj = obj;
                CustomObj = customObj;
                Data = data;
                Type = type;
                Info = info;
            }
        }

        public delegate bool InCareerDelegate(SimDescription sim, SimDescription other);
        /// <summary>
        /// Type.GetType returns null instead of throwing when an assembly-qualified name cannot be
        /// resolved. Each of these reflected type fields is therefore null if its name does not
        /// resolve when the class initializes.
        /// </summary>
        public static readonly Type sOpportunitiesTestClassType = Type.GetType("Sims3.Gameplay.Opportunities.OpportunitiesTestFunctions,Sims3GameplayObjects");
        public static readonly Type sOpportunitiesDeletionDelegateClassType = Type.GetType("Sims3.Gameplay.Opportunities.OpportunitiesTargetDeletionFunctions,Sims3GameplayObjects");
        public static readonly Type sOpportunitiesSortClassType = Type.GetType("Sims3.Gameplay.Opportunities.OpportunitiesInventorySortFunctions,Sims3GameplayObjects");
        public delegate void NotifyAcceptRejectPending(Opportunity opp, bool accept);

        public static readonly Type sOpportunitiesWinCompletionType = Type.GetType("Sims3.Gameplay.Opportunities.OpportunitiesOnCompletionFunctions,Sims3GameplayObjects");
        public static readonly Type sFoodSingleType = Type.GetType("Sims3.Gameplay.Objects.CookingObjects.ServingContainerSingle,Sims3GameplayObjects");
        public static readonly Type sFoodGroupType = Type.GetType("Sims3.Gameplay.Objects.CookingObjects.ServingContainerGroup,Sims3GameplayObjects");
        public static readonly Type sFoodAnyType = Type.GetType("Sims3.Gameplay.Objects.CookingObjects.ServingContainer,Sims3GameplayObjects");
        public static readonly Type sIngredientType = Type.GetType("Sims3.Gameplay.Objects.Gardening.IHarvestable,Sims3GameplaySystems");
        public static readonly Type sFishType = Type.GetType("Sims3.Gameplay.Objects.Fishing.Fish,Sims3GameplaySystems");
        public static readonly Type sPaintingSmallType = Type.GetType("Sims3.Gameplay.Objects.HobbiesSkills.EaselCanvasSmall,Sims3GameplayObjects");
        public static readonly Type sPaintingMediumType = Type.GetType("Sims3.Gameplay.Objects.HobbiesSkills.EaselCanvasMedium,Sims3GameplayObjects");
        public static readonly Type sPaintingLargeType = Type.GetType("Sims3.Gameplay.Objects.HobbiesSkills.EaselCanvasLarge,Sims3GameplayObjects");
        public static readonly Type sPaintingAnyType = Type.GetType("Sims3.Gameplay.Objects.HobbiesSkills.EaselCanvas,Sims3GameplayObjects");
        public static readonly Type sBookWrittenType = Type.GetType("Sims3.Gameplay.Objects.BookWritten,Sims3GameplaySystems");
        public static readonly Type sNectarBottleType = Type.GetType("Sims3.Gameplay.Objects.CookingObjects.NectarBottle,Sims3GameplayObjects");
        public static readonly Type sMetalType = Type.GetType("Sims3.Gameplay.Objects.Spawners.Metal,Sims3GameplayObjects");
        public static readonly Type sGemType = Type.GetType("Sims3.Gameplay.Objects.Spawners.Gem,Sims3GameplayObjects");
        public static readonly Type sRockType = Type.GetType("Sims3.Gameplay.Objects.Spawners.Rock,Sims3GameplayObjects");
        public static readonly Type sInsectType = Type.GetType("Sims3.Gameplay.Objects.Insect.Terrarium,Sims3GameplayObjects");
        public static readonly Type sTrashRelicType = Type.GetType("Sims3.Gameplay.Objects.Spawners.TrashRelic,Sims3GameplayObjects");
        public static readonly Type sCollectableRelicType = Type.GetType("Sims3.Gameplay.Objects.Spawners.CollectableRelic,Sims3GameplayObjects");
        public static readonly Type sPhotographType = Type.GetType("Sims3.Gameplay.Objects.HobbiesSkills.Photograph,Sims3GameplayObjects");
        public static readonly Type sAdventureRewardType = Type.GetType("Sims3.Gameplay.Rewards.IAdventureRewards,Sims3GameplaySystems");
        public static readonly Type sKeystoneType = Type.GetType("Sims3.Gameplay.Objects.TombObjects.Keystone,Sims3GameplayObjects");
        public static readonly Type sInventionType = Type.GetType("Sims3.Gameplay.Interfaces.IInvention,Sims3GameplaySystems");
        public static readonly Type sScrapType = Type.GetType("Sims3.Gameplay.Objects.HobbiesSkills.Inventing.Scrap,Sims3GameplaySystems");
        public static readonly Type sSculptureType = Type.GetType("Sims3.Gameplay.Abstracts.GameObject,Sims3GameplaySystems");
        public static readonly Type sSpiritType = Type.GetType("Sims3.Gameplay.Objects.Spawners.Spirit+SpiritJar,Sims3GameplayObjects");
        public static readonly Type sFragmentType = Type.GetType("Sims3.Gameplay.Objects.TombObjects.FragmentedObject,Sims3GameplayObjects");
        public static readonly Type sSeashellType = Type.GetType("Sims3.Gameplay.Objects.Spawners.Seashell,Sims3GameplayObjects");
        public static readonly Type sTraitChipType = Type.GetType("Sims3.Gameplay.ActorSystems.TraitChip,Sims3GameplaySystems");
        public static readonly Type sSimulonVCollectable = Type.GetType("Sims3.Gameplay.Objects.RabbitHoles.SimulonVCollectable,Sims3GameplayObjects");
    }

    /// <summary>
    /// Phone call to a sim that, when answered or missed, tries to add the opportunity named by
    /// mOpportunityGuid to that sim's opportunity manager. It also counts the call against the
    /// opportunity's category.
    /// </summary>
    public class OpportunityCall : SimPhoneCall
    {
        private const string sLocalizationKey = "Gameplay/Opportunities/OpportunityCall";
        private OpportunityNames mOpportunityGuid;

        /// <summary>
        /// Prefixes the name with sLocalizationKey and a colon, so "WrongNumber" becomes a key
        /// under Gameplay/Opportunities/OpportunityCall.
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        public OpportunityCall(Sim sim, OpportunityNames opportunityGuid)
            : base(sim)
        {
            mOpportunityGuid = opportunityGuid;
        }

        /// <summary>
        /// Leaves mOpportunityGuid at its default value.
        /// </summary>
        private OpportunityCall()
        {
        }

        public override AnswerType GetAnswerType()
        {
            return AnswerType.BeQueried;
        }

        /// <summary>
        /// Looks up the static opportunity definition and re-checks that the answering sim can
        /// still take it, since availability may change between placing the call and answering it.
        /// </summary>
        public override QueryResponse GetQueryResponse(Sim actor)
        {
            Opportunity opp = OpportunityManager.GetStaticOpportunity(mOpportunityGuid);

            if (TargetSim.OpportunityManager != null && opp != null && opp.IsAvailable(TargetSim))
            {
                // The call is counted against the daily limit before the add is attempted. It
                // therefore counts even when adding fails and the call ends negatively or with a
                // hang-up.
                OpportunityManager.OpportunityPhoneCallPlacedWithCategory(opp.OpportunityCategory);

                // On success the answerer responds positively. Otherwise an answering actor who is
                // a child or younger hangs up directly, and anyone older responds negatively.
                if (TargetSim.OpportunityManager.AddOpportunityNow(mOpportunityGuid, true, true))
                {
                    return QueryResponse.RespondPositively;
                }
                else if (actor.SimDescription.ChildOrBelow)
                {
                    // There can actually be cases in which the opp manager does not manage to add an opp after approval (even if the opp is valid),
                    // for example when adding a child to a career they are too young for. In order to make sure there is no stupid "OK" dialog where
                    // the phone ANSWERING sim just reads the template answer but the caller hangs up anyway, we directly hang up when
                    // the answering sim is a child.
                    return QueryResponse.JustHangUp;
                }
                else
                {
                    return QueryResponse.RespondNegatively;
                }
            }
            else
            {
                // Reached when the sim has no opportunity manager, the guid maps to no
                // opportunity, or the opportunity is no longer available. The dialog pauses
                // simulation and sound, and then the call hangs up.
                SimpleMessageDialog.Show("", LocalizeString("WrongNumber"), ModalDialog.PauseMode.PauseSimulatorAndSound);
            }

            return QueryResponse.JustHangUp;
        }

        /// <summary>
        /// A missed call still hands over the opportunity when it is valid, and counts the call as
        /// if it had been answered. The add runs later through a one-shot simulator function rather
        /// than inside this callback.
        /// </summary>
        protected override void OnMissed()
        {
            Opportunity opp = OpportunityManager.GetStaticOpportunity(mOpportunityGuid);
            if (TargetSim.OpportunityManager != null && opp != null && opp.IsAvailable(TargetSim))
            {
                OpportunityManager.OpportunityPhoneCallPlacedWithCategory(opp.OpportunityCategory);
                Simulator.AddObject(new OneShotFunction(OnMissedFunction));
            }
            // Base handling runs whether or not the opportunity was queued.
            base.OnMissed();
        }

        private void OnMissedFunction()
        {
            // Availability is not re-checked here; it was tested when the call was missed. The
            // result of the add is ignored.
            TargetSim.OpportunityManager.AddOpportunityNow(mOpportunityGuid, true, true);
        }
    }

    /// <summary>
    /// Base for interactions in which the actor turns an opportunity in to another sim. It tracks
    /// the turn-in objects taken from the actor's inventory and keeps the actor on their use lists
    /// from PrePushWait until the interaction exits, fails to route or is cleaned up.
    /// </summary>
    abstract class DeliverOpportunityBase : DeliverInteraction
    {
        protected Opportunity op;
        /// <summary>
        /// Set in PrePushWait and cleared by RemoveFromObjectUseLists. Null means no object
        /// currently holds the actor on its use list.
        /// </summary>
        private List<IGameObject> mObjsToRemove;

        /// <summary>
        /// Supplies the opportunity being delivered; op is filled from it in PrePushWait.
        /// </summary>
        public abstract Opportunity GetOppportunity();

        /// <summary>
        /// Runs the partial test plus two more conditions: the target is not swimming in a pool,
        /// and the actor can socialize with the target. If the social check fails without setting a
        /// tooltip, a generic sim-unavailable tooltip is supplied.
        /// </summary>
        public static bool DeliverOpportunityFullTest(Sim a, Sim target, Opportunity op, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (!DeliverOpportunityPartialTest(a, target, op, ref greyedOutTooltipCallback))
            {
                return false;
            }

            if (target.Posture is SwimmingInPool)
            {
                // Sim is in a pool in a 3D swimming area. Prevent the opportunity from bugging with bake sapling etc.
                return false;
            }

            if (
                !IUtil.IsPass(SocialInteractionA.Definition.CanSocializeWith(null, a, target, false, ref greyedOutTooltipCallback))
            )
            {
                // Keeps any more specific tooltip set by CanSocializeWith instead of overwriting
                // it.
                if (greyedOutTooltipCallback == null)
                {
                    greyedOutTooltipCallback = () => Localization.LocalizeString(target.IsFemale, "Gameplay/Opportunities/OpportunityManager:SimUnavailable", target);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks that do not look at the target's posture or social availability. Returns false
        /// when the opportunity has no target interaction name, the actor is not the active sim or
        /// has no opportunity manager, or the actor targets itself. It also returns false when the
        /// actor has already spoken to this sim about the opportunity, or when the opportunity
        /// rejects the pair.
        /// </summary>
        public static bool DeliverOpportunityPartialTest(Sim a, Sim target, Opportunity op, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            if (string.IsNullOrEmpty(op.TargetInteractionName))
            {
                return false;
            }
            if ((a.IsActiveSim == false) || (a.OpportunityManager == null) || (a == target))
            {
                return false;
            }
            // With TargetInteractionIgnoreTarget set, delivery goes to some sim other than the
            // opportunity's own target, so the designated target itself is excluded here.
            if (op.TargetInteractionIgnoreTarget && target == op.TargetObject)
            {
                return false;
            }
            if (op.TargetInteractionIgnoreTarget)
            {
                // For those deliveries the source object, members of the actor's own household,
                // children and below, and sims in the listed roles are also excluded.
                if ((target == op.SourceObject) ||
                    (a.Household == target.Household) ||
                    target.SimDescription.ChildOrBelow ||
                    ((target.SimDescription.AssignedRole != null) &&
                     ((target.SimDescription.AssignedRole.Type == Role.RoleType.Explorer) ||
                     (target.SimDescription.AssignedRole.Type == Role.RoleType.FutureHobo) ||
                     (target.SimDescription.AssignedRole.Type == Role.RoleType.Tourist) ||
                     (target.SimDescription.AssignedRole.Type == Role.RoleType.Bartender))
                     )
                   )
                {
                    return false;
                }
            }
            if (a.OpportunityManager.HasAlreadySpokenToSim(target, op))
            {
                return false;
            }
            // IsValid may set the tooltip, which is passed back up to the caller.
            if (!op.IsValid(a, target, ref greyedOutTooltipCallback))
            {
                return false;
            }
            // This one opportunity also excludes targets who are teens or younger.
            if (op.Guid == OpportunityNames.EP2_Case_MissingGirlfriend2 && target.SimDescription.TeenOrBelow)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs before the push wait. It fetches the opportunity and, when delivery is going
        /// through and the opportunity deletes items, collects the turn-in objects so they can be
        /// reserved for the actor.
        /// </summary>
        protected override void PrePushWait()
        {
            op = GetOppportunity();

            // If the interaction is going through and the guid specifies, remove the
            // item from the Sim's inventory.
            if (op.TargetInteractionItemsDeleted && bSuccess)
            {
                // A procedural deletion delegate takes priority over the default inventory
                // removal; its last argument is passed as false.
                if (op.TargetProceduralDeletionDelegate != null)
                {
                    mObjsToRemove = op.TargetProceduralDeletionDelegate(op.Actor, op.TargetObject, op, false);
                }
                else
                {
                    // Just remove the objects from the inventory. Don't want to delete them because they will likely show up here again.
                    mObjsToRemove = op.RemoveTurnInObjectsFromInventory();
                }
            }

            // Each collected object gets the actor added to its use list. The exit paths below
            // undo this.
            if (mObjsToRemove != null)
            {
                foreach (IGameObject obj in mObjsToRemove)
                {
                    obj.AddToUseList(Actor);
                }
            }
        }

        /// <summary>
        /// A failed route releases the reserved objects at once and nulls the list, so PreExit and
        /// Cleanup find nothing left to release.
        /// </summary>
        protected override void PostRouteFail()
        {
            RemoveFromObjectUseLists();
        }

        /// <summary>
        /// On exit, if the opportunity completed, queued interactions on the collected objects are
        /// purged before the use lists are released.
        /// </summary>
        protected override void PreExit()
        {
            //Don't allow other motives and autonomous-ish views/interactions to
            // mess with the Sim's new inventory objects. Give the player the chance.
            if (op.IsComplete() && mObjsToRemove != null)
            {
                foreach (IGameObject obj in mObjsToRemove)
                {
                    // The as-cast yields null for any collected object that is not a GameObject.
                    Actor.InteractionQueue.PurgeInteractions(obj as GameObject);
                }
            }

            RemoveFromObjectUseLists();
        }

        /// <summary>
        /// Removes the actor from every held object's use list and nulls the list, so a second call
        /// does nothing.
        /// </summary>
        private void RemoveFromObjectUseLists()
        {
            if (mObjsToRemove != null)
            {
                foreach (IGameObject obj in mObjsToRemove)
                {
                    obj.RemoveFromUseList(Actor);
                }

                mObjsToRemove = null;
            }
        }

        /// <summary>
        /// Base cleanup runs first. Any objects still held, because neither PreExit nor
        /// PostRouteFail released them, are then released; the list is not nulled here.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();

            if (mObjsToRemove != null)
            {
                foreach (IGameObject obj in mObjsToRemove)
                {
                    obj.RemoveFromUseList(Actor);
                }
            }
        }
    }

    /// <summary>
    /// Concrete delivery interaction to a sim. AddInteractions builds one Definition for each
    /// opportunity that can be delivered to the target.
    /// </summary>
    sealed class DeliverOpportunity : DeliverOpportunityBase
    {
        /// <summary>
        /// The default Definition carries no opportunity, and its flag is false, so it runs the
        /// full test.
        /// </summary>
        public static readonly InteractionDefinition Singleton = new DeliverOpportunity.Definition();

        /// <summary>
        /// The outcome is decided by the social opportunity-deliver test between actor and target;
        /// any tooltip that test produces is discarded.
        /// </summary>
        protected override bool ShouldDeliverSucceed()
        {
            GreyedOutTooltipCallback result = null;
            bool success = SocialTest.TestOpportunityDeliver(Actor, Target, null, false, ref result, 0f);
            return success;
        }

        /// <summary>
        /// After a successful animation, a notification is shown only when the delivery went to
        /// someone other than the opportunity's target and there are social text keys to choose
        /// from. The delivered event is sent in every case.
        /// </summary>
        protected override void PostAnimateSuccess()
        {
            // Let the target know that the Sim is doing this for her (he/she didn't ask for it).
            // If they want to know, they can ask, and they get the same "Who told you about this"
            // line. It seems like a better approach to let them know the sim is doing this.
            if (op.TargetInteractionIgnoreTarget &&
                   op.TargetObject != Target &&
                   op.SocialTextKeys != null &&
                   op.SocialTextKeys.Count > 0
               )
            {
                // One key is picked at random from SocialTextKeys and prefixed with the sheet
                // path.
                string guid = "Gameplay/Excel/Opportunities/OpportunitiesSetup:" + RandomUtil.GetRandomObjectFromList(op.SocialTextKeys);
                // s1 - receiver, s2 - target object, s3 - source object
                bool[] gender = new bool[3] { Target.IsFemale, Opportunity.IsObjectFemale(op.TargetObject), Opportunity.IsObjectFemale(op.SourceObject) };
                Actor.ShowTNSIfSelectable(
                    Localization.LocalizeString(gender, guid, op), 
                    StyledNotification.NotificationStyle.kSituationMilestoneCompletion,
                    Target.ObjectId
                );
            }

            // Sent after any notification, carrying the actor, the receiver and the opportunity
            // guid.
            EventTracker.SendEvent(new GuidEvent<OpportunityNames>(EventTypeId.kDeliveredToSim, Actor, Target, op.Guid));
        }

        protected override void PostAnimateFail()
        {
            // Failure handling is passed to the social callback together with this interaction.
            SocialCallback.FailDeliverOpportunity(Actor, Target, null, null, this);
        }

        /// <summary>
        /// Reads the opportunity from the definition. Returns null when the definition is not this
        /// class's Definition type.
        /// </summary>
        public override Opportunity GetOppportunity()
        {
            Definition defn = InteractionDefinition as Definition;
            if (defn != null)
                return defn.Opportunity;
            return null;
        }

        //Definition of the interaction
        public sealed class Definition : InteractionDefinition<Sim, Sim, DeliverOpportunity>, IOverridesVisualType
        {
            /// <summary>
            /// Opportunity offered by this definition; null for the Singleton.
            /// </summary>
            public Opportunity Opportunity;
            /// <summary>
            /// False selects the full test, and AddInteractions always builds definitions with
            /// false.
            /// </summary>
            private bool mRunPartialTest;

            public Definition()
            {
            }

            public Definition(Opportunity op, bool runPartialTest)
            {
                Opportunity = op;
                mRunPartialTest = runPartialTest;
            }

            public InteractionVisualTypes GetVisualType
            {
                get
                {
                    return InteractionVisualTypes.Opportunity;
                }
            }

            /// <summary>
            /// The flag chosen at construction picks the partial or the full test for the same
            /// actor, target and opportunity.
            /// </summary>
            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (mRunPartialTest)
                {
                    return DeliverOpportunityPartialTest(a, target, Opportunity, ref greyedOutTooltipCallback);
                }
                else
                {
                    return DeliverOpportunityFullTest(a, target, Opportunity, ref greyedOutTooltipCallback);
                }
            }

            /// <summary>
            /// The menu name comes straight from the opportunity; AddInteractions only builds
            /// entries whose name is non-empty.
            /// </summary>
            public override string GetInteractionName(ref InteractionInstanceParameters parameters)
            {
                return Opportunity.TargetInteractionName;
            }

            /// <summary>
            /// Builds one menu entry for each opportunity in the active actor's list that applies
            /// to this target. Nothing is offered for an inactive actor or one without an
            /// opportunity manager.
            /// </summary>
            protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Sim target, List<InteractionObjectPair> results)
            {
                if (actor.IsActiveSim == false || actor.OpportunityManager == null) return;

                foreach (Opportunity op in actor.OpportunityManager.List)
                {
                    // This opportunity is never offered through this interaction.
                    if (op.Guid == OpportunityNames.EP11_HelpingTheTimeTraveler02)
                    {
                        continue;
                    }
                    // An opportunity applies when it targets this sim, when it has neither a
                    // target object nor a target sim description, or when it accepts any
                    // recipient.
                    if (op.TargetObject == target || ((op.TargetObject == null && op.TargetSimDescription == null) || op.TargetInteractionIgnoreTarget))
                    {
                        if (string.IsNullOrEmpty(op.TargetInteractionName))
                        {
                            continue;
                        }
                        // Definitions built here run the full test.
                        results.Add(new InteractionObjectPair(new DeliverOpportunity.Definition(op, false), target));
                    }
                }
            }
        }
    }
}
