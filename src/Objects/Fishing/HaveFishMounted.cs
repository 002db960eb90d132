/*
 * Has a Sim mail a fish from inventory to be mounted, paying the mounting cost from family funds.
 * RunFromInventory routes to the first mailbox on the home lot and plays the mailing animation
 * with a temporary package prop. It then removes the fish, pays and adds the returned MountedFish
 * to that mailbox as mail. The in-use flags record what has been claimed, so Cleanup releases the
 * mailbox, the inventory mark and the prop however the run ends.
 */
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.ActorSystems;
using Sims3.UI.GameEntry;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.EventSystem;
using Sims3.SimIFace;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Objects.Fishing
{
	sealed class HaveFishMounted : Interaction<Sim, Fish>, IRouteFromInventoryOrSelfWithoutCarrying
	{
		public static readonly InteractionDefinition Singleton = new Definition();

		private IGameObject mPackage;
		private bool mTargetSetInUse = false;
		private bool mMailboxSetInUse = false;
		private Mailbox mMailboxToUse;

		/// <summary>
		/// Undoes only what the flags show as still held. It also destroys the package prop created
		/// for the animation.
		/// </summary>
		public override void Cleanup()
		{
			base.Cleanup();
			RemoveActorFromMailboxUseList();
			if (mTargetSetInUse && Actor.Inventory != null)
			{
				Actor.Inventory.SetNotInUse(Target as IGameObject);
			}
			if (mPackage != null)
			{
				mPackage.Destroy();
				mPackage = null;
			}
		}

		private void RemoveActorFromMailboxUseList()
		{
			// Clearing the flag makes a second call harmless, since the run ends by calling this
			// and Cleanup calls it again.
			if (mMailboxSetInUse && mMailboxToUse != null)
			{
				mMailboxToUse.RemoveFromUseList(Actor);
				mMailboxSetInUse = false;
			}
		}

		protected override bool RunFromInventory()
		{
			Actor.Inventory.SetInUse(Target);
			// Recorded so Cleanup clears the inventory mark if the run exits before the fish is
			// removed.
			mTargetSetInUse = true;

			// The cost is worked out for this interaction's own fish.
			int cost = MountedFish.GetCostToMountFish(Target);

			// Only the first mailbox on the home lot is used. With none, the interaction fails to
			// start.
			Mailbox[] mailboxes = Queries.GetObjects<Mailbox>(Actor.LotHome);
			if (mailboxes == null || mailboxes.Length == 0)
			{
				Actor.AddExitReason(ExitReason.FailedToStart);
				return false;
			}
			mMailboxToUse = mailboxes[0];
			MailboxDoor door = mMailboxToUse.GetDoorOfSim(Actor);
			if (door != null && Actor.RouteToSlotAndCheckInUse(mMailboxToUse, door.Slot) 
				&& !Actor.HasExitReason(ExitReason.Canceled))
			{
				// Funds are checked here before the animation and again after it; the fish is
				// removed only if the second check also passes. With a cost of 200 and funds of
				// 150, the run cancels at this point.
				if (cost > Actor.FamilyFunds)
				{
					Actor.AddExitReason(ExitReason.CanceledByScript);
					return false;
				}
				
				bool isSuccessful = true;
				StandardEntry();
				mMailboxToUse.AddToUseList(Actor);
				mMailboxSetInUse = true;
				BeginCommodityUpdates();
				mPackage = GlobalFunctions.CreateObjectOutOfWorld("Package");
				EnterStateMachine("mailbox", "Enter", "x");
				SetActor("mailbox", mMailboxToUse);
				SetActor("wallMailboxes", mMailboxToUse);
				SetActor("bills", mPackage);
				SetParameter("IsFlagAlreadyUp", mMailboxToUse.FlagUp);
				SetParameter("IsWallMailbox", mMailboxToUse.IsWallMailboxVariant);
				door.SetAnimParams(this.mCurrentStateMachine);
				door.SetProductVersionForDoorAnim(this.mCurrentStateMachine);
				AnimateSim("Mail Something s1");
				door.UnsetProductVersionForDoorAnim(this.mCurrentStateMachine);
				AnimateSim("Mail Something");

				if (cost > Actor.FamilyFunds)
				{
					Actor.AddExitReason(ExitReason.CanceledByScript);
					isSuccessful = false;
				}
				else
				{
					// The in-use mark is cleared before removal, and the flag is reset so Cleanup
					// does not touch a fish that has left the inventory.
					Actor.Inventory.SetNotInUse(Target);
					mTargetSetInUse = false;

					isSuccessful = Actor.Inventory.TryToRemove(Target);
					
					// MountFish is tried only after a successful removal. If it returns null the
					// fish is put back and the run reports failure; funds are taken only when mail
					// was created.
					MountedFish bill = isSuccessful ? MountedFish.MountFish(Target, cost) : null;
					if (isSuccessful == true && bill != null)
					{
						Actor.ModifyFunds(-cost);
						mMailboxToUse.AddMail(bill, false);
					}
					else if (isSuccessful)
					{
						isSuccessful = false;
						Actor.Inventory.TryToAdd(Target);
					}
				}
				EndCommodityUpdates(isSuccessful);
				AnimateSim("Exit");
				StandardExit();
				RemoveActorFromMailboxUseList();
		
				return isSuccessful;
			}

			// Reached when there is no door for the Sim, routing fails, or the route was canceled.
			return false;
		}

		private sealed class Definition : InteractionDefinition<Sim, Fish, HaveFishMounted>
		{
			/// <summary>
			/// Recomputed on every name and test call from the fish being shown.
			/// </summary>
			public int mCost;

			protected override string GetInteractionName(Sim actor, Fish target, InteractionObjectPair iop)
			{
				mCost = MountedFish.GetCostToMountFish(target);
				return Localization.LocalizeString(actor.IsFemale, "Gameplay/Objects/Fishing:HaveFishMounted", new object[] { mCost });
			}

			protected override bool Test(Sim actor, Fish target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				mCost = MountedFish.GetCostToMountFish(target);
				// The interaction fails when the family cannot afford the mounting cost.
				if (mCost > actor.FamilyFunds)
				{
					return false;
				}
				return true;
			}
		}
	}
}
