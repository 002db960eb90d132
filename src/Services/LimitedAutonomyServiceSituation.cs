/*
 * Keeps a service worker from acting on its own or being drawn into socials while the visit runs.
 * The constructors that take a worker switch both off at once, and CleanUp switches them back on
 * after the base cleanup. A flag pairs each increment of the worker's counter with exactly one
 * decrement.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Services
{
    public abstract class LimitedAutonomyServiceSituation : ServiceSituation
    {
        /// <summary>
        /// Guards against stacking: a repeated disable or enable leaves the worker's counter
        /// unchanged.
        /// </summary>
        protected bool mbAutonomyDisabled = false;

        /// <summary>
        /// Disables nothing, unlike the other constructors.
        /// </summary>
        public LimitedAutonomyServiceSituation()
            : base()
        {
        }

        public LimitedAutonomyServiceSituation(Service service, Lot lot, Sim worker, int cost)
            : this(service, lot, worker, cost, false)
        {
        }

        public LimitedAutonomyServiceSituation(Service service, Lot lot, Sim worker, int cost, bool bImmediate)
            : base(service, lot, worker, cost, bImmediate)
        {
            DisableAutonomyAndSocialization();
        }

        protected override void CleanUp()
        {
            base.CleanUp();
            // If nothing was disabled, the flag check makes this do nothing.
            EnableAutonomyAndSocialization();
        }

        protected void DisableAutonomyAndSocialization()
        {
            if ((Worker != null) && (Worker.Autonomy != null) && !mbAutonomyDisabled)
            {
                Worker.Autonomy.IncrementAutonomyDisabled();
                Worker.DisableSocialsOnSim();
                mbAutonomyDisabled = true;
            }
        }

        protected void EnableAutonomyAndSocialization()
        {
            if ((Worker != null) && (Worker.Autonomy != null) && (mbAutonomyDisabled))
            {
                Worker.Autonomy.DecrementAutonomyDisabled();
                Worker.EnableSocialsOnSim();
                mbAutonomyDisabled = false;
            }
        }
    }
}
