/*
 * Puts a Sim into servitude and takes it out again. On addition the buff attaches a head effect
 * kept on its BuffInstanceServitude and marks the Sim's visit as greeted, dropping two checks when
 * a visit situation has the Sim as a guest. It then creates the BeRepairman and BeMaid motives and
 * disables six basic motives. Removal disposes the effect, reverses the motive changes, runs the
 * base removal and sends the Sim home. Both hooks cast bi to BuffInstanceServitude and use it
 * directly, so they depend on CreateBuffInstance supplying that type.
 */
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Situations;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffServitude : Buff
    {
        public BuffServitude(BuffData info)
            : base(info)
        {
        }

        public override BuffInstance CreateBuffInstance()
        {
            // This subclass gives OnAddition and OnRemoval a place to keep the effect between the
            // two calls.
            return new BuffInstanceServitude(this, base.BuffGuid, base.EffectValue, base.TimeoutSimMinutes);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            Sim actor = bm.Actor;
            BuffInstanceServitude buffInstanceServitude = bi as BuffInstanceServitude;
            // Stored on the instance so that OnRemoval can find and dispose the same effect.
            buffInstanceServitude.ServitudeVfx = VisualEffect.Create("ep8AlienMesmerizeFx");
            buffInstanceServitude.ServitudeVfx.ParentTo(actor, Sim.FXJoints.Head);
            buffInstanceServitude.ServitudeVfx.Start();
            VisitSituation.SetVisitToGreeted(actor);
            // The checks are only removed when the Sim is found as a guest in a visit situation.
            VisitSituation visitSituation = VisitSituation.FindVisitSituationInvolvingGuest(actor);
            if (visitSituation != null)
            {
                visitSituation.RemoveCheck(actor, CheckType.InappropriateForVisitor);
                visitSituation.RemoveCheck(actor, CheckType.SelfRegarding);
            }
            Motives motives = actor.Motives;
            motives.CreateMotive(CommodityKind.BeRepairman);
            motives.CreateMotive(CommodityKind.BeMaid);
            // A vampire that has a VampireThirst motive gets that motive disabled instead of
            // Hunger; every other Sim has Hunger disabled.
            CommodityKind nonSocialNonPositiveCommodityKind = (actor.SimDescription.IsVampire && actor.Motives.HasMotive(CommodityKind.VampireThirst)) ? CommodityKind.VampireThirst : CommodityKind.Hunger;
            motives.DisableMotive(nonSocialNonPositiveCommodityKind);
            motives.DisableMotive(CommodityKind.Social);
            motives.DisableMotive(CommodityKind.Hygiene);
            motives.DisableMotive(CommodityKind.Fun);
            motives.DisableMotive(CommodityKind.Energy);
            motives.DisableMotive(CommodityKind.Bladder);
            base.OnAddition(bm, bi, travelReaddition);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            Sim actor = bm.Actor;
            BuffInstanceServitude buffInstanceServitude = bi as BuffInstanceServitude;
            // Only the effect is disposed here; the field keeps its reference.
            if (buffInstanceServitude.ServitudeVfx != null)
            {
                buffInstanceServitude.ServitudeVfx.Dispose();
            }
            Motives motives = actor.Motives;
            motives.RemoveMotive(CommodityKind.BeRepairman);
            motives.RemoveMotive(CommodityKind.BeMaid);
            // Repeats the test from OnAddition, so that while the Sim's vampire state is
            // unchanged, the motive disabled there is the one enabled here.
            CommodityKind nonSocialNonPositiveCommodityKind = (actor.SimDescription.IsVampire && actor.Motives.HasMotive(CommodityKind.VampireThirst)) ? CommodityKind.VampireThirst : CommodityKind.Hunger;
            motives.EnableMotive(nonSocialNonPositiveCommodityKind);
            motives.EnableMotive(CommodityKind.Social);
            motives.EnableMotive(CommodityKind.Hygiene);
            motives.EnableMotive(CommodityKind.Fun);
            motives.EnableMotive(CommodityKind.Energy);
            motives.EnableMotive(CommodityKind.Bladder);
            base.OnRemoval(bm, bi);
            // The Sim is sent home last, after its motives are enabled and the base removal has
            // run.
            Sim.MakeSimGoHome(actor, false);
        }
    }

    public class BuffInstanceServitude : BuffInstance
    {
        /// <summary>
        /// Set in BuffServitude.OnAddition and disposed in its OnRemoval. It is null until the buff
        /// is added.
        /// </summary>
        public VisualEffect ServitudeVfx;

        public BuffInstanceServitude()
        {
        }

        public BuffInstanceServitude(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
            : base(buff, buffGuid, effectValue, timeoutCount)
        {
        }

        public override BuffInstance Clone()
        {
            // Copies only the base fields, so the clone holds no effect.
            return new BuffInstanceServitude(base.mBuff, base.mBuffGuid, base.mEffectValue, base.mTimeoutCount);
        }
    }
}
