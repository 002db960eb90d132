/*
 * Links one rabbit hole to one career so that sims can work or study there. A location adds itself
 * to its career's Locations list when it is built or reloaded, and keeps the descriptions of the
 * sims assigned to it in Workers. Dispose undoes these links in order: it leaves the career,
 * clears every worker's job or school reference that points here, and then, outside build/buy,
 * asks each one with no location left to repair itself.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.ChildAndTeenUpdates;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Careers
{
    [Persistable]
    public class CareerLocation : IDisposable
    {
        public Career Career = null;

        public List<SimDescription> Workers = new List<SimDescription>();

        /// <summary>
        /// Set only by the two-argument constructor; the parameterless one leaves it null for good.
        /// </summary>
        public readonly RabbitHole Owner = null;

        public CareerLocation(){ }

        public CareerLocation(RabbitHole rabbitHole, Career career)
        {
            Career = career;
            Owner = rabbitHole;

            career.Locations.Add(this);
        }

        /// <summary>
        /// Career must already be set, since it is used here without a null check; re-adding keeps
        /// the career's Locations list in step with this object.
        /// </summary>
        public void OnLoadFixup()
        {
            Career.OnLoadFixup(false);
            Career.Locations.Add(this);
        }

        public void CheckWorkers()
        {
            // Iterates over a copy because removing from a List<T> during its own foreach throws.
            foreach (SimDescription worker in new List<SimDescription>(Workers))
            {
                if (!worker.IsValidDescription)
                {
                    Workers.Remove(worker);
                }
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Clean up dependancies
            if (Career != null)
            {
                Career.Locations.Remove(this);

                Career = null;
            }

            if (Workers != null)
            {
                // One snapshot serves both passes, so every reference is cleared before any repair
                // starts.
                List<SimDescription> workers = new List<SimDescription>(Workers);
                foreach (SimDescription worker in workers)
                {
                    CareerManager cm = worker.CareerManager;
                    if (cm == null)
                        continue;

                    if (cm.Occupation != null && cm.Occupation.CareerLoc == this)
                        cm.Occupation.CareerLoc = null;

                    if (cm.School != null && cm.School.CareerLoc == this)
                        cm.School.CareerLoc = null;
                }

                // we don't try and repair when we are in build buy
                if (LotManager.sActiveBuildBuyLot != null)
                {
                    // Returns with the references cleared and no repair done.
                    return;
                }

                foreach (SimDescription worker in workers)
                {
                    CareerManager cm = worker.CareerManager;
                    if (cm == null)
                        continue;

                    // we try and repair the job/school with another career loc
                    Career occupation = cm.OccupationAsCareer;
                    // Also repairs a worker whose location was already null before this call.
                    if (occupation != null && occupation.CareerLoc == null)
                        occupation.RepairLocation();

                    if (cm.School != null && cm.School.CareerLoc == null)
                        cm.School.RepairLocation();
                }
            }
        }

        #endregion
    }
}
