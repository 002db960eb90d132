/*
 * Defines insect classifications and rarity levels. InsectClassification runs 0 to 5 without gaps,
 * while InsectRarity uses large ulong values.
 */
using Sims3.SimIFace;
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Services;
using Sims3.SimIFace.CustomContent;
using Sims3.Gameplay.Pools;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Entertainment;

namespace Sims3.Gameplay.Objects.Insect
{
	public enum InsectClassification : int
	{
		Butterfly = 0,
		Beetle = 1,
		GlowBug = 2,
		Mosquito = 3,
		SeaLife = 4,
		Nanite = 5,
	}

	/// <summary>
	/// The four values are consecutive (Common plus 1 is Uncommon, and so on). ExtraRare is an
	/// alias of ExtraordinarilyUnusual, so the two compare equal.
	/// </summary>
	public enum InsectRarity : ulong
	{
		Common = 4146126537993194320,
		Uncommon = 4146126537993194321,
		Rare = 4146126537993194322,
		ExtraordinarilyUnusual = 4146126537993194323,
		ExtraRare = ExtraordinarilyUnusual,
	}
}
