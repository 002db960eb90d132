/*
 * Sends a daycare child home and ends the situation when the trip is done. CreateSituation builds
 * the situation and calls Init, which runs the base setup and then enters the RouteHome state.
 * RouteHome orders the child sim home and passes the parent callbacks for success and failure.
 * Retry re-enters RouteHome only while the child's description is still valid, and Fail ends the
 * situation outright.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
    public class DaycareChildLeaveSituation : DaycareChildTransportSituation
    {
        /// <summary>
        /// Construction and Init are kept together here, so every situation this returns is already
        /// routing its child home.
        /// </summary>
        public static DaycareChildLeaveSituation CreateSituation(Daycare daycare, SimDescription childSimDesc)
        {
            DaycareChildLeaveSituation situation = new DaycareChildLeaveSituation(daycare, childSimDesc);
            situation.Init();

            return situation;
        }

        protected DaycareChildLeaveSituation()
        {
        }

        protected DaycareChildLeaveSituation(Daycare daycare, SimDescription childSimDesc) : base(daycare, childSimDesc)
        {
        }

        protected override void Init()
        {
            base.Init();

            SetState(new RouteHome(this));
        }

        /// <summary>
        /// Greeting and storming off have no effect while a child is being sent home.
        /// </summary>
        public override void OnGreeted()
        {
        }

        public override void OnStormOff()
        {
        }

        protected override void Retry()
        {
            // The stored child id is checked before re-routing, so a child whose description is no
            // longer valid is logged and the situation exits instead.
            if (SimDescription.ValidateSim(mChildSimDescId))
                SetState(new RouteHome(this));
            else
            {
                AddDebugEventLogEntry("invalid child sim");
                Exit();
            }
        }

        protected override void Fail()
        {
            // A failure ends the whole situation rather than trying the route again.
            TerminateSituation();
        }


        private class RouteHome : ChildSituation<DaycareChildLeaveSituation>
        {
            public RouteHome()
            {
            }

            public RouteHome(DaycareChildLeaveSituation parent)
                : base(parent)
            {
            }

            public override void Init(DaycareChildLeaveSituation parent)
            {
                base.Init(parent);
                Sim childSim = Parent.ChildSim;
                // A completed trip calls ExitOnCompleted and a failed one calls OnStateFailed, and
                // the route uses the daycare interaction priority.
                Sim.MakeSimGoHome(childSim, false, Daycare.kDaycareInteractionPriority, Sim.WalkStyle.AutoSelect, null, new Callback(Parent.ExitOnCompleted), new Callback(Parent.OnStateFailed));
            }
        }
    }
}
