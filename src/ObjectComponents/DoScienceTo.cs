/*
 * Defines two interactions between a Sim and an object. DoScienceTo applies a science outcome to
 * an object that has science data for its type but no ScienceComponent, and UndoScienceTo reverses
 * it on an object that has one. Both route to the target, stop if it is in use, block off the Sim
 * and target with an impassable region, enter the "repoman" state machine and attach a gun created
 * out of the world. They then loop until the outcome is applied. Animation events 100 and 101 turn
 * the gun's effect on and off, and Cleanup destroys the gun and region that Run created.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Utilities;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;


namespace Sims3.Gameplay.ObjectComponents
{
    public class DoScienceTo : Sims3.Gameplay.Interactions.Interaction<Sims3.Gameplay.Actors.Sim, Sims3.Gameplay.Abstracts.GameObject>
    {
        public new static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new Definition();
        public class Definition : Sims3.Gameplay.Interactions.InteractionDefinition<Sims3.Gameplay.Actors.Sim, Sims3.Gameplay.Abstracts.GameObject, DoScienceTo>
        {
            /// <summary>
            /// Available only when ScienceComponent has object data for the target's runtime type
            /// and the target has no ScienceComponent yet. An object therefore cannot be done twice
            /// without being undone in between.
            /// </summary>
            protected override bool Test(Sim actor, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                ScienceComponent.ObjectData objectData = ScienceComponent.GetObjectData(target.GetType());
                if (objectData == null)
                {
                    return false;
                }
                if (target.ScienceComponent != null)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Created in Run and released in Cleanup together with mImpassableRegion.
        /// </summary>
        private Sims3.Gameplay.Objects.RepomanGun mRepomanGun = null;
        private Sims3.Gameplay.Core.ImpassableRegion mImpassableRegion;

        /// <summary>
        /// done makes LoopDelegate apply the outcome on its first call only; succeeded keeps that
        /// result for EndCommodityUpdates and Run's return value.
        /// </summary>
        private bool done = false;
        private bool succeeded = false;

        /// <summary>
        /// Runs base cleanup first, then frees the gun and region. Run creates the region just
        /// before the gun, and its early returns before StandardEntry leave both null, so there is
        /// nothing to free.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            if (this.mRepomanGun != null)
            {
                this.mRepomanGun.Destroy();
                this.mRepomanGun = null;

                this.mImpassableRegion.Cleanup();
                this.mImpassableRegion = null;
            }
        }

        protected override bool Run()
        {
            if (!ScienceComponent.RouteToTarget(this.Actor, this.Target))
            {
                return false;
            }

            // Checked after routing, so a target that became busy while the Sim walked over ends
            // the interaction with false before StandardEntry.
            if (this.Target.InUse)
            {
                return false;
            }

            this.StandardEntry();
            // UpdateFootprint runs after both AddMember calls, so the footprint covers the Sim and
            // the target.
            this.mImpassableRegion = new ImpassableRegion();
            this.mImpassableRegion.AddMember(this.Actor);
            this.mImpassableRegion.AddMember(this.Target);
            this.mImpassableRegion.UpdateFootprint();

            this.EnterStateMachine("repoman", "Enter", "x");

            // The gun exists only for this interaction. It is created out of the world, given the
            // effect that StartStopVFX toggles, and bound as "repomangun" in the state machine
            // entered above.
            this.mRepomanGun = GlobalFunctions.CreateObjectOutOfWorld("RepomanGun") as Sims3.Gameplay.Objects.RepomanGun;
            this.mRepomanGun.CreateFx("doScienceGun");
            this.SetActor("repomangun", this.mRepomanGun);

            // Both event IDs go to StartStopVFX, which starts the effect on 100 and stops it on
            // 101.
            this.AddPersistentScriptEventHandler(100u, new SacsEventHandler(this.StartStopVFX));
            this.AddPersistentScriptEventHandler(101u, new SacsEventHandler(this.StartStopVFX));

            this.BeginCommodityUpdates();

            this.AnimateSim("Idle");
            this.AnimateSim("Repo Loop");

            // LoopDelegate must be called twice to end the loop: the first call applies the
            // outcome, and a later call adds ExitReason.Finished. The last argument is half of
            // kTimeToSpendDoingScienceInMinutes.
            DoLoop(ExitReason.Default, LoopDelegate, null, ScienceComponent.kTimeToSpendDoingScienceInMinutes/2.0f);

            this.AnimateSim("Exit");

            // Passes the outcome from LoopDelegate; if the loop ended before LoopDelegate ran,
            // succeeded is still false.
            this.EndCommodityUpdates(this.succeeded);

            this.StandardExit();

            return this.succeeded;
        }

        private void LoopDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
        {
            if (!done)
            {
                this.succeeded = ScienceComponent.ChooseAndApplyOutcome(this);
                this.done = true;
            }
            else
            {
                // Ending waits until the call after the outcome, so the repo loop animation keeps
                // running until the next delegate call.
                this.Actor.AddExitReason(ExitReason.Finished);
            }
        }

        private void StartStopVFX(StateMachineClient sender, IEvent evt)
        {
            // Any other event ID is ignored.
            switch (evt.EventId)
            {
                case 100:
                    this.mRepomanGun.StartFx();
                    break;
                case 101:
                    this.mRepomanGun.StopFx();
                    break;
            }
        }
    }

    /// <summary>
    /// Follows the same flow as DoScienceTo, except that its test requires an existing
    /// ScienceComponent and its loop calls ScienceComponent.UndoScience, whose result becomes the
    /// return value.
    /// </summary>
    public class UndoScienceTo : Sims3.Gameplay.Interactions.Interaction<Sims3.Gameplay.Actors.Sim, Sims3.Gameplay.Abstracts.GameObject>
    {
        public new static readonly Sims3.Gameplay.Interactions.InteractionDefinition Singleton = new Definition();
        public class Definition : Sims3.Gameplay.Interactions.InteractionDefinition<Sims3.Gameplay.Actors.Sim, Sims3.Gameplay.Abstracts.GameObject, UndoScienceTo>
        {
            protected override bool Test(Sim actor, GameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
            {
                ScienceComponent.ObjectData objectData = ScienceComponent.GetObjectData(target.GetType());
                if (objectData == null)
                {
                    return false;
                }
                if (target.ScienceComponent == null)
                {
                    return false;
                }
                return true;
            }
        }

        private Sims3.Gameplay.Objects.RepomanGun mRepomanGun = null;
        private Sims3.Gameplay.Core.ImpassableRegion mImpassableRegion;

        private bool done = false;
        private bool succeeded = false;

         public override void Cleanup()
        {
            base.Cleanup();
            if (this.mRepomanGun != null)
            {
                this.mRepomanGun.Destroy();
                this.mRepomanGun = null;

                this.mImpassableRegion.Cleanup();
                this.mImpassableRegion = null;
            }
        }

        protected override bool Run()
        {
            if (!ScienceComponent.RouteToTarget(this.Actor, this.Target))
            {
                return false;
            }

            if (this.Target.InUse)
            {
                return false;
            }

            this.StandardEntry();
            this.mImpassableRegion = new ImpassableRegion();
            this.mImpassableRegion.AddMember(this.Actor);
            this.mImpassableRegion.AddMember(this.Target);
            this.mImpassableRegion.UpdateFootprint();

            this.EnterStateMachine("repoman", "Enter", "x");

            this.mRepomanGun = GlobalFunctions.CreateObjectOutOfWorld("RepomanGun") as Sims3.Gameplay.Objects.RepomanGun;
            this.mRepomanGun.CreateFx("doScienceGun");
            this.SetActor("repomangun", this.mRepomanGun);

            this.AddPersistentScriptEventHandler(100u, new SacsEventHandler(this.StartStopVFX));
            this.AddPersistentScriptEventHandler(101u, new SacsEventHandler(this.StartStopVFX));

            this.BeginCommodityUpdates();

            this.AnimateSim("Idle");
            this.AnimateSim("Repo Loop");

            DoLoop(ExitReason.Default, LoopDelegate, null, ScienceComponent.kTimeToSpendDoingScienceInMinutes/2.0f);

            this.AnimateSim("Exit");

            this.EndCommodityUpdates(this.succeeded);

            this.StandardExit();

            return this.succeeded;
        }

        private void LoopDelegate(StateMachineClient smc, InteractionInstance.LoopData loopData)
        {
            if (!done)
            {
                this.succeeded = ScienceComponent.UndoScience(this);
                this.done = true;
            }
            else
            {
                this.Actor.AddExitReason(ExitReason.Finished);
            }
        }

        private void StartStopVFX(StateMachineClient sender, IEvent evt)
        {
            switch (evt.EventId)
            {
                case 100:
                    this.mRepomanGun.StartFx();
                    break;
                case 101:
                    this.mRepomanGun.StopFx();
                    break;
            }
        }
    }
}
