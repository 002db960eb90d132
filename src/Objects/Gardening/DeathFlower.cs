/*
 * Defines a plantable flower item and the bush it grows on. Without data, the flower falls back to
 * the bush's seed data at startup. It always reports perfect quality, and it shows a generic seed
 * thumbnail while it is a seed the player hasn't discovered. The bush dies once harvested and
 * reserves one harvest slot for the flower.
 */
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.BuildBuy;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.TuningValues;

namespace Sims3.Gameplay.Objects.Gardening
{
	public class DeathFlower : PlantableNonIngredient
	{
		private const uint kFootprintHash = 2276312936u;
		public DeathFlower()
		{
			mKey = "Death Flower";
		}
		public override IGameObject Copy(bool movingOut)
		{
			// If Create returns null or a non-DeathFlower, the cast yields null and the copy
			// returns null.
			DeathFlower obj = Create(mData) as DeathFlower;
			if (obj != null)
			{
				obj.mData = mData;
			}
			return obj;
		}
		public override void OnStartup()
		{
			if (mData == null)
			{
				// Runs before base.OnStartup so the base class starts with seed data already set.
				mData = PlantableNonIngredientData.GetSeedDataForName("Death Flower Bush");
			}
			base.OnStartup();
		}
		protected override bool IsQualityHardCoded(out Quality hardcodedQuality)
		{
			hardcodedQuality = Quality.Perfect;
			return true;
		}
		protected override uint GetFootprintHash()
		{
			return 2276312936u;
		}
		public override ThumbnailKey GetThumbnailKey()
		{
			if (PlantHelper.IsSeed(this) && PlantHelper.GetPlayerKnowledgeOfPlantableObject(this) == PlayerDisclosure.Concealed)
			{
				ResourceKey key = UIUtils.GetModelResourceKey("seed");
				return new ThumbnailKey(key, ThumbnailSize.Medium);
			}
			return base.GetThumbnailKey();
		}
		public override void OnHandToolPickup(ePickupTypeHandTool pickupType)
		{
			base.OnHandToolPickup(pickupType);
			PlantableComponent plantable = Plantable;
			// Only a grown flower, not a seed, that isn't held by a Plant switches to the
			// planted-surface geometry.
			if (plantable != null && !plantable.IsSeed && (Parent == null || !(Parent is Plant)))
			{
				SetGeometryState("plantSurface");
			}
		}
	}
	public class DeathFlowerBush : HarvestPlantFrostable
	{
		private static Slot kDeathFlowerSlot = Plant.ContainmentSlots.Harvest4;
		public DeathFlowerBush()
		{
		}
		public override void PostHarvest()
		{
			// The bush is killed on harvest rather than left to regrow.
			SetDead();
		}
		protected override void GetEmptyContainmentSlots(ref List<Slot> emptyContainmentSlots)
		{
			// While Harvest4 is free, it is the only slot reported and the base list is skipped.
			// Once it is filled, the base class reports its slots.
			if (GetContainedObject(DeathFlowerBush.kDeathFlowerSlot) == null)
			{
				emptyContainmentSlots.Add(DeathFlowerBush.kDeathFlowerSlot);
				return;
			}
			base.GetEmptyContainmentSlots(ref emptyContainmentSlots);
		}
	}
}
