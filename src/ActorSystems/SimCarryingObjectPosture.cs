/*
 * Models a sim holding an object, storing the actor and the carried object when constructed. It
 * reports itself as implicit, with the actor as its container, and it fully satisfies only the
 * CarryingObject commodity. Leaving the posture puts the held object down. Idling defers to the
 * actor's standing posture. A reset destroys the carried object and returns no posture.
 */
namespace Sims3.Gameplay.ActorSystems
{
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.Autonomy;
    using Sims3.Gameplay.Interactions;
    using Sims3.Gameplay.Interfaces;
    using Sims3.SimIFace;
    using Sims3.SimIFace.Enums;
    using System;
    using System.Collections.Generic;

    public class SimCarryingObjectPosture : Posture
    {
        // Fields
        protected Sim mActor;
        protected IGameObject mObjectBeingCarried;

        // Methods
        protected SimCarryingObjectPosture()
        {
        }

        /// <summary>
        /// Neither argument is checked for null, yet AllowsRouting, Idle and Container all rely on
        /// the actor, so it must be non-null.
        /// </summary>
        public SimCarryingObjectPosture(Sim actor, IGameObject carriedObject)
            : base(null)
        {
            this.mActor = actor;
            this.mObjectBeingCarried = carriedObject;
        }

        public override bool AllowsNormalSocials()
        {
            return true;
        }

        public override bool AllowsReactionOverlay()
        {
            return true;
        }

        public override bool AllowsRouting()
        {
            // Routing is allowed only when the actor's description reports toddler or older.
            return this.mActor.SimDescription.ToddlerOrAbove;
        }

        protected override void PopulateInteractions()
        {
        }

        public override InteractionInstance GetStandingTransition()
        {
            // With nothing carried there is nothing to put down, so no standing transition is
            // offered.
            if (this.ObjectBeingCarried == null)
            {
                return null;
            }
            // Builds a put-down interaction on the carried object for the actor, at the actor's
            // inherited priority.
            return CarrySystem.PutDownHeldObject.Singleton.CreateInstance(this.ObjectBeingCarried, this.mActor, this.mActor.InheritedPriority(), false, false);
        }

        public override float Satisfaction(CommodityKind condition, IGameObject target)
        {
            // CarryingObject scores 1; every other commodity falls through to 0.
            switch (condition)
            {
                case CommodityKind.CarryingObject:
                    return 1f;
            }
            return 0f;
        }

        public override BridgeOrigin Idle()
        {
            base.Idle();
            // The base idle runs first, then the standing posture's idle result is returned as
            // this posture's own.
            return this.mActor.Standing.Idle();
        }

        public override void Shoo(bool yield, List<Sim> shooedSims)
        {
        }

        public override string ToString()
        {
            return "Sim Carrying Object Posture";
        }

        // Properties
        public override IGameObject Container
        {
            get
            {
                return this.mActor;
            }
        }

        public override bool Implicit
        {
            get
            {
                return true;
            }
        }

        public IGameObject ObjectBeingCarried
        {
            get
            {
                return this.mObjectBeingCarried;
            }
        }

        public override string Name
        {
            get
            {
                return "**Sim Carrying Object**";
            }
        }

        public override bool PerformIdleLogic
        {
            get
            {
                return true;
            }
        }

        public override ScriptPosture GetSacsPostureParameter()
        {
            return ScriptPosture.Posture;
        }

        public override Posture OnReset(IGameObject objectBeingReset)
        {
            if (this.ObjectBeingCarried != null)
            {
                // On reset the carried object is destroyed rather than put down, and the null
                // return leaves no posture to resume.
                this.ObjectBeingCarried.Destroy();
            }
            return null;
        }
    }
}
