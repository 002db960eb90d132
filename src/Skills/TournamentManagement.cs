/*
 * Picks an opponent for the actor at random, favouring Sims the actor has higher affinity with.
 * GetWeightedOpponents scans the given households and filters out unsuitable Sims. It groups the
 * rest by the affinity the caller's delegate reports and returns them weighted by that affinity.
 * FindSuitableOpponent reshapes those weights and draws one Sim. It returns null when an argument
 * is null or no Sim qualifies.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.Gameplay.Roles;
using Sim = Sims3.Gameplay.Actors.Sim;

namespace Sims3.Gameplay.Skills
{
	#region WeightedAffinity
	/// <summary>
	/// Pairs a candidate Sim with its weight, so the weighted draw can return the Sim behind the
	/// chosen weight.
	/// </summary>
	internal class WeightedAffinity : IWeightable
	{
		#region Member Vars
		private SimDescription mChallengerSim;
		private float mWeight;
		#endregion

		#region Constructors
		public WeightedAffinity( SimDescription challengerSim, float weight )
		{
			this.mChallengerSim = challengerSim;
			this.mWeight = weight;
		}
		#endregion
		#region IWeightable Memebers
		public float Weight
		{
			get
			{
				return this.mWeight;
			}
		}
		#endregion

		public SimDescription ChallengerSim
		{
			get
			{
				return this.mChallengerSim;
			}
		}
	}
	#endregion

	[Persistable]
	internal class TournamentManagement
	{
		internal delegate int GetAffinity( SimDescription actor ); // returns likes from relationship

		internal TournamentManagement( )
		{ }

		internal static SimDescription FindSuitableOpponent( SimDescription actor,
			List<Household> households, SimDescription ignoreSim,
			GetAffinity affinityDelegate )
		{
			if ( actor != null && households != null && affinityDelegate != null )
			{
				List<WeightedAffinity> weightedSims = GetWeightedOpponents( actor, households, ignoreSim, affinityDelegate );
				if ( weightedSims.Count > 0 )
				{
					float[] weights = new float[weightedSims.Count];
					int x = 0;
					foreach ( WeightedAffinity affinity in weightedSims )
					{
						weights[x] = affinity.Weight;
						x++;
					}

					// The array is reshaped in place by RandomUtil.ExponentiateWeights with these
					// constants. It is then copied into a list that stays parallel to
					// weightedSims, so index n of each refers to the same Sim.
					RandomUtil.ExponentiateWeights( weights, 1.6f, 1.0f );
					float weight = 0;
					List<float> weightsList = new System.Collections.Generic.List<float>( weights ); // ok with copying because we don't hit this often
					WeightedAffinity declarationSim = RandomUtil.GetWeightedRandomObjectFromList<WeightedAffinity>( weightsList, weightedSims, out weight );
					return declarationSim.ChallengerSim;
				}
			}
			return null;
		}

		private static List<WeightedAffinity> GetWeightedOpponents( SimDescription actor,
			List<Household> households, SimDescription ignoreSim,
			GetAffinity affinityDelegate )
		{
			List<WeightedAffinity> weightedSims = new System.Collections.Generic.List<WeightedAffinity>();
			if ( actor != null && households != null && affinityDelegate != null )
			{
				// Starts at Int32.MinValue so the first qualifying affinity always replaces it. If
				// no Sim qualifies it stays there, and maxLikes becomes 0.
				int maxAffinity = System.Int32.MinValue;
				const int SIM_POOL_COUNT = 20; // average household is 8, this keeps us from rehashing after the initial add
				Dictionary<int, List<SimDescription>> simPool = new System.Collections.Generic.Dictionary<int, List<SimDescription>>( SIM_POOL_COUNT );

				foreach ( Household h in households )
				{
					if ( h != null
						 && !h.IsSpecialHousehold )
					{
						if ( h.CurrentMembers == null || h.CurrentMembers.SimDescriptionList == null )
						{
							continue;
						}

						foreach ( SimDescription sim in h.SimDescriptions )
						{
							// A candidate must be alive and not the actor. It must also be
							// instantiated without a WorldBuilderDeath, be teen or older, and not
							// hold a special or location merchant role.
							bool couldBeOpponent = ( sim.DeathStyle == SimDescription.DeathType.None )
								&& ( actor != sim );
							Sim createdSim = sim.CreatedSim;
							couldBeOpponent &= ( createdSim != null ) && ( createdSim.WorldBuilderDeath == null ); // we must instantiate the sim to know they exist if they are travelling

							couldBeOpponent &= ( createdSim != null );
							couldBeOpponent &= sim.TeenOrAbove;

							// Stuff with Career Roles (e.g. CareerMerchants) should be excluded
							if ( sim.AssignedRole != null )
							{
								// CareerMerchants have SpecialMerchant role types;
								couldBeOpponent &= ( sim.AssignedRole.Type != Role.RoleType.SpecialMerchant );
								couldBeOpponent &= ( sim.AssignedRole.Type != Role.RoleType.LocationMerchant );
							}

							if ( couldBeOpponent )
							{
								// The delegate is called once per qualifying Sim, and Sims with
								// equal affinity share one list in simPool.
								int affinity = affinityDelegate( sim );
								if ( affinity > maxAffinity )
								{
									maxAffinity = affinity;
								}

								List<SimDescription> simsList = null;
								if ( simPool.TryGetValue( affinity, out simsList ) )
								{
									simsList.Add( sim );
								}
								else
								{
									simPool.Add( affinity, new List<SimDescription>( new SimDescription[] { sim } ) );
								}
							}
						}
					}
				}

				int maxLikes = maxAffinity == System.Int32.MinValue ? 0 : maxAffinity;

				// Walks affinities from the highest down to 0, so the result is ordered by
				// descending affinity and Sims with negative affinity are left out. For example,
				// affinities 3, 3 and -2 give two entries of weight 3 and drop the third. A Sim at
				// 0 is kept with weight 0.
				for ( int i = maxLikes; i >= 0; i-- )
				{
					List<SimDescription> sims = null;
					if ( simPool.TryGetValue( i, out sims ) )
					{
						foreach ( SimDescription sim2 in sims )
						{
							// ignoreSim is excluded only here, after the affinity delegate has
							// already been called for it.
							if ( (sim2 != actor) && (sim2 != ignoreSim) )
							weightedSims.Add( new WeightedAffinity( sim2, i ) );
						}
					}
				}
			}
			return weightedSims;
		}
	}
}
