/*
 * Second stage of the breathing chain. On addition it sends the kBreathingShallowly event and
 * creates the BreatheFreely motive for the actor. On expiry it escalates to GaspingForAir with the
 * scuba diving origin.
 */
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Autonomy;

namespace Sims3.Gameplay.ActorSystems
{
	public class BuffBreathingShallowly : Buff
	{
      public BuffBreathingShallowly(BuffData info)
         : base(info)
      {
      }

      #region Overrides
      public override void OnTimeout(BuffManager bm, BuffInstance bi, OnTimeoutReasons reason)
      {
         base.OnTimeout(bm, bi, reason);
         // The escalation runs after the base timeout handling.
         bm.AddElement(BuffNames.GaspingForAir, Origin.FromScubaDiving);
      }

      public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
      {
         // The event is sent before base.OnAddition, and the motive is created after it.
         EventTracker.SendEvent(EventTypeId.kBreathingShallowly, bm.Actor);
         base.OnAddition(bm, bi, travelReaddition);
         bm.Actor.Motives.CreateMotive(CommodityKind.BreatheFreely);
      }
      #endregion
   }
}
