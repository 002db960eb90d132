/*
 * A mailbox item that pays a boat's value to the sim who takes it out.
 * CreateLetterAndPlaceInMailbox creates the letter out of the world, stores the receiver's id and
 * the amount, and places it in the mailbox on the receiver's home lot without sound or animation.
 * When the letter is removed from the mailbox, the amount is added to that sim's funds and a
 * notification shows the value. Once the transfer completes, the letter destroys itself.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;

namespace Sims3.Gameplay.Controllers
{
	public class KrakenInsuranceLetter : GameObject, IAmPutInMailbox, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, CustomContent.IExportableContent
	{
		public ulong mActorSimID;

		public int mBoatValue;

		public override void OnStartup()
		{
			// The letter can sit in both sim and mailbox inventories and never stacks with other
			// letters.
			AddComponent<ItemComponent>(ItemComponent.SimAndMailboxInventoryItem);
			AddFlags(FlagField.DoesNotStack);
			base.OnStartup();
		}

		public static void CreateLetterAndPlaceInMailbox(Sim receiver, int boatCost)
		{
			KrakenInsuranceLetter krakenInsuranceLetter = GlobalFunctions.CreateObjectOutOfWorld("KrakenInsuranceLetter", ProductVersion.EP10) as KrakenInsuranceLetter;
			if (krakenInsuranceLetter != null)
			{
				krakenInsuranceLetter.mActorSimID = receiver.SimDescription.SimDescriptionId;
				krakenInsuranceLetter.mBoatValue = boatCost;
				Mailbox mailbox = receiver.LotHome.FindMailbox();
				mailbox.AddMail(krakenInsuranceLetter, playSFXAndAnim: false);
			}
		}

		public void OnEnteringMailbox()
		{
		}

		public void OnRemovalFromMailbox(Sim actor)
		{
			// The stored amount is paid each time this removal callback runs, before the letter is
			// destroyed in OnTransferComplete.
			actor.ModifyFunds(mBoatValue);
			actor.ShowTNSIfSelectable(TNSNames.KrakenInsurance, null, null, mBoatValue);
		}

		public void OnTransferComplete(Sim actor)
		{
			Destroy();
		}

		public bool CanTransferToVisibleList()
		{
			return true;
		}
	}
}
