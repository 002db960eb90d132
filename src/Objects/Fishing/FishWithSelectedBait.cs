/*
 * Lets a Sim choose bait from inventory before fishing a water point, and lets autonomy send a Sim
 * to fish at a FishingSpot. FishWithSelectedBait's definition checks the terrain, the Sim's
 * posture and the available bait. It then fills a one-tab picker with a No Bait row plus the
 * highest-quality item of each bait key. Run reads the chosen row and queues a FishHere built from
 * the same instance parameters. FishAutonomously passes only when autonomous and only when
 * FishHere would pass at the spot's position; its Run pushes that FishHere as a continuation.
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
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Services;
using ColumnInfo = Sims3.UI.ObjectPicker.ColumnInfo;
using HeaderInfo = Sims3.UI.ObjectPicker.HeaderInfo;
using RowInfo = Sims3.UI.ObjectPicker.RowInfo;
using TabInfo = Sims3.UI.ObjectPicker.TabInfo;
using TextColumn = Sims3.UI.ObjectPicker.TextColumn;
using ThumbAndTextColumn = Sims3.UI.ObjectPicker.ThumbAndTextColumn;

namespace Sims3.Gameplay.Objects.Fishing
{
	internal sealed class FishWithSelectedBait : ImmediateInteractionGameObjectHit<Sim, Terrain>
	{
		private static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_fish");
		private static readonly ulong kIconQuestionMarkHash = ResourceUtils.HashString64("misc_question_mark");

		/// <summary>
		/// Below this Fishing skill level, live bait is filtered out both in the availability test
		/// and in the picker rows.
		/// </summary>
		[TunableAttribute]
		private static int kSkillLevelForLiveBait = 6;
	
		public static readonly InteractionDefinition Singleton = new Definition();

		/// <summary>
		/// Saved in Init so that Run can create the FishHere instance from the same actor, target,
		/// hit and priority.
		/// </summary>
		private InteractionInstanceParameters instParams;

		public override void Init(ref InteractionInstanceParameters parameters)
		{
			this.instParams = parameters;
			base.Init(ref parameters);
		}

		public override ThumbnailKey GetIconKey()
		{
			return new ThumbnailKey(new ResourceKey(kIconNameHash, 0x2F7D0004,
                                    0), ThumbnailSize.Medium);
		}

		protected override bool Run()
		{
			// Reusing the saved parameters means FishHere fishes at the same hit point that was
			// clicked for this interaction.
			FishHere action = FishHere.Singleton.CreateInstanceFromParameters(ref this.instParams) as FishHere;
			// BaitSelected is set even when the No Bait row is chosen. That row carries a null
			// object, so bait stays null and BaitInfoSelected is left unset.
			action.BaitSelected = true;
			IFishBait bait = GetSelectedObject() as IFishBait;
			if (bait != null)
			{
				action.BaitInfoSelected = new Skills.Fishing.BaitInfo(bait);
			}
			// The fishing is queued as a separate interaction, while this immediate one finishes
			// at once.
			Actor.InteractionQueue.Add(action);

			return true;
		}

		private sealed class Definition : ImmediateInteractionDefinition<Sim, Terrain, FishWithSelectedBait>, IOverridesVisualType
		{
			protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				// Refuses the interaction while the Sim is seated in any boat.
				SittingInBoat boat = a.Posture as SittingInBoat;
				if (boat != null)
				{
					return false;
				}

				return true;
			}

			public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				// The terrain check runs before the base test, so non-fishable hits return
				// Gen_BadTerrainType rather than a generic result.
				if (FishHere.FishTestTerrain(ref parameters) == false)
				{
					return InteractionTestResult.Gen_BadTerrainType;
				}

				InteractionTestResult test = base.Test(ref parameters, ref greyedOutTooltipCallback);
				if (InteractionDefinitionUtilities.IsPass(test))
				{
					ItemTestFunction testfunction = null;

					// Below the live-bait level, NotLiveBait is passed as the item filter. At or
					// above it, no filter is given to FishTestBait.
					if (parameters.Actor.SkillManager.GetSkillLevel(SkillNames.Fishing) < kSkillLevelForLiveBait)
					{
						testfunction = new ItemTestFunction(this.NotLiveBait);
					}
					// FishTestBait's outcome is turned into a plain pass or fail result.
					return InteractionDefinitionUtilities.FromBool(FishHere.FishTestBait(ref parameters, testfunction, 
																							ref greyedOutTooltipCallback) == true);
				}
				else
				{
					return test;
				}
			}

			public InteractionVisualTypes GetVisualType
			{
				get
				{
					return InteractionVisualTypes.Standard;
				}
			}

			private bool NotLiveBait(IGameObject obj, object customData)
			{
				IFishBait bait = obj as IFishBait;
				// Live bait is rejected. Any other bait still has to pass the food-container
				// check.
				return (bait.IsLiveBait == false && NonEmptyServingContainer(obj, customData));
			}

			private bool NonEmptyServingContainer(IGameObject obj, object customData)
			{
				IFoodContainer container = obj as IFoodContainer;
				// Objects that are not food containers always pass; containers pass only while
				// they hold food.
				return (container == null || container.HasFood);
			}

			public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters,
																 out List<TabInfo> listObjs,
																 out List<HeaderInfo> headers,
																 out int NumSelectableRows)
			{
				GameObjectHit hit = parameters.Hit;
                // The fish list for this hit point is used below to colour bait rows whose known
                // catch lives here.
                FishingData fishingData = FishingSpot.GetFishingData(hit.mPoint, hit.mType);
				List<FishType> fishInPond = fishingData.GetFish();

				NumSelectableRows = 1;
				headers = new List<HeaderInfo>();
				headers.Add(new HeaderInfo("Ui/Caption/ObjectPicker:Bait", "Ui/Caption/ObjectPicker:BaitTooltip", 210));
				headers.Add(new HeaderInfo("Ui/Caption/ObjectPicker:Quality", "Ui/Caption/ObjectPicker:QualityTooltip"));
				headers.Add(new HeaderInfo("Ui/Caption/ObjectPicker:FishCaught", "Ui/Caption/ObjectPicker:FishCaughtTooltip"));

				listObjs = new List<TabInfo>();
				ThumbnailKey unknown = new ThumbnailKey(new ResourceKey(kIconNameHash, 0x2F7D0004, 0), ThumbnailSize.Medium);
				ThumbnailKey questionMark = new ThumbnailKey(new ResourceKey(kIconQuestionMarkHash, 0x2F7D0004,
                                    0), ThumbnailSize.Medium);
			
				List<IFishBait> bait;
				if (parameters.Actor.SkillManager.GetSkillLevel(SkillNames.Fishing) < kSkillLevelForLiveBait)
				{
					bait = parameters.Actor.Inventory.FindAll<IFishBait>(true, new ItemTestFunction(NotLiveBait));
				}
				else
				{
					bait = parameters.Actor.Inventory.FindAll<IFishBait>(true, new ItemTestFunction(NonEmptyServingContainer));
				}

				List<RowInfo> rows = new List<RowInfo>();
				List<ColumnInfo> columns;

				columns = new List<ColumnInfo>();
				// The first row has a null object, which is the No Bait choice that Run treats as
				// fishing without bait.
				columns.Add(new ThumbAndTextColumn(unknown, Localization.LocalizeString("Gameplay/Objects/Fishing:NoBait")));
				columns.Add(new TextColumn(""));
				(columns[1] as TextColumn).SortValue = -1;
				columns.Add(new ThumbAndTextColumn(unknown, ""));
				Skills.Fishing fishingSkill = parameters.Actor.SkillManager.GetSkill<Skills.Fishing>(SkillNames.Fishing);
				RowInfo rowInfo = new RowInfo(null, columns);
				rows.Add(rowInfo);

				// Get the best bait for each kind of bait
				Dictionary<string, IFishBait> baitDic = new Dictionary<string, IFishBait>();

				// Keeps one item per bait Key, replacing it only when a later item has strictly
				// higher quality. For two items of one key with qualities 3 and 5, the 5 is kept;
				// on a tie the first one found stays.
				foreach (IFishBait aBait in bait)
				{
					if (baitDic.ContainsKey(aBait.Key) == false || aBait.GetQuality() > baitDic[aBait.Key].GetQuality())
					{
						baitDic[aBait.Key] = aBait;
					}
				}

				foreach(KeyValuePair<String, IFishBait> baitPair in baitDic)
				{
					IFishBait aBait = baitPair.Value;
					columns = new List<ColumnInfo>();
					columns.Add(new ThumbAndTextColumn((aBait as IGameObject).GetThumbnailKey(), (aBait as IGameObject).GetLocalizedName()));
					rowInfo = new RowInfo(aBait, columns);

					columns.Add(new TextColumn(QualityHelper.GetQualityLocalizedString(aBait.GetQuality())));
					(columns[columns.Count - 1] as TextColumn).SortValue = (int)aBait.GetQuality();

					FishType caughtFishType;
					FishData fishData;
					// When the skill knows which fish this bait catches, the third column shows
					// that fish. The row turns green if that fish lives at this water point.
					if (fishingSkill.BaitForFishKnown(aBait, out caughtFishType, out fishData))
					{
						if(fishInPond.Contains(caughtFishType))
						{
							rowInfo.TextColor = new Color(17, 153, 0);
						}
						columns.Add(new ThumbAndTextColumn(fishData.IngredientData.GetThumbnailKey(), fishData.IngredientData.Name));
					}
					else
					{
						// Bait whose catch is unknown shows a question mark with no name.
						columns.Add(new ThumbAndTextColumn(questionMark, ""));
					}

					rows.Add(rowInfo);
				}

				TabInfo tab = new TabInfo("Coupon", 
                        Localization.LocalizeString("Ui/Caption/ObjectPicker:BaitTab"), rows);
				listObjs.Add(tab);
			}
		}
	}

	/// <summary>
	/// Runs on a FishingSpot but does the fishing through FishHere on the terrain at the spot's
	/// position.
	/// </summary>
	public class FishAutonomously : Interaction<Sim, FishingSpot>
	{
		public static readonly InteractionDefinition Singleton = new Definition();

		protected override bool Run()
		{
			FishHere fishHere = FishHere.Singleton.CreateInstance(Terrain.Singleton, Actor,
															GetPriority(), true, true) as FishHere;
			// FishHere needs a hit point, so one is faked at the fishing spot's position.
			fishHere.Hit = InteractionInstance.CreateFakeGameObjectHit(Target.Position);
			// Pushed as a continuation, so fishing follows directly from this interaction.
			Actor.InteractionQueue.PushAsContinuation(fishHere, true);

			return true;
		}

		private sealed class Definition : InteractionDefinition<Sim, FishingSpot, FishAutonomously>
		{
			protected override string GetInteractionName(Sim actor, FishingSpot target, InteractionObjectPair iop)
			{
				return Localization.LocalizeString("Gameplay/Objects/Fishing:Fish");
			}

			protected override bool Test(Sim a, FishingSpot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				return true;
			}

			public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				// Builds the same parameters FishHere would receive: a fake hit at the spot, and a
				// pair on the terrain that carries this pair's tuning. The test is then delegated
				// to FishHere, so autonomy only picks a spot where fishing would pass.
				if (parameters.Autonomous)
				{
					GameObjectHit hit = InteractionInstance.CreateFakeGameObjectHit(parameters.Target.Position);
					InteractionObjectPair water = new IopWithCustomTuning(FishHere.Singleton, Terrain.Singleton, parameters.InteractionObjectPair.Tuning, parameters.Target.GetType());
					InteractionInstanceParameters fishingParams = new InteractionInstanceParameters(water, parameters.Actor, parameters.Priority,
																									parameters.Autonomous, parameters.CancellableByPlayer,
																									hit);

					return FishHere.Singleton.Test(ref fishingParams, ref greyedOutTooltipCallback);
				}
				else
				{
					// Direct player use is refused; this interaction exists only for autonomy.
					return InteractionTestResult.Gen_NotAutonomous;
				}
			}
		}
	}
}
