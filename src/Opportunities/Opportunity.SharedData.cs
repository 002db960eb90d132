/*
 * Opportunity helpers for three jobs: asking the event listeners whether an interaction still
 * counts, moving a private-eye dust-for-prints target to another dustable object on the same lot,
 * and deciding whether the opportunity can be turned in by phone. The file also holds the shared
 * definition data that instances read through SharedData. Listener checks scan mListenerList first
 * and mCompletionListener last. The phone test reads flags, required items and the setup object
 * from that shared data. The shared data packs its booleans into one FlagField and routes
 * separately named loaded fields into those bits and into the first RequiredItem.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Sims3.Gameplay.Abstracts;
using static Sims3.Gameplay.ActiveCareer.ActiveCareers.PrivateEyeInteractions;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Opportunities
{
	public partial class Opportunity : IHasGuid<OpportunityNames>, IPersistPostLoad
	{
		/// <summary>
		/// A pair matches when its interaction definition has the same runtime type and its target
		/// is the very same object reference, so two definition instances of one class count as
		/// duplicates.
		/// </summary>
		private static bool ContainsDefAndTarget(List<InteractionObjectPair> results, InteractionObjectPair toAdd)
		{
			foreach (InteractionObjectPair pair in results)
			{
				if (pair.InteractionDefinition.GetType() == toAdd.InteractionDefinition.GetType() && (object)pair.Target == (object)toAdd.Target)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Returns true as soon as any interaction-complete listener accepts both the target and
		/// the definition type. Ordinary listeners are checked before the completion listener, and
		/// listeners of other kinds are skipped.
		/// </summary>
		internal bool TestStillValid(Sim actor, IGameObject target, InteractionDefinition intDef)
		{
			foreach (EventListener listener in mListenerList)
			{
				OpportunityInteractionCompleteListener interactionListener = listener as OpportunityInteractionCompleteListener;
				if (interactionListener != null && interactionListener.IsTargetValid(target) && interactionListener.InteractionOfType(intDef))
					return true;
			}

			if (mCompletionListener != null)
			{
				OpportunityInteractionCompleteListener completionListener = mCompletionListener as OpportunityInteractionCompleteListener;
				if (completionListener != null && completionListener.IsTargetValid(target) && completionListener.InteractionOfType(intDef))
					return true;
			}

			return false;
		}

		/// <summary>
		/// Only private-eye cases can swap targets; every other case returns null. The first
		/// listener whose swap succeeds decides the new target, so later listeners are never
		/// touched.
		/// </summary>
		internal IGameObject FindNewTargetForDustForPrints(ICanBeDusted target)
		{
			if (IsPrivateEyeCase)
			{
				foreach (EventListener listener in mListenerList)
				{
					OpportunityInteractionCompleteListener interactionListener = listener as OpportunityInteractionCompleteListener;
					if (interactionListener != null)
					{
						IGameObject newTarget = SwitchDustForPrintsTarget(target, interactionListener);
						if (newTarget != null)
							return newTarget;
					}
				}

				if (mCompletionListener != null)
				{
					OpportunityInteractionCompleteListener completionListener = mCompletionListener as OpportunityInteractionCompleteListener;
					if (completionListener != null)
					{
						IGameObject newTarget = SwitchDustForPrintsTarget(target, completionListener);
						if (newTarget != null)
							return newTarget;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Acts only on a DustForPrints listener that currently targets oldTarget. Candidates are
		/// the dustable objects on oldTarget's lot, minus all of the listener's targets and every
		/// object already marked bad. The first candidate that SwapOutTarget accepts wins.
		/// </summary>
		private IGameObject SwitchDustForPrintsTarget(IGameObject oldTarget, OpportunityInteractionCompleteListener listener)
		{
			if (listener.InteractionDefinitionType == typeof(DustForPrints.Definition) && listener.CurrentTargets.Contains(oldTarget))
			{
				ICanBeDusted[] dustables = oldTarget.LotCurrent.GetObjects<ICanBeDusted>();
				if (dustables != null)
				{
					List<IGameObject> excludedTargets = new List<IGameObject>();
					excludedTargets.AddRange((IEnumerable<IGameObject>)listener.AllTargets);
					excludedTargets.AddRange(mBadDustables);
					for (int i = 0; i < dustables.Length; i++)
					{
						if (!excludedTargets.Contains(dustables[i]) && listener.SwapOutTarget(oldTarget, dustables[i]))
						{
							// Recording the old target before returning keeps later swaps from
							// ever choosing it again. The opportunity effects move with the target
							// so only the new object is highlighted.
							mBadDustables.Add(oldTarget);
							RemoveOpportunityFx(oldTarget as GameObject);
							AddOpportunityFx(dustables[i] as GameObject);
							return dustables[i];
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Convenience overload for callers that do not need the greyed-out tooltip; the callback
		/// it produces is discarded.
		/// </summary>
		public bool OpportunityQualifiesForPhoneTurnIn()
		{
			GreyedOutTooltipCallback tooltip = null;
			return OpportunityQualifiesForPhoneTurnIn(ref tooltip);
		}

		/// <summary>
		/// Each check below can only reject, and true comes back only if all of them pass. For
		/// example, a delivery opportunity whose target Sim is instantiated, and which lacks
		/// AllowPhoneCompletion, returns false at the CreatedSim check.
		/// </summary>
		public bool OpportunityQualifiesForPhoneTurnIn(ref GreyedOutTooltipCallback tooltip)
		{
			if (TargetSimDescription == null)
				return false;

			if (CompletionEvent == null)
				return false;

			// Only opportunities that complete by delivering to a Sim are considered at all.
			if (CompletionEvent.mEventId != EventTypeId.kDeliveredToSim)
				return false;

			// Without AllowPhoneCompletion, phone turn-in requires that the target Sim has no
			// instantiated Sim at the moment.
			if(!SharedData.HasFlags(OpportunitySharedData.FlagField.AllowPhoneCompletion))
			{
				if (TargetSimDescription.CreatedSim != null)
				{
					return false;
				}
			}

			if (TargetInteractionIgnoreTarget)
				return false;

			// A target object on the actor's own lot rejects phone turn-in.
			if (TargetObject != null && TargetObject.LotCurrent == Actor.LotCurrent)
				return false;

			if (TargetProceduralTestDelegate != null)
				return false;

			// Every listener that is still unfinished must be a rabbit-hole visit or a delivery. A
			// single other pending listener rejects phone turn-in, while completed listeners of
			// any kind are ignored.
			foreach (EventListener listener in mListenerList)
			{
				if (listener.IsCompleted)
					continue;

				if (listener.EventId == EventTypeId.kVisitedRabbitHole
					|| listener.EventId == EventTypeId.kDeliveredToSim)
					continue;

				return false;
			}

			// requirementsExist records whether any item or setup-object rule applies, and
			// meetsRequirements whether the current inventory satisfies all of them.
			bool requirementsExist = false;
			bool meetsRequirements = true;

			// Check if we need to do a special turn in item check
			if (SharedData.mRequiredItems != null && SharedData.mRequiredItems.Count > 0)
			{
				requirementsExist = true;
				if (!HasRequiredTurnInItemsInInventory())
				{
					meetsRequirements = false;
				}
			}

			// Check if the setup object needs to be returned too
			if (SetupObjectRequiredOnCompletion)
			{
				requirementsExist = true;
				// When DestinationInventory is null, the setup-object rule still counts as
				// existing but is treated as met.
				if (DestinationInventory != null)
				{
					if (SetupObject == null || !DestinationInventory.Contains(SetupObject) ||
						!IsSetupObjectInProperState())
					{
						meetsRequirements = false;
					}
				}
			}

			// Any existing requirement makes the method return false. The tooltip, built from the
			// PhoneTurnInItemRequired string, is set only when those requirements are actually
			// satisfied; otherwise the caller's tooltip is left untouched.
			if (requirementsExist)
			{
				if (meetsRequirements)
				{
					tooltip = InteractionInstance.CreateTooltipCallback(LocalizeString("PhoneTurnInItemRequired", new object[0]));
				}

				return false;
			}

			return true;
		}

		#region Nested Types

		/// <summary>
		/// Persistable pair of a world and an object guid. The defaults, world -1 and the invalid
		/// guid, are the same values ImportContent falls back to when a key is absent.
		/// </summary>
		[PersistableAttribute]
		public class SourceOrTargetInfo : IExportableContent
		{
			public WorldName WorldId = (WorldName)(-1);
			public ObjectGuid ObjectId = ObjectGuid.InvalidObjectGuid;

			/// <summary>
			/// Property-stream keys for the two values; ExportContent and ImportContent must use
			/// the same pair, or an import reads its defaults instead of the saved values.
			/// </summary>
			private const uint kWorldKey = 0x08F71780;
			private const uint kGuidKey = 0x08F71791;

			public bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
			{
				writer.WriteInt32(kWorldKey, (int)WorldId);
				writer.WriteUint64(kGuidKey, ObjectId.Value);
				return true;
			}

			/// <summary>
			/// A missing world reads as -1 and a missing guid as 0, and the method reports success
			/// either way.
			/// </summary>
			public bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
			{
				int worldName;
				reader.ReadInt32(kWorldKey, out worldName, -1);
				WorldId = (WorldName)worldName;
				ulong objectGuid;
				reader.ReadUint64(kGuidKey, out objectGuid, 0ul);
				ObjectId = new ObjectGuid(objectGuid);
				return true;
			}
		}

		/// <summary>
		/// Definition data that Clone passes to every copy, so all instances of one opportunity
		/// read, and see changes to, the same object.
		/// </summary>
		[PersistableAttribute(false)]
		public class OpportunitySharedData
		{
			/// <summary>
			/// Thirteen single-bit flags that fit in the ushort; a new flag needs an unused bit,
			/// and the mask can grow to 0x8000 at most.
			/// </summary>
			[Flags]
			internal enum FlagField : ushort
			{
				None = 0x0,
				Ordered = 0x1,
				Counted = 0x2,
				Totaled = 0x4,
				TriggerQuietly = 0x8,
				TargetInteractionIgnoreTarget = 0x10,
				TargetInteractionItemsDeleted = 0x20,
				UseCollectibleProgressText = 0x40,
				IsLocationBased = 0x80,
				DeleteSetupObjectOnCompletion = 0x100,
				DeleteSetupObjectOnFailure = 0x200,
				SetupObjectRequiredOnCompletion = 0x400,
				AllowPhoneCompletion = 0x800,
				ShowRewardText = 0x1000
			}

			public enum TargetType : byte
			{
				OpportunityTarget,
				SetupObject,
				IgnoreTarget
			}

			public enum DestinationInventoryType : byte
			{
				SimInventory,
				FamilyInventory,
				TreasureInventory,
				CameraInventory
			}

			public enum ListenerType : byte
			{
				Default,
				CountListener,
				CountListenerDistinct,
				TotaledListener,
				TotaledListenerOneShot,
				PartyListener,
				StringListener,
				PhotoListener,
				ElapsedTimeListener,
			}


			public enum MapTagOppDisplayType : byte
			{
				Normal,
				SpecialTargetedLot,
				NoMapTag
			}

			/// <summary>
			/// Describes one required turn-in item. The quality defaults to Any and the value to
			/// -1, which the legacy loaders below also treat as "not set".
			/// </summary>
			public class RequiredItem
			{
				public OpportunityTargetInteractionItemTypes mTargetInteractionItemRequiredType;
				public Quality mTargetInteractionItemRequiredQuality = Quality.Any;
				public int mTargetInteractionItemRequiredValue = -1;
				public ItemTestFunction mTargetInteractionItemTestFn;
				public string mTargetInteractionItemData;
				public int mTargetInteractionNumberItemsRequiredMin;
				public int mTargetInteractionNumberItemsRequiredMax;
				public int mTargetInteractionNumberItemsRequired;
				public InventoryItemSortDelegate mInventorySortFn;
				public string mCollectibleName;
				public int mNumItemsCollected;
			}

			public enum TimeoutCondition : byte
			{
				None,
				NextWorkShift,
				SetupObjectDeleted,
				SimDays,
				SimHours,
				SimTime,
				WorkCanceled,
				PartyOver,
				GameLost,
				GameMissed,
				Gig,
				AfterschoolRecitalOrAudition
			}

			public class EventInfo
			{
				public EventTypeId mEventId;
				public ProcessEventDelegate mEventDelegate;
				public ulong mGuid;
				public TargetType mTargetType;
				public string mData;
				public ListenerType mListenerType;
			}

			public class InteractionCompleteEventInfo : EventInfo
			{
				public Type mInteractionDefinitionType;
				public int mMinRandTimes;
				public int mMaxRandTimes;
				public bool mAnyTargetValid;
				public bool mOnlyMainMatters;
				public bool mOnlyOnTargetLot;
				public bool mNoEffects;

				/// <summary>
				/// Reflects on the public field named Target of the class that declares the
				/// definition type, so the definition must be a nested type of a class with such a
				/// field. Returns true when obj can be stored in that field and its parent is not
				/// an IArtPedestal; a null obj returns false.
				/// </summary>
				public static bool IsObjectOfTypeForInteraction(Type interactionDefinitionType, GameObject obj)
				{
					if (obj == null) return false;

					// Get the "Target" field, and check if it's assignable from our object type.
					FieldInfo targetField = interactionDefinitionType.DeclaringType.GetField("Target");
					if (targetField.FieldType.IsAssignableFrom(obj.GetType()) && !(obj.Parent is IArtPedestal))
						return true;

					return false;
				}

				/// <summary>
				/// Checks in the opposite direction from IsObjectOfTypeForInteraction: true when
				/// the declared Target field type is potentialTarget itself or derives from it or
				/// implements it. For example, a Target declared as a concrete class passes for an
				/// interface that class implements, but not the reverse.
				/// </summary>
				public static bool IsTypeStrictlyOfTypeForInteraction(Type interactionDefinitionType, Type potentialTarget)
				{
					FieldInfo targetField = interactionDefinitionType.DeclaringType.GetField("Target");
					if (potentialTarget.IsAssignableFrom(targetField.FieldType))
						return true;

					return false;
				}
			}

			/// <summary>
			/// Adds stakeout-specific matching data; the required occupation defaults to Any.
			/// </summary>
			public class StakeoutInteractionCompleteEventInfo : InteractionCompleteEventInfo
			{
				public bool mForcePrevTarget;
				public StakeoutResult mResult;
				public OccupationNames mRequiredOccupation = OccupationNames.Any;
			}

			/// <summary>
			/// Adds no members, so only its runtime type distinguishes it from a plain EventInfo.
			/// </summary>
			public class RequresSourceSimInRHEventInfo : EventInfo
			{
			}

			public class RequirementInfo
			{
				public RequirementType mType;

				/// <summary>
				/// Stored in mMinLevel rather than its own field. Any nonzero level reads as true,
				/// so a level of 3 reads true. Setting true writes 1 and setting false writes 0,
				/// overwriting whatever level was there.
				/// </summary>
				public bool MustHaveTrait
				{
					get { return mMinLevel != 0; }
					set { mMinLevel = value ? 1 : 0; }
				}
				public ulong mGuid;
				public int mMinLevel;
				public int mMaxLevel;
				public string mData;
			}

			/// <summary>
			/// Localized text lists for the opportunity's name, description, hint and completion,
			/// failure and progress messages.
			/// </summary>
			public List<string>								mName = new List<string>();
			public List<string>								mDescription = new List<string>();
			public List<string>								mHint = new List<string>();
			public List<string>								mCompletionText = new List<string>();
			public List<string>								mSecondaryCompletionText = new List<string>();
			public List<string>								mFailureText = new List<string>();
			public List<string>								mProgressText = new List<string>();
			public TimeoutCondition							mTimeout = TimeoutCondition.None;
			public TimeoutCondition							mLoss = TimeoutCondition.None;
			public float									mTimeoutData = float.MinValue;
			public float									mTimeoutEnd = float.MinValue;
			public float									mLossData = float.MinValue;
			public Repeatability							mRepeatLevel;
			public float									mCountOrTotal;
			public OpportunityType							mOpportunityType;
			public OpportunityNames							mGuid;
			public ProductVersion							mProductVersion;
			public OpportunityRequirementDelegate			mRequirementDelegate = null;
			public OpportunityCompletionDelegate			mWinCompletionDelegate = null;
			public OpportunityCompletionDelegate			mLossCompletionDelegate = null;
			public OpportunityNames							mCompletionTriggerOpportunity;
			public OpportunityNames							mParentOpportunity;
			public string									mTargetInteractionName = null;
			public Role.RoleType							mTargetRoleRequired;
			public float									mTargetInteractionLikingToAccept = -100f;
			public float									mTargetInteractionLength = 0f;
			public List<RequiredItem>						mRequiredItems;
			public string									mTargetInteractionDays = null;
			public float									mTargetInteractionStartTime = 0.0f;
			/// <summary>
			/// The default interaction window runs from 0.0 to 24.0.
			/// </summary>
			public float									mTargetInteractionEndTime = 24.0f;
			public CommodityKind							mTargetCommodity;
			public float									mTargetCommodityDesiredValue = 0.0f;
			public ResourceKey								mIconKey;
			public OpportunityDialog.DescriptionBackgroundType mAcceptDialogDescriptionBackground;
			public float									mCompletionWinChance = 100.0f;
			public float									mChanceToGetOnPhone;
			public OpportunityAvailability					mOpportunityAvailability;
			public WorldName								mTargetWorldRequired = (WorldName)(-1);
			/// <summary>
			/// Private storage for every FlagField bit; code reads and writes it only through
			/// HasFlags, AddFlags, RemoveFlags and SetFlags.
			/// </summary>
			FlagField										mFlags = FlagField.None;
			public DestinationInventoryType					mDestinationInventoryType = DestinationInventoryType.SimInventory;
			public List<string>								mSocialTextKeys;
			public OpportunityCompletionTNSType				mCompletionTNSType;
			public DaysOfTheWeek							mEventDay;
			public float									mEventStartTime;
			public float									mEventEndTime;
			public string									mEventSetup = null;
			public OpportunityNames							mShowRewardForOpp;
			public OpportunityTargetTypes					mSourceType;
			public OpportunityTargetTypes					mOriginalSourceType;
			public string									mSourceData;
			public OpportunityTargetTypes					mTargetType;
			public OpportunityTargetTypes					mOriginalTargetType;
			public string									mTargetData;
			public OpportunityObjectTypes					mSetupObjectType;
			public OpportunityObjectState					mSetupObjectCompletionState;
			public string									mSetupObjectCompletionStateData;
			public string									mSetupObjectData;
			public string									mSetupObjectTreasureSpawner;
			public OpportunityTargetProceduralTestDelegate	mTargetProceduralTestDelegate;
			public OpportunityTargetProceduralDeletionDelegate mTargetProceduralDeletionDelegate;
			public AdventureMapTagTargetType				mAdventureMapTagTargetType;
			public string									mAdventureMapTagTarget;
			public ArrayList								mEventList;
			public EventInfo								mCompletionEvent;
			public MapTagOppDisplayType						MapTagDisplayType;
			public ArrayList								mRequirementList;
			public ArrayList								mWinRewardsList;
			public ArrayList								mLossRewardsList;
			public ArrayList								mFailureRewardsList;
			public ArrayList								mModifierList;
			/// <summary>
			/// True only when every bit of test is set, so HasFlags(None) is always true. For
			/// example, with mFlags = Ordered|Counted (0x3), HasFlags(Ordered|Totaled) compares 0x1
			/// with 0x5 and returns false.
			/// </summary>
			internal bool HasFlags(FlagField test) => (mFlags & test) == test;
			internal void AddFlags(FlagField add) => mFlags |= add;
			internal void RemoveFlags(FlagField remove) => mFlags &= ~remove;
			/// <summary>
			/// Sets or clears all given bits together, which lets callers write a bool straight
			/// into the flags.
			/// </summary>
			internal void SetFlags(FlagField flags, bool add)
			{
				if (add) AddFlags(flags);
				else RemoveFlags(flags);
			}

			/// <summary>
			/// Each LoadField handler maps a separately named saved bool onto its bit. Loading
			/// false leaves mFlags unchanged, so loading can only add bits and never clears one.
			/// </summary>
			[LoadField("mOrdered")]
			void LoadFieldOrdered(bool ordered) { if (ordered) AddFlags(FlagField.Ordered); }

			[LoadField("mCounted")]
			void LoadFieldCounted(bool counted) { if (counted) AddFlags(FlagField.Counted); }

			[LoadField("mTotaled")]
			void LoadFieldTotaled(bool totaled) { if (totaled) AddFlags(FlagField.Totaled); }

			[LoadField("mTriggerQuietly")]
			void LoadFieldTriggerQuietly(bool triggerQuietly) { if (triggerQuietly) AddFlags(FlagField.TriggerQuietly); }

			[LoadField("mTargetInteractionIgnoreTarget")]
			void LoadFieldTargetInteractionIgnoreTarget(bool targetInteractionIgnoreTarget) { if (targetInteractionIgnoreTarget) AddFlags(FlagField.TargetInteractionIgnoreTarget); }

			[LoadField("mTargetInteractionItemsDeleted")]
			void LoadFieldTargetInteractionItemsDeleted(bool targetInteractionItemsDeleted) { if (targetInteractionItemsDeleted) AddFlags(FlagField.TargetInteractionItemsDeleted); }

			[LoadField("mbUseCollectibleProgressText")]
			void LoadFieldUseCollectibleProgressText(bool useCollectibleProgressText) { if (useCollectibleProgressText) AddFlags(FlagField.UseCollectibleProgressText); }

			[LoadField("mIsLocationBased")]
			void LoadFieldIsLocationBased(bool isLocationBased) { if (isLocationBased) AddFlags(FlagField.IsLocationBased); }

			[LoadField("mDeleteSetupObjectOnCompletion")]
			void LoadFieldDeleteSetupObjectOnCompletion(bool deleteSetupObjectOnCompletion) { if (deleteSetupObjectOnCompletion) AddFlags(FlagField.DeleteSetupObjectOnCompletion); }

			[LoadField("mDeleteSetupObjectOnFailure")]
			void LoadFieldDeleteSetupObjectOnFailure(bool deleteSetupObjectOnFailure) { if (deleteSetupObjectOnFailure) AddFlags(FlagField.DeleteSetupObjectOnFailure); }

			[LoadField("mSetupObjectRequiredOnCompletion")]
			void LoadFieldSetupObjectRequiredOnCompletion(bool setupObjectRequiredOnCompletion) { if (setupObjectRequiredOnCompletion) AddFlags(FlagField.SetupObjectRequiredOnCompletion); }

			[LoadField("mAllowPhoneCompletion")]
			void LoadFieldAllowPhoneCompletion(bool allowPhoneCompletion) { if (allowPhoneCompletion) AddFlags(FlagField.AllowPhoneCompletion); }

			[LoadField("mbShowRewardText")]
			void LoadOldTargetShowRewardText(bool showRewardText) { if (showRewardText) AddFlags(FlagField.ShowRewardText); }

			/// <summary>
			/// The single-value item loaders below write into mRequiredItems[0]. Each skips its
			/// default value (null, None, zero or -1) so that no RequiredItem is created when
			/// nothing was set.
			/// </summary>
			[LoadField("mCollectibleName")]
			private void LoadOldCollectibleName(string value)
			{
				if (value != null)
				{
					ReadyRequiredItemsList();
					mRequiredItems[0].mCollectibleName = value;
				}
			}

			[LoadField("mInventorySortFn")]
			private void LoadOldInventorySortFn(InventoryItemSortDelegate value)
			{
				if (value != null)
				{
					ReadyRequiredItemsList();
					mRequiredItems[0].mInventorySortFn = value;
				}
			}

			[LoadField("mTargetInteractionItemRequiredType")]
			private void LoadOldTargetInteractionItemRequiredType(OpportunityTargetInteractionItemTypes value)
			{
				if (value != OpportunityTargetInteractionItemTypes.None)
				{
					ReadyRequiredItemsList();
					mRequiredItems[0].mTargetInteractionItemRequiredType = value;
				}
			}

			[LoadField("mTargetInteractionItemTestFn")]
			private void LoadOldTargetInteractionItemTestFn(ItemTestFunction value)
			{
				if (value != null)
				{
					ReadyRequiredItemsList();
					mRequiredItems[0].mTargetInteractionItemTestFn = value;
				}
			}

			[LoadField("mTargetInteractionItemData")]
			private void LoadOldTargetInteractionItemData(string value)
			{
				if (value != null)
				{
					ReadyRequiredItemsList();
					mRequiredItems[0].mTargetInteractionItemData = value;
				}
			}

			[LoadField("mTargetInteractionItemRequiredQuality")]
			private void LoadOldTargetInteractionItemRequiredQuality(Quality value)
			{
				// Only a nonzero underlying value is copied; the item otherwise keeps its
				// Quality.Any default.
				if ((int)value != 0)
				{
					ReadyRequiredItemsList();
					mRequiredItems[0].mTargetInteractionItemRequiredQuality = value;
				}
			}

			[LoadField("mTargetInteractionItemRequiredValue")]
			private void LoadOldTargetInteractionItemRequiredValue(int value)
			{
				if (value != -1)
				{
					ReadyRequiredItemsList();
					mRequiredItems[0].mTargetInteractionItemRequiredValue = value;
				}
			}

			[LoadField("mTargetInteractionNumberItemsRequiredMin")]
			private void LoadOldTargetInteractionItemRequiredMin(int value)
			{
				if (value != 0)
				{
					ReadyRequiredItemsList();
					mRequiredItems[0].mTargetInteractionNumberItemsRequiredMin = value;
				}
			}

			[LoadField("mTargetInteractionNumberItemsRequiredMax")]
			private void LoadOldTargetInteractionItemRequiredMax(int value)
			{
				if (value != 0)
				{
					ReadyRequiredItemsList();
					mRequiredItems[0].mTargetInteractionNumberItemsRequiredMax = value;
				}
			}

			/// <summary>
			/// Guarantees an element at index 0 for the loaders above. Repeated calls reuse that
			/// same first item, so several loaded fields fill one RequiredItem.
			/// </summary>
			private void ReadyRequiredItemsList()
			{
				Sims3.SimIFace.Lazy.Allocate(ref mRequiredItems);
				if (mRequiredItems.Count == 0)
				{
					mRequiredItems.Add(new RequiredItem());
				}
			}

			/// <summary>
			/// An index at or past the end returns null; with one item, index 1 returns null. The
			/// list itself must already exist.
			/// </summary>
			public Type TargetInteractionItemRequired(int itemIndex)
			{
				if (mRequiredItems.Count <= itemIndex)
				{
					return null;
				}

				return GetItemTypeFromOpportunityTargetInteractionItemType(mRequiredItems[itemIndex].mTargetInteractionItemRequiredType);
			}

			/// <summary>
			/// Maps an item category to a type held by OpportunityManager. Categories without a
			/// case, None among them, return null.
			/// </summary>
			public static Type GetItemTypeFromOpportunityTargetInteractionItemType(OpportunityTargetInteractionItemTypes type)
			{
				switch (type)
				{
				case OpportunityTargetInteractionItemTypes.FoodSingle: return OpportunityManager.sFoodSingleType;
				case OpportunityTargetInteractionItemTypes.FoodGroup: return OpportunityManager.sFoodGroupType;
				case OpportunityTargetInteractionItemTypes.FoodAny: return OpportunityManager.sFoodAnyType;
				case OpportunityTargetInteractionItemTypes.Harvestable: return OpportunityManager.sIngredientType;
				case OpportunityTargetInteractionItemTypes.Fish: return OpportunityManager.sFishType;
				case OpportunityTargetInteractionItemTypes.PaintingSmall: return OpportunityManager.sPaintingSmallType;
				case OpportunityTargetInteractionItemTypes.PaintingMedium: return OpportunityManager.sPaintingMediumType;
				case OpportunityTargetInteractionItemTypes.PaintingLarge: return OpportunityManager.sPaintingLargeType;
				case OpportunityTargetInteractionItemTypes.PaintingAny: return OpportunityManager.sPaintingAnyType;
				case OpportunityTargetInteractionItemTypes.BookWritten: return OpportunityManager.sBookWrittenType;
				case OpportunityTargetInteractionItemTypes.NectarBottle: return OpportunityManager.sNectarBottleType;
				case OpportunityTargetInteractionItemTypes.Metal: return OpportunityManager.sMetalType;
				case OpportunityTargetInteractionItemTypes.Gem: return OpportunityManager.sGemType;
				case OpportunityTargetInteractionItemTypes.Rock: return OpportunityManager.sRockType;
				case OpportunityTargetInteractionItemTypes.Insect: return OpportunityManager.sInsectType;
				case OpportunityTargetInteractionItemTypes.TrashRelic: return OpportunityManager.sTrashRelicType;
				case OpportunityTargetInteractionItemTypes.CollectableRelic: return OpportunityManager.sCollectableRelicType;
				case OpportunityTargetInteractionItemTypes.Photograph: return OpportunityManager.sPhotographType;
				case OpportunityTargetInteractionItemTypes.AdventureReward: return OpportunityManager.sAdventureRewardType;
				case OpportunityTargetInteractionItemTypes.Keystone: return OpportunityManager.sKeystoneType;
				case OpportunityTargetInteractionItemTypes.Invention: return OpportunityManager.sInventionType;
				case OpportunityTargetInteractionItemTypes.Scrap: return OpportunityManager.sScrapType;
				case OpportunityTargetInteractionItemTypes.Sculpture: return OpportunityManager.sSculptureType;
				case OpportunityTargetInteractionItemTypes.Spirit: return OpportunityManager.sSpiritType;
				case OpportunityTargetInteractionItemTypes.Fragment: return OpportunityManager.sFragmentType;
				case OpportunityTargetInteractionItemTypes.Seashell: return OpportunityManager.sSeashellType;
				case OpportunityTargetInteractionItemTypes.TraitChip: return OpportunityManager.sTraitChipType;
				case OpportunityTargetInteractionItemTypes.SimulonVCollectable: return OpportunityManager.sSimulonVCollectable;
				}

				return null;
			}
		}
		#endregion
	}
}
