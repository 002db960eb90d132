/*
 * Declares a podium contract that tracks protest use, set from an ImprovedProtestSituationType,
 * picks a random lecture interaction, and can be flagged to self-destroy.
 */
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface IPodium : IGameObject, IScriptObject
    {
        bool IsInUseAtProtest
        {
            get;
        }

        void SetInUseAtProtest(ImprovedProtestSituationType setTo);

        InteractionDefinition GetRandomLectureInteraction();

        void SetToSelfDestroy();
    }
}
