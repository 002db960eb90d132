/*
 * Runs the pool waterfall objects: a sim can play in the falling water, and the player can switch
 * the water effect and, on models that have them, the lights on or off. The base class creates and
 * disposes the water visual effect, drives the light dimmer and saves only the lights flag, while
 * each concrete subclass supplies just an effect name and whether lights exist. Playing is a
 * looped interaction that routes the sim to a slot, enters an animation state machine and cycles
 * between front, back and hidden poses on a timer until a total duration passes or the sim is
 * drowning. Animation events snap the sim between the routing slot and the sub-root slot during
 * play.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;

namespace Sims3.Gameplay.Pools
{
    public abstract class PoolWaterfallBase : GameObject, IResortPoolObject
    {
        /// <summary>
        /// Shared by TurnLightsOnOff, which reads it to choose between on and off and to name the
        /// menu entry, and by ExportContent, which saves it. LightsOn and LightsOff keep it in step
        /// with the dimmer.
        /// </summary>
        public bool mLightsOn = false;
        #region Tunables
        /// <summary>
        /// Drops the first six characters and turns dots into slashes, so the prefix works out to
        /// "Gameplay/Objects/PoolWaterfall:", which LocalizeString puts in front of each entry
        /// name.
        /// </summary>
        private static readonly string sLocalizationKey = "Sims3.Gameplay.Objects".Substring(6 /* "Sims3.".Length */).Replace('.', '/') + "/PoolWaterfall:";

        /// <summary>
        /// Compared with the loop's lifetime in PlayInDelegate, so with the default of 60 a play
        /// session ends after 60 sim minutes.
        /// </summary>
        [Tunable, TunableComment("Maximun duration for playing in the waterfall interaction.  Float value in sim minutes.  GPE default 60.0f")]
        private static float kPlayTotalLoopDuration = 60f;

        /// <summary>
        /// With the default of 10, the pose changes every 10 sim minutes, so a 60-minute session
        /// changes pose about six times.
        /// </summary>
        [Tunable, TunableComment("Duration for playing in waterfall loop, before switching between Front-Back.  Float value in sim minutes.  GPE default 10.0f")]
        private static float kPlayFrontBackLoopDuration = 10f;
        #endregion

        #region Locatlization Strings
        /// <summary>
        /// Builds the full key from the shared prefix, so "TurnWaterOn" is looked up as
        /// "Gameplay/Objects/PoolWaterfall:TurnWaterOn".
        /// </summary>
        public static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, sLocalizationKey + name, parameters);
        }
        #endregion

        #region Inherited Interaction Definitions
        private sealed class PlayInPoolWaterfall : Interaction<Sim, PoolWaterfallBase>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Adds up loop delta time since the last pose change and is reset to zero at each
            /// change.
            /// </summary>
            public float mPlayFrontBackTimer = 0f;

            /// <summary>
            /// Tracks which animation state the sim is in, so the loop knows the next pose and the
            /// exit path knows how to walk back to PlayInFront.
            /// </summary>
            private AnimState mCurrentState = AnimState.PlayInFront;

            protected override bool Run()
            {
                // The sim is on the object's use list only while routing and is removed on both
                // the failure and the success path.
                Target.AddToUseList(Actor);

                if (!Actor.RouteToSlot(Target, Slot.RoutingSlot_0))
                {
                    Target.RemoveFromUseList(Actor);
                    return false;
                }

                Target.RemoveFromUseList(Actor);

                StandardEntry();
                EnterStateMachine("poolwaterfallplayin", "Enter", "x", "poolWaterfall");

                // These parameters must be set after EnterStateMachine and before the first
                // AnimateSim, so the state machine can pick variants for mermaids and age.
                SetParameter("isMermaid", Actor.SimDescription.IsMatureMermaid);
                SetParameter("Age", Actor.SimDescription.Age);

                BeginCommodityUpdates();
                // One-shot handlers for the events that move the sim between the routing slot and
                // the sub-root slot; both event ids go to OnAnimationEvent.
                AddOneShotScriptEventHandler(101u, new SacsEventHandler(OnAnimationEvent));
                AddOneShotScriptEventHandler(102u, new SacsEventHandler(OnAnimationEvent));

                mCurrentState = AnimState.PlayInFront;
                AnimateSim("PlayInFront");
                // Blocks here while PlayInDelegate runs on each tick, and returns when an exit
                // reason ends the loop.
                bool ret = DoLoop(ExitReason.Default, PlayInDelegate, mCurrentStateMachine);

                // Walks the animation back to PlayInFront before Exit: from LoopHide it goes
                // through PlayInBack and then PlayInFront, and from PlayInBack it goes straight to
                // PlayInFront. This way Exit is always entered from the front pose.
                switch (mCurrentState)
                {
                    case AnimState.LoopHide:
                        AnimateSim("PlayInBack");
                        AnimateSim("PlayInFront");
                        break;
                    case AnimState.PlayInBack:
                        AnimateSim("PlayInFront");
                        break;
                }

                mCurrentState = AnimState.PlayInFront;
                AnimateSim("Exit");
                // The loop's result is passed on, so commodity updates end as a success only when
                // the loop succeeded.
                EndCommodityUpdates(ret);

                StandardExit();

                return ret;
            }

            private void PlayInDelegate(StateMachineClient smc, LoopData loopData)
            {
                // Sent on every tick of the loop, not once per interaction.
                EventTracker.SendEvent(EventTypeId.kPlayInWaterfall, Actor);
                // Exit conditions:
                if (loopData.mLifeTime >= kPlayTotalLoopDuration || Actor.BuffManager.HasElement(BuffNames.Drowning))
                {
                    // Play ends when the loop lifetime reaches kPlayTotalLoopDuration or the sim
                    // has the drowning buff. It returns before the pose timer runs, so no pose
                    // change happens on that tick.
                    Actor.AddExitReason(ExitReason.Finished);
                    return;
                }

                // Increase counter
                mPlayFrontBackTimer += loopData.mDeltaTime;
                // Check / change state
                if (mPlayFrontBackTimer >= kPlayFrontBackLoopDuration)
                {
                    // Resetting to zero drops any overshoot. With a 10-minute threshold, a timer
                    // reaching 10.4 restarts at 0.
                    mPlayFrontBackTimer = 0f;

                    // Cycle: front goes to back; back goes to hide or to front on a coin flip;
                    // hide always goes back to back. A sim can only reach or leave the hidden pose
                    // through the back pose.
                    switch (mCurrentState)
                    {
                        case AnimState.PlayInFront:
                            mCurrentState = AnimState.PlayInBack;
                            AnimateSim("PlayInBack"); break;

                        case AnimState.PlayInBack:
                            if (RandomUtil.CoinFlip())
                            {
                                mCurrentState = AnimState.LoopHide;
                                AnimateSim("LoopHide");
                            }
                            else
                            {
                                mCurrentState = AnimState.PlayInFront;
                                AnimateSim("PlayInFront");
                            }
                            break;

                        case AnimState.LoopHide:
                            mCurrentState = AnimState.PlayInBack;
                            AnimateSim("PlayInBack"); break;
                    }
                }
            }

            /// <summary>
            /// Event 101 snaps the sim to the routing slot and event 102 to the sub-root slot; any
            /// other event id is ignored.
            /// </summary>
            private void OnAnimationEvent(StateMachineClient smc, IEvent evt)
            {
                switch (evt.EventId)
                {
                    case 101u:
                        Actor.SnapToSlot(Target, Slot.RoutingSlot_0); break;
                    case 102u:
                        Actor.SnapToSlot(Target, Slot.SlotSubRoot); break;
                }
            }

            // Definitions:	
            private sealed class Definition : InteractionDefinition<Sim, PoolWaterfallBase, PlayInPoolWaterfall>
            {
                /// <summary>
                /// Autonomous SimBots are rejected with no tooltip. A target that is in use is
                /// rejected with the "object in use" tooltip, so a player can see why the entry is
                /// greyed out.
                /// </summary>
                protected override bool Test(Sim a, PoolWaterfallBase target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (isAutonomous && a.IsSimBot)
                        return false;
                    if (target.InUse)
                    {
                        greyedOutTooltipCallback = CreateTooltipCallback(Localization.LocalizeString("Ui/Tooltip:ObjectInUse"));
                        return false;
                    }
                    return true;
                }
            }

            private enum AnimState
            {
                PlayInFront,
                PlayInBack,
                LoopHide,
            }
        }
        private sealed class TurnWaterOnOff : ImmediateInteraction<IActor, PoolWaterfallBase>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            /// <summary>
            /// Toggles based on whether an effect instance exists, so the menu name in
            /// GetInteractionName matches the action taken.
            /// </summary>
            protected override bool Run()
            {
                if (Target.HasWaterOn)
                    Target.StopWaterVFX();
                else
                    Target.StartWaterVFX();

                return true;
            }

            // Definitions:	
            private sealed class Definition : ImmediateInteractionDefinition<IActor, PoolWaterfallBase, TurnWaterOnOff>
            {
                protected override string GetInteractionName(IActor a, PoolWaterfallBase target, InteractionObjectPair interaction)
                {
                    if (target.HasWaterOn)
                        return LocalizeString(a.IsFemale, "TurnWaterOff");
                    else
                        return LocalizeString(a.IsFemale, "TurnWaterOn");
                }

                /// <summary>
                /// Unlike the play interaction, this simply hides the option while the waterfall is
                /// in use and gives no tooltip.
                /// </summary>
                protected override bool Test(IActor a, PoolWaterfallBase target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    if (target.InUse)
                        return false;

                    return true;
                }
            }
        }
        private sealed class TurnLightsOnOff : ImmediateInteraction<IActor, PoolWaterfallBase>
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            protected override bool Run()
            {
                if (Target.mLightsOn)
                    Target.LightsOff();
                else
                    Target.LightsOn();

                return true;
            }

            // Definitions:	
            private sealed class Definition : ImmediateInteractionDefinition<IActor, PoolWaterfallBase, TurnLightsOnOff>
            {
                protected override string GetInteractionName(IActor a, PoolWaterfallBase target, InteractionObjectPair interaction)
                {
                    if (target.mLightsOn)
                        return LocalizeString(a.IsFemale, "TurnLightsOff");
                    else
                        return LocalizeString(a.IsFemale, "TurnLightsOn");
                }

                /// <summary>
                /// The lights toggle is always available; OnStartup only adds it for models whose
                /// HasLights is true.
                /// </summary>
                protected override bool Test(IActor a, PoolWaterfallBase target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }
        #endregion

        #region Water & Lights Control
        /// <summary>
        /// Null means the water is off. HasWaterOn reads this field, so StartWaterVFX and
        /// StopWaterVFX are the only places that should change it.
        /// </summary>
        private VisualEffect mWaterVisualEffect = null;

        /// <summary>
        /// Effect name created by StartWaterVFX; the three "NoLights" subclasses reuse the same
        /// names as their lit counterparts.
        /// </summary>
        public abstract string WaterFXName
        {
            get;
        }

        public abstract bool HasLights
        {
            get;
        }

        public bool HasWaterOn
        {
            get
            {
                return (mWaterVisualEffect != null);
            }
        }
        #endregion

        /// <summary>
        /// New waterfalls start with water running and lights dimmed to zero.
        /// </summary>
        public override void OnStartup()
        {
            AddInteraction(PlayInPoolWaterfall.Singleton);
            AddInteraction(TurnWaterOnOff.Singleton);

            if (HasLights) {
                AddInteraction(TurnLightsOnOff.Singleton);
            }

            StartWaterVFX();
            LightsOff();
        }

        /// <summary>
        /// Stops and disposes the effect before base disposal, so no effect is left parented to a
        /// removed object.
        /// </summary>
        public override void Dispose()
        {
            StopWaterVFX();
            base.Dispose();
        }

        #region Save & Load
        /// <summary>
        /// Property key for the lights flag; a reader given a different key falls back to the
        /// default of false.
        /// </summary>
        private const uint kIsLightsOnHash = 0x0F7DB074;

        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            bool ret = base.ImportContent(resKeyTable, objIdTable, reader);

            // Only the lights flag is saved. Water is restarted after loading whatever its state
            // was, so a waterfall whose water was off comes back with water running.
            reader.ReadBool(kIsLightsOnHash, out mLightsOn, false);
            if (mLightsOn) {
                LightsOn();
            } else {
                LightsOff();
            }

            StartWaterVFX();

            return ret;
        }
        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            bool ret = base.ExportContent(resKeyTable, objIdTable, writer);

            writer.WriteBool(kIsLightsOnHash, mLightsOn);

            return ret;
        }
        #endregion

        #region Slot control (prevent sims getting into it)
        /// <summary>
        /// In the sub-root slot, which sims snap to during play, only Sim objects may be placed;
        /// any other object is refused. All other slots follow the base rules.
        /// </summary>
        public override bool HandToolAllowPlacementInSlot(IGameObject objectToPlaceInSlot, Slot slot, AdditionalSlotPlacementCheckResults checks)
        {
            if (slot == Slot.SlotSubRoot && !(objectToPlaceInSlot is Sim))
                return false;

            return base.HandToolAllowPlacementInSlot(objectToPlaceInSlot, slot, checks);
        }
        #endregion

        /// <summary>
        /// Always stops the current effect first, so calling this while water is on restarts the
        /// effect rather than stacking a second one.
        /// </summary>
        private void StartWaterVFX()
        {
            StopWaterVFX();

            if (mWaterVisualEffect == null)
            {
                mWaterVisualEffect = VisualEffect.Create(WaterFXName);
                mWaterVisualEffect.ParentTo(this, Slot.BreakVariant01);
                mWaterVisualEffect.Start();
            }
        }

        private void StopWaterVFX()
        {
            if (mWaterVisualEffect != null)
            {
                mWaterVisualEffect.Stop();
                mWaterVisualEffect.Dispose();
                mWaterVisualEffect = null;
            }
        }

        private void LightsOn()
        {
            mLightsOn = true;
            // The dimmer goes to full (1.0) on the object's proxy; LightsOff sets it to 0.0.
            World.LightSetDimmer(Proxy.ObjectId, 1.0f);
        }

        private void LightsOff()
        {
            mLightsOn = false;
            World.LightSetDimmer(Proxy.ObjectId, 0.0f);
        }
    }

    public class PoolWaterfallRock : PoolWaterfallBase
    {
        public override string WaterFXName { get { return "ep10PoolWaterfallRock"; } }
        public override bool HasLights { get { return true; } }
    }

    public class PoolWaterfallModern : PoolWaterfallBase
    {
        public override string WaterFXName { get { return "ep10PoolWaterfallModern"; } }
        public override bool HasLights { get { return true; } }
    }

    public class PoolWaterfallArch : PoolWaterfallBase
    {
        public override string WaterFXName { get { return "ep10PoolWaterfallArch"; } }
        public override bool HasLights { get { return true; } }
    }

    public class PoolWaterfallRockNoLights : PoolWaterfallBase
    {
        public override string WaterFXName { get { return "ep10PoolWaterfallRock"; } }
        public override bool HasLights { get { return false; } }
    }

    public class PoolWaterfallModernNoLights : PoolWaterfallBase
    {
        public override string WaterFXName { get { return "ep10PoolWaterfallModern"; } }
        public override bool HasLights { get { return false; } }
    }

    public class PoolWaterfallArchNoLights : PoolWaterfallBase
    {
        public override string WaterFXName { get { return "ep10PoolWaterfallArch"; } }
        public override bool HasLights { get { return false; } }
    }
}
