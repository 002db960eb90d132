/*
 * Declares a digital-portfolio contract tied to a settable PortfolioActiveCareer that reports
 * percent complete and whether it holds a photograph of a job. Its turn-on, turn-off and
 * next-photo methods take state-machine event-handler arguments.
 */
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Careers;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface IPortfolioDigital : IGameObject, IScriptObject
    {
        PortfolioActiveCareer PortfolioCareer
        {
            get;
            set;
        }

        int GetPercentComplete();

        bool HasPhotographOfJob(JobId job);

        void TurnOn(StateMachineClient sender, IEvent evt);

        void TurnOff(StateMachineClient sender, IEvent evt);

        void NextPhoto(StateMachineClient sender, IEvent evt);
    }
}
