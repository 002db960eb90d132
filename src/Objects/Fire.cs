/*
 * Simulates a single burning floor tile on a lot. A fire starts as a smolder effect with a timer;
 * when the timer fires, or when CreateFire calls BurstIntoFlame at once, it becomes full flames.
 * Full flames start repeating alarms for spreading to nearby tiles and for going out, plus
 * one-shot alarms that semi-burn and then burn or destroy the objects on the tile. Each spread
 * goes through SpreadChanceForTile and the lot's FireManager, which creates, registers and tracks
 * fires and burned tiles. The nested interactions let sims put out fires, smash burning objects
 * and make pets flee.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Environment;
using Sims3.Gameplay.Objects.FireFightingObjects;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.EventSystem;

namespace Sims3.Gameplay.Objects
{
	/// <summary>
	/// One tile of fire, tracked by mLotId and mLotLocation. Sprinklers, extinguishing interactions
	/// and barking pets all act on it through the interfaces it implements.
	/// </summary>
	public class Fire : GameObject, ISprinklable, IExtinguishable, IBarkable
	{
		/// <summary>
		/// Candidate directions for TestSpread; one is picked at random each spread test to choose
		/// a neighbouring tile.
		/// </summary>
		private static CompassDirection[] sDirections =
		{
			CompassDirection.North,
			CompassDirection.South,
			CompassDirection.East,
			CompassDirection.West
		};

		private static readonly Slot kFireFxSlot = (Slot)831137836u;

		private static readonly Slot kHouseboatOnLotSlot = (Slot)2820733094u;

		private static readonly ProductVersion kIceBlastProductVersion = (ProductVersion)16384u;

		[Tunable, TunableComment("Length in minutes of smolder before real fire starts.")]
		private static float kSmolderTime = 15f;

		[Tunable, TunableComment("Length in minutes of time between spread testing.")]
		private static float kSpreadFrequency = 5f;

		[Tunable, TunableComment("0-100, Chance of fire spreading to a tile with no objects.")]
		private static float kFloorSpreadChance = 20f;

		[Tunable, TunableComment("0-100, Chance of fire spreading to a tile with an object on it.")]
		private static float kObjectSpreadChance = 30f;

		[Tunable, TunableComment("Length in minutes of time before the fire should check to go out.")]
		private static float kFireLifetime = 180f;

		[Tunable, TunableComment("Length in minutes of time between checks to see if fire should go out once lifetime has expired.")]
		private static float kFireShouldGoOutCheckFrequency = 5f;

		[Tunable, TunableComment("0-100, Chance of fire going out once the lifetime is up.")]
		private static float kChanceFireGoesOut = 20f;

		[Tunable, TunableComment("Length in minutes of time before the objects being burned change visual states.")]
		private static float kTimeTillObjectBurns = 60f;

		[Tunable, TunableComment("Length in minutes of time before objects being burned are considered 'semi burned' (e.g. pots on stoves will be destroyed). No visual change. Should be < kTimeTillObjectBurns.")]
		private static float kTimeTillObjectSemiBurns = 12f;

		[Tunable, TunableComment("Length in minutes of time before smoldering fire is extinguished.")]
		private static float kExtinguishTimeForSmolder = 5f;

		[Tunable, TunableComment("Length in minutes of time before full fire is extinguished.")]
		private static float kExtinguishTimeForFire = 15f;

		[Tunable, TunableComment("Dimmer value to determine light intensity (Intensity = 100 when this value is 1).")]
		private static float kLightDimmerValue = 1f;

		[Tunable, TunableComment("Spread chance per sim added to chance for each sim over 1.")]
		private static float kSpreadChancePerSim = 50f;

		[Tunable, TunableComment("Range:  ???  Description:  Min Distance a dardevil routes to for extinguishing. (Sims prefer the min)")]
		private static float kDaredevilMinExtinguishDistance = 0.25f;

		[Tunable, TunableComment("Range:  ???  Description:  Min Distance a non-dardevil routes to for extinguishing. (Sims prefer the min)")]
		private static float kMinExtinguishDistance = 0.5f;

		[Tunable, TunableComment("Range:  ???  Description:  Max Distance a sim can be from a fire to extinguis it.")]
		private static float kMaxExtinguishDistance = 2.5f;

		/// <summary>
		/// Environment tuning returned through the EnvironmentTuning override; it is one static
		/// object shared by every fire.
		/// </summary>
		[Tunable]
		private static Fire.EnvironmentMotive kEnvironmentTuning = new Fire.EnvironmentMotive();

		/// <summary>
		/// Objects this fire is burning, created on first use. TestObjectForFire may also add the
		/// same multi-tile object to the lists of the fires it spreads to. That way each of those
		/// fires can put out windows or clear the other tiles when it is extinguished.
		/// </summary>
		private List<Sims3.Gameplay.Abstracts.GameObject> mObjectsBeingBurned;

		/// <summary>
		/// Set by SpreadFire right after FireManager creates the fire. Every lot lookup, spread
		/// test and unregister call in this class depends on it.
		/// </summary>
		protected ulong mLotId;

		/// <summary>
		/// Holds the smolder timer (kSmolderTime) until StartAsFlames removes it and reuses the
		/// handle for the burn timer (kTimeTillObjectBurns).
		/// </summary>
		private AlarmHandle mFireAlarm = AlarmHandle.kInvalidHandle;

		private AlarmHandle mFireGrowingAlarm = AlarmHandle.kInvalidHandle;

		/// <summary>
		/// Stays invalid while smoldering and is set only in StartAsFlames. TimeToExtinguish tests
		/// it to tell a smolder from a full fire.
		/// </summary>
		private AlarmHandle mSpreadAlarm = AlarmHandle.kInvalidHandle;

		private AlarmHandle mLifetimeAlarm = AlarmHandle.kInvalidHandle;

		private LotLocation mLotLocation;

		private VisualEffect mFireVfx;

		/// <summary>
		/// Set when BurstIntoFlame is due while sims are using the fire, so TryBurstIntoFlames can
		/// finish the change later.
		/// </summary>
		private bool mShouldBurstIntoFlames;

		/// <summary>
		/// Set by StartAsFlames; OnLoad reads it to restore the mid-fire effect instead of the
		/// smolder effect.
		/// </summary>
		private bool mIsFullFire;

		/// <summary>
		/// Copied onto every fire spread from this one, together with StartedByWitch, so the whole
		/// blaze keeps the same origin flags.
		/// </summary>
		public bool StartedByUnicorn;

		public bool StartedByWitch;

		public static InteractionPriority PetFireReactionPriority = new InteractionPriority(InteractionPriorityLevel.Fire, 1f);

		public static readonly ulong kInteractionIconNameHash = ResourceUtils.HashString64("hud_interactions_fire");

		private static readonly ulong kIconNameHash = ResourceUtils.HashString64("balloon_flames");

		public virtual float SpreadFrequency
		{
			get
			{
				return Fire.kSpreadFrequency;
			}
		}

		public override Fire.EnvironmentMotive EnvironmentTuning
		{
			get
			{
				return Fire.kEnvironmentTuning;
			}
		}

		public LotLocation Location
		{
			get
			{
				return this.mLotLocation;
			}
		}

		public ulong FireLotId
		{
			get
			{
				return this.mLotId;
			}
		}

		public Fire()
		{
		}

		/// <summary>
		/// Starts from a multiplier of 1 and keeps the smallest multiplier among the occupation,
		/// trait and buff bonuses that apply, so bonuses never stack. For example, with a
		/// firefighter multiplier of 0.5 and a brave multiplier of 0.75, the result is 0.5. A full
		/// fire would then take 15 × 0.5 = 7.5 minutes.
		/// </summary>
		public float TimeToExtinguish(Sim actor)
		{
			float result = 1f;
			ActiveFireFighter activeFireFighter = actor.Occupation as ActiveFireFighter;
			if (activeFireFighter != null)
			{
				result = Math.Min(result, activeFireFighter.ExtinguishMultiplier);
			}
			if (actor.IsBrave || actor.BuffManager.HasElement(BuffNames.OddlyPowerful))
			{
				result = Math.Min(result, TraitTuning.BraveTraitExtinguishFireSpeedMultiplier);
			}
			if (actor.TraitManager.HasElement(TraitNames.Daredevil) || actor.BuffManager.HasElement(BuffNames.Blizzard))
			{
				result = Math.Min(result, TraitTuning.DaredevilTraitExtinguishFireSpeedMultiplier);
			}
			if (actor.TraitManager.HasElement(TraitNames.ImmuneToFire))
			{
				result = Math.Min(result, TraitTuning.ImmuneToFireTraitExtinguishFireSpeedMultiplier);
			}
			// No spread alarm means StartAsFlames has not run yet, so the shorter smolder time is
			// used.
			if (this.mSpreadAlarm == AlarmHandle.kInvalidHandle)
			{
				return  Fire.kExtinguishTimeForSmolder * result;
			}
			return  Fire.kExtinguishTimeForFire * result;
		}

		/// <summary>
		/// A new fire always begins as a smolder effect. It gets a persisted alarm that calls
		/// BurstIntoFlame after kSmolderTime minutes.
		/// </summary>
		public override void OnCreation()
		{
			base.OnCreation();
			this.mFireVfx = VisualEffect.Create("fireSystemSmolderFx");
			this.mFireVfx.ParentTo(this, Fire.kFireFxSlot);
			this.mFireVfx.Start();
			this.mFireAlarm = base.AddAlarm( Fire.kSmolderTime, TimeUnit.Minutes, new AlarmTimerCallback(this.BurstIntoFlame), "Burst Into Flames", AlarmType.AlwaysPersisted);
		}

		/// <summary>
		/// The smolder effect is the one made in OnCreation. A fire that was already full when
		/// saved has its flame effect rebuilt here; this uses the mid-fire effect, not the one
		/// StartAsFlames creates.
		/// </summary>
		public override void OnLoad()
		{
			base.OnLoad();
			if (this.mIsFullFire)
			{
				if (this.mFireVfx != null)
				{
					this.mFireVfx.Stop(VisualEffect.TransitionType.HardTransition);
				}
				this.mFireVfx = VisualEffect.Create("fireSystemMidFx");
				this.mFireVfx.ParentTo(this, Fire.kFireFxSlot);
				this.mFireVfx.Start();
			}
		}

		/// <summary>
		/// Registers the extinguish, smash and unicorn interactions. The ice blast interaction is
		/// added only when the matching product version is installed. It also tints and dims the
		/// object's light, with intensity set by kLightDimmerValue.
		/// </summary>
		public override void OnStartup()
		{
			base.AddInteraction(Fire.Extinguish.Singleton);
			base.AddInteraction(Fire.SmashObject.Singleton);
			base.AddInteraction(OccultUnicorn.UnicornExtinguishFire.Singleton);
			if (GameUtils.IsInstalled(Fire.kIceBlastProductVersion))
			{
				base.AddInteraction(Alchemy.MagicWand.CastIceBlastTerrain.Singleton);
			}
			World.LightSetColor(this.ObjectId, 1f, 0.27f, 0f);
			World.LightSetDimmer(this.ObjectId, Fire.kLightDimmerValue);
		}

		protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
		{
			base.AddDebugInteractions(debugInteractions);
			debugInteractions.Add(Fire.ExtinguishAll.Singleton);
		}

		/// <summary>
		/// Marks the room for a routing update before removal, because routes can be planned to
		/// account for fires.
		/// </summary>
		public override void Destroy()
		{
			Route.MarkRoomForUpdate(this.mLotId, this.RoomId);
			base.Destroy();
		}

		/// <summary>
		/// Unregisters the fire from its lot's FireManager when the lot can still be found, stops
		/// and disposes the current effect, then removes all four alarms. This keeps persisted
		/// alarms from firing on a disposed fire.
		/// </summary>
		public override void Dispose()
		{
			Lot lot = LotManager.GetLot(this.mLotId);
			if (lot != null)
			{
				lot.FireManager.UnregisterFire(this);
			}
			if (this.mFireVfx != null)
			{
				this.mFireVfx.Stop();
				this.mFireVfx.Dispose();
			}
			base.RemoveAlarm(this.mFireAlarm);
			base.RemoveAlarm(this.mFireGrowingAlarm);
			base.RemoveAlarm(this.mSpreadAlarm);
			base.RemoveAlarm(this.mLifetimeAlarm);
			base.Dispose();
		}

		/// <summary>
		/// Takes the flammable objects on the tile from GetObjectsOnFireTile. It drops loose
		/// objects and wall-placed objects, except that windows are kept when countWindows is true.
		/// Fire and FireSource objects are also filtered out here.
		/// </summary>
		public static List<Sims3.Gameplay.Abstracts.GameObject> GetObjectsOnFloor(ulong lotId, LotLocation location, bool countWindows)
		{
			List<Sims3.Gameplay.Abstracts.GameObject> list = new List<Sims3.Gameplay.Abstracts.GameObject>();
			foreach (Sims3.Gameplay.Abstracts.GameObject current in Fire.GetObjectsOnFireTile(lotId, location))
			{
				if (!(current is Fire) && !(current is FireSource) && !current.CheckObjectPlacement(UserToolUtils.BuildBuyProductType.LooseObjects) && (!current.CheckObjectPlacement(UserToolUtils.BuildBuyProductType.Wall) || (current is Windows && countWindows)))
				{
					list.Add(current);
				}
			}
			return list;
		}

		/// <summary>
		/// Re-entry point for a burst that BurstIntoFlame put off while sims were using the fire;
		/// it does nothing if no burst was put off.
		/// </summary>
		public void TryBurstIntoFlames()
		{
			if (this.mShouldBurstIntoFlames)
			{
				this.BurstIntoFlame();
			}
		}

		/// <summary>
		/// Puts off the change to full fire while any actor is using the fire. Otherwise it starts
		/// flames and then tests every floor object on the tile, and every object held in its
		/// containment slots, for catching fire. On a tile with a leaf pile, the objects are tested
		/// only with the leaf pile spread chance.
		/// </summary>
		private void BurstIntoFlame()
		{
			if ( base.mActorsUsingMe.Count > 0)
			{
				this.mShouldBurstIntoFlames = true;
				return;
			}
			this.StartAsFlames();
			bool flag = true;
			if (this.HasLeafPileAtLocation())
			{
				flag = RandomUtil.RandomChance(LeafPile.kLeafPileSpreadToOtherTilesChance);
			}
			if (flag)
			{
				List<Sims3.Gameplay.Abstracts.GameObject> objectsOnFloor = Fire.GetObjectsOnFloor(this.mLotId, this.mLotLocation, true);
				foreach (Sims3.Gameplay.Abstracts.GameObject current in objectsOnFloor)
				{
					this.TestObjectForFire(current);
					List<Sims3.Gameplay.Abstracts.GameObject> containedObjectList = current.GetContainedObjectList<Sims3.Gameplay.Abstracts.GameObject>(current.GetContainmentSlots());
					foreach (Sims3.Gameplay.Abstracts.GameObject obj in containedObjectList)
					{
						this.TestObjectForFire(obj);
					}
				}
			}
		}

		/// <summary>
		/// Adds an object to this fire's burning list when one of its fire positions is on this
		/// tile and it is flammable or is a window. An object already in the list is ignored, so
		/// duplicates are never added. Windows get their own fire state and stop there. For other
		/// objects, each fire position on a different tile may light that tile as full flames,
		/// sharing the object in the new fire's list. Doors skip the wall check so fire can pass
		/// through the doorway.
		/// </summary>
		private void TestObjectForFire(Sims3.Gameplay.Abstracts.GameObject obj)
		{
			if (!Fire.IsObjectOnFireTile(this.mLotLocation, obj))
			{
				return;
			}
			Windows windows = obj as Windows;
			if (obj.GetFireType() == FireType.None && windows == null)
			{
				return;
			}
			if (this.mObjectsBeingBurned == null)
			{
				this.mObjectsBeingBurned = new List<Sims3.Gameplay.Abstracts.GameObject>();
			}
			if (this.mObjectsBeingBurned.Contains(obj))
			{
				return;
			}
			this.mObjectsBeingBurned.Add(obj);
			if (windows != null)
			{
				windows.StartOnFire(Windows.FireStates.OnFire, false);
				return;
			}
			Vector3[] firePositions = obj.GetFirePositions();
			Vector3[] array = firePositions;
			for (int i = 0; i < array.Length; i++)
			{
				Vector3 position = array[i];
				LotLocation aLocation = LotLocation.Invalid;
				World.GetLotLocation(position, ref aLocation);
				if (aLocation != this.mLotLocation)
				{
					bool useWallCheck = !(obj is Door);
					if (this.TryFire(aLocation, useWallCheck))
					{
						Fire fire = Fire.SpreadFire(this.mLotId, aLocation);
						if (fire != null)
						{
							fire.StartedByUnicorn = this.StartedByUnicorn;
							fire.StartedByWitch = this.StartedByWitch;
							fire.StartAsFlames();
							if (fire.mObjectsBeingBurned == null)
							{
								fire.mObjectsBeingBurned = new List<Sims3.Gameplay.Abstracts.GameObject>();
							}
							if (!fire.mObjectsBeingBurned.Contains(obj))
							{
								fire.mObjectsBeingBurned.Add(obj);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Switches to full fire. It replaces the smolder alarm with the burn alarm, adds the
		/// semi-burn alarm and swaps the smolder effect for the flame effect. It then starts the
		/// spread alarm (every SpreadFrequency minutes) and the lifetime alarm (first check after
		/// kFireLifetime, then every kFireShouldGoOutCheckFrequency minutes).
		/// </summary>
		private void StartAsFlames()
		{
			this.mIsFullFire = true;
			base.RemoveAlarm(this.mFireAlarm);
			this.mFireAlarm = base.AddAlarm( Fire.kTimeTillObjectBurns, TimeUnit.Minutes, new AlarmTimerCallback(this.StateChangeObjects), "Change Visual States of Burning Objects", AlarmType.AlwaysPersisted);
			this.mFireGrowingAlarm = base.AddAlarm( Fire.kTimeTillObjectSemiBurns, TimeUnit.Minutes, new AlarmTimerCallback(this.SemiBurnObjects), "When objects are considered 'semi-burned'.", AlarmType.AlwaysPersisted);
			VisualEffect visualEffect = VisualEffect.Create("fireSystemFx");
			visualEffect.ParentTo(this, Fire.kFireFxSlot);
			visualEffect.Start();
			if (this.mFireVfx != null)
			{
				this.mFireVfx.Stop();
				this.mFireVfx.Dispose();
			}
			this.mFireVfx = visualEffect;
			this.mSpreadAlarm = base.AddAlarmRepeating(this.SpreadFrequency, TimeUnit.Minutes, new AlarmTimerCallback(this.TestSpread), this.SpreadFrequency, TimeUnit.Minutes, "Fire Spread Alarm", AlarmType.AlwaysPersisted);
			this.mLifetimeAlarm = base.AddAlarmRepeating( Fire.kFireLifetime, TimeUnit.Minutes, new AlarmTimerCallback(this.TestGoingOut), Fire.kFireShouldGoOutCheckFrequency, TimeUnit.Minutes, "Fire Lifetime Alarm", AlarmType.AlwaysPersisted);
			LotLocation invalid = LotLocation.Invalid;
			// Loops i and j over -1, 0 and 1, which covers the nine tiles centred on this one. On
			// each it removes puddles and starts melting any floor object that has a sculpture
			// component.
			for (int i = -1; i < 2; i++)
			{
				for (int j = -1; j < 2; j++)
				{
					invalid = this.mLotLocation;
					invalid.mX += i;
					invalid.mZ += j;
					PuddleManager.RemovePuddle(this.mLotId, invalid);
					List<Sims3.Gameplay.Abstracts.GameObject> objectsOnFloor = Fire.GetObjectsOnFloor(this.mLotId, invalid, true);
					foreach (Sims3.Gameplay.Abstracts.GameObject current in objectsOnFloor)
					{
						SculptureComponent sculptureComponent = current.SculptureComponent;
						if (sculptureComponent != null)
						{
							sculptureComponent.StartMelting(true);
						}
					}
				}
			}
			// Sets sims standing on this tile on fire. Firefighters on duty, sims already burning,
			// fire-immune sims, ghosts and the reaper are exempt. A lucky sim catches fire only on
			// a chance roll. Soaked sims and pets are spared. An unlucky sim burns for the unlucky
			// burn time instead of the default.
			List<Sim> allActors = LotManager.GetLot(this.mLotId).GetAllActors();
			foreach (Sim current2 in allActors)
			{
				LotLocation invalid2 = LotLocation.Invalid;
				World.GetLotLocation(current2.PositionOnFloor, ref invalid2);
				if (invalid2 == this.mLotLocation)
				{
					if ((current2.CurrentOutfitCategory != OutfitCategories.Firefighter || !(current2.Occupation is ActiveFireFighter)) && !FirefighterSituation.IsSimOnFire(current2) && !current2.TraitManager.HasElement(TraitNames.ImmuneToFire) && !current2.IsGhostOrHasGhostBuff && !(current2.Service is Sims3.Gameplay.Services.GrimReaper))
					{
						BuffManager buffManager = current2.BuffManager;
						if (!buffManager.HasLuckyBuff() || RandomUtil.RandomChance01(TraitTuning.FeelingLuckyTraitCatchFireChance))
						{
							if (!buffManager.HasElement(BuffNames.Soaked) && !current2.IsPet)
							{
								if (buffManager.HasUnluckyBuff())
								{
									buffManager.AddElement(BuffNames.OnFire, TraitTuning.FeelingUnluckyTraitBurnTime, Origin.FromFire);
								}
								else
								{
									buffManager.AddElement(BuffNames.OnFire, Origin.FromFire);
								}
							}
						}
					}
				}
			}
			// Gathers sims within 1.5 of the fire and removes exempt ones in place; k only moves
			// forward when nothing is removed, so no entry is skipped. The rest are pushed away to
			// between 1.5 and 2.5 at fire priority.
			List<Sim> list = new List<Sim>(Queries.GetObjects<Sim>(this.Position, 1.5f));
			int k = 0;
			while (k < list.Count)
			{
				Sim sim = list[k];
				if (sim.HasTrait(TraitNames.ImmuneToFire) || sim.SimDescription.IsGhost || sim.Service is Sims3.Gameplay.Services.GrimReaper || (sim.CurrentOutfitCategory == OutfitCategories.Firefighter && sim.Occupation is ActiveFireFighter) || FirefighterEmergencySituation.IsSimTrappedUnderRubble(sim))
				{
					list.Remove(list[k]);
				}
				else
				{
					k++;
				}
			}
			ObjectComponents.RoutingComponent.PushSimsStatic((Sim)null, list, 1.5f, 2.5f, true, false, new InteractionPriority(InteractionPriorityLevel.Fire, 1f), true);
		}

		/// <summary>
		/// Entry point for a new fire on a tile. It creates the fire through SpreadFire and bursts
		/// it into flames at once, skipping the smolder wait unless the fire is in use. It also
		/// starts the fire talk topic for everyone on the lot. The active household gets the
		/// fire-at-home event unless the fire is on a leaf pile. Coffins are asked to spawn in turn
		/// until the first one succeeds.
		/// </summary>
		public static Fire CreateFire(ulong lotId, LotLocation location)
		{
			Fire fire = Fire.SpreadFire(lotId, location);
			if (fire != null)
			{
				fire.BurstIntoFlame();
				Lot lot = LotManager.GetLot(lotId);
				ActiveTopic.AddToAllSimsOnLot(lot, "Talk About Fire", null, null);
				Household household = lot.Household;
				if (household != null && household.IsActive && !fire.HasLeafPileAtLocation())
				{
					foreach (Sim current in household.Sims)
					{
						EventTracker.SendEvent(EventTypeId.kHadFireAtHome, current);
					}
				}
				IBonehildaCoffin[] objects = lot.GetObjects<IBonehildaCoffin>();
				IBonehildaCoffin[] array = objects;
				for (int i = 0; i < array.Length; i++)
				{
					IBonehildaCoffin bonehildaCoffin = array[i];
					if (bonehildaCoffin.ForceSpawn())
					{
						break;
					}
				}
			}
			return fire;
		}

		/// <summary>
		/// Returns null without creating anything when the tile's spread chance is exactly 0.
		/// FireManager.CreateFire may also return null. Otherwise it sets the fire's lot and tile,
		/// cancels fire watching and cats hiding nearby, launches idle fireworks within 1.5 and
		/// melts sculptures on nearby sculpting stations.
		/// </summary>
		private static Fire SpreadFire(ulong lotId, LotLocation location)
		{
			if (Fire.SpreadChanceForTile(lotId, location) == 0f)
			{
				return null;
			}
			Fire fire = LotManager.GetLot(lotId).FireManager.CreateFire(lotId, location);
			if (fire != null)
			{
				fire.mLotId = lotId;
				fire.mLotLocation = location;
				// Uses half the outdoor fire watching distance, so only sims close to the new fire
				// stop watching.
				Sim[] objects = Queries.GetObjects<Sim>(fire.Position, FireSource.kDistanceToWatchOutdoorFire * 0.5f);
				Sim[] array = objects;
				for (int i = 0; i < array.Length; i++)
				{
					Sim sim = array[i];
					if (sim.CurrentInteraction is FireSource.WatchFire || (sim.IsCat && sim.CurrentInteraction is Sim.HideUnderObject))
					{
						sim.AddExitReason(ExitReason.CanceledByScript);
					}
				}
				IFireWorksBase[] objects2 = Queries.GetObjects<IFireWorksBase>(fire.Position, 1.5f);
				IFireWorksBase[] array2 = objects2;
				for (int j = 0; j < array2.Length; j++)
				{
					IFireWorksBase fireWorksBase = array2[j];
					if (fireWorksBase.IsIdle())
					{
						fireWorksBase.LaunchWithoutSim(true);
					}
				}
				ISculptingStation[] objects3 = Queries.GetObjects<ISculptingStation>(fire.Position, 1.5f);
				ISculptingStation[] array3 = objects3;
				for (int k = 0; k < array3.Length; k++)
				{
					ISculptingStation sculptingStation = array3[k];
					sculptingStation.MeltSculpture();
				}
			}
			return fire;
		}

		/// <summary>
		/// Called by the repeating spread alarm. It picks one neighbouring tile from sDirections
		/// and, if TryFire succeeds, creates a fire there. That fire keeps its smolder stage and
		/// inherits the unicorn and witch flags. A leaf pile on this tile first has to pass its own
		/// spread chance roll.
		/// </summary>
		private void TestSpread()
		{
			bool flag = true;
			if (this.HasLeafPileAtLocation())
			{
				flag = RandomUtil.RandomChance(LeafPile.kLeafPileSpreadToOtherTilesChance);
			}
			if (flag)
			{
				LotLocation value = this.mLotLocation;
				switch (Fire.sDirections[RandomUtil.GetInt(Fire.sDirections.Length - 1)])
				{
				case CompassDirection.North:
					value.mZ++;
					break;
				case CompassDirection.South:
					value.mZ--;
					break;
				case CompassDirection.East:
					value.mX--;
					break;
				case CompassDirection.West:
					value.mX++;
					break;
				}
				if (this.TryFire(value, true))
				{
					Fire fire = Fire.SpreadFire(this.mLotId, value);
					if (fire != null)
					{
						fire.StartedByUnicorn = this.StartedByUnicorn;
						fire.StartedByWitch = this.StartedByWitch;
					}
				}
			}
		}

		/// <summary>
		/// Requires a solid floor and a tile position whose terrain type is Dirt or Grass. It also
		/// requires that no wall lies between this tile and the target (when useWallCheck is true)
		/// and that the target has not burned before. Only then does it roll the chance.
		/// </summary>
		private bool TryFire(LotLocation location, bool useWallCheck)
		{
			if (!World.HasSolidFloor(this.mLotId, location))
			{
				return false;
			}
			Vector3 invalid = Vector3.Invalid;
			World.GetWorldPosition(this.mLotId, location, ref invalid);
			TerrainType terrainType = World.GetTerrainType(invalid);
			if (terrainType == TerrainType.Dirt || terrainType == TerrainType.Grass)
			{
				if (useWallCheck && World.WallExistsBetween(this.mLotId, this.mLotLocation, location))
				{
					return false;
				}
				FireManager fireManager = LotManager.GetLot(this.mLotId).FireManager;
				if (fireManager.HasLocationBeenBurned(location))
				{
					return false;
				}
				return this.TryFireChance(fireManager, location);
			}
			return false;
		}

		/// <summary>
		/// Divides the tile's spread chance by the number of fires on the lot once there is more
		/// than one fire, which slows large fires. For example, a 30% tile with 4 fires gives a
		/// 7.5% roll.
		/// </summary>
		protected virtual bool TryFireChance(FireManager fireManager, LotLocation location)
		{
			int fireCount = fireManager.FireCount;
			if (fireCount <= 1)
			{
				return RandomUtil.RandomChance( Fire.SpreadChanceForTile(mLotId, location));
			}
			return RandomUtil.RandomChance(Fire.SpreadChanceForTile(this.mLotId, location) / (float)fireCount);
		}

		/// <summary>
		/// Gives the 0–100 chance that a tile catches fire, where 0 means it can never catch. Any
		/// fire already on the tile, a burned tile, a diagonal wall, or a non-flammable non-window
		/// object on the tile gives 0. So does a portal object during an emergency fire.
		/// </summary>
		internal static float SpreadChanceForTile(ulong lotId, LotLocation location)
		{
			Lot lot = LotManager.GetLot(lotId);
			FireManager fireManager = lot.FireManager;
			if (fireManager.HasFire(location) || fireManager.HasLocationBeenBurned(location) || World.HasDiagonalWall(lotId, location))
			{
				return 0f;
			}
			bool flag = false;
			bool flag2 = false;
			List<Sim> sims;
			foreach (Sims3.Gameplay.Abstracts.GameObject current in Fire.GetObjectsOnFloor(lotId, location, true))
			{
				if (!Fire.IsObjectOnFireTile(location, current))
				{
					continue;
				}
				// During an emergency fire, objects that connect portals block spreading onto
				// their tile.
				if (fireManager.EmergencyFireSituation != FireManager.FireSituationTypes.None && current is IPortalConnectionObject)
				{
					return 0f;
				}
				if (current.GetFireType() == FireType.None && !(current is Windows))
				{
					return 0f;
				}
				flag = true;
				flag2 |= (current is LeafPile);
			}
			// A leaf pile on the tile overrides the fireproof-lot trait and the check for sims
			// standing on the tile.
			if (!flag2)
			{
				Household household = lot.Household;
				if (household != null)
				{
					sims = household.Sims;
					foreach (Sim current2 in sims)
					{
						if (current2.HasTrait(TraitNames.FireproofLot))
						{
							return 0f;
						}
					}
				}
			}
			// Counts the sims whose home is this lot. Each one past the first adds
			// kSpreadChancePerSim. Separately, a toddler or younger, a pregnant sim, a pet, or a
			// sim being extinguished standing on the tile blocks the spread.
			int num = 0;
			LotLocation invalid;
			foreach (Sim current3 in lot.GetSims())
			{
				if (!flag2)
				{
					invalid = LotLocation.Invalid;
					World.GetLotLocation(current3.PositionOnFloor, ref invalid);
					if ( location == invalid)
						if (current3.SimDescription.ToddlerOrBelow ||
						    current3.SimDescription.IsPregnant ||
						     current3.IsPet ||
						     current3.CurrentInteraction is Sim.BeExtinguished)
						{
							return 0f;
						}
				}
				if (current3.LotHome == lot)
				{
					num++;
				}
			}
			// Emergency fires use their own spread chance, and only on tiles the firefighter
			// career accepts as valid fire locations.
			if (fireManager.EmergencyFireSituation != FireManager.FireSituationTypes.None)
			{
				if (!ActiveFireFighter.IsValidFireLocation(location))
				{
					return 0f;
				}
				return EmergencyFireObject.SpreadChance(flag, lot);
			}
			else
			{
				// Example: with 3 home sims on an object tile, 50 × (3 − 1) + 30 gives 130. With 1
				// home sim on an empty tile, 0 + 20 gives 20. With no home sims the per-sim term
				// is −50.
				float num2 = Fire.kSpreadChancePerSim * (float)(num - 1);
				if (flag2)
				{
					return num2 + LeafPile.kLeafPileSpreadChance;
				}
				if (flag)
				{
					return num2 + Fire.kObjectSpreadChance;
				}
				return num2 + Fire.kFloorSpreadChance;
			}
		}

		/// <summary>
		/// True when any of the object's fire positions maps to the given tile. Unlike
		/// GetObjectsOnFireTile, it does not check the floor level.
		/// </summary>
		private static bool IsObjectOnFireTile(LotLocation location, Sims3.Gameplay.Abstracts.GameObject obj)
		{
			LotLocation value = LotLocation.Invalid;
			Vector3[] firePositions = obj.GetFirePositions();
			Vector3[] array = firePositions;
			for (int i = 0; i < array.Length; i++)
			{
				Vector3 position = array[i];
				World.GetLotLocation(position, ref value);
				if (value == location)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Burn alarm callback. It marks the tile as burned so TryFire and SpreadChanceForTile
		/// never light it again, then handles each flammable object. During an emergency, a
		/// detonatable unparented object may explode instead. Objects that char are only flagged as
		/// charred. A leaf pile is destroyed and the fire goes out at once. Unparented objects that
		/// are not loose or on a wall are destroyed and leave ash at each fire position. The
		/// remaining objects are destroyed, except parented ones during an emergency.
		/// </summary>
		private void StateChangeObjects()
		{
			FireManager.BurnTile(this.mLotId, this.mLotLocation);
			FireManager fireManager = LotManager.GetLot(this.mLotId).FireManager;
			bool isEmergencyFire = fireManager.EmergencyFireSituation != FireManager.FireSituationTypes.None;
			List<Sims3.Gameplay.Abstracts.GameObject> objectsOnFireTile = Fire.GetObjectsOnFireTile(this.mLotId, this.mLotLocation);
			foreach (Sims3.Gameplay.Abstracts.GameObject current in objectsOnFireTile)
			{
				if (isEmergencyFire && current.Parent == null && InventingSkill.IsDetonateable(current) == IsDetonatableResult.CanDetonate)
				{
					DetonateObjectData detonateObjectData = InventingSkill.GetDetonateObjectData(current);
					if (detonateObjectData != null && RandomUtil.RandomChance(detonateObjectData.ChanceDetonateOccurFromEmergencyFire))
					{
						InventingSkill.DetonateObject(current);
						continue;
					}
				}
				FireType fireType = current.GetFireType();
				if (fireType == FireType.Chars)
				{
					current.Charred = true;
				}
				else
				{
					if (current is LeafPile)
					{
						this.DestroyObject(current, fireManager, isEmergencyFire);
						this.ExtinguishFireNow(false);
					}
					else
					{
						if (current.Parent == null && !current.CheckObjectPlacement(UserToolUtils.BuildBuyProductType.LooseObjects) && !current.CheckObjectPlacement(UserToolUtils.BuildBuyProductType.Wall))
						{
							// The fire positions and height are read before DestroyObject, since
							// the object may be gone afterwards.
							Vector3[] firePositions = current.GetFirePositions();
							float y = current.Position.y;
							this.DestroyObject(current, fireManager, isEmergencyFire);
							Vector3[] array = firePositions;
							for (int i = 0; i < array.Length; i++)
							{
								Vector3 vector = array[i];
								Vector3 position;
								// Plants put their ash on the terrain height; other objects put it
								// at their own height.
								if (current is IFlora)
								{
									position = new Vector3(vector.x, World.GetTerrainHeight(vector.x, vector.z), vector.z);
								}
								else
								{
									position = new Vector3(vector.x, y, vector.z);
								}
								GlobalFunctions.CreateObject("AshPile", position, (int)this.mLotLocation.mLevel, Vector3.UnitZ);
							}
							if (this.mObjectsBeingBurned != null)
							{
								this.mObjectsBeingBurned.Remove(current);
							}
						}
						else
						{
							if (!isEmergencyFire || current.Parent == null)
							{
								this.DestroyObject(current, fireManager, isEmergencyFire);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// During an emergency, or in public or hidden residential rooms, the object is only taken
		/// out of the world and handed to the FireManager to restore later. It is also dropped from
		/// the burning list. Elsewhere the object is destroyed.
		/// </summary>
		private void DestroyObject(Sims3.Gameplay.Abstracts.GameObject obj, FireManager manager, bool isEmergencyFire)
		{
			if ( isEmergencyFire ||  obj.IsInPublicResidentialRoom ||  obj.IsInHiddenResidentialRoom)
			{
				obj.RemoveFromWorld();
				manager.AddObjectToRestore(obj);
				this.OnGameObjectDispose(obj);
				return;
			}
			 obj.Destroy();
		}

		/// <summary>
		/// Semi-burn alarm callback. For each object on the tile that implements ISemiBurnable, it
		/// fades out everything held in its containment slots; the host object itself is kept.
		/// </summary>
		private void SemiBurnObjects()
		{
			List<Sims3.Gameplay.Abstracts.GameObject> objectsOnFireTile = Fire.GetObjectsOnFireTile(this.mLotId, this.mLotLocation);
			foreach (Sims3.Gameplay.Abstracts.GameObject current in objectsOnFireTile)
			{
				ISemiBurnable semiBurnable = current as ISemiBurnable;
				if (semiBurnable != null)
				{
					List<Sims3.Gameplay.Abstracts.GameObject> containedObjectList = current.GetContainedObjectList<Sims3.Gameplay.Abstracts.GameObject>(current.GetContainmentSlots());
					foreach (Sims3.Gameplay.Abstracts.GameObject current2 in containedObjectList)
					{
						current2.FadeOut(false, true);
					}
				}
			}
		}

		/// <summary>
		/// Finds the flammable objects that belong to a tile. It queries objects within 2 of the
		/// tile's world position, then drops fires, fire sources and non-flammable objects. It
		/// keeps only objects with a fire position on the tile. For parented objects, such as items
		/// in slots, a position counts only if it is within 0.1 of the tile's floor level height.
		/// An invalid tile position gives an empty list.
		/// </summary>
		private static List<Sims3.Gameplay.Abstracts.GameObject> GetObjectsOnFireTile(ulong lotId, LotLocation location)
		{
			Vector3 invalid = Vector3.Invalid;
			World.GetWorldPosition(lotId, location, ref invalid);
			if (invalid == Vector3.Invalid)
			{
				return new List<Sims3.Gameplay.Abstracts.GameObject>(0);
			}
			List<Sims3.Gameplay.Abstracts.GameObject> list = new List<Sims3.Gameplay.Abstracts.GameObject>(Queries.GetObjects<Sims3.Gameplay.Abstracts.GameObject>(invalid, 2f));
			for (int i = list.Count - 1; i >= 0; i--)
			{
				Sims3.Gameplay.Abstracts.GameObject gameObject = list[i];
				if (gameObject is Fire || gameObject is FireSource)
				{
					list.RemoveAt(i);
				}
				else
				{
					FireType fireType = gameObject.GetFireType();
					if (fireType == FireType.None)
					{
						list.RemoveAt(i);
					}
					else
					{
						bool flag = gameObject.Parent == null;
						bool flag2 = false;
						Vector3[] firePositions = gameObject.GetFirePositions();
						Vector3[] array = firePositions;
						for (int j = 0; j < array.Length; j++)
						{
							Vector3 a = array[j];
							if (flag || Math.Abs(World.GetLevelHeight(invalid.x, invalid.z, (int)location.mLevel) - a.y) <= 0.1f)
							{
								LotLocation invalid2 = LotLocation.Invalid;
								World.GetLotLocation(a, ref invalid2);
								if (invalid2 == location)
								{
									flag2 = true;
									break;
								}
							}
						}
						if (!flag2)
						{
							list.RemoveAt(i);
						}
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Lifetime alarm callback. Each check has a kChanceFireGoesOut percent chance to put out
		/// any burning windows and destroy the fire. With the defaults, checks start after 180
		/// minutes and repeat every 5.
		/// </summary>
		protected virtual void TestGoingOut()
		{
			if (RandomUtil.RandomChance( Fire.kChanceFireGoesOut))
			{
				if (this.mObjectsBeingBurned != null)
				{
					foreach (Sims3.Gameplay.Abstracts.GameObject current in this.mObjectsBeingBurned)
					{
						Windows windows = current as Windows;
						if (windows != null)
						{
							windows.ExtinguishFire();
						}
					}
				}
				this.Destroy();
			}
		}

		/// <summary>
		/// Full extinguish, as used by sprinklers. Windows are put out. For a burning object that
		/// spans several tiles, the fires on its other tiles are destroyed too, so one object does
		/// not keep burning elsewhere. Then this fire is destroyed.
		/// </summary>
		public void ExtinguishFire()
		{
			if (this.mObjectsBeingBurned != null)
			{
				FireManager fireManager = LotManager.GetLot(this.mLotId).FireManager;
				foreach (Sims3.Gameplay.Abstracts.GameObject current in this.mObjectsBeingBurned)
				{
					Windows windows = current as Windows;
					if (windows != null)
					{
						windows.ExtinguishFire();
					}
					else
					{
						Vector3[] firePositions = current.GetFirePositions();
						if (firePositions.Length > 1)
						{
							LotLocation aLocation = LotLocation.Invalid;
							Vector3[] array = firePositions;
							for (int i = 0; i < array.Length; i++)
							{
								Vector3 position = array[i];
								World.GetLotLocation(position, ref aLocation);
								if (this.mLotLocation != aLocation)
								{
									Fire fire = fireManager.GetFire(aLocation);
									if (fire != null)
									{
										fire.Destroy();
									}
								}
							}
						}
					}
				}
			}
			this.Destroy();
		}

		/// <summary>
		/// Removes the fire without touching burning objects. A hard stop cuts the effect off at
		/// once. A soft stop on a houseboat lot reparents the effect to the houseboat slot and
		/// keeps its current offset, so it stays in place while the fire object goes away. A
		/// non-persisted alarm on the lot then kills the dying effect after 45 minutes.
		/// </summary>
		public void ExtinguishFireNow(bool hardStop)
		{
			if (this.mFireVfx != null)
			{
				if (hardStop)
				{
					this.mFireVfx.Stop(VisualEffect.TransitionType.HardTransition);
				}
				else
				{
					Lot lot = this.LotCurrent;
					if (lot != null && lot.IsHouseboatLot())
					{
						Vector3 a = default(Vector3);
						World.GetHouseboatDisplayToWorldPosition(lot.LotId, lot.GetHouseboat().GetPositionOfSlot(Fire.kHouseboatOnLotSlot), out a);
						Vector3 positionOfSlot = this.GetPositionOfSlot(Fire.kFireFxSlot);
						Vector3 offset = positionOfSlot - a;
						this.mFireVfx.ParentTo(lot.GetHouseboat(), Fire.kHouseboatOnLotSlot, ref offset);
						Fire.DyingFire dyingFire = new Fire.DyingFire(this.mFireVfx);
						lot.AddAlarm(45f, TimeUnit.Minutes, new AlarmTimerCallback(dyingFire.KillDyingFireCallback), "KillDyingFire", Sims3.Gameplay.Utilities.AlarmType.NeverPersisted);
						this.mFireVfx.Stop();
						this.mFireVfx = null;
					}
				}
			}
			this.Destroy();
		}

		/// <summary>
		/// Queues the extinguisher to put out the burning sim next, at fire priority 6. It returns
		/// false for a null sim or when the queue rejects the interaction.
		/// </summary>
		public static bool PushExtinguishSim(Sim extinguisher, Sim extinguishee)
		{
			if (extinguisher == null || extinguishee == null)
			{
				return false;
			}
			InteractionInstance interactionInstance =  Sim.ExtinguishSim.Singleton.CreateInstance(extinguishee, extinguisher, new InteractionPriority(InteractionPriorityLevel.Fire, 6f), false, true);
			return extinguisher.InteractionQueue.AddNext(interactionInstance);
		}

		/// <summary>
		/// Keeps the burning list free of objects that are removed from the world while the fire
		/// still refers to them.
		/// </summary>
		public void OnGameObjectDispose(Sims3.Gameplay.Abstracts.GameObject gameObject)
		{
			if (this.mObjectsBeingBurned != null)
			{
				this.mObjectsBeingBurned.Remove(gameObject);
			}
		}

		/// <summary>
		/// Returns the first burning object that can be smashed while burning, or null; SmashObject
		/// uses it both to test and to run.
		/// </summary>
		internal Sims3.Gameplay.Abstracts.GameObject FindObjectToSmash()
		{
			if (this.mObjectsBeingBurned != null)
			{
				foreach (Sims3.Gameplay.Abstracts.GameObject current in this.mObjectsBeingBurned)
				{
					if (current is ISmashableObjectWhileBurning)
					{
						return current;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Daredevil and brave sims, and sims with the listed buffs, may still extinguish while
		/// they are themselves on fire.
		/// </summary>
		public static bool CanExtinguishWhileOnFire(Sim actor)
		{
			return actor.TraitManager.HasAnyElement(new TraitNames[]
			{
				TraitNames.Daredevil,
				TraitNames.Brave
			}) || actor.BuffManager.HasAnyElement(new BuffNames[]
			{
				BuffNames.OddlyPowerful,
				BuffNames.Blizzard
			});
		}

		public bool IsBurningObject(Sims3.Gameplay.Abstracts.GameObject gameObject)
		{
			return gameObject != null && this.mObjectsBeingBurned != null && this.mObjectsBeingBurned.Count != 0 && this.mObjectsBeingBurned.Contains(gameObject);
		}

		public override ThumbnailKey GetThoughtBalloonThumbnailKey()
		{
			return new ThumbnailKey(new ResourceKey(Fire.kIconNameHash, 796721156u, 0u), ThumbnailSize.ExtraLarge);
		}

		/// <summary>
		/// Checks the current lot's floor objects on this tile for a leaf pile; windows are not
		/// counted. Spreading, the fire-at-home event and the extinguish test all branch on this
		/// check.
		/// </summary>
		public bool HasLeafPileAtLocation()
		{
			List<Sims3.Gameplay.Abstracts.GameObject> objectsOnFloor = Fire.GetObjectsOnFloor(this.LotCurrent.LotId, this.mLotLocation, false);
			foreach (Sims3.Gameplay.Abstracts.GameObject current in objectsOnFloor)
			{
				if (current is LeafPile)
				{
					return true;
				}
			}
			return false;
		}

		public void OnSprinkled()
		{
			this.ExtinguishFire();
		}

		/// <summary>
		/// Only a fire that nobody is using can be extinguished.
		/// </summary>
		public bool CanExtinguish()
		{
			return this.UseCount == 0;
		}

		/// <summary>
		/// First plans to a point between the minimum and maximum extinguish distance, preferring
		/// the nearest point and facing the fire. Daredevils may get closer. If that fails, the
		/// fire's own object is ignored for routing and any point up to the maximum distance is
		/// allowed, preferring the farthest.
		/// </summary>
		public Route PlanRouteToExtinguish(Sim actor)
		{
			Route route = actor.CreateRoute();
			route.SetOption(Route.RouteOption.AccountForFires, true);
			route.SetOption(Route.RouteOption.ObjectUsage, true);
			float startingRadius = (actor.HasTrait(TraitNames.Daredevil) || actor.BuffManager.HasElement(BuffNames.Blizzard)) ? Fire.kDaredevilMinExtinguishDistance : Fire.kMinExtinguishDistance;
			float maximumRadius = Fire.kMaxExtinguishDistance;
			RoutePlanResult routePlanResult = route.PlanToPointRadialRange(this.Position, startingRadius, maximumRadius, RouteDistancePreference.PreferNearestToDestination, RouteOrientationPreference.TowardsObject, this.LotCurrent.LotId, new int[]
			{
				this.RoomId
			});
			if (!routePlanResult.Succeeded())
			{
				route.AddObjectToIgnoreForRoute(this.ObjectId);
				routePlanResult = route.PlanToPointRadialRange(this.Position, 0f, maximumRadius, RouteDistancePreference.PreferFarthestFromDestination, RouteOrientationPreference.TowardsObject, this.LotCurrent.LotId, new int[]
				{
					this.RoomId
				});
			}
			return route;
		}

		public void StartExtinguishAlarm()
		{
		}

		/// <summary>
		/// Firefighters use a different animation and graph from other sims, and only they get the
		/// extinguish event handle.
		/// </summary>
		public string ExtinguishAnimName(Sim s, bool isFirefighter)
		{
			if (isFirefighter)
			{
				return "Low";
			}
			return "Extinguish";
		}

		public string JazzGraphName(bool isFirefighter)
		{
			if (isFirefighter)
			{
				return "ExtinguishWindow";
			}
			return "Extinguish";
		}

		public bool AddExtinguishEventHandle(bool isFirefighter)
		{
			return isFirefighter;
		}

		public bool UsesFireHoseProp
		{
			get
			{
				return false;
			}
		}

		public bool CheckForBurningSims
		{
			get
			{
				return true;
			}
		}

		public bool IsBarkable()
		{
			return true;
		}

		/// <summary>
		/// Holds a detached fire effect so a lot alarm can stop and dispose it after the fire
		/// object is gone.
		/// </summary>
		private class DyingFire
		{
			private Sims3.SimIFace.VisualEffect mDyingFireVfx;

			public DyingFire(Sims3.SimIFace.VisualEffect dyingFireVfx)
			{
				this.mDyingFireVfx = dyingFireVfx;
			}

			public void KillDyingFireCallback()
			{
				this.mDyingFireVfx.Stop(Sims3.SimIFace.VisualEffect.TransitionType.HardTransition);
				this.mDyingFireVfx.Dispose();
				this.mDyingFireVfx = null;
			}
		}

		public class Extinguish : ExtinguishBase
		{
			public class Definition : InteractionDefinition<Sim, Sims3.Gameplay.Objects.Fire, Fire.Extinguish>, IUsableDuringBirthSequence, IUsableWhileOnFire, IUsableDuringFire
			{
				/// <summary>
				/// Blocked for a burning sim unless CanExtinguishWhileOnFire allows it, blocked on
				/// a leaf pile tile, and blocked once the fire has been destroyed.
				/// </summary>
				protected override bool Test(Sim actor, Sims3.Gameplay.Objects.Fire target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (FirefighterSituation.IsSimOnFire(actor) && !Fire.CanExtinguishWhileOnFire(actor))
					{
						return false;
					}
					if (target.HasLeafPileAtLocation())
					{
						return false;
					}
					return !target.HasBeenDestroyed;
				}
			}

			public static readonly InteractionDefinition Singleton = new Fire.Extinguish.Definition();

			/// <summary>
			/// Supplies every fire on the lot to the shared extinguish logic in the base class.
			/// </summary>
			protected override IExtinguishable[] GetObjects(Lot lot)
			{
				return lot.GetObjects<Sims3.Gameplay.Objects.Fire>();
			}
		}

		/// <summary>
		/// Debug-only interaction, added in AddDebugInteractions, that clears every fire on the
		/// target's lot.
		/// </summary>
		private sealed class ExtinguishAll : ImmediateInteraction<IActor, Sims3.Gameplay.Objects.Fire>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<IActor, Sims3.Gameplay.Objects.Fire, Fire.ExtinguishAll>, IUsableWhileOnFire, IUsableDuringFire
			{
				protected override string GetInteractionName(IActor a, Sims3.Gameplay.Objects.Fire target, Sims3.Gameplay.Autonomy.InteractionObjectPair interaction)
				{
					return "Extinguish All Fires On Lot";
				}

				protected override bool Test(IActor a, Sims3.Gameplay.Objects.Fire target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}

			public static readonly InteractionDefinition Singleton = new Fire.ExtinguishAll.Definition();

			private static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_object_extinguisher");

			protected override bool Run()
			{
				LotManager.GetLot(this.Target.mLotId).RemoveAllFires();
				return true;
			}

			public override ThumbnailKey GetIconKey()
			{
				return new ThumbnailKey(new ResourceKey( Fire.ExtinguishAll.kIconNameHash, 796721156u, 0u), ThumbnailSize.Large);
			}
		}

		private sealed class SmashObject : Sims3.Gameplay.Interactions.Interaction<Sim, Sims3.Gameplay.Objects.Fire>
		{
			private sealed class Definition : InteractionDefinition<Sim, Sims3.Gameplay.Objects.Fire, Fire.SmashObject>, IUsableDuringFire
			{
				protected override string GetInteractionName(Sim a, Sims3.Gameplay.Objects.Fire target, Sims3.Gameplay.Autonomy.InteractionObjectPair interaction)
				{
					return Localization.LocalizeString("Gameplay/ActiveCareer/ActiveCareers/FirefighterInteractions/SmashObject:InteractionName", new object[0]);
				}

				/// <summary>
				/// Offered only to an active firefighter who is working on this lot, and only while
				/// a smashable burning object exists.
				/// </summary>
				protected override bool Test(Sim a, Sims3.Gameplay.Objects.Fire target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return  a.IsActiveFirefighter &&
					Careers.Occupation.SimIsWorkingAtJobOnLot(a, target.LotCurrent) && 
					target.FindObjectToSmash() != null;
				}
			}

			public static readonly InteractionDefinition Singleton = new Fire.SmashObject.Definition();

			private static readonly ulong kIconNameHash = ResourceUtils.HashString64("hud_interactions_object_extinguisher");

			/// <summary>
			/// Raises the priority to fire level 5 before base initialisation reads the parameters.
			/// </summary>
			public override void Init(ref InteractionInstanceParameters parameters)
			{
				parameters.Priority = new InteractionPriority(InteractionPriorityLevel.Fire, 5f);
				base.Init(ref parameters);
			}

			/// <summary>
			/// Hands off to the firefighter career's smash interaction on the found object as a
			/// continuation, with the same priority and autonomy.
			/// </summary>
			protected override bool Run()
			{
				Sims3.Gameplay.Abstracts.GameObject gameObject = this.Target.FindObjectToSmash();
				if (gameObject != null)
				{
					InteractionInstance interactionInstance = Sims3.Gameplay.ActiveCareer.ActiveCareers.ActiveFireFighter.SmashObject.Singleton.CreateInstance(gameObject, base.Actor, this.mPriority, this.Autonomous, true);
					return base.Actor.InteractionQueue.PushAsContinuation(interactionInstance, false);
				}
				return false;
			}

			public override ThumbnailKey GetIconKey()
			{
				return new ThumbnailKey(new ResourceKey( Fire.SmashObject.kIconNameHash, 796721156u, 0u), ThumbnailSize.Large);
			}
		}

		/// <summary>
		/// Pets flee from a fire. If SimToBeSaved is set and the pet is indoors, that sim is also
		/// sent running to the same spot.
		/// </summary>
		public sealed class PetRunAwayFromFire : Interaction<Sim, IGameObject>
		{
			[Tunable, TunableComment("Distance pet will try to run away from the fire. [Min, Max]")]
			public static float[] kRunAwayDistances = new float[]
			{
				5f,
				15f
			};

			public static readonly InteractionDefinition Singleton = new Fire.PetRunAwayFromFire.Definition();

			public Sim SimToBeSaved;

			public override ThumbnailKey GetIconKey()
			{
				return new ThumbnailKey(new ResourceKey( Fire.kInteractionIconNameHash, 796721156u, 0u), ThumbnailSize.Large);
			}

			/// <summary>
			/// Indoors, the pet runs to a random dirt or grass spot on the lot. Outdoors on the
			/// fire's level, it routes to a point 5 to 15 from the fire, facing away. On another
			/// level it counts as success without moving. If routing fails, the pet is teleported
			/// to a safe location, or the interaction fails when no safe location is found.
			/// </summary>
			protected override bool Run()
			{
				bool flag = false;
				Lot lotCurrent = this.Actor.LotCurrent;
				if (lotCurrent == null)
				{
					return false;
				}
				Vector3 vector = lotCurrent.GetRandomPosition(false, true, TerrainType.Dirt | TerrainType.Grass, new sbyte[0]);
				base.RequestWalkStyle(Sim.WalkStyle.PetRun);
				if (!this.Actor.IsOutside)
				{
					if (SimToBeSaved != null)
					{
						Terrain.GoHere goHere = Terrain.GoHere.GetSingleton(SimToBeSaved, vector).CreateInstance(Terrain.Singleton, SimToBeSaved, Fire.PetFireReactionPriority, false, true) as Terrain.GoHere;
						goHere.SetDestination(vector, false);
						goHere.CurrentWalkStyle = Sim.WalkStyle.Run;
						SimToBeSaved.InteractionQueue.Add(goHere);
						// Tops up the saved-by-dog motive if the sim already has it, otherwise
						// creates it.
						if (SimToBeSaved.Motives.HasMotive(CommodityKind.SavedByDogFromFire))
						{
							SimToBeSaved.Motives.SetMax(CommodityKind.SavedByDogFromFire);
						}
						else
						{
							SimToBeSaved.Motives.CreateMotive(CommodityKind.SavedByDogFromFire);
						}
					}
					flag = this.Actor.RouteToPointRadius(vector, 0.5f);
				}
				else
				{
					if (this.Actor.Level == this.Target.Level)
					{
						RouteDestinations.RadialRangeDestination radialRangeDestination = new RouteDestinations.RadialRangeDestination();
						radialRangeDestination.mCenterPoint = this.Target.Position;
						radialRangeDestination.mFacingPreference = RouteOrientationPreference.AwayFromObject;
						radialRangeDestination.mfMinRadius = PetRunAwayFromFire.kRunAwayDistances[0];
						radialRangeDestination.mfMaxRadius = PetRunAwayFromFire.kRunAwayDistances[1];
						radialRangeDestination.ScoreFunctionWeights[1u] = 1f;
						Route route = this.Actor.CreateRoute();
						route.AddDestination(radialRangeDestination);
						route.Plan();
						if (route.PlanResult.Succeeded())
						{
							route.GetDestPoint(out vector);
						}
						flag = this.Actor.DoRoute(route);
					}
					else
					{
						flag = true;
					}
				}
				base.ClearRequestedWalkStyles();
				if (!flag)
				{
					Vector3 position;
					if (!this.Actor.AttemptToFindSafeLocation(true, out vector, out position))
					{
						return false;
					}
					Terrain.Teleport(this.Actor, vector);
					flag = true;
				}
				return flag;
			}

			private sealed class Definition : InteractionDefinition<Sim, IGameObject, Fire.PetRunAwayFromFire>
			{
				/// <summary>
				/// Allowed for any indoor pet, and for an outdoor pet only when it is closer to the
				/// target than the minimum run distance (5 by default).
				/// </summary>
				protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return !a.IsOutside || a.GetDistanceToObject(target) < PetRunAwayFromFire.kRunAwayDistances[0];
				}
			}
		}
	}
}
