/*
 * Hands the Sim off to a magician solo trick. When run, it builds a MagicianSoloTricks instance
 * for a randomly chosen trick and queues it as a continuation of this interaction. The nested
 * Definition's Test always returns true, so it never blocks the interaction.
 */
using static Sims3.Gameplay.ActiveCareer.ActiveCareers.MagicianCareer;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Services;

public class DoTrick : Interaction<Sim, IGameObject>
{
    protected override bool Run()
    {
        // The trick comes from casting RandomUtil.GetInt(5) to PerformanceTricks, and the
        // interaction pair targets the Actor itself.
        var pair = new InteractionObjectPair(new MagicianSoloTricks.Definition((PerformanceTricks)RandomUtil.GetInt(5)), Actor);
        var parameters = new InteractionInstanceParameters(pair, Actor, PerformerBase.InteractionPriority, false, false);
        // The result is whether the push succeeded, and the trick runs at the priority shared by
        // all performers in PerformerBase.
        return Actor.InteractionQueue.PushAsContinuation(MagicianSoloTricks.Singleton.CreateInstanceFromParameters(ref parameters), true);
    }

    public static readonly InteractionDefinition Singleton = new Definition();

    [DoesntRequireTuning]
    private class Definition : InteractionDefinition<Sim, IGameObject, DoTrick>
    {
        protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction)
        {
            return "NeverShown: DoTrick";
        }

        protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return true;
        }
    }
}
