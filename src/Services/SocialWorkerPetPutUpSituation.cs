/*
 * Runs a social worker's visit that takes a household's pet away, as a chain of child states on
 * one parent situation: WaitToRoute, RouteToLot, GrabPet and Leave. Each state does its work in
 * Init or in interaction callbacks, then hands control on with Parent.SetState or ends everything
 * with Exit. The parent holds the pet's description and its created Sim, and the states read and
 * clear these fields. FindGoodPetPosOutside supplies the spot near the mailbox where the pet is
 * teleported or put down.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.PetSystems;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.ThoughtBalloons;

namespace Sims3.Gameplay.Services
{
    #region SocialWorkerPetPutUpSituation
    /// <summary>
    /// Parent situation for one pet put-up visit, holding the pet being taken for all child states
    /// to share.
    /// </summary>
    public class SocialWorkerPetPutUpSituation : SocialWorkerSituation
    {
        /// <summary>
        /// Description of the pet being taken, used at the end to remove it from the household and
        /// return it to the adoption pool.
        /// </summary>
        SimDescription mPetToPutUpDesc;
        /// <summary>
        /// Created Sim of the pet, read once in the constructor; Leave.CleanUpPet sets it to null
        /// after destroying the Sim.
        /// </summary>
        Sim mPetToPutUp;

        SocialWorkerPetPutUpSituation()
        { }

        /// <summary>
        /// If the pet has no created Sim, the situation exits at once and no state is set.
        /// Otherwise the outfit change is scheduled and the visit starts in WaitToRoute. In both
        /// cases the worker's autonomy is disabled.
        /// </summary>
        public SocialWorkerPetPutUpSituation(Service service, Lot lot, Sim worker, int cost, CarService serviceCar, ObjectGuid requestingSim, SimDescription pet)
            : base(service, lot, worker, cost, serviceCar)
        {
            mPetToPutUpDesc = pet;
            mPetToPutUp = mPetToPutUpDesc.CreatedSim;
            if (mPetToPutUp == null)
            {
                Exit();
            }
            else
            {
                ScheduleSwitchWorkerToServiceOutfit();
                SetState(new WaitToRoute(this));
            }

            worker.DisableAutonomousInteractions();
        }

        #region Cleanup
        /// <summary>
        /// Clears the owning service's PetToPutUp when the service is a SocialWorkerPetPutUp, then
        /// runs the base cleanup.
        /// </summary>
        protected override void CleanUp()
        {
            SocialWorkerPetPutUp pu = Service as SocialWorkerPetPutUp;
            if (pu != null)
            {
                pu.PetToPutUp = null;
            }
            base.CleanUp ();
        }
        #endregion

        #region WaitToRoute
        /// <summary>
        /// First state: it delays the worker's arrival and keeps delaying until an adult is on the
        /// lot.
        /// </summary>
        public class WaitToRoute : ChildSituation<SocialWorkerPetPutUpSituation>
        {
            /// <summary>
            /// Handle of the pending arrival alarm, kept so that rescheduling and CleanUp can
            /// remove it.
            /// </summary>
            AlarmHandle mAlarmHandle;
            const string sLocalizationKey = "Gameplay/Services/SocialWorkerAdoptionSituation/WaitToRoute"; //"Gameplay/Services/SocialWorkerAdoptionSituation/WaitToRoute:SocialWorkerDelayed"

            /// <summary>
            /// Builds the full key by joining the prefix and the name with a colon, and passes the
            /// parameters through.
            /// </summary>
            public static new string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
            }

            public static new string LocalizeString(bool bIsFemale, string name, params object[] parameters)
            {
                return Localization.LocalizeString(bIsFemale, sLocalizationKey + ":" + name, parameters);
            }

            WaitToRoute()
            { }

            public WaitToRoute(SocialWorkerPetPutUpSituation parent)
                : base(parent)
            { }

            /// <summary>
            /// A worker already on the lot skips the wait and goes straight to RouteToLot.
            /// Otherwise TimeToRoute runs after DelayBeforeArriving game hours.
            /// </summary>
            public override void Init(SocialWorkerPetPutUpSituation parent)
            {
                Service service = parent.Service;

                if (parent.Worker.LotCurrent != Lot)
                {
                    mAlarmHandle = AlarmManager.AddAlarm(SocialWorker.DelayBeforeArriving, TimeUnit.Hours, TimeToRoute, "Social Worker (Adoption): Waiting to route", AlarmType.AlwaysPersisted, parent.Worker);
                }
                else
                {
                    Parent.SetState(new RouteToLot(Parent));
                }
            }

            /// <summary>
            /// Ends the visit if the lot has no effective household or that household is not
            /// active. With one or more adults on the lot it moves to RouteToLot. With none it
            /// shows the delay notice and sets a new alarm for the same delay, so it checks again
            /// until an adult turns up.
            /// </summary>
            void TimeToRoute()
            {
                if(Lot.EffectiveHousehold == null || !Lot.EffectiveHousehold.IsActive)
                {
                    Exit();
                    return;
                }

                List<Sim> adultsOnLot = Lot.GetObjects<Sim>(Parent.IsAdultSimOnLot);

                if (adultsOnLot.Count > 0)
                {
                    Parent.SetState(new RouteToLot(Parent));
                }
                else
                {
                    StyledNotification.Format notification = new StyledNotification.Format(LocalizeString("SocialWorkerDelayed"), Parent.Worker.ObjectId, StyledNotification.NotificationStyle.kSystemMessage);
                    StyledNotification.Show(notification);
                    // Removes the alarm that just fired before storing the new handle, so that
                    // mAlarmHandle always names the live alarm.
                    AlarmManager.RemoveAlarm(mAlarmHandle);
                    mAlarmHandle = AlarmManager.AddAlarm(SocialWorker.DelayBeforeArriving, TimeUnit.Hours, TimeToRoute, "Social Worker (Adoption): Waiting for adults", AlarmType.AlwaysPersisted, Parent.Worker);
                }
            }

            /// <summary>
            /// Removes any pending alarm so TimeToRoute cannot fire after this state has been
            /// replaced.
            /// </summary>
            protected override void CleanUp()
            {
                AlarmManager.RemoveAlarm(mAlarmHandle);
                base.CleanUp();
            }
        }
        #endregion

        #region Route
        public class RouteToLot : ChildSituation<SocialWorkerPetPutUpSituation>
        {
            const string sLocalizationKey = "Gameplay/Services/SocialWorkerAdoptionSituation/RouteToLot"; //"Gameplay/Services/SocialWorkerAdoptionSituation/RouteToLot:SocialWorkerArrived"

            static new string LocalizeString(string name, params object[] parameters)
            {
                return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
            }

            RouteToLot()
            { }

            public RouteToLot(SocialWorkerPetPutUpSituation parent)
                : base(parent)
            { }

            /// <summary>
            /// Sends the pet home if it is away, then drives the worker in. When the worker is
            /// already on the lot, the drive is skipped and the state moves to GrabPet.
            /// </summary>
            public override void Init(SocialWorkerPetPutUpSituation parent)
            {
                Sim worker = parent.Worker;

                parent.OnServiceStarting();

                if (parent.mPetToPutUp != null && !parent.mPetToPutUp.IsAtHome)
                {
                    ForceSituationSpecificInteraction(Lot, parent.mPetToPutUp, GoHome.Singleton, null, null, null);
                }

                if (parent.Worker.LotCurrent != Lot)
                {
                    // The worker counts as homeless when its description has no virtual lot home,
                    // and this flag is passed to the drive interaction.
                    bool isHomeless = worker.SimDescription.VirtualLotHome == null;
                    ForceSituationSpecificInteraction(Lot, worker, new DriveToLotInServiceCar.Definition(Parent.mSocialWorkerVehicle, isHomeless, false), null, OnRoute, OnRouteFailed);
                }
                else
                {
                    Parent.SetState(new GrabPet(Parent));
                }
            }

            /// <summary>
            /// The worker reached the lot. If this lot is the pet's home, the pet is collected;
            /// otherwise the worker drives away and the situation exits.
            /// </summary>
            void OnRoute(Sim actor, float x)
            {
                if (Lot == Parent.mPetToPutUp.LotHome)
                {
                    Parent.SetState(new GrabPet(Parent));
                }
                else
                {
                    // This should never happen but if it does
                    ForceSituationSpecificInteraction(Lot, actor, new DriveAwayInServiceCar.Definition(Parent.mSocialWorkerVehicle), null, OnRouteAway, OnRouteAway);
                    Exit();
                }
            }

            void OnRouteFailed(Sim actor, float x)
            {
                Exit();
            }

            /// <summary>
            /// Called when the drive away succeeds or fails, and sets the parent back to
            /// WaitToRoute.
            /// </summary>
            void OnRouteAway(Sim actor, float x)
            {
                Parent.SetState(new WaitToRoute(Parent));
            }
        }
        #endregion

        #region GrabPet
        /// <summary>
        /// Third state: it isolates the pet and has the worker pick it up or talk to it before the
        /// visit moves to Leave.
        /// </summary>
        public class GrabPet : ChildSituation<SocialWorkerPetPutUpSituation>
        {
            const string kSocialWorkerLeaveSound = "sting_sad_things";
            

            public GrabPet()
            { }

            public GrabPet(SocialWorkerPetPutUpSituation parent)
                : base(parent)
            { }

            /// <summary>
            /// Limits the worker to the Talk To Pet social, then clears and locks the pet: its
            /// interactions are cancelled, it is reset, and it loses autonomy and selectability.
            /// </summary>
            public override void Init(SocialWorkerPetPutUpSituation parent)
            {
                Sim worker = parent.Worker;
                Sim pet = Parent.mPetToPutUp;

                parent.OnServiceStarting();

                worker.SocialComponent.OnlyAllowedSocial = "Talk To Pet";
                worker.EnableSocialsOnSim();

                // Cancel any interactions before adoption just in case it hasn't been cleaned up because of a ui glitch or whatever
                pet.InteractionQueue.CancelAllInteractions();

                // Make sure that no one is selectable while cas ui is still up. Yay!
                pet.DisableInteractions();
                pet.SetObjectToReset();
                // Sleep(0) yields the current simulator task once before the pet's block time is
                // updated.
                Simulator.Sleep(0);

                pet.UpdateBlockTime();

                pet.DisableAutonomousInteractions();
                pet.Autonomy.IncrementAutonomyDisabled();
                pet.SimDescription.IsNeverSelectable = true;
                // If the pet was the selected Sim, the user tool is closed and control passes to
                // the next Sim, because the pet is now never selectable.
                if (pet.IsActiveSim)
                {
                    UserToolUtils.OnClose();

                    LotManager.SelectNextSim();
                }

                // in case they are no longer at home
                if (pet != null && !pet.IsAtHome)
                {
                    InteractionPriority priority = new InteractionPriority(InteractionPriorityLevel.High, 1f);
                    Terrain.TeleportMeHere interaction = Terrain.TeleportMeHere.Singleton.CreateInstanceWithCallbacks(Terrain.Singleton, Parent.mPetToPutUp, priority, true, false, null, OnPetTeleportEnd, OnPetTeleportEnd) as Terrain.TeleportMeHere;
                    Vector3 worldPos = FindGoodPetPosOutside(Parent.mPetToPutUp, Lot);
                    if (worldPos != Vector3.Invalid)
                    {
                        interaction.SetAndReserveDestination(worldPos);
                        ForceSituationSpecificInteraction(Parent.mPetToPutUp, interaction);
                    }
                    else
                    {
                        OnRouteAway(worker, 0f);
                    }
                }
                else
                {
                    SocialWorkerInteractWithPet();
                }
            }

            /// <summary>
            /// Undoes the social restriction set in Init, so the worker's socials are disabled
            /// again and the only-allowed social is cleared.
            /// </summary>
            protected override void CleanUp()
            {
                Sim worker = Parent.Worker;

                worker.DisableSocialsOnSim();
                worker.SocialComponent.OnlyAllowedSocial = null;

                base.CleanUp();
            }

            /// <summary>
            /// Puppies and kittens are picked up, and a successful pickup leads to OnPutPetDown.
            /// Every other outcome, including the Talk To Pet social used for older pets, ends in
            /// OnRouteAway.
            /// </summary>
            void SocialWorkerInteractWithPet()
            {
                Sim worker = Parent.Worker;
                Sim pet = Parent.mPetToPutUp;

                if (pet.IsPuppy || pet.IsKitten)
                {
                    ForceSituationSpecificInteraction(Parent.mPetToPutUp, worker, Sim.PickUpPet.Singleton, null, OnPutPetDown, OnRouteAway);
                }
                else
                {
                    SocialInteractionA.Definition interaction = new SocialInteractionA.Definition("Talk To Pet", new string[0], null, false);
                    ForceSituationSpecificInteraction(Parent.mPetToPutUp, worker, interaction, null, OnRouteAway, OnRouteAway);
                }
            }

            /// <summary>
            /// Puts the carried pet down at the spot near the mailbox, found from the worker's own
            /// position. Whether this succeeds or fails, the visit continues in OnRouteAway.
            /// </summary>
            void OnPutPetDown(Sim actor, float x)
            {
                Sim.PutDownPet putDown = Sim.PutDownPet.Singleton.CreateInstanceWithCallbacks(Parent.mPetToPutUp, actor, new InteractionPriority(InteractionPriorityLevel.High), false, false, null, OnRouteAway, OnRouteAway) as Sim.PutDownPet;

                Vector3 worldPos = FindGoodPetPosOutside(actor, Lot);
                putDown.Destination = worldPos;

                ForceSituationSpecificInteraction(actor, putDown);
            }

            /// <summary>
            /// Sends the taken-by-social-worker event for the pet. If adults are on the lot, one is
            /// picked at random to receive the notice and sting. Then the visit moves to Leave.
            /// </summary>
            void OnRouteAway(Sim actor, float x)
            {
                EventTracker.SendEvent(EventTypeId.kPetTakenBySocialWorker, Parent.mPetToPutUp);

                List<Sim> adultsOnLot = Lot.GetObjects<Sim>(Parent.IsAdultSimOnLot);

                if (adultsOnLot.Count > 0)
                {
                    Sim sim = RandomUtil.GetRandomObjectFromList(adultsOnLot);
                    sim.ShowTNSAndPlayStingIfSelectable("sting_pet_give_up", TNSNames.PetPutUpBringAwayTNS, Parent.Worker, Parent.mPetToPutUp, null, null, Parent.mPetToPutUp.IsFemale, false, new object[] { Parent.mPetToPutUp });
                }

                Parent.SetState(new Leave(Parent));
            }

            void OnPetTeleportEnd(Sim pet, float x)
            {
                SocialWorkerInteractWithPet();
            }
        }
        #endregion

        #region Leave
        /// <summary>
        /// Final state: it charges for the service, walks the worker and the pet to the vehicle,
        /// removes the pet and drives off.
        /// </summary>
        public class Leave : ChildSituation<SocialWorkerPetPutUpSituation>
        {
            const string kSocialWorkerLeaveSound = "sting_sad_things";

            /// <summary>
            /// Counts completed routes to the vehicle. The drive away starts only at the second
            /// completed route.
            /// </summary>
            int mRouteCount;

            public Leave()
            { }

            public Leave(SocialWorkerPetPutUpSituation parent)
                : base(parent)
            { }

            /// <summary>
            /// Resets the route count and charges the household. The rest of the state runs from
            /// the OnServiceDone callback.
            /// </summary>
            public override void Init(SocialWorkerPetPutUpSituation parent)
            {
                mRouteCount = 0;
                parent.ChargeForService(OnServiceDone);
            }

            /// <summary>
            /// Routes the worker to the vehicle using the same definition as the pet, which is
            /// built with the pet's IsHorse flag. The pet is routed only when it is on the lot and
            /// not standing in a pool. Otherwise OnRouteOrFail is called at once with the pet,
            /// which removes the pet and ends the situation.
            /// </summary>
            void OnServiceDone(Sim actor, float x)
            {
                Sim worker = Parent.Worker;
                LotManager.SetAutoGameSpeed(ServiceType.SocialWorkerPetPutUp);
                Sim putUpSim = Parent.mPetToPutUp;

                InteractionDefinition interaction = new SocialWorkerChildAbuseSituation.RouteActorCloseToVehicle.Definition( putUpSim.IsHorse );
                ForceSituationSpecificInteraction( Parent.mSocialWorkerVehicle, worker, interaction, null, OnRouteToVehicle, OnRouteOrFail );

                if (putUpSim.LotCurrent == Lot && World.GetTerrainType(putUpSim.Position) != TerrainType.Pool)
                {
                    ForceSituationSpecificInteraction(Parent.mSocialWorkerVehicle, Parent.mPetToPutUp, interaction, OnRouteStartGoodbye, OnRouteToVehicle, OnRouteOrFail);
                }
                else
                {
                    OnRouteOrFail(putUpSim, 0f);
                }
            }

            /// <summary>
            /// Runs when the pet starts walking to the vehicle. Household Sims of child age or
            /// older who are on the lot see a balloon showing the pet's thumbnail and wave at it,
            /// and household pets on the lot get the same balloon.
            /// </summary>
            void OnRouteStartGoodbye(Sim pet, float x)
            {
                if (pet == null)
                {
                    return;
                }

                ThoughtBalloonManager.BalloonData bd = new ThoughtBalloonManager.BalloonData(pet.GetThumbnailKey() );
                List<Sim> simsInHousehold = Lot.EffectiveHousehold.Sims;

                // playing sim balloon and waves
                foreach (Sim sim in simsInHousehold)
                {
                    if (sim.SimDescription.ChildOrAbove && sim.LotCurrent == Lot)
                    {
                        sim.ThoughtBalloonManager.ShowBalloon(bd);
                        sim.PlayReaction(ReactionTypes.Wave, pet, ReactionSpeed.Immediate);
                    }
                }

                // playing balloon for household pets on the lot
                List<Sim> petsInHousehold = Lot.EffectiveHousehold.Pets;
                foreach (Sim penelope in petsInHousehold)
                {
                    if (penelope.LotCurrent == Lot)
                    {
                        penelope.ThoughtBalloonManager.ShowBalloon(bd);
                    }
                }
            }

            /// <summary>
            /// With both the worker and the pet routing, the second completed route means both are
            /// at the vehicle. The pet is then removed and the worker drives away, and
            /// OnRouteOrFail runs when the drive ends either way.
            /// </summary>
            void OnRouteToVehicle(Sim actor, float x)
            {
                mRouteCount++;
                if (mRouteCount > 1)
                {
                    CleanUpPet();
                    ForceSituationSpecificInteraction(Lot, Parent.Worker, new DriveAwayInServiceCar.Definition(Parent.mSocialWorkerVehicle), null, OnRouteOrFail, OnRouteOrFail);
                }
            }

            /// <summary>
            /// Removes the pet from the household and returns its description to the adoption pool
            /// only while the household still contains it. The Sim is faded out, destroyed and
            /// nulled, so a second call from OnRouteOrFail does no further work.
            /// </summary>
            void CleanUpPet()
            {
                SimDescription pet = Parent.mPetToPutUpDesc;

                if (Lot.EffectiveHousehold.Contains(pet))
                {
                    Lot.EffectiveHousehold.Remove(pet);
                    PetAdoption.PutPetBackToPool(pet);
                }

                if (Parent.mPetToPutUp != null && !Parent.mPetToPutUp.HasBeenDestroyed)
                {
                    Parent.mPetToPutUp.FadeOut();
                    Parent.mPetToPutUp.Destroy();
                    Parent.mPetToPutUp = null;
                }
            }

            /// <summary>
            /// Removes the pet, turns ShowSocialsOnSim back on for the Sim whose route ended, and
            /// ends the situation.
            /// </summary>
            void OnRouteOrFail(Sim actor, float x)
            {
                CleanUpPet();
                actor.SimDescription.ShowSocialsOnSim = true;
                Exit();
            }
        }
        #endregion

        /// <summary>
        /// Returns Vector3.Invalid when the pet or lot is null, or when the lot has no mailbox.
        /// Otherwise it searches for a good location near the mailbox, using the pet's forward
        /// vector. If that search fails, it takes a random lot position requested with the Road
        /// terrain type.
        /// </summary>
        public static Vector3 FindGoodPetPosOutside(Sim pet, Lot home)
        {
            if (pet == null || home == null)
            {
                return Vector3.Invalid;
            }

            Vector3 worldPos = Vector3.Invalid;
            Mailbox mailbox = home.FindMailbox();
            if (mailbox != null)
            {
                worldPos = mailbox.Position;

                Vector3 forward = pet.ForwardVector;
                if (!GlobalFunctions.FindGoodLocationNearby(pet, ref worldPos, ref forward))
                {
                    worldPos = home.GetRandomPosition(false, true, TerrainType.Road, new sbyte[1]);
                }
            }
            return worldPos;
        } 
    }
    #endregion
}
