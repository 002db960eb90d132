/*
 * Runs a social in which a sim in an academic career urges another sim to attend class, or to take
 * a test when one is coming up. Run builds a two-person social jig and starts a linked reaction
 * interaction on the target. It plays the "AskSimToTakeTests" state machine, whose script events
 * 0x65, 0x66 and 0x67 show three thought balloons over the actor, then branches on the tone the
 * social produced. Only a Friendly outcome counts as success. That outcome adds a buff to the
 * actor holding a snapshot of the target's academic performance and the actor's liking, and the
 * buff also keeps Definition.Test from offering the social again.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Actors;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Academics
{
    public class AskSimToAttendClass : SocialInteraction
    {
        /// <summary>
        /// Shared definition used to offer this social on a target sim.
        /// </summary>
        public static readonly Definition Singleton = new Definition();

        // Methods
        public override void Cleanup()
        {
            // The jig is created in Run. It is destroyed and nulled before base.Cleanup, so a
            // second Cleanup call skips it.
            if (this.SocialJig != null)
            {
                this.SocialJig.Destroy();
                this.SocialJig = null;
            }
            base.Cleanup();
        }

        protected override bool Run()
        {
            // Bails out before any jig or linked interaction exists.
            if (!base.SafeToSync())
            {
                return false;
            }
            // Becomes true only in the Friendly branch. It feeds both EndCommodityUpdates and the
            // return value.
            bool flag = false;
            // Built out of the world before the linked interaction begins. Cleanup is where it
            // gets destroyed.
            this.SocialJig = GlobalFunctions.CreateObjectOutOfWorld("SocialJigTwoPerson") as SocialJigTwoPerson;
            // The target's reaction name defaults to being asked to attend class. It switches to
            // the test wording when the actor's academic career reports a test coming up, and is
            // localized for the target's gender.
            string localizationKey = "Gameplay/Excel/Socializing/Action:BeAskedToAttendClass";
            if (this.Actor.OccupationAsAcademicCareer.IsTestComingUp())
            {
                localizationKey = "Gameplay/Excel/Socializing/Action:BeAskedToTakeTest";
            }
            // If the target side cannot be started, Run returns false and leaves the jig for
            // Cleanup.
            if (!base.BeginSocialInteraction(new SocialInteractionB.Definition(null,
                Localization.LocalizeString(this.Target.IsFemale, localizationKey, new object[0]),
                false), true, false))
            {
                return false;
            }
            // Social start, standard entry and commodity updates all happen before the state
            // machine is entered with actor as "x" and target as "y".
            base.StartSocial("Ask Sim To Attend Class");
            base.StandardEntry();
            base.BeginCommodityUpdates();
            base.EnterStateMachine("AskSimToTakeTests", "Enter", new string[] { "x", "y" });
            // The one-shot handlers are registered before AnimateJoinSims plays, so the balloon
            // events raised during that animation reach them.
            base.AddOneShotScriptEventHandler(0x65, new SacsEventHandler(this.ShowBalloonOne));
            base.AddOneShotScriptEventHandler(0x66, new SacsEventHandler(this.ShowBalloonTwo));
            base.AddOneShotScriptEventHandler(0x67, new SacsEventHandler(this.ShowBalloonThree));
            // Tones other than the three cases match nothing: no animation, no notification, and
            // flag stays false.
            switch (base.SocialEffect.RHS.STEffectCommodity)
            {
                // Insulting and Neutral play their animation and notify the actor's player with
                // the target as the notification's object, but still end as failure.
                case CommodityTypes.Insulting:
                    base.AnimateJoinSims("Insulting");
                    this.Actor.ShowTNSIfSelectable(
                        Localization.LocalizeString("Gameplay/Excel/Notifications:AskSimToAttendClassInsultingTNS",
                    new object[] { this.Actor }), StyledNotification.NotificationStyle.kGameMessagePositive,
                    this.Target.ObjectId);
                    break;

                case CommodityTypes.Neutral:
                    base.AnimateJoinSims("Neutral");
                    this.Actor.ShowTNSIfSelectable(
                        Localization.LocalizeString("Gameplay/Excel/Notifications:AskSimToAttendClassNeutralTNS",
                    new object[] { this.Actor }), StyledNotification.NotificationStyle.kGameMessagePositive,
                    this.Target.ObjectId);
                    break;

                case CommodityTypes.Friendly:
                    base.AnimateJoinSims("Friendly");
                    this.Actor.ShowTNSIfSelectable(
                        Localization.LocalizeString("Gameplay/Excel/Notifications:AskSimToAttendClassFriendlyTNS",
                    new object[] { this.Actor }), StyledNotification.NotificationStyle.kGameMessagePositive,
                    this.Target.ObjectId);
                    // The buff is added and then fetched back by name. If the cast yields null,
                    // the snapshot is skipped but the outcome still counts as success.
                    this.Actor.BuffManager.AddElement(BuffNames.AskedSimToAttendClass, Origin.FromSocialization);
                    BuffAskedSimToAttendClass.BuffInstanceAskedSimToAttendClass buff
                        = this.Actor.BuffManager.GetElement(BuffNames.AskedSimToAttendClass) as
                        BuffAskedSimToAttendClass.BuffInstanceAskedSimToAttendClass;
                    if (buff != null)
                    {
                        // A target without an academic performance motive is recorded as 0.
                        Motive motive = this.Target.Motives.GetMotive(CommodityKind.AcademicPerformance);
                        if (motive != null)
                        {
                            buff.mAcademicPerformanceOfAskedSim = motive.Value;
                        }
                        else
                        {
                            buff.mAcademicPerformanceOfAskedSim = 0f;
                        }
                        // Records the actor's liking toward the target as it stands when asked.
                        buff.mLTRWithAskedSim = Relationship.Get(this.Actor,this.Target,true).LTR.Liking;
                    }
                    flag = true;
                    break;
            }
            // Teardown mirrors setup: both social sides are finished, commodity updates end with
            // the outcome, and the sync completes before StandardExit.
            this.FinishSocial("Ask Sim To Attend Class", true);
            this.FinishLinkedInteraction();
            base.EndCommodityUpdates(flag);
            base.WaitForSyncComplete();
            base.StandardExit();
            return flag;
        }

        /// <summary>
        /// Fires on event 0x65. Like the other two handlers, it shows a High-priority balloon over
        /// the actor, not the target.
        /// </summary>
        private void ShowBalloonOne(StateMachineClient smc, IEvent evt)
        {
            ThoughtBalloonManager.BalloonData balloonData 
                = new ThoughtBalloonManager.BalloonData("balloon_books");
            balloonData.mPriority = ThoughtBalloonPriority.High;
            this.Actor.ThoughtBalloonManager.ShowBalloon(balloonData);
        }

        private void ShowBalloonThree(StateMachineClient smc, IEvent evt)
        {
            ThoughtBalloonManager.BalloonData balloonData 
                = new ThoughtBalloonManager.BalloonData("balloon_question");
            balloonData.mPriority = ThoughtBalloonPriority.High;
            this.Actor.ThoughtBalloonManager.ShowBalloon(balloonData);
        }

        /// <summary>
        /// Fires on event 0x66 and uses the target's thumbnail, so the actor's balloon depicts the
        /// target.
        /// </summary>
        private void ShowBalloonTwo(StateMachineClient smc, IEvent evt)
        {
            ThoughtBalloonManager.BalloonData balloonData 
                = new ThoughtBalloonManager.BalloonData(this.Target.GetThoughtBalloonThumbnailKey());
            balloonData.mPriority = ThoughtBalloonPriority.High;
            this.Actor.ThoughtBalloonManager.ShowBalloon(balloonData);
        }

        // Nested Types
        public class Definition : SocialInteractionDefinition<AskSimToAttendClass>
        {
            // Methods
            protected override bool Test(Sim actor, Sim target, bool autonomous, ref SimIFace.GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // Only actors in an academic career qualify. The AskedSimToAttendClass buff blocks
                // a repeat while it lasts.
                if (actor.CareerManager.OccupationAsAcademicCareer == null)
                {
                    return false;
                }
                if (actor.BuffManager.HasElement(BuffNames.AskedSimToAttendClass))
                {
                    return false;
                }
                // Targets that are teens or younger, the actor itself, or sims who cannot be
                // socialized with are excluded. Dead targets are excluded unless they are playable
                // ghosts.
                if (target.SimDescription.TeenOrBelow)
                {
                    return false;
                }
                if (actor == target)
                {
                    return false;
                }
                if (!target.CanBeSocializedWith || ((target.SimDescription.DeathStyle != SimDescription.DeathType.None) 
                    && (target.SimDescription.IsPlayableGhost == false)))
                {
                    return false;
                }
                if (!actor.Posture.AllowsNormalSocials())
                {
                    return false;
                }
                if (!target.Posture.AllowsNormalSocials())
                {
                    return false;
                }
                // Strangers are excluded, and so is a target who still has to greet the actor.
                if (Relationship.AreStrangers(actor, target))
                {
                    return false;
                }
                if (target.NeedsToBeGreeted(actor))
                {
                    return false;
                }
                // Any actor trait listed in the action data's restrictions hides the social.
                ActionData actionData = ActionData.Get("Ask Sim To Attend Class");
                foreach (TraitNames names in actionData.ActorTraitsRestrict)
                {
                    if (actor.HasTrait(names))
                    {
                        return false;
                    }
                }
                // The target's current interaction may veto socializing. In that case a tooltip
                // callback is set so the option is greyed out with a reason.
                IPreventSocialization interaction = target.CurrentInteraction as IPreventSocialization;
                if ((interaction != null) && !interaction.SocializationAllowed(actor, target))
                {
                    greyedOutTooltipCallback = new SimIFace.GreyedOutTooltipCallback( 
                        new GrayedOutTooltipHelperIPS(interaction, actor, target).GetTooltip);
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Always a single Friendly path entry, regardless of gender.
            /// </summary>
            public override string[] GetPath(bool isFemale)
            {
                return new string[] { Localization.LocalizeString("Gameplay/Excel/Socializing/CommodityDefinition:Friendly", new object[0]) };
            }

            /// <summary>
            /// Uses the test wording when the actor's academic career has a test coming up,
            /// otherwise the attend-class wording, localized for the actor's gender.
            /// </summary>
            public override string GetInteractionName(ref InteractionInstanceParameters parameters)
            {
                if ((parameters.Actor.CareerManager != null) && (parameters.Actor.CareerManager.OccupationAsAcademicCareer != null)
                    && (parameters.Actor.CareerManager.OccupationAsAcademicCareer.IsTestComingUp()))
                {
                    return Localization.LocalizeString(parameters.Actor.IsFemale, "Gameplay/Excel/Socializing/Action:AskSimToTakeTest", new object[0]);
                }
                return Localization.LocalizeString(parameters.Actor.IsFemale,
                    "Gameplay/Excel/Socializing/Action:AskSimToAttendClass", new object[0]);
            }
        }
    }
}
