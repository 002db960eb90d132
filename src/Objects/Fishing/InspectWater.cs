/*
 * Shows a notification describing the water at a clicked point. It reports whether the point has
 * an active or inactive fishing spot or plain water, then lists the fish found there. Each fish
 * name is given only if the Sim's Fishing skill reaches the fish's level or the skill already
 * knows that fish type; otherwise it appears as unknown.
 */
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
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Objects.FoodObjects;

namespace Sims3.Gameplay.Objects.Fishing
{
	sealed class InspectWater : ImmediateInteractionGameObjectHit<Sim, Terrain>
	{
		public static readonly InteractionDefinition Singleton = new Definition();

		protected override bool Run()
		{
			Vector3 lotLocation = Hit.mPoint;
			FishingData data = FishingSpot.GetFishingData(lotLocation, Hit.mType);
			string waterStatus;

			// Only FishingSpotData carries an active state; any other fishing data is reported as
			// empty water.
			if (data is FishingSpotData)
			{
				FishingSpotData fishingSpotData = data as FishingSpotData;
				if (fishingSpotData.IsActive)
				{
					waterStatus = Localization.LocalizeString("Gameplay/Objects/Fishing:ActiveWater");
				}
				else
				{
					waterStatus = Localization.LocalizeString("Gameplay/Objects/Fishing:InactiveWater");
				}
			}
			else
			{
				waterStatus = Localization.LocalizeString("Gameplay/Objects/Fishing:EmptyWater");
			}

			waterStatus += "\n";
			List<FishType> fish = data.GetFish();
			List<int> chances = data.GetChances();

			Skills.Fishing fishingSkill = Actor.SkillManager.GetSkill<Skills.Fishing>(SkillNames.Fishing);
			// The fish and chance lists are read in step by index. Entries with no chance, and the
			// None and Box types, are left out of the list.
			for (int i = 0; i < chances.Count; i++)
			{
				if (chances[i] > 0 && fish[i] != FishType.None && fish[i] != FishType.Box)
				{
					waterStatus += "\n" + this.GetFishName(fish[i], fishingSkill);
				}
			}

			StyledNotification.Format noti = new StyledNotification.Format(waterStatus, StyledNotification.NotificationStyle.kGameMessageNegative);
			StyledNotification.Show(noti);

			return true;
		}

		private string GetFishName(FishType type, Skills.Fishing fishingSkill)
		{
			FishData data;

			if (Fish.sFishData.TryGetValue(type, out data) && fishingSkill != null)
			{
				// A name is shown once the skill level reaches the fish's level or the fish is
				// already known. A missing skill or a missing data entry falls through to the
				// unknown name.
				if (fishingSkill.SkillLevel >= data.Level || fishingSkill.KnowsAbout(type))
				{
					return Localization.LocalizeString(data.StringKeyName);
				}
			}

			return Localization.LocalizeString("Gameplay/Objects/Fishing:UnknownFish");
		}

		private sealed class Definition : ImmediateInteractionDefinition<Sim, Terrain, InspectWater>
		{
			protected override bool Test(Sim a, Terrain target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				// In a boat the check passes only if the boat can fish; on foot it always passes.
				SittingInBoat boat = a.Posture as SittingInBoat;
				if (boat != null)
				{
					IFishingCapableBoat fishingBoat = boat.Container as IFishingCapableBoat;
					if (fishingBoat == null)
					{
						return false;
					}
				}

				return true;
			}

			public override InteractionTestResult Test(ref InteractionInstanceParameters parameters, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				// Same terrain check as fishing, so the point must be fishable before the base
				// test runs.
				if (FishHere.FishTestTerrain(ref parameters) == false)
				{
					return InteractionTestResult.Gen_BadTerrainType;
				}
				return base.Test(ref parameters, ref greyedOutTooltipCallback);
			}
		}
	}
}
