/*
 * Defines the terrain's debug menu interactions: creating test objects, wildflowers, seashells and
 * sea life; adding and removing puddles; burning tiles; lightning strikes; and clearing some world
 * state. Each nested interaction has a private Definition. The Definition supplies the menu name,
 * the pie-menu path and the availability tests, and it exposes a static Singleton. Several
 * Definitions override AddInteractions so that one registered Singleton becomes many menu entries,
 * each a new Definition carrying its own parameter such as a puddle size, burn flag or type enum.
 * Run reads that parameter back by casting InteractionDefinition, then acts at the clicked world
 * point (Hit.mPoint) or on the clicked target.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.BuildBuy;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Objects.Seating;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.WorldBuilderUtil;
using Sims3.Gameplay.TimeTravel;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.CAS;

namespace Sims3.Gameplay.Core
{
	public partial class Terrain : GameObject, ICanHaveInvalidObjectId
	{
		/// <summary>
		/// Places one "MaterialSetTest" object at the clicked terrain point.
		/// </summary>
		public class CreateMaterialSetTestObject : ImmediateInteraction<IActor, IGameObject>
		{
			/// <summary>
			/// This base interaction does not expose the click hit, so the point is captured here
			/// in Init for Run to use.
			/// </summary>
			protected Vector3 ClickLocation;
			[DoesntRequireTuning]
			private class Definition : ActorlessInteractionDefinition<IActor, IGameObject, Terrain.CreateMaterialSetTestObject>
			{
				protected override string GetInteractionName(IActor a, IGameObject target, InteractionObjectPair interaction)
				{
					return "DEBUG: Create MaterialSetTest";
				}
				protected override bool Test(IActor a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}
			public static readonly InteractionDefinition Singleton = new Terrain.CreateMaterialSetTestObject.Definition();
			/// <summary>
			/// Init receives the instance parameters and Run does not, so the hit point must be
			/// copied here after base initialisation.
			/// </summary>
			public override void Init(ref InteractionInstanceParameters parameters)
			{
				base.Init(ref parameters);
				this.ClickLocation = parameters.Hit.mPoint;
			}
			protected override bool Run()
			{
				// The object is created at the click point with the third argument 0 and
				// Vector3.UnitZ as the forward direction.
				GlobalFunctions.CreateObject("MaterialSetTest", this.ClickLocation, 0, Vector3.UnitZ);
				return true;
			}
		}
		/// <summary>
		/// Destroys every Book and Bookshelf object in the world, then clears the
		/// commodity-interaction maps and all relationships; no actor or target is consulted.
		/// </summary>
		public class CleanupState : ImmediateInteraction<IActor, IGameObject>
		{
			[DoesntRequireTuning]
			private class Definition : ActorlessInteractionDefinition<IActor, IGameObject, Terrain.CleanupState>
			{
				protected override string GetInteractionName(IActor a, IGameObject target, InteractionObjectPair interaction)
				{
					return "DEBUG: Cleanup State";
				}
				protected override bool Test(IActor a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}
			public static readonly InteractionDefinition Singleton = new Terrain.CleanupState.Definition();
			protected override bool Run()
			{
				// Null entries from the query are skipped before the type checks.
				foreach (IGameObject current in Queries.GetObjects<IGameObject>())
				{
					if (current != null)
					{
						if (current is Book || current is Bookshelf)
						{
							Simulator.DestroyObject(current.ObjectId);
						}
					}
				}
				// These two clears run unconditionally, even when no books or bookshelves were
				// found.
				CommodityInteractionMap.CleanUpCommodityInteractionMaps();
				Relationship.ClearRelationships();
				return true;
			}
		}
		/// <summary>
		/// Adds a regular or mini puddle at the clicked point on lot terrain.
		/// </summary>
		public class AddPuddle : ImmediateInteractionGameObjectHit<IActor, IGameObject>
		{
			[DoesntRequireTuning]
			private class Definition : ActorlessInteractionDefinition<IActor, IGameObject, Terrain.AddPuddle>
			{
				/// <summary>
				/// Selects which PuddleManager call Run makes; the Singleton built by the
				/// parameterless constructor leaves it false.
				/// </summary>
				public bool mMiniPuddle;
				public Definition()
				{
				}
				private Definition(bool miniPuddle)
				{
					this.mMiniPuddle = miniPuddle;
				}
				/// <summary>
				/// Expands the Singleton into two entries, "Regular" (false) and "Mini" (true),
				/// shown together under the "Debug: Add Puddle..." submenu from GetPath.
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, IActor actor, IGameObject target, List<InteractionObjectPair> results)
				{
					results.Add(new InteractionObjectPair(new Terrain.AddPuddle.Definition(false), target));
					results.Add(new InteractionObjectPair(new Terrain.AddPuddle.Definition(true), target));
				}
				protected override string GetInteractionName(IActor a, IGameObject target, InteractionObjectPair interaction)
				{
					if (!this.mMiniPuddle)
					{
						return "Regular";
					}
					return "Mini";
				}
				public override string[] GetPath(bool isFemale)
				{
					return new string[]
					{
						"Debug: Add Puddle..."
					};
				}
				/// <summary>
				/// Rejects any click whose hit type is not LotTerrain, such as objects, walls or
				/// off-lot terrain, before running the base checks.
				/// </summary>
				public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (parameters.Hit.mType != GameObjectHitType.LotTerrain)
					{
						return InteractionTestResult.GenericFail;
					}
					return base.Test(ref parameters, ref greyedOutTooltipCallback);
				}
				protected override bool Test(IActor a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}
			public static readonly InteractionDefinition Singleton = new Terrain.AddPuddle.Definition();
			protected override bool Run()
			{
				// The cast always finds an AddPuddle Definition, because only this class's
				// Definitions are bound to this interaction.
				Terrain.AddPuddle.Definition definition = base.InteractionDefinition as Terrain.AddPuddle.Definition;
				if (definition.mMiniPuddle)
				{
					PuddleManager.AddMiniPuddle(this.Hit.mPoint);
				}
				else
				{
					PuddleManager.AddPuddle(this.Hit.mPoint);
				}
				return true;
			}
		}
		/// <summary>
		/// Removes the puddle at the clicked point, but is only offered where a puddle already
		/// exists.
		/// </summary>
		public class RemovePuddle : ImmediateInteractionGameObjectHit<IActor, IGameObject>
		{
			[DoesntRequireTuning]
			private class Definition : ActorlessInteractionDefinition<IActor, IGameObject, Terrain.RemovePuddle>
			{
				protected override string GetInteractionName(IActor a, IGameObject target, InteractionObjectPair interaction)
				{
					return "DEBUG: Remove Puddle";
				}
				/// <summary>
				/// The lot location is filled in by GetLotLocation; a returned lot id of 0 means
				/// the point is on no lot, and the puddle lookup is skipped.
				/// </summary>
				public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					LotLocation lotLocation = LotLocation.Invalid;
					ulong lotLocation2 = World.GetLotLocation(parameters.Hit.mPoint, ref lotLocation);
					// Both conditions must hold; for example, a click on a lot tile with no puddle
					// fails with GenericFail.
					if (lotLocation2 != 0uL && World.HasPuddle(lotLocation2, lotLocation))
					{
						return base.Test(ref parameters, ref greyedOutTooltipCallback);
					}
					return InteractionTestResult.GenericFail;
				}
				protected override bool Test(IActor a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}
			public static readonly InteractionDefinition Singleton = new Terrain.RemovePuddle.Definition();
			protected override bool Run()
			{
				PuddleManager.RemovePuddle(this.Hit.mPoint);
				return true;
			}
		}
		/// <summary>
		/// Reports in a debug alert whether the clicked world position has a rain puddle.
		/// </summary>
		public class HasRainPuddle : ImmediateInteractionGameObjectHit<IActor, IGameObject>
		{
			[DoesntRequireTuning]
			private class Definition : ActorlessInteractionDefinition<IActor, IGameObject, Terrain.HasRainPuddle>
			{
				protected override string GetInteractionName(IActor a, IGameObject target, InteractionObjectPair interaction)
				{
					return "DEBUG: Has Rain Puddle";
				}
				/// <summary>
				/// Adds no hit-type filter, so this entry is offered wherever the base test passes.
				/// </summary>
				public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return base.Test(ref parameters, ref greyedOutTooltipCallback);
				}
				protected override bool Test(IActor a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}
			public static readonly InteractionDefinition Singleton = new Terrain.HasRainPuddle.Definition();
			protected override bool Run()
			{
				// A lot id of 0 is passed, so the query uses only the world position; the two
				// messages differ only in the found and not-found wording.
				StyledNotification.Format format = World.HasRainPuddle(0uL, this.Hit.mPoint) ? new StyledNotification.Format("This World Position Has Rain Puddle", StyledNotification.NotificationStyle.kDebugAlert) : new StyledNotification.Format("This World Position Does not have a rain Puddle", StyledNotification.NotificationStyle.kDebugAlert);
				StyledNotification.Show(format);
				return true;
			}
		}
		public partial class SetBurnt : ImmediateInteractionGameObjectHit<IActor, IGameObject>
		{
			[DoesntRequireTuning]
			private partial class Definition : ActorlessInteractionDefinition<IActor, IGameObject, Terrain.SetBurnt>
			{
				/// <summary>
				/// True makes Run burn the tile; false makes it unburn it. The Singleton's
				/// parameterless constructor leaves it false.
				/// </summary>
				private bool mIsBurnt;
				public bool IsBurnt
				{
					get
					{
						return this.mIsBurnt;
					}
				}
				public Definition()
				{
				}
				private Definition(bool isBurnt)
				{
					this.mIsBurnt = isBurnt;
				}
				/// <summary>
				/// Creates the "Burn" (true) and "Unburn" (false) entries under the "DEBUG:
				/// Burn/Unburn Tile..." submenu.
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, IActor actor, IGameObject target, List<InteractionObjectPair> results)
				{
					results.Add(new InteractionObjectPair(new Terrain.SetBurnt.Definition(true), target));
					results.Add(new InteractionObjectPair(new Terrain.SetBurnt.Definition(false), target));
				}
				protected override string GetInteractionName(IActor a, IGameObject target, InteractionObjectPair interaction)
				{
					if (this.mIsBurnt)
					{
						return "Burn";
					}
					return "Unburn";
				}
				public override string[] GetPath(bool isFemale)
				{
					return new string[]
					{
						"DEBUG: Burn/Unburn Tile..."
					};
				}
			}
			public static readonly InteractionDefinition Singleton = new Terrain.SetBurnt.Definition();
			/// <summary>
			/// Converts the click into a tile location and lot id, then sets the tile's burnt state
			/// from the chosen Definition.
			/// </summary>
			protected override bool Run()
			{
				LotLocation lotLocation = default(LotLocation);
				World.GetLotLocation(this.Hit.mPoint, ref lotLocation);
				// The lot id comes from LotManager's lookup at the same point rather than from
				// GetLotLocation's return value.
				ulong lotId = LotManager.GetLotAtPoint(this.Hit.mPoint).LotId;
				Terrain.SetBurnt.Definition definition = base.InteractionDefinition as Terrain.SetBurnt.Definition;
				World.SetBurnt(lotId, lotLocation, definition.IsBurnt);
				return true;
			}
		}
		private sealed partial class DEBUG_CreatePlayableAlien : InteractionGameObjectHit<Sim, IGameObject>
		{
			private sealed partial class Definition : InteractionDefinition<Sim, IGameObject, Terrain.DEBUG_CreatePlayableAlien>
			{
				/// <summary>
				/// Seven ages crossed with the two genders below give the menu entries built in
				/// AddInteractions.
				/// </summary>
				private static CASAgeGenderFlags[] kAges = new CASAgeGenderFlags[]
				{
					CASAgeGenderFlags.Baby,
					CASAgeGenderFlags.Toddler,
					CASAgeGenderFlags.Child,
					CASAgeGenderFlags.Teen,
					CASAgeGenderFlags.YoungAdult,
					CASAgeGenderFlags.Adult,
					CASAgeGenderFlags.Elder
				};
				private static CASAgeGenderFlags[] kGenders = new CASAgeGenderFlags[]
				{
					CASAgeGenderFlags.Male,
					CASAgeGenderFlags.Female
				};
				/// <summary>
				/// Builds one Definition for each age and gender pair, in age-major order: 7 × 2 =
				/// 14 entries, starting with Baby/Male, then Baby/Female.
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, IGameObject target, List<InteractionObjectPair> results)
				{
					Terrain.DEBUG_CreatePlayableAlien.Definition definition = null;
					for (int i = 0; i < Terrain.DEBUG_CreatePlayableAlien.Definition.kAges.Length; i++)
					{
						for (int j = 0; j < Terrain.DEBUG_CreatePlayableAlien.Definition.kGenders.Length; j++)
						{
							definition = new Terrain.DEBUG_CreatePlayableAlien.Definition(Terrain.DEBUG_CreatePlayableAlien.Definition.kAges[i], Terrain.DEBUG_CreatePlayableAlien.Definition.kGenders[j]);
							results.Add(new InteractionObjectPair(definition, target));
						}
					}
				}
			}
		}
		/// <summary>
		/// Spawns a chosen wildflower type near the clicked point, offered only while
		/// Wildflower.CanSpawnWildflowers() allows it.
		/// </summary>
		private sealed class DEBUG_CreateWildflowers : ImmediateInteractionGameObjectHit<Sim, IGameObject>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, IGameObject, Terrain.DEBUG_CreateWildflowers>
			{
				public Wildflower.WildflowerType WildflowerType;
				/// <summary>
				/// Resolved once in the constructor from the type, so GetInteractionName just
				/// returns it; the parameterless constructor leaves it null.
				/// </summary>
				private string mWildflowerName;
				public Definition()
				{
				}
				public Definition(Wildflower.WildflowerType type)
				{
					this.WildflowerType = type;
					this.mWildflowerName = Wildflower.GetFlowerNameFromType(type);
				}
				public override string[] GetPath(bool isFemale)
				{
					return new string[]
					{
						Terrain.kCreateName,
						Localization.LocalizeString("Gameplay/Core/Terrain/DebugCreateWildflower:CreateWildflower", new object[0])
					};
				}
				protected override string GetInteractionName(Sim actor, IGameObject target, InteractionObjectPair iop)
				{
					return this.mWildflowerName;
				}
				protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return Wildflower.CanSpawnWildflowers();
				}
				/// <summary>
				/// Adds one entry per WildflowerType enum value, in the order Enum.GetValues
				/// returns them.
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, IGameObject target, List<InteractionObjectPair> results)
				{
					Terrain.DEBUG_CreateWildflowers.Definition definition = null;
					Array values = Enum.GetValues(typeof(Wildflower.WildflowerType));
					foreach (Wildflower.WildflowerType wildflowerType in values)
					{
						// Invalid is excluded, so it never appears as a menu entry.
						if (wildflowerType != Wildflower.WildflowerType.Invalid)
						{
							definition = new Terrain.DEBUG_CreateWildflowers.Definition(wildflowerType);
							results.Add(new InteractionObjectPair(definition, target));
						}
					}
				}
			}
			public static readonly InteractionDefinition Singleton = new Terrain.DEBUG_CreateWildflowers.Definition();
			protected override bool Run()
			{
				Terrain.DEBUG_CreateWildflowers.Definition definition = base.InteractionDefinition as Terrain.DEBUG_CreateWildflowers.Definition;
				// Run fails if the definition is not this Definition type.
				if (definition == null)
				{
					return false;
				}
				// The flower is created in the InWorld state but is not yet placed or added to the
				// world.
				Wildflower wildflower = Wildflower.CreateWildflowerOfType(definition.WildflowerType, Wildflower.WildflowerState.InWorld);
				if (wildflower == null)
				{
					return false;
				}
				// Searches outward from the clicked point for a spot that fits the new flower's
				// object.
				World.FindGoodLocationParams locationParams = new World.FindGoodLocationParams(this.Hit.mPoint);
				Vector3 position;
				Vector3 forward;
				if (!World.FindGoodLocation(wildflower.ObjectId, locationParams, out position, out forward))
				{
					// If no spot is found, the created flower is destroyed so it does not linger
					// outside the world, and the interaction fails.
					Terrain.DestroyObject(wildflower);
					return false;
				}
				// Position and orientation are set before AddToWorld, and FadeIn runs last, once
				// the flower is in the world.
				wildflower.SetPosition(position);
				wildflower.SetForward(forward);
				wildflower.AddToWorld();
				wildflower.FadeIn();
				return true;
			}
		}
		/// <summary>
		/// Makes lightning strike the clicked Sim, object or terrain point. Terrain strikes also
		/// burn the tile, and every non-Sim strike plays an effect, a thunder sound and a camera
		/// shake.
		/// </summary>
		public sealed class DEBUG_LightningStrike : ImmediateInteractionGameObjectHit<Sim, IGameObject>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, IGameObject, Terrain.DEBUG_LightningStrike>
			{
				/// <summary>
				/// Written by the parameter-level Test below and read by the actor/target Test; the
				/// field is stored on the shared Definition instance, so it holds the hit type of
				/// the latest call.
				/// </summary>
				private GameObjectHitType mHitType;
				/// <summary>
				/// Records the hit type before delegating, so the later actor/target check knows
				/// whether an object was clicked.
				/// </summary>
				public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					this.mHitType = parameters.Hit.mType;
					return base.Test(ref parameters, ref greyedOutTooltipCallback);
				}
				/// <summary>
				/// Only object clicks are filtered: a Sim must be strikeable, a non-Sim must be a
				/// GameObject that is strikeable, and terrain clicks always pass.
				/// </summary>
				protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (this.mHitType == GameObjectHitType.Object)
					{
						Sim sim = target as Sim;
						if (sim != null)
						{
							if (!SeasonsManager.CanSimBeStruckByLightning(sim))
							{
								return false;
							}
						}
						else
						{
							GameObject gameObject = target as GameObject;
							if (gameObject == null)
							{
								return false;
							}
							if (!SeasonsManager.CanObjectBeStruckByLightning(gameObject))
							{
								return false;
							}
						}
					}
					return true;
				}
				protected override string GetInteractionName(Sim actor, IGameObject target, InteractionObjectPair iop)
				{
					return Localization.LocalizeString("Gameplay/Core/Terrain/DebugDoLightningStrike:InteractionName", new object[0]);
				}
			}
			public static readonly InteractionDefinition Singleton = new Terrain.DEBUG_LightningStrike.Definition();
			protected override bool Run()
			{
				// A Sim target takes a separate path: it is pushed its own struck-by-lightning
				// interaction and Run returns at once, skipping the effect, sound and shake below.
				Sim sim = Target as Sim;
				GameObject gameObject = null;
				Vector3 vector = Vector3.Invalid;
				bool flag = false;
				if (sim != null)
				{
					sim.PushGetStruckByLightning();
					return true;
				}
				// Object hits strike at the object's position; any other hit strikes at the click
				// point and sets the flag that burns the tile.
				if (base.Hit.mType == GameObjectHitType.Object)
				{
					gameObject = (Target as GameObject);
					vector = gameObject.Position;
				}
				else
				{
					vector = base.Hit.mPoint;
					flag = true;
				}
				VisualEffect visualEffect = null;
				// The world type selects between two visual effects here, and between two thunder
				// sounds later.
				if (CauseEffectService.IsDystopiaWorld)
				{
					visualEffect = VisualEffect.Create("ep11LightningHit_main");
				}
				else
				{
					visualEffect = VisualEffect.Create("ep8LightningHit");
				}
				visualEffect.SetPosAndOrient(vector, Vector3.UnitX, Vector3.UnitY);
				visualEffect.SubmitOneShotEffect(VisualEffect.TransitionType.HardTransition);
				// Only terrain strikes burn the tile, and a lot id of 0 (no lot) skips both the
				// burn and the pet startle check.
				if (flag)
				{
					LotLocation lotLocation = default(LotLocation);
					ulong lotLocation2 = World.GetLotLocation(vector, ref lotLocation);
					if (lotLocation2 != 0uL)
					{
						FireManager.BurnTile(lotLocation2, lotLocation);
						Lot lot = LotManager.GetLot(lotLocation2);
						if (lot != null)
						{
							PetStartleBehavior.CheckForStartle(lot, StartleType.Lightning);
						}
					}
				}
				// The sleep separates the visual flash from the damage to the struck object and
				// the thunder that follow.
				Simulator.Sleep(30u);
				// Set only on the object-hit path, so destruction and the object-based startle
				// check apply only to struck objects.
				if (gameObject != null)
				{
					Meteor.DoDestructiveBehavior(gameObject, true);
					PetStartleBehavior.CheckForStartle(gameObject, StartleType.Lightning);
				}
				if (CauseEffectService.IsDystopiaWorld)
				{
					Audio.StartSound("thunder_future", vector);
				}
				else
				{
					Audio.StartSound("thunder_near", vector);
				}
				// The first two tuning values feed the shake call, in the order
				// CameraController.Shake takes them.
				float[] cameraShakeTuningValues = SeasonsManager.GetCameraShakeTuningValues();
				CameraController.Shake(cameraShakeTuningValues[0], cameraShakeTuningValues[1]);
				return true;
			}
		}
		/// <summary>
		/// Creates a chosen seashell type at the clicked point, with a random value inside that
		/// type's range.
		/// </summary>
		private sealed class Debug_CreateSeashell : ImmediateInteractionGameObjectHit<Sim, Terrain>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, Terrain, Terrain.Debug_CreateSeashell>
			{
				public SeashellTypes mType;
				public Definition()
				{
				}
				public Definition(SeashellTypes type)
				{
					this.mType = type;
				}
				protected override string GetInteractionName(Sim a, Terrain target, InteractionObjectPair interaction)
				{
					// The name is read straight from SeashellData.sData by indexer, so the type
					// must be a key there; AddInteractions only offers such keys.
					SeashellData seashellData = SeashellData.sData[this.mType];
					return seashellData.Name;
				}
				protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Terrain target, List<InteractionObjectPair> results)
				{
					// One entry per key in SeashellData.sData, shown under the Create submenu in
					// "Seashell...".
					foreach (SeashellTypes current in SeashellData.sData.Keys)
					{
						results.Add(new InteractionObjectPair(new Terrain.Debug_CreateSeashell.Definition(current), target));
					}
				}
				public override string[] GetPath(bool isFemale)
				{
					return new string[]
					{
						Terrain.kCreateName,
						"Seashell..."
					};
				}
			}
			public static readonly InteractionDefinition Singleton = new Terrain.Debug_CreateSeashell.Definition();
			protected override bool Run()
			{
				// TryGetValue guards the lookup here; a missing type creates nothing but still
				// returns true.
				Terrain.Debug_CreateSeashell.Definition definition = base.InteractionDefinition as Terrain.Debug_CreateSeashell.Definition;
				SeashellData seashellData;
				if (SeashellData.sData.TryGetValue(definition.mType, out seashellData))
				{
					// The shell's value is drawn from the type's MinValue and MaxValue and passed
					// in through the init parameters.
					int value = RandomUtil.GetInt(seashellData.MinValue, seashellData.MaxValue);
					SeashellInitParameters initData = new SeashellInitParameters(definition.mType, value);
					// The shell is created outside the world with its init data, positioned, and
					// only then added to the world.
					IGameObject gameObject = GlobalFunctions.CreateObjectOutOfWorld(seashellData.MedatorName, seashellData.CodeVersion, null, initData);
					gameObject.SetPosition(this.Hit.mPoint);
					gameObject.AddToWorld();
				}
				return true;
			}
		}
		/// <summary>
		/// Creates a chosen sea-life type at the clicked point, with entries drawn from
		/// SeaLifeData.sData.
		/// </summary>
		private sealed class Debug_CreateFish : ImmediateInteractionGameObjectHit<Sim, Terrain>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, Terrain, Terrain.Debug_CreateFish>
			{
				public FishType mType;
				public Definition()
				{
				}
				public Definition(FishType type)
				{
					this.mType = type;
				}
				protected override string GetInteractionName(Sim a, Terrain target, InteractionObjectPair interaction)
				{
					// The stored Name is a localization key, so it is localized before being shown
					// as the entry name.
					SeaLifeData seaLifeData = SeaLifeData.sData[this.mType];
					string result = Localization.LocalizeString(seaLifeData.Name, new object[0]);
					return result;
				}
				protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Terrain target, List<InteractionObjectPair> results)
				{
					foreach (FishType current in SeaLifeData.sData.Keys)
					{
						results.Add(new InteractionObjectPair(new Terrain.Debug_CreateFish.Definition(current), target));
					}
				}
				public override string[] GetPath(bool isFemale)
				{
					return new string[]
					{
						Terrain.kCreateName,
						"SeaLife..."
					};
				}
			}
			public static readonly InteractionDefinition Singleton = new Terrain.Debug_CreateFish.Definition();
			protected override bool Run()
			{
				Terrain.Debug_CreateFish.Definition definition = base.InteractionDefinition as Terrain.Debug_CreateFish.Definition;
				SeaLifeData seaLifeData;
				// The type is checked against SeaLifeData.sData; the fish is made from the entry's
				// SeaLifeType.
				if (SeaLifeData.sData.TryGetValue(definition.mType, out seaLifeData))
				{
					Fish fish = Fish.MakeFish(seaLifeData.SeaLifeType, false);
					// A failed MakeFish fails the interaction, while a missing table entry falls
					// through and returns true.
					if (fish == null)
					{
						return false;
					}
					fish.SetPosition(this.Hit.mPoint);
					fish.AddToWorld();
				}
				return true;
			}
		}
	}
}
