/*
 * Runs one bartender's visit as a chain of child states. WaitToRoute delays, BartenderRoute drives
 * the worker to the lot, Bartending works a shift, HangAroundBeforeLeaving lingers, and LeaveLot
 * ends the visit. SetToLeave and SetToFire replace the current state when they are called. Each
 * timed state owns an alarm and removes it in CleanUp, so a state that is left early cannot fire
 * its callback later. On a lot with several advanced bars, the first bartender's Bartending state
 * asks the player how many extra bartenders to hire and stores the answer in BartenderService's
 * statics. WaitToRoute and Dispose keep those statics in step.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Controller;

namespace Sims3.Gameplay.Services
{
	public class BartenderServiceSituation : ServiceSituation
	{
		public class WaitToRoute : ChildSituation<BartenderServiceSituation>
		{
			private AlarmHandle mAlarmHandle;

			private WaitToRoute()
			{
			}

			public WaitToRoute(BartenderServiceSituation parent)
				: base(parent)
			{
			}

			public override void Init(BartenderServiceSituation parent)
			{
				// While a first bartender is recorded, any other worker is one of the requested
				// extras. Counting it here lets NeedsAssignment stop once enough extras have
				// started.
				if (BartenderService.sFirstBartender != 0L && BartenderService.sFirstBartender != parent.Worker.SimDescription.SimDescriptionId)
				{
					BartenderService.sNumAdditionalBartenders++;
				}
				// Fires after DelayBeforeArriving (0.25 hours by default) and moves the situation
				// to BartenderRoute.
				mAlarmHandle = AlarmManager.AddAlarm(BartenderService.DelayBeforeArriving, TimeUnit.Hours, TimeToRoute, "Bartender Service waiting to route.", AlarmType.DeleteOnReset, parent.Worker);
			}

			protected override void CleanUp()
			{
				AlarmManager.RemoveAlarm(mAlarmHandle);
				base.CleanUp();
			}

			private void TimeToRoute()
			{
				Parent.SetState(new BartenderRoute(Parent));
			}
		}

		public class BartenderRoute : ChildSituation<BartenderServiceSituation>
		{
			private BartenderRoute()
			{
			}

			public BartenderRoute(BartenderServiceSituation parent)
				: base(parent)
			{
			}

			public override void Init(BartenderServiceSituation parent)
			{
				parent.OnServiceStarting();
				// The worker drives in the service car. Success starts Bartending, and failure
				// falls back to placing the worker by hand.
				InteractionDefinition definition = new DriveToLotInServiceCar.Definition(Parent.GetCar(), true, true, true, null, 30f);
				ForceSituationSpecificInteraction(Lot, parent.Worker, definition, null, OnRouteSuccess, OnRouteFailed);
			}

			public void OnRouteSuccess(Sim actor, float x)
			{
				Parent.SetState(new Bartending(Parent));
			}

			public void OnRouteFailed(Sim actor, float x)
			{
				// Puts the worker at a free spot near the lot's mailbox and fades them in, so the
				// shift still starts. With no mailbox or no free spot, the situation exits.
				Mailbox mailboxOnLot = Mailbox.GetMailboxOnLot(Lot);
				if (mailboxOnLot != null && GlobalFunctions.FindGoodLocation(actor, new World.FindGoodLocationParams(mailboxOnLot.Position, FindGoodLocationBooleans.AllowOnSlopes | FindGoodLocationBooleans.AllowInFrontOfDoors), out var goodPosition, out var goodOrientation))
				{
					actor.SetPosition(goodPosition);
					actor.SetForward(goodOrientation);
					actor.FadeIn();
					Parent.SetState(new Bartending(Parent));
				}
				else
				{
					Exit();
				}
			}
		}

		public class Bartending : ChildSituation<BartenderServiceSituation>
		{
			private AlarmHandle mTimeUpHandle = AlarmHandle.kInvalidHandle;

			private Bartending()
			{
			}

			public Bartending(BartenderServiceSituation parent)
				: base(parent)
			{
			}

			public override void Init(BartenderServiceSituation parent)
			{
				Parent.AddRelationshipWithEverySimInHousehold();
				StyledNotification.Format format = new StyledNotification.Format(Localization.LocalizeString("Gameplay/Services/Bartender:ArrivalTNS", Parent.Worker), Parent.Worker.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);
				StyledNotification.Show(format);
				// Makes BeBartender the worker's work motive; CleanUp removes it again when the
				// state ends.
				parent.Worker.Autonomy.Motives.CreateMotive(CommodityKind.BeBartender);
				parent.Worker.WorkMotive = CommodityKind.BeBartender;
				// Shift alarm of ShiftTime hours (4 by default); TimeUp then decides whether to
				// extend the shift or wind down.
				mTimeUpHandle = AlarmManager.AddAlarm(BartenderService.ShiftTime, TimeUnit.Hours, TimeUp, "Bartender Service Alarm", AlarmType.DeleteOnReset, parent.Worker);
				// Only a bartender arriving while no first bartender is recorded, on a lot with
				// more than one advanced bar, asks the player. With a single bar, sFirstBartender
				// stays 0 and no extras are counted.
				if (BartenderService.sFirstBartender == 0L)
				{
					int num = parent.Lot.GetObjects<IBarAdvanced>().Length;
					if (num > 1)
					{
						BartenderService.sFirstBartender = parent.Worker.SimDescription.SimDescriptionId;
						BartenderService.sNumAdditionalBartendersRequested = 0;
						BartenderService.sNumAdditionalBartenders = 0;
						// Offers at most one extra per additional bar, and never more than the lot
						// cap minus this worker. For example, 3 bars gives 2, and 15 bars with a
						// cap of 10 gives 9.
						int num2 = Math.Min(num - 1, BartenderService.MaxNumBartendersPerLot - 1);
						string dialogTitle = Localization.LocalizeString("Gameplay/Services/Bartender:AdditionalBartendersTitle", Parent.Worker);
						string text = StringInputDialog.Show(dialogTitle, Localization.LocalizeString("Gameplay/Services/Bartender:AdditionalBartendersPrompt", num, num2), "0", true);
						// The answer is parsed with 0 as the fallback and clamped into 0..num2, so
						// typing 5 when num2 is 2 requests 2.
						int num3 = ParserFunctions.ParseInt(text, 0);
						if (num3 < 0)
						{
							num3 = 0;
						}
						if (num3 > num2)
						{
							num3 = num2;
						}
						// Storing this count is what makes NeedsAssignment keep assigning
						// bartenders to this lot.
						BartenderService.sNumAdditionalBartendersRequested = num3;
						string localizationKey = ((num3 == 0) ? "Gameplay/Services/Bartender:AdditionalBartendersDeclinedTNS" : "Gameplay/Services/Bartender:AdditionalBartendersAcceptedTNS");
						format = new StyledNotification.Format(Localization.LocalizeString(localizationKey), Parent.Worker.ObjectId, StyledNotification.NotificationStyle.kGameMessagePositive);
						StyledNotification.Show(format);
					}
				}
			}

			protected override void CleanUp()
			{
				Parent.Worker.Autonomy.Motives.RemoveMotive(CommodityKind.BeBartender);
				Parent.Worker.WorkMotive = CommodityKind.None;
				if (mTimeUpHandle != AlarmHandle.kInvalidHandle)
				{
					AlarmManager.RemoveAlarm(mTimeUpHandle);
				}
				base.CleanUp();
			}

			private void TimeUp()
			{
				// Removes the fired alarm's handle before a possible new alarm overwrites it.
				if (mTimeUpHandle != AlarmHandle.kInvalidHandle)
				{
					AlarmManager.RemoveAlarm(mTimeUpHandle);
				}
				Household household = Parent.Lot.Household;
				foreach (Sim sim in Parent.Lot.GetSims())
				{
					// Household members, other service NPCs, and every sim on a lot with no
					// household are not counted as guests.
					if (household == null || household.Contains(sim.SimDescription) || sim.Service != null)
					{
						continue;
					}
					VisitSituation visitSituation = VisitSituation.FindVisitSituationInvolvingGuest(sim);
					// A single guest who must go home extends the shift by ExtendedShiftTime
					// hours, then checks again. With no such guest, the bartender winds down.
					if (visitSituation != null && !visitSituation.AllowedToStayOver)
					{
						mTimeUpHandle = AlarmManager.AddAlarm(BartenderService.ExtendedShiftTime, TimeUnit.Hours, TimeUp, "Bartender Service Alarm", AlarmType.DeleteOnReset, Parent.Worker);
						return;
					}
				}
				Parent.SetState(new HangAroundBeforeLeaving(Parent));
			}
		}

		public class HangAroundBeforeLeaving : ChildSituation<BartenderServiceSituation>
		{
			private AlarmHandle mAlarmHandle;

			private HangAroundBeforeLeaving()
			{
			}

			public HangAroundBeforeLeaving(BartenderServiceSituation parent)
				: base(parent)
			{
			}

			public override void Init(BartenderServiceSituation parent)
			{
				mAlarmHandle = AlarmManager.AddAlarm(BartenderService.DelayBeforeLeaving, TimeUnit.Hours, TimeToRoute, "Bartender Service - Waiting To Leave", AlarmType.DeleteOnReset, parent.Worker);
			}

			protected override void CleanUp()
			{
				AlarmManager.RemoveAlarm(mAlarmHandle);
				base.CleanUp();
			}

			public override void OnSocializedWith(Sim sim)
			{
				// Socializing keeps at least ExtraWaitTimeAfterSocializing on the clock. With 0.1
				// hours left and the default 0.5, 0.4 hours is passed to UpdateAlarmTime; with 0.6
				// hours left, nothing changes.
				float timeLeft = AlarmManager.GetTimeLeft(mAlarmHandle, TimeUnit.Hours);
				if (timeLeft < BartenderService.ExtraWaitTimeAfterSocializing)
				{
					float alarmTime = BartenderService.ExtraWaitTimeAfterSocializing - timeLeft;
					AlarmManager.UpdateAlarmTime(mAlarmHandle, alarmTime, TimeUnit.Hours);
				}
			}

			private void TimeToRoute()
			{
				Parent.NPCLeavingMessage(LeavingReason.NPCJobDone);
				Parent.SetState(new LeaveLot<BartenderServiceSituation>(Parent));
			}
		}

		public class NPCIsFired : ChildSituation<BartenderServiceSituation>
		{
			private Sim mFirer;

			private NPCIsFired()
			{
			}

			public NPCIsFired(Sim firer, BartenderServiceSituation parent)
				: base(parent)
			{
				mFirer = firer;
			}

			public override void Init(BartenderServiceSituation parent)
			{
				Relationship relationship = Relationship.Get(parent.Worker, mFirer, true);
				// The insult test comes first, so liking of 20 or less gives an insult even in a
				// romantic relationship. Liking of 50 or more, or a romantic relationship, gives
				// Cry on Shoulder; anything else gives a chat.
				if (relationship.LTR.Liking <= 20f)
				{
					SituationSocial.Definition definition = new SituationSocial.Definition("Insult", new string[0], null, false);
					ForceSituationSpecificInteraction(mFirer, parent.Worker, definition, null, OnFinished, OnFinished);
				}
				else if (relationship.LTR.Liking >= 50f || LTRData.Get(relationship.LTR.CurrentLTR).IsRomantic)
				{
					SituationSocial.Definition definition2 = new SituationSocial.Definition("Cry on Shoulder", new string[0], null, false);
					ForceSituationSpecificInteraction(mFirer, parent.Worker, definition2, null, OnFinished, OnFinished);
				}
				else
				{
					SituationSocial.Definition definition3 = new SituationSocial.Definition("Chat", new string[0], null, false);
					ForceSituationSpecificInteraction(mFirer, parent.Worker, definition3, null, OnFinished, OnFinished);
				}
			}

			/// <summary>
			/// Runs on both success and failure, so firing always ends with the leaving message and
			/// LeaveLot.
			/// </summary>
			public void OnFinished(Sim actor, float x)
			{
				Parent.NPCLeavingMessage(LeavingReason.NPCFired);
				Parent.SetState(new LeaveLot<BartenderServiceSituation>(Parent));
				Parent.Service.FireSim(actor);
			}
		}

		public BartenderServiceSituation()
		{
		}

		public BartenderServiceSituation(Service service, Lot lot, Sim worker, int cost)
			: base(service, lot, worker, cost)
		{
			worker.AssignRole(this);
			// Motives start full and none decay, since the exception list is empty, and meta
			// autonomy is off for the visit. EndService puts motives back through RestoreMotives.
			Worker.Autonomy.Motives.MaxEverything();
			Worker.Autonomy.Motives.FreezeDecayEverythingExcept(new CommodityKind[0]);
			Worker.Autonomy.AllowedToRunMetaAutonomy = false;
			SetState(new WaitToRoute(this));
			ScheduleSwitchWorkerToServiceOutfit();
		}

		public override string NotEnoughFundsMessage()
		{
			return "Gameplay/Services/Bartender:NotEnoughFunds";
		}

		public override void SetToLeave()
		{
			NPCLeavingMessage(LeavingReason.NPCDismissed);
			SetState(new LeaveLot<BartenderServiceSituation>(this));
		}

		public override void SetToFire(Sim serviceSim, Sim firer)
		{
			base.SetToFire(serviceSim, firer);
			SetState(new NPCIsFired(firer, this));
		}

		public override void EndService()
		{
			RestoreMotives();
			base.Worker.Service = null;
			// Keeps the worker instead of destroying it when the situation exits.
			mDestroyWorkerOnExit = false;
			Exit();
		}

		public override void Dispose()
		{
			// Clearing the recorded first bartender lets a later bartender on a multi-bar lot ask
			// the player again.
			if (BartenderService.sFirstBartender == base.Worker.SimDescription.SimDescriptionId)
			{
				BartenderService.sFirstBartender = 0uL;
			}
			base.Dispose();
		}

		/// <summary>
		/// Finds bartenders by the sim's Service, the same test CanRequestServiceFromPhone uses.
		/// </summary>
		public static List<Sim> GetBartendersOnLot(Lot lot)
		{
			List<Sim> list = new List<Sim>();
			foreach (Sim sim in lot.GetSims())
			{
				if (sim.Service is BartenderService)
				{
					list.Add(sim);
				}
			}
			return list;
		}
	}
}
