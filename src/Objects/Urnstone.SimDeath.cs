/*
 * Handles a sim's data once the sim dies. The world-builder path binds a corpse to its claimed
 * urnstone and then removes the sim. The general path is FinalizeSimDeath: it runs
 * FinalizeSimDeathRelationships, which hands grief buffs to living sims and ends partnerships,
 * then CheckForAbandonedChildren, which may call a social worker or babysitter, and it sends the
 * kSimDied event last. Two helpers convert death types to localized text and back using the same
 * key table. Ghost return cleanup, travel merging of urnstone data and the gift test sit
 * alongside.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.WorldBuilderUtil;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Objects
{
	public abstract partial class Urnstone : GameObject, IGraveyardObject, IUrnstone, GameObject.IDoNotDuplicateOnClone, ICanHasTombObjectComponent, IHasWorldBuilderData, Sims3.Gameplay.Actors.Sim.GiveGift.IGiveGiftCustomTest, INonPurgeableFromNPCInventory
	{
	/// <summary>
	/// Turns a world-builder corpse into a grave record. If the claimed grave id on its
	/// WorldBuilderDeathComponent does not resolve to an Urnstone, the sim is removed from its
	/// household and destroyed with no grave. Otherwise it records the cause of death, divorces,
	/// quits jobs, hands the description to the urnstone, stamps the minute of death and then
	/// removes the sim.
	/// </summary>
	public static void WorldBuilderDeathProcessSim(Sim corpse)
	{
		WorldBuilderDeathComponent worldBuilderDeath = corpse.WorldBuilderDeath;
	    Urnstone urnstone = worldBuilderDeath.ClaimedGrave.ObjectFromId<Urnstone>();
		if (urnstone == null) {
			corpse.Household.Remove(corpse.SimDescription);
			corpse.Destroy();
			return;
		}
		SimDescription simDescription = corpse.SimDescription;
		// The death style is set before the urnstone takes the description, so the grave holds the
		// cause of death.
		simDescription.SetDeathStyle(worldBuilderDeath.CauseOfDeath, false);
		if ((simDescription.Genealogy != null) && (simDescription.Genealogy.Spouse != null)) {
			simDescription.Genealogy.Divorce(simDescription.Genealogy.Spouse);
		}
		if (simDescription.CareerManager != null) {
			simDescription.CareerManager.LeaveAllJobs(Career.LeaveJobReason.kDied);
		}
		corpse.SimDescription.Contactable = false;
		corpse.SimDescription.Marryable = false;
	    urnstone.SetDeadSimDescription(corpse.SimDescription);
		urnstone.OnHandToolMovement();
		// Converts the current clock to total minutes, floors it and keeps the minute within the
		// hour: 125.7 minutes floors to 125, and 125 % 60 gives 5.
		int minute = (int)Math.Floor((double)SimClock.ConvertFromTicks(SimClock.CurrentTime().Ticks, TimeUnit.Minutes)) % 60;
	    urnstone.MinuteOfDeath = minute;
	    corpse.Autonomy.DecrementAutonomyDisabled();
		// The component is removed before the sim leaves its household and is destroyed, the same
		// end steps as the no-grave branch.
		corpse.RemoveComponent<WorldBuilderDeathComponent>();
		corpse.Household.Remove(simDescription);
		corpse.Destroy();
	}

	/// <summary>
	/// Visits each relationship of the dead sim and, for an instantiated other sim, removes
	/// HeartBroken or Mourning only when that buff's MissedSim is this dead sim. A buff held for a
	/// different lost sim is left in place.
	/// </summary>
	private void RemoveMourningRelatedBuffs(Sim simWhoDied)
	{
		foreach (Relationship relationship in Relationship.GetRelationships(simWhoDied)) {
            Sim actor = relationship.GetOtherSim(simWhoDied);
			if (actor != null) {
				if (actor.BuffManager.HasElement(BuffNames.HeartBroken)) {
					BuffHeartBroken.BuffInstanceHeartBroken element = actor.BuffManager.GetElement(BuffNames.HeartBroken) as BuffHeartBroken.BuffInstanceHeartBroken;
					if (element.MissedSim == simWhoDied.SimDescription) {
						actor.BuffManager.RemoveElement(BuffNames.HeartBroken);
					}
				}
				if (actor.BuffManager.HasElement(BuffNames.Mourning)) {
					BuffMourning.BuffInstanceMourning mourning2 = actor.BuffManager.GetElement(BuffNames.Mourning) as BuffMourning.BuffInstanceMourning;
					if (mourning2.MissedSim == simWhoDied.SimDescription) {
						actor.BuffManager.RemoveElement(BuffNames.Mourning);
					}
				}
			}
		}
	}

	/// <summary>
	/// Replaces any broadcaster already stored on the corpse with a new one built from
	/// kDeathReactionBroadcasterParams that reports to DeathReactionCallback.
	/// </summary>
	public static void CreateDeathReactionBroadcaster(Sim corpse)
	{
		corpse.DeathReactionBroadcast = new ReactionBroadcaster(corpse, kDeathReactionBroadcasterParams, DeathReactionCallback);
	}

	/// <summary>
	/// Same as the three-argument form with requestSocialWorkerIfNeeded set to true.
	/// </summary>
	public static void FinalizeSimDeath(SimDescription deadSim, Household originalHousehold)
	{
		FinalizeSimDeath(deadSim, originalHousehold, true);
	}

	/// <summary>
	/// Steps run in this order: midlife crisis, relationships, jobs, band membership, contact
	/// flags, household care check, trait changes, and a refresh of the mini description. The
	/// kSimDied event goes out only after all of these are applied.
	/// </summary>
	public static void FinalizeSimDeath(SimDescription deadSim, Household originalHousehold, bool requestSocialWorkerIfNeeded)
	{
		MidlifeCrisisManager.OnSimDied(deadSim);
		// A timeout of 0 turns off the explicit-timeout branch, so grief buffs are added with
		// their default durations.
		FinalizeSimDeathRelationships(deadSim, 0f);
		if (deadSim.CareerManager != null) {
			deadSim.CareerManager.LeaveAllJobs(Career.LeaveJobReason.kDied);
		}
	    RockBand skill = deadSim.SkillManager.GetSkill<RockBand>(SkillNames.RockBand);
	    if (skill != null) {
	        skill.BandMemberDied();
	    }
	    deadSim.Contactable = false;
		deadSim.Marryable = false;
		CheckForAbandonedChildren(deadSim, originalHousehold, requestSocialWorkerIfNeeded);
		// A mummy's curse on a sim that is not already Evil swaps one trait for Evil: Good if the
		// sim has it, else one random trait. If the sim has no traits, nothing is removed before
		// Evil is added.
		if (deadSim.DeathStyle == SimDescription.DeathType.MummyCurse && !deadSim.TraitManager.HasElement(TraitNames.Evil)) {
			TraitManager traitManager = deadSim.TraitManager;
			if (traitManager.HasElement(TraitNames.Good)) {
				traitManager.RemoveElement(TraitNames.Good);
			} else {
				Trait trait = traitManager.GetRandomElement();
				if (trait != null) {
					traitManager.RemoveElement(trait.Guid);
				}
			}
			traitManager.AddElement(TraitNames.Evil);
		} else if (deadSim.DeathStyle == SimDescription.DeathType.PetOldAgeBad) {
			TraitManager manager2 = deadSim.TraitManager;
			if (!manager2.HasElement(TraitNames.NoisyPet)) {
				if (manager2.HasElement(TraitNames.QuietPet)) {
					manager2.RemoveElement(TraitNames.QuietPet);
				}
				manager2.AddElement(TraitNames.NoisyPet);
			}
			if (!manager2.HasElement(TraitNames.AggressivePet)) {
				if (manager2.HasElement(TraitNames.FriendlyPet)) {
					manager2.RemoveElement(TraitNames.FriendlyPet);
				}
				manager2.AddElement(TraitNames.AggressivePet);
			}
		}
		// Only a mini description with this id is refreshed; when none exists, this step does
		// nothing.
		MiniSimDescription description = MiniSimDescription.Find(deadSim.SimDescriptionId);
		if (description != null) {
			description.UpdateForLocalization(deadSim);
		}
		EventTracker.SendEvent(new SimDescriptionEvent(EventTypeId.kSimDied, deadSim));
	}

	/// <summary>
	/// Walks every relationship of the dead sim. An instantiated other sim who is alive or a ghost
	/// gets HeartBroken for a strong positive romance, or else Mourning when liking passes
	/// kMinLikingAddMourning or the two share a household. MissedSim is set on the buff so
	/// RemoveMourningRelatedBuffs can match it later. Separately, if the other sim is the partner,
	/// marriage or commitment bits are turned into breakup bits and the partner is cleared.
	/// </summary>
	public static void FinalizeSimDeathRelationships(SimDescription deadSim, float timeoutToAdd)
	{
		// A nonzero timeoutToAdd means buffs get that explicit timeout and an existing buff may be
		// kept instead.
		bool flag = timeoutToAdd != 0f;
		IEnumerator<Relationship> enumerator = Relationship.Get(deadSim).GetEnumerator();
		while (enumerator.MoveNext()) {
			Relationship current = enumerator.Current;
			if (current == null) {
				continue;
			}
			SimDescription simDesc = current.GetOtherSimDescription(deadSim);
			Sim createdSim = simDesc.CreatedSim;
			if (createdSim != null) {
				if ((simDesc.DeathStyle == SimDescription.DeathType.None) || simDesc.IsGhost) {
					BuffHeartBroken.BuffInstanceHeartBroken element;
					LTRData.RelationshipClassification relClass = LTRData.Get(current.LTR.CurrentLTR).RelationshipClass;
					// Example: a positive romance in the Medium class gets HeartBroken only with
					// liking above BuffHeartBroken.LikingValueForPartner. With lower liking it
					// falls through to the Mourning test.
					if ((current.AreRomantic() && current.LTR.IsPositive) && ((relClass == LTRData.RelationshipClassification.High) || ((current.LTR.Liking > BuffHeartBroken.LikingValueForPartner) && (relClass == LTRData.RelationshipClassification.Medium)))) {
						if (flag) {
							element = createdSim.BuffManager.GetElement(BuffNames.HeartBroken) as BuffHeartBroken.BuffInstanceHeartBroken;
							// The buff is re-added only if none exists, if the existing one came
							// from another origin, or if its TimeoutCount is shorter. Example: an
							// existing witnessed-death HeartBroken with 60 left and timeoutToAdd
							// 30 is kept.
							if ((element == null) || ((element.BuffOrigin != Origin.FromWitnessingDeath) || (element.TimeoutCount < timeoutToAdd))) {
								createdSim.BuffManager.AddElement(BuffNames.HeartBroken, timeoutToAdd, Origin.FromWitnessingDeath);
							}
						} else {
							createdSim.BuffManager.AddElement(BuffNames.HeartBroken, Origin.FromWitnessingDeath);
						}
						// Fetched again after the possible add, so MissedSim is set on whichever
						// HeartBroken is now present, including one kept from before.
						element = createdSim.BuffManager.GetElement(BuffNames.HeartBroken) as BuffHeartBroken.BuffInstanceHeartBroken;
						if (element != null) {
							element.MissedSim = deadSim;
						}
					} else if ((current.LTR.Liking > kMinLikingAddMourning) || (simDesc.Household == deadSim.Household)) {
						BuffMourning.BuffInstanceMourning element2;
						if (flag) {
							element2 = createdSim.BuffManager.GetElement(BuffNames.Mourning) as BuffMourning.BuffInstanceMourning;
							// Unlike HeartBroken, Mourning is compared only on TimeoutCount, not
							// on origin.
							if ((element2 == null) || element2.TimeoutCount < timeoutToAdd) {
								// The mood strength comes from CalculateMourningMoodStrength for
								// this pair of sims.
								createdSim.BuffManager.AddElement(BuffNames.Mourning, CalculateMourningMoodStrength(createdSim, deadSim), timeoutToAdd, Origin.FromWitnessingDeath);
							}
						} else {
							createdSim.BuffManager.AddElement(BuffNames.Mourning, CalculateMourningMoodStrength(createdSim, deadSim), Origin.FromWitnessingDeath);
						}
						element2 = createdSim.BuffManager.GetElement(BuffNames.Mourning) as BuffMourning.BuffInstanceMourning;
						if (element2 != null) {
							element2.MissedSim = deadSim;
						}
					}
				}
			}
			// Partner handling runs even when the other sim is not instantiated or is dead, and
			// ClearPartner runs whichever bit was found.
			if (deadSim.Partner == simDesc) {
				if (current.LTR.HasInteractionBit(LongTermRelationship.InteractionBits.Marry)) {
					current.LTR.RemoveInteractionBit(LongTermRelationship.InteractionBits.Marry);
					current.LTR.AddInteractionBit(LongTermRelationship.InteractionBits.Divorce);
					WeddingAnniversary weddingAnniversary = current.WeddingAnniversary;
					if (weddingAnniversary != null) {
						// The anniversary alarm is removed before the reference is cleared, so it
						// cannot fire for the dead marriage.
						AlarmManager.Global.RemoveAlarm(weddingAnniversary.AnniversaryAlarm);
						current.WeddingAnniversary = null;
					}
					SocialCallback.BreakUpDescriptionsShared(deadSim, simDesc);
				} else if (current.LTR.HasInteractionBit(LongTermRelationship.InteractionBits.Propose)) {
					current.LTR.RemoveInteractionBit(LongTermRelationship.InteractionBits.Propose);
					current.LTR.AddInteractionBit(LongTermRelationship.InteractionBits.BreakUp);
				} else if (current.LTR.HasInteractionBit(LongTermRelationship.InteractionBits.MakeCommitment)) {
					current.LTR.RemoveInteractionBit(LongTermRelationship.InteractionBits.MakeCommitment);
					current.LTR.AddInteractionBit(LongTermRelationship.InteractionBits.BreakUp);
				}
				deadSim.ClearPartner();
			}
		}
	}

	/// <summary>
	/// Skips null and pet households, and for the active household skips deaths on vacation or of
	/// pets. Surviving members are sorted into pets, children (child or below) and caretakers (teen
	/// or older, alive or a playable ghost), noting whether a child or caretaker is instantiated on
	/// its home lot.
	/// </summary>
	public static void CheckForAbandonedChildren(SimDescription simWhoDied, Household household, bool requestSocialWorkerIfNeeded)
	{
		if ((household != null) && !household.IsPetHousehold) {
			if (household.IsActive) {
				if (GameStates.IsOnVacation || simWhoDied.IsPet) {
					return;
				}
			}
			bool hasCaretaker = false;
			bool hasChild = false;
			bool hasPet = false;
			bool caretakerAtHome = false;
			bool childAtHome = false;
			foreach (SimDescription current in household.AllSimDescriptions) {
				if (current != simWhoDied) {
					if (current.IsPet) {
						hasPet = true;
					} else if (current.ChildOrBelow) {
						hasChild = true;
						Sim createdSim = current.CreatedSim;
						if ((createdSim != null) && (createdSim.LotCurrent == createdSim.LotHome)) {
							childAtHome = true;
						}
					} else if (current.TeenOrAbove && ((current.DeathStyle == SimDescription.DeathType.None) || current.IsPlayableGhost)) {
						hasCaretaker = true;
						Sim caretakerSim = current.CreatedSim;
						if ((caretakerSim != null) && (caretakerSim.LotCurrent == caretakerSim.LotHome)) {
							caretakerAtHome = true;
						}
					}
				}
			}
			// Example: a household of the dead adult, a toddler and a dog has no caretaker left,
			// so a social worker is requested. A household with no home lot is disposed instead.
			if (!hasCaretaker && (hasChild || hasPet)) {
				if (household.LotHome == null) {
					household.Dispose();
					return;
				}
				// Returning here also skips the babysitter branch, since that branch is an
				// else-if.
				if (!requestSocialWorkerIfNeeded) {
					return;
				}
				SocialWorkerChildAbuse instance = SocialWorkerChildAbuse.Instance;
				if (instance != null) {
					instance.MakeServiceRequest(household.LotHome, true, ObjectGuid.InvalidObjectGuid);
				}
			} else if (!caretakerAtHome && childAtHome) {
				Babysitter babysitter = Babysitter.Instance;
				if (babysitter != null) {
					babysitter.MakeServiceRequest(household.LotHome, true, ObjectGuid.InvalidObjectGuid, true);
				}
			}
		}
	}

	/// <summary>
	/// If the ghost still exists, a playable ghost is made never selectable and, in the active
	/// household, passes its inventory to family before it leaves the world. GhostCleanup and the
	/// idle alarm run even for a ghost that is already destroyed.
	/// </summary>
	public void ReturnToGraveCleanup(Sim ghost)
	{
		if (!ghost.HasBeenDestroyed) {
			if (ghost.SimDescription.IsPlayableGhost) {
				ghost.SimDescription.IsNeverSelectable = true;
				if ((ghost.Household != null) && ghost.Household.IsActive) {
					ghost.MoveInventoryItemsToAFamilyMember();
				}
			}
			ghost.RemoveFromWorld();
		}
		GhostCleanup(ghost, true);
		CreateAlarmRequiredIdle();
	}

	/// <summary>
	/// Types with no case leave the key empty, and that empty key is still passed to
	/// LocalizeString. This key table must match the one in LocalizedStringToDeathType exactly,
	/// because the reverse lookup compares localized text.
	/// </summary>
	public static string DeathTypeToLocalizedString(SimDescription.DeathType deathType)
	{
		string str = string.Empty;
		switch (deathType)
		{
			case SimDescription.DeathType.Burn:
				str = "Gameplay/Objects/Unrstone:BurnToDeath";
				break;

			case SimDescription.DeathType.Drown:
				str = "Gameplay/Objects/Unrstone:Drown";
				break;

			case SimDescription.DeathType.Electrocution:
				str = "Gameplay/Objects/Unrstone:Electrocution";
				break;

			case SimDescription.DeathType.OldAge:
				str = "Gameplay/Objects/Unrstone:OldAge";
				break;

			case SimDescription.DeathType.Starve:
				str = "Gameplay/Objects/Unrstone:Starvation";
				break;

			case SimDescription.DeathType.MummyCurse:
				str = "Gameplay/Objects/Unrstone:MummysCurse";
				break;
			case SimDescription.DeathType.Meteor:
				str = "Gameplay/Objects/Urnstone:Meteor";
				break;
			case SimDescription.DeathType.Thirst:
				str = "Gameplay/Objects/Urnstone:Thirst";
				break;
			case SimDescription.DeathType.InvisibleSim:
				str = "Gameplay/Objects/Urnstone:InvisibleSim";
				break;
			case SimDescription.DeathType.WateryGrave:
				str = "Gameplay/Objects/Urnstone:WateryGrave";
				break;
			case SimDescription.DeathType.HumanStatue:
				str = "Gameplay/Objects/Urnstone:HumanStatue";
				break;
			case SimDescription.DeathType.HauntingCurse:
				str = "Gameplay/Objects/Urnstone:HauntingCurse";
				break;
			case SimDescription.DeathType.Transmuted:
				str = "Gameplay/Objects/Urnstone:Transmuted";
				break;
			case SimDescription.DeathType.JellyBeanDeath:
				str = "Gameplay/Objects/Urnstone:JellyBeanDeath";
				break;
			case SimDescription.DeathType.Freeze:
				str = "Gameplay/Objects/Urnstone:Freeze";
				break;
			case SimDescription.DeathType.BluntForceTrauma:
				str = "Gameplay/Objects/Urnstone:BluntForceTrauma";
				break;
			case SimDescription.DeathType.Ranting:
				str = "Gameplay/Objects/Urnstone:Ranting";
				break;
			case SimDescription.DeathType.Shark:
				str = "Gameplay/Objects/Urnstone:Shark";
				break;
			case SimDescription.DeathType.MermaidDehydrated:
				str = "Gameplay/Objects/Urnstone:Dehydrated";
				break;
			case SimDescription.DeathType.ScubaDrown:
				str = "Gameplay/Objects/Unrstone:ScubaDrown";
				break;
			case SimDescription.DeathType.Robot:
				str = "Gameplay/Objects/Urnstone:Robot";
				break;
			case SimDescription.DeathType.Causality:
				str = "Gameplay/Objects/Urnstone:Causality";
				break;
			case SimDescription.DeathType.Jetpack:
				str = "Gameplay/Objects/Urnstone:Jetpack";
				break;
			case SimDescription.DeathType.FutureUrnstoneHologram:
				str = "Gameplay/Objects/Urnstone:FutureUrnstoneHologram";
				break;
		}
		return Localization.LocalizeString(str, new object[0]);
	}

	/// <summary>
	/// Tries every enum value in declaration order, localizes its key and returns the first whose
	/// text equals the input with case-sensitive ==. If two keys give the same text, the earlier
	/// value wins; no match returns None.
	/// </summary>
	public static SimDescription.DeathType LocalizedStringToDeathType(string deathType)
	{
		foreach (SimDescription.DeathType type in ((SimDescription.DeathType[])Enum.GetValues(typeof(SimDescription.DeathType)))) {
			string str = string.Empty;
			switch (type) {
				case SimDescription.DeathType.Burn:
					str = "Gameplay/Objects/Unrstone:BurnToDeath";
					break;

				case SimDescription.DeathType.Drown:
					str = "Gameplay/Objects/Unrstone:Drown";
					break;

				case SimDescription.DeathType.Electrocution:
					str = "Gameplay/Objects/Unrstone:Electrocution";
					break;

				case SimDescription.DeathType.OldAge:
					str = "Gameplay/Objects/Unrstone:OldAge";
					break;

				case SimDescription.DeathType.Starve:
					str = "Gameplay/Objects/Unrstone:Starvation";
					break;

				case SimDescription.DeathType.MummyCurse:
					str = "Gameplay/Objects/Unrstone:MummysCurse";
					break;
				case SimDescription.DeathType.Meteor:
					str = "Gameplay/Objects/Urnstone:Meteor";
					break;
				case SimDescription.DeathType.Thirst:
					str = "Gameplay/Objects/Urnstone:Thirst";
					break;
				case SimDescription.DeathType.InvisibleSim:
					str = "Gameplay/Objects/Urnstone:InvisibleSim";
					break;
				case SimDescription.DeathType.WateryGrave:
					str = "Gameplay/Objects/Urnstone:WateryGrave";
					break;
				case SimDescription.DeathType.HumanStatue:
					str = "Gameplay/Objects/Urnstone:HumanStatue";
					break;
				case SimDescription.DeathType.HauntingCurse:
					str = "Gameplay/Objects/Urnstone:HauntingCurse";
					break;
				case SimDescription.DeathType.Transmuted:
					str = "Gameplay/Objects/Urnstone:Transmuted";
					break;
				case SimDescription.DeathType.JellyBeanDeath:
					str = "Gameplay/Objects/Urnstone:JellyBeanDeath";
					break;
				case SimDescription.DeathType.Freeze:
					str = "Gameplay/Objects/Urnstone:Freeze";
					break;
				case SimDescription.DeathType.Ranting:
					str = "Gameplay/Objects/Urnstone:Ranting";
					break;
				case SimDescription.DeathType.BluntForceTrauma:
					str = "Gameplay/Objects/Urnstone:BluntForceTrauma";
					break;
				case SimDescription.DeathType.Shark:
					str = "Gameplay/Objects/Urnstone:Shark";
					break;
				case SimDescription.DeathType.MermaidDehydrated:
					str = "Gameplay/Objects/Urnstone:Dehydrated";
					break;
				case SimDescription.DeathType.ScubaDrown:
					str = "Gameplay/Objects/Unrstone:ScubaDrown";
					break;
				case SimDescription.DeathType.Robot:
					str = "Gameplay/Objects/Urnstone:Robot";
					break;
				case SimDescription.DeathType.Causality:
					str = "Gameplay/Objects/Urnstone:Causality";
					break;
				case SimDescription.DeathType.Jetpack:
					str = "Gameplay/Objects/Urnstone:Jetpack";
					break;
				case SimDescription.DeathType.FutureUrnstoneHologram:
					str = "Gameplay/Objects/Urnstone:FutureUrnstoneHologram";
					break;
			}
			// Types without a key are skipped, so they can never match the input.
			if (str != string.Empty) {
				string strB = Localization.LocalizeString(str, new object[0]);
				if (deathType == strB) {
					return type;
				}
			}
		}
		return SimDescription.DeathType.None;
	}

	/// <summary>
	/// Overwrites this urn's epitaph and plaque override with newUrn's, then merges the dead sim
	/// descriptions' travel data.
	/// </summary>
	internal void MergeTravelInformation(Urnstone newUrn)
	{
		mEpitaph = newUrn.mEpitaph;
		mPlaqueOverride = newUrn.mPlaqueOverride;
		DeadSimsDescription.MergeTravelInformation(newUrn.DeadSimsDescription);
	}

	/// <summary>
	/// The gift custom test always refuses, so an urnstone is never offered as a gift.
	/// </summary>
	public bool CanBeGivenAsGift(Sim giver)
	{
		return false;
	}
	}
}
