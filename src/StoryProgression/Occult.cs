/*
 * Story actions that change occult populations: two add an occult type to a randomly chosen
 * eligible sim, and five remove one from a sim that already holds it. Each action keeps only a sim
 * description id, chosen in its constructor. Later calls look the sim up again by that id. IsValid
 * gates the action, UpdateDemographics reports the projected change to every demographic passed
 * in, and Execute applies it. Each nested Factory maps one population key string to its action's
 * constructor.
 */
using System.Collections.Generic;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.UI.Hud;
using Sims3.SimIFace;

namespace Sims3.Gameplay.StoryProgression
{
	/// <summary>
	/// Gives the witch occult type to one randomly chosen sim who passes CanBecomeWitch.
	/// </summary>
	class AddWitches : StoryAction
	{
		/// <summary>
		/// Stays 0 when no candidate was found, and IsValid treats 0 as "nothing to do". Storing
		/// the id rather than the SimDescription means each later step sees the sim as it is now,
		/// or null if Find no longer returns it.
		/// </summary>
		ulong mSimDescriptionId;
		protected override bool IsMajorAction { get { return true; } }

		public AddWitches(ActionTuning tuning, StoryProgressionService.StoryActionCreationParams actionParams)
			: base(tuning)
		{
			// CanBecomeWitch is handed in as the filter for the random pick. If no sim passes, the
			// result is null and the id keeps its default of 0.
			SimDescription sim = SelectRandomSimDescription(CanBecomeWitch, actionParams);
			if (sim != null)
			{
				mSimDescriptionId = sim.SimDescriptionId;
			}
		}

		public override bool IsValid()
		{
			if (mSimDescriptionId == 0)
			{
				return false;
			}

			// Eligibility is tested again with the same predicate as at construction, because the
			// sim may have changed since then. A null from Find is handled inside CanBecomeWitch.
			SimDescription sim = SimDescription.Find(mSimDescriptionId);
			return CanBecomeWitch(sim);
		}

		public override void UpdateDemographics(IEnumerable<Demographics.Demographic> demographics)
		{
			SimDescription sim = SimDescription.Find(mSimDescriptionId);
			foreach (Demographics.Demographic demo in demographics)
			{
				// The spec is rebuilt from the sim's current state on every pass. Only the witch
				// flag is set, so each demographic receives the sim together with the projected
				// witch version.
				SimUtils.SimCreationSpec spec = SimUtils.SimCreationSpec.MakeFromSimDescription(sim);
				spec.IsWitch = true;
				demo.Modify(sim, spec);
			}
		}

		public override void Execute()
		{
			SimDescription sim = SimDescription.Find(mSimDescriptionId);
			// Find's result is not null-checked here, so Execute must only run after IsValid has
			// returned true.
			sim.OccultManager.AddOccultType(OccultTypes.Witch, true, false, false);
		}

		/// <summary>
		/// True only when the sim is non-null, OccultWitch.CanBecomeWitch accepts it, it has a home
		/// lot, and its household is not special. For example, a sim with no LotHome returns false
		/// even if OccultWitch allows it.
		/// </summary>
		static bool CanBecomeWitch(SimDescription candidateSim)
		{
			if (candidateSim != null && OccultWitch.CanBecomeWitch(candidateSim, true))
			{ 
				if ((candidateSim.LotHome != null) && !candidateSim.Household.IsSpecialHousehold)
				{
					return true;
				}
			}

			return false;
		}

		public override string ToString()
		{
			SimDescription sim = SimDescription.Find(mSimDescriptionId);
			// Falls back to "???" so that ToString does not throw when the sim can no longer be
			// found.
			return base.ToString() + ": " + (sim != null ? sim.FullName : "???");
		}

		/// <summary>
		/// Answers the key "Increase Witch Population" with a new AddWitches, passing tuning and
		/// params straight through.
		/// </summary>
		class Factory : StoryActionFactory
		{
			public override string[] GetActionKeys()
			{
				return new string[] { "Increase Witch Population" };
			}

			public override StoryAction CreateAction(StoryProgressionService.StoryActionCreationParams actionParams, ActionTuning tuning)
			{
				return new AddWitches(tuning, actionParams);
			}
		}
	}

	/// <summary>
	/// Gives the werewolf occult type to one randomly chosen sim who passes CanBecomeWerewolf,
	/// following the same steps as AddWitches.
	/// </summary>
	class AddWerewolves : StoryAction
	{
		ulong mSimDescriptionId;
		protected override bool IsMajorAction { get { return true; } }

		public AddWerewolves(ActionTuning tuning, StoryProgressionService.StoryActionCreationParams actionParams)
			: base(tuning)
		{
			// A null pick leaves the id at 0, which makes IsValid return false.
			SimDescription sim = SelectRandomSimDescription(CanBecomeWerewolf, actionParams);
			if (sim != null)
			{
				mSimDescriptionId = sim.SimDescriptionId;
			}
		}

		public override bool IsValid()
		{
			if (mSimDescriptionId == 0)
			{
				return false;
			}

			SimDescription sim = SimDescription.Find(mSimDescriptionId);
			// Eligibility is re-run at validation time, so a sim who has become a werewolf or lost
			// their home lot since construction is rejected.
			return CanBecomeWerewolf(sim);
		}

		public override void UpdateDemographics(IEnumerable<Demographics.Demographic> demographics)
		{
			SimDescription sim = SimDescription.Find(mSimDescriptionId);
			foreach (Demographics.Demographic demo in demographics)
			{
				SimUtils.SimCreationSpec spec = SimUtils.SimCreationSpec.MakeFromSimDescription(sim);
				// Only the werewolf flag differs between the sim and the spec sent to each
				// demographic.
				spec.IsWerewolf = true;
				demo.Modify(sim, spec);
			}
		}

		public override void Execute()
		{
			SimDescription sim = SimDescription.Find(mSimDescriptionId);
			// Like the witch case, this relies on IsValid having confirmed that Find returns the
			// sim.
			sim.OccultManager.AddOccultType(OccultTypes.Werewolf, true, false, false);
		}

		/// <summary>
		/// Applies the same home-lot and non-special-household conditions as CanBecomeWitch, after
		/// OccultWerewolf.CanBecomeWerewolf accepts the sim.
		/// </summary>
		static bool CanBecomeWerewolf(SimDescription candidateSim)
		{
			if (candidateSim != null && OccultWerewolf.CanBecomeWerewolf(candidateSim, true))
			{ 
				if ((candidateSim.LotHome != null) && !candidateSim.Household.IsSpecialHousehold)
				{
					return true;
				}
			}

			return false;
		}

		public override string ToString()
		{
			SimDescription sim = SimDescription.Find(mSimDescriptionId);
			return base.ToString() + ": " + (sim != null ? sim.FullName : "???");
		}

		/// <summary>
		/// Maps "Increase Werewolf Population" to a new AddWerewolves.
		/// </summary>
		class Factory : StoryActionFactory
		{
			public override string[] GetActionKeys()
			{
				return new string[] { "Increase Werewolf Population" };
			}

			public override StoryAction CreateAction(StoryProgressionService.StoryActionCreationParams actionParams, ActionTuning tuning)
			{
				return new AddWerewolves(tuning, actionParams);
			}
		}
	}

	/// <summary>
	/// Removes the vampire occult type from one sim found by FindOccultSimDescription.
	/// </summary>
	class RemoveVampires : StoryAction
	{
		ulong mSimDescriptionId;

		protected override bool IsMajorAction { get { return true; } }

		public RemoveVampires(ActionTuning tuning, StoryProgressionService.StoryActionCreationParams actionParams)
			: base(tuning)
		{
			// The search is made for OccultTypes.Vampire with null as its first argument. If
			// nothing is found, the id stays 0.
			SimDescription sim = FindOccultSimDescription(null, actionParams, OccultTypes.Vampire);
			if(sim != null) 
			{
				mSimDescriptionId = sim.SimDescriptionId;
			}
		}

		/// <summary>
		/// The id must be nonzero and the sim is looked up again, since Execute
		/// relies on Find still returning it.
		/// </summary>
		public override bool IsValid()
		{
			if (mSimDescriptionId == 0)
			{
				return false;
			}

			// Unlike the Add actions, no eligibility predicate is run here; the sim only has to be
			// found.
			return SimDescription.Find(mSimDescriptionId) != null;
		}

		public override void UpdateDemographics(IEnumerable<Demographics.Demographic> demographics)
		{
			SimDescription sim = SimDescription.Find(mSimDescriptionId);
			foreach (Demographics.Demographic demo in demographics)
			{
				// The spec is passed to Modify exactly as built from the sim, with no flag
				// changed.
				SimUtils.SimCreationSpec spec = SimUtils.SimCreationSpec.MakeFromSimDescription(sim);
				demo.Modify(sim, spec);
			}
		}

		public override void Execute()
		{
			SimDescription sim = SimDescription.Find(mSimDescriptionId);
			// Find's result is used without a null check, which is why IsValid must pass first.
			sim.OccultManager.RemoveOccultType(OccultTypes.Vampire);
		}

		public override string ToString()
		{
			SimDescription sim = SimDescription.Find(mSimDescriptionId);
			return base.ToString() + ": " + (sim != null ? sim.FullName : "???");
		}

		/// <summary>
		/// Maps "Decrease Vampire Population" to a new RemoveVampires.
		/// </summary>
		class Factory : StoryActionFactory
		{
			public override string[] GetActionKeys()
			{
				return new string[] { "Decrease Vampire Population" };
			}

			public override StoryAction CreateAction(StoryProgressionService.StoryActionCreationParams actionParams, ActionTuning tuning)
			{
				return new RemoveVampires(tuning, actionParams);
			}
		}
	}

	/// <summary>
	/// Removes the mermaid occult type, following the same steps as RemoveVampires.
	/// </summary>
	class RemoveMermaids : StoryAction
	{
		ulong mSimDescriptionId;

		protected override bool IsMajorAction { get { return true; } }

		public RemoveMermaids(ActionTuning tuning, StoryProgressionService.StoryActionCreationParams actionParams)
			: base(tuning)
		{
			// The candidate comes from the same search as the other Remove actions, made for
			// OccultTypes.Mermaid.
			SimDescription sim = FindOccultSimDescription(null, actionParams, OccultTypes.Mermaid);
			if(sim != null) 
			{
				mSimDescriptionId = sim.SimDescriptionId;
			}
		}

		/// <summary>
		/// A nonzero id is required, and the sim must still be found before Execute.
		/// </summary>
		public override bool IsValid()
		{
			if (mSimDescriptionId == 0)
			{
				return false;
			}

			return SimDescription.Find(mSimDescriptionId) != null;
		}

		public override void UpdateDemographics(IEnumerable<Demographics.Demographic> demographics)
		{
			SimDescription sim = SimDescription.Find(mSimDescriptionId);
			foreach (Demographics.Demographic demo in demographics)
			{
				SimUtils.SimCreationSpec spec = SimUtils.SimCreationSpec.MakeFromSimDescription(sim);
				// As in RemoveVampires, the spec is an unmodified copy of the sim's state.
				demo.Modify(sim, spec);
			}
		}

		public override void Execute()
		{
			SimDescription sim = SimDescription.Find(mSimDescriptionId);
			// This must run only after IsValid, because a null from Find is not handled.
			sim.OccultManager.RemoveOccultType(OccultTypes.Mermaid);
		}

		public override string ToString()
		{
			SimDescription sim = SimDescription.Find(mSimDescriptionId);
			return base.ToString() + ": " + (sim != null ? sim.FullName : "???");
		}

		/// <summary>
		/// Maps "Decrease Mermaid Population" to a new RemoveMermaids.
		/// </summary>
		class Factory : StoryActionFactory
		{
			public override string[] GetActionKeys()
			{
				return new string[] { "Decrease Mermaid Population" };
			}

			public override StoryAction CreateAction(StoryProgressionService.StoryActionCreationParams actionParams, ActionTuning tuning)
			{
				return new RemoveMermaids(tuning, actionParams);
			}
		}
	}

	/// <summary>
	/// Removes the fairy occult type, following the same steps as RemoveVampires.
	/// </summary>
	class RemoveFairies : StoryAction
	{
		ulong mSimDescriptionId;

		protected override bool IsMajorAction { get { return true; } }

		public RemoveFairies(ActionTuning tuning, StoryProgressionService.StoryActionCreationParams actionParams)
			: base(tuning)
		{
			// The search is made for OccultTypes.Fairy. A null result leaves the id at 0.
			SimDescription sim = FindOccultSimDescription(null, actionParams, OccultTypes.Fairy);
			if(sim != null) 
			{
				mSimDescriptionId = sim.SimDescriptionId;
			}
		}

		/// <summary>
		/// A nonzero id is required, and the sim must still be found before Execute.
		/// </summary>
		public override bool IsValid()
		{
			if (mSimDescriptionId == 0)
			{
				return false;
			}

			return SimDescription.Find(mSimDescriptionId) != null;
		}

		public override void UpdateDemographics(IEnumerable<Demographics.Demographic> demographics)
		{
			SimDescription sim = SimDescription.Find(mSimDescriptionId);
			foreach (Demographics.Demographic demo in demographics)
			{
				SimUtils.SimCreationSpec spec = SimUtils.SimCreationSpec.MakeFromSimDescription(sim);
				demo.Modify(sim, spec);
			}
		}

		public override void Execute()
		{
			SimDescription sim = SimDescription.Find(mSimDescriptionId);
			// Relies on IsValid having confirmed that the sim still exists.
			sim.OccultManager.RemoveOccultType(OccultTypes.Fairy);
		}

		public override string ToString()
		{
			SimDescription sim = SimDescription.Find(mSimDescriptionId);
			return base.ToString() + ": " + (sim != null ? sim.FullName : "???");
		}

		/// <summary>
		/// Maps "Decrease Fairy Population" to a new RemoveFairies.
		/// </summary>
		class Factory : StoryActionFactory
		{
			public override string[] GetActionKeys()
			{
				return new string[] { "Decrease Fairy Population" };
			}

			public override StoryAction CreateAction(StoryProgressionService.StoryActionCreationParams actionParams, ActionTuning tuning)
			{
				return new RemoveFairies(tuning, actionParams);
			}
		}
	}

	/// <summary>
	/// Removes the witch occult type, the counterpart of AddWitches.
	/// </summary>
	class RemoveWitches : StoryAction
	{
		ulong mSimDescriptionId;

		protected override bool IsMajorAction { get { return true; } }

		public RemoveWitches(ActionTuning tuning, StoryProgressionService.StoryActionCreationParams actionParams)
			: base(tuning)
		{
			// Unlike AddWitches, the candidate comes from the occult search and not from
			// CanBecomeWitch, so no home-lot or household check is made.
			SimDescription sim = FindOccultSimDescription(null, actionParams, OccultTypes.Witch);
			if(sim != null) 
			{
				mSimDescriptionId = sim.SimDescriptionId;
			}
		}

		/// <summary>
		/// A nonzero id is required, and the sim must still be found before Execute.
		/// </summary>
		public override bool IsValid()
		{
			if (mSimDescriptionId == 0)
			{
				return false;
			}

			return SimDescription.Find(mSimDescriptionId) != null;
		}

		public override void UpdateDemographics(IEnumerable<Demographics.Demographic> demographics)
		{
			SimDescription sim = SimDescription.Find(mSimDescriptionId);
			foreach (Demographics.Demographic demo in demographics)
			{
				SimUtils.SimCreationSpec spec = SimUtils.SimCreationSpec.MakeFromSimDescription(sim);
				demo.Modify(sim, spec);
			}
		}

		public override void Execute()
		{
			SimDescription sim = SimDescription.Find(mSimDescriptionId);
			// Assumes IsValid has passed, so that Find returns a sim.
			sim.OccultManager.RemoveOccultType(OccultTypes.Witch);
		}

		public override string ToString()
		{
			SimDescription sim = SimDescription.Find(mSimDescriptionId);
			return base.ToString() + ": " + (sim != null ? sim.FullName : "???");
		}

		/// <summary>
		/// Maps "Decrease Witch Population" to a new RemoveWitches.
		/// </summary>
		class Factory : StoryActionFactory
		{
			public override string[] GetActionKeys()
			{
				return new string[] { "Decrease Witch Population" };
			}

			public override StoryAction CreateAction(StoryProgressionService.StoryActionCreationParams actionParams, ActionTuning tuning)
			{
				return new RemoveWitches(tuning, actionParams);
			}
		}
	}

	/// <summary>
	/// Removes the werewolf occult type, the counterpart of AddWerewolves.
	/// </summary>
	class RemoveWerewolves : StoryAction
	{
		ulong mSimDescriptionId;

		protected override bool IsMajorAction { get { return true; } }

		public RemoveWerewolves(ActionTuning tuning, StoryProgressionService.StoryActionCreationParams actionParams)
			: base(tuning)
		{
			// The search is made for OccultTypes.Werewolf. A null result leaves the id at 0, so
			// IsValid fails.
			SimDescription sim = FindOccultSimDescription(null, actionParams, OccultTypes.Werewolf);
			if(sim != null) 
			{
				mSimDescriptionId = sim.SimDescriptionId;
			}
		}

		/// <summary>
		/// A nonzero id is required, and the sim must still be found before Execute.
		/// </summary>
		public override bool IsValid()
		{
			if (mSimDescriptionId == 0)
			{
				return false;
			}

			return SimDescription.Find(mSimDescriptionId) != null;
		}

		public override void UpdateDemographics(IEnumerable<Demographics.Demographic> demographics)
		{
			SimDescription sim = SimDescription.Find(mSimDescriptionId);
			foreach (Demographics.Demographic demo in demographics)
			{
				SimUtils.SimCreationSpec spec = SimUtils.SimCreationSpec.MakeFromSimDescription(sim);
				demo.Modify(sim, spec);
			}
		}

		public override void Execute()
		{
			SimDescription sim = SimDescription.Find(mSimDescriptionId);
			// Find's result is not null-checked here, so IsValid must have returned true first.
			sim.OccultManager.RemoveOccultType(OccultTypes.Werewolf);
		}

		public override string ToString()
		{
			SimDescription sim = SimDescription.Find(mSimDescriptionId);
			return base.ToString() + ": " + (sim != null ? sim.FullName : "???");
		}

		/// <summary>
		/// Maps "Decrease Werewolf Population" to a new RemoveWerewolves.
		/// </summary>
		class Factory : StoryActionFactory
		{
			public override string[] GetActionKeys()
			{
				return new string[] { "Decrease Werewolf Population" };
			}

			public override StoryAction CreateAction(StoryProgressionService.StoryActionCreationParams actionParams, ActionTuning tuning)
			{
				return new RemoveWerewolves(tuning, actionParams);
			}
		}
	}
}
