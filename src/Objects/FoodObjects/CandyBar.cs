/*
 * A vendable candy bar whose byte-sized type picks its material, thumbnail, catalog text,
 * inventory stacking and what eating it does. CreateCandyBar builds a bar out of world and passes
 * the type as init parameters that OnCreation reads back; GetRandomCandyBarType draws a type by
 * weight. EatCandyBar carries a bar from the world into the sim's inventory, then eats it along
 * the same RunFromInventory path used for a bar already carried. A debug interaction swaps the
 * type in place, and custom-content export and import carry the type as one byte.
 */
using System;
using System.Collections.Generic;
using Sims3;
using Sims3.Gameplay;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Objects.Entertainment;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.WorldBuilderUtil;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
namespace Sims3.Gameplay.Objects.FoodObjects
{
	/// <summary>
	/// Vendable candy bar
	/// </summary>
	public class CandyBar : GameObject, INotHauntable, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, CustomContent.IExportableContent
	{
		/// <summary>
		/// Gives "Gameplay/Objects/FoodObjects/CandyBar": Substring(6) drops "Sims3." and the dots
		/// become slashes; LocalizeString then appends ":" and the entry name.
		/// </summary>
		private static readonly string sLocalizationKey = "Sims3.Gameplay.Objects.FoodObjects".Substring(6).Replace('.', '/') + "/CandyBar";

		/// <summary>
		/// Type of candy bar
		/// </summary>
		public enum CandyBarType : byte
		{
			/// <summary>
			/// Values 0 to 8 index sMaterialStates, so None shows the "Unused" material;
			/// kCandyBarWeights starts at value 1.
			/// </summary>
			None,
			ChunkyNougatSurprise,
			GooeyNutLog,
			CarmelCrunch,
			ChocolatePBDiscs,
			LillyLonkaGoldenBar,
			Sblonked,
			BallardBites,
			RollieLoellieCakes,
			Invalid,
			// Names the parsers fall back to: a pack of no particular bar, and the chocolate bar.
			CandyBarPack = None,
			Chocolate = ChocolatePBDiscs,
		}

		protected const string kMedatorInstanceName = "foodVendCandyBar";
		private const uint kExportGuidCandyType = 244654158u;

		/// <summary>
		/// Indexed by CandyBarType value; UpdateMaterialState applies the entry and GetThumbnailKey
		/// hashes it, so a new type needs an entry at the matching position.
		/// </summary>
		protected static string[] sMaterialStates = new string[] { "Unused", "ChunkyNougatSurprise", "GooeyNutLog", "CarmelCrunch", "ChocolatePeanutButterDiscs", "LilyLonkasGouldenVoucherBar", 
			"splonked", "BallardsBlueberryBites", "RollieLoelliesSnack"};

		/// <summary>
		/// Added to the Hunger motive whenever a bar of any type is eaten.
		/// </summary>
		[Tunable, TunableComment("Range:  0 - 100  Description:  The amount of Hunger that Soda satisfies")]
		private static float kHungerFillAmount = 5f;

		/// <summary>
		/// Rolled once for each eaten GooeyNutLog or ChunkyNougatSurprise bar.
		/// </summary>
		[Tunable, TunableComment("Range:  0 - 1  Description:  This is the chance that a disgusting candy bar will give the sim the Nauseous buff")]
		private static float kDisgustingCandyBarNauseousChance = 0.2f;

		/// <summary>
		/// Paid through ModifyFunds when a LillyLonkaGoldenBar is eaten, and shown in the
		/// notification.
		/// </summary>
		[Tunable, TunableComment("Range:  0 - 1  Description:  This is the number of simoleons that Lily Lonka's Voucher awards the sim")]
		private static int kGoldenVoucherSimoleonReward = 25000;

		/// <summary>
		/// Weights for enum values 1 to 8 in order. They sum to 77, so GooeyNutLog comes up 15
		/// times in 77 draws and the golden bar 2 in 77.
		/// </summary>
		[TunableComment("List of floats representing the random weight of each candy bar type.  ChunkyNougatSurprise, GooeyNutLog, CarmelCrunch, ChocolatePBDiscs, LillyLonkaGoldenBar, Sblonked, BallardBites, RollieLoellieCakes")]
		[Tunable]
		private static float[] kCandyBarWeights = new float[]
		{
			10f,
			15f,
			10f,
			10f,
			2f,
			10f,
			10f,
			10f
		};

		/// <summary>
		/// Run carries a world bar into the inventory and hands off to RunFromInventory, which
		/// plays the eating animation and applies the effects.
		/// </summary>
		private sealed class EatCandyBar : Interaction<Sim, CandyBar>
		{
			private sealed class Definition : Sims3.Gameplay.Interactions.InteractionDefinition<Sims3.Gameplay.Actors.Sim, Sims3.Gameplay.Objects.FoodObjects.CandyBar, Sims3.Gameplay.Objects.FoodObjects.CandyBar.EatCandyBar>
			{
				protected override bool Test(Sims3.Gameplay.Actors.Sim a, Sims3.Gameplay.Objects.FoodObjects.CandyBar target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				// Another sim already eating the bar has it: this one stops where it arrived.
				if (!Actor.RouteToObjectRadiusAndCheckInUse(Target, 0.5f))
				{
					return false;
				}
				StandardEntry();
				Actor.PlaySoloAnimation("a2o_object_genericSwipe_x", loopOutcome: true);
				// The fade is undone by SetOpacity below, so the bar is fully visible wherever it
				// ends up.
				Target.FadeOut(true);
				bool flag = Actor.Inventory.TryToAdd(Target);
				// A failed inventory add leaves the bar in the world, and Cleanup then spares it.
				mLeftInWorld = !flag;
				if (flag)
				{
					Target.RemoveFromWorld();
				}
				Target.SetOpacity(1f, 0f);
				EndCommodityUpdates(flag);
				// After a successful pickup, eating continues from the inventory and its result is
				// returned.
				if (flag)
				{
					StandardExit(false);
					return RunFromInventory();
				}
				StandardExit();
				return false;
			}

			protected override bool RunFromInventory()
			{
				// Eating straight from the inventory has had no StandardEntry yet; the check
				// avoids a second entry when the actor is already among the bar's users.
				if (!Target.ActorsUsingMe.Contains(Actor))
				{
					StandardEntry();
				}
				EnterStateMachine("candyBar", "Enter", "x", "candy");
				mCurrentStateMachine.SetActor("candy", Target);
				mCurrentStateMachine.SetParameter("age", Actor.SimDescription.Age);
				// Replaces the "candyBarSurface" geometry state that OnStartup sets.
				Target.SetGeometryState("candyBar");
				BeginCommodityUpdates();
				// The bar leaves the inventory before eating; the object itself is destroyed in
				// Cleanup.
				Actor.Inventory.TryToRemove(Target);
				// Two disgusting types, the golden voucher, and a plain exit for every other type;
				// the effects after the switch apply to all.
				switch (Target.mCandyBarType)
				{
					case CandyBarType.GooeyNutLog:
					case CandyBarType.ChunkyNougatSurprise:
						{
							AnimateSim("DisgustingExit");
							if (RandomUtil.RandomChance01(kDisgustingCandyBarNauseousChance))
							{
								Actor.BuffManager.AddElement(BuffNames.Nauseous, Origin.FromDisgustingCandyBar);
							}
							// Both disgusting types use the GooeyNutLog notification text, with
							// the bar's catalog name as a parameter.
							Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "GooeyNutLogDisgustingTNS", Actor, Target.CatalogName), StyledNotification.NotificationStyle.kSimNegative, Actor.ObjectId, Target.ObjectId);
							break;
						}
					case CandyBarType.LillyLonkaGoldenBar:
						AnimateSim("GoldenExit");
						Actor.ModifyFunds(kGoldenVoucherSimoleonReward);
						Actor.ShowTNSIfSelectable(LocalizeString(Actor.IsFemale, "GoldenVoucherRewardTNS", Actor, kGoldenVoucherSimoleonReward), StyledNotification.NotificationStyle.kSimPositive, Actor.ObjectId, Target.ObjectId);
						break;
					default:
						AnimateSim("NormalExit");
						break;
				}
				// Every bar ends with the eat event, a SugarRush buff and kHungerFillAmount (5 by
				// default) added to Hunger.
				EventTracker.SendEvent(EventTypeId.kEatCandyBar, Actor, Target);
				Actor.BuffManager.AddElement(BuffNames.SugarRush, Origin.FromVendingMachineCandyBar);
				Actor.Motives.ChangeValue(CommodityKind.Hunger, kHungerFillAmount);
				EndCommodityUpdates(succeeded: true);
				StandardExit();
				return true;
			}

			/// <summary>
			/// Set by Run only when the bar could not be added to the inventory.
			/// </summary>
			private bool mLeftInWorld;

			public override void Cleanup()
			{
				// The bar is destroyed only after StandardEntry, so a failed route leaves it in
				// place, as does a failed pickup.
				if (StandardEntryCalled && !mLeftInWorld)
				{
					DestroyObject(Target);
				}
				base.Cleanup();
			}
		}

		/// <summary>
		/// Its one Singleton expands into eight menu entries, one per real type.
		/// </summary>
		private sealed class DEBUG_ChangeCandyBarType : ImmediateInteraction<IActor, CandyBar>
		{
			[DoesntRequireTuning]
			private sealed class Definition : Sims3.Gameplay.Interactions.ActorlessInteractionDefinition<Sims3.Gameplay.Interfaces.IActor, Sims3.Gameplay.Objects.FoodObjects.CandyBar, Sims3.Gameplay.Objects.FoodObjects.CandyBar.DEBUG_ChangeCandyBarType>
			{
				private CandyBarType mCandyBarType;

				public CandyBarType CandyType => mCandyBarType;

				public Definition()
				{
				}

				public Definition(CandyBarType candyBarType)
				{
					mCandyBarType = candyBarType;
				}

				protected override string GetInteractionName(IActor a, Sims3.Gameplay.Objects.FoodObjects.CandyBar target, InteractionObjectPair interaction)
				{
					return CandyBar.LocalizeString($"{mCandyBarType}CandyName");
				}

				public override string[] GetPath(bool isFemale)
				{
					return new string[1] { "Change Candy Type" + Sims3.Gameplay.Utilities.Localization.Ellipsis };
				}

				protected override bool Test(IActor a, Sims3.Gameplay.Objects.FoodObjects.CandyBar target, bool isAutonomous, ref Sims3.SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Unavailable while anyone is using the bar, so the type can't change mid-eat.
					return !target.InUse;
				}

				protected override void AddInteractions(InteractionObjectPair iop, IActor actor, Sims3.Gameplay.Objects.FoodObjects.CandyBar target, List<InteractionObjectPair> results)
				{
					// None and Invalid are left out, so only the eight types with a weight can be
					// chosen.
					results.Add(new InteractionObjectPair(new Definition(CandyBarType.GooeyNutLog), target));
					results.Add(new InteractionObjectPair(new Definition(CandyBarType.LillyLonkaGoldenBar), target));
					results.Add(new InteractionObjectPair(new Definition(CandyBarType.RollieLoellieCakes), target));
					results.Add(new InteractionObjectPair(new Definition(CandyBarType.ChunkyNougatSurprise), target));
					results.Add(new InteractionObjectPair(new Definition(CandyBarType.CarmelCrunch), target));
					results.Add(new InteractionObjectPair(new Definition(CandyBarType.BallardBites), target));
					results.Add(new InteractionObjectPair(new Definition(CandyBarType.Sblonked), target));
					results.Add(new InteractionObjectPair(new Definition(CandyBarType.ChocolatePBDiscs), target));
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				// The chosen entry's definition carries the type; the material is refreshed so the
				// change shows at once.
				Target.mCandyBarType = (InteractionObjectPair.InteractionDefinition as Definition).CandyType;
				Target.UpdateMaterialState();
				return true;
			}
		}

		public CandyBarType Type => mCandyBarType;

		/// <summary>
		/// For GooeyNutLog this looks up
		/// "Gameplay/Objects/FoodObjects/CandyBar:GooeyNutLogCandyName"; the description uses the
		/// same entry.
		/// </summary>
		public override string CatalogName => LocalizeString($"{mCandyBarType}CandyName");

		public override string CatalogDescription => LocalizeString($"{mCandyBarType}CandyName");

		/// <summary>
		/// Kept when OnCreation finds no CandyBarInitParameters.
		/// </summary>
		protected CandyBarType mCandyBarType = CandyBarType.ChunkyNougatSurprise;

		public override void OnCreation()
		{
			CandyBarInitParameters candyBarInitParameters = Simulator.GetObjectInitParameters(ObjectId) as CandyBarInitParameters;
			if (candyBarInitParameters != null)
			{
				mCandyBarType = candyBarInitParameters.CandyType;
			}
			UpdateMaterialState();
			base.OnCreation();
		}

		public override void OnStartup()
		{
			AddComponent<Sims3.Gameplay.ObjectComponents.ItemComponent>(new List<Type> { typeof(Sim) });
			UpdateMaterialState();
			SetGeometryState("candyBarSurface");
			// Added for both the world and the inventory, matching Run and RunFromInventory.
			AddInteraction(EatCandyBar.Singleton);
			AddInventoryInteraction(EatCandyBar.Singleton);
		}

		protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
		{
			debugInteractions.Add(DEBUG_ChangeCandyBarType.Singleton);
			base.AddDebugInteractions(debugInteractions);
		}

		/// <summary>
		/// Factory function to create new candy bars.
		/// </summary>
		/// <param name="candyType">Type of candy bar to create</param>
		/// <returns>Returns the new candy bar, or null on failure</returns>
		public static CandyBar CreateCandyBar(CandyBarType candyType)
		{
			CandyBarInitParameters objectInitParams = new CandyBarInitParameters(candyType);
			// Created out of world, so the caller decides where the bar goes; the type is also set
			// again after creation.
			IGameObject go = GlobalFunctions.CreateObjectOutOfWorld(kMedatorInstanceName, null, objectInitParams);
			CandyBar newCandyBar = go as CandyBar;
			if (newCandyBar != null)
			{
				newCandyBar.mCandyBarType = candyType;
				newCandyBar.UpdateMaterialState();
			}
			else if (go != null)
			{
				// An object of some other class is destroyed and null is returned.
				go.Destroy();
			}
			return newCandyBar;
		}

		public static CandyBar CreateCandyBarAndAddToInventory(Sim owner, CandyBarType type)
		{
			// Returns null for a missing owner or inventory, a failed creation, or a failed add;
			// in the last case the new bar is destroyed first.
			if (owner != null && owner.Inventory != null)
			{
				CandyBar candyBar = CreateCandyBar(type);
				if (candyBar != null)
				{
					if (owner.Inventory.TryToAdd(candyBar))
					{
						EventTracker.SendEvent(EventTypeId.kReceiveCandyBar, owner, candyBar);
						return candyBar;
					}
					candyBar.Destroy();
				}
			}
			return null;
		}

		public static CandyBarType GetRandomCandyBarType()
		{
			// GetWeightedIndex returns 0 to 7, and +1 skips None: index 4 becomes 5,
			// LillyLonkaGoldenBar.
			CandyBarType randomCandyType = (CandyBarType)(RandomUtil.GetWeightedIndex(kCandyBarWeights) + 1);
			return randomCandyType;
		}

		public static ThumbnailKey GetThumbnailKey(CandyBarType type)
		{
			var resourceKey = UIUtils.GetModelResourceKey(kMedatorInstanceName);
			// The model of the vending instance plus the hash of the type's material name gives
			// each type its own thumbnail.
			uint materialHashID = ResourceUtils.HashString32(sMaterialStates[(int)type]);
			return new ThumbnailKey(resourceKey, ThumbnailSize.Medium, 0, materialHashID);
		}

		public override ThumbnailKey GetThumbnailKey()
		{
			return GetThumbnailKey(mCandyBarType);
		}

		public override bool PackForMovingOverride()
		{
			return true;
		}

		public override bool StacksWith(IGameObject other)
		{
			CandyBar otherCandyBar = other as CandyBar;
			// Only bars of the same type stack, so an inventory keeps one stack per type.
			return otherCandyBar != null && otherCandyBar.mCandyBarType == mCandyBarType;
		}

		public void UpdateMaterialState()
		{
			SetMaterial(sMaterialStates[(int)mCandyBarType]);
		}

		public override bool ExportContent(CustomContent.ResKeyTable resKeyTable, CustomContent.ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			bool retVal = base.ExportContent(resKeyTable, objIdTable, writer);
			writer.WriteByte(kExportGuidCandyType, (byte)mCandyBarType);
			return retVal;
		}

		public override bool ImportContent(CustomContent.ResKeyTable resKeyTable, CustomContent.ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			byte candyBarType;
			bool retVal = base.ImportContent(resKeyTable, objIdTable, reader);
			// A missing value reads as 0, None, which shows the "Unused" material.
			reader.ReadByte(kExportGuidCandyType, out candyBarType, 0);
			mCandyBarType = (CandyBarType)candyBarType;
			UpdateMaterialState();
			return retVal;
		}

		private static string LocalizeString(string name, params object[] parameters)
		{
			return LocalizeString(isFemale: false, name, parameters);
		}

		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Sims3.Gameplay.Utilities.Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
		}
	}
}
