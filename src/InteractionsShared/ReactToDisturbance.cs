using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.InteractionsShared
{
    // What a sim does on hearing a noise: an interaction that handles noise itself is told;
    // a sleeper is woken (a heavy sleeper only when heavySleepersWake) with a rude awakening.
    public static class ReactToDisturbance
    {
        public static void NoiseBroadcastCallback(Sim s, ReactionBroadcaster broadcaster)
        {
            NoiseBroadcastCallback(s, broadcaster.BroadcastingObject, true, Origin.FromNoise, false);
        }

        public static void NoiseBroadcastCallback(Sim s, IGameObject source, bool wakeSleepers, Origin origin, bool heavySleepersWake)
        {
            if (s == null || s.HasBeenDestroyed || s == source)
            {
                return;
            }
            IHaveSpecialReactToNoiseDisturbance special = s.CurrentInteraction as IHaveSpecialReactToNoiseDisturbance;
            if (special != null)
            {
                special.OnReactToDisturbance(origin);
                return;
            }
            if (!s.IsSleeping || !wakeSleepers)
            {
                return;
            }
            if (s.TraitManager.HasElement(TraitNames.HeavySleeper) && !heavySleepersWake)
            {
                return;
            }
            s.AddExitReason(ExitReason.CanceledByScript);
            s.BuffManager.AddElement(BuffNames.RudeAwakening, origin);
        }
    }
}
