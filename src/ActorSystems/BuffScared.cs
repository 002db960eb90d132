/*
 * Defines the Scared buff, with an instance type that can hold the object that caused the fright.
 * A Sim with Someone To Watch Over Me is spared while another Sim on the same lot has Promise To
 * Protect. Each addition plays a surprise reaction.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;


namespace Sims3.Gameplay.ActorSystems
{
    public class BuffScared : Sims3.Gameplay.ActorSystems.Buff
    {
        public class BuffInstanceScared : BuffInstance
        {
            /// <summary>
            /// Set by callers and not copied by Clone.
            /// </summary>
            public GameObject ScaryObject;

            public BuffInstanceScared()
            {
            }

            public BuffInstanceScared(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) : base(buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                return new BuffInstanceScared(base.mBuff, base.mBuffGuid, base.mEffectValue, base.mTimeoutCount);
            }

            /// <summary>
            /// Adds nothing to the base disposal.
            /// </summary>
            public override void Dispose(BuffManager bm)
            {
                base.Dispose(bm);
            }
        }

        public BuffScared(Buff.BuffData info) : base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceScared(this, base.BuffGuid, base.EffectValue, base.TimeoutSimMinutes);
        }

        public override bool ShouldAdd(BuffManager bm, MoodAxis axisEffected, int moodValue)
        {
            // Protection applies only when the Sim has SomeoneToWatchOverMe; then any other Sim on
            // the actor's current lot who has PromiseToProtect blocks the buff.
            if (bm.HasElement(BuffNames.SomeoneToWatchOverMe))
            {
                Sim actor = bm.Actor;
                var sims = actor.LotCurrent.GetSims();
                foreach (Sim sim in sims)
                {
                    if ((sim != actor) && sim.BuffManager.HasElement(BuffNames.PromiseToProtect))
                    {
                        return false;
                    }
                }
            }
            // In every other case the buff is allowed, without asking base.ShouldAdd.
            return true;
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            bm.Actor.PlayReaction(ReactionTypes.Surprise, ReactionSpeed.AfterInteraction);
            base.OnAddition(bm, bi, travelReaddition);
        }
    }
}
