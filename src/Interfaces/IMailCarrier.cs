/*
 * Declares a mail-carrier service contract holding a settable reference to a dog-chasing Sim.
 */
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.Interfaces
{
    public interface IMailCarrier : IService
    {
        Sim DogChaser
        {
            get;
            set;
        }
    }
}
