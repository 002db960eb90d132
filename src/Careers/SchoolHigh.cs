/*
 * Runs the high-school career as a School subclass with its own shared tunable settings and a
 * take-home delegate. That delegate forwards to the inherited PickUpYoungsters with the teen age
 * flag. A nested daily career event is eligible only while a teen hangout lot exists. When it
 * runs, it shows the hangout notice for one randomly chosen coworker.
 */
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Careers
{
	public class SchoolHigh : School
	{
		/// <summary>
		/// A single static settings object that every SchoolHigh instance shares, kept separate
		/// from the elementary school's.
		/// </summary>
		[Tunable]
		private static School.Tuning kSchoolTuning = new School.Tuning();

		public SchoolHigh()
		{
		}

		public SchoolHigh(XmlDbRow myRow, XmlDbTable levelTable, XmlDbTable eventDataTable)
			: base(myRow, levelTable, eventDataTable)
		{
		}

		public override School.Tuning SchoolTuning
		{
			get
			{
				return kSchoolTuning;
			}
		}

		protected override RiderListDelegate GetTakeHomeDelegate()
		{
			return new RiderListDelegate(this.PickUpTeens);
		}

		public List<Sim> PickUpTeens(Lot startLot, Lot destLot, bool bCheckCurrentLot)
		{
			return this.PickUpYoungsters(startLot, destLot, bCheckCurrentLot, CASAgeGenderFlags.Teen);
		}

		public class EventLearnAboutTeenHangout : Career.EventDaily
		{
			private EventLearnAboutTeenHangout()
			{
			}

			public EventLearnAboutTeenHangout(
				XmlDbRow row,
				Dictionary<string, Dictionary<int, CareerLevel>> careerLevels,
				string careerName)
				: base(row, careerLevels, Career.Event.DisplayTypes.TNS)
			{
			}

			public override bool IsEligible(Career c)
			{
				return LotManager.TeenHangout != null;
			}

			public override void RunEvent(Career c)
			{
				// The random pick needs a non-empty coworker list, so with no coworkers the event
				// shows nothing.
				if (c.Coworkers.Count > 0)
				{
					SimDescription selectedSim = RandomUtil.GetRandomObjectFromList<SimDescription>(c.Coworkers);
					LotManager.ShowTeenHangoutTNS(selectedSim);
				}
			}
		}
	}
}
