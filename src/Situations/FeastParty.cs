/*
 * Holds guests' hunger off until the host or a co-host calls everyone to eat, or until
 * kTimeBeforeForcingToEat minutes after the start have passed. CallPartyToEat and
 * CheckIfGuestsNeedToGoHome both set mStartedEating and re-enable hunger at -50 for every guest.
 * The timeout also sets mWaitedTooLongToCallToEat, which greys the interaction out. Guests going
 * home or being reset get hunger back at its current value, and guests above child age bring
 * dishes until kMaxDishes is reached.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.Situations
{
	public class FeastParty : HouseParty
	{
		[Tunable, TunableComment("The maximum number of group serving dishes the guests should bring.")]
		private static int kMaxDishes = 5;
		[Tunable, TunableComment("The number of sim minutes, since the party started, to force everyone to eat if the host never called everyone to eat.")]
		private static float kTimeBeforeForcingToEat = 120;

		int mDishesBrought = 0;
		bool mStartedEating = false;
		bool mWaitedTooLongToCallToEat = false;
		public override Party.PartyType TypeOfParty { get { return PartyType.FeastParty; } }

		public FeastParty() { }
		public FeastParty(Lot lot, Sim host, List<SimDescription> guests, OutfitCategories clothingStyle, DateAndTime startTime)
			: base(lot, host, guests, clothingStyle, startTime)
		{
		}

		public sealed class CallPartyToEat : Interaction<Sim, IFoodContainer>
		{
			private sealed class Definition : Interactions.InteractionDefinition<Sim, IFoodContainer, FeastParty.CallPartyToEat>
			{
				/// <summary>
				/// Offered only to the host or a listed co-host of a FeastParty on the container's
				/// lot, while more than one serving is left and before any call or timeout; those
				/// last two cases show a tooltip.
				/// </summary>
				protected override bool Test(Sim a, IFoodContainer target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.GetNumServingsLeft() <= 1)
					{
						return false;
					}
					FeastParty situationOfType = a.GetSituationOfType<FeastParty>();
					if (situationOfType == null)
					{
						return false;
					}
					if (situationOfType.Lot != target.LotCurrent)
					{
						return false;
					}
					if (situationOfType.Host != a && !situationOfType.OtherHosts.Contains(a))
					{
						return false;
					}
					if (situationOfType.mWaitedTooLongToCallToEat)
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, "Gameplay/Situations/FeastParty:GuestsAlreadyEating", new object[0]));
						return false;
					}
					if (situationOfType.mStartedEating)
					{
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(Localization.LocalizeString(a.IsFemale, "Gameplay/Situations/FeastParty:AlreadyCalledToEat", new object[0]));
						return false;
					}
					return true;
				}
			}
			public static readonly InteractionDefinition Singleton = new CallPartyToEat.Definition();
			protected override bool Run()
			{
				FeastParty situationOfType = Actor.GetSituationOfType<FeastParty>();
				if (situationOfType == null)
				{
					return false;
				}
				Actor.RouteToObjectRadialRange(Target, 0.5f, 1f);
				string clip = Actor.SimDescription.YoungAdultOrAbove ? "a_soc_CallOver_x" : "c_soc_CallOver_x";
				Actor.PlaySoloAnimation(clip);
				// Run rechecks the flag itself, so a second run does not push every guest back to
				// -50 hunger.
				if (!situationOfType.mStartedEating)
				{
					foreach (Sim current in situationOfType.Guests)
					{
						situationOfType.EnableHungerMotive(current, true);
					}
				}
				situationOfType.mStartedEating = true;
				return true;
			}
		}

		public override void OnGuestHasArrived(Sim sim)
		{
			base.OnGuestHasArrived(sim);
			// Guests arriving before the call have hunger switched off so they don't eat early; it is
			// switched back on by the call, the timeout, going home or a reset.
			if (!mStartedEating)
			{
				DisableHungerMotive(sim);
			}
		}

		protected override bool ShouldGuestBringFood(Sim participant, float partyAnimalFoodChance)
		{
			if (participant.SimDescription.ChildOrBelow)
			{
				return false;
			}
			// The counter rises once per accepted guest, so with the default 5 the sixth adult
			// asked is refused; children never count.
			if (mDishesBrought >= kMaxDishes)
			{
				return false;
			}
			mDishesBrought++;
			return true;
		}

		public override string GetPrepareForHousePartyMessage()
		{
			return Localization.LocalizeString(Host.IsFemale, "Gameplay/Situations/FeastParty:GoPrepare", new object[]
				{
					Host.SimDescription
				});
		}

		protected override void CheckIfGuestsNeedToGoHome()
		{
			base.CheckIfGuestsNeedToGoHome();

			// Checked on each go-home pass; with the default 120, the first pass two sim hours
			// after StartTime with no call yet forces eating.
			if (!mStartedEating && SimClock.ElapsedTime(TimeUnit.Minutes, StartTime) >= kTimeBeforeForcingToEat)
			{
				mStartedEating = true;
				mWaitedTooLongToCallToEat = true;

				foreach (Sim guest in Guests)
				{
					EnableHungerMotive(guest, true);
				}
			}
		}

		public override void OnSimGoingHome(Sim sim)
		{
			EnableHungerMotive(sim, false);

			base.OnSimGoingHome(sim);
		}

		public override void OnReset(Sim s)
		{
			EnableHungerMotive(s, false);
			base.OnReset(s);
		}

		void DisableHungerMotive(Sim s)
		{
			Motives motives = s.Motives;
			if (motives != null)
			{
				motives.DisableMotive(CommodityKind.Hunger);
			}
		}

		/// <summary>
		/// Sets hunger to -50 only when makeHungry is true; going home or a reset just re-enables
		/// the motive at its current value.
		/// </summary>
		void EnableHungerMotive(Sim s, bool makeHungry)
		{
			Motives motives = s.Motives;
			if (motives != null)
			{
				Motive motive = motives.GetMotive(CommodityKind.Hunger);
				if (motive != null)
				{
					motive.EnableMotive();

					if (makeHungry)
					{
						motive.Value = -50f;
					}
				}
			}
		}
	}
}
