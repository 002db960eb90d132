/*
 * Lets a swimming Sim invite another adult Sim, who is not already in the same pool, to skinny dip
 * in the inviter's pool. The nested Definition decides when the social is offered. Run then either
 * refuses the invitation, or sends the target into the pool through
 * JoinSkinnyDipping.PushSkinnyDippingInteraction. A target with the NeverNude or Shy trait always
 * refuses, and the inviter learns which of those traits caused the refusal.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace.CAS;
using static Sims3.UI.StyledNotification;
using Sims3.Gameplay.ActorSystems;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Pools
{
    internal sealed class AskToJoinSkinnyDipping : SocialInteraction
    {
        public new static readonly InteractionDefinition Singleton = new Definition();

        protected override bool Run()
        {
            // Either trait alone is enough to refuse; no relationship or mood check is made.
            if (Target.HasTrait(TraitNames.NeverNude) || Target.HasTrait(TraitNames.Shy))
            {
                string msg = Localization.LocalizeString("Gameplay/Actors/Sim/AskToJoinSkinnyDipping:RejectResponse");
                Actor.ShowTNSIfSelectable(msg, NotificationStyle.kGameMessageNegative, Target.ObjectId, Actor.ObjectId);

                Relationship relationship = Relationship.Get(Actor, Target, true);
                // The information is held on the actor's relationship with the target, so the
                // inviter is the one who learns. The two checks are separate, so a Sim with both
                // traits reveals both.
                InformationLearnedAboutSim informationLearnedAboutSim = relationship.InformationAbout(Target);
                if (Target.HasTrait(TraitNames.NeverNude))
                {
                    informationLearnedAboutSim.LearnTrait(TraitNames.NeverNude, Actor.SimDescription, Target.SimDescription);
                }
                if (Target.HasTrait(TraitNames.Shy))
                {
                    informationLearnedAboutSim.LearnTrait(TraitNames.Shy, Actor.SimDescription, Target.SimDescription);
                }
            }
            else
            {
                // The pool comes from the actor's posture, so the target joins the inviter's pool;
                // Test offers this only while the actor is swimming.
                SwimmingInPool swimmingInPool = Actor.Posture as SwimmingInPool;
                Pool pool = swimmingInPool.ContainerPool as Pool;
                // The target's pool entry keeps this social's priority and player-cancel setting.
                JoinSkinnyDipping.PushSkinnyDippingInteraction(Target, pool, GetPriority(), CancellableByPlayer);
            }
            return true;
        }

        private sealed class Definition : InteractionDefinition<Sim, Sim, AskToJoinSkinnyDipping>
        {
            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (a == target)
                {
                    return false;
                }
                if (target.SimDescription.TeenOrBelow)
                {
                    return false;
                }
                if (!CelebrityManager.CanSocialize(a, target))
                {
                    return false;
                }
                if (target.SimDescription.IsVisuallyPregnant)
                {
                    greyedOutTooltipCallback = CreateTooltipCallback(Localization.LocalizeString(target.IsFemale, "Gameplay/Actors/Sim:PregnantFailure", new object[0]));
                    return false;
                }

                // The actor must be swimming. The target may be on land or in another pool, but
                // not already in the actor's pool.
                SwimmingInPool swimmingInPool1 = a.Posture as SwimmingInPool;
                SwimmingInPool swimmingInPool2 = target.Posture as SwimmingInPool;
                if (swimmingInPool1 == null)
                {
                    return false;
                }
                if (swimmingInPool2 != null && swimmingInPool2.ContainerPool == swimmingInPool1.ContainerPool)
                {
                    return false;
                }
                // The outfit check may set its own greyed-out tooltip through the same reference.
                if (!Pool.SimOutfitSupportsSkinnyDipping(target, ref greyedOutTooltipCallback))
                {
                    return false;
                }
                return true;
            }
        }
    }
}
