/*
 * Implements the Someone To Watch Over Me buff, which clears five fear-related buffs from a Sim
 * when it is added. When the buff is removed with mRemovedFromInteraction set, it tells the player
 * that the promise was broken. The instance stores the owner and that flag. Addition resets the
 * flag to false, so the notice appears only if the flag is raised to true some time after
 * addition.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.UI;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffSomeoneToWatchOverMe : Sims3.Gameplay.ActorSystems.Buff
    {
        // -- fairy specific code for someone to watch over me buff
        public class BuffInstanceSomeoneToWatchOverMe : BuffInstance
        {
            public Sim mOwner;
            /// <summary>
            /// Only a true value at removal brings up the broken-promise notice; the buff methods
            /// here only ever set it to false.
            /// </summary>
            public bool mRemovedFromInteraction = false;

            public BuffInstanceSomeoneToWatchOverMe() : base () {}
            public BuffInstanceSomeoneToWatchOverMe(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount) : base(buff, buffGuid, effectValue, timeoutCount) {}

            public override BuffInstance Clone()
            {
                return new BuffInstanceSomeoneToWatchOverMe(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }
            
            public override void Dispose(BuffManager bm)
            {
                base.Dispose(bm);
            }
        }

        public BuffSomeoneToWatchOverMe(Buff.BuffData info) : base(info) {}

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceSomeoneToWatchOverMe(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            BuffInstanceSomeoneToWatchOverMe stwombi = bi as BuffInstanceSomeoneToWatchOverMe;
            stwombi.mOwner = bm.Actor;
            // Reset at each addition, so a value left over from an earlier application cannot
            // trigger the notice.
            stwombi.mRemovedFromInteraction = false;

            // Clears Hunted, Scared, Horrified, Terrified and Monsters Under The Bed once, at
            // addition; any of them gained later stay.
            bm.Actor.BuffManager.RemoveElement(BuffNames.Hunted);
            bm.Actor.BuffManager.RemoveElement(BuffNames.Scared);
            bm.Actor.BuffManager.RemoveElement(BuffNames.Horrified);
            bm.Actor.BuffManager.RemoveElement(BuffNames.Terrified);
            bm.Actor.BuffManager.RemoveElement(BuffNames.MonstersUnderTheBed);

            base.OnAddition(bm, bi, travelReaddition);
        }
        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            BuffInstanceSomeoneToWatchOverMe stwombi = bi as BuffInstanceSomeoneToWatchOverMe;

            stwombi.mOwner = null;
            stwombi.Dispose(bm);

            // The message is localized with the Sim's gender and the Sim itself as its token, and
            // ShowTNSIfSelectable shows it only for a selectable Sim.
            if (stwombi.mRemovedFromInteraction)
            {
                string broken = Localization.LocalizeString(bm.Actor.IsFemale, "SimInteractions/CallForProtector/TNS:BrokenPromise", new object[] { bm.Actor });
                bm.Actor.ShowTNSIfSelectable(broken, StyledNotification.NotificationStyle.kGameMessageNegative);
            }

            base.OnRemoval(bm, bi);
        }
    }
}
