/*
 * Stages a meteor strike, from a warning shadow through impact and aftermath. TriggerMeteorEvent
 * finds a valid spot, creates a hidden Meteor with a ground-shadow override, and starts a chain of
 * persisted alarms that all share mMeteorAlarmHandler. The chain runs StartAlarm, then
 * MeteorUpdateReactionsCallback, which sets the cringe flag, then MeteorFallToEarthCallback, then
 * MeteorCollisionCallback. That last step clears or kills sims, destroys and damages objects, digs
 * a crater, spawns fires and space rocks, and then destroys the meteor. A reaction broadcaster
 * queues the nested ReactToMeteor interaction so sims flee, watch and cringe, reading the meteor's
 * cringe and impact flags as they do. A separate global repeating alarm rolls for random meteors
 * near the selected sim.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.ObjectComponents;
using static Sims3.Gameplay.ActorSystems.AlienUtils;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Pools;

namespace Sims3.Gameplay.Objects.Miscellaneous
{
    /// <summary>
    /// A Meteor object is the pending impact point. It stays hidden except for its shadow and is
    /// destroyed at the end of MeteorCollisionCallback.
    /// </summary>
    public class Meteor : GameObject
    {
        /// <summary>
        /// Handle of the global repeating random-meteor alarm. StartRandomMeteorTimer sets it and
        /// DisposeRandomMeteorTimer resets it; kInvalidHandle means no timer is running.
        /// </summary>
        public static AlarmHandle RandomMeteorAlarmHandler = AlarmHandle.kInvalidHandle;

        /// <summary>
        /// Drops the namespace's first six characters and turns dots into slashes, then appends the
        /// class name, giving "Gameplay/Objects/Miscellaneous/Meteor".
        /// </summary>
        private static readonly string sLocalizationKey = typeof(Meteor).Namespace.Substring(6).Replace('.', '/') + "/" + typeof(Meteor).Name;
        private static string LocalizeString(string name, params object[] parameters)
        {
            // Joins the key and entry with a colon, for example
            // "Gameplay/Objects/Miscellaneous/Meteor:MeteorStart".
            return Localization.LocalizeString(Meteor.sLocalizationKey + ":" + name, parameters);
        }

        [Tunable]
        public static ReactionBroadcasterParams kMeteorReactionBroadcastParams = new ReactionBroadcasterParams();

        /// <summary>
        /// The alarm chain waits (kMeteorLifetime - kCringeAnimationTime), then
        /// kCringeAnimationTime, then a fixed 3 minutes. Impact therefore lands kMeteorLifetime + 3
        /// minutes after StartAlarm, which is 33 by default.
        /// </summary>
        [Tunable, TunableComment("The time in sim minutes between the initial trigger of the meteor event to its impact.")]
        public static float kMeteorLifetime = 30f;

        /// <summary>
        /// The cringe stage begins kMeteorLifetime minus this value after StartAlarm, which is 30 -
        /// 10 = 20 minutes by default.
        /// </summary>
        [Tunable, TunableComment("The time in sim minutes before impact that sims should start playing the cringe animations if they're in the blast zone.")]
        public static float kCringeAnimationTime = 10f;

        /// <summary>
        /// Sets the reach of the cringe pass, object destruction, sim removal, the relocation
        /// search, the IsValidMeteorPosition check and the lower bound of the flee distance.
        /// </summary>
        [Tunable, TunableComment("Everything within this radius will be deleted.")]
        public static float kMeteorCraterRadius = 3.5f;

        /// <summary>
        /// The four centre terrain points drop by the full depth, edge points by half and corner
        /// points by a quarter (see CreateCrater).
        /// </summary>
        [Tunable,TunableComment("How deep to dig terrain.")]
        public static float kMeteorCraterDepth = 2f;

        /// <summary>
        /// Sets the reach of the singe-and-damage pass, the square used for random spawn positions
        /// and the upper bound of the flee distance.
        /// </summary>
        [Tunable, TunableComment("Everything within this radius will be singed, burned, or detonated.")]
        public static float kMeteorBlastZoneRadius = 15f;

        /// <summary>
        /// Index 0 and index 1 are passed as the bounds to RandomUtil.GetInt.
        /// </summary>
        [Tunable, TunableComment("Range of fires to spawn.")]
        public static int[] kFiresSpawned = new int[] { 5, 10 };

        /// <summary>
        /// Each small rock is SpaceRockSmall placed with the "MeteorMedium" resource.
        /// </summary>
        [Tunable, TunableComment("Range of small meteorites to spawn.")]
        public static int[] kSmallMeteoritesSpawned = new int[] { 1, 4 };

        /// <summary>
        /// Each medium rock is SpaceRockMedium placed with the "MeteorLarge" resource.
        /// </summary>
        [Tunable, TunableComment("Range of medium meteorites to spawn.")]
        public static int[] kMediumMeteoritesSpawned = new int[] { 1, 4 };

        /// <summary>
        /// Serves as both the first delay and the repeat interval of the global alarm.
        /// </summary>
        [Tunable, TunableComment("Time, in minutes, to wait before rolling to see if we randomly spawn a meteor.")]
        public static float kRandomMeteorIntervalTime = 15f;

        /// <summary>
        /// Rolled with RandomChance01 on each tick. When the sim is at a telescope, the telescope
        /// chance replaces this roll instead of adding to it.
        /// </summary>
        [Tunable, TunableComment("Percent chance (between 0 and 1) of the sim triggering a meteor to fall at his or her position while outside.")]
        public static float kRandomMeteorChance = 0.01f;

        [Tunable, TunableComment("Percent chance (between 0 and 1) of the sim triggering a meteor to fall at his or her position while using a telescope outside.")]
        public static float kRandomMeteorChanceUsingTelescope = 0.1f;

        /// <summary>
        /// Used only when the camera target is outside the shadow's lot.
        /// </summary>
        [Tunable,TunableComment("Parameters for the camera when someone clicks on the notification to move camera to the meteor on your lot.")]
        private static Sims3.Gameplay.Core.Camera.LerpParams kMeteorNotificationCameraLerp = new Sims3.Gameplay.Core.Camera.LerpParams(Sims3.Gameplay.Core.Camera.kDefaultLerpDuration, 6f, -45f, -100f, true);

        /// <summary>
        /// CreateMeteorShadow reorders these values before passing them to the engine, so the array
        /// order here differs from the override array.
        /// </summary>
        [Tunable, TunableComment("Parameters for the meteor shadow - { end scale, velocity fraction, acceleration factor, rotation speed }")]
        private static float[] kMeteorShadowTuningValues = new float[] { 2.0f, 0.3f, 0.01f, 0.5f };

        /// <summary>
        /// MeteorCollisionCallback clamps the camera distance into this range before interpolating.
        /// </summary>
        [Tunable, TunableComment("If the camera distance is closer than the first value, the camera will shake at full intensity.  It will linearly decrease until the second value.  If the camera is further than the second value, it won't shake at all.")]
        private static float[] kCameraShakeDistanceRange = new float[] { 10f, 100f };

        [Tunable, TunableComment("The min/max intensity that the camera should shake.  If the minimum value is not 0, the camera will shake that much regardless of how far away it is.")]
        private static float[] kCameraIntensityRange = new float[] { 0.01f, 1f };

        /// <summary>
        /// Passed straight to CameraController.Shake.
        /// </summary>
        [Tunable, TunableComment("The duration of the camera shake in seconds.")]
        private static float kCameraShakeDuration = 4f;

        /// <summary>
        /// Read by DoDestructiveBehavior only when its random check is requested.
        /// MeteorCollisionCallback passes false, so this value does not affect meteor impacts.
        /// </summary>
        [Tunable, TunableComment("Positive float 0-100.0f. The chance for a game object to detonate. Meteors always detonate, but lightning uses this tunable.")]
        private static float kChanceToDetonate = 10f;

        /// <summary>
        /// Property key under which ExportContent and ImportContent store mSimsShouldCringe.
        /// </summary>
        private const uint kSimsShouldCringeKey = 156605463u;
        /// <summary>
        /// Created in OnStartup, and disposed and nulled by StopBroadcasterAndAlarm.
        /// </summary>
        private ReactionBroadcaster mMeteorReactionBroadcaster;
        /// <summary>
        /// Becomes true at the cringe stage. ReactToMeteor reads it through SimsShouldCringe, and
        /// it is saved and loaded with the object.
        /// </summary>
        private bool mSimsShouldCringe;
        /// <summary>
        /// Set at impact. The alien reaction loop watches it to know when to stop.
        /// </summary>
        public bool mHasImpacted;

        public bool SimsShouldCringe
        {
            get { return this.mSimsShouldCringe; }
        }

        /// <summary>
        /// Holds whichever alarm of the chain is pending. Each stage overwrites it with the next
        /// stage's alarm.
        /// </summary>
        private AlarmHandle mMeteorAlarmHandler = AlarmHandle.kInvalidHandle;

        public override void OnStartup()
        {
            StartBroadcaster();

            // Total shadow duration: kMeteorLifetime plus the fixed 3-minute fall alarm, converted
            // to ticks and scaled. The shadow therefore spans the whole countdown to impact.
            float timeForLifetime = SimClock.ConvertToTicks(kMeteorLifetime + 3f, TimeUnit.Minutes) * 0.033333335f;
            // With no pending alarm, startTime stays 0 and the shadow plays from its beginning.
            float timeElapsed = 0f;
            if (this.mMeteorAlarmHandler != AlarmHandle.kInvalidHandle)
            {
                // When an alarm is already pending, its remaining minutes are converted and scaled
                // the same way. That result is subtracted from the total so the shadow starts
                // part-way through.
                timeElapsed = this.GetTimeLeft(this.mMeteorAlarmHandler, TimeUnit.Minutes);
                timeElapsed = timeForLifetime - SimClock.ConvertToTicks(timeElapsed, TimeUnit.Minutes) * 0.033333335f;
            }
            // Create shadow.
            CreateMeteorShadow(this.ObjectId, timeForLifetime, timeElapsed,
                    kMeteorShadowTuningValues[0], kMeteorShadowTuningValues[1], kMeteorShadowTuningValues[2], kMeteorShadowTuningValues[3]);
        }

        public override void Dispose()
        {
            this.StopBroadcasterAndAlarm();
            base.Dispose();
        }

        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            bool result = base.ExportContent(resKeyTable, objIdTable, writer);
            // Saves the cringe flag so a meteor saved mid-countdown restores whether sims should
            // still cringe.
            result = writer.WriteBool(Meteor.kSimsShouldCringeKey, this.mSimsShouldCringe);
            return result;
        }

        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            bool importOk = base.ImportContent(resKeyTable, objIdTable, reader);
            // A missing key reads as false.
            importOk = reader.ReadBool(Meteor.kSimsShouldCringeKey, out this.mSimsShouldCringe, false);
            return importOk;
        }

        public void StartAlarm()
        {
            // First stage of the chain, 20 minutes by default. AlwaysPersisted keeps the countdown
            // running across save and load.
            this.mMeteorAlarmHandler = this.AddAlarm(kMeteorLifetime - kCringeAnimationTime, TimeUnit.Minutes,
                    new AlarmTimerCallback(this.MeteorUpdateReactionsCallback), "Meteor alarm", AlarmType.AlwaysPersisted);
        }

        public void StartBroadcaster()
        {
            // The broadcaster invokes MeteorReactionCallback for sims picked by
            // kMeteorReactionBroadcastParams for as long as the meteor lives.
            this.mMeteorReactionBroadcaster = new ReactionBroadcaster(this, kMeteorReactionBroadcastParams,
                    new ReactionBroadcaster.BroadcastCallback(MeteorReactionCallback));
        }

        /// <summary>
        /// Each part is checked before release and reset afterwards, so a second call does nothing.
        /// </summary>
        public void StopBroadcasterAndAlarm()
        {
            if (this.mMeteorReactionBroadcaster != null)
            {
                this.mMeteorReactionBroadcaster.Dispose();
                this.mMeteorReactionBroadcaster = null;
            }
            if (this.mMeteorAlarmHandler != AlarmHandle.kInvalidHandle)
            {
                this.RemoveAlarm(this.mMeteorAlarmHandler);
                this.mMeteorAlarmHandler = AlarmHandle.kInvalidHandle;
            }
        }

        private static void MeteorReactionCallback(Sim s, ReactionBroadcaster rb)
        {
            // Non-alien sims always qualify. Aliens qualify only when they are on the meteor's
            // lot.
            if (!s.SimDescription.IsAlien || s.LotCurrent.LotId == rb.BroadcastingObject.LotCurrent.LotId)
            {
                // The reaction goes next in the queue at non-critical NPC priority without
                // cancelling what the sim is doing.
                InteractionInstance reaction = ReactToMeteor.Singleton.CreateInstance(rb.BroadcastingObject, s, new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior), false, true);
                s.InteractionQueue.AddNext(reaction);
            }
        }

        public void MeteorUpdateReactionsCallback()
        {
            // Schedules the fall stage first and replaces the handle, so the chain continues after
            // the cringe pass.
            this.mMeteorAlarmHandler = this.AddAlarm(kCringeAnimationTime, TimeUnit.Minutes, new AlarmTimerCallback(this.MeteorFallToEarthCallback),
                    "Meteor alarm", AlarmType.AlwaysPersisted);

            this.mSimsShouldCringe = true;
            // Only sims inside the crater radius are forced to react here; sims farther out rely
            // on the broadcaster.
            List<Sim> affectSimsList = new List<Sim>(Queries.GetObjects<Sim>(this.Position, kMeteorCraterRadius));
            foreach (Sim sim in affectSimsList)
            {
                // Sims already running ReactToMeteor are skipped; they pick up the cringe through
                // SimsShouldCringe. All other sims in range lose their queue and get the reaction
                // at inherited priority.
                if (sim.InteractionQueue.GetHeadInteraction() is ReactToMeteor)
                    continue;
                sim.InteractionQueue.CancelAllInteractions();
                sim.InteractionQueue.AddNext(ReactToMeteor.Singleton.CreateInstance(this, sim, sim.InheritedPriority(), false, true));
            }
        }

        public void MeteorFallToEarthCallback()
        {
            // The final 3-minute wait. MeteorCollisionCallback calls Simulator.Sleep, so this
            // alarm is flagged with AlarmWillYield.
            this.mMeteorAlarmHandler = this.AddAlarm(3f, TimeUnit.Minutes, new AlarmTimerCallback(this.MeteorCollisionCallback),
                    "Meteor alarm", AlarmType.AlwaysPersisted);
            this.AlarmWillYield(this.mMeteorAlarmHandler);

            // One-shot effect at the impact point while the meteor falls.
            VisualEffect effect = VisualEffect.Create("ep2meteorShower");
            effect.SetPosAndOrient(this.Position, this.ForwardVector, this.UpVector);
            effect.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition);
        }

        /// <summary>
        /// An object counts as detonatable only when InventingSkill reports CanDetonate. With the
        /// random check, for example kChanceToDetonate = 10, a detonatable object detonates about
        /// one time in ten and otherwise gets the break and char treatment.
        /// </summary>
        public static void DoDestructiveBehavior(GameObject obj, bool shouldCheckForRandomDetonate)
        {
            bool shouldDetonate = InventingSkill.IsDetonateable(obj) == IsDetonatableResult.CanDetonate;
            if (shouldDetonate && shouldCheckForRandomDetonate)
            {
                shouldDetonate = RandomUtil.RandomChance(Meteor.kChanceToDetonate);
            }

            if (shouldDetonate)
            {
                InventingSkill.DetonateObject(obj);
            }
            else
            {
                RepairableComponent repairableComponent = obj.Repairable;
                // Breaks only repairable objects that are not in use, not already broken and not
                // ScratchableRepairable. Objects in use still get charred below.
                if (!obj.InUse && (repairableComponent != null) && !repairableComponent.Broken && !(repairableComponent is ScratchableRepairable))
                {
                    repairableComponent.BreakObject();
                }

                // Only objects whose fire type is Chars become charred.
                if (obj.GetFireType() == FireType.Chars)
                {
                    obj.Charred = true;
                }
            }
        }

        public void MeteorCollisionCallback()
        {
            // This alarm has just fired, so the handle is cleared before anything else. Later
            // StopBroadcasterAndAlarm calls then find nothing to remove.
            this.mMeteorAlarmHandler = AlarmHandle.kInvalidHandle;
            // The finally block removes the shadow and destroys the meteor even if the impact work
            // throws.
            try
            {
                // Determine camera shake param.
                Vector3 position = CameraController.GetPosition() - this.Position;
                // Clamped into [10, 100] by default: a camera 4 units away counts as 10, and one
                // 250 away counts as 100.
                float distance = position.Length();
                distance = Math.Max(distance, kCameraShakeDistanceRange[0]);
                distance = Math.Min(distance, kCameraShakeDistanceRange[1]);
                // Intensity is the maximum intensity minus the value interpolated from the clamped
                // distance.
                float cameraShakeIntensity = kCameraIntensityRange[1] - MathHelpers.LinearInterpolate(kCameraShakeDistanceRange[0], kCameraShakeDistanceRange[1], kCameraIntensityRange[0], kCameraIntensityRange[1], distance);
                CameraController.Shake(cameraShakeIntensity, Meteor.kCameraShakeDuration);

                // Hide all meteor visuals.
                this.SetHiddenFlags(unchecked((HiddenFlags)(-1)));
                // Set before the sweeps, so aliens watching the meteor see impact during this
                // callback.
                this.mHasImpacted = true;

                // Sims to kill are held here until after the crater is dug.
                List<Sim> fadedOutSims = new List<Sim>();
                // Crater-radius sweep. Indoor objects, other meteors and alien sims are left
                // alone.
                List<GameObject> affectedObjects = new List<GameObject>(Queries.GetObjects<GameObject>(this.Position, kMeteorCraterRadius));
                foreach (GameObject o in affectedObjects)
                {
                    if (!o.IsOutside)
                        continue;
                    if (o is Meteor)
                        continue;

                    Sim sim = o as Sim;
                    if (sim != null)
                    {
                        if (sim.SimDescription.IsAlien)
                            continue;

                        // Move the Sim(s) to a safe place.
                        sim.InteractionQueue.CancelAllInteractions();
                        // Pets, toddlers and younger, ghosts, the GrimReaper service sim and dead
                        // sims are moved out of the crater instead of being killed.
                        if (sim.IsPet || sim.SimDescription.ToddlerOrBelow || sim.SimDescription.IsGhost || sim.Service is GrimReaper || sim.SimDescription.IsDead)
                        {
                            Vector3 vector = sim.Position;
                            Vector3 forwardVector = sim.ForwardVector;
                            // Searches within the crater radius of the sim. If no spot is found,
                            // the sim stays where it is.
                            if (GlobalFunctions.FindGoodLocationNearby(sim, ref vector, ref forwardVector, Meteor.kMeteorCraterRadius, GlobalFunctions.FindGoodLocationStrategies.All, FindGoodLocationBooleans.None))
                            {
                                // A sim seated in a container other than itself is reset,
                                // unparented and dropped from the container's use list before it
                                // is moved.
                                if ((sim.Posture != sim.Standing) && (sim.Posture.Container != sim))
                                {
                                    sim.SetObjectToReset();
                                    sim.UnParent();
                                    IGameObject container = sim.Posture.Container;
                                    if (container.IsActorUsingMe(sim))
                                    {
                                        container.RemoveFromUseList(sim);
                                    }
                                }
                                sim.SetPosition(vector);
                                sim.SetForward(forwardVector);
                            }
                        }
                        else
                        {
                            // Removing the sim from the world keeps it out of the crater work. It
                            // is killed in the loop after CreateCrater.
                            sim.FadeOut(false, false, 0f);
                            sim.RemoveFromWorld();
                            fadedOutSims.Add(sim);
                        }
                    }
                    else if (Meteor.CanDestroyObject(o))
                    {
                        o.Destroy();
                    }
                }

                // Allow simulator to update posture graph, so that any moved Sims can actually route properly.
                Simulator.Sleep(0);
                // Only create the crater on the ground level.
                if (this.Level == 0)
                {
                    // CreateCrater places the large rock before the blast-zone pass below, so the
                    // rock is already in the world when that pass runs.
                    this.CreateCrater();
                }
                foreach (Sim fadedOutSim in fadedOutSims)
                {
                    // The sim is re-added to the world before Kill. If Kill returns false, the sim
                    // is faded back in so it is visible again.
                    fadedOutSim.AddToWorld();
                    if (!fadedOutSim.Kill(SimDescription.DeathType.Meteor))
                    {
                        fadedOutSim.FadeIn();
                    }
                }

                // Blast-zone sweep. It also reaches crater-radius objects that survived, such as
                // relocated sims and objects CanDestroyObject spared.
                affectedObjects = new List<GameObject>(Queries.GetObjects<GameObject>(this.Position, kMeteorBlastZoneRadius));
                foreach (GameObject o in affectedObjects)
                {
                    if (!o.IsOutside)
                        continue;
                    if (o is Meteor)
                        continue;

                    // RockGemMetalBase objects take no damage from this pass.
                    if (o is RockGemMetalBase)
                        continue;

                    Sim sim = o as Sim;
                    if (sim != null)
                    {
                        if (sim.SimDescription.IsAlien)
                            continue;

                        // Only living child-or-older sims that are not ghosts, not the GrimReaper
                        // service sim and not moving to another lot get singed. They receive the
                        // Singed buff and outfit and a shocked reaction.
                        if (!sim.IsDying() && !sim.SimDescription.IsGhost && !(sim.Service is GrimReaper) && !sim.MovingToOtherLot && sim.SimDescription.ChildOrAbove)
                        {
                            sim.BuffManager.AddElement(BuffNames.Singed, Origin.FromMeteor);
                            sim.SwitchToOutfitWithoutSpin(Sim.ClothesChangeReason.Force, OutfitCategories.Singed);
                            sim.PlayReaction(ReactionTypes.Shocked, ReactionSpeed.Immediate);
                        }
                    }
                    else
                    {
                        // Passing false means every detonatable object in the blast zone
                        // detonates.
                        Meteor.DoDestructiveBehavior(o, false);
                    }
                }

                // Create some visual effects
                GameObject o2 = GlobalFunctions.CreateObject("SocialJigOnePerson", Vector3.Empty, 0, Vector3.UnitZ) as GameObject;
                try
                {
                    Vector3 blastPos = Vector3.Empty;

                    // Start a small group of fires around ground zero
                    int firesToSpawn = RandomUtil.GetInt(Meteor.kFiresSpawned[0], Meteor.kFiresSpawned[1]);
                    for (int var = 0; var < firesToSpawn; var++)
                    {
                        blastPos = this.GetRandomPositionInBlastZone(o2);
                        // Vector3.Invalid means ten tries found no outdoor spot. That fire is
                        // skipped, so fewer fires than rolled may appear.
                        if (blastPos != Vector3.Invalid)
                        {
                            FireManager.AddFire(blastPos);
                        }
                    }

                    GameObject result = null;
                    LotLocation out_gridLocation = LotLocation.Invalid;
                    ulong out_lotID = 0uL;

                    // spawn some small space rocks
                    int spaceRocksSpawned = RandomUtil.GetInt(kSmallMeteoritesSpawned[0], kSmallMeteoritesSpawned[1]);
                    for (int var = 0; var < spaceRocksSpawned; var++)
                    {
                        blastPos = this.GetRandomPositionInBlastZone(o2);
                        if (blastPos != Vector3.Invalid)
                        {
                            RgmInitParameters param = new RgmInitParameters(RockGemMetal.SpaceRockSmall);
                            // After each rock is placed, the tile under where it actually landed
                            // is burned.
                            result = GlobalFunctions.CreateAtGoodLocation("MeteorMedium", param, new World.FindGoodLocationParams(blastPos)) as GameObject;
                            if (result != null)
                            {
                                ComeAndSeeComponent.AddComeAndSeeComponent(result, ComeAndSeeType.Meteorite);
                                out_lotID = World.GetLotLocation(result.Position, ref out_gridLocation);
                                FireManager.BurnTile(out_lotID, out_gridLocation);
                            }
                        }
                    }
                    // spawn some medium space rocks
                    spaceRocksSpawned = RandomUtil.GetInt(kMediumMeteoritesSpawned[0], kMediumMeteoritesSpawned[1]);
                    for (int var = 0; var < spaceRocksSpawned; var++)
                    {
                        blastPos = this.GetRandomPositionInBlastZone(o2);
                        if (blastPos != Vector3.Invalid)
                        {
                            RgmInitParameters param = new RgmInitParameters(RockGemMetal.SpaceRockMedium);
                            // Medium rocks follow the same steps as the small ones, using
                            // SpaceRockMedium and the "MeteorLarge" resource.
                            result = GlobalFunctions.CreateAtGoodLocation("MeteorLarge", param, new World.FindGoodLocationParams(blastPos)) as GameObject;
                            if (result != null)
                            {
                                ComeAndSeeComponent.AddComeAndSeeComponent(result, ComeAndSeeType.Meteorite);
                                out_lotID = World.GetLotLocation(result.Position, ref out_gridLocation);
                                FireManager.BurnTile(out_lotID, out_gridLocation);
                            }
                        }
                    }
                }
                finally
                {
                    o2.Destroy();
                }
            }
            finally
            {
                // Clears the shadow override before the meteor object is destroyed.
                RemoveMeteorShadow(this.ObjectId);
                this.Destroy();
            }
        }

        /// <summary>
        /// Returns false for objects that are in use, have any actor using them, or implement
        /// ICannotBeDestroyedByMeteor. Otherwise it returns true.
        /// </summary>
        public static bool CanDestroyObject(GameObject obj)
        {
            if (obj.InUse || (obj.ActorsUsingMe.Count > 0))
            {
                return false;
            }

            if (obj is ICannotBeDestroyedByMeteor)
            {
                return false;
            }

            return true;
        }

        private void CreateCrater()
        {
            RgmInitParameters param = new RgmInitParameters(RockGemMetal.SpaceRockLarge);
            // The rock goes at the nearest good location to the impact. The crater grid below is
            // centred on where the rock landed, or on the meteor itself if it could not be placed.
            GameObject result = GlobalFunctions.CreateAtGoodLocation("MeteorHuge", param, new World.FindGoodLocationParams(this.Position)) as GameObject;
            ComeAndSeeComponent.AddComeAndSeeComponent(result, ComeAndSeeType.Meteorite);
            // Falls back to the meteor's own position when the rock could not be placed.
            Vector3 impactPosition = (result != null) ? result.Position : this.Position;

            LotLocation out_gridLocation = LotLocation.Invalid;
            ulong out_lotID = World.GetLotLocation(impactPosition, ref out_gridLocation);
            FireManager.BurnTile(out_lotID, out_gridLocation);

            LotLocation gridLocation = default(LotLocation);
            World.GetLotLocation(impactPosition, ref gridLocation);
            ulong lotID = LotManager.GetLotAtPoint(impactPosition).LotId;
            // Terrain height is sampled once, before any edits, so every point below is lowered
            // relative to the original ground.
            float terrainHeight = World.GetTerrainHeight(impactPosition.x, impactPosition.z);

            // Ensure a crater hole.
            World.LotSetTerrainHeight(lotID, gridLocation.mX - 1f, gridLocation.mZ - 1f, terrainHeight - kMeteorCraterDepth * 0.25f);
            World.LotSetTerrainHeight(lotID, gridLocation.mX + 0f, gridLocation.mZ - 1f, terrainHeight - kMeteorCraterDepth * 0.50f);
            World.LotSetTerrainHeight(lotID, gridLocation.mX + 1f, gridLocation.mZ - 1f, terrainHeight - kMeteorCraterDepth * 0.50f);
            World.LotSetTerrainHeight(lotID, gridLocation.mX + 2f, gridLocation.mZ - 1f, terrainHeight - kMeteorCraterDepth * 0.25f);

            World.LotSetTerrainHeight(lotID, gridLocation.mX - 1f, gridLocation.mZ - 0f, terrainHeight - kMeteorCraterDepth * 0.50f);
            // The grid runs from mX-1 to mX+2 and from mZ-1 to mZ+2. With depth 2, the four inner
            // points drop 2, edge points drop 1 and corners drop 0.5, giving a bowl.
            World.LotSetTerrainHeight(lotID, gridLocation.mX + 0f, gridLocation.mZ - 0f, terrainHeight - kMeteorCraterDepth * 1.00f);
            World.LotSetTerrainHeight(lotID, gridLocation.mX + 1f, gridLocation.mZ - 0f, terrainHeight - kMeteorCraterDepth * 1.00f);
            World.LotSetTerrainHeight(lotID, gridLocation.mX + 2f, gridLocation.mZ - 0f, terrainHeight - kMeteorCraterDepth * 0.50f);

            World.LotSetTerrainHeight(lotID, gridLocation.mX - 1f, gridLocation.mZ + 1f, terrainHeight - kMeteorCraterDepth * 0.50f);
            World.LotSetTerrainHeight(lotID, gridLocation.mX + 0f, gridLocation.mZ + 1f, terrainHeight - kMeteorCraterDepth * 1.00f);
            World.LotSetTerrainHeight(lotID, gridLocation.mX + 1f, gridLocation.mZ + 1f, terrainHeight - kMeteorCraterDepth * 1.00f);
            World.LotSetTerrainHeight(lotID, gridLocation.mX + 2f, gridLocation.mZ + 1f, terrainHeight - kMeteorCraterDepth * 0.50f);

            World.LotSetTerrainHeight(lotID, gridLocation.mX - 1f, gridLocation.mZ + 2f, terrainHeight - kMeteorCraterDepth * 0.25f);
            World.LotSetTerrainHeight(lotID, gridLocation.mX + 0f, gridLocation.mZ + 2f, terrainHeight - kMeteorCraterDepth * 0.50f);
            World.LotSetTerrainHeight(lotID, gridLocation.mX + 1f, gridLocation.mZ + 2f, terrainHeight - kMeteorCraterDepth * 0.50f);
            World.LotSetTerrainHeight(lotID, gridLocation.mX + 2f, gridLocation.mZ + 2f, terrainHeight - kMeteorCraterDepth * 0.25f);

            // Remove leaves and puddles within radius
            RemoveLeavesAndPuddles(lotID, gridLocation);

            // Snap to terrain.
            Vector3 positionFixedToTerrain = this.Position;
            
            // Drops the meteor onto the newly lowered terrain.
            positionFixedToTerrain.y = World.GetTerrainHeight(this.Position.x, this.Position.z);
            this.SetPosition(positionFixedToTerrain);

            // Burn the tile and the 8 surrounding.
            for (int i = -1; i <= 1; i++)
            {
                for (int j = -1; j <= 1; j++)
                {
                    // Copies the centre location and offsets it by -1 to +1 on each axis, so nine
                    // tiles are burned.
                    LotLocation gridBurnLocation = gridLocation;
                    gridBurnLocation.mX += i;
                    gridBurnLocation.mZ += j;

                    FireManager.BurnTile(lotID, gridBurnLocation);
                }
            }
        }

        // Remove leaves and puddles within radius
        private void RemoveLeavesAndPuddles(ulong lotId, LotLocation impactLoc)
        {
            // Starts three tiles left of and above the impact tile and clears a 7 by 7 block.
            // After each column, mZ is reset and mX advances.
            LotLocation _startLocation = new LotLocation((impactLoc.mX - 3), (impactLoc.mZ - 3), impactLoc.mLevel, impactLoc.mRoom);  // Start at top left
            for (int x = 0; x < 7; x++)
            {
                for (int z = 0; z < 7; z++)
                {
                    World.SetLeaves(lotId, _startLocation, false);
                    World.SetPuddle(lotId, _startLocation, false);

                    _startLocation.mZ = _startLocation.mZ + 1;
                }

                _startLocation.mZ = impactLoc.mZ - 3;
                _startLocation.mX = _startLocation.mX + 1;
            }
        }

        /// <summary>
        /// Picks a random offset in the square of side 2 × kMeteorBlastZoneRadius around the
        /// meteor, so corners reach about 21 units at the default 15. It lets FindGoodLocation
        /// adjust the point for placeObj and accepts the result only if it is outdoors. After 10
        /// failed tries it returns Vector3.Invalid.
        /// </summary>
        private Vector3 GetRandomPositionInBlastZone(GameObject placeObj)
        {
            Vector3 vector = Vector3.Zero;
            Vector3 unitVec = this.ForwardVector;

            int count = 0;
            bool validPosition;
            do
            {
                count++;
                vector = this.Position;
                float x = RandomUtil.GetFloat(-kMeteorBlastZoneRadius, kMeteorBlastZoneRadius);
                float z = RandomUtil.GetFloat(-kMeteorBlastZoneRadius, kMeteorBlastZoneRadius);

                vector.x += x;
                vector.z += z;
                // The terrain height is set before the search so FindGoodLocation starts from
                // ground level.
                vector.y = World.GetTerrainHeight(vector.x, vector.z);
                World.FindGoodLocationParams location = new World.FindGoodLocationParams(vector);
                
                location.BooleanConstraints = FindGoodLocationBooleans.PreferEmptyTiles | FindGoodLocationBooleans.AllowOffLot | FindGoodLocationBooleans.AllowIntersectionWithPlatformWalls;
                GlobalFunctions.FindGoodLocation(placeObj, location, out vector, out unitVec);
                validPosition = World.IsPositionOutside(vector);
            }
            while ((count < 10) && !validPosition);

            if (!validPosition)
                return Vector3.Invalid;

            return vector;
        }

        public static void TriggerMeteorEvent(Vector3 pos)
        {
            // Default trigger: not at a telescope, and a notification is shown.
            Meteor.TriggerMeteorEvent(pos, false, true);
        }

        public static void TriggerMeteorEvent(Vector3 pos, bool whileUsingTelescope, bool showTNS)
        {
            // Does nothing unless GameUtils reports EP3 installed.
            if (!GameUtils.IsInstalled(ProductVersion.EP3))
                return;

            Vector3 vector;
            Vector3 unitVec;
            // The jig is created out of the world and used only to search for a landing spot. It
            // is destroyed at the end whether or not a spot was found.
            Jig ph_jig = GlobalFunctions.CreateObject("MeteorImpactJig", ProductVersion.EP3, Vector3.OutOfWorld, 0, Vector3.UnitZ, "Sims3.Gameplay.Core.Jig", null) as Jig;

            FindGoodLocationBooleans g = FindGoodLocationBooleans.StayInRoom | FindGoodLocationBooleans.AllowOnSlopes | FindGoodLocationBooleans.AllowOnStairTopAndBottomTiles | FindGoodLocationBooleans.AllowOnBridges;

            World.FindGoodLocationParams fgl = new World.FindGoodLocationParams(pos);
            fgl.BooleanConstraints = g;
            // IsValidMeteorPosition rejects candidate spots during the search. If no spot passes,
            // no meteor is created.
            fgl.PlacementCheckFunc = IsValidMeteorPosition;
            if (GlobalFunctions.FindGoodLocation(ph_jig, fgl, out vector, out unitVec))
            {
                // Create the meteor shadow, and start its alarm.
                Meteor shadow = GlobalFunctions.CreateObject("MeteorImpactShadow", ProductVersion.EP3, vector, 0, unitVec, "Sims3.Gameplay.Objects.Miscellaneous.Meteor", null)
                    as Meteor;
                // Only the model is hidden, so the shadow override stays visible.
                shadow.SetHiddenFlags(HiddenFlags.Model);

                // Drops the game to normal speed so the countdown plays out at normal pace.
                Gameflow.SetGameSpeed(Sims3.SimIFace.Gameflow.GameSpeed.Normal, Gameflow.SetGameSpeedContext.Gameplay);
                // Do notification
                Sim selected = PlumbBob.SelectedActor;
                string notificationText = String.Empty;
                if (whileUsingTelescope)
                {
                    notificationText = Meteor.LocalizeString("MeteorStartTelescope", selected);
                }
                else
                {
                    notificationText = Meteor.LocalizeString("MeteorStart", selected);
                }

                // If the camera already targets the meteor's lot, only a plain notification is
                // shown. Otherwise the notification offers to move the camera there, or, when no
                // notification is wanted, the camera moves at once.
                if (Sims3.Gameplay.Core.Camera.CameraTargetWithInLot(shadow.LotCurrent))
                {
                    if (showTNS)
                    {
                        StyledNotification.Format tnsData = new StyledNotification.Format(notificationText, StyledNotification.NotificationStyle.kSystemMessage);
                        StyledNotification.Show(tnsData);
                    }
                }
                else
                {
                    if (showTNS)
                    {
                        Sims3.Gameplay.Core.Camera.CameraNotification.ShowNotificationAndFocusToPoint(ObjectGuid.InvalidObjectGuid, notificationText,
                                shadow.DisplayPosition, kMeteorNotificationCameraLerp, shadow.Level);
                    }
                    else
                    {
                        Sims3.Gameplay.Core.Camera.FocusOnGivenPosition(shadow.Position, kMeteorNotificationCameraLerp, true);
                    }
                }

                Audio.StartObjectSound(shadow.ObjectId, "sting_meteor_forshadow", false);
                // Starts the alarm chain that ends in impact.
                shadow.StartAlarm();
            }
            ph_jig.Destroy();
        }

        /// <summary>
        /// Rejects spots with any ICannotBeDestroyedByMeteor object within the crater radius, and
        /// spots on pool or ocean terrain.
        /// </summary>
        public static bool IsValidMeteorPosition(float posX, float posY, float posZ, float absAngle)
        {
            Vector3 vec = new Vector3(posX, posY, posZ);
            if (Queries.CountObjects<ICannotBeDestroyedByMeteor>(vec, kMeteorCraterRadius) > 0)
            {
                return false;
            }

            TerrainType terrain = World.GetTerrainType(vec);
            if (terrain == TerrainType.Pool || terrain == TerrainType.Ocean)
            {
                return false;
            }

            return true;
        }

        public static bool CreateMeteorShadow(ObjectGuid objId, float duration, float startTime, float endScale, float velocityFraction, float accelerationFactor, float rotation)
        {
            // Engine order: duration, start time, end scale, acceleration, rotation, velocity
            // fraction.
            float[] shadowValues = new float[] { duration, startTime, endScale, accelerationFactor, rotation, velocityFraction };
            return World.ObjectSetVisualOverride(objId, eVisualOverrideTypes.Shadow, shadowValues);
        }

        public static bool RemoveMeteorShadow(ObjectGuid objId)
        {
            // An empty value array with the None override type clears the shadow.
            float[] shadowValues = new float[] { };
            return World.ObjectSetVisualOverride(objId, eVisualOverrideTypes.None, shadowValues);
        }

        public static void StartRandomMeteorTimer()
        {
            if (!GameUtils.IsInstalled(ProductVersion.EP3))
                return;

            // NeverPersisted: this alarm is not saved with the game.
            Meteor.RandomMeteorAlarmHandler = AlarmManager.Global.AddAlarmRepeating(Meteor.kRandomMeteorIntervalTime, TimeUnit.Minutes,
                   new AlarmTimerCallback(Meteor.RandomMeteorCallback), Meteor.kRandomMeteorIntervalTime, TimeUnit.Minutes, "Random Meteor Chance", AlarmType.NeverPersisted, null);
        }

        public static void RandomMeteorCallback()
        {
            // Only the selected sim, and only while outside, can trigger a random meteor.
            Sim sim = PlumbBob.SelectedActor;
            if (sim != null && sim.IsOutside)
            {
                bool rolledChance = RandomUtil.RandomChance01(Meteor.kRandomMeteorChance);

                bool usingTelescope = false;
                // At a telescope whose interaction has passed StandardEntry, the chance is
                // re-rolled with the telescope value. With the defaults that is 10% per 15-minute
                // tick instead of 1%.
                if (sim.CurrentInteraction != null && sim.CurrentInteraction.Target is ITelescope && sim.CurrentInteraction.StandardEntryCalled)
                {
                    rolledChance = RandomUtil.RandomChance01(Meteor.kRandomMeteorChanceUsingTelescope);
                    usingTelescope = true;
                }

                if (rolledChance)
                {
                    // The meteor is aimed at the sim's own position.
                    Meteor.TriggerMeteorEvent(sim.Position, usingTelescope, true);
                }
            }
        }

        public static void DisposeRandomMeteorTimer()
        {
            if (Meteor.RandomMeteorAlarmHandler != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.Global.RemoveAlarm(Meteor.RandomMeteorAlarmHandler);
                Meteor.RandomMeteorAlarmHandler = AlarmHandle.kInvalidHandle;
            }
        }

        /// <summary>
        /// Interaction queued by the broadcaster and by the cringe stage. Most sims flee to a
        /// distance, watch and cringe, while aliens laugh.
        /// </summary>
        private sealed class ReactToMeteor : Interaction<Sim, Meteor>, ICannotStartInPool
        {
            public static readonly InteractionDefinition Singleton = new Definition();

            #region InteractionDefinition

            private sealed class Definition : InteractionDefinition<Sim, Meteor, ReactToMeteor>
            {
                /// <summary>
                /// The test always passes, so the reaction can be queued on any sim.
                /// </summary>
                protected override bool Test(Sim a, Meteor target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }

            #endregion

            [Tunable]
            [TunableComment("Array of traits that run home to react to the meteor.")]
            private static TraitNames[] kRunHomeTraits = new TraitNames[] { TraitNames.Coward };        

            [Tunable]
            [TunableComment("Range 0.0f - 1.0f: Chance a sim without any of the run home traits will run home.")]
            private static float kRunHomeChance = 0.1f;

            [Tunable]
            [TunableComment("Time in sim minutes a sim will run away after routing to the meteor.")]
            private static float[] kRunAwayTimeRange = new float[] { 1f, 15f };

            private static string[] kLaughIdles = new string[] { "a_react_enemyLaugh_x", "a_soc_idle_neutral_laugh", "a_react_giggle_x" };

            /// <summary>
            /// mTimeStamp and mTimeUntilNextLaugh drive the alien laugh timer in AlienLoopCallback.
            /// </summary>
            private DateAndTime mTimeStamp;
            private float mTimeUntilNextLaugh;

            /// <summary>
            /// mIsCringing makes the cringe play once. mRunAwayTime of 0 means the sim will not run
            /// home; otherwise it holds a sim-minute deadline.
            /// </summary>
            private bool mIsCringing;
            private float mRunAwayTime;

            protected override bool Run()
            {
                if (Actor.SimDescription.IsAlien)
                {
                    return RunAlien();
                }

                RequestWalkStyle(Sim.WalkStyle.Run);

                // check to see if we should run away from the scene.
                bool shouldRunHome = false;
                // Pets always run home, as do sims with any kRunHomeTraits trait. Other sims run
                // home with probability kRunHomeChance.
                if (Actor.IsPet || Actor.TraitManager.HasAnyElement(kRunHomeTraits) || RandomUtil.RandomChance01(kRunHomeChance))
                {
                    shouldRunHome = true;
                }

                float distanceSimShouldStayAwayFrom;
                // Sims already in the meteor's room skip this route. The others route to a random
                // distance between the crater and blast radii, for example 3.5 to 15 by default,
                // and the interaction fails if the route fails.
                if (!Lot.AreInSameRoom(Actor, Target))
                {
                    distanceSimShouldStayAwayFrom = RandomUtil.GetFloat(kMeteorCraterRadius, kMeteorBlastZoneRadius);
                    
                    Route route = Actor.CreateRoute();
                    route.SetOption(Route.RouteOption.AllowAlternateGoals, false);
                    route.SetOption(Route.RouteOption.DontIgnoreClosestPath, true);
                    route.PlanToPointRadiusFromPoint(Actor.Position, Target.Position, distanceSimShouldStayAwayFrom);
                    if (!Actor.DoRoute(route))
                    {
                        return false;
                    }
                }

                // Panicking Sims chose to run home too.
                if (shouldRunHome)
                {
                    // Deadline is now plus 1 to 15 minutes by default. CheckAndTriggerCringe
                    // compares it against the clock.
                    mRunAwayTime = SimClock.ElapsedTime(TimeUnit.Minutes) + RandomUtil.GetFloat(kRunAwayTimeRange[0], kRunAwayTimeRange[1]);
                }

                // Now turn to face the meteorite.
                if (!Actor.RouteTurnToFace(Target.Position))
                {
                    return false;
                }

                // Running stops before the animation state machine starts.
                ClearRequestedWalkStyles();

                StandardEntry();
                EnterStateMachine("meteorite", "Enter", "x");
                AnimateSim("SkyIsFallingLoop");

                // Checked once before the loop so a sim arriving during the cringe stage cringes
                // at once.
                CheckAndTriggerCringe();

                BeginCommodityUpdates();
                // ReactionLoop is called each loop tick until an exit reason is set.
                bool succeeded = DoLoop(ExitReason.Default, new InsideLoopFunction(ReactionLoop), mCurrentStateMachine);
                EndCommodityUpdates(succeeded);

                // Humans play Shocked unless the loop ended by running home (StageComplete) or by
                // cancellation.
                if (Actor.IsHuman && !Actor.HasExitReason(ExitReason.StageComplete) && !Actor.HasExitReason(ExitReason.Canceled))
                {
                    AnimateSim("Shocked");
                }

                AnimateSim("Exit");
                StandardExit();

                // StageComplete comes only from the run-away deadline in CheckAndTriggerCringe.
                if (Actor.HasExitReason(ExitReason.StageComplete))
                {
                    RequestWalkStyle(Sim.WalkStyle.Run);
                    Route r = Actor.CreateRoute();
                    r.SetOption(Route.RouteOption.AllowAlternateGoals, false);

                    // Try to route back home.
                    if (Actor.LotHome != null)
                    {
                        // Clears the StageComplete reason so it does not carry into the routes
                        // below.
                        Actor.ClearExitReasons();

                        RoutePlanResult result;
                        // Humans aim within 3 of a point inside their home lot. Pets aim within 15
                        // of the meteor. If planning or routing fails, MakeSimGoHome is used
                        // instead.
                        if (Actor.IsHuman)
                        {
                            Vector3 pointInLot = World.LotGetPtInside(Actor.LotHome.LotId);
                            result = r.PlanToPointRadius(pointInLot, 3f);
                        }
                        else
                        {
                            result = r.PlanToPointRadius(Target.Position, 15f);
                        }

                        if (!result.Succeeded() || !Actor.DoRoute(r))
                        {
                            succeeded = Sim.MakeSimGoHome(Actor, false);
                        }
                        else
                        {
                            succeeded = true;
                        }
                    }
                    // Try to route away.
                    else
                    {
                        // Sims with no home lot route 20 to 100 away, and succeeded keeps the
                        // loop's result.
                        Actor.RouteAway(20f, 100f, true, GetPriority(), Autonomous, CancellableByPlayer, Hidden, RouteDistancePreference.NoPreference);
                    }
                }

                return succeeded;
            }

            public void ReactionLoop(StateMachineClient smc, InteractionInstance.LoopData ld)
            {
                CheckAndTriggerCringe();
            }

            /// <summary>
            /// The run-away deadline is checked first. Otherwise, once the meteor's cringe flag is
            /// set, humans play Cringe and pets are startled and end the interaction, each only
            /// once.
            /// </summary>
            private void CheckAndTriggerCringe()
            {
                if (mRunAwayTime > 0f && mRunAwayTime < SimClock.ElapsedTime(TimeUnit.Minutes))
                {
                    Actor.AddExitReason(ExitReason.StageComplete);
                }
                else if (Target.SimsShouldCringe && !mIsCringing)
                {
                    mIsCringing = true;

                    if (Actor.IsHuman)
                    {
                        AnimateSim("Cringe");
                    }
                    else
                    {
                        PetStartleBehavior.StartlePet(Actor, StartleType.Meteor, Target, false, Sims3.SimIFace.Enums.PetStartleReactionType.Panic);
                        Actor.AddExitReason(ExitReason.Finished);
                    }
                }
            }

            public override void Cleanup()
            {
                // Releases the Run walk style even on paths where Run returned early after
                // requesting it.
                UnrequestWalkStyle(Sim.WalkStyle.Run);
                base.Cleanup();
            }

            /// <summary>
            /// Aliens run to a radial range set by SummonMeteor tunables, turn to face the meteor,
            /// and loop laughing until impact.
            /// </summary>
            private bool RunAlien()
            {
                RequestWalkStyle(Sim.WalkStyle.Run);

                // Alien routes away immediately
                Actor.RouteToPointRadialRange(Target.Position, SummonMeteor.kRouteAwayRadius[0], SummonMeteor.kRouteAwayRadius[1]);

                Actor.RouteTurnToFace(Target.Position);

                UnrequestWalkStyle(Sim.WalkStyle.Run);

                StandardEntry();
                BeginCommodityUpdates();

                mTimeStamp = SimClock.CurrentTime();
                // The first laugh delay is drawn from the same SummonMeteor range used for later
                // laughs.
                mTimeUntilNextLaugh = RandomUtil.GetFloat(SummonMeteor.kTimeBetweenLaughs[0], SummonMeteor.kTimeBetweenLaughs[1]);

                bool result = DoLoop(ExitReason.Default, new InsideLoopFunction(AlienLoopCallback), mCurrentStateMachine);

                EndCommodityUpdates(result);
                StandardExit();

                return result;
            }
                        
            public void AlienLoopCallback(StateMachineClient smc, InteractionInstance.LoopData ld)
            {
                // Impact or destruction of the meteor triggers a final laugh and ends the loop.
                if (Target.HasBeenDestroyed || Target.mHasImpacted)
                {
                    Actor.PlaySoloAnimation("a_react_laughAt_standing_x");
                    Actor.AddExitReason(ExitReason.Finished);
                }

                // Subtracts the Minute component of the time since the last tick, then resets the
                // stamp. When the countdown reaches zero, a random laugh idle plays and a new
                // delay is drawn.
                DateAndTime time = SimClock.CurrentTime() - mTimeStamp;
                mTimeUntilNextLaugh -= time.Minute;
                if (mTimeUntilNextLaugh <= 0f)
                {
                    Actor.PlaySoloAnimation(RandomUtil.GetRandomStringFromList(kLaughIdles));
                    mTimeUntilNextLaugh = RandomUtil.GetFloat(SummonMeteor.kTimeBetweenLaughs[0], SummonMeteor.kTimeBetweenLaughs[1]);
                }
                mTimeStamp = SimClock.CurrentTime();
            }
        }
    }
}
