/*
 * Runs one child-protection visit as a chain of states: RouteToLot drives the worker over,
 * TakeSims walks the worker and the taken sims to the car, and Leave removes them from the
 * household, destroys them and drives away. The constructor settles the list of sims to take once,
 * and every state reads it from the parent. SaveDisabled reads true from the start of TakeSims on.
 * Failing to reach the lot ends the visit with nobody taken.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.Gameplay.Services
{
    // The social worker drives to the lot, walks the sims being taken (the children of a
    // household with no one older left, or the one sim asked about) to the car and drives off
    // with them. Saving is blocked from the moment the worker starts taking them.
    public class SocialWorkerChildAbuseSituation : SocialWorkerSituation
    {
        /// <summary>
        /// Filled in the constructor and only read by the later states, so sims who join or leave
        /// the household afterwards do not change whom the worker takes.
        /// </summary>
        private List<SimDescription> mSimsToTake = new List<SimDescription>();
        /// <summary>
        /// Set to true when TakeSims begins and never set back to false by this class.
        /// </summary>
        private bool mSaveDisabled;

        private SocialWorkerChildAbuseSituation()
        {
        }

        public SocialWorkerChildAbuseSituation(Service service, Lot lot, Sim worker, int cost, CarService serviceCar, ObjectGuid requestingSim)
            : base(service, lot, worker, cost, serviceCar)
        {
            // A requesting sim that is found wins over the household check: only that one sim is
            // taken, whatever the rest of the household is.
            Sim requested = (requestingSim != ObjectGuid.InvalidObjectGuid) ? GameObject.GetObject<Sim>(requestingSim) : null;
            if (requested != null)
            {
                mSimsToTake.Add(requested.SimDescription);
            }
            else if (lot.EffectiveHousehold != null)
            {
                Household household = lot.EffectiveHousehold;
                // A caretaker is any human teen or older; pets and children do not count. For
                // example, a household of a child and a dog has none, so both are taken, while a
                // teen with a toddler has one, so the list stays empty.
                bool hasCaretaker = false;
                foreach (SimDescription desc in household.SimDescriptions)
                {
                    if (desc.IsHuman && desc.TeenOrAbove)
                    {
                        hasCaretaker = true;
                    }
                }
                if (!hasCaretaker)
                {
                    // Every description in AllSimDescriptions is added, with no age or species
                    // filter.
                    foreach (SimDescription desc in household.AllSimDescriptions)
                    {
                        mSimsToTake.Add(desc);
                    }
                }
            }
            // With nobody to take, the situation exits at once; otherwise the worker changes into
            // the service outfit and starts driving. Autonomy is turned off for the worker in both
            // cases.
            if (mSimsToTake.Count == 0)
            {
                Exit();
            }
            else
            {
                ScheduleSwitchWorkerToServiceOutfit();
                SetState(new RouteToLot(this));
            }
            worker.DisableAutonomousInteractions();
        }

        public bool SaveDisabled
        {
            get { return mSaveDisabled; }
        }

        /// <summary>
        /// True only when the list has at least one sim and every one is a pet: an empty list gives
        /// false, and one human child among the pets gives false.
        /// </summary>
        public bool OnlyPetsCollected()
        {
            foreach (SimDescription desc in mSimsToTake)
            {
                if (!desc.IsPet)
                {
                    return false;
                }
            }
            return mSimsToTake.Count > 0;
        }

        public class RouteToLot : ChildSituation<SocialWorkerChildAbuseSituation>
        {
            private RouteToLot()
            {
            }

            public RouteToLot(SocialWorkerChildAbuseSituation parent)
                : base(parent)
            {
            }

            public override void Init(SocialWorkerChildAbuseSituation parent)
            {
                parent.OnServiceStarting();
                Sim worker = parent.Worker;
                // A worker already on the lot skips the drive and goes straight to TakeSims.
                // Otherwise the drive is told whether the worker has no virtual home lot. Arriving
                // moves on to TakeSims, and a failed drive exits with nobody taken and saving
                // still allowed.
                if (worker.LotCurrent != Lot)
                {
                    bool isHomeless = worker.SimDescription.VirtualLotHome == null;
                    ForceSituationSpecificInteraction(Lot, worker, new DriveToLotInServiceCar.Definition(parent.mSocialWorkerVehicle, isHomeless, false), null, OnRoute, OnRouteFailed);
                }
                else
                {
                    parent.SetState(new TakeSims(parent));
                }
            }

            private void OnRoute(Sim actor, float x)
            {
                Parent.SetState(new TakeSims(Parent));
            }

            private void OnRouteFailed(Sim actor, float x)
            {
                Exit();
            }
        }

        public class TakeSims : ChildSituation<SocialWorkerChildAbuseSituation>
        {
            private int mPendingRoutes;

            private TakeSims()
            {
            }

            public TakeSims(SocialWorkerChildAbuseSituation parent)
                : base(parent)
            {
            }

            public override void Init(SocialWorkerChildAbuseSituation parent)
            {
                parent.mSaveDisabled = true;
                List<Sim> sims = new List<Sim>();
                foreach (SimDescription desc in parent.mSimsToTake)
                {
                    Sim sim = desc.CreatedSim;
                    // Only taken sims that exist, are not destroyed and stand on this lot walk to
                    // the car; the others are skipped here but still removed from the household in
                    // Leave.
                    if (sim != null && !sim.HasBeenDestroyed && sim.LotCurrent == Lot)
                    {
                        sims.Add(sim);
                    }
                }
                foreach (Sim sim in sims)
                {
                    // Each walker loses its queued actions so nothing competes with the forced
                    // route, and it becomes unselectable. If it was the active sim, control moves
                    // to the next sim.
                    sim.InteractionQueue.CancelAllInteractions();
                    sim.SimDescription.IsNeverSelectable = true;
                    if (sim.IsActiveSim)
                    {
                        LotManager.SelectNextSim();
                    }
                }
                // One pending route for the worker plus one per walker. OnRouted is both the
                // success and the failure callback, so each route counts down once: with two
                // children the count starts at 3 and Leave begins after the third callback.
                mPendingRoutes = sims.Count + 1;
                ForceSituationSpecificInteraction(parent.mSocialWorkerVehicle, parent.Worker, new RouteActorCloseToVehicle.Definition(false), null, OnRouted, OnRouted);
                foreach (Sim sim in sims)
                {
                    ForceSituationSpecificInteraction(parent.mSocialWorkerVehicle, sim, new RouteActorCloseToVehicle.Definition(sim.IsHorse), null, OnRouted, OnRouted);
                }
            }

            private void OnRouted(Sim actor, float x)
            {
                mPendingRoutes--;
                if (mPendingRoutes == 0)
                {
                    Parent.SetState(new Leave(Parent));
                }
            }
        }

        public class Leave : ChildSituation<SocialWorkerChildAbuseSituation>
        {
            private Leave()
            {
            }

            public Leave(SocialWorkerChildAbuseSituation parent)
                : base(parent)
            {
            }

            public override void Init(SocialWorkerChildAbuseSituation parent)
            {
                // Each taken description is removed from the lot's household if it is still in it,
                // and its sim, if one exists and is not destroyed, fades out and is destroyed.
                // Then a negative notification is shown from the worker, game speed is set for
                // this service and the worker drives away; either outcome of the drive exits.
                Household household = Lot.EffectiveHousehold;
                foreach (SimDescription desc in parent.mSimsToTake)
                {
                    if (household != null && household.Contains(desc))
                    {
                        household.Remove(desc);
                    }
                    Sim sim = desc.CreatedSim;
                    if (sim != null && !sim.HasBeenDestroyed)
                    {
                        sim.FadeOut();
                        sim.Destroy();
                    }
                }
                StyledNotification.Show(new StyledNotification.Format(Localization.LocalizeString("Gameplay/Services/SocialWorkerChildAbuseSituation:SimsTaken"), parent.Worker.ObjectId, StyledNotification.NotificationStyle.kGameMessageNegative));
                LotManager.SetAutoGameSpeed(ServiceType.SocialWorkerChildProtection);
                ForceSituationSpecificInteraction(Lot, parent.Worker, new DriveAwayInServiceCar.Definition(parent.mSocialWorkerVehicle), null, OnDone, OnDone);
            }

            private void OnDone(Sim actor, float x)
            {
                Exit();
            }
        }

        public class RouteActorCloseToVehicle : Interaction<Sim, CarService>
        {
            public const float kDistanceFromVehicle = 1.5f;
            public const float kDistanceFromVehicleForHorse = 3f;

            public sealed class Definition : InteractionDefinition<Sim, CarService, RouteActorCloseToVehicle>
            {
                public bool IsHorse;

                public Definition(bool isHorse)
                {
                    IsHorse = isHorse;
                }

                protected override string GetInteractionName(Sim actor, CarService target, InteractionObjectPair iop)
                {
                    return Localization.LocalizeString("Gameplay/Services/SocialWorkerChildAbuseSituation:RouteToVehicle");
                }

                protected override bool Test(Sim actor, CarService target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            protected override bool Run()
            {
                Definition definition = InteractionDefinition as Definition;
                // The actor stops within 1.5 of the car, or within 3 for a horse; a definition of
                // another type counts as not a horse. The lot id is 0 when the car is on no lot,
                // and the point nearest to where the actor starts is preferred, facing the car.
                float distance = (definition != null && definition.IsHorse) ? kDistanceFromVehicleForHorse : kDistanceFromVehicle;
                Route route = Actor.CreateRoute();
                ulong lotId = (Target.LotCurrent != null) ? Target.LotCurrent.LotId : 0uL;
                route.PlanToPointRadialRange(Target.Position, 0f, distance, RouteDistancePreference.PreferNearestToRouteOrigin, RouteOrientationPreference.TowardsObject, lotId, null);
                return Actor.DoRoute(route);
            }
        }
    }
}
