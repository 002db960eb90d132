/*
 * Holds tuning for one disgraceful celebrity action: a chance, a TNS notification id and the
 * origin to record for the disgrace. The constructor fills all three fields, and the class is
 * marked not persistable.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.SimIFace;

namespace Sims3.Gameplay.CelebritySystem
{
    [Persistable(false)]
    internal class CelebrityDisgracefulActionStaticData
    {
        public float Chance;
        public TNSNames TnsId;
        public Origin DisgracedOrigin;

        public CelebrityDisgracefulActionStaticData(float chance, TNSNames tnsId, Origin disgracedOrigin)
        {
            Chance = chance;
            TnsId = tnsId;
            DisgracedOrigin = disgracedOrigin;
        }
    }
}
