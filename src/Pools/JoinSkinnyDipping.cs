/*
 * Lets an adult Sim join another Sim who is skinny dipping, by sending the joiner into the
 * swimmer's pool. PushSkinnyDippingInteraction is the shared step, and AskToJoinSkinnyDipping also
 * calls it with the invited Sim as actor. It builds a GetInPool skinny-dip instance for the given
 * pool and queues it as a continuation. The Definition offers the social only when the target is
 * swimming naked and the actor is not already in that pool.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.InteractionsShared;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Passport;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI.Hud;
using Sims3.Gameplay.CelebritySystem;

namespace Sims3.Gameplay.Pools
{
    internal sealed class JoinSkinnyDipping : SocialInteraction
    {
        public new static readonly InteractionDefinition Singleton = new Definition();

        public static void PushSkinnyDippingInteraction(Sim actor, Pool pool, InteractionPriority priority, bool cancellableByPlayer)
        {
            // The instance takes the caller's priority and cancel setting, so the pool entry
            // behaves like the social that started it.
            InteractionInstance continuation =
                    GetInPool.SkinnyDipSingleton.CreateInstance(pool, actor, priority, true, cancellableByPlayer);
            actor.InteractionQueue.PushAsContinuation(continuation, true);
        }

        protected override bool Run()
        {
            // The target's pool is used; Test requires the target to be swimming.
            SwimmingInPool swimmingInPool = Target.Posture as SwimmingInPool;
            Pool pool = swimmingInPool.ContainerPool as Pool;
            PushSkinnyDippingInteraction(Actor, pool, GetPriority(), CancellableByPlayer);
            return true;
        }

        private sealed class Definition : InteractionDefinition<Sim, Sim, JoinSkinnyDipping>
        {
            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (a == target)
                {
                    return false;
                }
                if (a.SimDescription.TeenOrBelow)
                {
                    return false;
                }
                SwimmingInPool swimmingInPool1 = a.Posture as SwimmingInPool;
                SwimmingInPool swimmingInPool2 = target.Posture as SwimmingInPool;
                // An actor already in the target's pool has nothing to join. An actor on land or
                // in another pool passes.
                if (swimmingInPool1 != null && swimmingInPool2 != null && swimmingInPool2.ContainerPool == swimmingInPool1.ContainerPool)
                {
                    return false;
                }
                // Only a swimmer who is skinny dipping can be joined.
                if (swimmingInPool2 == null || target.CurrentOutfitCategory != OutfitCategories.Naked)
                {
                    return false;
                }
                // In the invitation these traits make the target refuse; here they grey out the
                // option for the actor, with a personality tooltip.
                if (a.HasTrait(TraitNames.NeverNude) || a.HasTrait(TraitNames.Shy))
                {
                    greyedOutTooltipCallback = new GreyedOutTooltipCallback(new GrayedOutTooltipHelper(a.IsFemale, "SimPersonalityOpposed").GetTooltip);
                    return false;
                }
                // This checks the target's outfit, not the actor's.
                if (!Pool.SimOutfitSupportsSkinnyDipping(target, ref greyedOutTooltipCallback))
                {
                    return false;
                }
                return true;
            }
        }
    }
}
