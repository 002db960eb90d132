/*
 * Marks a sim as a zombie for as long as the buff is present: OnAddition sets the description flag
 * and OnRemoval clears it. Each instance also registers for moon-rise events while its effects are
 * applied. When a moon rise reports a new moon, the instance removes the buff from its sim, which
 * clears the zombie flag again. The listener is unregistered in RemoveEffects and again in
 * Dispose.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Controllers;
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
    public class BuffPermaZombie : BuffTransformation
    {
        public BuffPermaZombie(Buff.BuffData info) : base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstancePermaZombie(null, this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        /// <summary>
        /// The flag is set before the base addition runs, so base logic already sees the sim as a
        /// zombie.
        /// </summary>
        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            bm.Actor.SimDescription.IsZombie = true;

            base.OnAddition(bm, bi, travelReaddition);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            // The flag is cleared whatever set it, so a sim that also has the plain Zombie buff
            // loses the flag here too.
            bm.Actor.SimDescription.IsZombie = false;

            base.OnRemoval(bm, bi);
        }

        #region Buff
        public class BuffInstancePermaZombie : BuffTransformation.BuffTransformationInstance
        {
            /// <summary>
            /// Null means no moon-rise listener is currently registered for this instance.
            /// </summary>
            public EventListener mListener;

            public BuffInstancePermaZombie()
            {
            }

            public BuffInstancePermaZombie(CASUtils.SwapReadyCallback outfitReadyCallback, Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(outfitReadyCallback, buff, buffGuid, effectValue, timeoutCount)
            {
            }

            public override BuffInstance Clone()
            {
                return new BuffInstancePermaZombie(OutfitReadyCallback, mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            public override void Dispose(BuffManager bm)
            {
                // RemoveMoonListener does nothing when the listener is already null, so calling it
                // here after RemoveEffects is harmless.
                RemoveMoonListener();

                base.Dispose(bm);
            }

            protected override void ApplyEffects(Sim actor, BuffInstance bi)
            {
                var simpleBi = bi as BuffInstancePermaZombie;
                simpleBi.AddMoonListener();

                base.ApplyEffects(actor, bi);
            }

            public override void RemoveEffects(Sim actor, BuffInstance bi)
            {
                var simpleBi = bi as BuffInstancePermaZombie;
                simpleBi.RemoveMoonListener();

                base.RemoveEffects(actor, bi);
            }

            public void AddMoonListener()
            {
                // The null check stops a repeated apply from registering a second listener.
                if (mListener == null)
                {
                    mListener = EventTracker.AddListener(EventTypeId.kMoonRise, new ProcessEventDelegate(OnMoonRiseEvent));
                }
            }

            public void RemoveMoonListener()
            {
                if (mListener != null)
                {
                    EventTracker.RemoveListener(mListener);
                    mListener = null;
                }
            }
            private ListenerAction OnMoonRiseEvent(Event e)
            {
                // Nothing happens if the sim is not instantiated or the event is not a lunar-cycle
                // event. For example, a full-moon rise leaves the buff in place, and a new-moon
                // rise removes it.
                var sim = TargetSim.CreatedSim;
                var moon = e as LunarCycleEvent;
                if(sim != null && moon != null && moon.mLunarPhase == LunarCycleManager.LunarPhase.kNewMoon)
                {
                    sim.BuffManager.RemoveElement(BuffNames.PermaZombie);
                }
                // Keep leaves the listener registered. Unregistering is done only through
                // RemoveMoonListener.
                return ListenerAction.Keep;
            }


        }
        #endregion
    }
}
