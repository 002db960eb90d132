/*
 * Lets a Sim stock a pond with one fish type by giving up a fixed number of those fish from
 * inventory. The definition passes only on fishable hits while ponds are liquid, and only when
 * some fish type in inventory reaches kFishToStockPond. Its picker lists each type that meets the
 * count, with the FishType itself as the row object. Run reads that type, routes to the water and
 * destroys the required fish. It then adds stock to a nearby player-created spawner, or creates a
 * new spawner seeded with the total value of the fish given up.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.UI;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Services;
using ColumnInfo = Sims3.UI.ObjectPicker.ColumnInfo;
using HeaderInfo = Sims3.UI.ObjectPicker.HeaderInfo;
using RowInfo = Sims3.UI.ObjectPicker.RowInfo;
using TabInfo = Sims3.UI.ObjectPicker.TabInfo;
using ThumbAndTextColumn = Sims3.UI.ObjectPicker.ThumbAndTextColumn;

namespace Sims3.Gameplay.Objects.Fishing
{
	sealed class StockPond : TerrainInteraction, IPondInteraction
	{
		/// <summary>
		/// Set in Run before the inventory search, since TestFunction reads it.
		/// </summary>
		private FishType mStockType;

		/// <summary>
		/// Accepts only Fish items of the type chosen in the picker.
		/// </summary>
		private bool TestFunction(IGameObject obj, object customData)
		{
			Fish sourceFish = obj as Fish;

			if(sourceFish == null)
			{
				return false;
			}

			if(sourceFish.Type != mStockType)
			{
				return false;
			}

			return true;
		}

		protected override bool Run()
		{
			// The selected row object is the FishType key put there by PopulatePieMenuPicker.
			object fishType = GetSelectedObject();
			if (fishType == null)
			{
				Actor.AddExitReason(ExitReason.FailedToStart);

				return false;
			}

			mStockType = (FishType)fishType;

			Vector3 lotLocation = Hit.mPoint;
			// On a failed route the run ends without adding an exit reason.
			if(FishHere.RouteToFishingLocation(lotLocation, Actor, Hit.mType, Hit.mId) == false)
			{
				return false;
			}

			List<Fish> allFish = Actor.Inventory.FindAll<Fish>(true, new ItemTestFunction(this.TestFunction));

			// Counted after routing, so a shortfall at this point fails the run before any fish
			// are destroyed.
			if (allFish.Count < PlayerCreatedFishingSpawner.kFishToStockPond)
			{
				Actor.AddExitReason(ExitReason.FailedToStart);
				return false;
			}

			int totalValueOfFish = 0;
			// Uses the first kFishToStockPond fish in the search order and sums their Value. Three
			// fish worth 10, 12 and 15 give a total of 37.
			for (int i = 0; i < PlayerCreatedFishingSpawner.kFishToStockPond; i++)
			{
				totalValueOfFish += allFish[i].Value;
				allFish[i].Destroy();
			}

			BeginCommodityUpdates();
			Actor.PlaySoloAnimation("a2o_restockPond_x", true);

			// Only spawners within kRadiusForPlayerCreatedSpawner of the hit point count. The
			// first one found receives the new stock.
			PlayerCreatedFishingSpawner[]  localSpawner = Queries.GetObjects<PlayerCreatedFishingSpawner>(lotLocation, PlayerCreatedFishingSpawner.kRadiusForPlayerCreatedSpawner);

			if (localSpawner.Length > 0)
			{
				localSpawner[0].AddStock(this.mStockType);
			}
			else
			{
				// The two arrays are parallel: default(FishType) and the stocked type each get a
				// 1. The summed fish value is passed first.
				FishingSpawnerInitParameters initParams = new FishingSpawnerInitParameters(totalValueOfFish,
																							new int[] { 1, 1 },
																						   new FishType[]{default(FishType), mStockType});
				
				GlobalFunctions.CreateObject("PlayerSpawner", lotLocation,
																 0, Vector3.UnitZ, null, initParams);
			}

			EndCommodityUpdates(true);

			return true;
		}

		public override ThumbnailKey GetIconKey()
		{
			return new ThumbnailKey(new ResourceKey(kIconNameHash, 0x2F7D0004, 0), ThumbnailSize.Medium);
		}

		/// <summary>
		/// Always true for this interaction.
		/// </summary>
		public bool TerrainIsWaterPond
		{
			get
			{
				return true;
			}
		}

		private sealed class Definition : InteractionDefinition<Sim, Terrain, StockPond>
		{
			protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				return true;
			}

			public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				InteractionTestResult test = base.Test(ref parameters, ref greyedOutTooltipCallback);
				if (InteractionDefinitionUtilities.IsPass(test) == false)
				{
					return test;
				}

				// Counts fish per type and passes as soon as any one type reaches the stocking
				// count. Without such a type, a non-fishable hit, or non-liquid ponds, the result
				// is GenericFail.
				if (parameters.Hit.mType == GameObjectHitType.Fishable && PondManager.ArePondsLiquid() == true)
				{
					List<Fish> allFish = parameters.Actor.Inventory.FindAll<Fish>(true);

					Dictionary<FishType, int> fishTypes = new Dictionary<FishType, int>();
					
					foreach (Fish fish in allFish)
					{
						int numFishOfType;

						if (fishTypes.TryGetValue(fish.Type, out numFishOfType) == true)
						{
							fishTypes[fish.Type]++;
						}
						else
						{
							fishTypes.Add(fish.Type, 1);
						}

						if (fishTypes[fish.Type] >= PlayerCreatedFishingSpawner.kFishToStockPond)
						{
							return InteractionTestResult.Pass;
						}
					}
				}

				return InteractionTestResult.GenericFail;
			}

			public override string GetInteractionName(ref InteractionInstanceParameters parameters)
			{
				return Localization.LocalizeString("Gameplay/Core/Terrain/StockPond:InteractionName");
			}

			public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters,
															 out List<TabInfo> listObjs,
															 out List<HeaderInfo> headers,
															 out int NumSelectableRows)
			{
				NumSelectableRows = 1;
				headers = new List<HeaderInfo>();

				headers.Add(new HeaderInfo("Ui/Caption/ObjectPicker:Fish", "Ui/Caption/ObjectPicker:FishTooltip"));

				listObjs = new List<TabInfo>();
																							   
				// Counts every fish by type. Only types with at least kFishToStockPond fish become
				// rows, so each choice offered can be stocked.
				List<Fish> allFish = parameters.Actor.Inventory.FindAll<Fish>(true);

				Dictionary<FishType, int> fishTypes = new Dictionary<FishType, int>();

				foreach (Fish fish in allFish)
				{
					if (fishTypes.ContainsKey(fish.Type) == false)
					{
						fishTypes.Add(fish.Type, 1);
					}
					else
					{
						fishTypes[fish.Type]++;
					}
				}

				List<RowInfo> rows = new List<RowInfo>();
				List<ColumnInfo> columns;

				foreach (KeyValuePair<FishType, int> pair in fishTypes)
				{
					if (pair.Value >= PlayerCreatedFishingSpawner.kFishToStockPond)
					{
						columns = new List<ColumnInfo>();
						FishData data;
						Fish.sFishData.TryGetValue(pair.Key, out data);
						columns.Add(new ThumbAndTextColumn(data.IngredientData.GetThumbnailKey(), data.IngredientData.Name));
						// The row object is the FishType value, which Run casts back after
						// selection.
						RowInfo rowInfo = new RowInfo(pair.Key, columns);
						rows.Add(rowInfo);
					}
				}

				TabInfo tab = new TabInfo("Coupon", "Never Seen", rows);
				listObjs.Add(tab);
			}
		}

		public static readonly InteractionDefinition Singleton = new Definition();

		/// <summary>
		/// Icon used by GetIconKey for this interaction.
		/// </summary>
		private static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_object_pond");
	}
}
