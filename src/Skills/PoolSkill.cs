/*
 * Tracks progress toward each pool trick as a fraction keyed by trick name. Adding points creates
 * a missing entry at 0 and caps it at 1, and a trick counts as learned only at exactly 1. A clone
 * starts with no trick progress.
 */
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay;
using Sims3.SimIFace;
using Sims3.Gameplay.Utilities;
using Sims3.UI.Controller;

namespace Sims3.Gameplay.Skills
{
	public class PoolSkill : Skill
	{
		public Dictionary<string, float> mTrickProgress = new Dictionary<string, float>();

		public PoolSkill(SkillNames guid) : base(guid)
		{
		}

		private PoolSkill()
		{
		}

		/// <summary>
		/// Exact comparison works because the cap in AddSkillPointsToTrick stores 1f exactly; for
		/// example, 0.6 plus 0.5 gives 1.1, which is stored as 1.
		/// </summary>
		public bool CanPerformTrick(string trick)
		{
			float num;
			return this.mTrickProgress.TryGetValue(trick, out num) && num == 1f;
		}

		/// <summary>
		/// A trick with no entry returns 0.
		/// </summary>
		public float GetTrickProgress(string trick)
		{
			float result = 0f;
			this.mTrickProgress.TryGetValue(trick, out result);
			return result;
		}

		/// <summary>
		/// Only the upper bound is clamped; the points are added as given.
		/// </summary>
		public void AddSkillPointsToTrick(string trick, float points)
		{
			if (!this.mTrickProgress.ContainsKey(trick))
			{
				this.mTrickProgress[trick] = 0f;
			}
			this.mTrickProgress[trick] += points;
			if (this.mTrickProgress[trick] > 1f)
			{
				this.mTrickProgress[trick] = 1f;
			}
		}

		/// <summary>
		/// The clone is given a new empty dictionary, so no trick progress carries over.
		/// </summary>
		public override Skill Clone(SimDescription owner)
		{
			PoolSkill poolSkill = base.Clone(owner) as PoolSkill;
			poolSkill.mTrickProgress = new Dictionary<string, float>();
			return poolSkill;
		}
	}
}
