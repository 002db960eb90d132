/*
 * Map tag for the selected Sim, labelled with the Sim's full name. It asks for the active-Sim
 * plumbob unconditionally. HideMapTag can switch it off, and IsActive checks that flag before the
 * base state.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.UI;
using Sims3.UI;

namespace Sims3.Gameplay.MapTags
{
	public class SelectedSimMapTag : MapTag
	{
		/// <summary>
		/// Set by HideMapTag. While true, the tag reports inactive whatever the base says.
		/// </summary>
		private bool mIsMapTagHidden;

		public override bool IsSimInContainer
		{
			get
			{
				if (MapTagManager.ActiveMapTagManager == null)
				{
					return false;
				}
				Sim sim = Target as Sim;
				Sim sim2 = ((sim.Posture != null) ? (sim.Posture.Container as Sim) : null);
				// Contained means on a tagged lot, in a tagged rabbit hole, seated in a vehicle,
				// or carried by a Sim seated in one. No active tag manager gives false.
				if (sim.LotCurrent == null || sim.LotCurrent == LotManager.GetWorldLot() || !MapTagManager.ActiveMapTagManager.HasTag(sim.LotCurrent))
				{
					if (!IsSimInRabbithole && !(sim.Posture is SittingInVehicle))
					{
						if (sim2 != null)
						{
							return sim2.Posture is SittingInVehicle;
						}
						return false;
					}
					return true;
				}
				return true;
			}
		}

		public override bool IsSimInRabbithole
		{
			get
			{
				if (MapTagManager.ActiveMapTagManager == null)
				{
					return false;
				}
				Sim sim = Target as Sim;
				if (sim.RabbitHoleCurrent != null && MapTagManager.ActiveMapTagManager.HasTag(sim.RabbitHoleCurrent))
				{
					return true;
				}
				return false;
			}
		}

		public override string HoverText
		{
			get
			{
				Sim sim = Target as Sim;
				return sim.SimDescription.FullName;
			}
		}

		public override bool ShouldShowActiveSimPlumbob
		{
			get
			{
				return true;
			}
		}

		public override bool IsActive
		{
			get
			{
				return !mIsMapTagHidden && base.IsActive;
			}
		}

		protected SelectedSimMapTag()
		{
		}

		public SelectedSimMapTag(Sim target, Sim owner)
			: base(target, owner)
		{
			mType = MapTagType.SelectedSim;
			mIsMapTagHidden = false;
		}

		/// <summary>
		/// Call again with false to show the tag; the constructor starts it shown.
		/// </summary>
		public void HideMapTag(bool hide)
		{
			mIsMapTagHidden = hide;
		}
	}
}
