using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Situations
{
    /// <summary>
    /// Explicit values, so reordering the members does not change the stored numbers.
    /// </summary>
    public enum AutographType
    {
        Individual = 0,
        ForAutographSession = 1,
        // Signing for one Sim, as the career level checks name it.
        GiveAutograph = Individual,
        Sign = Individual,
        Normal = Individual,
        // Signing inside an autograph session.
        Exclusive = ForAutographSession
    }
}
