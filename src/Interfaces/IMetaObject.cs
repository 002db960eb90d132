/*
 * Declares a meta-autonomy venue contract that exposes meta ads as an untyped ArrayList and recent
 * venue counts read by index, and checks commodities. It scores how much it wants a Sim to come
 * for a given hours value, refreshes a once-a-day random chance and its venue count, and reports
 * hot-spot status.
 */
using System.Collections;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface IMetaObject : IGameObject, IScriptObject
    {
        ArrayList MetaAds
        {
            get;
        }

        int NumRecentVenueCounts
        {
            get;
        }

        bool SatisfiesCommodity(CommodityKind c);

        float HowMuchItWantsSimToCome(Sim sim, float hours24);

        MetaAutonomyVenueType GetMetaAutonomyVenueType();

        void SetRandomChanceThatChangesOnceADay();

        void UpdateVenueCount();

        string MetaObjectString();

        Autonomy.Autonomy.VenueCount GetVenueCount(int i);

        bool IsActorHereOrComingHere(Sim sim);

        HotSpotStatus GetHotSpotStatus();
    }
}
