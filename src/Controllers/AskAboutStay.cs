/*
 * Lets a Sim whose household owns a resort ask a guest on that resort about their stay. Test
 * admits only non-household, non-worker targets on a commercial lot that matches both Sims'
 * current lot and an owned resort property. Run picks a random review of the owned property on the
 * target's lot; a rating below 5 makes the reply and animation negative. The reply text comes from
 * a random point of that review, or a just-arrived line when no review exists. After the social
 * plays, the text is shown and liking changes by plus or minus kLTRChange.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Resort;

namespace Sims3.Gameplay.Controllers
{
    public sealed class AskAboutStay : SocialInteractionA
    {
        [TunableComment("LTR Change on success.  Same value will be taken out if failure.")]
        [Tunable]
        private static float kLTRChange=5f;
        /// <summary>
        /// Shared key passed to the definition, the response definition, StartSocial and
        /// FinishSocial.
        /// </summary>
        private static string mActionKey = "Ask About Stay";

        public static readonly InteractionDefinition Singleton = new Definition();

        private sealed class Definition : SocialInteractionA.Definition
        {
            public Definition() : base(mActionKey, new string[0], null, false)
            {
            }

            protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
            {
                SocialInteractionA a = new AskAboutStay();
                a.Init(ref parameters);
                return a;
            }
            protected override bool Test(Sims3.Gameplay.Actors.Sim actor, Sims3.Gameplay.Actors.Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                if (actor.Household == target.Household)
                {
                    return false;
                }
                if (target.LotCurrent.LotType != LotType.Commercial)
                {
                    return false;
                }
                if (ResortManager.IsResortWorker(target))
                {
                    return false;
                }

                // Passes only when some owned property is a resort whose lot id equals both the
                // target's and the actor's current lot.
                foreach (PropertyData data in actor.Household.RealEstateManager.AllProperties)
                {
                    if (data.LotType == CommercialLotSubType.kEP10_Resort && data.LotId == target.LotCurrent.LotId && data.LotId == actor.LotCurrent.LotId)
                    {
                        return true;
                    }
                }
                return false;
                
            }
            /// <summary>
            /// The only path entry is the Friendly commodity's change-tone text.
            /// </summary>
            public override string[] GetPath(bool isFemale)
            {
                return new string[] { CommodityData.Get(CommodityTypes.Friendly).GetChangeToneText() };
            }
        }
        protected override bool Run()
        {
            bool goodRating = true;
            ResortManager.ResortData.ReviewData mData = null;
            // Only the first property on the target's lot is used; its type is not checked here.
            // An empty review list leaves mData null, which selects the just-arrived text.
            foreach (PropertyData data in Actor.Household.RealEstateManager.AllProperties)
            {
                if (data.LotId == Target.LotCurrent.LotId)
                {
                    List<IResortReviewData> reviewList = data.ResortData.GetReviews();
                    if (reviewList.Count <= 0)
                    {
                        break;
                    }
                    mData = RandomUtil.GetRandomObjectFromList(reviewList) as ResortManager.ResortData.ReviewData;
                    break;
                }
            }
            string text = string.Empty;
            if (mData != null)
            {
                // Example: a rating of 4 makes the reply bad and the liking change -5 with the
                // default kLTRChange, while a rating of 5 keeps it good at +5.
                if (mData.Rating < 5)
                {
                    goodRating = false;
                }
                IResortReviewPoint point = RandomUtil.GetRandomObjectFromList<IResortReviewPoint>(mData.ReviewPoints);
                // The localization key is the point's BaseString with its Index appended.
                text = Localization.LocalizeString(Target.IsFemale, point.BaseString + point.Index, new object[0]);
            }
            else
            {
                text = Localization.LocalizeString(Target.IsFemale, "Gameplay/Objects/Resort:JustArrived", new object[0]);
            }
            SocialInteractionB.Definition definition = new SocialInteractionB.Definition(mActionKey, Localization.LocalizeString(Target.IsFemale, "Gameplay/Excel/Socializing/Action:RespondtoQuestion", new object[0]), false);
            // The animation plays only when the social begins; finishing, the notice and the
            // liking change below happen either way.
            if (BeginSocialInteraction(definition, true, false))
            {
                Actor.LookAtManager.DisableLookAts();
                Actor.EnterSocializingPosture(Target);
                Actor.SocialComponent.StartSocializingWith(Target);
                InitiateSocialUI(Actor, Target);
                AcquireStateMachine("social_AskFor");
                SetActor("x", this.Actor);
                SetActor("y", this.Target);
                StartSocial(mActionKey);
                BeginCommodityUpdates();
                EnterState("x", "enter");
                EnterState("y", "enter");
                if (goodRating)
                {
                    AnimateJoinSims("Friendly");
                }
                else
                {
                    AnimateJoinSims("Bad");
                }
                EndCommodityUpdates(true);
            }
            FinishSocial(mActionKey, false);
            Actor.LookAtManager.EnableLookAts();
            // The sign follows the chosen rating, so a good review raises liking and a bad one
            // lowers it by the same amount.
            float usedLTR = kLTRChange;
            if (goodRating == false)
            {
                usedLTR *= -1;
            }
            Actor.ShowTNSIfSelectable(text, StyledNotification.NotificationStyle.kGameMessageNegative, Target.ObjectId, Actor.ObjectId);
            Relationship relationship = Relationship.Get(Actor, Target, true);
            relationship.LTR.UpdateLikingAndShowLikingVFX(usedLTR, Actor, Target);
            return true;
        }
    }
}
