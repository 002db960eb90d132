/*
 * Abstract base for child transport situations at a daycare; both constructors only forward to
 * DaycareTransportSituation and add no state.
 */
using Sims3.Gameplay.CAS;

namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
    public abstract class DaycareChildTransportSituation : DaycareTransportSituation
    {
        protected DaycareChildTransportSituation()
        {
        }

        protected DaycareChildTransportSituation(Daycare daycare, SimDescription childSimDesc)
            : base(daycare, childSimDesc)
        {
        }
    }
}
