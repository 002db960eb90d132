/*
 * Root situation for a lot that immediately enters its single child state, which gives every
 * visible sim a role, lowers Politeness on toilet use and raises it on toilet repair; cleanup
 * strips those roles again.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;

namespace Sims3.Gameplay.Situations
{
	public class TestSituation : RootSituation
	{
		private TestSituation()
		{ }

		public TestSituation(Lot lot)
			: base(lot)
		{
			SetState(new State1(this));
		}

		/// <summary>
		/// Roles are removed from every currently visible sim before base cleanup, matching the
		/// assignment made in State1.Init.
		/// </summary>
		protected override void CleanUp()
		{
			foreach ( Sim s in Sim.VisibleActors )
			{
				s.RemoveRole(this);
			}
			base.CleanUp();
		}

		protected override void OnParticipantDeleted(Sim participant)
		{
		}

		public class State1 : ChildSituation<TestSituation>
		{
			private State1()
			{ }

			public State1(TestSituation parent)
				: base(parent)
			{ }

			public override void Init(TestSituation parent)
			{
				Lot lot = LotManager.GetWorldLot();
				// The toilet-use check is attached once to the world lot rather than per sim, with
				// a Politeness change of -1000.
				AddLotCheck(lot, new Check(CheckType.UseToilet, new Callback(SomeoneUsingToilet), null, new CommodityChange(CommodityKind.Politeness, -1000)));
				Check check = new Check(CheckType.RepairToilet, new Callback(SomeoneRepairingToilet), null, new CommodityChange(CommodityKind.Politeness, 10000));
				foreach (Sim s in Sim.VisibleActors)
				{
					s.AssignRole(this);
					AddChecks(s, check);
				}
			}

			void SomeoneUsingToilet(Sim actor, float x)
			{
			}

			void SomeoneRepairingToilet(Sim actor, float x)
			{
			}
		}
	}
}
