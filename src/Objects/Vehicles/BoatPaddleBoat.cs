/*
 * Defines a paddle boat that shows a wake effect and plays a looping sound while it routes.
 * TurnRoutingFxOn starts both when a route begins. TurnRoutingFxOff stops both when a route
 * finishes, on reset, and on destroy or dispose. The two fields mPaddleBoatEffects and mSfxHandle
 * hold the shared state: a null effect and a zero handle mean nothing is playing. At startup a
 * nonzero sound handle causes both to be torn down and started again.
 */
using System.IO;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.EventSystem;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CAS;


namespace Sims3.Gameplay.Objects.Vehicles
{
    public class BoatPaddleBoat : BoatSingleOccupancy, IFishingCapableBoat, IBoatNotUsuallyUsedForTransportation
    {
        /// <summary>
        /// The wake effect is parented to this slot on the boat's model.
        /// </summary>
        private const Slot kVfxSlot = Slot.Jetski_Emitter_02;
        private const string kVfxName = "ep10PaddleboatWake";
        private const string kSfxName = "paddleboat_start_loop";
        private VisualEffect mPaddleBoatEffects = null;
        /// <summary>
        /// Zero means no sound is running. TurnRoutingFxOn only starts a sound while it is zero,
        /// and TurnRoutingFxOff sets it back to zero after stopping the sound.
        /// </summary>
        private uint mSfxHandle;

        /// <summary>
        /// Static, so every paddle boat shares this tuning through the EnvironmentTuning override.
        /// </summary>
        [Tunable]
        public static GameObject.EnvironmentMotive kEnvironmentTuning = new GameObject.EnvironmentMotive();

        /// <summary>
        /// Static and shared by all paddle boats, and returned by CarTuning in place of the base
        /// class's car tuning.
        /// </summary>
        [Tunable]
        public static CarTunables kPaddleBoatTuning = new CarTunables();

        public override GameObject.EnvironmentMotive EnvironmentTuning
        {
            get
            {
                return kEnvironmentTuning;
            }
        }

        public override CarTunables CarTuning
        {
            get
            {
                return kPaddleBoatTuning;
            }
        }

        public override string GetObjectStateMachineName()
        {
            return "PaddleBoat";
        }

        /// <summary>
        /// Left empty, so no parameters are set on the state machine for this boat.
        /// </summary>
        public override void SetStateMachineParameters(Sim mSim, StateMachineClient CurrentStateMachine, Slot mSeatSlot)
        {
        }

        public override BoatType GetBoatType()
        {
            return BoatType.PaddleBoat;
        }

        /// <summary>
        /// Returns AutoSelect whatever isSlow is, so the paddle boat has no separate slow or fast
        /// style. GetRiderWalkStyle does the same.
        /// </summary>
        public override Sim.WalkStyle GetBoatWalkStyle(bool isSlow)
        {
            return Sim.WalkStyle.AutoSelect;
        }

        public override Sim.WalkStyle GetRiderWalkStyle(GameObject rider, bool isSlow)
        {
            return Sim.WalkStyle.AutoSelect;
        }

        #region Base class overrides
        /// <summary>
        /// Starts the wake and sound before the base route-start handling runs.
        /// </summary>
        public override void OnRouteStarted()
        {
            TurnRoutingFxOn();
            
            base.OnRouteStarted();
        }

        /// <summary>
        /// Fades the effects out softly, then lets BoatSingleOccupancy get the driver out and park
        /// the boat.
        /// </summary>
        public override void OnRouteFinished(Route r, bool routeSuccess, bool atDestination)
        {
            TurnRoutingFxOff(VisualEffect.TransitionType.SoftTransition);
            base.OnRouteFinished(r, routeSuccess, atDestination);
        }

        public override void OnRouteFinishedAsBoat()
        {
            TurnRoutingFxOff(VisualEffect.TransitionType.SoftTransition);
            base.OnRouteFinishedAsBoat();
        }

        protected override void DoReset(GameObject.ResetInformation resetInformation)
        {
            TurnRoutingFxOff(VisualEffect.TransitionType.SoftTransition);
            base.DoReset(resetInformation);
        }

        public override void OnStartup()
        {
            base.OnStartup();

            // A nonzero handle here is taken to mean the effects should be running. Off resets the
            // handle to zero, so On then creates a new effect and a new sound instead of keeping
            // the old handle.
            if (mSfxHandle != 0)
            {
                TurnRoutingFxOff(VisualEffect.TransitionType.SoftTransition);
                TurnRoutingFxOn();
            }
        }

        public override void Destroy()
        {
            // Uses a hard transition so the effect stops at once, unlike the soft fades used at
            // the end of a route. Dispose does the same.
            TurnRoutingFxOff(VisualEffect.TransitionType.HardTransition);
            base.Destroy();
        }

        public override void Dispose()
        {
            TurnRoutingFxOff(VisualEffect.TransitionType.HardTransition);
            base.Dispose();
        }
        #endregion

        /// <summary>
        /// Any effect already attached is stopped and disposed first, so at most one wake effect is
        /// parented to the boat. The sound is started only when no handle is held, so repeated
        /// calls do not stack loops.
        /// </summary>
        public void TurnRoutingFxOn()
        {
            if (mPaddleBoatEffects != null)
            {
                mPaddleBoatEffects.Stop(VisualEffect.TransitionType.SoftTransition);
                mPaddleBoatEffects.Dispose();
                mPaddleBoatEffects = null;
            }

            mPaddleBoatEffects = VisualEffect.Create(kVfxName);
            mPaddleBoatEffects.ParentTo(this, kVfxSlot);
            mPaddleBoatEffects.Start();

            if (mSfxHandle == 0)
            {
                mSfxHandle = Audio.StartObjectSound(ObjectId, kSfxName, true);
            }
        }

        /// <summary>
        /// Each part is cleared after it is stopped. A second call in a row finds a null effect and
        /// a zero handle, and does nothing.
        /// </summary>
        public void TurnRoutingFxOff(VisualEffect.TransitionType transitionType)
        {
            if (mPaddleBoatEffects != null)
            {
                mPaddleBoatEffects.Stop(transitionType);
                mPaddleBoatEffects.Dispose();
                mPaddleBoatEffects = null;
            }
            if (mSfxHandle != 0)
            {
                Audio.StopObjectSound(ObjectId, mSfxHandle);
                mSfxHandle = 0;
            }
        }
    }
}
