/*
 * Pairs a ulong metric with the impress score it would earn, and orders pairs so that sorting
 * ranks them best-first; the callers shown cast skill or occupation enum values into the metric.
 */
using System;
using Sims3.SimIFace;

namespace Sims3.Gameplay.CelebritySystem
{
	[Persistable]
	internal class ImpressMerticTuple : IComparable<ImpressMerticTuple>
	{
		float mScore;

		ulong mMetric;

		public float Score
		{
			get
			{
				return mScore;
			}
		}

		public ulong Metric
		{
			get
			{
				return mMetric;
			}
		}

		private ImpressMerticTuple() {}
		internal ImpressMerticTuple( ulong metric, float score )
		{
			mMetric = metric;

			mScore = score;
		}

		/// <summary>
		/// Compares the other score against this one, which reverses the natural order: with scores
		/// 12 and 5, the 12 tuple comes first, so List.Sort yields descending scores.
		/// </summary>
		public int CompareTo( ImpressMerticTuple other )
		{
			return other.mScore.CompareTo( mScore );
		}
	}
}
