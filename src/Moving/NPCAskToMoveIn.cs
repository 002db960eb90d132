/*
 * Social in which a sim from another household asks the active sim to move in. The Definition test
 * admits only an active target older than teen whose liking from the asker is high enough. Run
 * plays the ask animation and shows an accept or cancel prompt. It then either opens the moving
 * dialog or tells the asker's social component of the rejection, and it clears the asker's
 * synchronization data on every path.
 */
namespace Sims3.Gameplay.Moving
{
    using Sims3.Gameplay;
	using Sims3.Gameplay.Actors;
	using Sims3.Gameplay.Controllers;
	using Sims3.Gameplay.Core;
	using Sims3.Gameplay.Interactions;
	using Sims3.Gameplay.Objects.Vehicles;
	using Sims3.Gameplay.Socializing;
	using Sims3.Gameplay.Situations;
	using Sims3.Gameplay.Utilities;
	using Sims3.SimIFace.CAS;
	using Sims3.SimIFace;
	using Sims3.UI;
	using System;
	using Sims3.Gameplay.Autonomy;

    public class NPCAskToMoveIn : SocialInteraction
    {
        public static readonly InteractionDefinition Singleton = new Definition();

        protected override bool Run()
        {
            bool flag = false;
            // Both sims are reset to NotStarted before the social begins, so the paired
            // interaction starts synchronizing from scratch.
            this.Actor.SynchronizationLevel = Sim.SyncLevel.NotStarted;
            this.Target.SynchronizationLevel = Sim.SyncLevel.NotStarted;
            // The target gets a paired SocialInteractionB labelled with the localized "be asked"
            // text. If the social cannot begin, Run returns false and skips the animation and the
            // prompt.
            if (this.BeginSocialInteraction(new SocialInteractionB.Definition(null, Sims3.Gameplay.Utilities.Localization.LocalizeString(this.Actor.IsFemale, "Gameplay/Excel/Socializing/Action:BeAskedToMoveIn", new object[0]), false), false, true))
            {
                this.BeginCommodityUpdates();
                mCurrentStateMachine = Sims3.SimIFace.StateMachineClient.Acquire(Simulator.CurrentTask, "social_AskFor");
                // Roles in the social_AskFor state machine: x is the asker and y is the asked sim.
                mCurrentStateMachine.SetActor("x", this.Actor);
                mCurrentStateMachine.SetActor("y", this.Target);
                mCurrentStateMachine.EnterState("x", "Enter");
                mCurrentStateMachine.EnterState("y", "Enter");
                // The prompt text receives the target and then the actor as its arguments.
                if (Sims3.UI.AcceptCancelDialog.Show(Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Moving:MoveInPrompt", new object[] { this.Target, this.Actor })))
                {
                    mCurrentStateMachine.RequestState(false, "y", "Friendly");
                    mCurrentStateMachine.RequestState(true, "x", "Friendly");
                    // A moving dialog opens only when no move is already under way. Otherwise
                    // acceptance only plays the friendly reaction here.
                    if (!MovingSituation.MovingInProgress)
                    {
                        GameplayMovingModel cancelObj = new GameplayMovingModel(this.Target, this.Actor.Household);
                        Sims3.Gameplay.UI.MovingDialog.Show(cancelObj);
                    }
                }
                else
                {
                    mCurrentStateMachine.RequestState(false, "y", "Neutral");
                    mCurrentStateMachine.RequestState(true, "x", "Neutral");
                    this.Actor.SocialComponent.OnMoveInRequestRejected();
                }
                // Runs whenever the two sims still live in different households at this point,
                // whichever answer was given.
                if (this.Actor.Household != this.Target.Household)
                {
                    this.Actor.SocialComponent.OnMoveInRequestRejected();
                }
                flag = true;
                this.EndCommodityUpdates(true);
            }
            // Runs on every path, including when the social never began.
            this.Actor.ClearSynchronizationData();
            return flag;
        }

        private sealed class Definition : InteractionDefinition<Sim, Sim, NPCAskToMoveIn>
        {
            protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                // The target must be the active sim, in a different household and older than teen,
                // and the asker needs a household and a home lot.
                if (((target != Sim.ActiveActor) || (target.Household == a.Household)) || (target.SimDescription.TeenOrBelow || (a.Household == null)) || (a.LotHome == null))
                {
                    return false;
                }
                string message =	null;
                // The message from IsEditTownValid is discarded. An invalid town-edit state simply
                // fails the test.
                if (!InWorldSubState.IsEditTownValid(target.LotHome, ref message))
                {
                    return false;
                }
                // The interaction is unavailable in vacation, university and future worlds.
                if (((Sims3.SimIFace.GameUtils.IsOnVacation()) || (Sims3.SimIFace.GameUtils.IsUniversityWorld())) || (Sims3.SimIFace.GameUtils.IsFutureWorld()))
                {
                    return false;
                }
                Relationship relationship = Relationship.Get(a, target, false);
                // Needs an existing relationship. A liking exactly at
                // MovingSituation.RelationshipForMoveIn passes, because the comparison is >=.
                return ((relationship != null) && (relationship.LTR.Liking >= MovingSituation.RelationshipForMoveIn));
            }
        }
    }
}
