/*
 * Runs the elementary-school career as a School subclass with its own tunable settings and
 * take-home rule. The take-home delegate forwards to the inherited PickUpYoungsters, passing the
 * child age flag so that only child-age Sims are gathered between the two lots.
 */
using System.Collections.Generic;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.Careers
{
	public class SchoolElementary : School
	{
		/// <summary>
		/// Static, so every SchoolElementary instance shares this one settings object, which
		/// SchoolTuning returns.
		/// </summary>
		[Tunable]
		private static School.Tuning kSchoolTuning = new School.Tuning();

		public SchoolElementary()
		{
		}

		public SchoolElementary(XmlDbRow myRow, XmlDbTable levelTable, XmlDbTable eventDataTable)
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
			return new RiderListDelegate(this.PickUpChildren);
		}

		public List<Sim> PickUpChildren(Lot startLot, Lot destLot, bool bCheckCurrentLot)
		{
			return this.PickUpYoungsters(startLot, destLot, bCheckCurrentLot, CASAgeGenderFlags.Child);
		}
	}
}
