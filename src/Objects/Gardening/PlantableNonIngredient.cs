/*
 * Implements harvestable, plantable objects that are not cooking ingredients, each created out of
 * world from a PlantableNonIngredientData entry carried by PlantableInitParameters. OnCreation
 * reads those parameters to store the data and its key and to attach a PlantableComponent. OnLoad
 * looks the data up again from the static key map, and OnStartup adds components and interactions,
 * including Eat for edible entries. The nested Eat interaction picks the object up and plays the
 * shared EatIngredient animation through EatNonIngredientInHand, then destroys the object.
 * Quality, cost, tooltip, stacking and treasure state come from the plantable component and two
 * flags that are written on export and read on import.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using static Sims3.Gameplay.Objects.Alchemy.MagicWand;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.UI;

namespace Sims3.Gameplay.Objects.Gardening
{
	/// <summary>
	/// Carries the data entry, quality, seed flag and player disclosure from Create to OnCreation,
	/// which fetches this object through Simulator.GetObjectInitParameters.
	/// </summary>
	public class PlantableInitParameters : Simulator.ObjectInitParameters
	{
		private PlantableInitParameters()
		{
		}
		public PlantableInitParameters(PlantableNonIngredientData data, Quality quality, bool isSeed, PlayerDisclosure playerKnowledgeOfPlantableType)
		{
			PlantableNonIngredientData = data;
			Quality = quality;
			IsSeed = isSeed;
			PlayerKnowledgeOfPlantableType = playerKnowledgeOfPlantableType;
		}
		/// <summary>
		/// Variant that also passes placement (group, position, level, facing, hidden flags) to the
		/// base init parameters.
		/// </summary>
		public PlantableInitParameters(ulong createGroupId, Vector3 createAtPostion, int level, Vector3 createFacing, HiddenFlags hiddenFlags, PlantableNonIngredientData data, Quality quality, bool isSeed, PlayerDisclosure playerKnowledgeOfPlantableType) : base(createGroupId, createAtPostion, level, createFacing, hiddenFlags)
		{
			PlantableNonIngredientData = data;
			Quality = quality;
			IsSeed = isSeed;
			PlayerKnowledgeOfPlantableType = playerKnowledgeOfPlantableType;
		}
		
		#region Variables
		public PlantableNonIngredientData PlantableNonIngredientData;
		public Quality Quality;
		public bool IsSeed;
		public PlayerDisclosure PlayerKnowledgeOfPlantableType;
		#endregion
	}
	
	/// <summary>
	/// Subclasses supply GetFootprintHash and may override IsQualityHardCoded and the pre- and
	/// post-eat hooks.
	/// </summary>
	public abstract class PlantableNonIngredient : GameObject, ICarryable, IHarvestable, ITreasureSpawnableObject, IDataDrivenObject, IPlaySpecialAcquisitionBehavior
	{
		#region Eat
		/// <summary>
		/// Eats the object from the world or from the Sim's inventory, then destroys it.
		/// </summary>
		private sealed class Eat : Interaction<Sim, PlantableNonIngredient>
		{
			private const string sLocalizationKey = "Gameplay/Objects/FoodObjects/Eat";
			
			public static readonly InteractionDefinition Singleton = new Definition();
	
			private static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString("Gameplay/Objects/FoodObjects/Eat:" + name, parameters);
			}
	
			public static string EatLocalizedText
			{
				get
				{
					return LocalizeString("Eat", new object[0]);
				}
			}
	
			private static bool IsSitting(IActor actor)
			{
				return actor.Posture.Satisfies(CommodityKind.Sitting, actor);
			}
	
			protected override bool Run()
			{
				return RunInternal(false);
			}
	
			/// <summary>
			/// When bFromInventory is true, the object is taken from the actor's inventory rather
			/// than from the world.
			/// </summary>
			private bool RunInternal(bool bFromInventory)
			{
				bool wasSittingBeforeEating = IsSitting(Actor);
				if(!EatNonIngredientTest(Target, Actor, Autonomous))
				{
					return false;
				}
				// A seated Sim eating from inventory takes the object straight into the right
				// hand, with a sitting animation and without the carry system. A seated Sim eating
				// from the world is queued again instead.
				if(wasSittingBeforeEating)
				{
					if(bFromInventory)
					{
						if(Actor.GetObjectInRightHand() != null)
						{
							return false;
						}
						if(!PickUpNonIngredientFromInventory())
						{
							return false;
						}
					}
					else
					{
						// Adds a standing posture precondition and queues this same interaction as
						// a continuation, then returns true without eating in this run.
						ChildUtils.SetPosturePrecondition(this, CommodityKind.Standing, new CommodityKind[0]);
						Actor.InteractionQueue.PushAsContinuation(this, false);
						return true;
					}
				}
				else if(bFromInventory)
				{
					// Non-seed objects switch to the "plantSurface" geometry state before being
					// carried.
					if(Target.Plantable != null && !Target.Plantable.IsSeed)
					{
						Target.SetGeometryState("plantSurface");
					}
					if(!CarrySystem.PickUpFromSimInventory(Actor, Target))
					{
						return false;
					}
				}
				else if(!CarrySystem.PickUp(Actor, Target))
				{
					return false;
				}
				// Once an autonomous run has got this far, its priority is raised to
				// user-directed.
				if(Autonomous)
				{
					mPriority = new InteractionPriority(InteractionPriorityLevel.UserDirected);
				}
				StandardEntry(false);
				EatNonIngredientInHand(this);
				FinishEat();
				// Only the non-seated paths picked the object up through CarrySystem, so only they
				// leave the carry posture.
				if(!wasSittingBeforeEating)
				{
					CarrySystem.ExitCarry(Actor);
				}
				return true;
			}
	
			protected override bool RunFromInventory()
			{
				return RunInternal(true);
			}
	
			/// <summary>
			/// Unparents the object from the hand before StandardExit and destroys it afterwards,
			/// so the eaten object never returns to the world or the inventory.
			/// </summary>
			private void FinishEat()
			{
				Target.UnParent();
				StandardExit();
				DestroyObject(Target);
			}
	
			/// <summary>
			/// Takes the object out of inventory into the right hand, then plays the seated
			/// "Sitting Inventory Get" state. If parenting fails, the object goes back to inventory
			/// and is destroyed when that also fails, and false is returned.
			/// </summary>
			private bool PickUpNonIngredientFromInventory()
			{
				mCurrentStateMachine = GetEatNonIngredientSMC(Actor, Target);
				if(!Actor.Inventory.TryToRemove(Target))
				{
					Actor.AddExitReason(ExitReason.FailedToRemoveFromInventory);
					return false;
				}
				if(Target.Plantable != null && !Target.Plantable.IsSeed)
				{
					Target.SetGeometryState("plantSurface");
				}
				if(!Target.ParentToSlot(Actor, Sim.ContainmentSlots.RightHand))
				{
					if(!Actor.Inventory.TryToAdd(Target))
					{
						DestroyObject(Target);
					}
					return false;
				}
				Target.AddToUseList(Actor);
				Sims3.SimIFace.Objects.EnableDropShadow(Target.ObjectId, false);
				mCurrentStateMachine.EnterState("x", "Enter");
				mCurrentStateMachine.RequestState("x", "Sitting Inventory Get");
				mCurrentStateMachine.RequestState("x", "Exit");
				return true;
			}

			private sealed class Definition : InteractionDefinition<Sim, PlantableNonIngredient, Eat>, IOverridesPostureIcon, IImaginaryFriendAllowedInteractionDefinition
			{
				protected override string GetInteractionName(Sim a, PlantableNonIngredient target, InteractionObjectPair interaction)
				{
					return EatLocalizedText;
				}
	
				/// <summary>
				/// A pregnant Sim, or one with the MalePregnancy buff, sees this option greyed out
				/// for a ForbiddenFruit that is not a seed. All other cases defer to
				/// EatNonIngredientTest.
				/// </summary>
				protected override bool Test(Sim a, PlantableNonIngredient target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if((a.SimDescription.IsPregnant || a.BuffManager.HasElement(Sims3.Gameplay.ActorSystems.BuffNames.MalePregnancy)) && target is ForbiddenFruit && !target.IsSeed)
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString("PregnantWomanCanNotEatForbiddenFruit", new object[0]));
						return false;
					}
					return EatNonIngredientTest(target, a, isAutonomous);
				}
	
				/// <summary>
				/// The posture icon is overridden only when the object is in the actor's inventory
				/// and the actor is sitting.
				/// </summary>
				public bool AllowPostureIcon(Sim actor, IGameObject target)
				{
					return actor.Inventory.Contains(target) && IsSitting(actor);
				}
			}
		}
		#endregion


		#region PlantableNonIngredient Instance

		public bool IsEdible
		{
			get
			{
				return mData.IsEdible;
			}
		}

		public string Key { get { return mKey; } }

		/// <summary>
		/// A quality hard-coded by the subclass wins. Otherwise the quality is mapped from the
		/// plantable component's QualityLevel, and without a component it is Neutral.
		/// </summary>
		public Quality GetQuality()
		{
		    Quality quality = Quality.Neutral;
		    if (IsQualityHardCoded(out quality))
		        return quality;

		    if (this.Plantable != null)
		        quality = Plant.GetQuality(this.Plantable.QualityLevel);

		    return quality;
		}

		public bool IsSeed
		{
			get
			{
				return PlantHelper.IsSeed(this);
			}
		}

		/// <summary>
		/// Returns early when the object was created without PlantableInitParameters, which leaves
		/// mData and mKey unset.
		/// </summary>
		public override void OnCreation()
		{
			base.OnCreation();

			PlantableInitParameters initParams = Simulator.GetObjectInitParameters(this.ObjectId) as PlantableInitParameters;
			if (initParams == null) return;
			
			mData = initParams.PlantableNonIngredientData;
			mKey = mData.Key;
			Quality quality = Quality.Any;
			// The quality passed in is used only when the subclass does not hard-code one.
			if (!IsQualityHardCoded(out quality))
			    quality = initParams.Quality;

			bool isSeed = initParams.IsSeed;
			PlayerDisclosure playerKnowledgeOfPlantableType = initParams.PlayerKnowledgeOfPlantableType;
			AddComponent<PlantableComponent>(new object[] {
				this.mData.PlantName,
				quality,
				isSeed,
				playerKnowledgeOfPlantableType
			});
		}

		/// <summary>
		/// Finds the data again by mKey in the static map. An unregistered key leaves mData null,
		/// so IsDataValid then reports false.
		/// </summary>
		public override void OnLoad()
		{
			base.OnLoad();
			if (this.mKey != null)
				PlantableNonIngredientData.NameToDataMap.TryGetValue(this.mKey, out this.mData);
		}

		public override void OnStartup()
		{
			base.OnStartup();

			// Attaches a PlantableComponent as a seed of neutral, exposed quality whenever the
			// data names a plant.
			if(this.mData != null && !string.IsNullOrEmpty(this.mData.PlantName))
				AddComponent<PlantableComponent>(new object[] { this.mData.PlantName, Quality.Neutral, true, PlayerDisclosure.Exposed });
			
			// An object already in an inventory cannot be on a spawner.
			if (InInventory)
			{
				mIsOnSpawner = false;
			}
			AddComponent<ItemComponent>(new object[] { new List<Type>
			{
				typeof(Sim),
				typeof(TrashcanOutside),
				typeof(Core.Mailbox)
			}});
			
			// The spell-conversion and gene-splicing interactions are added only when their
			// expansion packs are installed.
			if(GameUtils.IsInstalled(ProductVersion.EP7))
			{
				AddInteraction(CastConvert.Singleton);
				AddInventoryInteraction(CastConvert.Singleton);
			}
			if(GameUtils.IsInstalled(ProductVersion.EP9))
			{
				AddInteraction(GeneSplicingExperiment.Singleton);
				AddInventoryInteraction(GeneSplicingExperiment.Singleton);
			}
			if (this.mData != null && this.mData.IsEdible)
			{
				AddInteraction(Eat.Singleton);
				AddInventoryInteraction(Eat.Singleton);
			}
		}

		/// <summary>
		/// The default has no hard-coded quality; subclasses return true and set the out value to
		/// force a quality.
		/// </summary>
		protected virtual bool IsQualityHardCoded(out Quality hardcodedQuality)
		{
			hardcodedQuality = Quality.Any;
			return false;
		}

		/// <summary>
		/// Valid only with a key, resolved data and an attached PlantableComponent.
		/// </summary>
		public bool IsDataValid()
		{
			if (this.mKey == null || this.mData == null)
				return false;
			return this.Plantable != null;
		}

		/// <summary>
		/// An object still attached to a Plant is deleted together with that plant; otherwise only
		/// the object itself is deleted.
		/// </summary>
		public GameObject GetObjectToDeleteOnInvalidData()
		{
			GameObject parentPlant = this.Parent as Plant;
			if (parentPlant != null)
			{
				return parentPlant;
			}
			return this;
		}

		/// <summary>
		/// Scales the base cost by a multiplier chosen by quality, indexed by the Quality value
		/// minus one, then truncates the result. For example, a base cost of 10 with a multiplier
		/// of 1.25 gives 12.5, which returns 12.
		/// </summary>
		public override int Cost
		{
			get
			{
				float num = (float)base.Cost;
				PlantableComponent plantable = Plantable;
				if (plantable != null)
				{
					float quality = plantable.QualityLevel;
					Quality quality2 = Plant.GetQuality(quality);
					float num2 = HarvestPlant.CostMultiplierForPlantables[(int)quality2 - 1];
					num *= num2;
				}
				return (int)num;
			}
		}

		public float CarryRouteToObjectRadius
		{
			get
			{
				return 0.7f;
			}
		}

		public string CarryModelName
		{
			get
			{
				return "harvestable";
			}
		}

		public override string CatalogName
		{
			get
			{
				return GetLocalizedName();
			}
		}

		public override string GetLocalizedName()
		{
			if (mData == null)
			{
				return base.GetLocalizedName();
			}
			if (PlantHelper.IsSeed(this))
			{
				return PlantHelper.GetSeedName(this);
			}
			return mData.Name;
		}

		/// <summary>
		/// When the player's knowledge of the plant type is Concealed, the tooltip is built without
		/// quality. Charge details are filled in only for a CrystalFlower.
		/// </summary>
		public override Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
		{
			string localizedName = GetLocalizedName();
			Quality quality = Quality.Neutral;
			PlantRarity plantRarity = PlantRarity.Common;
			CrystalPlant.ChargeTypes chargeType = CrystalPlant.ChargeTypes.Neutral;
			bool hasChargeProperty = false;
			Tooltip result = null;
			PlantableComponent plantable = Plantable;
			if (plantable != null)
			{
				quality = Plant.GetQuality(plantable.QualityLevel);
				plantRarity = plantable.PlantDef.Rarity;
			}
			CrystalFlower crystalFlower = this as CrystalFlower;
			if (crystalFlower != null)
			{
				chargeType = crystalFlower.ChargeType;
				hasChargeProperty = true;
			}
			if (PlantHelper.GetPlayerKnowledgeOfPlantableObject(this) == PlayerDisclosure.Concealed)
			{
				result = new PlantableObjectInfoTooltip(GetThumbnailKey(), localizedName, plantRarity, chargeType, hasChargeProperty);
			}
			else
			{
				result = new PlantableObjectInfoTooltip(GetThumbnailKey(), localizedName, quality, plantRarity, null, chargeType, hasChargeProperty);
			}
			return result;
		}

		/// <summary>
		/// Objects sitting on a spawner cannot be picked up with the hand tool.
		/// </summary>
		public override bool HandToolAllowUserPickup()
		{
			return !mIsOnSpawner && base.HandToolAllowUserPickup();
		}

		/// <summary>
		/// PlantHelper can force the answer to true or false. In any other case, objects stack only
		/// when their runtime types match.
		/// </summary>
		public override bool StacksWith(IGameObject other)
		{
			switch (PlantHelper.ShouldStack(this, other))
			{
				case PlantHelper.ShouldStackResult.ReturnFalse:
				{
					return false;
				}
				case PlantHelper.ShouldStackResult.ReturnTrue:
				{
					return true;
				}
			}
			return base.GetType() == other.GetType();
		}

		/// <summary>
		/// Creates an exposed, non-seed object of neutral quality.
		/// </summary>
		public static IGameObject Create(PlantableNonIngredientData data)
		{
			IGameObject result = Create(data, Quality.Neutral, false, PlayerDisclosure.Exposed);
			if (result is FailureObject)
				return null;
			return result;
		}

		/// <summary>
		/// Uses the product version of the plant definition when one exists, and BaseGame
		/// otherwise.
		/// </summary>
		public static IGameObject Create(PlantableNonIngredientData data, Quality quality, bool isSeed, PlayerDisclosure playerKnowledgeOfPlantableType)
		{
			ProductVersion version = ProductVersion.BaseGame;
			PlantDefinition plantDefinition = PlantDefinition.GetPlantDefinition(data.PlantName);
			if (plantDefinition != null)
			{
				version = plantDefinition.codeVersion;
			}
			IGameObject result = Create(data, quality, isSeed, playerKnowledgeOfPlantableType, version);
			if (result is FailureObject)
				return null;
			return result;
		}

		/// <summary>
		/// Creates the object by MedatorName out of the world. OnCreation then receives these
		/// parameters. A FailureObject result is turned into null by this overload and by the ones
		/// above.
		/// </summary>
		public static IGameObject Create(PlantableNonIngredientData data, Quality quality, bool isSeed, PlayerDisclosure playerKnowledgeOfPlantableType, ProductVersion version)
		{
			PlantableInitParameters parameters = new PlantableInitParameters(data, quality, isSeed, playerKnowledgeOfPlantableType);
			IGameObject result = GlobalFunctions.CreateObjectOutOfWorld(data.MedatorName, version, null, parameters) as GameObject;
			if (result is FailureObject)
				return null;
			return result;
		}

		public bool EnableFootprint()
		{
			return EnableFootprint(GetFootprintHash());
		}

		public bool DisableFootprint()
		{
			return DisableFootprint(GetFootprintHash());
		}
		
		protected abstract uint GetFootprintHash();

		/// <summary>
		/// Registered as a one-shot handler for script event 100 of the eat animation, so the model
		/// is hidden at that point in the animation.
		/// </summary>
		private void HideNonIngredient(StateMachineClient smc, IEvent evt)
		{
			SetHiddenFlags(HiddenFlags.Model);
		}

		/// <summary>
		/// Checks run in order. Inedible, in-use and seed objects always fail. For autonomous use,
		/// robots and vampires are refused, imaginary friends pass at once and skip the later
		/// checks, and Special-rarity plants need the Starving buff. Last, a SimBot may not eat a
		/// ForbiddenFruit.
		/// </summary>
		public static bool EatNonIngredientTest(PlantableNonIngredient plantable, Sim sim, bool autonomous)
		{
			if (!plantable.IsEdible)
			{
				return false;
			}
			if (plantable.InUse)
			{
				return false;
			}
			if (PlantHelper.IsSeed(plantable))
			{
				return false;
			}
			if (autonomous)
			{
				if (sim.SimDescription.IsRobot)
				{
					return false;
				}
				if (sim.SimDescription.IsVampire)
				{
					return false;
				}
				if (sim.SimDescription.IsImaginaryFriend)
				{
					return true;
				}
				PlantDefinition plantDefinition = PlantHelper.GetPlantDefinition(plantable);
				if (plantDefinition != null && plantDefinition.Rarity == PlantRarity.Special && !sim.BuffManager.HasElement(BuffNames.Starving))
				{
					return false;
				}
			}
			return !(plantable is ForbiddenFruit) || !sim.IsSimBot;
		}

		/// <summary>
		/// Does nothing unless the target is a PlantableNonIngredient held in the actor's right
		/// hand. Fullness is sampled by PreEatNonIngredient before the animation and applied by
		/// PostEatNonIngredient after it, with hunger commodity updates active in between.
		/// </summary>
		public static void EatNonIngredientInHand(InteractionInstance ii)
		{
			Sim instanceActor = ii.InstanceActor;
			PlantableNonIngredient plantableNonIngredient = ii.Target as PlantableNonIngredient;
			if (instanceActor != null && plantableNonIngredient != null && instanceActor.GetObjectInRightHand() == plantableNonIngredient)
			{
				ii.mCurrentStateMachine = GetEatNonIngredientSMC(instanceActor, plantableNonIngredient);
				ii.AddMotiveArrow(CommodityKind.Hunger, true);
				ii.BeginCommodityUpdates();
				bool flag;
				plantableNonIngredient.PreEatNonIngredient(instanceActor, out flag);
				ii.mCurrentStateMachine.AddOneShotScriptEventHandler(100u, new SacsEventHandler(plantableNonIngredient.HideNonIngredient));
				ii.mCurrentStateMachine.EnterState("x", "Enter");
				ii.mCurrentStateMachine.RequestState("x", "Eat");
				ii.mCurrentStateMachine.RequestState("x", "Exit");
				plantableNonIngredient.PostEatNonIngredient(instanceActor, flag);
				ii.EndCommodityUpdates(true);
			}
		}

		/// <summary>
		/// Acquires the EatIngredient state machine and selects the seated variant, dining chair or
		/// bar stool, from the actor's current posture container.
		/// </summary>
		public static StateMachineClient GetEatNonIngredientSMC(IActor actor, IGameObject plantable)
		{
			StateMachineClient stateMachineClient = StateMachineClient.Acquire(actor, "EatIngredient");
			bool flag = false;
			IGameObject gameObject = null;
			bool flag2 = false;
			if (actor.Posture != null)
			{
				gameObject = actor.Posture.Container;
				flag = actor.Posture.Satisfies(CommodityKind.Sitting, gameObject);
				flag2 = (gameObject is IChairBarStool);
			}
			stateMachineClient.SetActor("x", actor);
			stateMachineClient.SetActor("ingredient", plantable);
			stateMachineClient.SetActor("seat", flag ? gameObject : null);
			stateMachineClient.SetParameter("standing", actor.Posture.Satisfies(CommodityKind.Standing, actor.Posture.Container));
			stateMachineClient.SetParameter("diningChair", flag && !flag2);
			stateMachineClient.SetParameter("barStool", flag && flag2);
			// The suffix stays empty unless the actor is in a SittingPosture, where it comes from
			// the seat part's IKSuffix.
			string text = "";
			SittingPosture sittingPosture = actor.Posture as SittingPosture;
			if (sittingPosture != null)
			{
				text = sittingPosture.Part.Target.IKSuffix;
			}
			stateMachineClient.SetParameter("sitTemplateSuffix", text);
			return stateMachineClient;
		}
		
		/// <summary>
		/// Records whether the Sim was already full enough before eating, so PostEatNonIngredient
		/// can grant Stuffed based on that earlier state.
		/// </summary>
		public virtual void PreEatNonIngredient(Sim sim, out bool isSufficientlyFullForStuffed)
		{
			isSufficientlyFullForStuffed = sim.Motives.IsFullEnoughForStuffedBuff();
		}
		
		/// <summary>
		/// Grants Stuffed (from overeating) only if the Sim was full before eating, and always
		/// removes MintyBreath.
		/// </summary>
		public virtual void PostEatNonIngredient(Sim sim, bool isSufficientlyFullForStuffed)
		{
			if (isSufficientlyFullForStuffed)
			{
				sim.BuffManager.AddElement(BuffNames.Stuffed, Origin.FromOvereating);
			}
			sim.BuffManager.RemoveElement(BuffNames.MintyBreath);
		}
		
		#endregion
		
		const uint kExportGuidIsOnSpawner = 0x08DAF917u;
		const uint kExportGuidHasBeenCollected = 0x08E5DB5Au;

		public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			bool result = base.ExportContent(resKeyTable, objIdTable, writer);
			writer.WriteBool(kExportGuidIsOnSpawner, mIsOnSpawner);
			writer.WriteBool(kExportGuidHasBeenCollected, mHasBeenCollected);
			return result;
		}

		/// <summary>
		/// An object parented to a Plant gets the "plantHarvest" geometry state. Each missing flag
		/// reads as false.
		/// </summary>
		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			if (Parent is Plant)
			{
				SetGeometryState("plantHarvest");
			}
			reader.ReadBool(kExportGuidIsOnSpawner, out mIsOnSpawner, false);
			reader.ReadBool(kExportGuidHasBeenCollected, out mHasBeenCollected, false);
			return base.ImportContent(resKeyTable, objIdTable, reader);
		}

		/// <summary>
		/// Marks the object collected whether or not the collection notification plays.
		/// </summary>
		public void OnTreasureCollected(Sim s, bool playCollectionBehavior)
		{
			if (playCollectionBehavior)
			{
				PlayAcquisitionBehavior(s);
			}
			mHasBeenCollected = true;
		}

		public bool HasBeenCollected
		{
			get
			{
				return mHasBeenCollected;
			}
		}

		public bool IsOnSpawner
		{
			get
			{
				return mIsOnSpawner;
			}
			set
			{
				mIsOnSpawner = value;
			}
		}

		/// <summary>
		/// Shows a gendered notification naming the Sim and this object, with a treasure sting,
		/// through ShowTNSAndPlayStingIfSelectable.
		/// </summary>
		public void PlayAcquisitionBehavior(Sim actor)
		{
			string notificationText = Localization.LocalizeString(actor.IsFemale, "Gameplay/Objects/Gardening/SeedSpawnerRarity:IngredientCollectedTNS", new object[] { actor, this });
			actor.ShowTNSAndPlayStingIfSelectable(notificationText, StyledNotification.NotificationStyle.kGameMessagePositive, ObjectGuid.InvalidObjectGuid, actor.ObjectId, "sting_treasure_med");
		}

		/// <summary>
		/// Set by OnCreation and looked up again by key in OnLoad; null when neither has resolved
		/// it.
		/// </summary>
		protected PlantableNonIngredientData mData;

		protected string mKey;

		/// <summary>
		/// True while the object rests on a spawner; this blocks hand-tool pickup and is cleared
		/// when the object is in an inventory at startup.
		/// </summary>
		private bool mIsOnSpawner;

		private bool mHasBeenCollected;
	}
}
