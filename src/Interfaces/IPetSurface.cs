/*
 * Declares a contract for surfaces that pets jump onto, extending ISmashableObjectWhileBurning.
 * Entry routing returns, through out parameters, the surface data, the routing slot and a sit
 * context, whose types match the later post-reserve check and the enter-and-jump-up call. That
 * call runs on a state machine acquired for the Sim, and jumping off exits it.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface IPetSurface : ISmashableObjectWhileBurning
    {
        PartComponent PartComponent
        {
            get;
        }

        bool BeingUsed
        {
            get;
        }

        bool RouteToForEntry(Sim s, Slot preferredSlot, out PetSurfaceData partToUse, out Slot routingSlot, out object sitContext);

        bool PostReserveRouteToForEntry(Sim s, PetSurfaceData surfaceData);

        StateMachineClient StateMachineAcquireAndInit(Sim s);

        bool StateMachineEnterAndJumpUp(Sim sim, StateMachineClient smc, PetSurfacePosture sitPosture, Slot routingSlot, object sitContext, bool mirrored);

        bool StateMachineJumpOffAndExit(Sim sim, StateMachineClient smc);
    }
}
