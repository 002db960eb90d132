/*
 * Names the pools pets are drawn from, with None as 0 and three alias names.
 */
namespace Sims3.Gameplay.PetSystems
{
    public enum PetPoolType : byte
    {
        None = 0,
        AdoptCat,
        AdoptDog,
        AdoptHorse,
        BuySellHorse,
        StrayCat,
        StrayDog,
        Stallion,
        Unicorn,
        WildHorse,
        NPCDeer,
        NPCRaccoon,
        Raccoon = NPCRaccoon,
        Unicorns = Unicorn,
        Wild = WildHorse,
        /// <summary>
        /// Needs the explicit 12: left implicit, it would follow Wild (9) and become 10, colliding
        /// with NPCDeer.
        /// </summary>
        TeenAndBelowHorses = 12
    }
}
