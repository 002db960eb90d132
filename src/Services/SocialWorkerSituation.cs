/*
 * Forms the base situation for a social worker's visit to a lot. The constructor binds the worker
 * and the car to the situation, maxes the worker's motives, freezes their decay and turns off meta
 * autonomy. EndService restores the motives and releases the worker from the service before
 * exiting. Helpers teleport a Sim near an object, and pick out the household members who count as
 * responsible Sims.
 */
namespace Sims3.Gameplay.Services
{
    using Sims3.Gameplay.Abstracts;
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.Autonomy;
    using Sims3.Gameplay.CAS;
    using Sims3.Gameplay.Core;
    using Sims3.Gameplay.Objects.Vehicles;
    using Sims3.SimIFace;
    using System.Collections.Generic;

    public class SocialWorkerSituation : LimitedAutonomyServiceSituation
    {
        protected CarService mSocialWorkerVehicle = null;

        public SocialWorkerSituation()
        {
        }

        public SocialWorkerSituation(Service service, Lot lot, Sim worker, int cost, CarService serviceCar)
            : base(service, lot, worker, cost)
        {
            mSocialWorkerVehicle = serviceCar;
            Car = serviceCar;
            worker.AssignRole(this);
            Worker.Autonomy.Motives.MaxEverything();
            // The list of exceptions is empty, so decay of every motive is frozen while the worker
            // is on duty.
            Worker.Autonomy.Motives.FreezeDecayEverythingExcept(new CommodityKind[0]);
            Worker.Autonomy.AllowedToRunMetaAutonomy = false;
        }

        public override void EndService()
        {
            RestoreMotives();
            Worker.Service = null;
            // The worker is released by this call, and this flag is cleared before Exit runs.
            mDestroyWorkerOnExit = false;
            Worker.SimDescription.ShowSocialsOnSim = true;
            Exit();
        }

        public static bool TeleportActorToObject(Sim actor, GameObject gameobject, FindGoodLocationBooleans booleanConstraints)
        {
            Vector3 vector;
            Vector3 vector2;
            World.FindGoodLocationParams findGoodLocationParams = new World.FindGoodLocationParams(gameobject.Position);
            findGoodLocationParams.BooleanConstraints = booleanConstraints;
            // The search is centred on the object's position and limited by the caller's
            // constraints; only the first out value, the found position, is used.
            if (GlobalFunctions.FindGoodLocation(actor, findGoodLocationParams, out vector, out vector2))
            {
                Repoman.FireTeleportEffect(actor);
                actor.FadeOut(true);
                actor.SetPosition(vector);
                VisualEffect.FireOneShotEffect("repoTeleport", actor, Sim.FXJoints.Spine0, VisualEffect.TransitionType.HardTransition);
                actor.FadeIn();
                return true;
            }
            // If no location is found, the actor is left where it is and no effects are played.
            return false;
        }

        protected bool IsAdultSimOnLot(GameObject gameObject)
        {
            Sim sim = gameObject as Sim;
            if (sim != null && sim.Household != null)
            {
                SimDescription simDescription = sim.SimDescription;
                // A Sim passes only if it is human, teen or older, alive or a playable ghost, and
                // its household owns this residential lot; teens count even though the name says
                // adult.
                if (sim.HouseholdOwnsResidentialLot(base.Lot) && simDescription.TeenOrAbove && simDescription.IsHuman && (simDescription.DeathStyle == SimDescription.DeathType.None || simDescription.IsPlayableGhost))
                {
                    // Owning the lot is not enough on its own; the Sim must also be standing on it
                    // right now.
                    return sim.LotCurrent == base.Lot;
                }
            }
            return false;
        }

        protected bool IsAdultSimInHouse(GameObject gameObject)
        {
            return (!gameObject.IsOutside && this.IsAdultSimOnLot(gameObject));
        }

        protected List<Sim> GetTeenOrAboveSimsFromHousehold(Household household)
        {
            List<Sim> list = new List<Sim>();
            if (household != null)
            {
                foreach (Sim sim in household.Sims)
                {
                    SimDescription simDescription = sim.SimDescription;
                    // In the active household only selectable Sims count, while in any other
                    // household every member does; unlike IsAdultSimOnLot, there is no check that
                    // the Sim is human.
                    if ((!household.IsActive || sim.IsSelectable) && simDescription.TeenOrAbove && (simDescription.DeathStyle == SimDescription.DeathType.None || simDescription.IsPlayableGhost))
                    {
                        list.Add(sim);
                    }
                }
            }
            // For a null household the result is an empty list, never null.
            return list;
        }

        public Sims3.Gameplay.Objects.Vehicles.CarService SocialWorkerCar
        {
            get
            {
                return mSocialWorkerVehicle;
            }
            set
            {
                mSocialWorkerVehicle = value;
            }
        }
    }
}
