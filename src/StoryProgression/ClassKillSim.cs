/*
 * Story progression actions that each pick one Sim when constructed, keep only its id, and later
 * either kill that Sim or turn it into an occult. Every later step (IsValid, Multiplier,
 * UpdateDemographics, Execute, ToString) looks the Sim up again by id, so a Sim that has vanished
 * shows up as null. KillElderSim reuses KillSim's static demographic and execution helpers rather
 * than its own copies. The nested Factory classes give each action its key string and build an
 * instance from the creation parameters and tuning.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.CAS;
using Sims3.UI.Hud;
using System;
using System.Collections.Generic;

namespace Sims3.Gameplay.StoryProgression
{
	/// <summary>
	/// Targets a random Sim accepted by CanKillSim, lowers its score for Sims the player knows,
	/// protected Sims or professors, and on execution kills the Sim with a randomly chosen death
	/// type.
	/// </summary>
	internal class KillSim : StoryAction
	{
		/// <summary>
		/// The multipliers are applied together in Multiplier; with the default values, a known
		/// professor scores 1 × 0.1 × 0.25 = 0.025.
		/// </summary>
		[Tunable]
		[TunableComment("[Range: [0,Inf] Score multiplier for killing a Sim that is well known by someone in the active household")]
		private static float kMultiplierForKillingKnownSim = 0.1f;

		/// <summary>
		/// A default of 0 means any Sim flagged as protected ends with a score of 0, whatever the
		/// other factors are.
		/// </summary>
		[Tunable]
		[TunableComment("[Range: [0,Inf] Score multiplier for killing a Sim that is protected")]
		private static float kMultuplierForKillingProtectedSim = 0f;

		[Tunable]
		[TunableComment("[Range: [0,Inf] Score multiplier for killing an Academic Career Professor")]
		private static float kMultiplierForKillingAcademicCareerProfessor = 0.25f;

		/// <summary>
		/// Zero means no target was found; IsValid rejects the action in that case.
		/// </summary>
		private ulong mSimDescriptionId;

		protected override bool IsMajorAction => true;

		public KillSim(ActionTuning tuning, StoryProgressionService.StoryActionCreationParams actionParams)
			: base(tuning)
		{
			// SelectRandomTarget can return null, in which case the id stays 0.
			SimDescription simDescription = SelectRandomTarget(actionParams);
			if (simDescription != null)
			{
				mSimDescriptionId = simDescription.SimDescriptionId;
			}
		}

		public override bool IsValid()
		{
			if (mSimDescriptionId == 0L)
			{
				return false;
			}
			SimDescription simDescription = SimDescription.Find(mSimDescriptionId);
			// These conditions are checked again at validation time because the Sim may have
			// changed household or state since it was selected.
			if (simDescription != null && !simDescription.Household.IsActive && simDescription.CanBeKilledOnJob && !simDescription.IsEP11Bot)
			{
				return true;
			}
			return false;
		}

		public override void UpdateDemographics(IEnumerable<Demographics.Demographic> demographics)
		{
			UpdateDemographicsForKillSim(mSimDescriptionId, demographics);
		}

		/// <summary>
		/// Projects the population after the death: the household is rebuilt without the target,
		/// then the target itself is removed. For a household of three, the spec holds two Sims and
		/// each demographic is modified to match it; for a household of one, the spec is empty and
		/// the household is removed. If the id no longer resolves, nothing changes.
		/// </summary>
		public static void UpdateDemographicsForKillSim(ulong mSimDescriptionId, IEnumerable<Demographics.Demographic> demographics)
		{
			SimDescription simDescription = SimDescription.Find(mSimDescriptionId);
			if (simDescription != null)
			{
				SimUtils.HouseholdCreationSpec householdCreationSpec = new SimUtils.HouseholdCreationSpec();
				// The household name is carried over so the modified household keeps it.
				householdCreationSpec.HouseholdName = simDescription.Household.Name;
				foreach (SimDescription allSimDescription in simDescription.Household.AllSimDescriptions)
				{
					if (allSimDescription != simDescription)
					{
						householdCreationSpec.Sims.Add(SimUtils.SimCreationSpec.MakeFromSimDescription(allSimDescription));
					}
				}
				// Every demographic gets its household-level change in this first pass; the Sim is
				// removed from each one in a second pass.
				foreach (Demographics.Demographic demographic in demographics)
				{
					if (householdCreationSpec.Sims.Count > 0)
					{
						demographic.Modify(simDescription.Household, householdCreationSpec);
					}
					else
					{
						demographic.Remove(simDescription.Household);
					}
				}
				foreach (Demographics.Demographic demographic2 in demographics)
				{
					demographic2.Remove(simDescription);
				}
			}
		}

		/// <summary>
		/// Starts at 1 and multiplies in one factor for each condition that holds; if the Sim can't
		/// be found, the result stays 1.
		/// </summary>
		public override float Multiplier()
		{
			float num = 1f;
			SimDescription simDescription = SimDescription.Find(mSimDescriptionId);
			if (simDescription != null)
			{
				Sim activeActor = Sim.ActiveActor;
				// When there is no active Sim, the known-Sim reduction is skipped.
				if (activeActor != null && Notifications.HasSignificantRelationship(activeActor.Household, simDescription))
				{
					num *= kMultiplierForKillingKnownSim;
				}
				// The condition holds only when every bit of PartialFromPlayer is set in the
				// protection flags.
				if ((simDescription.GetMiniSimForProtection().ProtectionFlags & MiniSimDescription.ProtectionFlag.PartialFromPlayer) == MiniSimDescription.ProtectionFlag.PartialFromPlayer)
				{
					num *= kMultuplierForKillingProtectedSim;
				}
				AcademicCareer occupationAsAcademicCareer = simDescription.OccupationAsAcademicCareer;
				if (occupationAsAcademicCareer != null && occupationAsAcademicCareer.IsProfessor)
				{
					num *= kMultiplierForKillingAcademicCareerProfessor;
				}
			}
			return num;
		}

		public override void Execute()
		{
			SimDescription target = SimDescription.Find(mSimDescriptionId);
			KillSimExecute(target);
		}

		/// <summary>
		/// Builds the list of allowed death types and picks one at random. Drown, Starve and Burn
		/// are always allowed. Electrocution is excluded for Frankenstein Sims, OldAge is added
		/// only for elders, and HauntingCurse only for witches. For example, an elder witch who is
		/// not a Frankenstein has six choices, while a Frankenstein young adult who is not a witch
		/// has three.
		/// </summary>
		public static void KillSimExecute(SimDescription target)
		{
			if (target == null)
			{
				return;
			}
			List<SimDescription.DeathType> list = new List<SimDescription.DeathType>();
			list.Add(SimDescription.DeathType.Drown);
			list.Add(SimDescription.DeathType.Starve);
			if (!target.IsFrankenstein)
			{
				list.Add(SimDescription.DeathType.Electrocution);
			}
			list.Add(SimDescription.DeathType.Burn);
			if (target.Elder)
			{
				list.Add(SimDescription.DeathType.OldAge);
			}
			if (target.IsWitch)
			{
				list.Add(SimDescription.DeathType.HauntingCurse);
			}
			SimDescription.DeathType randomObjectFromList = RandomUtil.GetRandomObjectFromList(list);
			KillSimExecute(target, randomObjectFromList);
		}

		/// <summary>
		/// Kills the target with the given death style. It first decides whether the Sim should
		/// keep a grave, then removes the in-world Sim and the household membership, finalizes the
		/// death, and finally either stores a grave in a mausoleum or disposes of the description.
		/// </summary>
		public static void KillSimExecute(SimDescription target, SimDescription.DeathType deathStyle)
		{
			if (target == null)
			{
				return;
			}
			// The death style is set first so the later finalize and grave steps see it, and
			// with isSelectable false the partner link is left as it is.
			target.SetDeathStyle(deathStyle, false);
			// The flag is true when the target is protected or has a significant relationship with
			// the player's household. Such Sims get a grave instead of being disposed.
			bool flag = false;
			// In travel worlds the active household may be missing, so the travel household is
			// used instead. The relationship check then runs against the household members
			// recorded on its first Sim's mini description, and an empty household leaves the flag
			// false.
			if (GameUtils.IsAnyTravelBasedWorld())
			{
				Household household = Household.ActiveHousehold ?? GameStates.TravelHousehold;
				if (household != null && household.AllSimDescriptions.Count > 0)
				{
					flag = (target.GetMiniSimForProtection().ProtectionFlags & MiniSimDescription.ProtectionFlag.PartialFromPlayer) == MiniSimDescription.ProtectionFlag.PartialFromPlayer || Notifications.HasSignificantRelationship(household.AllSimDescriptions[0].GetMiniSimDescription().HouseholdMembers, target);
				}
			}
			else
			{
				Household activeHousehold = Household.ActiveHousehold;
				if (activeHousehold != null)
				{
					flag = (target.GetMiniSimForProtection().ProtectionFlags & MiniSimDescription.ProtectionFlag.PartialFromPlayer) == MiniSimDescription.ProtectionFlag.PartialFromPlayer || Notifications.HasSignificantRelationship(activeHousehold, target);
				}
			}
			// The household is captured before the Remove call so that FinalizeSimDeath receives
			// the household the Sim belonged to.
			Household household2 = target.Household;
			if (target.CreatedSim != null)
			{
				// The Sim's in-world instance, if any, is destroyed before the description leaves
				// its household.
				target.CreatedSim.Destroy();
			}
			target.Household.Remove(target);
			Urnstone.FinalizeSimDeath(target, household2);
			if (flag)
			{
				List<IMausoleum> list = new List<IMausoleum>(Queries.GetObjects<IMausoleum>());
				// If the world has no mausoleum, the method returns here, so the description gets
				// neither a grave nor a Dispose call on this path.
				if (list.Count == 0)
				{
					return;
				}
				IMausoleum randomObjectFromList = RandomUtil.GetRandomObjectFromList(list);
				if (randomObjectFromList != null)
				{
					Urnstone urnstone = Urnstone.CreateGrave(target, false, true);
					if (urnstone != null)
					{
						// This yields the simulator for one tick before the grave is stored, but
						// only when the target still has a created Sim.
						if (target.CreatedSim != null)
						{
							Simulator.Sleep(0u);
						}
						// An urnstone that the chosen mausoleum's inventory refuses is destroyed,
						// so no stray grave object is left.
						if (!randomObjectFromList.Inventory.TryToAdd(urnstone))
						{
							urnstone.Destroy();
						}
					}
				}
			}
			else
			{
				// Sims who are neither protected nor known to the player are disposed of entirely,
				// leaving no grave.
				target.Dispose();
			}
		}

		/// <summary>
		/// Selection filter shared with KillElderSim. It rejects ghosts, Sims that can't be killed
		/// on the job, bosses, coworkers, pregnant Sims and EP11 bots. candidateSim must be
		/// non-null, because it is dereferenced at once.
		/// </summary>
		public static bool CanKillSim(SimDescription candidateSim)
		{
			if (!candidateSim.IsGhost && candidateSim.CanBeKilledOnJob && !candidateSim.CareerManager.IsBoss && !candidateSim.CareerManager.IsCoworker && !candidateSim.IsPregnant && !candidateSim.IsEP11Bot)
			{
				return true;
			}
			return false;
		}

		private SimDescription SelectRandomTarget(StoryProgressionService.StoryActionCreationParams actionParams)
		{
			SimDescription result = SelectRandomSimDescription(CanKillSim, actionParams);
			return result;
		}

		/// <summary>
		/// Shows "???" in place of the name once the id no longer resolves to a Sim.
		/// </summary>
		public override string ToString()
		{
			SimDescription simDescription = SimDescription.Find(mSimDescriptionId);
			return base.ToString() + ": " + ((simDescription != null) ? simDescription.FullName : "???");
		}

		/// <summary>
		/// Maps the "Kill Sim" key to a new KillSim built from the given parameters and tuning.
		/// </summary>
		private class Factory : StoryActionFactory
		{
			public override string[] GetActionKeys()
			{
				return new string[] { "Kill Sim" };
			}

			public override StoryAction CreateAction(StoryProgressionService.StoryActionCreationParams actionParams, ActionTuning tuning)
			{
				return new KillSim(tuning, actionParams);
			}
		}
	}
	/// <summary>
	/// Works like KillSim but only targets elders. It keeps its own copies of the tunable
	/// multipliers and delegates demographics and the killing itself to KillSim's static methods.
	/// </summary>
	internal class KillElderSim : StoryAction
	{
		[Tunable]
		[TunableComment("[Range: [0,Inf] Score multiplier for killing a Sim that is well known by someone in the active household")]
		private static float kMultiplierForKillingKnownSim = 0.1f;

		[Tunable]
		[TunableComment("[Range: [0,Inf] Score multiplier for killing a Sim that is protected")]
		private static float kMultuplierForKillingProtectedSim = 0f;

		[Tunable]
		[TunableComment("[Range: [0,Inf] Score multiplier for killing an Academic Career Professor")]
		private static float kMultiplierForKillingAcademicCareerProfessor = 0.25f;

		private ulong mSimDescriptionId;

		protected override bool IsMajorAction => true;

		public KillElderSim(ActionTuning tuning, StoryProgressionService.StoryActionCreationParams actionParams)
			: base(tuning)
		{
			SimDescription simDescription = SelectRandomTarget(actionParams);
			if (simDescription != null)
			{
				mSimDescriptionId = simDescription.SimDescriptionId;
			}
		}

		public override bool IsValid()
		{
			if (mSimDescriptionId == 0L)
			{
				return false;
			}
			SimDescription simDescription = SimDescription.Find(mSimDescriptionId);
			// The elder age is checked again at validation time, together with the non-active
			// household and CanBeKilledOnJob conditions.
			if (simDescription != null && simDescription.Age == CASAgeGenderFlags.Elder && !simDescription.Household.IsActive && simDescription.CanBeKilledOnJob)
			{
				return true;
			}
			return false;
		}

		public override void UpdateDemographics(IEnumerable<Demographics.Demographic> demographics)
		{
			KillSim.UpdateDemographicsForKillSim(mSimDescriptionId, demographics);
		}

		public override float Multiplier()
		{
			float num = 1f;
			SimDescription simDescription = SimDescription.Find(mSimDescriptionId);
			if (simDescription != null)
			{
				Sim activeActor = Sim.ActiveActor;
				if (activeActor != null && Notifications.HasSignificantRelationship(activeActor.Household, simDescription))
				{
					num *= kMultiplierForKillingKnownSim;
				}
				if ((simDescription.GetMiniSimForProtection().ProtectionFlags & MiniSimDescription.ProtectionFlag.PartialFromPlayer) == MiniSimDescription.ProtectionFlag.PartialFromPlayer)
				{
					num *= kMultuplierForKillingProtectedSim;
				}
				AcademicCareer occupationAsAcademicCareer = simDescription.OccupationAsAcademicCareer;
				if (occupationAsAcademicCareer != null && occupationAsAcademicCareer.IsProfessor)
				{
					num *= kMultiplierForKillingAcademicCareerProfessor;
				}
			}
			return num;
		}

		public override void Execute()
		{
			SimDescription target = SimDescription.Find(mSimDescriptionId);
			// The random death style is used here; because the target is an elder, OldAge is among
			// the choices.
			KillSim.KillSimExecute(target);
		}

		/// <summary>
		/// Checks for elder age first, then applies the general CanKillSim rules.
		/// </summary>
		private static bool CanKillElderSim(SimDescription candidateSim)
		{
			if (candidateSim.Age == CASAgeGenderFlags.Elder)
			{
				return KillSim.CanKillSim(candidateSim);
			}
			return false;
		}

		private SimDescription SelectRandomTarget(StoryProgressionService.StoryActionCreationParams actionParams)
		{
			SimDescription result = SelectRandomSimDescription(CanKillElderSim, actionParams);
			return result;
		}

		public override string ToString()
		{
			SimDescription simDescription = SimDescription.Find(mSimDescriptionId);
			return base.ToString() + ": " + ((simDescription != null) ? simDescription.FullName : "???");
		}

		private class Factory : StoryActionFactory
		{
			/// <summary>
			/// This factory registers only when the current world is the downtown world.
			/// </summary>
			public override bool ShouldRegister => GameUtils.IsDowntownWorld();

			public override string[] GetActionKeys()
			{
				return new string[] { "Kill Elder Sim" };
			}

			public override StoryAction CreateAction(StoryProgressionService.StoryActionCreationParams actionParams, ActionTuning tuning)
			{
				return new KillElderSim(tuning, actionParams);
			}
		}
	}
	/// <summary>
	/// Turns a randomly chosen eligible Sim into a vampire. The same predicate is used both to
	/// select the Sim and to check it again in IsValid.
	/// </summary>
	internal class AddVampires : StoryAction
	{
		private ulong mSimDescriptionId;

		protected override bool IsMajorAction => true;

		public AddVampires(ActionTuning tuning, StoryProgressionService.StoryActionCreationParams actionParams)
			: base(tuning)
		{
			SimDescription simDescription = SelectRandomSimDescription(CanBecomeVampire, actionParams);
			if (simDescription != null)
			{
				mSimDescriptionId = simDescription.SimDescriptionId;
			}
		}

		public override bool IsValid()
		{
			if (mSimDescriptionId == 0L)
			{
				return false;
			}
			SimDescription candidateSim = SimDescription.Find(mSimDescriptionId);
			// CanBecomeVampire itself handles a null lookup, so a Sim that has disappeared makes
			// the action invalid.
			return CanBecomeVampire(candidateSim);
		}

		/// <summary>
		/// For each demographic, a fresh spec is copied from the Sim with the vampire flag set, and
		/// the Sim's entry is modified to match it.
		/// </summary>
		public override void UpdateDemographics(IEnumerable<Demographics.Demographic> demographics)
		{
			SimDescription simDescription = SimDescription.Find(mSimDescriptionId);
			foreach (Demographics.Demographic demographic in demographics)
			{
				SimUtils.SimCreationSpec simCreationSpec = SimUtils.SimCreationSpec.MakeFromSimDescription(simDescription);
				simCreationSpec.IsVampire = true;
				demographic.Modify(simDescription, simCreationSpec);
			}
		}

		/// <summary>
		/// Relies on the id still resolving to a Sim, which IsValid checks.
		/// </summary>
		public override void Execute()
		{
			SimDescription simDescription = SimDescription.Find(mSimDescriptionId);
			simDescription.OccultManager.AddOccultType(OccultTypes.Vampire, true, false, false);
		}

		/// <summary>
		/// A candidate must pass the occult's own eligibility check, have a home lot, and not
		/// belong to a special household.
		/// </summary>
		private static bool CanBecomeVampire(SimDescription candidateSim)
		{
			if (candidateSim != null && OccultVampire.CanBecomeVampire(candidateSim, true) && candidateSim.LotHome != null && !candidateSim.Household.IsSpecialHousehold)
			{
				return true;
			}
			return false;
		}

		public override string ToString()
		{
			SimDescription simDescription = SimDescription.Find(mSimDescriptionId);
			return base.ToString() + ": " + ((simDescription != null) ? simDescription.FullName : "???");
		}

		/// <summary>
		/// Maps the "Increase Vampire Population" key to a new AddVampires.
		/// </summary>
		private class Factory : StoryActionFactory
		{
			public override string[] GetActionKeys()
			{
				return new string[] { "Increase Vampire Population" };
			}

			public override StoryAction CreateAction(StoryProgressionService.StoryActionCreationParams actionParams, ActionTuning tuning)
			{
				return new AddVampires(tuning, actionParams);
			}
		}
	}
	/// <summary>
	/// Follows the same select, validate, project and convert pattern as AddVampires, with the
	/// mermaid occult type and eligibility check.
	/// </summary>
	internal class AddMermaids : StoryAction
	{
		private ulong mSimDescriptionId;

		protected override bool IsMajorAction => true;

		public AddMermaids(ActionTuning tuning, StoryProgressionService.StoryActionCreationParams actionParams)
			: base(tuning)
		{
			SimDescription simDescription = SelectRandomSimDescription(CanBecomeMermaid, actionParams);
			if (simDescription != null)
			{
				mSimDescriptionId = simDescription.SimDescriptionId;
			}
		}

		public override bool IsValid()
		{
			if (mSimDescriptionId == 0L)
			{
				return false;
			}
			SimDescription candidateSim = SimDescription.Find(mSimDescriptionId);
			return CanBecomeMermaid(candidateSim);
		}

		/// <summary>
		/// Each demographic gets its own copied spec with IsMermaid set.
		/// </summary>
		public override void UpdateDemographics(IEnumerable<Demographics.Demographic> demographics)
		{
			SimDescription simDescription = SimDescription.Find(mSimDescriptionId);
			foreach (Demographics.Demographic demographic in demographics)
			{
				SimUtils.SimCreationSpec simCreationSpec = SimUtils.SimCreationSpec.MakeFromSimDescription(simDescription);
				simCreationSpec.IsMermaid = true;
				demographic.Modify(simDescription, simCreationSpec);
			}
		}

		public override void Execute()
		{
			SimDescription simDescription = SimDescription.Find(mSimDescriptionId);
			simDescription.OccultManager.AddOccultType(OccultTypes.Mermaid, true, false, false);
		}

		/// <summary>
		/// Has the same home-lot and special-household requirements as the vampire predicate, but
		/// uses the mermaid eligibility check.
		/// </summary>
		private static bool CanBecomeMermaid(SimDescription candidateSim)
		{
			if (candidateSim != null && OccultMermaid.CanBecomeMermaid(candidateSim, true) && candidateSim.LotHome != null && !candidateSim.Household.IsSpecialHousehold)
			{
				return true;
			}
			return false;
		}

		public override string ToString()
		{
			SimDescription simDescription = SimDescription.Find(mSimDescriptionId);
			return base.ToString() + ": " + ((simDescription != null) ? simDescription.FullName : "???");
		}

		/// <summary>
		/// Maps the "Increase Mermaid Population" key to a new AddMermaids.
		/// </summary>
		private class Factory : StoryActionFactory
		{
			public override string[] GetActionKeys()
			{
				return new string[] { "Increase Mermaid Population" };
			}

			public override StoryAction CreateAction(StoryProgressionService.StoryActionCreationParams actionParams, ActionTuning tuning)
			{
				return new AddMermaids(tuning, actionParams);
			}
		}
	}
	/// <summary>
	/// Follows the same pattern as AddVampires for the fairy occult type: the Sim is selected and
	/// checked with CanBecomeFairy, and the fairy occult is added on execution.
	/// </summary>
	internal class AddFairies : StoryAction
	{
		private ulong mSimDescriptionId;

		protected override bool IsMajorAction => true;

		public AddFairies(ActionTuning tuning, StoryProgressionService.StoryActionCreationParams actionParams)
			: base(tuning)
		{
			SimDescription simDescription = SelectRandomSimDescription(CanBecomeFairy, actionParams);
			if (simDescription != null)
			{
				mSimDescriptionId = simDescription.SimDescriptionId;
			}
		}

		public override bool IsValid()
		{
			if (mSimDescriptionId == 0L)
			{
				return false;
			}
			SimDescription candidateSim = SimDescription.Find(mSimDescriptionId);
			return CanBecomeFairy(candidateSim);
		}

		/// <summary>
		/// Each demographic gets its own copied spec with IsFairy set.
		/// </summary>
		public override void UpdateDemographics(IEnumerable<Demographics.Demographic> demographics)
		{
			SimDescription simDescription = SimDescription.Find(mSimDescriptionId);
			foreach (Demographics.Demographic demographic in demographics)
			{
				SimUtils.SimCreationSpec simCreationSpec = SimUtils.SimCreationSpec.MakeFromSimDescription(simDescription);
				simCreationSpec.IsFairy = true;
				demographic.Modify(simDescription, simCreationSpec);
			}
		}

		public override void Execute()
		{
			SimDescription simDescription = SimDescription.Find(mSimDescriptionId);
			simDescription.OccultManager.AddOccultType(OccultTypes.Fairy, true, false, false);
		}

		/// <summary>
		/// Has the same home-lot and special-household requirements as the other occult predicates,
		/// but uses the fairy eligibility check.
		/// </summary>
		private static bool CanBecomeFairy(SimDescription candidateSim)
		{
			if (candidateSim != null && OccultFairy.CanBecomeFairy(candidateSim, true) && candidateSim.LotHome != null && !candidateSim.Household.IsSpecialHousehold)
			{
				return true;
			}
			return false;
		}

		public override string ToString()
		{
			SimDescription simDescription = SimDescription.Find(mSimDescriptionId);
			return base.ToString() + ": " + ((simDescription != null) ? simDescription.FullName : "???");
		}

		/// <summary>
		/// Maps the "Increase Fairy Population" key to a new AddFairies.
		/// </summary>
		private class Factory : StoryActionFactory
		{
			public override string[] GetActionKeys()
			{
				return new string[] { "Increase Fairy Population" };
			}

			public override StoryAction CreateAction(StoryProgressionService.StoryActionCreationParams actionParams, ActionTuning tuning)
			{
				return new AddFairies(tuning, actionParams);
			}
		}
	}
}
