/*
 * Puts a teen into a mood swing: while the buff is on, the Sim has the HavingMoodSwing motive and
 * a reduced social effectiveness entry. Removal undoes both, shows a notification if the Sim is
 * selectable, and cancels the mood-swing dreams. The add and remove steps must therefore stay
 * paired.
 */
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.ActorSystems.Children;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffTeenMoodSwing : Buff
    {
        public BuffTeenMoodSwing(BuffData info)
            : base(info)
        {
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            Sim actor = bm.Actor;
            // With no actor, only the base addition runs.
            if (actor != null)
            {
                Motives motives = actor.Motives;
                if (motives != null)
                {
                    actor.Motives.CreateMotive(CommodityKind.HavingMoodSwing);
                }

                SocialComponent social = actor.SocialComponent;
                if (social != null)
                {
                    // Uses the same effectiveness key that OnRemoval passes to
                    // RemoveReducedEffectiveness, so changing one requires changing the other.
                    social.AddReducedEffectiveness(SocialManager.SocialEffectiveness.TeenMoodSwingReducedEffectiveness);
                }
            }
            base.OnAddition(bm, bi, travelReaddition);
        }

        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            Sim actor = bm.Actor;
            if (actor != null)
            {
                Motives motives = actor.Motives;
                if (motives != null)
                {
                    actor.Motives.RemoveMotive(CommodityKind.HavingMoodSwing);
                }

                // The actor is passed twice as localization parameters, and the message appears
                // only if the Sim is selectable.
                actor.ShowTNSIfSelectable(Localization.LocalizeGenderString("Gameplay/ChildAndTeenUpdates/TeenMoodSwings:RemovedMoodSwing", new object[] { actor, actor }), StyledNotification.NotificationStyle.kSystemMessage);

                DreamsAndPromises.DreamsAndPromisesManager dapManager = actor.DreamsAndPromisesManager;
                if (dapManager != null)
                {
                    // Runs after the notification and before the social penalty is lifted.
                    dapManager.CancelTeenMoodSwingDreams(true);
                }

                SocialComponent social = actor.SocialComponent;
                if (social != null)
                {
                    social.RemoveReducedEffectiveness(SocialManager.SocialEffectiveness.TeenMoodSwingReducedEffectiveness);
                }
            }

            // The base removal runs last, after all mood-swing state has been cleared.
            base.OnRemoval(bm, bi);
        }
    }
}
