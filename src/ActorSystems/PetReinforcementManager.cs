/*
 * Tracks, for each pet, a position from -100 to 100 on each trait reinforcement axis, and turns
 * praise or scold into trait gains and losses. An interaction first stores a pending event for a
 * trait through AddReinforceEvent. StartReinforceEvent then stamps the event's start time and may
 * praise at once, and OnReinforce later applies a praise or scold that uses up the event.
 * ReinforceTrait shares the event table and the axis record with CalculateChange, which sizes each
 * step, and with AddTraitToOwner and RemoveTraitFromOwner, which act when a threshold is crossed.
 * The axis record is saved and loaded through a small versioned stream format, and two debug
 * interactions add events and print the state.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Abstracts;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Interfaces;


namespace Sims3.Gameplay.ActorSystems
{
	[Persistable]
	public class PetReinforcementManager : CustomContent.IExportableContent
	{
		// Fields
		private const string sLocalizationKey = "Gameplay/Excel/traits/traitReinforcement:";

		// Social constants
		public const string kSocialLocalizationKeyAccepted = "SocialInteractionNameAccepted";
		public const string kSocialLocalizationKeyRejected = "SocialInteractionNameReject";

		/// <summary>
		/// Starting axis position when the pet owns a reinforceable trait with a positive
		/// threshold, either at construction or after the trait is added with a picker; the
		/// negative value below mirrors it for negative thresholds.
		/// </summary>
		[Tunable]
		[TunableComment("Range:  0 - 100  Description:  Default value for chosen reinforcable trait if threshold is > 0 ")]
		private static float kPreSelectedPostiveReinforcableTrait = 95f;

		[Tunable]
		[TunableComment("Range:  -100 - 0  Description:  Default value for chosen reinforcable trait if threshold is < 0 ")]
		private static float kPreSelectedNegativeReinforcableTrait = -95f;

		/// <summary>
		/// Mood at or above this adds kPercentIncreaseForGoodMood to the multiplier in
		/// CalculateChange.
		/// </summary>
		[Tunable]
		[TunableComment("Range:  0-100  Description: Min Mood mood value for good")]
		private static float kMinMoodValueForGoodBoost = 40f;

		[Tunable]
		[TunableComment("Range:  float 0-1  Description:  Percent increase if pet is in good mood")]
		private static float kPercentIncreaseForGoodMood = 0.4f;

		/// <summary>
		/// Liking at or above this between the pet and the reinforcing sim adds
		/// kLTRPercentIncrease; a null reinforcer gets no bonus.
		/// </summary>
		[Tunable]
		[TunableComment("Range:  0-100  Description: Min LTR value between pet and enforcer to get High LTR bonus")]
		private static float kMinLTRForBoost = 60f;

		[Tunable]
		[TunableComment("Range:  float 0-1  Description:  Percent increase if pet has good ltr value with enforcer")]
		private static float kLTRPercentIncrease = 0.4f;

		[Tunable]
		[TunableComment("Range:  float 0-1  Description:  Percent increase if pet has loyal or intelligent trait")]
		private static float kPercentIncreaseForTrait = 0.4f;

		[Tunable]
		[TunableComment("Range:  float 0-1  Description:  Percent increase if pet has super smart trait")]
		private static float kPercentIncreaseForSuperSmartTrait = 0.6f;

		[Tunable]
		[TunableComment("Range:  float 0-1  Description:  Percent decrease if pet has clueless or independent trait")]
		private static float kPercentDecreaseForTrait = 0.4f;

		/// <summary>
		/// Position written after AddTraitToOwner succeeds; it is negated for traits with a
		/// negative threshold.
		/// </summary>
		[Tunable]
		[TunableComment("Range:  1-100  Description:  Position of in axis after gaining trait. This should not be zero")]
		private static float kReinforceValueAfterGainingTrait = 85f;

		/// <summary>
		/// Position written after RemoveTraitFromOwner succeeds; it is negated the same way.
		/// </summary>
		[Tunable]
		[TunableComment("Range:  1-100  Description:  Position in axis after losing trait")]
		private static float kReinforceValueAfterLosingTrait = 10f;

		/// <summary>
		/// Window, in sim minutes from StartEventTimer, during which GetReinforcementEvents keeps
		/// an event.
		/// </summary>
		[Tunable]
		[TunableComment("Description:  Time reinforcement can be available in minutes")]
		public static float kLengthforReinforcementEvent = 90;

		[Tunable]
		[TunableComment("Range:  0-1  Description:  Chance sim will autonomously praise pet")]
		public static TraitNames[] kTraitsForLowScold = new TraitNames[] { TraitNames.HotHeaded, TraitNames.MeanSpirited };

		[Tunable]
		[TunableComment("Range:  0-1  Description:  Chance sim will autonomously praise pet")]
		public static TraitNames[] kTraitsForHighScold = new TraitNames[] { TraitNames.Friendly };

		/// <summary>
		/// Share of an event's base amount used as the unscaled step; a base of 40 gives 10 before
		/// the multiplier.
		/// </summary>
		[Tunable]
		[TunableComment("Range:  0-1  Description:  Percent to take from base amount")]
		private static float kPercentFromBaseAmount = 0.25f;

		/// <summary>
		/// Minimum sim minutes between praise or scold effects shown by ReinforceTrait;
		/// reinforcements inside the gap still change the record.
		/// </summary>
		[Tunable]
		[TunableComment("Range:  0-1  Description:  Time in between showing effect in sim minutes")]
		private static float kTimeBetweenShowingEffect = 3f;

		/// <summary>
		/// Owning any of these adds kPercentIncreaseForTrait once, even when both are owned.
		/// </summary>
		private static TraitNames[] kTraitsForPositiveBonus = new TraitNames[] { TraitNames.LoyalPet, TraitNames.GeniusPet };

		/// <summary>
		/// Owning any of these subtracts kPercentDecreaseForTrait once.
		/// </summary>
		private static TraitNames[] kTraitsForNegativeBonus = new TraitNames[] { TraitNames.CluelessPet, TraitNames.IndependentPet };

		private const string kPraiseEffectName = "ep5TraitPraise";

		private const string kScoldEffectName = "ep5TraitScold";

		private const string kGainTraitSting = "sting_pet_trait_change";

		private const string kLossTraitSting = "sting_pet_trait_change";

		private const string kGainLocPrefix = "Gain_";

		private const string kLossLocPrefix = "Loss_";

		/// <summary>
		/// Texture slot on the praise or scold effect that receives the trait's pie menu icon.
		/// </summary>
		private const int kPraiseScoldTextureOverrideIndex = 2;

		/// <summary>
		/// Child key under which ExportContent writes the axis record and ImportContent reads it;
		/// both sides must use the same value.
		/// </summary>
		private const uint kHashReinforcementRecord = 2175077299u;

		PetManager mPetManager;

		/// <summary>
		/// Pending reinforcement events, one per trait name; it may be null, and every reader here
		/// checks for that.
		/// </summary>
		private Dictionary<TraitNames, ReinforcementEvent> mReinforcementEvents;

		/// <summary>
		/// Axis position for each reinforcement axis, from -100 to 100; ReinforceTrait reads an
		/// axis with no entry as 0. ExportContent saves only this table.
		/// </summary>
		private Dictionary<TraitReinforcementAxis, float> mReinforcementRecord;

		/// <summary>
		/// Time the last praise or scold effect was shown; Invalid means none has been shown yet,
		/// so the first one always shows.
		/// </summary>
		private DateAndTime mLastTimeDisplayedEffect = DateAndTime.Invalid;

		public static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, PetReinforcementManager.sLocalizationKey + name, parameters);
		}

		/// <summary>
		/// Entry point for an interaction that may earn reinforcement: maps the commodity to a
		/// trait and stores an event. It ignores pets without a PetManager, amounts of zero or
		/// less, unknown traits, traits without an axis and traits not valid for the sim's age and
		/// species. The event is untimed until StartReinforceEvent runs.
		/// </summary>
		public static void AddReinforceEvent(Sim sim, CommodityKind commodity, float baseAmount, string interactionName, bool allowPraiseAutonomousReinforcement, bool allowScoldAutonomousReinforcement)
		{
			PetManager pm = sim.SimDescription.PetManager;
			if (pm == null || baseAmount <= 0f)
			{
				return;
			}

			TraitNames traitName = Trait.GetTraitFromCommodity(commodity);
			if (traitName == TraitNames.Unknown)
			{
				return;
			}

			Trait trait = TraitManager.GetTraitFromDictionary(traitName);
			if (trait != null && trait.ReinforcementAxis != TraitReinforcementAxis.None && trait.TraitValidForAgeSpecies(sim.SimDescription.GetCASAGSAvailabilityFlags()))
			{
				PetReinforcementManager prm = pm.GetPetReinforcementManager();
				if(prm!=null)
				prm.AddEvent(traitName, interactionName, baseAmount, allowPraiseAutonomousReinforcement, allowScoldAutonomousReinforcement);
			}
		}

		/// <summary>
		/// Called when a picker adds or removes a trait; on add the axis is reset to 95 or -95 by
		/// the sign of the threshold, and on remove it is reset to 0, so the record follows the new
		/// trait list.
		/// </summary>
		public static void AddedOrRemovedTraitWithPicker(SimDescription simDescription, Trait trait, bool added)
		{
			PetManager pm = simDescription.PetManager;
			if (pm == null || trait == null || trait.ReinforcementAxis == TraitReinforcementAxis.None || !trait.TraitValidForAgeSpecies(simDescription.GetCASAGSAvailabilityFlags()))
			{
				return;
			}

			PetReinforcementManager prm = pm.GetPetReinforcementManager();
			if (prm != null)
			{
				prm.ResetTrait(trait, added);
			}
		}

		/// <summary>
		/// Starts the timer of an event already stored for the commodity's trait. When the sim is
		/// selectable and the action was not autonomous, the event is also praised at once, with no
		/// reinforcer and without removing it, so a later OnReinforce can still apply.
		/// </summary>
		public static void StartReinforceEvent(Sim sim, bool isAutonomous, CommodityKind commodity)
		{
			PetManager pm = sim.SimDescription.PetManager;
			if (pm == null)
			{
				return;
			}

			TraitNames traitName = Trait.GetTraitFromCommodity(commodity);
			if(traitName==TraitNames.Unknown)
			{
				return;
			}

			PetReinforcementManager prm = pm.GetPetReinforcementManager();
			if (prm != null)
			{
				bool reinforceRightAway = (sim.IsSelectable && !isAutonomous);
				prm.StartEventTimer(traitName, reinforceRightAway);
			}
		}

		/// <summary>
		/// Applies a praise or scold from enforcer and removes the event, so each event takes at
		/// most one such reinforcement; nothing happens if no event is stored for the trait.
		/// </summary>
		public static void OnReinforce(Sim sim, Sim enforcer, TraitNames traitName, bool isPraise)
		{
			PetManager pm = sim.SimDescription.PetManager;
			if (pm == null)
			{
				return;
			}


			PetReinforcementManager prm = pm.GetPetReinforcementManager();
			if (prm != null)
			{
				prm.ReinforceTrait(enforcer, traitName, isPraise, true);
			}
		}

		/// <summary>
		/// Plays a one-shot praise or scold effect over the sim's head, tinted with the trait's pie
		/// menu icon; a null sim, as when the owner has no instantiated sim, shows nothing.
		/// </summary>
		public static void DisplayHeadline(Sim s, bool isPraise, Trait trait)
		{
			if (s == null)
			{
				return;
			}

			VisualEffect VisEffect = VisualEffect.Create(isPraise ? kPraiseEffectName : kScoldEffectName);
			VisEffect.SetEffectTextureOverride(trait.PieMenuKey.InstanceId, kPraiseScoldTextureOverrideIndex, trait.PieMenuKey.GroupId);
			VisEffect.ParentTo(s, Sim.ContainmentSlots.PlumbBobSlot);
			VisEffect.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition);
		}

		public PetReinforcementManager()
		{
		}

		public PetReinforcementManager(PetManager manager)
		{
			mPetManager = manager;
		}

		/// <summary>
		/// Seeds the record from the traits the pet already owns, placing each owned axis at 95 or
		/// -95 by the sign of its threshold.
		/// </summary>
		public PetReinforcementManager(SimDescription sim, PetManager manager)
			: this(manager)
		{
			foreach (Trait t in sim.TraitManager.List)
			{
				if (t.ReinforcementAxis != TraitReinforcementAxis.None)
				{
					Lazy.Set(ref mReinforcementRecord, t.ReinforcementAxis, t.ReinforcementThreshold > 0f ? kPreSelectedPostiveReinforcableTrait : kPreSelectedNegativeReinforcableTrait);
				}
			}
		}

		/// <summary>
		/// Returns null when the object was built with the parameterless constructor or with a null
		/// manager.
		/// </summary>
		public SimDescription GetOwner()
		{
			if (mPetManager != null)
			{
				return mPetManager.Owner;
			}

			return null;
		}

		/// <summary>
		/// Sets the axis of t to the preselected position when addedTrait is true, or to 0 when it
		/// is false, replacing any earlier value.
		/// </summary>
		public void ResetTrait(Trait t, bool addedTrait)
		{
			float ltrPercentage = addedTrait ? t.ReinforcementThreshold > 0f ? kPreSelectedPostiveReinforcableTrait : kPreSelectedNegativeReinforcableTrait : 00f;
			Lazy.Set(ref mReinforcementRecord, t.ReinforcementAxis, ltrPercentage);
		}

		/// <summary>
		/// Returns a new dictionary of the events still in progress, or null if there are none. An
		/// event counts as in progress if its WhenAdded is Invalid, meaning its timer has not
		/// started, or if it started less than kLengthforReinforcementEvent minutes ago. As a side
		/// effect, expired events are removed from the stored table.
		/// </summary>
		public Dictionary<TraitNames, ReinforcementEvent> GetReinforcementEvents()
		{
			Dictionary<TraitNames, ReinforcementEvent> eventsInProgress = null;
			if (mReinforcementEvents != null)
			{
				// Expired keys are gathered first and removed after the loop, because removing
				// from a Dictionary while enumerating it throws.
				List<TraitNames> keysToRemove = null;

				foreach (KeyValuePair<TraitNames, ReinforcementEvent> kvp in mReinforcementEvents)
				{
					TraitNames traitName = kvp.Key;
					DateAndTime whenAdded = kvp.Value.WhenAdded;
					if (whenAdded == DateAndTime.Invalid ||
						SimClock.ElapsedTime(TimeUnit.Minutes, whenAdded) < kLengthforReinforcementEvent)
					{
						if (eventsInProgress == null)
						{
							eventsInProgress = new Dictionary<TraitNames, ReinforcementEvent>();
						}

						eventsInProgress.Add(traitName, kvp.Value);
					}
					else
					{
						Lazy.Add(ref keysToRemove, traitName);
					}
				}

				if (keysToRemove != null)
				{
					foreach (TraitNames traitName in keysToRemove)
					{
						Lazy.RemoveKey<Dictionary<TraitNames, ReinforcementEvent>, TraitNames, ReinforcementEvent>(ref mReinforcementEvents, traitName);
					}
				}
			}

			return eventsInProgress;
		}

		/// <summary>
		/// Counts every stored event, including expired ones that GetReinforcementEvents has not
		/// removed yet.
		/// </summary>
		public int NumReinforcementEvents
		{
			get
			{
				if (mReinforcementEvents == null)
				{
					return 0;
				}

				return mReinforcementEvents.Count;
			}
		}

		/// <summary>
		/// Stores a new untimed event under traitName; a Dictionary holds one value per key, so
		/// this takes the place of any event already stored for that trait.
		/// </summary>
		public void AddEvent(TraitNames traitName, string interactionName, float baseAmount, bool allowPraiseAutonomousReinforcement, bool allowScoldAutonomousReinforcement)
		{
			ReinforcementEvent eventAdded = new ReinforcementEvent(interactionName, baseAmount, allowPraiseAutonomousReinforcement, allowScoldAutonomousReinforcement);
			Lazy.Set(ref mReinforcementEvents, traitName, eventAdded);
		}

		/// <summary>
		/// Stamps the current sim time on the stored event, which starts its expiry window in
		/// GetReinforcementEvents; calling it again restarts the window. A trait with no stored
		/// event is ignored.
		/// </summary>
		public void StartEventTimer(TraitNames traitName, bool doReinforceEvent)
		{
			ReinforcementEvent eventStarted;

			if (Lazy.TryGetValue(mReinforcementEvents, traitName, out eventStarted))
			{
				eventStarted.WhenAdded = SimClock.CurrentTime();

				if (doReinforceEvent)
				{
					ReinforceTrait(null, traitName, true, false);
				}
			}
		}

		public ReinforcementEvent GetEvent(TraitNames traitName)
		{
			ReinforcementEvent evt=null;

			if (Lazy.TryGetValue(mReinforcementEvents, traitName, out evt))
			{
				return evt;
			}

			return null;
		}

		/// <summary>
		/// Moves the pet along the trait's axis, and adds or removes the trait when the result
		/// crosses the threshold. A stored event for the trait is required, and its BaseAmount
		/// sizes the step; removeEvent decides whether the event is used up. The event is removed
		/// before the trait lookup, so it is used up even when the trait can't be resolved.
		/// </summary>
		public void ReinforceTrait(Sim reinforcer, TraitNames traitName, bool isPraise, bool removeEvent)
		{
			ReinforcementEvent evt;
			if (!Lazy.TryGetValue(mReinforcementEvents, traitName, out evt))
			{
				return;
			}
			
			if (removeEvent)
			{
				Lazy.RemoveKey<Dictionary<TraitNames, ReinforcementEvent>, TraitNames, ReinforcementEvent>(ref mReinforcementEvents, traitName);
			}

			Trait trait = TraitManager.GetTraitFromDictionary(traitName);
			if (trait == null)
			{
				return;
			}

			SimDescription ownerDesc = GetOwner();
			Sim ownerSim = ownerDesc.CreatedSim;

			// The effect is throttled: it shows when none has been shown yet or when more than
			// kTimeBetweenShowingEffect minutes have passed, and the timestamp moves only when it
			// shows.
			if (mLastTimeDisplayedEffect == DateAndTime.Invalid ||
				SimClock.ElapsedTime(TimeUnit.Minutes, mLastTimeDisplayedEffect) > kTimeBetweenShowingEffect)
			{
				DisplayHeadline(ownerSim, isPraise, trait);
				mLastTimeDisplayedEffect = SimClock.CurrentTime();
			}

			TraitReinforcementAxis axis = trait.ReinforcementAxis;
			float previousValue;
			if (!Lazy.TryGetValue(mReinforcementRecord, axis, out previousValue))
			{
				previousValue = 0f;
			}

			float threshold = trait.ReinforcementThreshold;

			// Example: base 40, praise on a positive-threshold trait, good mood and high liking
			// give 40 * 0.25 * 1.8 = +18, so a previous value of 70 becomes 88.
			float newValue = previousValue + CalculateChange(ownerSim, ownerDesc, reinforcer, evt.BaseAmount, threshold, isPraise);
			// Traits with no opposing trait stay within 0 to 100; only axes shared with an
			// opposing trait can go negative.
			if (trait.ReinforceOpposingTrait == TraitNames.Unknown)
			{
				newValue = Math.Max(0f, newValue);
			}

			// The clamp keeps the record inside -100 to 100 whatever the multiplier.
			newValue = MathUtils.Clamp(newValue, -100f, 100f);
			// Positive threshold: at or above it the trait is added and the position jumps to 85;
			// below it an owned trait is removed and the position drops to 10. Each jump happens
			// only when the add or remove actually changed the traits; otherwise the computed
			// value stands.
			if (threshold > 0f)
			{
				if (newValue >= threshold)
				{
					if (AddTraitToOwner(ownerDesc, ownerSim, trait, traitName))
					{
						newValue = kReinforceValueAfterGainingTrait;
					}
				}
				else if (newValue < threshold)
				{
					if (RemoveTraitFromOwner(ownerDesc, ownerSim, trait))
					{
						newValue = kReinforceValueAfterLosingTrait;
					}
				}
			}
			else if (threshold < 0f)
			{
				// A negative threshold mirrors this: at or below it the trait is added and the
				// position is set to -85, and above it an owned trait is removed and the position
				// is set to -10. A threshold of exactly 0 matches neither branch, so only the
				// computed value is kept.
				if (newValue <= threshold)
				{
					if (AddTraitToOwner(ownerDesc, ownerSim, trait, traitName))
					{
						newValue = -kReinforceValueAfterGainingTrait;
					}
				}
				else if (newValue > threshold)
				{
					if (RemoveTraitFromOwner(ownerDesc, ownerSim, trait))
					{
						newValue = -kReinforceValueAfterLosingTrait;
					}
				}
			}

			// Sent for every applied reinforcement, whether or not a trait changed.
			EventTracker.SendEvent(new TraitReinforcedEvent(traitName));

			// Written last, so the record keeps the post-jump value, for example 85 after a gain
			// rather than the clamped 100.
			Lazy.Set(ref mReinforcementRecord, trait.ReinforcementAxis, newValue);
		}

		/// <summary>
		/// Debug text listing each stored event, expired ones included, with its start time or "Not
		/// yet started"; empty when the table is null.
		/// </summary>
		public string DebugDisplayReinforcementEventText()
		{
			string displayStatus = string.Empty;
			if (mReinforcementEvents != null)
			{
				displayStatus = "Reinforcement Events:\n";
				foreach (KeyValuePair<TraitNames, ReinforcementEvent> kvp in mReinforcementEvents)
				{
					ReinforcementEvent rEvent = kvp.Value;
					string timeAdded;
					if (rEvent.WhenAdded == DateAndTime.Invalid)
					{
						timeAdded = "Not yet started";
					}
					else
					{
						timeAdded = rEvent.WhenAdded.ToString();
					}

					displayStatus += string.Format("TraitName: {0}\n   InteractionName: {1}\n   BaseChangeAmount: {2}\n   AllowedPraiseAutonomous:  {3}\n   AllowedScoldAutonomous:  {4}\n   StartTime:{5}\n"
						, new object[] { kvp.Key.ToString(), rEvent.InteractionName, rEvent.BaseAmount, rEvent.AllowPraiseAutonomousReinforcement, rEvent.AllowScoldAutonomousReinforcement, timeAdded });
				}

				displayStatus += "\n";
			}

			return displayStatus;
		}

		/// <summary>
		/// Debug text with each axis and its position; empty when the record is null.
		/// </summary>
		public string DebugDisplayReinforcementRecordText()
		{
			string displayStatus = string.Empty;
			if (mReinforcementRecord != null)
			{
				displayStatus = "Reinforcement Records:\n";
				foreach (KeyValuePair<TraitReinforcementAxis, float> kvp in mReinforcementRecord)
				{
					displayStatus += string.Format("Axis: {0}\n  Current Position (-100 - 100): {1}\n", kvp.Key.ToString(), kvp.Value.ToString());
				}
			}
			return displayStatus;
		}

		/// <summary>
		/// Returns the signed change for one reinforcement: 25% of baseAmount times a multiplier
		/// that starts at 1. Bonuses are +0.4 for good mood, +0.4 for liking with the reinforcer,
		/// +0.4 for loyal or genius and +0.6 for super smart, and clueless or independent subtracts
		/// 0.4. With the default tuning the multiplier runs from 0.6 to 2.8, so it stays positive.
		/// </summary>
		private float CalculateChange(Sim ownerSim, SimDescription ownerDesc, Sim inforcer, float baseAmount, float threshold, bool isPraise)
		{
			float multiplier = 1f;
			if (ownerSim != null && ownerSim.MoodManager.MoodValue >= kMinMoodValueForGoodBoost )
			{
				multiplier += kPercentIncreaseForGoodMood;
			}

			Relationship relationship = inforcer!=null ? Relationship.Get(ownerDesc, inforcer.SimDescription, false) : null;
			if (relationship != null && relationship.CurrentLTRLiking >= kMinLTRForBoost)
			{
				multiplier += kLTRPercentIncrease;
			}

			if (ownerDesc.TraitManager.HasAnyElement(kTraitsForPositiveBonus))
			{
				multiplier += kPercentIncreaseForTrait;
			}

			
			if (ownerDesc.TraitManager.HasElement(TraitNames.SuperSmartPet))
			{
				multiplier += kPercentIncreaseForSuperSmartTrait;
			}

			if (ownerDesc.TraitManager.HasAnyElement(kTraitsForNegativeBonus))
			{
				multiplier -= kPercentDecreaseForTrait;
			}

			// Praise moves toward the threshold's side and scold moves away from it: praise on a
			// negative-threshold trait, or scold on any other trait, gives a negative sign. A
			// threshold of 0 counts as positive.
			bool trainingInNegativeDirection = threshold < 0f;
			float signage = 1f;
			if ((trainingInNegativeDirection && isPraise != false) || (!trainingInNegativeDirection && !isPraise))
			{
				signage = -1f;
			}

			return (signage * (baseAmount * kPercentFromBaseAmount)) * multiplier;
		}

		/// <summary>
		/// Adds the trait if the pet lacks it, first removing the opposing trait if the pet owns
		/// it. Returns true only when AddTrait succeeds. The notification, event and trait idle
		/// follow only when the pet's sim is instantiated, and the idle plays only when the pet is
		/// standing.
		/// </summary>
		private bool AddTraitToOwner(SimDescription ownerDesc, Sim ownerSim, Trait trait, TraitNames traitName)
		{
			if (!ownerDesc.HasTrait(traitName))
			{
				if (trait.ReinforceOpposingTrait != TraitNames.Unknown && ownerDesc.HasTrait(trait.ReinforceOpposingTrait))
				{
					Trait opposingTrait = TraitManager.GetTraitFromDictionary(trait.ReinforceOpposingTrait);
					if (opposingTrait != null)
					{
						ownerDesc.RemoveTrait(opposingTrait);
					}
				}

				if (ownerDesc.AddTrait(trait,true))
				{
					if (ownerSim != null)
					{
						ownerSim.ShowTNSAndPlayStingIfSelectable(LocalizeString(ownerSim.IsFemale, kGainLocPrefix + traitName.ToString(), new object[] { ownerSim }), 
							StyledNotification.NotificationStyle.kGameMessageNegative, 
							ObjectGuid.InvalidObjectGuid, 
							ownerSim.ObjectId,kGainTraitSting);

						EventTracker.SendEvent(new TraitGainedReinforcementEvent(ownerSim, traitName));

						if (ownerSim.Posture is Sim.StandingPosture)
						{
							TraitManager.PlayTraitIdle traitIdle;
							// Queued next as a hidden interaction so the pet plays the new trait's
							// idle after its current action.
							traitIdle = TraitManager.PlayTraitIdle.Singleton.CreateInstance(ownerSim, ownerSim, 
								new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior), true, true) 
								as TraitManager.PlayTraitIdle;
							traitIdle.Hidden = true;
							traitIdle.TraitIdle = traitName;
							ownerSim.InteractionQueue.AddNext(traitIdle);
						}
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Removes an owned trait and, when the sim is instantiated, shows the loss notification,
		/// sends the loss event and plays a neutral reaction; when the trait isn't owned it returns
		/// false and changes nothing.
		/// </summary>
		private bool RemoveTraitFromOwner(SimDescription ownerDesc, Sim ownerSim, Trait trait)
		{
			if (ownerDesc.HasTrait(trait.Guid))
			{
				ownerDesc.RemoveTrait(trait);
				if (ownerSim != null)
				{
					// Guid is the trait's name value, as the debug picker's TraitNames check
					// shows, so this key follows the same format as the Gain_ key used when
					// adding.
					ownerSim.ShowTNSAndPlayStingIfSelectable(LocalizeString(ownerSim.IsFemale, kLossLocPrefix + trait.Guid.ToString(), new object[] { ownerSim }), 
						StyledNotification.NotificationStyle.kGameMessageNegative, 
						ownerSim.ObjectId, 
						ObjectGuid.InvalidObjectGuid,kLossTraitSting);

					EventTracker.SendEvent(new TraitLoseReinforcementEvent(ownerSim, trait.Guid));
					ownerSim.PlayReaction(ReactionTypes.NeutralPet, ReactionSpeed.AfterInteraction);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Debug interaction: picks a reinforceable trait and asks for a base amount (default 40)
		/// and the two autonomy flags. It then stores the event on the target pet and starts its
		/// timer without reinforcing.
		/// </summary>
		public class Debug_AddReinforcementEvent : Interaction<Sim,Sim>
		{
			protected override bool Run()
			{
				List<ObjectListPickerInfo> choices = new List<ObjectListPickerInfo>();
				foreach (Trait trait in TraitManager.GetDictionaryTraits)
				{
					if (trait.ReinforcementAxis != TraitReinforcementAxis.None)
					{
						ObjectListPickerInfo choice = new ObjectListPickerInfo(trait.Guid.ToString(), trait.Guid);
						choices.Add(choice);
					}
				}

				if (choices.Count > 0)
				{
					object objectPicked = ObjectListPickerDialog.Show(choices);
					if (objectPicked is TraitNames)
					{
						TraitNames traitName = (TraitNames)objectPicked;
						string amount = StringInputDialog.Show("", "baseAMount", "40", true);
						if (!string.IsNullOrEmpty(amount))
						{
							float baseAMount;
							// Text that doesn't parse leaves baseAMount at 0, and the event is
							// still stored with that amount.
							float.TryParse(amount, out baseAMount);

							PetManager pm = Target.SimDescription.PetManager;
							if (pm != null)
							{
								PetReinforcementManager prm = pm.GetPetReinforcementManager();
								if (prm != null)
								{
									bool allowPraiseAutonomous = AcceptCancelDialog.Show("Allow Praise Autonomous");
									bool allowScoldAutonomous = AcceptCancelDialog.Show("Allow Scold Autonomous");
									prm.AddEvent(traitName, "Added by Debug", baseAMount, allowPraiseAutonomous, allowScoldAutonomous);
									prm.StartEventTimer(traitName, false);
								}
							}
						}
					}
				}

				return true;
			}

			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, Sim, Debug_AddReinforcementEvent>
			{
				protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
				{
					return LocalizeString(a.IsFemale,"AddReinforcementEvent", new object[0]);
				}

				public override string[] GetPath(bool isFemale)
				{
					return new string[]
					{
						Localization.LocalizeString(isFemale, "Gameplay/Debug:Debug_PetMenu", new object[0])
					};
				}

				/// <summary>
				/// Offered in the debug pet menu for any target.
				/// </summary>
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}

			public static readonly InteractionDefinition Singleton = new Debug_AddReinforcementEvent.Definition();
		}

		/// <summary>
		/// Debug interaction that shows the target's events and axis record in one notification, or
		/// a localized message when the pet has no reinforcement manager.
		/// </summary>
		public class Debug_ReinforcementStatus : ImmediateInteraction<Sim,Sim>
		{
			protected override bool Run()
			{
				PetManager mManager = Target.SimDescription.PetManager;
				if (mManager != null && mManager.HasReinforcementManager)
				{
					PetReinforcementManager reinforcementManager = mManager.GetPetReinforcementManager();

					string displayStatus = reinforcementManager.DebugDisplayReinforcementEventText();
					displayStatus += reinforcementManager.DebugDisplayReinforcementRecordText();

					StyledNotification.Format notification = new StyledNotification.Format(displayStatus, StyledNotification.NotificationStyle.kGameMessageNegative);
					StyledNotification.Show(notification);
					return true;
				}


				
				StyledNotification.Format format = new StyledNotification.Format(PetReinforcementManager.LocalizeString(Target.IsFemale, "NoReinforcementRecordAvailable", new object[0]), StyledNotification.NotificationStyle.kGameMessageNegative);
				StyledNotification.Show(format);
				return true;
			}

			[DoesntRequireTuning]
			private sealed class Definition : ImmediateInteractionDefinition<Sim, Sim, Debug_ReinforcementStatus>
			{
				protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
				{
					return LocalizeString(a.IsFemale,"ReinforcmentStatus", new object[0]);
				}

				public override string[] GetPath(bool isFemale)
				{
					return new string[]
					{
						Localization.LocalizeString(isFemale, "Gameplay/Debug:Debug_PetMenu", new object[0])
					};
				}

				/// <summary>
				/// Offered only on pets.
				/// </summary>
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return target.IsPet;
				}
			}

			public static readonly InteractionDefinition Singleton = new Debug_ReinforcementStatus.Definition();
		}

		// IExportableContent implementation
		public bool ExportContent(CustomContent.ResKeyTable resKeyTable, CustomContent.ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			// When there is no record, nothing is written and success is reported; otherwise the
			// record goes into a child stream under kHashReinforcementRecord, which is committed
			// after the writer finishes.
			if (mReinforcementRecord == null)
			{
				return true;
			}

			PetReinforcementPropertyStreamWriter recordWriter = new PetReinforcementPropertyStreamWriter();
			writer.AdoptChild(kHashReinforcementRecord, recordWriter);
			bool result = recordWriter.Export(mReinforcementRecord);
			writer.CommitChild();
			return result;
		}

		/// <summary>
		/// Reads the record back from the same child key; the out parameter replaces
		/// mReinforcementRecord, so a failed or empty read leaves it null.
		/// </summary>
		public bool ImportContent(CustomContent.ResKeyTable resKeyTable, CustomContent.ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			PetReinforcementPropertyStreamReader recordReader = new PetReinforcementPropertyStreamReader();
			reader.AdoptChild(kHashReinforcementRecord, recordReader);
			return recordReader.Import(out mReinforcementRecord);
		}

		/// <summary>
		/// Stream layout: an int version (0), an int count, then for each axis one byte for the
		/// axis and a float for its position. The reader below reads in the same order.
		/// </summary>
		private class PetReinforcementPropertyStreamWriter : PropertyStreamWriter
		{
			public bool Export(Dictionary<TraitReinforcementAxis, float> data)
			{
				if (data == null)
				{
					return true;
				}

				int version = 0;
				mStream.Write(version);
				int count = data.Count;
				mStream.Write(count);
				foreach (KeyValuePair<TraitReinforcementAxis, float> kvp in data)
				{
					mStream.Write((byte)kvp.Key);
					mStream.Write(kvp.Value);
				}
				return true;
			}
		}

		private class PetReinforcementPropertyStreamReader : PropertyStreamReader
		{
			/// <summary>
			/// Returns false with null data when there is no stream, when the version is newer than
			/// 0, or when the count is 0 or less; an empty record saved by Export therefore reads
			/// back as null with false.
			/// </summary>
			public bool Import(out Dictionary<TraitReinforcementAxis, float> data)
			{
				data = null;
				if (mStream == null)
				{
					return false;
				}

				int version = mStream.ReadInt32();
				if (version > 0)
				{
					return false;
				}

				int count = mStream.ReadInt32();
				if (count > 0)
				{
					data = new Dictionary<TraitReinforcementAxis, float>();
					for (int i = 0; i < count; i++)
					{
						byte key = mStream.ReadByte();
						float value = mStream.ReadSingle();
						// Indexer assignment keeps the last value for a repeated axis instead of
						// throwing.
						data[(TraitReinforcementAxis)key] = value;
					}
					return true;
				}

				return false;
			}
		}

	}
}
