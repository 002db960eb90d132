/*
 * Persistable check on whether two Sims may socialize, paired with the greyed-out tooltip text for
 * the same pair.
 */
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Socializing
{
    [Persistable]
    public interface IPreventSocialization
    {
        bool SocializationAllowed(Sim simA, Sim simB);

        string GreyedOutTooltipText(Sim simA, Sim simB);
    }
}
