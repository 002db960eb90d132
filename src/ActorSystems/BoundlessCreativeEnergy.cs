/*
 * Gives a Sim extra skill gain in painting and street art while this buff is active. OnAddition
 * adds the two tunable modifiers to the Sim's SkillManager, and OnRemoval adds their negatives.
 * The two calls cancel out only if the tunables hold the same values at both times.
 */
using System;
using Sims3.Gameplay;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Academics;
using Sims3.SimIFace;
using Sims3.Gameplay.Skills;
using Queries = Sims3.Gameplay.Queries;

namespace Sims3.Gameplay.ActorSystems
{
	public class BoundlessCreativeEnergy : Buff
	{
		/// <summary>
		/// This value is added as-is to the painting skill gain modifier. With the default of 1,
		/// the modifier rises by 1 on addition and falls by 1 on removal.
		/// </summary>
		[Tunable, TunableComment("Range: float  Description:  the amount of skill gain modification to apply to painting, 2.0 means double")]
		private static float kPaintingSkillGainModifier = 1;

		/// <summary>
		/// This value is added to the street art modifier the same way. A change between addition
		/// and removal leaves the difference behind on the Sim.
		/// </summary>
		[Tunable, TunableComment("Range: float  Description:  the amount of skill gain modification to apply to street art, 2.0 means double")]
		private static float kStreetArtSkillGainModifier = 1; // The amount of street art skill gain that should be added

		#region Properties

		public static float PaintingSkillGainModifier
		{
			get
			{
				return BoundlessCreativeEnergy.kPaintingSkillGainModifier;
			}
		}

		public static float StreetArtSkillGainModifier
		{
			get
			{
				return BoundlessCreativeEnergy.kStreetArtSkillGainModifier;
			}
		}

		#endregion

		#region Constructor

		public BoundlessCreativeEnergy(Buff.BuffData info) : base(info)
		{
		}

		#endregion

		#region Overrides

		public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
		{
			// Keep these two calls matched, skill by skill, with the subtractions in OnRemoval.
			// Otherwise the Sim keeps a leftover modifier after the buff ends.
			bm.Actor.SkillManager.AddToSkillGainModifier(SkillNames.Painting, BoundlessCreativeEnergy.PaintingSkillGainModifier);
			bm.Actor.SkillManager.AddToSkillGainModifier(SkillNames.StreetArt, BoundlessCreativeEnergy.StreetArtSkillGainModifier);
		}

		public override void OnRemoval(BuffManager bm, BuffInstance bi)
		{
			bm.Actor.SkillManager.AddToSkillGainModifier(SkillNames.Painting, -BoundlessCreativeEnergy.PaintingSkillGainModifier);
			bm.Actor.SkillManager.AddToSkillGainModifier(SkillNames.StreetArt, -BoundlessCreativeEnergy.StreetArtSkillGainModifier);
		}

		#endregion
	}
}
