/*
 * Turns a sim into a source of the ItsJustSoTragic buff for everyone nearby. While active, the
 * instance owns a ReactionBroadcaster built from the shared tunable parameters. Sims entering its
 * range receive the buff tagged with the clown who caused it. Sims leaving the range lose it only
 * if it came from that clown. RemoveEffects ends the broadcast, which stops further enter and exit
 * callbacks from this instance.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffTragicClown : BuffTransformation
    {
        public BuffTragicClown(Buff.BuffData info)
            : base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceBuffTragicClown(null, this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        #region Buff
        /// <summary>
        /// One broadcaster setting shared by every clown instance. It is read each time an instance
        /// starts broadcasting.
        /// </summary>
        [Tunable, TunableComment("Broadcaster for Sims to get ItsJustSoTragicBuff")]
        private static ReactionBroadcasterParams kReactionBroadcasterParams = new ReactionBroadcasterParams();

        public class BuffInstanceBuffTragicClown : BuffTransformation.BuffTransformationInstance
        {
            /// <summary>
            /// The broadcaster is created in ApplyEffects and ended in RemoveEffects.
            /// </summary>
            public ReactionBroadcaster mItsJustSoTragic;

            public BuffInstanceBuffTragicClown()
            {
            }

            public BuffInstanceBuffTragicClown(CASUtils.SwapReadyCallback outfitReadyCallback, Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(outfitReadyCallback, buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                return new BuffTragicClown.BuffInstanceBuffTragicClown(OutfitReadyCallback, mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            protected override void ApplyEffects(Sim actor, BuffInstance bi)
            {
                var simpleBi = bi as BuffTragicClown.BuffInstanceBuffTragicClown;

                // Every apply builds a new broadcaster and overwrites the stored reference. Enter
                // and exit are both wired, so leaving the range can undo what entering did.
                simpleBi.mItsJustSoTragic = new ReactionBroadcaster(actor, BuffTragicClown.kReactionBroadcasterParams, new ReactionBroadcaster.BroadcastCallback(EnterTragicClownRange), new ReactionBroadcaster.BroadcastCallback(ExitTragicClownRange));

                base.ApplyEffects(actor, bi);
            }

            public override void RemoveEffects(Sim actor, BuffInstance bi)
            {
                var simpleBi = bi as BuffTragicClown.BuffInstanceBuffTragicClown;

                // Ending the broadcast stops the range callbacks. Buffs already given to nearby
                // sims are not removed here.
                simpleBi.mItsJustSoTragic.EndBroadcast();

                base.RemoveEffects(actor, bi);
            }

            public void EnterTragicClownRange(Sim s, ReactionBroadcaster broadcaster)
            {
                // A sim that already has the buff keeps it, along with the clown recorded when it
                // was first given. In overlapping ranges, the first clown met is the one recorded.
                if (s != null && s.BuffManager != null && !s.BuffManager.HasElement(BuffNames.ItsJustSoTragic))
                {
                    s.BuffManager.AddElement(BuffNames.ItsJustSoTragic, Origin.FromTragicClown);
                    var newBuff = s.BuffManager.GetElement(BuffNames.ItsJustSoTragic) as BuffItsJustSoTragic.BuffInstanceItsJustSoTragic;
                    if (newBuff != null)
                    {
                        // ClownSim ends up null when the broadcasting object is not a Sim, and the
                        // exit check treats null as removable.
                        newBuff.ClownSim = broadcaster.BroadcastingObject as Sim;
                    }
                }
            }


            public void ExitTragicClownRange(Sim s, ReactionBroadcaster broadcaster)
            {
                // Exit removes the buff only when it was given by this broadcaster's clown (or by
                // an unknown one), so leaving another clown's range does not clear it.
                if (s != null && s.BuffManager != null && s.BuffManager.HasElement(BuffNames.ItsJustSoTragic))
                {
                    var tragic = s.BuffManager.GetElement(BuffNames.ItsJustSoTragic) as BuffItsJustSoTragic.BuffInstanceItsJustSoTragic;
                    // Example: a sim got the buff from clown A and walks out of clown B's range.
                    // ClownSim is A, not B, so the buff stays. Leaving A's range later removes it.
                    if (tragic == null || tragic.ClownSim == null || tragic.ClownSim == broadcaster.BroadcastingObject as Sim)
                    {
                        s.BuffManager.RemoveElement(BuffNames.ItsJustSoTragic);
                    }
                }
            }
        }
        #endregion
    }
}
