/*
 * Runs a sim's kissing booth role: starting it registers the booth's interaction for the sim and
 * limits socials to "Give Kiss", each simulation pass re-pushes the booth's starting interaction,
 * and ending it undoes this and sends an active sim home. Breaks pause the re-pushing for 300
 * ticks.
 */
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.StoryProgression;
using Sims3.Gameplay.ActorSystems;

namespace Sims3.Gameplay.Roles
{
	public class KissingBoothAttendant : Role
	{
		public KissingBoothAttendant()
		{
		}

		public KissingBoothAttendant(RoleData data, SimDescription s, IRoleGiver roleGiver)
			: base(data, s, roleGiver)
		{
		}

		public override bool IsStoryProgressionProtected
		{
			get
			{
				return false;
			}
		}

		public override void SimulateRole(float minPassed)
		{
			if (IsActive)
			{
				Sim createdSim = mSim.CreatedSim;
				// While on a break, the booth interaction is not re-pushed.
				if ((createdSim != null) && (RoleGivingObject != null) && !IsOnBreak())
				{
					RoleGivingObject.PushRoleStartingInteraction(createdSim);
				}
			}
		}

		protected override void EndRole()
		{
			// The active state is captured before base.EndRole, because only a sim that was active
			// gets its queue cancelled and is sent home.
			bool wasActive = IsActive;
			RoleGivingObject.RemoveRoleGivingInteraction(mSim.CreatedSim);
			base.EndRole();
			Sim sim = mSim.CreatedSim;
			if (wasActive && sim != null)
			{
				sim.InteractionQueue.CancelAllInteractions();
				sim.SocialComponent.OnlyAllowedSocial = string.Empty;
				Sim.MakeSimGoHome(sim, false);
			}
		}

		protected override void StartRole()
		{
			base.StartRole();
			Sim createdSim = mSim.CreatedSim;
			if (createdSim != null)
			{
				mRoleGivingObject.AddRoleGivingInteraction(createdSim);
				createdSim.SocialComponent.OnlyAllowedSocial = "Give Kiss";
			}
		}

		public void TakeABreak()
		{
			// For example, calling this at tick 1000 keeps IsOnBreak true through tick 1300.
			mTimeToNextSimulateRole = SimClock.CurrentTicks + 300;
			UnfreezeMotivesWhileNotKissing();
		}

		public void FreezeMotivesWhileKissing()
		{
			SimInRole.Motives.SetMax(CommodityKind.Social);
			SimInRole.Motives.SetMax(CommodityKind.Fun);
			// Decay stays off until UnfreezeMotivesWhileNotKissing, which restores decay but not
			// the earlier values.
			SimInRole.Motives.SetDecay(CommodityKind.Social, false);
			SimInRole.Motives.SetDecay(CommodityKind.Fun, false);
		}

		public void UnfreezeMotivesWhileNotKissing()
		{
			SimInRole.Motives.SetDecay(CommodityKind.Social, true);
			SimInRole.Motives.SetDecay(CommodityKind.Fun, true);
		}

		public bool IsOnBreak()
		{
			return mTimeToNextSimulateRole >= SimClock.CurrentTicks;
		}

		private long mTimeToNextSimulateRole;
	}
}
