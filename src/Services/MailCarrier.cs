/*
 * Once a day, at the hour in kDeliveryTime, StartRounds asks for one service visit to each
 * non-world lot whose mailbox has mail the carrier has not yet brought. Each visit becomes a
 * MailCarrierSituation, which routes the worker to the lot and then hands over to DeliverMail.
 * DeliverMail forces PutMail on the lot's mailbox and moves to LeaveLot afterwards. The single
 * carrier lives in sMailCarrier, which the constructor sets and Destroy clears. The daily alarm is
 * never persisted, so Create must run again to register it.
 */
using System;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Services
{
    /// <summary>
    /// The mail carrier: once a day it is sent to each lot whose mailbox holds mail still waiting (bills, junk mail,
    /// letters), walks to the mailbox and puts the mail in (Mailbox.PutMail, which only a mail carrier may run), then
    /// leaves. The service costs nothing.
    /// </summary>
    public class MailCarrier : OneShotService, IMailCarrier
    {
        [Tunable]
        [TunableComment("Hour of the day at which the mail carrier sets out to the lots with mail waiting.")]
        private static float kDeliveryTime = 10f;
        private static Service.ServiceTuning kServiceTuning = new Service.ServiceTuning(1, 0, false, false, true);
        private static MailCarrier sMailCarrier;
        private static AlarmHandle sRoundsAlarm = AlarmHandle.kInvalidHandle;
        private Sim mDogChaser;

        public MailCarrier()
        {
            sMailCarrier = this;
        }

        public static void Create()
        {
            if (ServiceNPCSpecifications.ValidForCurrentWorld(ServiceType.MailCarrier))
            {
                if (sMailCarrier == null)
                {
                    // The result is not kept here, because the constructor stores the new instance
                    // in sMailCarrier itself.
                    new MailCarrier();
                }
                else
                {
                    // A repeated Create reuses the existing carrier through PostLoadFixup, so
                    // there is never a second instance.
                    sMailCarrier.PostLoadFixup();
                }
                // The old handle is removed first, so calling Create again does not stack a second
                // daily alarm.
                AlarmManager.Global.RemoveAlarm(sRoundsAlarm);
                sRoundsAlarm = AlarmManager.Global.AddAlarmDay(kDeliveryTime, DaysOfTheWeek.All, StartRounds, "Mail carrier rounds", AlarmType.NeverPersisted, null);
            }
            else
            {
                // In a world where the service is not valid, Create tears down any carrier and
                // alarm left from before.
                Destroy();
            }
        }

        public static void Destroy()
        {
            AlarmManager.Global.RemoveAlarm(sRoundsAlarm);
            // The handle is reset so a later Create removes an invalid handle rather than a stale
            // one.
            sRoundsAlarm = AlarmHandle.kInvalidHandle;
            Service.Destroy(sMailCarrier);
            sMailCarrier = null;
        }

        public static MailCarrier Instance
        {
            get
            {
                return sMailCarrier;
            }
        }

        // Each lot whose mailbox has mail the carrier has not brought yet asks for a visit.
        private static void StartRounds()
        {
            // The alarm can fire with no carrier set, and then no visits are requested.
            if (sMailCarrier == null)
            {
                return;
            }
            foreach (Mailbox mailbox in Queries.GetObjects<Mailbox>())
            {
                // Mailboxes with no lot, or on a world lot, are skipped even when mail is waiting.
                if (mailbox.HasInvisibleMail && mailbox.LotCurrent != null && !mailbox.LotCurrent.IsWorldLot)
                {
                    sMailCarrier.MakeServiceRequest(mailbox.LotCurrent, true, ObjectGuid.InvalidObjectGuid);
                }
            }
        }

        public Sim DogChaser
        {
            get
            {
                return mDogChaser;
            }
            set
            {
                mDogChaser = value;
            }
        }

        protected override Service.ServiceTuning Tuning
        {
            get
            {
                return kServiceTuning;
            }
        }

        public override ServiceType ServiceType
        {
            get
            {
                return ServiceType.MailCarrier;
            }
        }

        protected override ServiceSituation InternalCreateSituation(Lot assignedLot, Sim createdSim, int cost, ObjectGuid requestingSim)
        {
            return new MailCarrierSituation(this, assignedLot, createdSim, cost);
        }

        protected override void SetServiceNPCProperties(SimDescription simDescription)
        {
            // The carrier's needs do not decay, and it cannot die while on the job.
            simDescription.MotivesDontDecay = true;
            simDescription.CanBeKilledOnJob = false;
        }

        protected override void SetTraits(SimDescription simDescription)
        {
            SetRandomTraits(simDescription);
        }

        public override string GetServiceTopic(Sim serviceSim)
        {
            return "Mail Carrier Service";
        }
    }

    /// <summary>
    /// The carrier's visit: to the lot, the mail into the mailbox, away again.
    /// </summary>
    public class MailCarrierSituation : ServiceSituation
    {
        public class DeliverMail : ChildSituation<MailCarrierSituation>
        {
            protected DeliverMail()
            {
            }

            public DeliverMail(MailCarrierSituation parent)
                : base(parent)
            {
            }

            public override void Init(MailCarrierSituation parent)
            {
                Mailbox mailbox = Mailbox.GetMailboxOnLot(Lot);
                // A missing mailbox, or a PutMail that cannot be forced, sends the carrier off the
                // lot at once. Otherwise OnDelivered is passed as both the success and failure
                // callback, so the carrier leaves after either outcome.
                if (mailbox == null || ForceSituationSpecificInteraction(mailbox, parent.Worker, Mailbox.PutMail.Singleton, null, OnDelivered, OnDelivered) == null)
                {
                    parent.SetState(new LeaveLot<MailCarrierSituation>(parent));
                }
            }

            private void OnDelivered(Sim carrier, float x)
            {
                Parent.SetState(new LeaveLot<MailCarrierSituation>(Parent));
            }
        }

        public MailCarrierSituation()
        {
        }

        public MailCarrierSituation(Service service, Lot lot, Sim worker, int cost)
            : base(service, lot, worker, cost)
        {
            worker.AssignRole(this);
            // Needs are maxed and frozen and meta autonomy is off, so the worker follows the
            // forced states without wandering.
            Worker.Autonomy.Motives.MaxEverything();
            Worker.Autonomy.Motives.FreezeDecayEverythingExcept();
            Worker.Autonomy.AllowedToRunMetaAutonomy = false;
            // The visit starts by routing to the lot, and DeliverMail runs on arrival.
            SetState(new RouteToLot<MailCarrierSituation, DeliverMail>(this));
        }

        public override void EndService()
        {
            // Motives are restored and the worker is detached from the service before the
            // situation exits.
            RestoreMotives();
            Worker.Service = null;
            Exit();
        }
    }
}
