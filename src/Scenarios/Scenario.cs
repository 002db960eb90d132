/*
 * Picks and starts a move-in scenario for a lot. TriggerScenario first rolls kChanceOfScenario,
 * then maps the lot id modulo kScenariosCount to a Scenarios value and builds the matching
 * subclass. Trigger shows that subclass's offer text, and on acceptance pays RefundValue, stores
 * the scenario on the lot, then calls PopulateLot, PlaceReward and Begin in that order. Subclasses
 * supply the refund, text, lot contents and service situation, and SetupSituation flags the
 * service and sim before asking the subclass for its situation. A debug interaction offers one
 * entry per Scenarios value and triggers the chosen one on the selected sim's home lot.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Services;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.Scenarios
{
	[Persistable]
	public abstract class Scenario
	{
		#region Tunables
		const int kScenariosCount = 5;

		[Tunable, TunableComment(
			"Range:  0 - 1  " +
			"Description:  Chance a scenario triggers on a lot.")]
		static float kChanceOfScenario = .5f;
		[Tunable, TunableComment(
			"Range:  ???  " +
			"Description:  Minutes to delay the scenario NPC from arriving.")]
		public static int kMinutesToDelayScenarioService = 60;

		#endregion

		protected Lot mLot;

		#region Subclass Override

		protected abstract int RefundValue { get; }

		protected abstract string[] GetOfferText();

		protected abstract void PopulateLot();

		public abstract void PlaceReward();

		protected abstract void Begin();

		protected abstract ServiceSituation GetSituation(Service service, Sim sim);

		#endregion

		#region triggering/startup

		public static void TriggerScenario(Lot lot)
		{
			if (RandomUtil.RandomChance01(kChanceOfScenario))
			{
				ulong lotId = lot.LotId;
				// The choice depends only on the lot id, so a given lot always gets the same
				// scenario. For example, lot id 12 gives 12 % 5 = 2, which is cast to the
				// Scenarios member with value 2.
				ulong num = lotId % kScenariosCount;
				Scenarios name = (Scenarios)((int)num);
				TriggerScenario(lot, name);
			}
		}

		static void TriggerScenario(Lot lot, Scenarios name)
		{
			Scenario scenario;
			switch (name)
			{
				case Scenarios.BurialGround:
					scenario = new BurialGround(lot);
					break;
				case Scenarios.FireDamage:
					scenario = new FireDamage(lot);
					break;
				case Scenarios.Flooding:
					scenario = new Flooding(lot);
					break;
				case Scenarios.InsectSwarms:
					scenario = new InsectSwarms(lot);
					break;
				case Scenarios.Rodents:
					scenario = new Rodents(lot);
					break;
				// Any value without a case here returns without building or offering a scenario.
				default:
					return;
			}
			scenario.Trigger(lot);
		}

		void Trigger(Lot lot)
		{
			string[] offerText = GetOfferText();
			// Show OfferDialog with 'Accept'/'Decline' choices

			bool accepted = !TwoButtonDialog.Show(offerText[0], offerText[1], offerText[2]);

			if (accepted) 
			{
				PlumbBob.SelectedActor.ModifyFunds(RefundValue);
				lot.MoveInScenario = this;
				PopulateLot();
				PlaceReward();
				Audio.StartSound("sting_movein_scenario");
				Begin();
			}
		}

		protected Scenario()
		{
		}

		public Scenario(Lot lot)
		{
			mLot = lot;
		}

		#endregion

		#region service stuff
		public ServiceSituation SetupSituation(Service service, Sim sim)
		{
			// Move in services are very similar to repo:
			service.IsMoveInService = true;
			// And scenario NPCs can't be fired
			sim.CanBeFired = false;
			return GetSituation(service, sim);
		}

		protected bool PlaceInDecorativeSlot(IGameObject obj)
		{
			bool placed = false;
			// Each pass draws a new weighted random decorative slot on mLot and tries to parent
			// obj to it. The method returns false only when no slot owner is found.
			while (!placed)
			{
				Slot slot;
				GameObject slotOwner = GlobalFunctions.GetWeightedRandomDecorativeSlot(obj, mLot, out slot, null);
				if (slotOwner == null)
				{
					return false;
				}
				placed = obj.ParentToSlot(slotOwner, slot);
			}
			return true;
		}

		#endregion

		/// <summary>
		/// Start scenario on the selected sim's home lot.
		/// </summary>
		public class StartScenario : ImmediateInteraction<Sim, Terrain>
		{
			[DoesntRequireTuning]
			sealed class Definition : ImmediateInteractionDefinition<Sim, Terrain, StartScenario>
			{
				public Scenarios mScenario;
				string[] mPath = { "Start Scenario" };

				protected override string GetInteractionName(Sim a, Terrain target, InteractionObjectPair interaction)
				{
					return mScenario.ToString();
				}

				protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}

				/// <summary>
				/// The single registered definition expands into one Definition per Scenarios
				/// value, each holding its own mScenario and all sharing the "Start Scenario" menu
				/// path.
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Terrain target, List<InteractionObjectPair> results)
				{
					// Add interaction for each enum.
					foreach (object value in Enum.GetValues(typeof(Scenarios)))
					{
						Definition definition = new Definition();
						definition.mScenario = (Scenarios)value;
						results.Add(new InteractionObjectPair(definition, target));
					}
				}

				public override string[] GetPath(bool isFemale)
				{
					return mPath;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				// The running definition is one of the per-value copies built in AddInteractions,
				// so mScenario holds the entry the player picked.
				Definition definition = InteractionDefinition as Definition;
				Scenario.TriggerScenario(PlumbBob.SelectedActor.LotHome, definition.mScenario);
				return true;
			}
		}
	}
}
