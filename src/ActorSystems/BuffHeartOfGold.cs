/*
 * Turns a Sim into a gold statue for the buff's duration and restores the Sim when it ends.
 * OnAddition freezes motive decay, grants fire immunity if the Sim lacks it, then picks a capture
 * path from the SimQuality device option. LowLODPose sculpts from a hidden clone of the Sim, while
 * HighLODPose captures the live Sim's mesh. Either path builds a finished gold sculpture at the
 * Sim's spot, shows it and hides the Sim. The per-Sim buff instance holds the statue, the
 * fire-immunity flag and the clone, which OnRemoval uses to undo each change.
 */
using System;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Socializing;

namespace Sims3.Gameplay.ActorSystems
{
    public class BuffHeartOfGold : Buff
    {
        /// <summary>
        /// Attachment slot on the statue where the transformation effect is fired.
        /// </summary>
        private const Slot kStatueEffectSlot = (Slot)831137836u;

        /// <summary>
        /// Per-Sim state kept between OnAddition and OnRemoval: the statue to destroy, whether fire
        /// immunity was granted here, and the temporary clone used only by the low-quality path.
        /// </summary>
        public class BuffInstanceHeartOfGold : BuffInstance
        {
            private GameObject mStatue;

            /// <summary>
            /// True only when OnAddition added ImmuneToFire itself, so OnRemoval does not strip a
            /// trait the Sim already had.
            /// </summary>
            private bool mAddedImmuneToFire;

            public Sim mLODModelSim;

            public SimDescription mLODDescSim;

            public GameObject Statue
            {
                get
                {
                    return this.mStatue;
                }
                set
                {
                    this.mStatue = value;
                }
            }

            public bool AddedImmuneToFire
            {
                get
                {
                    return this.mAddedImmuneToFire;
                }
                set
                {
                    this.mAddedImmuneToFire = value;
                }
            }

            public BuffInstanceHeartOfGold()
            { }

            public BuffInstanceHeartOfGold(Buff buff, BuffNames buffGuid, int effectValue, float timeoutCount)
                : base(buff, buffGuid, effectValue, timeoutCount)
            { }

            /// <summary>
            /// Copies only the base buff values; the statue, fire flag and clone references start
            /// empty in the copy.
            /// </summary>
            public override BuffInstance Clone()
            {
                return new BuffInstanceHeartOfGold(mBuff, mBuffGuid, mEffectValue, mTimeoutCount);
            }

            /// <summary>
            /// Releases the clone in order: drops its description from the NPC household, destroys
            /// the instantiated Sim, then disposes the description. Each field is nulled after
            /// release, so a second call does nothing, as when OnRemoval follows a completed
            /// LowLODPose.
            /// </summary>
            public void CleanupLODSim()
            {
                if ((this.mLODDescSim != null) && Household.NpcHousehold.Contains(this.mLODDescSim))
                {
                    Household.NpcHousehold.RemoveTemporary(this.mLODDescSim);
                }
                if (this.mLODModelSim != null)
                {
                    this.mLODModelSim.Destroy();
                    this.mLODModelSim = null;
                }
                if (this.mLODDescSim != null)
                {
                    this.mLODDescSim.Dispose();
                    this.mLODDescSim = null;
                }
            }
        }

        public BuffHeartOfGold(Buff.BuffData info)
            : base(info)
        { }

        /// <summary>
        /// Used when SimQuality is 1. Copies the actor's description, adds it to the NPC household
        /// temporarily and instantiates a Sim from it. It then runs a sculpture builder task on
        /// that Sim and captures the clone's mesh for the statue. Every failure cleans up the clone
        /// and cancels the actor's current interaction with CanceledByScript.
        /// </summary>
        public void LowLODPose(BuffInstanceHeartOfGold instance, Sim actor)
        {
            bool failed = false;
            ModelGrab grab = null;
            instance.mLODDescSim = new SimDescription(actor.SimDescription);
            if (instance.mLODDescSim == null)
            {
                instance.CleanupLODSim();
                actor.AddExitReason(ExitReason.CanceledByScript);
                return;
            }
            Household.NpcHousehold.AddTemporary(instance.mLODDescSim);
            instance.mLODModelSim = instance.mLODDescSim.Instantiate(actor.Position, instance.mLODDescSim.DefaultOutfitKey, true, true);
            if (instance.mLODModelSim == null)
            {
                instance.CleanupLODSim();
                actor.AddExitReason(ExitReason.CanceledByScript);
                return;
            }
            // Made invisible at once so the clone never shows next to the actor.
            instance.mLODModelSim.SetOpacity(0f, 0f);
            SimBuilderTaskSculpture SimBuilderTask = new SimBuilderTaskSculpture(actor.SimDescription, instance.mLODModelSim.ObjectId, 1);
            Simulator.AddObject(SimBuilderTask);
            // Polls the builder task one tick at a time against a deadline five sim-minutes ahead;
            // reaching the deadline sets failed and leaves the loop.
            long currentTicks = SimClock.CurrentTicks;
            long num2 = currentTicks + SimClock.ConvertToTicks(5f, TimeUnit.Minutes);
            while (!SimBuilderTask.CreatingEnded)
            {
                if (currentTicks >= num2)
                {
                    failed = true;
                    break;
                }
                Simulator.Sleep(1);
                currentTicks = SimClock.CurrentTicks;
            }
            // Stopped in both outcomes; only a task reporting Done before the deadline yields a
            // mesh to capture.
            SimBuilderTask.Stop();
            if (!failed && SimBuilderTask.Done)
            {
                ResourceKey statueKey = World.CaptureMeshForSculpture(instance.mLODModelSim.ObjectId);
                instance.Statue = GlobalFunctions.CreateObjectOutOfWorld("HumanStatueBuff", ProductVersion.BaseGame, null, null) as GameObject;
                // CreateObjectOutOfWorld can return a FailureObject rather than null, so both
                // count as failure.
                if ((instance.Statue == null) || (instance.Statue is FailureObject))
                {
                    instance.CleanupLODSim();
                    actor.AddExitReason(ExitReason.CanceledByScript);
                    return;
                }
                grab = new ModelGrab(statueKey);
                instance.Statue.SetModel(statueKey);
            }
            else
            {
                instance.CleanupLODSim();
                actor.AddExitReason(ExitReason.CanceledByScript);
                return;
            }
            // Marks the statue as a finished gold sculpture of the actor, with the clone passed as
            // its model Sim.
            instance.Statue.AddComponent<SculptureComponent>(new object[0]);
            instance.Statue.SculptureComponent.SetSculptureInfo(actor, SculptureComponent.SculptureMaterial.Gold, 0f, Sims3.Gameplay.Skills.SculptingSkill.SculptureQuality.Normal, instance.mLODModelSim);
            instance.Statue.SculptureComponent.MedatorInstanceName = "HumanStatueBuff";
            instance.Statue.SculptureComponent.SetModelGrab(grab);
            instance.Statue.SculptureComponent.IsFinished = true;
            instance.Statue.SetPosition(actor.Position);
            instance.Statue.SetForward(actor.ForwardVector);
            instance.Statue.AddToWorld();
            // The statue is made visible and the actor invisible, so the Sim appears to have
            // become the statue; OnRemoval restores the actor's opacity.
            instance.Statue.SetOpacity(1f, 0f);
            actor.SetOpacity(0f, 0f);
            VisualEffect.FireOneShotEffect("ep7TransformSimGold_main", instance.Statue, kStatueEffectSlot, VisualEffect.TransitionType.Normal);
            // The clone is no longer needed once its mesh is on the statue.
            instance.CleanupLODSim();
        }

        /// <summary>
        /// Default path: captures the mesh straight from the live actor. It retries up to 10 times
        /// with a one-tick sleep before each try and stops at the first valid key. On failure the
        /// actor is made visible again and the current interaction is canceled.
        /// </summary>
        public void HighLODPose(BuffInstanceHeartOfGold instance, Sim actor)
        {
            instance.Statue = GlobalFunctions.CreateObjectOutOfWorld("HumanStatueBuff", ProductVersion.BaseGame, null, null) as GameObject;
            ObjectGuid id = actor.ObjectId;
            ResourceKey statueKey = ResourceKey.kInvalidResourceKey;
            for (int i = 0; i < 10; i++)
            {
                Simulator.Sleep(1);
                statueKey = World.CaptureMeshForSculpture(id);
                if (statueKey != ResourceKey.kInvalidResourceKey)
                {
                    break;
                }
            }
            // For example, if all 10 tries return kInvalidResourceKey, the statue is never given a
            // model or placed in the world.
            if ((statueKey == ResourceKey.kInvalidResourceKey) || (instance.Statue == null))
            {
                actor.SetOpacity(1f, 0f);
                actor.AddExitReason(ExitReason.CanceledByScript);
                return;
            }
            instance.Statue.SetModel(statueKey);
            ModelGrab grab = new ModelGrab(statueKey);
            instance.Statue.AddComponent<SculptureComponent>(new object[0]);
            SculptingSkill.SculptureQuality quality = SculptingSkill.SculptureQuality.Normal;
            instance.Statue.SculptureComponent.SetSculptureInfo(actor, SculptureComponent.SculptureMaterial.Gold, 10f, quality, actor);
            instance.Statue.SculptureComponent.SetModelGrab(grab);
            instance.Statue.SculptureComponent.IsFinished = true;
            instance.Statue.SetPosition(actor.Position);
            instance.Statue.SetForward(actor.ForwardVector);
            instance.Statue.AddToWorld();
            instance.Statue.SetOpacity(1f, 0f);
            actor.SetOpacity(0f, 0f);
            VisualEffect.FireOneShotEffect("ep7TransformSimGold_main", instance.Statue, kStatueEffectSlot, VisualEffect.TransitionType.Normal);
        }

        public override void OnAddition(BuffManager bm, BuffInstance bi, bool travelReaddition)
        {
            BuffInstanceHeartOfGold instance1 = bi as BuffInstanceHeartOfGold;
            // The empty exception list freezes decay of every motive, so needs hold steady while
            // the Sim is a statue.
            bm.Actor.Motives.FreezeDecayEverythingExcept(new CommodityKind[0]);

            if (!bm.Actor.TraitManager.HasElement(TraitNames.ImmuneToFire))
            {
                instance1.AddedImmuneToFire = true;
                bm.Actor.TraitManager.AddHiddenElement(TraitNames.ImmuneToFire);
            }
            uint option = 0;
            // The value 1 selects the clone-based path; any other value selects direct capture.
            DeviceConfig.GetOption("SimQuality", out option);
            if (option == 1)
            {
                LowLODPose(instance1, bm.Actor);
            }
            else
            {
                HighLODPose(instance1, bm.Actor);
            }
        }

        /// <summary>
        /// Undoes OnAddition in turn. It restores motive decay, removes fire immunity only if this
        /// buff added it, and destroys the statue. It then shows the Sim again with a return
        /// effect, ends the current interaction as Finished, and releases any clone still held.
        /// </summary>
        public override void OnRemoval(BuffManager bm, BuffInstance bi)
        {
            BuffInstanceHeartOfGold bigold = bi as BuffInstanceHeartOfGold;
            bm.Actor.Motives.RestoreDecays();
            if (bigold.AddedImmuneToFire)
            {
                bm.Actor.TraitManager.RemoveElement(TraitNames.ImmuneToFire);
            }
            if (bigold.Statue != null)
            {
                bigold.Statue.Destroy();
            }
            bm.Actor.SetOpacity(1f, 0f);
            VisualEffect.FireOneShotEffect("ep7TransformSimBack_main", bm.Actor, Sim.FXJoints.Pelvis, VisualEffect.TransitionType.Normal);
            bm.Actor.AddExitReason(ExitReason.Finished);
            bigold.CleanupLODSim();
        }

        public override BuffInstance CreateBuffInstance()
        {
            return new BuffInstanceHeartOfGold(this, BuffGuid, EffectValue, TimeoutSimMinutes);
        }
    }
}
