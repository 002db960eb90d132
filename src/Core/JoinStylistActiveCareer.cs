/*
 * Lets a sim join a lot-based active career. The base class first sends the actor to the target
 * lot. Once the actor is there, it hands off to an on-duty NPC through a social interaction when
 * one exists. Otherwise it checks that the career is available and offers it directly, with saving
 * disabled for the duration of the offer. JoinStylistActiveCareer supplies the Stylist occupation
 * and the salon's on-duty stylist. Its Definition offers the interaction only on salon lots, to
 * sims who are not already stylists, while the stylist career is available.
 */
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Interactions;
using static Sims3.Gameplay.Skills.Styling;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Core
{
    /// <summary>
    /// Subclasses override OccupationName and GetNpc. With the defaults (Undefined and no NPC), Run
    /// goes straight to offering OccupationNames.Undefined.
    /// </summary>
    public class JoinLotBasedActiveCareer : Interaction<Sim, Lot>
    {
        public virtual OccupationNames OccupationName => OccupationNames.Undefined;

        public virtual Sim GetNpc()
        {
            return null;
        }

        protected override bool Run()
        {
            if (Actor.LotCurrent != Target)
            {
                // The visit runs synchronously inside this interaction. If it fails, the whole
                // join fails.
                var visitLot = VisitCommunityLot.Singleton.CreateInstance(Target, Actor, GetPriority(), Autonomous, CancellableByPlayer);
                if (!visitLot.RunInteraction())
                {
                    return false;
                }
            }

            // Routing to the lot can take a while, so a cancellation or exit request during the
            // trip stops the join here.
            if (Actor.HasExitReason())
            {
                return false;
            }

            // The NPC handoff is tried only when the actor really is on the target lot. Otherwise
            // control falls through to the direct offer.
            if (Actor.LotCurrent == Target)
            {
                var npcStylist = GetNpc();
                if (null != npcStylist)
                {
                    var interactionInstance = StylistRole.JoinActiveCareerStylistSocial.Singleton.CreateInstance(npcStylist, Actor, GetPriority(), Autonomous, CancellableByPlayer);
                    // If the social cannot be queued, the code does not give up; it falls through
                    // to the direct offer below.
                    if (Actor.InteractionQueue.PushAsContinuation(interactionInstance, true))
                    {
                        return true;
                    }
                }
            }

            // Only Firefighter and Stylist have an availability check. Any other occupation goes
            // straight to the offer.
            switch (OccupationName)
            {
                case OccupationNames.Firefighter:
                    if (!ActiveCareer.ActiveCareers.ActiveFireFighter.IsFireFighterActiveCareerAvailable())
                    {
                        return false;
                    }

                    break;
                case OccupationNames.Stylist:
                    if (!ActiveCareer.ActiveCareers.Stylist.IsStylistActiveCareerAvailable())
                    {
                        return false;
                    }

                    break;
            }

            // Saving stays disabled while the offer runs. EnableSave is passed the same owner,
            // this, so the pair must stay matched.
            Gameflow.Singleton.DisableSave(this, "Ui/Caption/Global:SaveDisabled");

            bool offered = ActiveCareer.ActiveCareer.OfferActiveCareer(Actor, OccupationName);

            Gameflow.Singleton.EnableSave(this);

            return offered;
        }
    }

    public sealed class JoinStylistActiveCareer : JoinLotBasedActiveCareer
    {
        public static readonly ulong kIconNameHash = ResourceUtils.HashString64("w_stylist_career_large");

        public static readonly InteractionDefinition Singleton = new Definition();

        public override ThumbnailKey GetIconKey()
        {
            return new ThumbnailKey(new ResourceKey(kIconNameHash, 0x2F7D0004,
                ResourceUtils.ProductVersionToGroupId(ProductVersion.BaseGame)), ThumbnailSize.Medium);
        }

        public override OccupationNames OccupationName => OccupationNames.Stylist;

        public override Sim GetNpc()
        {
            // A null result, meaning no on-duty stylist on the lot, makes Run skip the social and
            // offer the career directly.
            return StylistRole.GetOnDutyNpcStylistOnLot(Target);
        }

        private sealed class Definition : InteractionDefinition<Sim, Lot, JoinStylistActiveCareer>
        {
            protected override string GetInteractionName(Sim actor, Lot target,
                InteractionObjectPair iop)
            {
                return Localization.LocalizeString("Gameplay/Excel/Socializing/Action:JoinStylistActiveCareer");
            }

            protected override bool Test(Sim actor, Lot target, bool isAutonomous,
                ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Only salon commercial lots qualify.
                if (target.CommercialLotSubType != CommercialLotSubType.kEP2_Salon)
                {
                    return false;
                }

                // Sims already in the Stylist occupation are excluded.
                if (actor.Occupation is Stylist)
                {
                    return false;
                }

                return ActiveCareer.ActiveCareers.Stylist.IsStylistActiveCareerAvailable();
            }
        }
    }
}
