/*
 * A phone call to the selected sim that asks the player, through an accept/cancel dialog, whether
 * to go on a date. If the player accepts, the caller is spawned when not already in the world, and
 * an invite-to-lot situation is started for the date lot. If the player declines, the controller
 * counts the refusal, and the call answers negatively.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.ActiveCareer;
using Sims3.UI;

namespace Sims3.Gameplay.Socializing
{
	public class AttractionDateCall : SimPhoneCall
	{
		public AttractionDateCall(string dialogText, Sim selectableSim, SimDescription callingSimDesc, Lot dateLot, AttractionNPCBehaviorController controller)
			: base(selectableSim)
		{
			mDialogText = dialogText;
			mDateLot = dateLot;
			mCallingSimDesc = callingSimDesc;
			mDateController = controller;

		}

		private AttractionDateCall()
		{ }

		public override PhoneCall.AnswerType GetAnswerType()
		{
			// BeQueried makes the call's outcome come from GetQueryResponse, which runs the
			// dialog.
			return PhoneCall.AnswerType.BeQueried;
		}

		public override PhoneCall.QueryResponse GetQueryResponse(Sim actor)
		{
			// The answer mirrors the dialog result. A failed spawn also answers negatively.
			if (ProcessAttractionDate())
				return PhoneCall.QueryResponse.RespondPositively;
			else
				return PhoneCall.QueryResponse.RespondNegatively;
		}

		private bool ProcessAttractionDate()
		{

			if (AcceptCancelDialog.Show(mDialogText))
			{
				Sim callingSim = mCallingSimDesc.CreatedSim;

				if (callingSim == null)
				{
					// A caller with no sim in the world is created on the target's current lot.
					callingSim = mCallingSimDesc.Instantiate(TargetSim.LotCurrent);

					if (callingSim == null)
					{
						// This failure path returns negative without touching the date counter,
						// unlike a decline.
						return false;
					}
				}

				// The situation is created with the caller, the target and the stored date lot,
				// and true is passed as its last argument.
				new InviteToLotSituation(callingSim, TargetSim, mDateLot, true);
				return true;
			}
			else
			{
				// Only an explicit decline increments the controller's counter.
				mDateController.IncrementAndCheckDateCounter();
				return false;
			}
		}

		private string mDialogText;
		private Lot mDateLot;
		private SimDescription mCallingSimDesc;
		private AttractionNPCBehaviorController mDateController;


	}

}
