/*
 * Carries creation data for a harvest money bag through the simulator's object init parameters: a
 * money amount and whether the bag starts hanging. Only the two-argument constructor sets the
 * hanging flag.
 */
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Objects.Miscellaneous;

namespace Sims3.Gameplay.Objects.Gardening
{   
	public class HarvestMoneyBagInitParameters : Simulator.ObjectInitParameters
	{
		#region Constructors
		/// <summary>
		/// Leaves Money at 0 and StartsHanging at its default of true.
		/// </summary>
		private HarvestMoneyBagInitParameters()
		{
		}

		public HarvestMoneyBagInitParameters(int money, bool startsHanging)
		{
			this.Money = money;
			this.StartsHanging = startsHanging;
		}

	    /// <summary>
	    /// Placement values go to the base; StartsHanging keeps its default of true.
	    /// </summary>
	    public HarvestMoneyBagInitParameters(ulong createGroupId, Vector3 createAtPostion, int level, Vector3 createFacing, 
		   HiddenFlags hiddenFlags, int money)
					: base(createGroupId, createAtPostion, level, createFacing, hiddenFlags)
        {
			this.Money = money;
        }
		#endregion

		#region Public field(s)
		public int Money;

		public bool StartsHanging = true;
		#endregion
	}
}
