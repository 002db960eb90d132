/*
 * Runs a house party in which the host, the other hosts on happening, and each arriving guest are
 * forced into costume. The first costume change decides once, for the whole party, whether it is a
 * special party. It is special when every other host and guest has the host's sex and a 5% roll
 * succeeds: Hotdog for a male host, Feline for a female host. Otherwise sims get the standard
 * costume interaction, and in a special party they get a specific costume index chosen by age.
 */
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace;
using Sims3.Gameplay.UI;

namespace Sims3.Gameplay.Situations
{
    public class CostumeParty : HouseParty
	{
		/// <summary>
		/// Costume indices passed to ChangeIntoSpecificCostume; the teen male index also appears in
		/// the adult hotdog array.
		/// </summary>
		const int kTeenMaleHotdogIndex = 1;
		const int kChildHotdogIndex = 11;
		const int kTeenFemaleFelineIndex = 5;
		const int kChildFelineIndex = 17;

		enum SpecialPartyType
		{
			None,
			Hotdog,
			Feline
		}

		SpecialPartyType mSpecialPartyType = SpecialPartyType.None;
		/// <summary>
		/// Makes CheckForSpecialParty run only on the first ChangeIntoCostume call, so the roll is
		/// not repeated per sim.
		/// </summary>
		bool mDidPartyCheck = false;

		readonly int[] kAdultMaleHotdogArray = {kTeenMaleHotdogIndex, 21, 22, 23};
		readonly int[] kAdultFemaleFelineArray = {19, 20};

		public CostumeParty()
		{ }

		public CostumeParty(Lot lot, Sim host,
			List<SimDescription> guests, OutfitCategories clothingStyle, 
			DateAndTime startTime)
			: base(lot, host, guests, clothingStyle, startTime)
		{
		}

		public override Party.PartyType TypeOfParty
		{
			get
			{
				return Party.PartyType.CostumeParty;
			}
		}

		public override CommodityKind BeAtHostedSituationMotive(Sim sim)
		{
			return CommodityKind.BeAtCostumeParty;
		}

		public override void OnHappening()
		{
			base.OnHappening();
			//Host
			ChangeIntoCostume(Host);
			//Other hosts
			if (OtherHosts != null)
			{
				foreach (Sim sim in OtherHosts)
				{
					ChangeIntoCostume(sim);
				}
			}
		}

		public override void OnGuestHasArrived(Sim sim)
		{
			base.OnGuestHasArrived(sim);
			ChangeIntoCostume(sim);
		}

		public override string GetPrepareForHousePartyMessage()
		{
			return Localization.LocalizeString(Host.IsFemale, "Gameplay/Situations/CostumeParty:GoPrepare", new object[] { Host.SimDescription });
		}

		/// <summary>
		/// Any other host or guest whose sex differs from the host's disables the special party
		/// before the roll.
		/// </summary>
		void CheckForSpecialParty()
		{
			//First check if only male or female will be invited
			bool doSpecialParty = true;
			bool hostFemale = Host.IsFemale;

			foreach (Sim sim in OtherHosts)
			{
				if (hostFemale != sim.IsFemale)
				{
					doSpecialParty = false;
					break;
				}
			}

			if (doSpecialParty)
			{
				foreach (Sim sim in Guests)
				{
					if (hostFemale != sim.IsFemale)
					{
						doSpecialParty = false;
						break;
					}
				}
			}

			//Then check for chance to be one of the special parties
			if (doSpecialParty)
			{
				//Chance to be hotdog/feline costume party (5%)
				if (RandomUtil.RandomChance01(0.05f))
				{
					mSpecialPartyType = hostFemale ? SpecialPartyType.Feline : SpecialPartyType.Hotdog;
				}
			}
		}

		/// <summary>
		/// An index of -1 selects the standard costume interaction; any other value forces that
		/// specific costume.
		/// </summary>
		void ChangeIntoCostume(Sim s)
		{
			if (!mDidPartyCheck)
			{
				mDidPartyCheck = true;
				CheckForSpecialParty();
			}

			int costumeIndex = GetCostumeIndexForSim(s);

			if (costumeIndex == -1)
			{
				//Standard costume
				ForceSituationSpecificInteraction(s, s,
					TrickOrTreatSituation.GetIntoCostume.Singleton, null, null, null);
			}
			else
			{
				//Special costume
				TrickOrTreatSituation.ChangeIntoSpecificCostume.ForceDefinition forceDef =
					new TrickOrTreatSituation.ChangeIntoSpecificCostume.ForceDefinition(costumeIndex);
				ForceSituationSpecificInteraction(s, s, forceDef, null, null, null);
			}
		}

		/// <summary>
		/// Any age other than child or teen, elders included, takes the adult branch, which picks
		/// randomly from the adult array.
		/// </summary>
		int GetCostumeIndexForSim(Sim s)
		{
			switch (mSpecialPartyType)
			{
				case SpecialPartyType.None:
					return -1;
				case SpecialPartyType.Hotdog:
					CASAgeGenderFlags age = s.SimDescription.Age;
					if (age == CASAgeGenderFlags.Child)
						return kChildHotdogIndex;
					if (age == CASAgeGenderFlags.Teen)
						return kTeenMaleHotdogIndex;
					//Adult
						return kAdultMaleHotdogArray[RandomUtil.GetInt(kAdultMaleHotdogArray.Length - 1)];
				case SpecialPartyType.Feline:
					switch (s.SimDescription.Age)
					{
						case CASAgeGenderFlags.Child:
							return kChildFelineIndex;
						case CASAgeGenderFlags.Teen:
							return kTeenFemaleFelineIndex;
						default:
							//Adult
							return kAdultFemaleFelineArray[RandomUtil.GetInt(kAdultFemaleFelineArray.Length - 1)];
					}
				default:
					return -1;
			}
		}
	}
}
