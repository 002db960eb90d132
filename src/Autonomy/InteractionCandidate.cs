/*
 * Holds one scored interaction for autonomy: the pair, its score, and a probability filled in
 * during weighted selection. Candidates order by score only, with any candidate ranked above null.
 * CreateInstance returns null and ToString falls back to the default text when no pair is set.
 */
using System;
using Sims3.Gameplay.Interactions;

namespace Sims3.Gameplay.Autonomy
{
	/// <summary>
	/// Summary description for InteractionCandidate.
	/// </summary>
	public class InteractionCandidate : IComparable<InteractionCandidate>
	{
		#region Variables

		public InteractionObjectPair InteractionObjectPair;
		public float InteractionProbability;
		public float InteractionScore;

		#endregion

		#region Methods

		#endregion

		public int CompareTo(InteractionCandidate other)
		{
			if (other == null)
			{
				return 1;
			}
			return this.InteractionScore.CompareTo(other.InteractionScore);
		}

		public InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
		{
			if (InteractionObjectPair == null)
			{
				return null;
			}
			return InteractionObjectPair.InteractionDefinition.CreateInstanceFromParameters(ref parameters);
		}

		public override string ToString()
		{
			if (this.InteractionObjectPair == null)
			{
				return base.ToString();
			}
			return this.InteractionObjectPair.ToString();
		}
	}
}
