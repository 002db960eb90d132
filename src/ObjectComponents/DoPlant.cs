/*
 * Plants one or more queued plantable objects into their soil spots, one after another, as a
 * single interaction. SetObjectsToPlant fills the queue and sets up a progress stage. RunCommon
 * then routes to each soil, turns the plantable into a Plant, plays the planting animation and
 * awards skill points and events. Queue entries are removed by the about-to-plant script event, or
 * directly when there is no state machine or routing fails. Cleanup releases whatever is still
 * queued and destroys the IK helper soil, so an interrupted run leaves no reserved objects or
 * ghosted soil behind.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Skills;
using Sims3.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Autonomy;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ObjectComponents
{
	public class DoPlant : Interaction<Sim, GameObject>, IRouteFromInventoryOrSelfWithoutCarrying
	{
		private sealed class Definition : InteractionDefinition<Sim, GameObject, DoPlant>
		{
			protected override string GetInteractionName(Sim actor, GameObject target, InteractionObjectPair iop)
			{
				bool isFemale = actor.IsFemale;
				if (target != null)
				{
					return Localization.LocalizeString(isFemale, "Gameplay/ObjectComponents/DoPlant:DoPlant", new object[]
					{
						target.GetLocalizedName()
					});
				}
				return Localization.LocalizeString(isFemale, "Gameplay/Abstracts/GameObject/PlantObject:InteractionName", new object[0]);
			}

			protected override bool Test(Sim a, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				return true;
			}
		}

		/// <summary>
		/// Working queue of plantable and soil pairs. The head entry is always the one being
		/// planted, and entries are removed only from index 0.
		/// </summary>
		private List<PlantObject.PlantableObjectData> mObjectsToPlant;

		public IGameObject CurrentTarget;

		public Soil CurrentSoil;

		public PlantInteractionType PlantInteractionType;

		public static readonly InteractionDefinition Singleton = new DoPlant.Definition();

		/// <summary>
		/// Soil handed out by Plant.GetStateMachine. It is destroyed after each plant and again in
		/// Cleanup in case the run is cut short.
		/// </summary>
		private Soil mDummyIk;

		/// <summary>
		/// Queue size at the moment SetObjectsToPlant was called. GetCompletionFraction uses it as
		/// the denominator.
		/// </summary>
		private int mTotalObjectsToPlant;

		/// <summary>
		/// Fired by the planting animation just before the seed goes in. It pops the finished entry
		/// and makes the soil visible again, which keeps the RunCommon loop moving.
		/// </summary>
		protected void ScriptHandlerOnSimAboutToPlant(StateMachineClient sender, IEvent evt)
		{
			this.mObjectsToPlant.RemoveAt(0);
			this.CurrentSoil.UnGhost();
		}

		/// <summary>
		/// Each entry still queued here was never planted. CleanupPlantInstances either releases
		/// its plant and soil or gives the plantable back and destroys the soil.
		/// </summary>
		public override void Cleanup()
		{
			if (this.mObjectsToPlant != null)
			{
				while (this.mObjectsToPlant.Count > 0)
				{
					DoPlant.CleanupPlantInstances(this.mObjectsToPlant[0], this.Actor, this.PlantInteractionType);
					this.mObjectsToPlant.RemoveAt(0);
				}
			}
			if (this.mDummyIk != null)
			{
				this.mDummyIk.Destroy();
				this.mDummyIk = null;
			}
			base.Cleanup();
		}

		/// <summary>
		/// Progress is the share of entries already removed. For example, with 4 queued and 1 left,
		/// (4 - 1) / 4 = 0.75.
		/// </summary>
		private float GetCompletionFraction(InteractionInstance instance)
		{
			if (this.mObjectsToPlant == null)
			{
				return 0f;
			}
			float num = (float)this.mTotalObjectsToPlant;
			return (num - (float)this.mObjectsToPlant.Count) / num;
		}

		public override void ConfigureInteraction()
		{
			base.ConfigureInteraction();
			// A progress stage is added only when more than one object is queued. This also means
			// GetCompletionFraction never divides by a total of zero or one.
			if (this.mTotalObjectsToPlant <= 1)
			{
				return;
			}
			SimpleStage item = new SimpleStage(base.GetInteractionName(), 10f, new SimpleStage.CompletionTest(this.GetCompletionFraction), false, false, true);
			base.Stages = new List<Stage>(new Stage[]
			{
				item
			});
		}

		protected override bool Run()
		{
			return this.RunCommon();
		}

		protected override bool RunFromInventory()
		{
			return this.RunCommon();
		}

		/// <summary>
		/// Returns false only when nothing was queued. The loop ends only once every entry has been
		/// removed, by the about-to-plant script event, the no-state-machine branch or the
		/// failed-route branch.
		/// </summary>
		protected bool RunCommon()
		{
			if (this.mObjectsToPlant == null || this.mObjectsToPlant.Count == 0)
			{
				return false;
			}
			while (this.mObjectsToPlant.Count > 0)
			{
				PlantObject.PlantableObjectData plantableObjectData = this.mObjectsToPlant[0];
				this.CurrentTarget = plantableObjectData.PlantableObject;
				this.CurrentSoil = plantableObjectData.Soil;
				if (Plant.DoPlantRoute(this.Actor, this.CurrentSoil))
				{
					// The plantable is released, and taken out of the inventory where that
					// applies, before the plant is created from it.
					this.UnreservePlantablePlantingSucceeded();
					Plant plant = Plant.CreatePlantFromSeed(this.CurrentTarget, this.CurrentSoil, this.Actor);
					Collecting collecting = this.Actor.SkillManager.GetSkill<Collecting>(SkillNames.Collecting);
					if (collecting != null && collecting.IsMushroomCollector())
					{
						plant.mIsMushroomCollector = true;
					}
					plant.UpdateHealth();
					plant.AddToUseList(this.Actor);
					plant.PlantedByGreenThumbSim = this.Actor.TraitManager.HasElement(TraitNames.GreenThumb);
					Soil dummyIk;
					this.mCurrentStateMachine = plant.GetStateMachine(this.Actor, out dummyIk);
					this.mDummyIk = dummyIk;
					base.BeginCommodityUpdates();
					// AddElement adds the Gardening skill if the sim lacks it, so skill is used
					// below without a null check.
					Gardening skill = (this.Actor.SkillManager.AddElement(SkillNames.Gardening) as Gardening);
					if (this.mCurrentStateMachine != null)
					{
						// This one-shot handler is what removes the current entry from the queue
						// on success. If the state machine is null, no event fires and the entry
						// is removed in the else branch below instead.
						base.AddOneShotScriptEventHandler(501u, new SacsEventHandler(this.ScriptHandlerOnSimAboutToPlant));
						this.mCurrentStateMachine.RequestState("x", "Plant");
						this.Actor.BuffManager.AddElement(BuffNames.ReplenishingTheEarth, Origin.FromGardening, ProductVersion.EP3, TraitNames.EnvironmentallyConscious);
						skill.Planted(plant);
					}
					// The exit state is requested only when the Plant state was played. Otherwise
					// the entry is popped here, because no script event will do it.
					if (this.mCurrentStateMachine != null)
					{
						this.mCurrentStateMachine.RequestState("x", "Exit Standing");
					}
					else
					{
						this.mObjectsToPlant.RemoveAt(0);
						if (this.CurrentSoil.IsGhosted())
						{
							this.CurrentSoil.UnGhost();
						}
					}
					base.EndCommodityUpdates(true);
					plant.RemoveFromUseList(this.Actor);
					this.CurrentSoil.RemoveFromUseList(this.Actor);
					int skillDifficulty = plant.PlantDef.GetSkillDifficulty();
					// Points are given only while the sim's level is at or below the plant's
					// difficulty. For example, difficulty 3 pays at levels 0 to 3 but not at level
					// 4.
					if (skill.SkillLevel <= skillDifficulty)
					{
						skill.AddPoints(plant.PlantDef.SkillPointsPlant);
					}
					if (this.Actor.HasTrait(TraitNames.GreenThumb))
					{
						TraitTipsManager.ShowTraitTip(13271263770231522128ul, this.Actor, TraitTipsManager.TraitTipCounterIndex.GreenThumb, TraitTipsManager.kGreenThumbCountOfPlantsPlanted);
					}
					if (this.mDummyIk != null)
					{
						this.mDummyIk.Destroy();
						this.mDummyIk = null;
					}
					EventTracker.SendEvent(EventTypeId.kGardened, this.Actor);
					if (PlantHelper.IsSeed(this.CurrentTarget))
					{
						EventTracker.SendEvent(EventTypeId.kEventSeedPlanted, this.Actor, this.CurrentTarget);
					}
					EventTracker.SendEvent(EventTypeId.kPlantedObject, this.Actor, plant);
				}
				else
				{
					// Routing to this soil failed, so the entry is undone and dropped, and the
					// loop goes on with the next one.
					DoPlant.CleanupPlantInstances(plantableObjectData, this.Actor, this.PlantInteractionType);
					this.mObjectsToPlant.RemoveAt(0);
				}
			}
			return true;
		}

		public void SetObjectsToPlant(List<PlantObject.PlantableObjectData> objectsToPlant)
		{
			// The caller's list is copied, so removing entries during planting does not change it.
			// ConfigureInteraction is called again so the stage matches the new count.
			this.mObjectsToPlant = new List<PlantObject.PlantableObjectData>(objectsToPlant);
			this.mTotalObjectsToPlant = this.mObjectsToPlant.Count;
			this.ConfigureInteraction();
		}

		/// <summary>
		/// If the soil already holds a plant, only the use lists and the ghost state are released
		/// and the method returns. Otherwise the plantable's reservation is released as a failed
		/// planting and the empty soil is destroyed.
		/// </summary>
		public static void CleanupPlantInstances(PlantObject.PlantableObjectData data, Sim sim, PlantInteractionType plantInteractionType)
		{
			if (data.Soil != null)
			{
				Plant plant = data.Soil.GetContainedObject(Soil.ContainmentSlots.Plant) as Plant;
				if (plant != null)
				{
					plant.RemoveFromUseList(sim);
					data.Soil.RemoveFromUseList(sim);
					if (data.Soil.IsGhosted())
					{
						data.Soil.UnGhost();
					}
					return;
				}
			}
			if (data.PlantableObject != null)
			{
				PlantObject.UnreservePlantablePlantingFailed(data.PlantableObject, sim, plantInteractionType);
			}
			if (data.Soil != null)
			{
				data.Soil.Destroy();
			}
		}

		private void UnreservePlantablePlantingSucceeded()
		{
			this.CurrentTarget.RemoveFromUseList(this.Actor);
			// Only plantables taken from an inventory are removed from it. Other planting types
			// just drop the reservation.
			if (this.PlantInteractionType == PlantInteractionType.FromInventory || this.PlantInteractionType == PlantInteractionType.FromInventoryPlantMany)
			{
				this.Actor.Inventory.SetNotInUse(this.CurrentTarget);
				this.Actor.Inventory.TryToRemove(this.CurrentTarget);
			}
		}
	}
}
