/*
 * Adds nested operation types to the CAS singleton. One step exports supernatural data to XML for
 * the step's mSimSpreadsheetID. Another operation snapshots the current sim and outfit as
 * OriginalRobot and RestoreOutfit for a later restore, then runs a ClearStackStep.
 */
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.CAS;
using Sims3.UI;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.UI;
using Sims3.UI.Hud;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Misc;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Visa;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.EventSystem;



namespace Sims3.Gameplay.CAS
{
	public partial class CASLogic : IScriptLogic, IHasScriptProxy, IPersistable, ICASModel
	{
		partial class ExportSupernaturalDataToXMLStep : CASLogic.Operation.Step
		{
			public override void Apply()
			{
				CASLogic.GetSingleton().ExportSupernaturalDataToXML(mSimSpreadsheetID);
			}

			/// <summary>
			/// The body is empty, so undoing this step leaves any exported XML in place.
			/// </summary>
			public override void Undo()
			{
			}
		}

		class CacheRobotForRestoreOp : CASLogic.Operation
		{
			public CacheRobotForRestoreOp()
			{
			}

			protected override void Initialize()
			{
				// Steps are added in this order, so the snapshot is taken before ClearStackStep
				// runs.
				AddStep(new CacheRobotForRestoreStep());
				AddStep(new ClearStackStep());
			}
		}

		class CacheRobotForRestoreStep : Operation.Step
		{
			public CacheRobotForRestoreStep()
			{
			}

			public override void Apply()
			{
				// Both values are read from the singleton when Apply runs, so they hold whichever
				// sim and outfit are current at that moment.
				CAS.CASLogic.GetSingleton().OriginalRobot = CAS.CASLogic.GetSingleton().CurrentSimDescription;
				CAS.CASLogic.GetSingleton().RestoreOutfit = CAS.CASLogic.GetSingleton().GetCurrentOutfit();
			}
		}

		public delegate void EditPartDelegate();
	}
}
