/*
 * Holds one trait's definition (localized name keys, availability rules, commodities, icons,
 * reinforcement settings) together with its GUID, and exposes it through read-only properties. The
 * long constructor fills the definition struct, registers a trait tip, builds PNG resource keys,
 * resolves a listener method by name on TraitListener, and records a two-way trait/commodity
 * mapping in static dictionaries. Only the GUID is persisted; after loading, Fixup copies the
 * definition back from the TraitManager entry with the same GUID and re-creates the listener for
 * the owning Sim. Equality and hashing use only the GUID, so clones and fixed-up copies compare
 * equal to that entry.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.ActorSystems
{
	[Persistable]
	public class Trait : IHasGuid<TraitNames>, ITraitEntryInfo
	{
		/// <summary>
		/// Pairs a Type with a name string; a list of these is exposed as ItemsWanted.
		/// </summary>
		public struct ItemType
		{
			public Type Type;

			public string MedatorName;
		}

		[Persistable(false)]
		private struct NonPersistableData
		{
			public string mTraitName;

			public string mTraitDescription;

			public ProductVersion mProductVersion;

			public CASAGSAvailabilityFlags mAgeSpeciesAvailabiltiyFlag;

			public OccultTypes mOccultAvailabiltiyFlag;

			public int[] mAdditionalSetNumbers;

			public int mScore;

			public float mRandomWeight;

			public TraitGroup mCasGroup;

			public CommodityKind mCommodityKind;

			public string[] mFacialIdles;

			public CommodityTypes[] mAutonomousDesiredCommodity;

			public CommodityTypes[] mAutonomousAvoidedCommodity;

			public List<SocialManager.SocialEffectiveness> mIncreasedEffectiveness;

			public List<SocialManager.SocialEffectiveness> mReducedEffectiveness;

			public string mPredicate;

			public bool mCanBeLearnedRandomly;

			public int mIntimacyLevel;

			public string mActiveTopic;

			public string mPreferredBookGenre;

			public string mThumbnailIcon;

			public ResourceKey mIconKey;

			public ResourceKey mPieMenuKey;

			public ResourceKey mDislikePieMenuKey;

			public string mThumbPose;

			public List<ItemType> mItemsWanted;

			public MethodInfo mAddListenerFunction;

			public TraitTipsManager.TraitTipCounterIndex mTraitTipIndex;

			public string[] mSimologyHudTraitTooltip;

			public bool mCanBeLearnedThroughConversation;

			public LifetimeRewardCategories mLifetimeRewardCategory;

			public bool mHideLhrIfDisabled;

			public double mVersion;

			public TraitReinforcementAxis mReinforcementAxis;

			public TraitNames mReinforceOpposingTrait;

			public float mReinforcementThreshold;

			public string mAcademicEffects;

			public int mDescendantFamilySizeModifier;

			public float mDescendantFamilyValueModifier;

			public bool mAllowOnRobots;

			public bool mRobotOnly;

			public TraitChipName mRequiredChip;
		}

		[Persistable(false)]
		private NonPersistableData mNonPersistableData;

		/// <summary>
		/// The only identity kept across saves; Fixup uses it to find the matching definition in
		/// TraitManager.
		/// </summary>
		private TraitNames mTraitGuid;

		/// <summary>
		/// Replaced by Fixup, which removes any existing listener before creating a new one.
		/// </summary>
		public TraitListener TraitListener;

		/// <summary>
		/// Keyed by the GUID cast through ulong to int, which keeps only the low 32 bits in an
		/// unchecked context; filled only by the constructor, and a later trait with the same key
		/// overwrites the earlier entry.
		/// </summary>
		private static Dictionary<int, CommodityKind> sTraitToCommodity = new Dictionary<int, CommodityKind>();

		/// <summary>
		/// Reverse map keyed by commodity kind; as with the forward map, the last registered trait
		/// for a commodity wins.
		/// </summary>
		private static Dictionary<int, TraitNames> sCommodityToTrait = new Dictionary<int, TraitNames>();

		public TraitNames Guid => mTraitGuid;

		public ProductVersion ProductVersion => mNonPersistableData.mProductVersion;

		public CASAGSAvailabilityFlags AgeSpeciesAvailabiltiyFlag => mNonPersistableData.mAgeSpeciesAvailabiltiyFlag;

		public OccultTypes OccultAvailabiltiyFlag => mNonPersistableData.mOccultAvailabiltiyFlag;

		public int[] AdditionalSetNumbers => mNonPersistableData.mAdditionalSetNumbers;

		public int Score => mNonPersistableData.mScore;

		public float RandomWeight => mNonPersistableData.mRandomWeight;

		public TraitGroup CasGroup => mNonPersistableData.mCasGroup;

		public CommodityKind Commodity => mNonPersistableData.mCommodityKind;

		public string[] FacialIdles => mNonPersistableData.mFacialIdles;

		public CommodityTypes[] AutonomousDesiredCommodity => mNonPersistableData.mAutonomousDesiredCommodity;

		public CommodityTypes[] AutonomousAvoidedCommodity => mNonPersistableData.mAutonomousAvoidedCommodity;

		public List<SocialManager.SocialEffectiveness> IncreasedEffectiveness => mNonPersistableData.mIncreasedEffectiveness;

		public List<SocialManager.SocialEffectiveness> ReducedEffectiveness => mNonPersistableData.mReducedEffectiveness;

		public bool CanBeLearnedRandomly => mNonPersistableData.mCanBeLearnedRandomly;

		public int IntimacyLevel => mNonPersistableData.mIntimacyLevel;

		public string ActiveTopic => mNonPersistableData.mActiveTopic;

		public string PreferredBookGenre => mNonPersistableData.mPreferredBookGenre;

		public string ThumbnailIcon => mNonPersistableData.mThumbnailIcon;

		public ResourceKey IconKey => mNonPersistableData.mIconKey;

		public ResourceKey PieMenuKey => mNonPersistableData.mPieMenuKey;

		public ResourceKey DislikePieMenuKey => mNonPersistableData.mDislikePieMenuKey;

		public string ThumbPose => mNonPersistableData.mThumbPose;

		public List<ItemType> ItemsWanted => mNonPersistableData.mItemsWanted;

		public MethodInfo AddListenerFunction => mNonPersistableData.mAddListenerFunction;

		public bool CanBeLearnedThroughConversation => mNonPersistableData.mCanBeLearnedThroughConversation;

		public TraitReinforcementAxis ReinforcementAxis => mNonPersistableData.mReinforcementAxis;

		public float ReinforcementThreshold => mNonPersistableData.mReinforcementThreshold;

		public TraitNames ReinforceOpposingTrait => mNonPersistableData.mReinforceOpposingTrait;

		/// <summary>
		/// Lives in the non-persisted struct, so a value set here is overwritten when Fixup copies
		/// the dictionary entry's data.
		/// </summary>
		public double TraitVersion
		{
			get
			{
				return mNonPersistableData.mVersion;
			}
			set
			{
				mNonPersistableData.mVersion = value;
			}
		}

		/// <summary>
		/// Relies on the enum ordering: any group from StaticReward through MoneyReward, both ends
		/// included, counts as a reward.
		/// </summary>
		public bool IsReward
		{
			get
			{
				if (CasGroup >= TraitGroup.StaticReward)
				{
					return CasGroup <= TraitGroup.MoneyReward;
				}
				return false;
			}
		}

		/// <summary>
		/// Needs a nonzero group, a non-reward group and an installed product version.
		/// </summary>
		public bool IsVisible
		{
			get
			{
				if (CasGroup != 0 && !IsReward)
				{
					return GameUtils.IsInstalled(ProductVersion);
				}
				return false;
			}
		}

		/// <summary>
		/// Reward traits are neither visible nor hidden; a trait with group 0, or one whose product
		/// is not installed, is hidden.
		/// </summary>
		public bool IsHidden
		{
			get
			{
				if (!IsVisible)
				{
					return !IsReward;
				}
				return false;
			}
		}

		public LifetimeRewardCategories LifetimeRewardCategory => mNonPersistableData.mLifetimeRewardCategory;

		public bool HideFromUiIfDisabled => mNonPersistableData.mHideLhrIfDisabled;

		public int DescendantFamilySizeModifier => mNonPersistableData.mDescendantFamilySizeModifier;

		public float DescendantFamilyValueModifier => mNonPersistableData.mDescendantFamilyValueModifier;

		public bool AllowOnRobots => mNonPersistableData.mAllowOnRobots;

		public bool RobotOnly => mNonPersistableData.mRobotOnly;

		public TraitChipName RequiredChip => mNonPersistableData.mRequiredChip;

		public string TraitName(bool isFemale)
		{
			return Localization.LocalizeString(isFemale, mNonPersistableData.mTraitName, new object[0]);
		}

		/// <summary>
		/// With no owner, falls back to the overload without a gender argument.
		/// </summary>
		public string TraitName(Sim Owner)
		{
			if (Owner != null)
			{
				return Localization.LocalizeString(Owner.IsFemale, mNonPersistableData.mTraitName, new object[0]);
			}
			return Localization.LocalizeString(mNonPersistableData.mTraitName, new object[0]);
		}

		public string TraitDescription(bool isFemale)
		{
			return Localization.LocalizeString(isFemale, mNonPersistableData.mTraitDescription, new object[0]);
		}

		/// <summary>
		/// Unlike TraitName, passes the owner as a format argument so the localized text can refer
		/// to that Sim.
		/// </summary>
		public string TraitDescription(Sim Owner)
		{
			if (Owner != null)
			{
				return Localization.LocalizeString(Owner.IsFemale, mNonPersistableData.mTraitDescription, Owner);
			}
			return Localization.LocalizeString(mNonPersistableData.mTraitDescription, new object[0]);
		}

		public string Predicate(Sim Owner)
		{
			if (Owner != null)
			{
				return Localization.LocalizeString(Owner.IsFemale, mNonPersistableData.mPredicate, Owner);
			}
			return Localization.LocalizeString(mNonPersistableData.mPredicate, new object[0]);
		}

		public TraitTipsManager.TraitTipCounterIndex TraitTipIndex()
		{
			return mNonPersistableData.mTraitTipIndex;
		}

		/// <summary>
		/// A zero flag means no restriction. Otherwise every bit in cagsFlags must also be set on
		/// the trait: if the trait allows bits A and B, a query for A passes, while a query for A
		/// and C fails. A query of 0 always passes.
		/// </summary>
		public bool TraitValidForAgeSpecies(CASAGSAvailabilityFlags cagsFlags)
		{
			CASAGSAvailabilityFlags ageSpeciesAvailabiltiyFlag = AgeSpeciesAvailabiltiyFlag;
			if (ageSpeciesAvailabiltiyFlag != 0)
			{
				return (cagsFlags & ageSpeciesAvailabiltiyFlag) == cagsFlags;
			}
			return true;
		}

		/// <summary>
		/// A trait flagged None is only for characters with no occult type. All (every type) allows any
		/// type. Any other flag needs at least one shared bit. A character without an occult
		/// manager passes every check.
		/// </summary>
		public bool TraitValidForSimOccultType(SimDescription simDes)
		{
			if (simDes.OccultManager != null)
			{
				if (OccultAvailabiltiyFlag == OccultTypes.None && simDes.OccultManager.HasAnyOccultType())
				{
					return false;
				}
				if (OccultAvailabiltiyFlag != OccultTypes.All && ((uint)OccultAvailabiltiyFlag & (uint)simDes.OccultManager.CurrentOccultTypes) == 0)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Copies the definition struct and GUID but not TraitListener, so the clone has no
		/// listener until Fixup runs on it.
		/// </summary>
		public Trait Clone()
		{
			Trait result = new Trait();
			result.mNonPersistableData = mNonPersistableData;
			result.mTraitGuid = mTraitGuid;
			return result;
		}

		public string TraitNameInfo => mNonPersistableData.mTraitName;

		public string TraitDescriptionInfoForCAS => mNonPersistableData.mTraitDescription;

		public ulong TraitGuid => (ulong)mTraitGuid;

		/// <summary>
		/// Expects at least four tooltip entries, since slots 0 to 3 are read without a length
		/// check. Each non-empty entry is prefixed with the trait table path, localized and
		/// followed by CRLF.
		/// </summary>
		public string TraitDescriptionInfoForGameplay(bool isFemale)
		{
			string text = string.Empty;
			for (int i = 0; i < 4; i++)
			{
				if (!string.IsNullOrEmpty(mNonPersistableData.mSimologyHudTraitTooltip[i]))
				{
					string id = "Gameplay/Excel/traits/TraitList:" + mNonPersistableData.mSimologyHudTraitTooltip[i];
					text = text + Localization.LocalizeString(isFemale, id, new object[0]) + "\r\n";
				}
			}
			// The enemy count comes from the currently selected Sim, not from whoever owns this
			// trait; with 3 enemies the output gains the localized prefix, a space, "3" and a bare
			// LF.
			if (mTraitGuid == TraitNames.MeanSpirited)
			{
				int enemyCount = 0;
				Sim sim = PlumbBob.SelectedActor;
				if (sim != null && sim.SocialComponent != null)
				{
					foreach (Relationship relationship in sim.SocialComponent.Relationships)
					{
						if (relationship.AreEnemies())
						{
							enemyCount++;
						}
					}
				}
				if (enemyCount > 0)
				{
					ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
					text = text + localizationModel.LocalizeString("Ui/Tooltip/Hud/Simology:EnemiesPrefix", new object[0]) + " " + enemyCount + "\n";
				}
			}
			return text;
		}

		public string TraitAcademicEffectsInfoForTooltip => mNonPersistableData.mAcademicEffects;

		public Trait()
		{
		}

		/// <summary>
		/// Besides storing fields, this has side effects: it registers a trait tip under the GUID
		/// and, for a nonzero commodity kind, writes both static maps.
		/// </summary>
		public Trait(TraitNames guid, string name, string description, string traitTipDescription, ProductVersion productVersion, CASAGSAvailabilityFlags ageSpeciesGroupVisable, OccultTypes occultAvailabiltiyFlag, int[] additionalSets, int score, float randomWeight, TraitGroup casGroup, CommodityKind commodityKind, string[] facialIdles, CommodityTypes[] autonomousDesiredCommodity, CommodityTypes[] autonomousAvoidedCommodity, List<SocialManager.SocialEffectiveness> increasedEffectiveness, List<SocialManager.SocialEffectiveness> reducedEffectiveness, string predicate, bool canBeLearnedRandomly, int intimacyLevel, string activeTopic, string preferredBookGenre, string thumbFileName, string thumbPieMenu, string thumbDislikePieMenu, string thumbPose, List<ItemType> itemsWanted, string addListenerFunction, TraitTipsManager.TraitTipCounterIndex traitTipIndex, string[] simologyHudTraitTooltip, bool learnedThroughConversation, LifetimeRewardCategories lifetimeRewardsCategory, bool hideIfDisabled, TraitReinforcementAxis axis, float reinforcementThreshold, TraitNames oppTrait, string academicEffects, int descendantFamilySizeModifier, float descendantFamilyValueModifier, bool allowOnRobots, bool robotOnly, TraitChipName requiredChip)
		{
			mTraitGuid = guid;
			mNonPersistableData.mTraitName = name;
			mNonPersistableData.mTraitDescription = description;
			TraitTipsManager.AddTraitTip((ulong)guid, traitTipDescription);
			mNonPersistableData.mProductVersion = productVersion;
			mNonPersistableData.mAgeSpeciesAvailabiltiyFlag = ageSpeciesGroupVisable;
			mNonPersistableData.mOccultAvailabiltiyFlag = occultAvailabiltiyFlag;
			mNonPersistableData.mAdditionalSetNumbers = additionalSets;
			mNonPersistableData.mScore = score;
			mNonPersistableData.mRandomWeight = randomWeight;
			mNonPersistableData.mCasGroup = casGroup;
			mNonPersistableData.mFacialIdles = facialIdles;
			mNonPersistableData.mAutonomousDesiredCommodity = autonomousDesiredCommodity;
			mNonPersistableData.mAutonomousAvoidedCommodity = autonomousAvoidedCommodity;
			mNonPersistableData.mIncreasedEffectiveness = increasedEffectiveness;
			mNonPersistableData.mReducedEffectiveness = reducedEffectiveness;
			mNonPersistableData.mPredicate = predicate;
			mNonPersistableData.mCanBeLearnedRandomly = canBeLearnedRandomly;
			mNonPersistableData.mIntimacyLevel = intimacyLevel;
			mNonPersistableData.mActiveTopic = activeTopic;
			mNonPersistableData.mPreferredBookGenre = preferredBookGenre;
			mNonPersistableData.mThumbnailIcon = thumbFileName;
			// Icons are looked up in the resource group of the trait's product version, so the
			// same file name under another product gives a different key.
			uint groupId = ResourceUtils.ProductVersionToGroupId(productVersion);
			mNonPersistableData.mIconKey = GetPNGKey(thumbFileName, groupId);
			mNonPersistableData.mPieMenuKey = GetPNGKey(thumbPieMenu, groupId);
			mNonPersistableData.mDislikePieMenuKey = GetPNGKey(thumbDislikePieMenu, groupId);
			mNonPersistableData.mThumbPose = thumbPose;
			mNonPersistableData.mItemsWanted = itemsWanted;
			if (string.IsNullOrEmpty(addListenerFunction))
			{
				mNonPersistableData.mAddListenerFunction = null;
			}
			else
			{
				// Looks the name up as a public method on TraitListener; an unknown name leaves
				// the field null, because GetMethod returns null, and Fixup then creates no
				// listener.
				Type typeFromHandle = typeof(TraitListener);
				mNonPersistableData.mAddListenerFunction = typeFromHandle.GetMethod(addListenerFunction);
			}
			mNonPersistableData.mTraitTipIndex = traitTipIndex;
			mNonPersistableData.mSimologyHudTraitTooltip = simologyHudTraitTooltip;
			mNonPersistableData.mCanBeLearnedThroughConversation = learnedThroughConversation;
			mNonPersistableData.mLifetimeRewardCategory = lifetimeRewardsCategory;
			mNonPersistableData.mHideLhrIfDisabled = hideIfDisabled;
			mNonPersistableData.mReinforcementAxis = axis;
			mNonPersistableData.mReinforcementThreshold = reinforcementThreshold;
			mNonPersistableData.mReinforceOpposingTrait = oppTrait;
			mNonPersistableData.mCommodityKind = commodityKind;
			// A commodity kind of 0 means the trait has no commodity, so nothing is registered.
			if (commodityKind != 0)
			{
				sCommodityToTrait[(int)commodityKind] = guid;
				sTraitToCommodity[(int)(ulong)guid] = commodityKind;
			}
			mNonPersistableData.mAcademicEffects = academicEffects;
			mNonPersistableData.mDescendantFamilySizeModifier = descendantFamilySizeModifier;
			mNonPersistableData.mDescendantFamilyValueModifier = descendantFamilyValueModifier;
			mNonPersistableData.mAllowOnRobots = allowOnRobots;
			mNonPersistableData.mRobotOnly = robotOnly;
			mNonPersistableData.mRequiredChip = requiredChip;
		}

		/// <summary>
		/// Linear search of the extra set numbers; a null array matches nothing.
		/// </summary>
		public bool IsSet(int setNumber)
		{
			if (AdditionalSetNumbers != null)
			{
				int[] additionalSetNumbers = AdditionalSetNumbers;
				foreach (int additionalSet in additionalSetNumbers)
				{
					if (additionalSet == setNumber)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Always uses the non-female form of the name.
		/// </summary>
		public override string ToString()
		{
			return TraitName(isFemale: false);
		}

		public override int GetHashCode()
		{
			return Guid.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (!(obj is Trait trait))
			{
				return false;
			}
			return trait.Guid == Guid;
		}

		/// <summary>
		/// Returns false without touching the data or listener when the GUID is not in the
		/// dictionary. Removing the old listener first keeps one listener per trait instance; with
		/// no owner or no listener method, TraitListener ends as null. Invoke receives a null
		/// target, so the method is called as a static one taking the owning Sim.
		/// </summary>
		public bool Fixup(Sim Owner)
		{
			Trait traitFromDictionary = TraitManager.GetTraitFromDictionary(mTraitGuid);
			if (traitFromDictionary == null)
			{
				return false;
			}
			mNonPersistableData = traitFromDictionary.mNonPersistableData;
			if (TraitListener != null)
			{
				TraitListener.Remove();
				TraitListener = null;
			}
			if (Owner != null && AddListenerFunction != null)
			{
				TraitListener = (TraitListener)AddListenerFunction.Invoke(null, new object[1]
				{
					Owner
				});
			}
			return true;
		}

		/// <summary>
		/// On a miss TryGetValue writes the default value into the out variable, so an unregistered
		/// trait yields the zero value of CommodityKind.
		/// </summary>
		public static CommodityKind GetCommodityFromTrait(TraitNames trait)
		{
			CommodityKind value = CommodityKind.None;
			sTraitToCommodity.TryGetValue((int)(ulong)trait, out value);
			return value;
		}

		/// <summary>
		/// As with the forward lookup, a miss yields the zero value of TraitNames, because
		/// TryGetValue overwrites the initial value.
		/// </summary>
		public static TraitNames GetTraitFromCommodity(CommodityKind commodity)
		{
			TraitNames value = TraitNames.Unknown;
			sCommodityToTrait.TryGetValue((int)commodity, out value);
			return value;
		}

		/// <summary>
		/// A null or empty file name gives the invalid resource key instead of a PNG key.
		/// </summary>
		private ResourceKey GetPNGKey(string name, uint groupId)
		{
			if (string.IsNullOrEmpty(name))
			{
				return ResourceKey.kInvalidResourceKey;
			}
			return ResourceKey.CreatePNGKey(name, groupId);
		}
	}
}
