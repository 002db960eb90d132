/*
 * A hidden, always-in-world object that advertises world-pond skating to autonomy as a public meta
 * object. It keeps a persisted set of sim IDs for sims skating on world ponds, and its count feeds
 * the score that draws other sims there. Its interaction only lets a sim join someone already
 * skating: it asks that skater's pond for a skating area at the skater's position, then pushes the
 * shared Skate interaction as a continuation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Seasons;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Pools
{
	public class WorldPondHelper : GameObject, ISwimLocation, ICanExistNotOnLot, IMetaObject, IGameObject, IScriptObject
	{
		[Persistable(false)]
		private ArrayList mMetaAds = new ArrayList();
		private List<ulong> mSimIdsSkating;
		private float mRandomChanceThatChangesOnceADay;
		public void AddSkater(Sim sim)
		{
			ulong simID = sim.SimDescription.SimDescriptionId;
			// The ID list holds each sim at most once, so its count equals the number of distinct
			// skaters.
			if (!Lazy.Contains(mSimIdsSkating, simID))
			{
				Lazy.Add(ref mSimIdsSkating, sim.SimDescription.SimDescriptionId);
			}
		}
		public void RemoveSkater(Sim sim)
		{
			Lazy.Remove(ref mSimIdsSkating, sim.SimDescription.SimDescriptionId);
		}
		public override ThumbnailKey GetThumbnailKey()
		{
			return new ThumbnailKey(new ResourceKey(Ocean.kIconNameHash, 796721156u, 0u), ThumbnailSize.Medium);
		}
		public override ThumbnailKey GetThoughtBalloonThumbnailKey()
		{
			return new ThumbnailKey(new ResourceKey(Ocean.kBalloonNameHash, 796721156u, 0u), ThumbnailSize.Large);
		}
		public override void OnStartup()
		{
			// The object is hidden and flagged in-world, so it exists without a visible model or
			// lot.
			if (!InWorld)
			{
				SetHiddenFlags(HiddenFlags.All);
				AddFlags(FlagField.InWorld);
			}
			if (GameUtils.IsInstalled(ProductVersion.EP8))
			{
				MetaAds.Add(new InteractionObjectPair(SkateOnWorldPond.Singleton, this));
				Autonomy.Autonomy.AddPublicMetaObject(this);
				if (mSimIdsSkating != null)
				{
					// The loop runs over a copy because Lazy.Remove changes mSimIdsSkating. A sim
					// is dropped if it is not instantiated, or if it is not currently running
					// Skate on a WorldPondSkatingArea.
					List<ulong> simIdCopy = new List<ulong>(mSimIdsSkating);
					foreach (ulong simId in simIdCopy)
					{
						Sim sim = SimDescription.GetCreatedSim(simId);
						bool removeFromList = false;
						if (sim != null)
						{
							if (!(sim.CurrentInteraction is global::Sims3.Gameplay.Objects.SkatingRink.Skate skateInteraction) || !(skateInteraction.Target is WorldPondSkatingArea))
							{
								removeFromList = true;
							}
						}
						else
						{
							removeFromList = true;
						}
						if (removeFromList)
						{
							Lazy.Remove(ref mSimIdsSkating, simId);
						}
					}
				}
				return;
			}
			// Without the expansion the object is unregistered from autonomy and its skater list
			// is discarded.
			Autonomy.Autonomy.RemovePublicMetaObject(this);
			if (mSimIdsSkating != null)
			{
				mSimIdsSkating.Clear();
				mSimIdsSkating = null;
			}
		}
		protected override bool UsableByCommonInteractions => false;
		public override bool AddToLot()
		{
			return true;
		}
		public override void SetOwnerLot(Lot lot)
		{
		}
		public override void InternalOnSetLotCurrent(Lot lot)
		{
			// Lot changes reach the base class only when the lot is null or the world lot.
			if (lot != null && !lot.IsWorldLot)
			{
				return;
			}
			base.InternalOnSetLotCurrent(lot);
		}
		public bool RouteToEdge(Sim sim)
		{
			return Ocean.Singleton.RouteToEdge(sim);
		}
		public float GetPoolSurfaceHeight(Vector3 position)
		{
			World.GetPondLevel(position.x, position.z, out var height);
			return height;
		}
		public void PeeInPool(Sim sim)
		{
			Ocean.Singleton.PeeInPool(sim);
		}
		public ArrayList MetaAds => mMetaAds;
		public bool SatisfiesCommodity(CommodityKind c)
		{
			switch (c)
			{
			case CommodityKind.Fun:
			case CommodityKind.Social:
			case CommodityKind.SkillSkating:
				return true;
			default:
				return false;
			}
		}
		public float HowMuchItWantsSimToCome(Sim sim, float hours24)
		{
			float numSims = NumSimsCurrentlySkatingOnWorldPond();
			MetaAutonomyTuning venue = MetaAutonomyManager.GetTuning(GetMetaAutonomyVenueType());
			if (venue != null)
			{
				float idealOccupancy = Autonomy.Autonomy.GetDesiredNumSimsForMetaObject(this, venue, hours24);
				float intensity = venue.GetIntensity(this, sim);
				// The daily random value, current skater count, ideal occupancy and venue
				// intensity are combined by Autonomy.ScoreMetaObject. Without venue tuning the
				// score is 0.
				return Autonomy.Autonomy.ScoreMetaObject(mRandomChanceThatChangesOnceADay, numSims, idealOccupancy, intensity);
			}
			return 0f;
		}
		private int NumSimsCurrentlySkatingOnWorldPond()
		{
			int num = 0;
			if (mSimIdsSkating != null)
			{
				num = mSimIdsSkating.Count;
			}
			return num;
		}
		public MetaAutonomyVenueType GetMetaAutonomyVenueType()
		{
			return MetaAutonomyVenueType.WorldPondSkating;
		}
		public void SetRandomChanceThatChangesOnceADay()
		{
			// This random value feeds the score in HowMuchItWantsSimToCome.
			mRandomChanceThatChangesOnceADay = RandomUtil.GetFloat(1f);
		}
		public string MetaObjectString()
		{
			return "World Pond Object";
		}
		public void UpdateVenueCount()
		{
		}
		public int NumRecentVenueCounts => 0;
		public Autonomy.Autonomy.VenueCount GetVenueCount(int i)
		{
			return null;
		}
		public bool IsActorHereOrComingHere(Sim sim)
		{
			// Any world-pond skating area counts, whichever pond it belongs to.
			if (sim.CurrentInteraction is global::Sims3.Gameplay.Objects.SkatingRink.Skate skateInteraction && skateInteraction.Target is WorldPondSkatingArea)
			{
				return true;
			}
			return false;
		}
		public HotSpotStatus GetHotSpotStatus()
		{
			return HotSpotStatus.None;
		}
		private sealed class SkateOnWorldPond : Interaction<Sim, WorldPondHelper>
		{
			private sealed class Definition : MetaInteractionScoredByVenue<Sim, WorldPondHelper, SkateOnWorldPond>
			{
				protected override bool Test(Sim a, WorldPondHelper target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// The test passes only with seasons enabled, frozen ponds, and at least one
					// sim already skating. This means the interaction can only join existing
					// skaters.
					if (SeasonsManager.Enabled && PondManager.ArePondsFrozen())
					{
						// Selectable sims acting autonomously are blocked at autonomy restriction
						// levels below 5.
						if (isAutonomous && a.IsSelectable && (int)AutonomyRestrictions.GetLevel() < 5)
						{
							return false;
						}
						// Both the helper's own count and a real skater on some pond are required,
						// so stale IDs alone cannot pass.
						if (target.NumSimsCurrentlySkatingOnWorldPond() > 0)
						{
							IEnumerable<WorldPond> ponds = PondManager.GetAllWorldPonds();
							if (ponds != null)
							{
								foreach (WorldPond pond in ponds)
								{
									if (pond.HasAnySkaters(out var _))
									{
										return true;
									}
								}
							}
						}
					}
					return false;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				IEnumerable<WorldPond> ponds = PondManager.GetAllWorldPonds();
				if (ponds != null)
				{
					foreach (WorldPond pond in ponds)
					{
						if (pond.HasAnySkaters(out var skater))
						{
							Vector3 skaterPosition = skater.Position;
							// With no distance check, the nearest area with room anywhere on that
							// pond is reused; otherwise a new area is placed at the skater's
							// position. If that fails, the next pond is tried.
							SkatableTerrain skateTerrain = pond.GetSkatableTerrainForActor(Actor, skaterPosition, doDistanceToHitPointCheck: false);
							if (skateTerrain != null)
							{
								InteractionInstance skateInteraction = global::Sims3.Gameplay.Objects.SkatingRink.Skate.Singleton.CreateInstance(skateTerrain, Actor, GetPriority(), Autonomous, CancellableByPlayer);
								return TryPushAsContinuation(skateInteraction);
							}
						}
					}
				}
				return false;
			}
		}
	}
}
