/*
 * Pairs an interaction definition with a target object and attaches the autonomy tuning for that
 * pair, which feeds its tradeoff, its checks and its validity test. Tuning is found by
 * (interaction type, target type) through two static caches. It is not persisted, so OnLoadFixup
 * or PersistPostLoad must call AddTuning again after a load. TestAndCalculateScore runs the
 * definition's test as an autonomous action and only then scores it. Equality uses the definition
 * and the identity of the target. Sorting uses the menu path and then the localized name.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
namespace Sims3.Gameplay.Autonomy
{
	[Persistable]
	public class InteractionObjectPair : IComparable<InteractionObjectPair>, ICloneable, IPersistPostLoad
	{
		protected InteractionDefinition mInteraction;
		protected IGameObject mTarget;
		/// <summary>
		/// Kept apart from mTarget so that AddTuning and IsValidPostLoad still have a target type
		/// after ClearTarget sets mTarget to null.
		/// </summary>
		private Type mTargetType;
		[Persistable(false)]
		protected InteractionTuning mTuning;
		/// <summary>
		/// Per interaction type: false when the type or any base class carries
		/// DoesntRequireTuningAttribute.
		/// </summary>
		private static Dictionary<Type, bool> sRequiresTuningCache = new Dictionary<Type, bool>();
		/// <summary>
		/// Shared by every pair and keyed by (interaction type, target type). It stores whatever
		/// GetTuning returned, so each combination is looked up only once.
		/// </summary>
		public static Dictionary<Pair<Type, Type>, InteractionTuning> sTuningCache = new Dictionary<Pair<Type, Type>, InteractionTuning>();
		public InteractionDefinition InteractionDefinition
		{
			get
			{
				return mInteraction;
			}
		}
		public IGameObject Target
		{
			get
			{
				return mTarget;
			}
		}
		public Tradeoff Tradeoff
		{
			get
			{
				if (mTuning != null)
				{
					return mTuning.mTradeoff;
				}
				return null;
			}
		}
		/// <summary>
		/// With no tuning, the full list in Autonomy.sAllChecks applies.
		/// </summary>
		public List<CheckWhat> Checks
		{
			get
			{
				if (mTuning != null)
				{
					return mTuning.mChecks;
				}
				return Autonomy.sAllChecks;
			}
		}
		public InteractionTuning Tuning
		{
			get
			{
				return mTuning;
			}
		}
		protected InteractionObjectPair()
		{
		}
		public InteractionObjectPair(InteractionDefinition interaction, IGameObject targetObject)
		{
			Initialize(interaction, targetObject, null);
		}
		protected InteractionObjectPair(InteractionDefinition interaction, IGameObject targetObject, InteractionTuning tuning)
		{
			Initialize(interaction, targetObject, tuning);
		}
		/// <summary>
		/// A tuning passed in skips the lookup; Clone relies on this to share its tuning.
		/// </summary>
		protected void Initialize(InteractionDefinition interaction, IGameObject targetObject, InteractionTuning tuning)
		{
			mInteraction = interaction;
			mTarget = targetObject;
			mTargetType = ((mTarget != null) ? mTarget.GetType() : null);
			if (tuning == null)
			{
				AddTuning();
			}
			else
			{
				mTuning = tuning;
			}
		}
		/// <summary>
		/// Returns false when the target was lost or the definition's own post-load fixup fails;
		/// otherwise it reattaches the tuning.
		/// </summary>
		public bool OnLoadFixup()
		{
			if (mTarget == null)
			{
				return false;
			}
			if (mInteraction is IRequiresPostLoad requiresPostLoad && !requiresPostLoad.OnLoadFixup())
			{
				return false;
			}
			AddTuning();
			return true;
		}
		public float TestAndCalculateScore(Autonomy autonomy, AutonomySearchType autonomySearchType, InteractionFlags flags)
		{
			if (autonomy.OverrideInteractionParameters.HasValue)
			{
				// Override flags are ORed into the caller's flags, so they add to them and never
				// remove any.
				flags = (InteractionFlags)((ushort)flags | (ushort)autonomy.OverrideInteractionParameters.Value.Flags);
			}
			InteractionInstanceParameters parameters = new InteractionInstanceParameters(this, autonomy.Actor, new InteractionPriority(InteractionPriorityLevel.Autonomous), autonomySearchType, flags);
			GreyedOutTooltipCallback callback = null;
			InteractionTestResult interactionTestResult = InteractionDefinition.Test(ref parameters, ref callback);
			// Any test result other than zero counts as a failure and scores 0, so the interaction
			// is never chosen.
			if (interactionTestResult != 0)
			{
				return 0f;
			}
			if (InteractionDefinition is IOverridesCalculateScore overridesCalculateScore)
			{
				return overridesCalculateScore.CalculateScore(this, autonomy);
			}
			return autonomy.CalculateScoreForObjectInteraction(this);
		}
		/// <summary>
		/// Targets are compared through interface-typed operands, so this is reference identity:
		/// the same definition on two different objects is not equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is InteractionObjectPair interactionObjectPair)
			{
				if (InteractionDefinition.Equals(interactionObjectPair.InteractionDefinition))
				{
					return Target == interactionObjectPair.Target;
				}
				return false;
			}
			return false;
		}
		public override int GetHashCode()
		{
			// Matches Equals; a null target adds 0 to the hash.
			return mInteraction.GetHashCode() ^ ((Target != null) ? Target.GetHashCode() : 0);
		}
		public override string ToString()
		{
			return mInteraction.ToString();
		}
		/// <summary>
		/// Order of preference: the first trait output the actor has a motive for with a
		/// non-negative constant change, then the definition's own icon, then an anti-trait icon
		/// built from the remaining trait outputs. Without tuning, only the definition's icon can
		/// be returned.
		/// </summary>
		public ResourceKey GetTraitIconKey(Sim actor)
		{
			ResourceKey resourceKey = ResourceKey.kInvalidResourceKey;
			if (InteractionDefinition is IHasTraitIcon hasTraitIcon)
			{
				resourceKey = hasTraitIcon.GetTraitIcon(actor, mTarget as GameObject);
			}
			if (Tuning != null)
			{
				List<CommodityKind> list = new List<CommodityKind>();
				TraitManager traitManager = actor.TraitManager;
				Motives motives = actor.Motives;
				foreach (CommodityChange output in mTuning.mTradeoff.mOutputs)
				{
					CommodityKind commodity = output.Commodity;
					if (CommodityTest.IsTrait(commodity))
					{
						if (motives.HasMotive(commodity) && output.ConstantChange >= 0)
						{
							return (output.ConstantChange >= 0) ? traitManager.GetTraitIcon(commodity) : traitManager.GetDislikeTraitIcon(commodity);
						}
						// Trait outputs that did not produce an early return are collected for the
						// anti-trait icon.
						list.Add(commodity);
					}
				}
				if (resourceKey != ResourceKey.kInvalidResourceKey)
				{
					return resourceKey;
				}
				if (InteractionDefinition is IRestrictedAntiTraitIcons restrictedAntiTraitIcons)
				{
					List<TraitNames> restrictedTraits = restrictedAntiTraitIcons.GetRestrictedAntiTraitIcons(actor);
					return traitManager.GetAntiTraitIcon(list, restrictedTraits);
				}
			}
			return resourceKey;
		}
		public void AddTuning()
		{
			if (InteractionDefinition == null)
			{
				return;
			}
			Type interactionType = InteractionDefinition.GetType();
			if (!sRequiresTuningCache.TryGetValue(interactionType, out var requiresTuning))
			{
				requiresTuning = true;
				Type currentType = interactionType;
				// The attribute is read with inherit set to false, so each base class is checked
				// in turn. The loop stops at the first class that has it. If a base class is
				// marked, every subclass inherits false.
				while ((currentType != null) & requiresTuning)
				{
					requiresTuning = currentType.GetCustomAttributes(typeof(DoesntRequireTuningAttribute), false).Length == 0;
					currentType = currentType.BaseType;
				}
				sRequiresTuningCache.Add(interactionType, requiresTuning);
			}
			if (!requiresTuning)
			{
				return;
			}
			Type targetType = null;
			if (mTarget != null)
			{
				targetType = mTarget.GetType();
			}
			else
			{
				// After ClearTarget, the type recorded in Initialize is used instead.
				targetType = mTargetType;
			}
			if (targetType == null)
			{
				return;
			}
			Pair<Type, Type> key = new Pair<Type, Type>(interactionType, targetType);
			if (sTuningCache.TryGetValue(key, out var cachedTuning))
			{
				mTuning = cachedTuning;
				return;
			}
			string name = interactionType.FullName;
			InteractionTuning tuning = AutonomyTuning.GetTuning(interactionType, name, targetType);
			mTuning = tuning;
			sTuningCache[key] = tuning;
		}
		public void AddInteractions(IActor s, List<InteractionObjectPair> results)
		{
			mInteraction.AddInteractions(this, s, results);
		}
		/// <summary>
		/// Only tuning flagged ConsiderCodeVersion limits validity. It is then valid if any listed
		/// product is installed, and invalid when the list is empty.
		/// </summary>
		public bool CheckIfInteractionValid()
		{
			bool result = true;
			if (Tuning != null && Tuning.HasFlags(InteractionTuning.FlagField.ConsiderCodeVersion))
			{
				result = false;
				ProductVersion[] codeVersion = Tuning.CodeVersion;
				foreach (ProductVersion productVersion in codeVersion)
				{
					if (GameUtils.IsInstalled(productVersion))
					{
						return true;
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Sorts ascending by first path segment, with the negated compare of other against this.
		/// Then the longer path comes first: ["Social","Friendly"] sorts before ["Social"]. Ties
		/// break by the name localized for the active sim. Without an active sim it returns 1.
		/// </summary>
		public int CompareTo(InteractionObjectPair other)
		{
			if (this == other)
			{
				return 0;
			}
			if (other == null)
			{
				return 1;
			}
			string[] otherPath = other.InteractionDefinition.GetPath(false);
			string[] path = InteractionDefinition.GetPath(false);
			if (otherPath.Length > 0 && path.Length > 0)
			{
				int comparison = -string.Compare(otherPath[0], path[0]);
				if (comparison != 0)
				{
					return comparison;
				}
			}
			if (otherPath.Length < path.Length)
			{
				return -1;
			}
			if (path.Length < otherPath.Length)
			{
				return 1;
			}
			Sim activeActor = Sim.ActiveActor;
			if (activeActor != null)
			{
				InteractionPriority priority = new InteractionPriority(InteractionPriorityLevel.UserDirected);
				InteractionInstanceParameters otherParameters = new InteractionInstanceParameters(other, activeActor, priority, false, true);
				InteractionInstanceParameters parameters = new InteractionInstanceParameters(this, activeActor, priority, false, true);
				string otherName = other.InteractionDefinition.GetInteractionName(ref otherParameters);
				string name = InteractionDefinition.GetInteractionName(ref parameters);
				return -string.Compare(otherName, name);
			}
			return 1;
		}
		public virtual object Clone()
		{
			// The copy shares this pair's tuning object instead of looking it up again.
			return new InteractionObjectPair(mInteraction, mTarget, mTuning);
		}
		public void ClearTarget()
		{
			mTarget = null;
		}
		public bool IsValidPostLoad
		{
			get
			{
				// A pair is unusable after load only when both the target and its recorded type
				// are gone.
				if (mTarget == null && mTargetType == null)
				{
					return false;
				}
				return true;
			}
		}
		public virtual void CallbackOnStart(Sim actor)
		{
		}
		public virtual void CallbackOnCompletion(Sim actor)
		{
		}
		public virtual void CallbackOnFailure(Sim actor)
		{
		}
		public virtual void ClearCallbacks()
		{
		}
		public virtual void PersistPostLoad()
		{
			// Looks the tuning up only if nothing attached it already.
			if (mTuning == null)
			{
				AddTuning();
			}
		}
	}
}
