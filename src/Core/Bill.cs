/*
 * A mail item that charges a household, ages once a day after it enters a mailbox, and can be paid
 * by a Sim at the home mailbox or from a notification button. SetAlarmOnNewBill starts a repeating
 * daily alarm. Each time it fires, BillMaterialChangeCallback turns the bill orange, then red with
 * a due notice, then sends the repo man and destroys it. PayBill and PayAllBills pick the bill up,
 * route to the home-lot mailbox, play the mailbox animation, deduct funds and destroy the paid
 * bills. If payment cannot finish, PutBillAway or GetRidOfBillInHand returns the carried bill.
 * GetTotalAmountForAllBillsInHousehold is the shared way to find every bill a household holds.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using AlarmType = Sims3.Gameplay.Utilities.AlarmType;
using Audio = Sims3.SimIFace.Audio;
using ButtonPressed = Sims3.UI.StyledNotification.ButtonPressed;
using CarrySystem = Sims3.Gameplay.ActorSystems.CarrySystem;
using ExitReason = Sims3.Gameplay.Actors.ExitReason;
using Format = Sims3.UI.StyledNotification.Format;
using GameObject = Sims3.Gameplay.Abstracts.GameObject;
using Household = Sims3.Gameplay.CAS.Household;
using NotificationStyle = Sims3.UI.StyledNotification.NotificationStyle;
using ResourceKey = Sims3.SimIFace.ResourceKey;
using Sim = Sims3.Gameplay.Actors.Sim;
using SurfaceType = Sims3.Gameplay.ObjectComponents.SurfaceType;
using TimeUnit = Sims3.Gameplay.Utilities.TimeUnit;


namespace Sims3.Gameplay.Core
{
	public class Bill : GameObject, ICarryable, IAmPutInMailbox, IGameObject, IScriptObject, IScriptLogic, IHasScriptProxy, IObjectUI, IExportableContent
	{
		/// <summary>
		/// Pays a bill straight from a notification button, with no Sim routing or animation
		/// involved.
		/// </summary>
		private class PayBillNotification
		{
			private Bill mBill;

			private bool mbDeductFromHouseholdFunds;

			private StyledNotification mNotification;

			private Format mPaymentNotificationFormat;

			private PayBillNotification(Format notificationFormat, Bill bill, bool deductFromHouseholdFunds)
			{
				mBill = bill;
				mPaymentNotificationFormat = notificationFormat;
				mbDeductFromHouseholdFunds = deductFromHouseholdFunds;
			}

			/// <summary>
			/// Does nothing if the bill is gone, has no household, is in use (for example, carried
			/// in a PayBill run) or is destroyed. On a shortfall it closes the due notice and shows
			/// a system message without charging. Otherwise it charges, closes the notice, removes
			/// the bill from the home mailbox or else from a household Sim's inventory, and
			/// destroys it with its effect.
			/// </summary>
			public void PayBillNowCallback()
			{
				if (mBill == null || mBill.OriginatingHousehold == null || mBill.InUse || mBill.HasBeenDestroyed)
				{
					return;
				}
				if (mbDeductFromHouseholdFunds)
				{
					// Example: an Amount of 250 with 200 in funds shows the not-enough-funds
					// message, and the bill stays.
					if ((int)mBill.Amount > mBill.OriginatingHousehold.FamilyFunds)
					{
						if (mNotification != null)
						{
							mNotification.CloseNow();
							mNotification = null;
						}
						string text = Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Services:NotEnoughFundsTitle", new object[0]);
						Format notificationFormat = new Format(text, NotificationStyle.kSystemMessage);
						StyledNotification.Show(notificationFormat);
						return;
					}
					mBill.OriginatingHousehold.ModifyFamilyFunds(-(int)mBill.Amount);
				}
				if (mNotification != null)
				{
					mNotification.CloseNow();
					mNotification = null;
				}
				bool flag = false;
				Mailbox mailboxOnLot = Mailbox.GetMailboxOnLot(mBill.OriginatingHousehold.LotHome);
				if (mailboxOnLot != null && mailboxOnLot.TryRemoveBill(mBill))
				{
					flag = true;
					// The mailbox animation is stopped only when the flag is down and no one is
					// using the mailbox.
					if (!mailboxOnLot.FlagUp && !mailboxOnLot.InUse)
					{
						AnimationUtil.StopAllAnimation(mailboxOnLot);
					}
				}
				// If the bill is not in the mailbox, the household's Sim inventories are searched,
				// stopping at the first one that gives it up.
				if (!flag)
				{
					foreach (Sim sim in mBill.OriginatingHousehold.Sims)
					{
						Inventory inventory = sim.Inventory;
						if (inventory != null && inventory.Contains(mBill) && inventory.TryToRemove(mBill))
						{
							flag = true;
							break;
						}
					}
				}
				mBill.DestroyBill();
				Audio.StartSound("ui_object_buy");
			}

			/// <summary>
			/// The button callback must be bound before StyledNotification.Show, and the returned
			/// notification is kept so the callback can close it. Payment from funds is always
			/// enabled on this path.
			/// </summary>
			public static void Show(Format notificationFormat, Bill bill)
			{
				PayBillNotification payBillNotification = new PayBillNotification(notificationFormat, bill, true);
				payBillNotification.mPaymentNotificationFormat.mButtonPressed = payBillNotification.PayBillNowCallback;
				payBillNotification.mNotification = StyledNotification.Show(payBillNotification.mPaymentNotificationFormat);
			}
		}

		private sealed class PayBill : Interaction<Sim, Bill>
		{
			private sealed class Definition : InteractionDefinition<Sim, Bill, PayBill>
			{
				protected override string GetInteractionName(Sim a, Bill target, InteractionObjectPair interaction)
				{
					return LocalizeString("PayBillText", target.Amount);
				}

				/// <summary>
				/// NPC roommates never see the action. Only members of the bill's household may
				/// pay, and only while the bill is not in use. A shortfall greys the action out
				/// with a tooltip instead of hiding it.
				/// </summary>
				protected override bool Test(Sim a, Bill target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (Household.RoommateManager.IsNPCRoommate(a))
					{
						return false;
					}
					if (!target.InUse && a.Household == target.OriginatingHousehold)
					{
						if (a.FamilyFunds >= (int)target.Amount)
						{
							return true;
						}
						greyedOutTooltipCallback = () => Bill.LocalizeString("InsufficientFamilyFunds");
					}
					return false;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// If routing to the home mailbox fails, the bill goes back where it came from, and the
			/// run reports failure.
			/// </summary>
			private bool TryMakingBillPayment(bool bBillPickedFromInventory)
			{
				Mailbox mailbox = null;
				if (Mailbox.RouteToMailboxOnHomeLot(Actor, ref mailbox))
				{
					return AnimatePayBillAndUpdateFamilyFunds(mailbox, bBillPickedFromInventory);
				}
				Target.PutBillAway(Actor, bBillPickedFromInventory);
				return false;
			}

			/// <summary>
			/// ExitAndKeepHolding leaves the carry state machine but keeps the bill in hand, so the
			/// mailbox state machine can drive the payment animation. The door's product version is
			/// switched off, on, then off around the three payment segments.
			/// </summary>
			private bool AnimatePayBillAndUpdateFamilyFunds(Mailbox mailbox, bool bBillPickedFromInventory)
			{
				if (Actor.HasExitReason(ExitReason.Canceled))
				{
					Target.PutBillAway(Actor, bBillPickedFromInventory);
					return false;
				}
				MailboxDoor doorOfSim = mailbox.GetDoorOfSim(Actor);
				if (doorOfSim != null && Actor.RouteToSlotAndCheckInUse(mailbox, doorOfSim.Slot))
				{
					CarrySystem.ExitAndKeepHolding(Actor);
					StandardEntry();
					EnterStateMachine("mailbox", "Enter", "x", "bills");
					SetActor("mailbox", mailbox);
					SetActor("wallMailboxes", mailbox);
					SetParameter("IsWallMailbox", mailbox.IsWallMailboxVariant);
					doorOfSim.SetAnimParams(mCurrentStateMachine);
					bool flagUp = mailbox.FlagUp;
					SetParameter("IsFlagAlreadyUp", flagUp);
					SetParameter("IsBillInHand", true);
					doorOfSim.UnsetProductVersionForDoorAnim(mCurrentStateMachine);
					AnimateSim("Pay Bills s3");
					doorOfSim.SetProductVersionForDoorAnim(mCurrentStateMachine);
					AnimateSim("Pay Bills s4");
					doorOfSim.UnsetProductVersionForDoorAnim(mCurrentStateMachine);
					AnimateSim("Pay Bills");
					// Funds are checked again after routing and animating, because they may have
					// changed since Test. On a shortfall, the bill is put back into the carry
					// system, put away, and the interaction is cancelled.
					if ((long)Target.Amount > Actor.FamilyFunds)
					{
						Target.GetRidOfBillInHand(Actor, bBillPickedFromInventory);
						AnimateSim("Exit");
						StandardExit();
						return false;
					}
					// The bill is destroyed without its effect because it is in the Sim's hand.
					// The funds are then reduced by its Amount.
					Target.DestroyBill(false);
					Actor.ModifyFunds(-(int)Target.Amount);
					// The flag-down animation plays only if the flag was up on entry and is down
					// now that the bill has been removed.
					if (flagUp && !mailbox.FlagUp)
					{
						AnimateSim("Put Flag Down");
					}
					AnimateSim("Exit");
					StandardExit();
					return true;
				}
				return false;
			}

			/// <summary>
			/// Run takes the bill from the world, and RunFromInventory takes it from the Sim's
			/// inventory. The flag passed on decides whether a returned bill goes back into
			/// inventory or is set down.
			/// </summary>
			protected override bool Run()
			{
				if (!CarrySystem.PickUp(Actor, Target))
				{
					return false;
				}
				return TryMakingBillPayment(false);
			}

			protected override bool RunFromInventory()
			{
				if (!CarrySystem.PickUpFromSimInventory(Actor, Target))
				{
					return false;
				}
				return TryMakingBillPayment(true);
			}
		}

		private sealed class PayAllBills : Interaction<Sim, Bill>
		{
			private sealed class Definition : InteractionDefinition<Sim, Bill, PayAllBills>
			{
				/// <summary>
				/// Test writes this value on the shared singleton Definition, and
				/// GetInteractionName reads it back, so the label shows the total from the most
				/// recent passing Test.
				/// </summary>
				private uint TotalAmountOfAllBills;

				protected override string GetInteractionName(Sim a, Bill target, InteractionObjectPair interaction)
				{
					return LocalizeString("PayAllBillsText", TotalAmountOfAllBills);
				}

				protected override bool Test(Sim a, Bill target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (Household.RoommateManager.IsNPCRoommate(a))
					{
						return false;
					}
					List<Bill> allBills = new List<Bill>();
					List<Bill> allBillsInMailboxes = new List<Bill>();
					if (!target.InUse && a.Household == target.OriginatingHousehold)
					{
						uint totalAmountForAllBillsInHousehold = GetTotalAmountForAllBillsInHousehold(a, allBills, allBillsInMailboxes);
						// Offered only when the household has at least two bills. Example: bills
						// of 100 and 150 total 250, so funds must be at least 250.
						if (allBills.Count > 1)
						{
							if (a.FamilyFunds >= totalAmountForAllBillsInHousehold)
							{
								TotalAmountOfAllBills = totalAmountForAllBillsInHousehold;
								return true;
							}
							greyedOutTooltipCallback = () => Bill.LocalizeString("InsufficientFamilyFundsToPayAllBills");
						}
					}
					return false;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			private bool TryMakingPaymentOfAllBills(bool bBillPickedFromInventory)
			{
				List<Bill> list = new List<Bill>();
				List<Bill> allBillsInMailboxes = new List<Bill>();
				// The bill list and total are gathered again at run time rather than reused from
				// Test.
				uint totalAmountForAllBillsInHousehold = GetTotalAmountForAllBillsInHousehold(Actor, list, allBillsInMailboxes);
				if ((long)totalAmountForAllBillsInHousehold <= Actor.FamilyFunds)
				{
					Mailbox mailbox = null;
					if (Mailbox.RouteToMailboxOnHomeLot(Actor, ref mailbox) && mailbox != null)
					{
						return AnimatePayAllBills(mailbox, list, bBillPickedFromInventory);
					}
					Target.PutBillAway(Actor, bBillPickedFromInventory);
				}
				return false;
			}

			private bool AnimatePayAllBills(Mailbox mailbox, List<Bill> allBills, bool bBillPickedFromInventory)
			{
				if (Actor.HasExitReason(ExitReason.Canceled))
				{
					Target.PutBillAway(Actor, bBillPickedFromInventory);
					return false;
				}
				MailboxDoor doorOfSim = mailbox.GetDoorOfSim(Actor);
				if (doorOfSim != null && Actor.RouteToSlotAndCheckInUse(mailbox, doorOfSim.Slot))
				{
					CarrySystem.ExitAndKeepHolding(Actor);
					StandardEntry();
					EnterStateMachine("mailbox", "Enter", "x", "bills");
					SetActor("mailbox", mailbox);
					SetActor("wallMailboxes", mailbox);
					SetParameter("IsWallMailbox", mailbox.IsWallMailboxVariant);
					doorOfSim.SetAnimParams(mCurrentStateMachine);
					bool flagUp = mailbox.FlagUp;
					SetParameter("IsFlagAlreadyUp", flagUp);
					SetParameter("IsBillInHand", true);
					doorOfSim.UnsetProductVersionForDoorAnim(mCurrentStateMachine);
					AnimateSim("Pay Bills s3");
					doorOfSim.SetProductVersionForDoorAnim(mCurrentStateMachine);
					AnimateSim("Pay Bills s4");
					doorOfSim.UnsetProductVersionForDoorAnim(mCurrentStateMachine);
					AnimateSim("Pay Bills");
					// Each bill is charged separately against the current funds. Bills other than
					// the target are skipped while another interaction uses them. Example: with
					// funds of 300 and bills of 100, 150 and 120, the first two are paid, leaving
					// 50. The 120 bill then stops the loop, and the two paid bills stay paid.
					foreach (Bill allBill in allBills)
					{
						if (!Target.Equals(allBill) && allBill.InUse)
						{
							continue;
						}
						if ((long)allBill.Amount > Actor.FamilyFunds)
						{
							Target.GetRidOfBillInHand(Actor, bBillPickedFromInventory);
							AnimateSim("Exit");
							StandardExit();
							return false;
						}
						Actor.ModifyFunds(-(int)allBill.Amount);
						// Only the target bill is in hand, so it alone is destroyed without the
						// visual effect.
						bool playEffect = Target != allBill;
						allBill.DestroyBill(playEffect);
					}
					if (flagUp && !mailbox.FlagUp)
					{
						AnimateSim("Put Flag Down");
					}
					AnimateSim("Exit");
					StandardExit();
					return true;
				}
				return false;
			}

			protected override bool Run()
			{
				if (!CarrySystem.PickUp(Actor, Target))
				{
					return false;
				}
				return TryMakingPaymentOfAllBills(false);
			}

			protected override bool RunFromInventory()
			{
				if (!CarrySystem.PickUpFromSimInventory(Actor, Target))
				{
					return false;
				}
				return TryMakingPaymentOfAllBills(true);
			}
		}

		/// <summary>
		/// Unsigned cost of the bill. Every funds comparison and deduction casts it to int or long.
		/// </summary>
		public uint Amount;

		/// <summary>
		/// The household expected to pay. Tests, the notification callback and the aging callback
		/// all read it.
		/// </summary>
		public Household OriginatingHousehold;

		/// <summary>
		/// Used as the timeout of the pay-now notification shown on the bill's second day.
		/// </summary>
		[Tunable]
		[TunableComment("Sim minutes that the notification will stay on screen. Positive float. Initial GPE Default: 10.0f")]
		private static float kPayBillNotificationDuration = 10f;

		private const string sLocalizationKey = "Gameplay/Core/Bill";

		private const uint kBillAge = 3040547421u;

		private const uint kBillAmount = 3040547423u;

		/// <summary>
		/// Indexed by mBillAgeInDays - 1 for thumbnails. Day 1 uses the orange material and day 2
		/// the red one.
		/// </summary>
		private static uint[] mMaterialStateForBillAge = new uint[]
		{
			ResourceUtils.HashString32("BillsOrange"),
			ResourceUtils.HashString32("BillsRed")
		};

		/// <summary>
		/// Counts firings of the daily alarm. BillMaterialChangeCallback raises it before acting on
		/// it.
		/// </summary>
		private ushort mBillAgeInDays;

		/// <summary>
		/// Invalid until SetAlarmOnNewBill runs. DestroyBill removes the alarm and resets the
		/// handle.
		/// </summary>
		private Sims3.Gameplay.Utilities.AlarmHandle mBillsAgeHandle = Sims3.Gameplay.Utilities.AlarmHandle.kInvalidHandle;

		public float CarryRouteToObjectRadius => 0.45f;

		public string CarryModelName => "bills";

		public static string LocalizeString(string name, params object[] parameters)
		{
			return Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Core/Bill:" + name, parameters);
		}

		/// <summary>
		/// A bill that is in the world but at the out-of-world position is destroyed instead of
		/// starting up. Otherwise it becomes a non-stacking item for Sim and mailbox inventories,
		/// with both pay interactions offered in the world and in inventory.
		/// </summary>
		public override void OnStartup()
		{
			if (InWorld && base.Position == Vector3.OutOfWorld)
			{
				DestroyBill(false);
			}
			else
			{
				base.OnStartup();
				AddComponent<ItemComponent>(ItemComponent.SimAndMailboxInventoryItem);
				AddFlags(FlagField.DoesNotStack);
				AddInteraction(PayBill.Singleton);
				AddInteraction(PayAllBills.Singleton);
				AddInventoryInteraction(PayBill.Singleton);
				AddInventoryInteraction(PayAllBills.Singleton);
			}
		}

		public override string ToTooltipString()
		{
			return LocalizeString("BillAmount", Amount);
		}

		public override Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
		{
			return new SimpleTextTooltip(ToTooltipString());
		}

		/// <summary>
		/// Ages 1 and 2 use the bills model with the aged material state. Example: age 2 picks
		/// index 1, the red material. Age 0 or any higher age falls back to the object's own
		/// thumbnail.
		/// </summary>
		public override ThumbnailKey GetThumbnailKey()
		{
			if (mBillAgeInDays > 0 && mBillAgeInDays <= mMaterialStateForBillAge.Length)
			{
				uint value = mMaterialStateForBillAge[mBillAgeInDays - 1];
				ResourceKey key = new ResourceKey(ResourceUtils.XorFoldHashString32("bills"), 23466547u, 1u);
				return new ThumbnailKey(key, ThumbnailSize.Medium, 0u, value);
			}
			return new ThumbnailKey(GetResourceKey(), ThumbnailSize.Medium);
		}

		/// <summary>
		/// Bills cannot be sold, and export and import of their content are refused.
		/// </summary>
		public override bool CanBeSold()
		{
			return false;
		}

		public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			return false;
		}

		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			return false;
		}

		/// <summary>
		/// Convenience overload that discards the list of bills held in Sim inventories.
		/// </summary>
		public static uint GetTotalAmountForAllBillsInHousehold(Sim sim, List<Bill> allBills, List<Bill> allBillsInMailboxes)
		{
			return GetTotalAmountForAllBillsInHousehold(sim, allBills, allBillsInMailboxes, new List<Bill>());
		}

		/// <summary>
		/// Sums Amount over bills from four places: objects on the Sim's home lot, the home mailbox
		/// inventory, each household Sim's inventory and the shared family inventory. Every bill
		/// found goes into allBills. Only the mailbox and Sim-inventory lists are filled besides
		/// it. Passed lists are appended to, not cleared, and any null list is replaced by a
		/// throwaway one.
		/// </summary>
		public static uint GetTotalAmountForAllBillsInHousehold(Sim sim, List<Bill> allBills, List<Bill> allBillsInMailboxes, List<Bill> allBillsInSimInventory)
		{
			uint num = 0u;
			if (allBills == null)
			{
				allBills = new List<Bill>();
			}
			if (allBillsInMailboxes == null)
			{
				allBillsInMailboxes = new List<Bill>();
			}
			if (allBillsInSimInventory == null)
			{
				allBillsInSimInventory = new List<Bill>();
			}
			foreach (Bill bill in sim.LotHome.GetObjects<Bill>())
			{
				num += bill.Amount;
				allBills.Add(bill);
			}
			Mailbox mailboxOnHomeLot = Mailbox.GetMailboxOnHomeLot(sim);
			if (mailboxOnHomeLot != null)
			{
				foreach (Bill item in mailboxOnHomeLot.Inventory.FindAll<Bill>(false))
				{
					num += item.Amount;
					allBills.Add(item);
					allBillsInMailboxes.Add(item);
				}
			}
			foreach (Sim sim2 in sim.Household.Sims)
			{
				foreach (Bill item2 in sim2.Inventory.FindAll<Bill>(false))
				{
					num += item2.Amount;
					allBills.Add(item2);
					allBillsInSimInventory.Add(item2);
				}
			}
			foreach (Bill item3 in sim.Household.SharedFamilyInventory.Inventory.FindAll<Bill>(false))
			{
				num += item3.Amount;
				allBills.Add(item3);
			}
			return num;
		}

		/// <summary>
		/// Unlike the household lookup, this checks every mailbox on the given lot.
		/// </summary>
		public static List<Bill> GetAllBillsInMailbox(Lot lot)
		{
			List<Bill> list = new List<Bill>();
			foreach (Mailbox mailbox in lot.GetObjects<Mailbox>())
			{
				foreach (Bill item in mailbox.Inventory.FindAll<Bill>(false))
				{
					list.Add(item);
				}
			}
			return list;
		}

		/// <summary>
		/// Driven by the daily alarm. Day 1 only recolours the bill. Day 2 turns it red and
		/// notifies the active household: with a pay-now button when funds cover it, otherwise with
		/// a plain notice tied to the bill object. Any later day ends the bill.
		/// </summary>
		private void BillMaterialChangeCallback()
		{
			mBillAgeInDays++;
			if (mBillAgeInDays == 1)
			{
				SetMaterial("BillsOrange");
				return;
			}
			if (mBillAgeInDays == 2)
			{
				if (OriginatingHousehold != null && OriginatingHousehold.IsActive)
				{
					if (OriginatingHousehold.FamilyFunds >= Amount)
					{
						string name = LocalizeString("BillDueDialogText", Amount);
						Format notificationFormat = new Format(name, LocalizeString("PayBillNow"), NotificationStyle.kJournalImportantEvent);
						notificationFormat.mCloseable = true;
						notificationFormat.mTimeout = kPayBillNotificationDuration;
						PayBillNotification.Show(notificationFormat, this);
					}
					else
					{
						string name2 = LocalizeString("BillDueDialogText", Amount);
						Format notificationFormat2 = new Format(name2, ObjectId, NotificationStyle.kJournalImportantEvent);
						StyledNotification.Show(notificationFormat2);
					}
				}
				SetMaterial("BillsRed");
				return;
			}
			string text = LocalizeString("RepomanDialogText");
			if (OriginatingHousehold != null)
			{
				if (OriginatingHousehold.IsActive)
				{
					Format notificationFormat3 = new Format(text, ObjectId, NotificationStyle.kJournalImportantEvent);
					StyledNotification.Show(notificationFormat3);
				}
				// Delinquent funds are raised by the Amount and a repo visit is requested only for
				// an active household with a home lot. The bill is destroyed in every case.
				if (OriginatingHousehold.LotHome != null && OriginatingHousehold.IsActive)
				{
					OriginatingHousehold.DelinquentFunds += (int)Amount;
					Repoman instance = Repoman.Instance;
					if (instance != null)
					{
						instance.MakeServiceRequest(OriginatingHousehold.LotHome, true, ObjectGuid.InvalidObjectGuid);
					}
				}
			}
			DestroyBill();
		}

		/// <summary>
		/// Destroys, without effects, every bill reachable from the Sim's household and, when an
		/// old lot is given, the loose bills on that lot and the bills in its mailboxes.
		/// </summary>
		public static void DestroyAllBillsForHousehold(Sim sim, Lot oldLot)
		{
			if (sim != null)
			{
				List<Bill> list = new List<Bill>();
				GetTotalAmountForAllBillsInHousehold(sim, list, null);
				foreach (Bill item in list)
				{
					item.DestroyBill(false);
				}
			}
			if (oldLot == null)
			{
				return;
			}
			// The old lot's mailbox bills are listed before the loose bills are destroyed, then
			// destroyed afterwards.
			List<Bill> allBillsInMailbox = GetAllBillsInMailbox(oldLot);
			foreach (Bill bill in oldLot.GetObjects<Bill>())
			{
				bill.DestroyBill(false);
			}
			foreach (Bill item2 in allBillsInMailbox)
			{
				item2.DestroyBill(false);
			}
		}

		public void DestroyBill()
		{
			DestroyBill(true);
		}

		/// <summary>
		/// The effect plays only while the bill is in the world. Removing the alarm stops further
		/// aging callbacks. The bill is pulled from the home mailbox of the household's first Sim
		/// before the object is destroyed.
		/// </summary>
		public void DestroyBill(bool playEffect)
		{
			if (InWorld && playEffect)
			{
				VisualEffect.FireOneShotEffect("bills", this, Slot.RouteEndInUse, VisualEffect.TransitionType.SoftTransition);
			}
			RemoveAlarm(mBillsAgeHandle);
			mBillsAgeHandle = Sims3.Gameplay.Utilities.AlarmHandle.kInvalidHandle;
			if (OriginatingHousehold != null && OriginatingHousehold.Sims != null && OriginatingHousehold.Sims.Count > 0)
			{
				Mailbox mailboxOnHomeLot = Mailbox.GetMailboxOnHomeLot(OriginatingHousehold.Sims[0]);
				if (mailboxOnHomeLot != null)
				{
					mailboxOnHomeLot.TryRemoveBill(this);
				}
			}
			Destroy();
		}

		/// <summary>
		/// Acts only when the Sim has no carry state machine, as after ExitAndKeepHolding. It
		/// re-enters carrying this bill, puts it away, and adds an exit reason so the running
		/// interaction ends.
		/// </summary>
		public void GetRidOfBillInHand(Sim actor, bool bPutInInventory)
		{
			if (actor != null && actor.CarryStateMachine == null)
			{
				CarrySystem.EnterWhileHolding(actor, this);
				PutBillAway(actor, bPutInInventory);
				actor.AddExitReason(ExitReason.CanceledByScript);
			}
		}

		/// <summary>
		/// With a carry state machine, the bill goes into the Sim's inventory when asked and
		/// possible. Otherwise it is put down on a normal surface.
		/// </summary>
		public void PutBillAway(Sim actor, bool bPutInInventory)
		{
			if (actor.CarryStateMachine != null && (!bPutInInventory || !CarrySystem.PutInSimInventory(actor)))
			{
				CarrySystem.PutDown(actor, SurfaceType.Normal, true);
			}
		}

		/// <summary>
		/// First fires one day later, then every day, and the alarm persists in saves.
		/// </summary>
		public void SetAlarmOnNewBill()
		{
			mBillsAgeHandle = AddAlarmRepeating(1f, TimeUnit.Days, BillMaterialChangeCallback, 1f, TimeUnit.Days, "BillMaterialChangeAlarm", AlarmType.AlwaysPersisted);
		}

		/// <summary>
		/// Entering a mailbox is what starts a bill aging.
		/// </summary>
		public void OnEnteringMailbox()
		{
			SetAlarmOnNewBill();
		}

		public void OnRemovalFromMailbox(Sim actor)
		{
		}

		public void OnTransferComplete(Sim actor)
		{
		}

		public bool CanTransferToVisibleList()
		{
			return true;
		}
	}
}
