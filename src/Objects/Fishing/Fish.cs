/*
 * Defines the fish ingredient object together with the static catalogue of fish species it draws
 * on. ParseFishData reads the "Fishing" XML tables once, filling sFishData with one FishData per
 * species whose product version is installed; every later step reads that shared dictionary, and
 * Shutdown empties it. The factory methods (CreateFish, CreateFishOfRandomWeight, MakeFish,
 * CloneForOmniPlant) pass species, weight and catcher through FishInitParameters, which OnCreation
 * reads back before SetupData links the instance to its species entry. Weight then drives price
 * (Cost), quality (GetQuality) and the catch message. The nested types add cat and tank
 * interactions, a debug spawner and a donation filter that can be saved and restored.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Objects.Misc;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects.Alchemy;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Utilities;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.UI.ObjectPicker;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using static Sims3.Gameplay.ActorSystems.OccultMermaid;

namespace Sims3.Gameplay.Objects.Fishing
{
	public class Fish : Ingredient, GameObject.IDoNotDuplicateOnClone, IDonatable, ICatPrey, IPetCarryable, ICarryableHasProductVersion, IScubaCollectible, INotHauntable
	{
		/// <summary>
		/// Fish-holding object that ScoreFish asks for the fish it holds and whether that fish is
		/// dead.
		/// </summary>
		[Persistable]
		public interface IFishBowl : IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
		{
			Fish FishInBowl { get; }
			bool FishIsDead { get; }
		}

		/// <summary>
		/// Debug interaction that fills the actor's inventory with ten fish of every species except
		/// Box, first added one by one and then as stacks.
		/// </summary>
		public class DEBUG_GetAllFish : ImmediateInteraction<Sim, Sim>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ImmediateInteractionDefinition<Sim, Sim, DEBUG_GetAllFish>
			{
				protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
				{
					return "Get Fish";
				}

				public override string[] GetPath(bool isFemale)
				{
					return new string[]
					{
						"Skills..."
					};
				}

				/// <summary>
				/// Offered only when the sim targets itself.
				/// </summary>
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return a == target;
				}
			}

			public static readonly InteractionDefinition Singleton = new DEBUG_GetAllFish.Definition();

			protected override bool Run()
			{
				List<Fish> list = new List<Fish>();
				foreach (FishType current in Fish.sFishData.Keys)
				{
					if (current != FishType.Box)
					{
						// Weight is random per fish and the catcher is the actor, so each fish
						// gets a "caught by" line.
						for (int i = 0; i < 10; i++)
						{
							list.Add(Fish.CreateFishOfRandomWeight(current, base.Actor.SimDescription));
						}
					}
				}
				foreach (Fish current2 in list)
				{
					base.Actor.Inventory.TryToAdd(current2);
				}
				// Yields to the simulator between the two batches.
				Simulator.Sleep(0u);
				// Builds one list of ten new fish per species; num counts only the species kept,
				// so it indexes the list just added.
				List<List<IGameObject>> list2 = new List<List<IGameObject>>();
				int num = 0;
				foreach (FishType current3 in Fish.sFishData.Keys)
				{
					if (current3 != FishType.Box)
					{
						list2.Add(new List<IGameObject>());
						for (int j = 0; j < 10; j++)
						{
							list2[num].Add(Fish.CreateFishOfRandomWeight(current3, base.Actor.SimDescription));
						}
						num++;
					}
				}
				foreach (List<IGameObject> current4 in list2)
				{
					base.Actor.Inventory.TryToAddStack(current4);
				}
				return true;
			}
		}

		/// <summary>
		/// Runs the feed interaction of every fish container on the lot with hungry fish, nearest
		/// first, then shows one notification.
		/// </summary>
		public class FeedAllFishOnLot : Interaction<Sim, IFishContainer>
		{
			private sealed class Definition : InteractionDefinition<Sim, IFishContainer, Fish.FeedAllFishOnLot>
			{
				public override string GetInteractionName(ref InteractionInstanceParameters parameters)
				{
					return Localization.LocalizeString("Gameplay/Objects/Decorations/FishBowlBase/FeedAllFishOnLot/FeedAllFish:InteractionName", new object[0]);
				}

				/// <summary>
				/// Offered only if the lot holds more than one container and at least two of them
				/// report hungry fish; the loop stops at the second hit.
				/// </summary>
				protected override bool Test(Sim a, IFishContainer target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (Queries.CountObjects<IFishContainer>(target.LotCurrent) > 1u)
					{
						int num = 0;
						foreach (IFishContainer current in target.LotCurrent.GetObjects<IFishContainer>())
						{
							if (current.HasHungryFish() && ++num == 2)
							{
								return true;
							}
						}
					}
					return false;
				}
			}

			public static readonly InteractionDefinition Singleton = new Fish.FeedAllFishOnLot.Definition();

			/// <summary>
			/// Filter for GetClosestObject: accepts only containers that still have hungry fish.
			/// </summary>
			private static bool IsValidFishContainer(IGameObject obj, ref float score)
			{
				IFishContainer fishContainer = obj as IFishContainer;
				return fishContainer != null && fishContainer.HasHungryFish();
			}

			protected override bool Run()
			{
				// Containers already fed go into this list, which GetClosestObject skips, so no
				// container is visited twice.
				List<IFishContainer> list = new List<IFishContainer>();
				IFishContainer closestObject;
				do
				{
					closestObject = GlobalFunctions.GetClosestObject<IFishContainer>(base.Actor, true, true, list, new GlobalFunctions.FindObjectValidityTest(Fish.FeedAllFishOnLot.IsValidFishContainer));
					if (closestObject != null)
					{
						list.Add(closestObject);
						// Runs each container's own feed interaction inline with this
						// interaction's priority, autonomy and cancel setting instead of queueing
						// it.
						InteractionInstance interactionInstance = closestObject.GetFeedDefinition().CreateInstance(closestObject, base.Actor, base.GetPriority(), base.Autonomous, base.CancellableByPlayer);
						try
						{
							// If one feeding fails, the whole run stops and reports failure
							// without the notification.
							if (!interactionInstance.RunInteractionWithoutCleanup())
							{
								return false;
							}
						}
						finally
						{
							// Cleanup runs on every path, including the early return above.
							interactionInstance.Cleanup();
						}
					}
				}
				while (closestObject != null);
				base.Actor.ShowTNSIfSelectable(Localization.LocalizeString("Gameplay/Objects/Decorations/FishBowlBase:AllFed", new object[0]), StyledNotification.NotificationStyle.kSystemMessage, ObjectGuid.InvalidObjectGuid, base.Actor.ObjectId);
				return true;
			}
		}

		/// <summary>
		/// Cat interaction: route near a fish container, play a watch loop, and let passing sims
		/// laugh at the cat until the container has no fish left.
		/// </summary>
		public class WatchFish : Interaction<Sim, IFishContainer>
		{
			private sealed class Definition : InteractionDefinition<Sim, IFishContainer, Fish.WatchFish>
			{
				/// <summary>
				/// Greys out with a "no fish" tooltip when the container is empty.
				/// </summary>
				protected override bool Test(Sim a, IFishContainer target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (!target.HasFish())
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString("Sims3/Gameplay/Objects/Decorations/FishBowlBase:NoFish", new object[0]));
						return false;
					}
					return true;
				}
			}

			[TunableComment("Broadcaster parameters for when a sim see's the cat watching the fish and will laugh."), Tunable]
			private static ReactionBroadcasterParams kLaughAtCatBroadcastParams = new ReactionBroadcasterParams();

			[TunableComment("The chance a sim will react to the cat watching the fish, when they walk through the broadcaster. (0.0 - 1.0)"), Tunable]
			private static float kChanceToLaughAtCat = 0.75f;

			public static readonly InteractionDefinition Singleton = new Fish.WatchFish.Definition();

			/// <summary>
			/// Live while the watch loop runs; KillBroadcaster ends it and sets it to null.
			/// </summary>
			private ReactionBroadcaster mLaughAtCatBroadcaster;

			/// <summary>
			/// Broadcaster callback: with chance kChanceToLaughAtCat (0.75 gives three in four) the
			/// entering sim plays a laugh reaction aimed at the cat.
			/// </summary>
			private void OnEnterLaughAtCatBroadcaster(Sim s, ReactionBroadcaster broadcaster)
			{
				if (!RandomUtil.RandomChance01(Fish.WatchFish.kChanceToLaughAtCat))
				{
					return;
				}
				s.PlayReaction(ReactionTypes.LaughAt, base.Actor, ReactionSpeed.NowOrLater);
			}

			/// <summary>
			/// Safe to call twice: the null check and reset make the second call a no-op, which
			/// Cleanup relies on after Run has already ended the broadcast.
			/// </summary>
			private void KillBroadcaster()
			{
				if (this.mLaughAtCatBroadcaster != null)
				{
					this.mLaughAtCatBroadcaster.EndBroadcast();
					this.mLaughAtCatBroadcaster = null;
				}
			}

			protected override bool Run()
			{
				// Two-element radius array from the container: index 0 is the minimum and
				// preferred distance, index 1 the maximum.
				float[] array;
				if (base.Actor.IsKitten)
				{
					array = base.Target.KittenWatchDistance;
				}
				else
				{
					array = base.Target.CatWatchDistance;
				}
				// Takes the bounding box centre in x and z, with y left at zero, then moves it to
				// world space through the target's transform.
				BoundingBox boundingBox = base.Target.BoundingBox;
				Vector3 zero = Vector3.Zero;
				zero.x = (boundingBox.min.x + boundingBox.max.x) * 0.5f;
				zero.z = (boundingBox.min.z + boundingBox.max.z) * 0.5f;
				Vector3 vector = base.Target.Transform * zero;
				Sims3.SimIFace.RouteDestinations.RadialRangeDestination radialRangeDestination = new Sims3.SimIFace.RouteDestinations.RadialRangeDestination();
				radialRangeDestination.mTargetObject = base.Target;
				radialRangeDestination.mCenterPoint = vector;
				radialRangeDestination.mConeVector = -base.Target.ForwardVector;
				// A cone angle of 2π radians allows any direction around the centre; facing is set
				// toward the object.
				radialRangeDestination.mfConeAngle = 6.28318548f;
				radialRangeDestination.mfPreferredRadius = array[0];
				radialRangeDestination.mfMinRadius = array[0];
				radialRangeDestination.mfMaxRadius = array[1];
				radialRangeDestination.mFacingPreference = RouteOrientationPreference.TowardsObject;
				radialRangeDestination.ScoreFunctionWeights[2u] = 1f;
				Route route = base.Actor.CreateRoute();
				route.AddDestination(radialRangeDestination);
				route.SetOption(Route.RouteOption.GenerateDetourPoint, true);
				route.Plan();
				// If the cat cannot reach a spot, the interaction ends before any animation or
				// commodity update starts.
				if (!base.Actor.DoRoute(route))
				{
					return false;
				}
				base.Actor.RouteTurnToFace(base.Target.Position);
				base.StandardEntry();
				base.BeginCommodityUpdates();
				base.EnterStateMachine("catwatchfish", "Enter", "x");
				// Created after the state machine enters so reactions only fire during the watch
				// itself.
				this.mLaughAtCatBroadcaster = new ReactionBroadcaster(base.Actor, Fish.WatchFish.kLaughAtCatBroadcastParams, new ReactionBroadcaster.BroadcastCallback(this.OnEnterLaughAtCatBroadcaster));
				EventTracker.SendEvent(EventTypeId.kWatchFishInBowl, base.Actor, base.Target);
				base.AnimateSim("Loop");
				// Loops until LoopDelegate adds Finished or another exit reason arrives; the
				// broadcaster is then ended before the exit animation.
				base.DoLoop(ExitReason.Default, new InteractionInstance.InsideLoopFunction(this.LoopDelegate), null);
				this.KillBroadcaster();
				base.EndCommodityUpdates(true);
				base.AnimateSim("Exit");
				base.StandardExit();
				return true;
			}

			/// <summary>
			/// Called each loop tick; ends the watch once the container holds no fish.
			/// </summary>
			public void LoopDelegate(StateMachineClient smc, InteractionInstance.LoopData ld)
			{
				if (!base.Target.HasFish())
				{
					base.Actor.AddExitReason(ExitReason.Finished);
				}
			}

			/// <summary>
			/// Also ends the broadcaster here so it does not outlive an interaction that stops
			/// before Run reaches its own KillBroadcaster call.
			/// </summary>
			public override void Cleanup()
			{
				base.Cleanup();
				this.KillBroadcaster();
			}
		}

		/// <summary>
		/// Donation filter for fish: either any fish, or a chosen list of ingredient keys picked in
		/// a dialog and saved through Import and Export.
		/// </summary>
		public class FishDonatableDefinition : DonatableComponent.DonatableDefinition
		{
			private const string kLocalizationKey = "Gameplay/ObjectComponents/DonatableComponent/Definitions/Fish";

			/// <summary>
			/// Format number written by Export; Import treats a stored value of 1 as the
			/// single-type layout and anything else as the list layout.
			/// </summary>
			private const int kVersion = 2;

			/// <summary>
			/// Ingredient keys of the accepted species; the public constructor leaves this unset,
			/// the private one and Import create an empty list.
			/// </summary>
			private List<string> mFishTypes;

			private const uint kHashVersion = 4078876059u;

			private const uint kHashFishType = 3138431375u;

			/// <summary>
			/// Count key for the list layout; item i is stored under this key plus 1 plus i.
			/// </summary>
			private const uint kHashFishTypes = 139499566u;

			public override DonatableComponent.DonatableType Type
			{
				get
				{
					return DonatableComponent.DonatableType.Fish;
				}
			}

			/// <summary>
			/// Default definition, which accepts any fish.
			/// </summary>
			public FishDonatableDefinition()
			{
				this.mAny = true;
			}

			/// <summary>
			/// Used by GetAllDefinedItems to build the "any fish" and "specific fish" choices.
			/// </summary>
			private FishDonatableDefinition(bool isAny) : base(false)
			{
				this.mFishTypes = new List<string>();
				this.mAny = isAny;
			}

			private static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString("Gameplay/ObjectComponents/DonatableComponent/Definitions/Fish:" + name, parameters);
			}

			public override string Name
			{
				get
				{
					if (this.mAny)
					{
						return Fish.FishDonatableDefinition.LocalizeString("AnyFish", new object[0]);
					}
					return Fish.FishDonatableDefinition.LocalizeString("SpecifyFish", new object[0]);
				}
			}

			/// <summary>
			/// For a specific list, joins each species' display name with the localized separator
			/// and trims the separator characters off the end.
			/// </summary>
			public override string Text
			{
				get
				{
					if (this.mAny)
					{
						return Fish.FishDonatableDefinition.LocalizeString("AnyFish", new object[0]);
					}
					string text = string.Empty;
					string text2 = Fish.FishDonatableDefinition.LocalizeString("ListSeparator", new object[0]);
					foreach (string current in this.mFishTypes)
					{
						text = text + IngredientData.NameToDataMap[current].Name + text2;
					}
					return text.TrimEnd(text2.ToCharArray());
				}
			}

			/// <summary>
			/// All "any" definitions share hash 0; specific ones hash by their list object.
			/// </summary>
			public override int GetHashCode()
			{
				if (!this.mAny)
				{
					return this.mFishTypes.GetHashCode();
				}
				return 0;
			}

			/// <summary>
			/// Matches when both have the same mAny and every key in the other definition's list is
			/// also in this one; an unset list on the other side counts as empty.
			/// </summary>
			public override bool Equals(object obj)
			{
				Fish.FishDonatableDefinition fishDonatableDefinition = obj as Fish.FishDonatableDefinition;
				if (fishDonatableDefinition != null && fishDonatableDefinition.mAny == this.mAny)
				{
					foreach (string current in fishDonatableDefinition.mFishTypes ?? new List<string>())
					{
						if (!this.mFishTypes.Contains(current))
						{
							return false;
						}
					}
					return true;
				}
				return false;
			}

			/// <summary>
			/// Offers the two choices: any fish, then a species list to fill in CustomAction.
			/// </summary>
			public override ICollection<IDonatableDefinition> GetAllDefinedItems()
			{
				ICollection<IDonatableDefinition> collection = new List<IDonatableDefinition>();
				collection.Add(new Fish.FishDonatableDefinition(true));
				collection.Add(new Fish.FishDonatableDefinition(false));
				return collection;
			}

			/// <summary>
			/// A fish qualifies if this is the default definition, if it accepts any fish, or if
			/// its ingredient key is in the list.
			/// </summary>
			public override bool IsObjectDonatable(IGameObject obj)
			{
				Fish fish = obj as Fish;
				return fish != null && (this.mIsDefaultDefinition || (this.mAny || this.mFishTypes.Contains(fish.Data.Key)));
			}

			/// <summary>
			/// For a specific definition, shows a picker of every species that has ingredient data,
			/// with the previous definition's species preselected; chosen keys are appended to
			/// mFishTypes. Returns false if the picker returns nothing.
			/// </summary>
			public override bool CustomAction(IDonatableDefinition previousDefinition)
			{
				if (!this.mAny)
				{
					List<HeaderInfo> list = new List<HeaderInfo>();
					list.Add(new HeaderInfo("Gameplay/ObjectComponents/DonatableComponent/Definitions/Fish:DialogHeader", "Gameplay/ObjectComponents/DonatableComponent/Definitions/Fish:DialogHeader", 256));
					List<TabInfo> list2 = new List<TabInfo>();
					list2.Add(new TabInfo(string.Empty, string.Empty, new List<RowInfo>()));
					List<RowInfo> list3 = new List<RowInfo>();
					Fish.FishDonatableDefinition fishDonatableDefinition = previousDefinition as Fish.FishDonatableDefinition;
					foreach (FishData current in Fish.sFishData.Values)
					{
						// Species without ingredient data cannot be picked.
						if (current.IngredientData != null)
						{
							List<ColumnInfo> list4 = new List<ColumnInfo>();
							list4.Add(new ThumbAndTextColumn(current.IngredientData.GetThumbnailKey(), Localization.LocalizeString(current.StringKeyName, new object[0])));
							RowInfo rowInfo = new RowInfo(current.IngredientData.Key, list4);
							list2[0].RowInfo.Add(rowInfo);
							if (fishDonatableDefinition != null && fishDonatableDefinition.mFishTypes != null && fishDonatableDefinition.mFishTypes.Contains(current.IngredientData.Key))
							{
								list3.Add(rowInfo);
							}
						}
					}
					if (list2.Count > 0)
					{
						List<RowInfo> list5 = ObjectPickerDialog.Show(Fish.FishDonatableDefinition.LocalizeString("DialogTitle", new object[0]), Localization.LocalizeString("Ui/Caption/ObjectPicker:OK", new object[0]), Localization.LocalizeString("Ui/Caption/ObjectPicker:Cancel", new object[0]), list2, list, -1, list3, false);
						if (list5 != null && list5.Count > 0)
						{
							foreach (RowInfo current2 in list5)
							{
								this.mFishTypes.Add((string)current2.Item);
							}
							return true;
						}
					}
					return false;
				}
				return true;
			}

			/// <summary>
			/// Restores the species list; the version read defaults to 1 when missing, so data
			/// without a version key is read in the single-type layout.
			/// </summary>
			public override bool Import(IPropertyStreamReader reader)
			{
				this.mFishTypes = new List<string>();
				int num;
				reader.ReadInt32(4078876059u, out num, 1);
				if (num == 1)
				{
					ulong key;
					// Single-type layout: one FishType value, kept only if that species is loaded,
					// and stored as its ingredient key.
					reader.ReadUint64(3138431375u, out key, 6412844508819514064uL);
					FishData fishData;
					if (Fish.sFishData.TryGetValue((FishType)key, out fishData))
					{
						this.mFishTypes.Add(fishData.IngredientData.Key);
					}
				}
				else
				{
					int num2;
					reader.ReadInt32(139499566u, out num2, 0);
					// List layout: reads each key in turn and drops any that no longer names a
					// known ingredient, so the list can come back shorter than saved.
					for (int i = 0; i < num2; i++)
					{
						string text;
						reader.ReadString(139499567u + (uint)i, out text, string.Empty);
						if (IngredientData.NameToDataMap.ContainsKey(text))
						{
							this.mFishTypes.Add(text);
						}
					}
				}
				return base.Import(reader);
			}

			/// <summary>
			/// Always writes the list layout with version 2; with no list, only the version and
			/// base data are written.
			/// </summary>
			public override bool Export(IPropertyStreamWriter writer)
			{
				writer.WriteInt32(4078876059u, 2);
				if (this.mFishTypes != null)
				{
					writer.WriteInt32(139499566u, this.mFishTypes.Count);
					for (int i = 0; i < this.mFishTypes.Count; i++)
					{
						writer.WriteString(139499567u + (uint)i, this.mFishTypes[i]);
					}
				}
				return base.Export(writer);
			}
		}

		/// <summary>
		/// Species catalogue keyed by FishType, filled by ParseFish and cleared by Shutdown; read
		/// by almost every member here.
		/// </summary>
		public static Dictionary<FishType, FishData> sFishData = new Dictionary<FishType, FishData>();

		/// <summary>
		/// Number of levels above a species' level at which the expected weight reaches its
		/// maximum; ParseFish divides the weight range by it.
		/// </summary>
		[Tunable, TunableComment("Defines slope for fish size vs. skill, this many levels above fish level, you should tend to catch perfect fish.")]
		private static float kLevelsAboveForMaxWeight = 5f;

		[Tunable, TunableComment("Bonus added to your current skill level when determining base fish size.")]
		private static float kQualitySkillLevelBonus = 0.5f;

		/// <summary>
		/// Half-width of the random weight spread in CreateFish, as a fraction of the expected
		/// weight.
		/// </summary>
		[Tunable]
		private static float kPercentVarianceForFishWeight = 0.4f;

		/// <summary>
		/// Fraction of the expected weight within which a catch counts as a neutral reaction.
		/// </summary>
		[Tunable]
		private static float kPercentVarianceNeutralReaction = 0.05f;

		/// <summary>
		/// Expected weight grows by this fraction for each earlier catch of the same species.
		/// </summary>
		[Tunable]
		private static float kPercentSizeIncreasePerFishCaught = 0.05f;

		[Tunable, TunableComment("Multiplier applied to fish skill gain if first time catch.")]
		private static float kMultiplierOnFishSkillForFirstTimeCatch = 1.2f;

		[Tunable, TunableComment("Multiplier on weight for sims who have become a ichthyologist.")]
		private static float kMultiplierFishWeightForIchthyologist = 1.2f;

		/// <summary>
		/// Overwritten by ParseFish with the Goldfish row's minimum price.
		/// </summary>
		public static int kCostOfNewGoldfish = 0;

		private const string kWorldModelName = "catHuntFish";

		private const string kPetCarryModelName = "accessoryCatHuntFish";

		/// <summary>
		/// Property-stream keys for ExportContent and ImportContent.
		/// </summary>
		private const uint kFishType = 122118566u;

		private const uint kFishingSim = 122118569u;

		private const uint kWeight = 122118572u;

		private const uint kMounted = 122118576u;

		private const uint kIsBornInTank = 122118592u;

		private float mWeight;

		private FishData mData;

		private FishType mFishType;

		private SimDescription mFishingSim;

		private bool mMounted;

		private bool mIsBornInTank;

		/// <summary>
		/// Set by fish containers; keeps the fish from being marked unconscious in the world.
		/// </summary>
		public bool InFishBowl;

		/// <summary>
		/// Reads the Fishing tables in order: fish first, then spawners, global spawners and box
		/// items, each handed to its own parser; a missing table is passed as null.
		/// </summary>
		public static void ParseFishData()
		{
			XmlDbData xmlDbData = XmlDbData.ReadData("Fishing");
			XmlDbTable table = null;
			xmlDbData.Tables.TryGetValue("Fish", out table);
			Fish.ParseFish(table);
			xmlDbData.Tables.TryGetValue("Spawner", out table);
			FishingSpot.ParseFishingSpots(table);
			xmlDbData.Tables.TryGetValue("GlobalSpawner", out table);
			FishingSpot.ParseGlobalFishingSpots(table);
			xmlDbData.Tables.TryGetValue("BoxItems", out table);
			FishHere.ParseBoxData(table);
		}

		/// <summary>
		/// Each row is added only if its Hex column parses to a FishType and its CodeVersion is
		/// installed; a duplicate FishType would make Dictionary.Add throw.
		/// </summary>
		private static void ParseFish(XmlDbTable table)
		{
			if (table == null)
			{
				return;
			}
			foreach (XmlDbRow row in table.Rows)
			{
				FishType fishType;
				ProductVersion version;
				if (ParserFunctions.TryParseEnum<FishType>(row["Hex"], out fishType, FishType.None) && row.TryGetEnum<ProductVersion>("CodeVersion", out version, ProductVersion.BaseGame) && GameUtils.IsInstalled(version))
				{
					FishData fishData = new FishData();
					fishData.Version = version;
					fishData.StringKeyName = "Gameplay/Excel/Fishing/Fish:" + row["Name"];
					fishData.StringKeyDescription = "Gameplay/Excel/Fishing/Fish:" + row["Description"];
					fishData.Rarity = "Gameplay/Excel/RockGemMetal/Rarity:" + row["Rarity"];
					fishData.MedatorName = row["MedatorName"];
					fishData.LocationFound = (WaterTypes)ParserFunctions.ParseInt(row["WaterTypes"], 0);
					fishData.PrefferedBait = row["Bait"];
					fishData.Level = ParserFunctions.ParseInt(row["Level"], 1);
					fishData.MinWeight = ParserFunctions.ParseFloat(row["MinWeight"], 0.1f);
					fishData.MaxWeight = ParserFunctions.ParseFloat(row["MaxWeight"], 10f);
					fishData.OverMax = ParserFunctions.ParseBool(row["OverMax"]);
					fishData.MinPrice = ParserFunctions.ParseInt(row["MinPrice"], 100);
					// Price grows linearly with weight: with MinPrice 100, MaxPrice 1000 and
					// weights 1 to 11, the slope is 900 / 10 = 90 per unit of weight.
					float weightRange = fishData.MaxWeight - fishData.MinWeight;
					fishData.PriceWeightSlope = (ParserFunctions.ParseInt(row["MaxPrice"], 1000) - fishData.MinPrice) / weightRange;
					fishData.SkillPoints = ParserFunctions.ParseFloat(row["SkillPoints"], 30f);
					// Expected weight rises by this much per skill level above the species level;
					// with range 10 and kLevelsAboveForMaxWeight 5 that is 2 per level.
					fishData.WeightSkillSlope = weightRange / Fish.kLevelsAboveForMaxWeight;
					ParserFunctions.TryParseEnum<EffectSize>(row["EffectSize"], out fishData.EffectSize, EffectSize.Small);
					// Store price stays -1 unless the row allows store purchase, then it is the
					// minimum price.
					int storePrice = -1;
					if (ParserFunctions.ParseBool(row["CanBuyFromStore"]))
					{
						storePrice = fishData.MinPrice;
					}
					if (fishType == FishType.Goldfish)
					{
						Fish.kCostOfNewGoldfish = fishData.MinPrice;
					}
					fishData.FishBowlMaterialState = row["FishBowlMaterialState"];
					string ingredientKey = row["Ingredient_Key"];
					// Rows with no Ingredient_Key get no IngredientData; such species are skipped
					// by the picker, GetFishInfo and random selection.
					if (!string.IsNullOrEmpty(ingredientKey))
					{
						WorldName requiredWorld;
						ParserFunctions.TryParseEnum<WorldName>(row["RequiredWorld"], out requiredWorld, WorldName.Undefined);
						fishData.IngredientData = new IngredientData(ingredientKey, fishData.StringKeyName, row["Model_Name"], ParserFunctions.ParseFloat(row["Fertilizer_Value"], float.MinValue), ParserFunctions.ParseInt(row["Fertilizer_Days"], -1), storePrice, requiredWorld, version, version);
					}
					// Cat prey data is parsed only when EP5 is installed, matching OnStartup,
					// which adds the hunting component only then.
					if (GameUtils.IsInstalled(ProductVersion.EP5))
					{
						fishData.ParseCatHuntingDataRow(row);
					}
					fishData.EdibleRawAnimation = row["EdibleRawAnimation"];
					Fish.sFishData.Add(fishType, fishData);
				}
			}
			// Reports one less than the number of species loaded.
			Sims3.Gameplay.Skills.Fishing.NumberOfFishTypes = Fish.sFishData.Count - 1;
		}

		/// <summary>
		/// Builds one collection row per species with ingredient data, with a record text formatted
		/// with 0.
		/// </summary>
		public static List<CollectionRowInfo> GetFishInfo()
		{
			List<CollectionRowInfo> list = new List<CollectionRowInfo>();
			foreach (FishType current in Fish.sFishData.Keys)
			{
				FishData fishData = Fish.sFishData[current];
				if (fishData.IngredientData == null)
				{
					continue;
				}
				list.Add(new CollectionRowInfo(Localization.LocalizeString(fishData.StringKeyName, new object[0]), Localization.LocalizeString(fishData.Rarity, new object[0]), 0, fishData.IngredientData.GetThumbnailKey(ThumbnailSize.Medium), fishData.Version, Localization.LocalizeString("Gameplay/Skills/Fishing/Fish:Record01", new object[]
				{
					0
				}), ""));
			}
			return list;
		}

		public static void Shutdown()
		{
			Fish.sFishData.Clear();
		}

		/// <summary>
		/// Description of the sim who caught this fish; null for store-bought or tank-born fish.
		/// </summary>
		public SimDescription FishingSim
		{
			get
			{
				return this.mFishingSim;
			}
		}

		public override CraftType CraftType
		{
			get
			{
				return CraftType.Fish;
			}
		}

		public override bool IsLiveBait
		{
			get
			{
				return true;
			}
		}

		public FishType Type
		{
			get
			{
				return this.mFishType;
			}
		}

		public EffectSize EffectSize
		{
			get
			{
				return this.mData.EffectSize;
			}
		}

		public string MedatorName
		{
			get
			{
				return this.mData.MedatorName;
			}
		}

		public bool Mounted
		{
			get
			{
				return this.mMounted;
			}
			set
			{
				this.mMounted = value;
			}
		}

		public string EdibleRawAnimation
		{
			get
			{
				return this.mData.EdibleRawAnimation;
			}
		}

		public ProductVersion Version
		{
			get
			{
				return this.mData.Version;
			}
		}

		/// <summary>
		/// Linear price by weight; for example weight 4 with minimum 1, slope 90 and MinPrice 100
		/// gives 3 * 90 + 100 = 370. Returns 0 when the species is unknown.
		/// </summary>
		public override int Cost
		{
			get
			{
				if (this.mData == null)
				{
					return 0;
				}
				return (int)((this.mWeight - this.mData.MinWeight) * this.mData.PriceWeightSlope + (float)this.mData.MinPrice);
			}
		}

		public float Weight
		{
			get
			{
				return this.mWeight;
			}
		}

		/// <summary>
		/// Picks the catcher line first, then the born-in-tank line, and otherwise calls the fish
		/// store-bought.
		/// </summary>
		public string CaughtByText
		{
			get
			{
				if (this.mFishingSim != null)
				{
					return Localization.LocalizeString(this.mFishingSim.IsFemale, "Gameplay/Objects/Fishing:CaughtBy", new object[]
					{
						this.mFishingSim
					});
				}
				if (this.mIsBornInTank)
				{
					return Localization.LocalizeString("Gameplay/Objects/Fishing:BornInTank", new object[0]);
				}
				return Localization.LocalizeString("Gameplay/Objects/Fishing:StoreBought", new object[0]);
			}
		}

		public string WorldModelName
		{
			get
			{
				return kWorldModelName;
			}
		}

		public override string CarryModelName
		{
			get
			{
				return "prey";
			}
		}

		/// <summary>
		/// Unconscious only when the hunting component says so and the fish is not in a bowl.
		/// </summary>
		public bool IsUnconscious
		{
			get
			{
				return base.CatHuntingComponent != null && (base.CatHuntingComponent.IsUnconscious && !this.InFishBowl);
			}
		}

		public Fish()
		{
		}

		/// <summary>
		/// Factory methods pass species, weight and catcher through init parameters; a weight of
		/// zero or less falls back to the species minimum, which needs SetupData to have run first.
		/// </summary>
		public override void OnCreation()
		{
			FishInitParameters fishInitParameters = Simulator.GetObjectInitParameters(base.ObjectId) as FishInitParameters;
			if (fishInitParameters != null)
			{
				this.mFishType = fishInitParameters.Type;
				this.mWeight = fishInitParameters.Weight;
				this.mFishingSim = fishInitParameters.FishingSim;
				this.mIsBornInTank = fishInitParameters.IsBornInTank;
				this.SetupData();
				if (this.mWeight <= 0f)
				{
					this.mWeight = this.mData.MinWeight;
				}
			}
			base.OnCreation();
		}

		/// <summary>
		/// Links the species entry; the Box type keeps its FishData but gets no ingredient data or
		/// key.
		/// </summary>
		private void SetupData()
		{
			if (Fish.sFishData.TryGetValue(this.mFishType, out this.mData) && this.mFishType != FishType.Box)
			{
				this.Data = this.mData.IngredientData;
				this.mIngredientKey = this.Data.Key;
			}
		}

		/// <summary>
		/// Adds components and inventory interactions by installed pack; the world MermaidEat
		/// interaction needs both EP10 and EP5, the inventory one only EP10.
		/// </summary>
		public override void OnStartup()
		{
			base.OnStartup();
			if (GameUtils.IsInstalled(ProductVersion.EP5))
			{
				if (this.mData != null)
				{
					base.AddComponent<CatHuntingComponent>(new object[]
					{
						this.mData.PreyData
					});
				}
				else
				{
					base.AddComponent<CatHuntingComponent>(new object[0]);
				}
			}
			base.AddComponent<NameComponent>(new object[0]);
			base.AddInventoryInteraction(HaveFishMounted.Singleton);
			if (GameUtils.IsInstalled(ProductVersion.EP9))
			{
				base.AddInventoryInteraction(ScienceSkill.ScienceAnalyze.Singleton);
			}
			if (GameUtils.IsInstalled(ProductVersion.EP10))
			{
				if (GameUtils.IsInstalled(ProductVersion.EP5))
				{
					base.AddInteraction(MermaidEat.Singleton);
				}
				base.AddInventoryInteraction(MermaidEat.Singleton);
			}
			this.UpdateVisualState();
		}

		/// <summary>
		/// Relinks species data before the base load runs, since species data is not among the
		/// stored fields.
		/// </summary>
		public override void OnLoad()
		{
			this.SetupData();
			base.OnLoad();
		}

		/// <summary>
		/// Adds fish tanks to the inventories a fish may be placed in.
		/// </summary>
		protected override List<Type> GetValidInventories()
		{
			List<Type> validInventories = base.GetValidInventories();
			validInventories.Add(typeof(IFishTank));
			return validInventories;
		}

		/// <summary>
		/// Removes loaded fish whose species has a type but no entry in sFishData, as happens when
		/// its row's product version is not installed.
		/// </summary>
		protected override bool ShouldDeleteDuringPostLoadFixup()
		{
			return this.mFishType != FishType.None && this.mData == null;
		}

		/// <summary>
		/// Splits the weight range into seven equal bands and maps band 0 to 6 onto quality 5 to
		/// 11. With weights 1 to 8 each band is 1 wide, so weight 4.5 lands in band 3 and gives
		/// quality 8; heavier than the maximum caps at band 6.
		/// </summary>
		public override Quality GetQuality()
		{
			int num = 6;
			float num2 = (this.mData.MaxWeight - this.mData.MinWeight) / (float)(num + 1);
			int num3 = (int)((this.mWeight - this.mData.MinWeight) / num2);
			num3 = Math.Min(num3, num);
			return (Quality)(5 + num3);
		}

		public override CookedIngredient ConvertToCookedIngredient()
		{
			return new CookedFish(this);
		}

		protected override string DefineToString()
		{
			if (this.mData == null)
			{
				return base.DefineToString();
			}
			return this.GetLocalizedName();
		}

		public override Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
		{
			string localizedName = this.GetLocalizedName();
			string fishCaughtByText = null;
			FertilizerComponent.FertilizerEffectiveness fertilizerEffectiveness = FertilizerComponent.GetFertilizerEffectiveness(this);
			if (fertilizerEffectiveness != FertilizerComponent.FertilizerEffectiveness.Invalid)
			{
				fishCaughtByText = FertilizerComponent.GetLocalizedFertilizerEffectiveness(fertilizerEffectiveness);
			}
			return new FishTooltip(base.GetThumbnailKey(), localizedName, this.GetQuality(), this.mWeight, this.CaughtByText, fishCaughtByText);
		}

		public override string GetObjectPickerUiName()
		{
			return this.GetLocalizedName() + " (" + QualityHelper.GetQualityLocalizedString(this.GetQuality()) + ")";
		}

		/// <summary>
		/// Four forms: name plus species (with or without mounted wording) when the name component
		/// has a name, the mounted species text, or the plain species name.
		/// </summary>
		public override string GetLocalizedName()
		{
			if (this.mData == null)
			{
				return Localization.LocalizeString("Gameplay/Objects/Fishing:UnknownFish", new object[0]);
			}
			string text = Localization.LocalizeString(this.mData.StringKeyName, new object[0]);
			if (base.NameComponent.Name != null)
			{
				if (this.mMounted)
				{
					return Localization.LocalizeString("Gameplay/Excel/Fishing/Fish:SpeciesWithNameMounted", new object[]
					{
						text,
						base.NameComponent.Name
					});
				}
				return Localization.LocalizeString("Gameplay/Excel/Fishing/Fish:SpeciesWithName", new object[]
				{
					text,
					base.NameComponent.Name
				});
			}
			else
			{
				if (this.mMounted)
				{
					return Localization.LocalizeString("Gameplay/Excel/Fishing/Fish:SpeciesMounted", new object[]
					{
						text,
						base.NameComponent.Name
					});
				}
				return text;
			}
		}

		/// <summary>
		/// Custom name if one is set, otherwise the localized species name.
		/// </summary>
		public string GetNameOrSpecies()
		{
			return base.NameComponent.Name ?? Localization.LocalizeString(this.mData.StringKeyName, new object[0]);
		}

		/// <summary>
		/// Credits the sale to the catcher's fishing skill and sends the sold event; fish with no
		/// catcher do neither.
		/// </summary>
		public override void SoldFor(int value)
		{
			if (this.mFishingSim != null)
			{
				Sims3.Gameplay.Skills.Fishing skill = this.mFishingSim.SkillManager.GetSkill<Sims3.Gameplay.Skills.Fishing>(SkillNames.Fishing);
				if (skill != null)
				{
					skill.FishSold(this.mFishType, value);
					skill.UpdateXpForEarningMoney(value);
				}
				base.SendObjectSoldEvent(this.mFishingSim.CreatedSim);
			}
		}

		public override bool HandToolAllowUserPickup()
		{
			this.UpdateVisualState();
			return true;
		}

		/// <summary>
		/// Placing by hand is allowed only when EP5 is installed, since that pack provides the
		/// in-world model.
		/// </summary>
		public override bool HandToolAllowPlacement(ref string errorStr)
		{
			if (GameUtils.IsInstalled(ProductVersion.EP5))
			{
				this.UpdateVisualState();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Fish stack by species alone, whatever their weight or catcher.
		/// </summary>
		public override bool StacksWith(IGameObject other)
		{
			Fish fish = other as Fish;
			return fish != null && this.Type == fish.Type;
		}

		public override bool IsFeedable()
		{
			return true;
		}

		/// <summary>
		/// Creates an out-of-world copy with the same species, weight and catcher; returns null if
		/// the species is not loaded.
		/// </summary>
		public override IGameObject CloneForOmniPlant()
		{
			FishData fishData;
			if (Fish.sFishData.TryGetValue(this.mFishType, out fishData))
			{
				FishInitParameters initData = new FishInitParameters(this.mFishType, this.mWeight, this.mFishingSim);
				return GlobalFunctions.CreateObjectOutOfWorld(fishData.MedatorName, null, initData) as Fish;
			}
			return null;
		}

		public override AlchemyRecipe.AlchemyIngredientType AlchemyIngredientType
		{
			get
			{
				return AlchemyRecipe.AlchemyIngredientType.Fish;
			}
		}

		/// <summary>
		/// Picks the model state from where the fish is: held by a sim in the world is Carried,
		/// loose in the world is InWorld (and unconscious unless in a bowl), and not in the world
		/// is InInventory.
		/// </summary>
		private void UpdateVisualState()
		{
			if (GameUtils.IsInstalled(ProductVersion.EP5))
			{
				Sim sim = base.Parent as Sim;
				bool inWorld = base.InWorld;
				if (sim != null)
				{
					if (inWorld)
					{
						this.UpdateVisualState(CatHuntingComponent.CatHuntingModelState.Carried);
						return;
					}
				}
				if (inWorld)
				{
					this.UpdateVisualState(CatHuntingComponent.CatHuntingModelState.InWorld);
					if (base.CatHuntingComponent != null)
					{
						base.CatHuntingComponent.IsUnconscious = !this.InFishBowl;
						return;
					}
				}
				else
				{
					this.UpdateVisualState(CatHuntingComponent.CatHuntingModelState.InInventory);
					return;
				}
			}
		}

		/// <summary>
		/// Swaps the object's model for the given state; the inventory model is restored only when
		/// ingredient data exists, otherwise the model is left as it is.
		/// </summary>
		public void UpdateVisualState(CatHuntingComponent.CatHuntingModelState currentState)
		{
			if (!GameUtils.IsInstalled(ProductVersion.EP5))
			{
				return;
			}
			switch (currentState)
			{
			case CatHuntingComponent.CatHuntingModelState.InWorld:
				base.SetModel(kWorldModelName, ProductVersion.EP5);
				return;
			case CatHuntingComponent.CatHuntingModelState.InInventory:
				if (this.Data != null)
				{
					base.SetModel(base.ModelName, base.RequiredProductVersion);
					return;
				}
				break;
			case CatHuntingComponent.CatHuntingModelState.Carried:
				base.SetModel(kPetCarryModelName, ProductVersion.EP5);
				break;
			default:
				return;
			}
		}

		/// <summary>
		/// Builds a caught fish and returns it with a reaction of -1, 0 or 1 and an optional
		/// notification. Example: skill 5, neutral bait, species level 2, weights 1 to 11 gives
		/// expected weight (5 - 2) * 2 + 1 = 7, times 1.1 after two earlier catches is 7.7, so the
		/// random weight falls between 4.62 and 10.78.
		/// </summary>
		public static Fish CreateFish(FishType type, Sim Actor, Sims3.Gameplay.Skills.Fishing fishingSkill, IFishBait baitUsed, out int reaction, out string message)
		{
			FishData fishData;
			Fish.sFishData.TryGetValue(type, out fishData);
			int skillLevel = fishingSkill.SkillLevel;
			float num = fishData.SkillPoints;
			// Skill points for this catch are capped by the table entry for the current skill
			// level, then raised for a first catch of this species.
			float fishSkillPointCap = Sims3.Gameplay.Skills.Fishing.FishSkillPointCaps[skillLevel];
			num = Math.Min(num, fishSkillPointCap);
			int numberCaught = fishingSkill.GetNumberCaught(type);
			if (numberCaught == 0)
			{
				num *= Fish.kMultiplierOnFishSkillForFirstTimeCatch;
			}
			// Bait counts only if the species eats it; its quality offset from 5 shifts the
			// effective skill level by kQualitySkillLevelBonus per step.
			Quality quality = Quality.Neutral;
			if (baitUsed != null && FishingData.DoesFishEatBait(type, fishData, baitUsed.Key))
			{
				quality = baitUsed.GetQuality();
			}
			int num2 = (int)(quality - 5);
			float num3 = (float)skillLevel + Fish.kQualitySkillLevelBonus * (float)num2 - (float)fishData.Level;
			float num4 = num3 * fishData.WeightSkillSlope + fishData.MinWeight;
			// Expected weight is clamped to the species range before science and catch-count
			// bonuses are applied.
			num4 = Math.Min(Math.Max(num4, fishData.MinWeight), fishData.MaxWeight);
			ScienceSkill scienceSkill = (ScienceSkill)Actor.SkillManager.GetElement(SkillNames.Science);
			if (scienceSkill != null)
			{
				num4 *= 1f + ScienceSkill.kFishBonusWeight[scienceSkill.SkillLevel];
			}
			num4 *= 1f + (float)numberCaught * Fish.kPercentSizeIncreasePerFishCaught;
			// Species marked OverMax may keep bonuses beyond the maximum weight; others are
			// clamped again.
			if (!fishData.OverMax)
			{
				num4 = Math.Min(num4, fishData.MaxWeight);
			}
			float num5 = num4 * Fish.kPercentVarianceForFishWeight;
			float num6 = num4 * Fish.kPercentVarianceNeutralReaction;
			float num7 = num4 - num5;
			// With the Sailin buff the lower bound becomes the expected weight, so the random
			// weight is never below it.
			if (Actor.BuffManager.HasElement(BuffNames.Sailin))
			{
				num7 = num4;
			}
			float num8 = num4 + num5;
			float num9 = RandomUtil.RandomFloatGaussianDistribution(num7, num8);
			float num10 = Math.Abs(num9 - num4);
			// Below the species level the reaction is always positive; otherwise it is neutral
			// within the narrow band, negative below expectation and positive above.
			if (skillLevel < fishData.Level)
			{
				reaction = 1;
			}
			else if (num10 < num6)
			{
				reaction = 0;
			}
			else if (num9 < num4)
			{
				reaction = -1;
			}
			else
			{
				reaction = 1;
			}
			// The ichthyologist bonus is applied after the reaction is chosen, so it never changes
			// the reaction.
			if (fishingSkill.IsIchtyologist())
			{
				num9 *= Fish.kMultiplierFishWeightForIchthyologist;
			}
			// Final weight is floored at the species minimum and rounded to two decimals before
			// the object is created.
			num9 = Math.Max(num9, fishData.MinWeight);
			num9 = (float)Math.Round((double)num9, 2);
			FishInitParameters initData = new FishInitParameters(type, num9, Actor.SimDescription);
			Fish fish = GlobalFunctions.CreateObject(fishData.MedatorName, fishData.IngredientData.RequiredCodeVersion, Vector3.OutOfWorld, 0, Vector3.UnitZ, null, initData) as Fish;
			// Records the catch in the skill; any text it returns is prefixed to the notification.
			string text = fishingSkill.CaughtFish(type, num9, num, baitUsed);
			message = null;
			// The notification is built only for the selected sim, with value rounded down for
			// display: under 5 shows 1, under 10 shows 5, under 100 rounds to tens (37 shows 30),
			// otherwise to fifties (237 shows 200).
			if (Actor == PlumbBob.SelectedActor)
			{
				int num11 = fish.Value;
				if (num11 < 5)
				{
					num11 = 1;
				}
				else if (num11 < 10)
				{
					num11 = 5;
				}
				else if (num11 < 100)
				{
					int num12 = num11 / 10;
					num11 = 10 * num12;
				}
				else
				{
					int num13 = num11 / 50;
					num11 = 50 * num13;
				}
				message = Localization.LocalizeString(Actor.IsFemale, "Gameplay/Skills/Fishing:fishCaughtTns", new object[]
				{
					Actor,
					QualityHelper.GetQualityLocalizedString(fish.GetQuality()),
					fish,
					num9,
					num11
				});
				if (text != null)
				{
					message = text + "\n" + message;
				}
			}
			fish.IsFresh = true;
			return fish;
		}

		/// <summary>
		/// Creates count fish of store-buyable species of any level and adds them to the sim's
		/// inventory.
		/// </summary>
		public static bool CreateRandomFishAndPutInInventory(Sim sim, int count, ref List<IGameObject> fishList)
		{
			return Fish.CreateRandomFishAndPutInInventory(sim, count, ref fishList, 0);
		}

		public static bool CreateRandomFishAndPutInInventory(Sim sim, int count, ref List<IGameObject> fishList, int minLevel)
		{
			List<FishType> list = new List<FishType>();
			// Candidate species and their skill points as weights, kept in matching order.
			List<float> list2 = new List<float>(list.Count);
			foreach (FishType current in Fish.sFishData.Keys)
			{
				FishData fishData = Fish.sFishData[current];
				if (fishData.IngredientData != null && fishData.IngredientData.CanBuyFromStore && fishData.Level >= minLevel)
				{
					list.Add(current);
					list2.Add(fishData.SkillPoints);
				}
			}
			fishList = new List<IGameObject>();
			for (int i = 0; i < count; i++)
			{
				// Mirrors the weighted index, so a species is picked with the weight at its
				// mirrored position; with points [10, 20, 70], index 2 comes up 70% of the time
				// and selects the first species.
				int num = list2.Count - RandomUtil.GetWeightedIndex(list2.ToArray()) - 1;
				Fish fish = Fish.CreateFishOfRandomWeight(list[num], sim.SimDescription);
				// A failed creation stops at once with false; fish already added stay in the
				// inventory and in fishList.
				if (fish == null)
				{
					return false;
				}
				// Fish that do not fit in the inventory are not added to fishList.
				if (sim.Inventory.TryToAdd(fish))
				{
					fishList.Add(fish);
				}
			}
			return fishList.Count > 0;
		}

		public static GameObject CreateRandomFishObject()
		{
			FishType randomFishType = Fish.GetRandomFishType();
			return Fish.CreateFishOfRandomWeight(randomFishType);
		}

		/// <summary>
		/// Same mirrored weighted pick as above over all store-buyable species.
		/// </summary>
		public static FishType GetRandomFishType()
		{
			List<FishType> list = new List<FishType>();
			List<float> list2 = new List<float>(list.Count);
			foreach (FishType current in Fish.sFishData.Keys)
			{
				FishData fishData = Fish.sFishData[current];
				if (fishData.IngredientData != null && fishData.IngredientData.CanBuyFromStore)
				{
					list.Add(current);
					list2.Add(fishData.SkillPoints);
				}
			}
			int num = list2.Count - RandomUtil.GetWeightedIndex(list2.ToArray()) - 1;
			return list[num];
		}

		/// <summary>
		/// Weight is uniform between the species minimum and maximum; with a description the fish
		/// is credited to that sim. Returns null for an unknown species.
		/// </summary>
		public static Fish CreateFishOfRandomWeight(FishType type, SimDescription description)
		{
			FishData fishData;
			Fish.sFishData.TryGetValue(type, out fishData);
			if (fishData == null)
			{
				return null;
			}
			float weight = RandomUtil.GetFloat(fishData.MinWeight, fishData.MaxWeight);
			FishInitParameters fishInitParameters;
			if (description != null)
			{
				fishInitParameters = new FishInitParameters(type, weight, description);
			}
			else
			{
				fishInitParameters = new FishInitParameters(type, weight);
			}
			return GlobalFunctions.CreateObject("Fish", Vector3.OutOfWorld, 0, Vector3.UnitZ, null, fishInitParameters) as Fish;
		}

		public static Fish CreateFishOfRandomWeight(FishType type)
		{
			return Fish.CreateFishOfRandomWeight(type, null);
		}

		/// <summary>
		/// Makes an unnamed-catcher fish at the species minimum weight, or null if the species is
		/// not loaded.
		/// </summary>
		public static Fish MakeFish(FishType fishType, bool giveName)
		{
			FishData fishData;
			if (Fish.sFishData.TryGetValue(fishType, out fishData))
			{
				return Fish.MakeFish(fishType, giveName, fishData.MinWeight, false);
			}
			return null;
		}

		/// <summary>
		/// When giveName is set, gives the fish a random given name of a random gender for the
		/// current world.
		/// </summary>
		public static Fish MakeFish(FishType fishType, bool giveName, float weight, bool isBornInTank)
		{
			FishInitParameters initData = new FishInitParameters(fishType, weight, null, isBornInTank);
			Fish fish = GlobalFunctions.CreateObject("Fish", Vector3.OutOfWorld, 0, Vector3.UnitZ, null, initData) as Fish;
			if (giveName)
			{
				bool flag = RandomUtil.CoinFlip();
				fish.NameComponent.SetName(SimUtils.GetRandomGivenName(flag, GameUtils.GetCurrentWorld()));
			}
			return fish;
		}

		/// <summary>
		/// Writes species, catcher id (only when there is a catcher), mounted flag, born-in-tank
		/// flag and weight after the base content.
		/// </summary>
		public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			bool result = base.ExportContent(resKeyTable, objIdTable, writer);
			writer.WriteUint64(kFishType, (ulong)this.mFishType);
			if (this.mFishingSim != null)
			{
				writer.WriteUint64(kFishingSim, this.mFishingSim.SimDescriptionId);
			}
			writer.WriteBool(kMounted, this.mMounted);
			writer.WriteBool(kIsBornInTank, this.mIsBornInTank);
			writer.WriteFloat(kWeight, this.mWeight);
			return result;
		}

		/// <summary>
		/// Reads species first and fails on a zero or undefined value before reading anything else;
		/// after SetupData, prey data is copied to the hunting component under EP5.
		/// </summary>
		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			bool result = base.ImportContent(resKeyTable, objIdTable, reader);
			ulong num;
			reader.ReadUint64(kFishType, out num, 0uL);
			if (num == 0uL || !Enum.IsDefined(typeof(FishType), (object)num))
			{
				return false;
			}
			this.mFishType = (FishType)num;
			this.SetupData();
			if (GameUtils.IsInstalled(ProductVersion.EP5))
			{
				base.CatHuntingComponent.mPreyData = this.mData.PreyData;
			}
			ulong num2;
			reader.ReadUint64(kFishingSim, out num2, 0uL);
			// A missing catcher id leaves the catcher unset; otherwise it is looked up by id.
			if (num2 != 0uL)
			{
				this.mFishingSim = SimDescription.Find(num2);
			}
			reader.ReadBool(kMounted, out this.mMounted, false);
			reader.ReadBool(kIsBornInTank, out this.mIsBornInTank, false);
			// Weight defaults to the species minimum when known, otherwise to 0.1.
			float num3 = 0.1f;
			if (this.mData != null)
			{
				num3 = this.mData.MinWeight;
			}
			reader.ReadFloat(kWeight, out this.mWeight, num3);
			return result;
		}

		public IDonatableDefinition GetDonatableDefinition()
		{
			return new Fish.FishDonatableDefinition();
		}

		/// <summary>
		/// Collects fish in a screen grab for a subject test. Arg1 picks loose fish ("Unmounted"),
		/// mounted fish ("Mounted") and bowls ("Bowl"), with empty or "Any" meaning all three; Arg0
		/// filters species by ingredient key appearing inside it.
		/// </summary>
		public static SubjectScoringFunctionResult ScoreFish(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			bool flag = false;
			bool flag2 = false;
			bool flag3 = false;
			bool flag4 = string.IsNullOrEmpty(definition.Arg1) || definition.Arg1 == "Any";
			if (flag4 || definition.Arg1.Contains("Mounted"))
			{
				flag2 = true;
			}
			if (flag4 || definition.Arg1.Contains("Unmounted"))
			{
				flag = true;
			}
			if (flag4 || definition.Arg1.Contains("Bowl"))
			{
				flag3 = true;
			}
			if (flag)
			{
				List<ScreenGrabEntity> entities = helper.GetEntities<Fish>();
				foreach (ScreenGrabEntity current in entities)
				{
					// Empty or "Any" in Arg0 accepts every fish; otherwise the fish's ingredient
					// key must occur as a substring of Arg0, so Arg0 can list several keys.
					if (string.IsNullOrEmpty(definition.Arg0) || definition.Arg0 == "Any")
					{
						subjectScoringFunctionResult.AddKeyObject(current);
					}
					else
					{
						Fish fish = current.GetObject() as Fish;
						if (definition.Arg0.Contains(fish.Data.Key))
						{
							subjectScoringFunctionResult.AddKeyObject(current);
						}
					}
				}
			}
			if (flag2)
			{
				List<ScreenGrabEntity> entities2 = helper.GetEntities<MountedFish>();
				foreach (ScreenGrabEntity current2 in entities2)
				{
					if (string.IsNullOrEmpty(definition.Arg0) || definition.Arg0 == "Any")
					{
						subjectScoringFunctionResult.AddKeyObject(current2);
					}
					else
					{
						MountedFish mountedFish = current2.GetObject() as MountedFish;
						Fish fish2 = mountedFish.Fish;
						if (definition.Arg0.Contains(fish2.Data.Key))
						{
							subjectScoringFunctionResult.AddKeyObject(current2);
						}
					}
				}
			}
			if (flag3)
			{
				List<ScreenGrabEntity> entities3 = helper.GetEntities<Fish.IFishBowl>();
				foreach (ScreenGrabEntity current3 in entities3)
				{
					Fish.IFishBowl iFishBowl = current3.GetObject() as Fish.IFishBowl;
					Fish fishInBowl = iFishBowl.FishInBowl;
					// Empty bowls count only when Arg0 is "Empty".
					if (fishInBowl == null)
					{
						if (definition.Arg0 == "Empty")
						{
							subjectScoringFunctionResult.AddKeyObject(current3);
						}
					}
					else if (!(definition.Arg2 == "Dead") || iFishBowl.FishIsDead)
					{
						if (string.IsNullOrEmpty(definition.Arg0) || definition.Arg0 == "Any")
						{
							subjectScoringFunctionResult.AddKeyObject(current3);
						}
						else if (definition.Arg0.Contains(fishInBowl.Data.Key))
						{
							subjectScoringFunctionResult.AddKeyObject(current3);
						}
					}
				}
			}
			return subjectScoringFunctionResult;
		}

		public ProductVersion CarryProductVersion
		{
			get
			{
				return ProductVersion.EP5;
			}
		}
	}
}
