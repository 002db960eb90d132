using Sims3.Gameplay.Abstracts;

namespace Sims3.Gameplay.Visa
{
    // The object placed in a travel world that marks where arriving sims are put.
    public class VisaDestinationPoint : GameObject
    {
    }
}
