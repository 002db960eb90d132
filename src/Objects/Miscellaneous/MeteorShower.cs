/*
 * Runs a meteor strike as a world object. A static repeating timer rolls a chance at intervals; on
 * a hit it finds a flat outdoor spot near an active-household sim or on a random lot and creates a
 * MeteorShower there. That instance's persisted alarms form a chain: a reaction phase, a cringe
 * phase, a falling effect and then impact. Meanwhile a self-renewing lightning alarm strikes
 * random outdoor points in the blast zone. Impact shakes the camera, pushes outdoor sims out of
 * the crater, leaves meteorites, singes sims, breaks or chars objects and starts fires, then
 * removes the shadow and destroys the object; a nested interaction makes sims watch, cringe and
 * maybe run home.
 */
using System;
using System.Collections.Generic;

using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

using Queries = Sims3.Gameplay.Queries;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.TimeTravel;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Pools;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.Gameplay;

namespace Sims3.Gameplay.Objects.Miscellaneous
{
    /// <summary>
    /// Each instance is one pending impact at its own Position. The instance fields and alarms
    /// drive that impact, while the static members manage the global random timer that creates new
    /// instances.
    /// </summary>
    public class MeteorShower : GameObject
    {
        /// <summary>
        /// Prefix for every localization key built by the LocalizeString helpers below.
        /// </summary>
        private static readonly string sLocalizationKey = "Gameplay.Objects.Miscellaneous/MeteorShower";

        /// <summary>
        /// Parameters handed to the ReactionBroadcaster that StartBroadcaster creates; they decide
        /// which sims get MeteorShowerReactionCallback.
        /// </summary>
        [Tunable]
        public static ReactionBroadcasterParams kMeteorShowerReactionBroadcastParams = new ReactionBroadcasterParams();

        #region Meteor Storm Tunables

        [Tunable]
        [TunableComment("The min time in sim minutes between the initial trigger of the meteor event or previous lightning strike and next lightning strikes.")]
        public static float kMeteorShowerMinLightningTime = 3;

        [Tunable]
        [TunableComment("The max time in sim minutes between the initial trigger of the meteor event or previous lightning strike and next lightning strikes.")]
        public static float kMeteorShowerMaxLightningTime = 6;

        /// <summary>
        /// Total time from trigger to collision is this plus the fixed 3-minute fall alarm. With
        /// defaults the chain is 20 + 10 + 3 = 33 minutes, and OnStartup uses the same 33 for the
        /// shadow.
        /// </summary>
        [Tunable]
        [TunableComment("The time in sim minutes between the initial trigger of the meteor event to its impact.")]
        public static float kMeteorShowerLifetime = 30;

        /// <summary>
        /// StartAlarm waits the lifetime minus this value before the cringe phase, so with defaults
        /// the first alarm fires at 30 - 10 = 20 minutes.
        /// </summary>
        [Tunable]
        [TunableComment("The time in sim minutes before impact that sims should start playing the cringe animations if they're in the blast zone.")]
        public static float kCringeAnimationTime = 10;

        /// <summary>
        /// Sims inside this radius are cancelled into reacting during the cringe phase and moved at
        /// impact. ReactToMeteorShower also uses it as the nearest distance a watcher will stand.
        /// </summary>
        [Tunable]
        [TunableComment("Everything within this radius will be moved.")]
        public static float kMeteorShowerCraterRadius = 3.5f;

        /// <summary>
        /// Used as a half-width, not only a radius: GetRandomPositionInBlastZone picks x and z
        /// offsets in [-15, 15], so candidate spots fill a 30 by 30 square. It is also the farthest
        /// distance a watcher routes to.
        /// </summary>
        [Tunable]
        [TunableComment("Everything within this radius will be singed, burned, or detonated.")]
        public static float kMeteorShowerBlastZoneRadius = 15;

        /// <summary>
        /// Index 0 is the lower bound and index 1 the upper bound passed to RandomUtil.GetInt; the
        /// two meteorite ranges below follow the same layout.
        /// </summary>
        [Tunable]
        [TunableComment("Range of fires to spawn.")]
        public static int[] kFiresSpawned = new int[] { 5, 10 };

        [Tunable]
        [TunableComment("Range of small meteorites to spawn.")]
        public static int[] kSmallMeteoritesSpawned = new int[] { 1, 4 };

        [Tunable]
        [TunableComment("Range of medium meteorites to spawn.")]
        public static int[] kMediumMeteoritesSpawned = new int[] { 1, 4 };

        /// <summary>
        /// Period of the repeating global alarm that calls RandomMeteorShowerCallback; the first
        /// roll also waits this long.
        /// </summary>
        [Tunable]
        [TunableComment("Time, in minutes, to wait before rolling to see if we randomly spawn a meteor.")]
        public static float kRandomMeteorShowerIntervalTime = 15;

        /// <summary>
        /// Rolled once per interval. With the defaults there are four rolls per sim hour at 1%
        /// each.
        /// </summary>
        [Tunable]
        [TunableComment("Percent chance (between 0 and 1) of the sim triggering a meteor to fall.")]
        public static float kRandomMeteorShowerChance = .01f;

        /// <summary>
        /// Only applies after the roll above succeeds. With defaults a given 15-minute roll targets
        /// a household sim with chance 0.01 × 0.45 = 0.0045, and a random lot with chance 0.0055.
        /// </summary>
        [Tunable]
        [TunableComment("Percent chance (between 0 and 1) of the sim triggering a meteor to fall at a household member's position while outside.  Otherwise it will fall on random lot.")]
        public static float kChanceToDropMeteorOnHouseholdMember = .45f;

        //vfx
        [Tunable]
        [TunableComment("Parameters for the meteor shadow - { end scale, velocity fraction, acceleration factor, rotation speed }")]
        private static float[] kMeteorShowerShadowTuningValues = { 2f, .3f, .01f, 0.5f };

        /// <summary>
        /// The camera's distance to the impact is clamped into this range before it is mapped onto
        /// kCameraIntensityRange.
        /// </summary>
        [Tunable, TunableComment("If the camera distance is closer than the first value, the camera will shake at full intensity.  " +
        "It will linearly decrease until the second value.  If the camera is further than the second value, it won't shake at all.")]
        private static float[] kCameraShakeDistanceRange = { 10f, 100f };

        [Tunable, TunableComment("The min/max intensity that the camera should shake.  " +
        "If the minimum value is not 0, the camera will shake that much regardless of how far away it is.")]
        private static float[] kCameraIntensityRange = { .01f, 1f };

        [Tunable]
        [TunableComment("The duration of the camera shake in seconds.")]
        private static float kCameraShakeDuration = 4;

        /// <summary>
        /// Delay of the one-shot alarm set by TemporaryDisableMeteorShower before
        /// StartRandomMeteorShowerTimer restores the repeating roll.
        /// </summary>
        [Tunable]
        [TunableComment("Description:  [Float] Time, in minutes, to wait before re-enabling the chance to randomly spawn a meteor storm after its been disabled [by defense grid, etc.].")]
        private static float kMeteorShowerDisabledIntervalTime = 240;

        //MUXing for worlds
        [Tunable]
        [TunableComment("Positive float 0-1.0f. The multiplier for the value of meteorites in the future world.")]
        private static float kFutureWorldMuxCost = 0.1f;

        #endregion

        /// <summary>
        /// Property-stream key under which ExportContent and ImportContent store mSimsShouldCringe.
        /// </summary>
        private const uint kSimsShouldCringeKey = 156605463u;

        #region WorldData
        /// <summary>
        /// Created in OnStartup and disposed in StopBroadcasterAndAlarm; it pushes
        /// ReactToMeteorShower onto sims it picks up.
        /// </summary>
        private ReactionBroadcaster mMeteorShowerReactionBroadcaster;
        /// <summary>
        /// Flipped to true once, when the cringe phase begins. It is persisted so a reloaded meteor
        /// keeps watchers cringing.
        /// </summary>
        private bool mSimsShouldCringe = false;
        public bool mHasImpacted;
        /// <summary>
        /// Holds whichever stage alarm is pending: update-reactions, fall-to-earth or collision.
        /// Each callback overwrites it with the next stage, so StopBroadcasterAndAlarm only ever
        /// needs to remove one.
        /// </summary>
        private AlarmHandle mMeteorShowerLifeAlarmHandler = AlarmHandle.kInvalidHandle;
        /// <summary>
        /// Reassigned by every lightning strike, because each strike schedules the next one.
        /// </summary>
        private AlarmHandle mMeteorShowerLightningAlarmHandler = AlarmHandle.kInvalidHandle;
        /// <summary>
        /// Shared by the repeating roll alarm and the one-shot re-enable alarm; whichever is
        /// pending is the one stored here, so removal code works for both.
        /// </summary>
        public static AlarmHandle RandomMeteorShowerAlarmHandler = AlarmHandle.kInvalidHandle;
        #endregion

        #region Misc
        /// <summary>
        /// Set true when the repeating random timer starts and false when
        /// TemporaryDisableMeteorShower pauses it.
        /// </summary>
        public static bool mIsActivelyFalling = false;

        /// <summary>
        /// Builds "&lt;sLocalizationKey&gt;:&lt;name&gt;", e.g. name "Foo" becomes
        /// "Gameplay.Objects.Miscellaneous/MeteorShower:Foo", and localizes it with the parameters.
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(MeteorShower.sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Same key format as the overload above, but passes the gender flag through to
        /// Localization.
        /// </summary>
        private static string LocalizeString(bool isFemale, string name, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, MeteorShower.sLocalizationKey + ":" + name, parameters);
        }
        #endregion

        #region Properties

        /// <summary>
        /// This returns whether or not the sims in the blast zone radius should play
        /// the "cringe" animation because the meteor is about to land.
        /// </summary>
        public bool SimsShouldCringe { get { return mSimsShouldCringe; } }

        #endregion

        #region Overrides

        /// <summary>
        /// Starts the reaction broadcaster and recreates the meteor shadow, taking into
        /// account the time already elapsed on the meteor's life alarm.
        /// </summary>
        public override void OnStartup()
        {
            StartBroadcaster();
            // Shadow duration is the full 33-minute chain converted to ticks and scaled by 1/30:
            // 30 minutes of lifetime plus the 3-minute fall.
            float alarmFinalTime = SimClock.ConvertToTicks(MeteorShower.kMeteorShowerLifetime + 3, TimeUnit.Minutes) * (1f / 30f);
            float meteorAlarmTimeLeft = 0;

            if (mMeteorShowerLifeAlarmHandler != AlarmHandle.kInvalidHandle)   // this shouldn't occur, but check for it anyway
            {
                // Remaining minutes on the current stage alarm are converted the same way and
                // subtracted from the full duration, giving the shadow a starting offset; with no
                // live alarm the offset stays 0.
                meteorAlarmTimeLeft = GetTimeLeft(mMeteorShowerLifeAlarmHandler, TimeUnit.Minutes);
                meteorAlarmTimeLeft = alarmFinalTime - (SimClock.ConvertToTicks(meteorAlarmTimeLeft, TimeUnit.Minutes) * (1f / 30f));
            }

            // The four tuning values are passed in array order: end scale, velocity fraction,
            // acceleration factor, rotation speed.
            Meteor.CreateMeteorShadow(ObjectId, alarmFinalTime, meteorAlarmTimeLeft,
                MeteorShower.kMeteorShowerShadowTuningValues[0], MeteorShower.kMeteorShowerShadowTuningValues[1],
                MeteorShower.kMeteorShowerShadowTuningValues[2], MeteorShower.kMeteorShowerShadowTuningValues[3]);
        }

        public override void Dispose()
        {
            // Removes the broadcaster and any pending stage or lightning alarm before the base
            // object is torn down, so no callback fires on a disposed object.
            StopBroadcasterAndAlarm();
            base.Dispose();
        }

        public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
        {
            bool ret = base.ExportContent(resKeyTable, objIdTable, writer);
            // Only the cringe flag is written here; the alarms are AlwaysPersisted and restore
            // themselves.
            ret = writer.WriteBool(MeteorShower.kSimsShouldCringeKey, mSimsShouldCringe);
            return ret;
        }

        public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
        {
            bool ret = base.ImportContent(resKeyTable, objIdTable, reader);
            // The third argument is the fallback, so data saved without the key loads as not
            // cringing.
            ret = reader.ReadBool(MeteorShower.kSimsShouldCringeKey, out this.mSimsShouldCringe, false);
            return ret;
        }

        #endregion

        #region Alarms and Callbacks

        /// <summary>
        /// Starts both alarm chains for a new meteor; TriggerMeteorShowerEvent calls it right after
        /// creating the object. The life chain advances stage by stage, while the lightning alarm
        /// keeps rescheduling itself until removed.
        /// </summary>
        public void StartAlarm()
        {
            mMeteorShowerLifeAlarmHandler = AddAlarm(MeteorShower.kMeteorShowerLifetime - MeteorShower.kCringeAnimationTime,
                TimeUnit.Minutes, MeteorShowerUpdateReactionsCallback, "MeteorShower alarm", AlarmType.AlwaysPersisted);

            float time = RandomUtil.GetFloat(MeteorShower.kMeteorShowerMinLightningTime, MeteorShower.kMeteorShowerMaxLightningTime);
            mMeteorShowerLightningAlarmHandler = AddAlarm(time,
                TimeUnit.Minutes, MeteorShowerLightningCallback, "MeteorShower Lightning alarm", AlarmType.AlwaysPersisted);
            // The lightning callback calls Simulator.Sleep, so the alarm is marked as one that may
            // yield.
            AlarmWillYield(mMeteorShowerLightningAlarmHandler);
        }

        public void StartBroadcaster()
        {
            mMeteorShowerReactionBroadcaster = new ReactionBroadcaster(this, MeteorShower.kMeteorShowerReactionBroadcastParams, MeteorShowerReactionCallback);
        }

        public void StopBroadcasterAndAlarm()
        {
            // Each member is cleared after release, so calling this twice, or before StartAlarm,
            // does nothing extra.
            if (mMeteorShowerReactionBroadcaster != null)
            {
                mMeteorShowerReactionBroadcaster.Dispose();
                mMeteorShowerReactionBroadcaster = null;
            }

            if (mMeteorShowerLifeAlarmHandler != AlarmHandle.kInvalidHandle)
            {
                RemoveAlarm(mMeteorShowerLifeAlarmHandler);
                mMeteorShowerLifeAlarmHandler = AlarmHandle.kInvalidHandle;
            }

            if (mMeteorShowerLightningAlarmHandler != AlarmHandle.kInvalidHandle)
            {
                RemoveAlarm(mMeteorShowerLightningAlarmHandler);
                mMeteorShowerLightningAlarmHandler = AlarmHandle.kInvalidHandle;
            }
        }

        /// <summary>
        /// Any non-alien sim the broadcaster reaches is queued to react. Aliens are queued only
        /// when on the same lot, and that is compared by lot id.
        /// </summary>
        private static void MeteorShowerReactionCallback(Sim s, ReactionBroadcaster rb)
        {
            // aliens only react when they are on the meteor's lot
            if (!s.SimDescription.IsAlien || s.LotCurrent.LotId == rb.BroadcastingObject.LotCurrent.LotId)
            {
                // Created at NonCriticalNPCBehavior priority and added next, so the sim's current
                // action is not cancelled.
                InteractionInstance reactToMeteorShower = MeteorShower.ReactToMeteorShower.Singleton.CreateInstance(rb.BroadcastingObject, s,
                    new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior), false, true);
                s.InteractionQueue.AddNext(reactToMeteorShower);
            }
        }

        /// <summary>
        /// Stage two, fired at lifetime minus cringe time. It schedules the fall for
        /// kCringeAnimationTime later and raises the flag that watchers poll.
        /// </summary>
        public void MeteorShowerUpdateReactionsCallback()
        {
            mMeteorShowerLifeAlarmHandler = AddAlarm(MeteorShower.kCringeAnimationTime, 
                TimeUnit.Minutes, MeteorShowerFallToEarthCallback, "MeteorShower alarm", AlarmType.AlwaysPersisted);

            mSimsShouldCringe = true;

            // Copied into a list so that cancelling interactions while iterating cannot disturb
            // the query result.
            List<Sim> objs = new List<Sim>(Queries.GetObjects<Sim>(Position, MeteorShower.kMeteorShowerCraterRadius));

            foreach (Sim s in objs)
            {
                // Sims already reacting are left alone, so their current route and animation keep
                // going. Every other sim in the crater loses its whole queue and gets the reaction
                // pushed at its inherited priority.
                if (!(s.InteractionQueue.GetHeadInteraction() is ReactToMeteorShower))
                {
                    s.InteractionQueue.CancelAllInteractions();
                    s.InteractionQueue.AddNext(MeteorShower.ReactToMeteorShower.Singleton.CreateInstance(this, s, s.InheritedPriority(), false, true));
                }
            }
        }

        /// <summary>
        /// Stage three: the collision is scheduled 3 minutes out, matching the +3 that OnStartup
        /// adds. Collision sleeps, so this alarm is also marked as yielding.
        /// </summary>
        public void MeteorShowerFallToEarthCallback()
        {
            mMeteorShowerLifeAlarmHandler = AddAlarm(3, 
                TimeUnit.Minutes, MeteorShowerCollisionCallback, "MeteorShower alarm", AlarmType.AlwaysPersisted);
            AlarmWillYield(mMeteorShowerLifeAlarmHandler) ;

            // One-shot falling effect placed at the impact point with the object's orientation.
            VisualEffect meteor = VisualEffect.Create("ep2meteorShower");
            meteor.SetPosAndOrient(Position, ForwardVector, UpVector);
            meteor.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition);
        }

        /// <summary>
        /// Rescheduling happens first, so the next strike is queued 3–6 minutes out even if the
        /// work below leaves early. The chain stops only when StopBroadcasterAndAlarm removes the
        /// handle.
        /// </summary>
        public void MeteorShowerLightningCallback()
        {
            float time = RandomUtil.GetFloat(MeteorShower.kMeteorShowerMinLightningTime, MeteorShower.kMeteorShowerMaxLightningTime);
            mMeteorShowerLightningAlarmHandler = AddAlarm(time, 
                TimeUnit.Minutes, MeteorShowerLightningCallback, "MeteorShower Lightning alarm", AlarmType.AlwaysPersisted);
            AlarmWillYield(mMeteorShowerLightningAlarmHandler);

            // A temporary one-person jig serves only as the footprint for the placement search and
            // is destroyed as soon as a spot is chosen.
            GameObject obj = GlobalFunctions.CreateObject("SocialJigOnePerson", Vector3.Empty) as GameObject;
            Vector3 placement = Vector3.Empty;
            placement = GetRandomPositionInBlastZone(obj);
            if (obj != null)
            {
                obj.Destroy();
            }
            // Vector3.Invalid means ten tries found no outdoor spot; that strike is skipped and
            // only the next alarm remains.
            if (placement != Vector3.Invalid)
            {
                VisualEffect thunder = VisualEffect.Create("ep11LightningHit_main");
                thunder.SetPosAndOrient(placement, Vector3.UnitX, Vector3.UnitY);
                thunder.SubmitOneShotEffect(VisualEffect.TransitionType.SoftTransition);
                Audio.StartSound("thunder_future", placement);  // near event file can't be played within range of future world (dystopia), so play the default sound

                LotLocation loc = new LotLocation();
                // A lot id of 0 means the point is on no lot, so no tile is burned and no pets are
                // startled.
                ulong lotId = World.GetLotLocation(placement, ref loc);
                if (lotId != 0)
                {
                    FireManager.BurnTile(lotId, loc);

                    Lot lot = LotManager.GetLot(lotId);
                    if (lot != null)
                    {
                        PetStartleBehavior.CheckForStartle(lot, StartleType.Lightning);
                    }

                }

                // Thunder follows the flash after a 30-tick sleep. The future-world check picks
                // the sound, because the near variant is not used there.
                Simulator.Sleep(30);

                if (CauseEffectService.IsDystopiaWorld)
                {
                    Audio.StartSound("thunder_future", placement);
                }
                else
                {
                    Audio.StartSound("thunder_near", placement);
                }

                float[] cameraShakeTuning = SeasonsManager.GetCameraShakeTuningValues();
                // Lightning reuses the seasons camera-shake tuning, index 0 then index 1, instead
                // of the distance-scaled impact shake.
                CameraController.Shake(cameraShakeTuning[0], cameraShakeTuning[1]);
            }


        }
        #endregion

        /// <summary>
        /// Breaks a repairable object only if nobody is using it, it is not already broken and it
        /// is not a scratchable repairable. Separately, it chars objects whose fire type is Chars.
        /// The two effects are independent, so one object can get both.
        /// </summary>
        public static void DoDestructiveBehavior(GameObject obj, bool shouldCheckForRandomDetonate)
        {
            RepairableComponent repairable = obj.Repairable;
            bool inUse = obj.InUse;

            // if object is repairable but not in use, break it
            if (!inUse && repairable != null && !repairable.Broken && !(repairable is ScratchableRepairable))
            {
                repairable.BreakObject();
            }

            if (obj.GetFireType() == FireType.Chars)
            {
                obj.Charred = true;
            }
        }

        public void MeteorShowerCollisionCallback()
        {
            // This is the last stage, so the handle is cleared first; Dispose then has nothing
            // left to remove for it.
            mMeteorShowerLifeAlarmHandler = AlarmHandle.kInvalidHandle;

            // The outer finally removes the shadow and destroys this object even if any impact
            // step throws.
            try
            {
                //camera shake calc
                Vector3 distance = CameraController.GetPosition() - Position;
                float dist = distance.Length();
                // The distance is clamped to [10, 100] and mapped from the distance range onto the
                // intensity range; subtracting that from the maximum intensity makes nearer
                // cameras shake harder. With defaults, a camera 10 units away gives 1 − 0.01 =
                // 0.99 and one 100 or more away gives 0.
                dist = Math.Max(dist, kCameraShakeDistanceRange[0]);
                dist = Math.Min(dist, kCameraShakeDistanceRange[1]);
                float shakeFactor = kCameraIntensityRange[1] - (MathHelpers.LinearInterpolate
                    (kCameraShakeDistanceRange[0], kCameraShakeDistanceRange[1], kCameraIntensityRange[0], kCameraIntensityRange[1], dist));

                //shake for the impact
                CameraController.Shake(shakeFactor, MeteorShower.kCameraShakeDuration);

                // The shadow object is hidden at impact; it stays alive until the finally block
                // destroys it.
                SetHiddenFlags(HiddenFlags.All);
                mHasImpacted = true;    // set this so the Get/Clear autonomy masks are correct
                // Copied into a list before the loop, because the loop moves sims.
                List<GameObject> objs = new List<GameObject>(Queries.GetObjects<GameObject>(Position, MeteorShower.kMeteorShowerCraterRadius));

                foreach (GameObject o in objs)
                {
                    if (o.IsOutside && !(o is MeteorShower))
                    {
                        Sim p = o as Sim;
                        if (p != null && !p.SimDescription.IsAlien) // don't move aliens in meteor impact
                        {
                            p.InteractionQueue.CancelAllInteractions();
                            Vector3 positionForSim = p.Position;
                            Vector3 forwardVector = p.ForwardVector;
                            // The search is bounded by the crater radius. If no spot is found the
                            // sim's queue has still been cancelled, but the sim stays where it is.
                            if (GlobalFunctions.FindGoodLocationNearby(p, ref positionForSim, ref forwardVector, kMeteorShowerCraterRadius, GlobalFunctions.FindGoodLocationStrategies.All, FindGoodLocationBooleans.None))
                            {
                                // Sims in a posture whose container is another object, such as a
                                // seat, are reset and unparented first so they can be moved.
                                if (p.Posture != p.Standing && p.Posture.Container != p)
                                {
                                    p.SetObjectToReset();
                                    p.UnParent();

                                    // When we use SetPosition below, the sim may think it still has a route to follow.
                                    // Clear it out to prevent many errors/asserts/crashes...
                                    IGameObject container = p.Posture.Container;
                                    if (container.IsActorUsingMe(p))
                                    {
                                        container.RemoveFromUseList(p);
                                    }
                                }

                                // The sim is teleported rather than routed, so the move happens
                                // this frame.
                                p.SetPosition(positionForSim);
                                p.SetForward(forwardVector);
                            }
                        }
                    }
                }

                // Yields once so the moves and resets above take effect before meteorites are
                // placed on the ground.
                Simulator.Sleep(0);

                // The big meteorite is placed before the blast sweep, so the RockGemMetalBase
                // exclusion below also covers it.
                CreateMeteoriteAndBurnImpactZone();

                // Second query, over the wider blast radius. It runs after the meteorites exist,
                // so they show up in it and are filtered out.
                objs = new List<GameObject>(Queries.GetObjects<GameObject>(Position, MeteorShower.kMeteorShowerBlastZoneRadius));
                foreach (GameObject o in objs)
                {
                    if (o.IsOutside && !(o is MeteorShower) && !(o is RockGemMetalBase)) // don't detonate the meteorites
                    {
                        Sim p = o as Sim;
                        if (p != null)
                        {
                            // Only living, present, non-alien, non-ghost sims aged child or above
                            // are singed; the Grim Reaper and sims moving to another lot are
                            // skipped.
                            if (!p.SimDescription.IsAlien && !p.IsDying() && !p.SimDescription.IsGhost && !(p.Service is GrimReaper) && !p.MovingToOtherLot && p.SimDescription.ChildOrAbove)
                            {
                                // The Singed buff, the forced Singed outfit and an immediate
                                // Shocked reaction are applied together.
                                p.BuffManager.AddElement(BuffNames.Singed, Origin.FromMeteor);
                                p.SwitchToOutfitWithoutSpin(Sim.ClothesChangeReason.Force, OutfitCategories.Singed);
                                p.PlayReaction(ReactionTypes.Shocked, ReactionSpeed.Immediate);
                            }
                        }
                        else
                        {
                            // Every outdoor non-sim in the blast zone, apart from meteors and
                            // rocks, may be broken or charred.
                            DoDestructiveBehavior(o, false);
                        }
                    }
                }

                // One jig serves every placement search below, and the inner finally destroys it
                // even if spawning throws.
                GameObject obj = GlobalFunctions.CreateObject("SocialJigOnePerson", Vector3.Empty) as GameObject;
                try
                {
                    Vector3 placement = Vector3.Empty;
                    // Each fire gets its own random outdoor spot; spots that fail are simply
                    // skipped, so fewer fires than rolled may appear.
                    int numFires = RandomUtil.GetInt(kFiresSpawned[0], kFiresSpawned[1]);
                    for (int i = 0; i < numFires; i++)
                    {
                        placement = GetRandomPositionInBlastZone(obj);
                        if (placement != Vector3.Invalid)
                        {
                            FireManager.AddFire(placement);
                        }
                    }

                    GameObject newMeteor = null;
                    LotLocation loc = LotLocation.Invalid;
                    ulong lotId = 0;
                    int numMeteors = RandomUtil.GetInt(kSmallMeteoritesSpawned[0], kSmallMeteoritesSpawned[1]);
                    for (int i = 0; i < numMeteors; i++)
                    {
                        placement = GetRandomPositionInBlastZone(obj);
                        if (placement != Vector3.Invalid)
                        {
                            // Small rocks use the MeteorMedium resource with SpaceRockSmall data.
                            // Each placed rock is made a come-and-see target and burns its own
                            // tile.
                            RgmInitParameters param = new RgmInitParameters(RockGemMetal.SpaceRockSmall);
                            newMeteor = GlobalFunctions.CreateAtGoodLocation("MeteorMedium", param, new World.FindGoodLocationParams(placement)) as GameObject;
                            if (newMeteor != null)
                            {
                                ComeAndSeeComponent.AddComeAndSeeComponent(newMeteor, ComeAndSeeType.Meteorite);

                                lotId = World.GetLotLocation(newMeteor.Position, ref loc);

                                FireManager.BurnTile(lotId, loc);

                                if (CauseEffectService.IsDystopiaWorld)
                                {
                                    // In the future world the value is scaled down: with the 0.1
                                    // multiplier, a rock costing 500 passes (int)(50) + 1 = 51.
                                    // The +1 keeps the value at least 1 for cheap rocks.
                                    newMeteor.InitialStoreDepreciation((int)(newMeteor.Cost * MeteorShower.kFutureWorldMuxCost) + 1);
                                }
                            }

                        }
                    }

                    numMeteors = RandomUtil.GetInt(kMediumMeteoritesSpawned[0], kMediumMeteoritesSpawned[1]);
                    for (int i = 0; i < numMeteors; i++)
                    {
                        placement = GetRandomPositionInBlastZone(obj);
                        if (placement != Vector3.Invalid)
                        {
                            // Medium rocks use the MeteorLarge resource with SpaceRockMedium data;
                            // they follow the same steps as the small ones.
                            RgmInitParameters param = new RgmInitParameters(RockGemMetal.SpaceRockMedium);
                            newMeteor = GlobalFunctions.CreateAtGoodLocation("MeteorLarge", param, new World.FindGoodLocationParams(placement)) as GameObject;
                            if (newMeteor != null)
                            {
                                ComeAndSeeComponent.AddComeAndSeeComponent(newMeteor, ComeAndSeeType.Meteorite);

                                lotId = World.GetLotLocation(newMeteor.Position, ref loc);

                                FireManager.BurnTile(lotId, loc);

                                if (CauseEffectService.IsDystopiaWorld)
                                {
                                    newMeteor.InitialStoreDepreciation((int)(newMeteor.Cost * MeteorShower.kFutureWorldMuxCost) + 1);
                                }
                            }

                        }
                    }
                }
                finally
                {
                    obj.Destroy();
                }
            }
            finally
            {
                // Runs whether or not the impact finished, so no shadow or half-finished meteor
                // object is left behind.
                Meteor.RemoveMeteorShadow(ObjectId);
                Destroy();
            }
        }

        /// <summary>
        /// Places the single large meteorite at the impact point and clears and scorches the ground
        /// around it.
        /// </summary>
        protected void CreateMeteoriteAndBurnImpactZone()
        {
            RgmInitParameters param = new RgmInitParameters(RockGemMetal.SpaceRockLarge);
            // The huge meteorite is placed near this object's Position by the good-location
            // search, so it may land a little off-centre.
            GameObject largeMeteor = GlobalFunctions.CreateAtGoodLocation("MeteorHuge", param, new World.FindGoodLocationParams(Position)) as GameObject;
            // If the meteorite could not be placed, the impact zone is still burned around this
            // object's own position.
            ComeAndSeeComponent.AddComeAndSeeComponent(largeMeteor, ComeAndSeeType.Meteorite);

            // Cost scaling in the future world uses the same (int)(Cost × multiplier) + 1 formula
            // as the smaller rocks.
            if (largeMeteor != null && CauseEffectService.IsDystopiaWorld)
            {
                largeMeteor.InitialStoreDepreciation((int)(largeMeteor.Cost * MeteorShower.kFutureWorldMuxCost) + 1);
            }

            LotLocation loc = LotLocation.Invalid;
            // The burned tile follows where the meteorite actually landed, or this object's
            // position when none was created.
            ulong lotId = World.GetLotLocation(largeMeteor != null ? largeMeteor.Position : Position, ref loc);

            FireManager.BurnTile(lotId, loc);

            // Clears a 7×7 area around the impact tile before the burn ring below.
            RemoveLeavesAndPuddles(lotId, loc);

            // Offsets −1 to 1 on both axes burn the 3×3 block centred on the impact tile,
            // including the tile itself.
            for (int i = -1; i < 2; i++)
            {
                for (int j = -1; j < 2; j++)
                {
                    LotLocation tmpLoc = loc;
                    tmpLoc.mX += i;
                    tmpLoc.mZ += j;
                    FireManager.BurnTile(lotId, tmpLoc);
                }
            }
        }

        /// <summary>
        /// Sweeps the 49 tiles from (x−3, z−3) to (x+3, z+3) on the impact tile's level and room,
        /// turning off leaves and puddles on each.
        /// </summary>
        private void RemoveLeavesAndPuddles(ulong lotId, LotLocation impactLoc)
        {
            LotLocation newLoc = new LotLocation(impactLoc.mX - 3, impactLoc.mZ - 3, impactLoc.mLevel, impactLoc.mRoom);

            for (int row = 0; row < 7; ++row)
            {
                for (int col = 0; col < 7; ++col)
                {
                    World.SetLeaves(lotId, newLoc, false);
                    World.SetPuddle(lotId, newLoc, false);
                    // Inner loop walks z; after each column z is reset and x advances, e.g. from
                    // (x−3, z+3) it moves to (x−2, z−3).
                    newLoc.mZ += 1;
                }
                newLoc.mZ = impactLoc.mZ - 3;
                newLoc.mX += 1;
            }
        }


        /// <summary>
        /// Tries up to 10 random points in the square around Position. It returns the first point
        /// the good-location search leaves outdoors, or Vector3.Invalid if all ten fail.
        /// </summary>
        private Vector3 GetRandomPositionInBlastZone(GameObject placeObj)
        {
            Vector3 gridPosition = Vector3.Zero;
            Vector3 forwardVector = this.ForwardVector;
            int count = 0;
            bool isOutside;

            do
            {
                count++;
                // Each attempt restarts from the impact centre, so offsets do not build up across
                // retries.
                gridPosition = Position;

                float offsetX = RandomUtil.GetFloat(-kMeteorShowerBlastZoneRadius, kMeteorShowerBlastZoneRadius);
                float offsetZ = RandomUtil.GetFloat(-kMeteorShowerBlastZoneRadius, kMeteorShowerBlastZoneRadius);

                gridPosition.x += offsetX;
                gridPosition.z += offsetZ;
                gridPosition.y = World.GetTerrainHeight(gridPosition.x, gridPosition.z);    //needed to avoid raycast failure at 90 it height

                World.FindGoodLocationParams param = new World.FindGoodLocationParams(gridPosition);
                param.BooleanConstraints = FindGoodLocationBooleans.DefaultForNewObject | FindGoodLocationBooleans.MustBeOutside;
                // The returned bool is ignored; the IsPositionOutside test below is what decides
                // success.
                GlobalFunctions.FindGoodLocation(placeObj, param, out gridPosition, out forwardVector);

                isOutside = World.IsPositionOutside(gridPosition);
            }
            while (count < 10 && !isOutside);

            return (isOutside ? gridPosition : Vector3.Invalid);
        }


        #region Events
        /// <summary>
        /// Does nothing unless EP11 is installed. The jig is made out of world purely as a
        /// footprint for the search.
        /// </summary>
        public static void TriggerMeteorShowerEvent(Vector3 pos)
        {
            if (GameUtils.IsInstalled(ProductVersion.EP11))
            {
                Vector3 result = Vector3.Empty;
                Vector3 forwardVector = Vector3.Empty;

                Jig jig = GlobalFunctions.CreateObject("MeteorImpactJigEp11", ProductVersion.EP11, Vector3.OutOfWorld, 0, Vector3.UnitZ, "Sims3.Gameplay.Core.Jig", null) as Jig;
                // Constraints require an outdoor, flat, grid-snapped community-lot spot near pos;
                // Meteor.IsValidMeteorPosition vetoes candidates as well.
                FindGoodLocationBooleans booleanConstraints = FindGoodLocationBooleans.CallerPreference |
                                                                FindGoodLocationBooleans.IsCommunityLot |
                                                                FindGoodLocationBooleans.MustBeOutside |
                                                                FindGoodLocationBooleans.MustBeOnFlatGround |
                                                                FindGoodLocationBooleans.GridSnap |
                                                                FindGoodLocationBooleans.DefaultToCastRay;

                World.FindGoodLocationParams param = new World.FindGoodLocationParams(pos);
                param.BooleanConstraints = booleanConstraints;
                param.PlacementCheckFunc = Meteor.IsValidMeteorPosition;

                // If no spot passes, no meteor is created; the jig is still destroyed below.
                if (GlobalFunctions.FindGoodLocation(jig, param, out result, out forwardVector))
                {
                    MeteorShower meteorShower = (GlobalFunctions.CreateObject("MeteorImpactShadowEP11", ProductVersion.EP11, result, 0, forwardVector, "Sims3.Gameplay.Objects.Miscellaneous.MeteorShower", null) as MeteorShower);
                    meteorShower.SetHiddenFlags(HiddenFlags.CutoutRemovalCulling);
                    // The game is forced to normal speed when a meteor is created, and the alarm
                    // chain starts at once.
                    Gameflow.SetGameSpeed(Gameflow.GameSpeed.NormalSpeed, Gameflow.SetGameSpeedContext.Gameplay);
                    meteorShower.StartAlarm();
                }
                jig.Destroy();
            }
        }

        /// <summary>
        /// Starts the random timer only when no roll or re-enable alarm is already pending, so
        /// calling this on every load does not reset a pause.
        /// </summary>
        public static void InitRandomMeteorShowerTimer()
        {
            if (GameUtils.IsInstalled(ProductVersion.EP11))
            {
                if (RandomMeteorShowerAlarmHandler == AlarmHandle.kInvalidHandle)
                {
                    MeteorShower.StartRandomMeteorShowerTimer();
                }
            }
        }

        /// <summary>
        /// Any pending alarm in the shared handle is removed first, so a re-enable alarm or an
        /// older repeating one is replaced rather than doubled.
        /// </summary>
        public static void StartRandomMeteorShowerTimer()
        {
            if (GameUtils.IsInstalled(ProductVersion.EP11))
            {
                if (RandomMeteorShowerAlarmHandler != AlarmHandle.kInvalidHandle)
                {
                    AlarmManager.Global.RemoveAlarm(RandomMeteorShowerAlarmHandler);
                    RandomMeteorShowerAlarmHandler = AlarmHandle.kInvalidHandle;
                }

                // First fire and repeat period are both kRandomMeteorShowerIntervalTime, 15
                // minutes by default.
                RandomMeteorShowerAlarmHandler = AlarmManager.Global.AddAlarmRepeating(MeteorShower.kRandomMeteorShowerIntervalTime,
                    TimeUnit.Minutes, RandomMeteorShowerCallback, MeteorShower.kRandomMeteorShowerIntervalTime, TimeUnit.Minutes,
                    "Random MeteorShower Chance", AlarmType.AlwaysPersisted, null);

                MeteorShower.mIsActivelyFalling = true;
            }
        }

        /// <summary>
        /// Two independent rolls: first whether a meteor falls at all, then where it falls.
        /// </summary>
        public static void RandomMeteorShowerCallback()
        {
            if (RandomUtil.RandomChance01(MeteorShower.kRandomMeteorShowerChance))
            {
                if (RandomUtil.RandomChance01(kChanceToDropMeteorOnHouseholdMember))
                {
                    MeteorShower.SpawnMeteorShowerOnHouseholdSim();
                }
                else
                {
                    MeteorShower.SpawnMeteorShowerOnRandomLot();
                }
            }
        }

        public static void SpawnMeteorShowerOnRandomLot()
        {
            // A null lot means nothing spawns on this roll; the next interval rolls again.
            Lot spawnLot = LotManager.SelectRandomLot(null);

            if (spawnLot != null)
            {
                // Picks a random position on the lot and lets TriggerMeteorShowerEvent snap it to
                // a valid outdoor spot, or give up.
                Vector3 pos = spawnLot.GetRandomPosition(false, true);
                TriggerMeteorShowerEvent(pos);
            }
        }

        public static void SpawnMeteorShowerOnHouseholdSim()
        {
            // Targets a random active-household sim's position whether that sim is inside or
            // outside; TriggerMeteorShowerEvent then requires an outdoor spot near it.
            Household hov = Household.ActiveHousehold;
            if (hov != null && hov.Sims != null)
            {
                Sim s = RandomUtil.GetRandomObjectFromList(hov.Sims);

                TriggerMeteorShowerEvent(s.Position);
            }
        }


        /// <summary>
        /// Clears whichever global alarm is pending, the repeating roll or the re-enable timer, and
        /// leaves mIsActivelyFalling unchanged.
        /// </summary>
        public static void DisposeRandomMeteorShowerTimer()
        {
            if (RandomMeteorShowerAlarmHandler != AlarmHandle.kInvalidHandle)
            {
                AlarmManager.Global.RemoveAlarm(RandomMeteorShowerAlarmHandler);
                RandomMeteorShowerAlarmHandler = AlarmHandle.kInvalidHandle;
            }


        }

        /// <summary>
        /// Replaces the repeating roll with a one-shot alarm. After 240 minutes by default it calls
        /// StartRandomMeteorShowerTimer, which restores the repeating roll and sets the flag true
        /// again.
        /// </summary>
        public static void TemporaryDisableMeteorShower()
        {
            if (GameUtils.IsInstalled(ProductVersion.EP11))
            {
                if (RandomMeteorShowerAlarmHandler != AlarmHandle.kInvalidHandle)
                {
                    AlarmManager.Global.RemoveAlarm(RandomMeteorShowerAlarmHandler);
                    RandomMeteorShowerAlarmHandler = AlarmHandle.kInvalidHandle;
                }

                RandomMeteorShowerAlarmHandler = AlarmManager.Global.AddAlarm(MeteorShower.kMeteorShowerDisabledIntervalTime,
                    TimeUnit.Minutes, MeteorShower.StartRandomMeteorShowerTimer,
                    "Random MeteorShower Chance", AlarmType.AlwaysPersisted, null);

                MeteorShower.mIsActivelyFalling = false;
            }
        }

        /// <summary>
        /// Sweeps every world: all MeteorShower objects, uncollected space rocks of the three
        /// sizes, every fire, and burnt tiles on all lots.
        /// </summary>
        public static void DisposeMeteorShowerRocks()
        {
            MeteorShower[] mtrShowers = Queries.GetObjects<MeteorShower>() ;
            if (mtrShowers != null && mtrShowers.Length > 0)
            {
                foreach (MeteorShower mtr in mtrShowers)
                {
                    mtr.RemoveFromWorld();
                    mtr.Destroy();
                }
            }

            RockGemMetalBase[] metalBases = Queries.GetObjects<RockGemMetalBase>();
            if (metalBases != null && metalBases.Length > 0)
            {
                foreach (RockGemMetalBase metalBase in metalBases)
                {
                    // Rocks are matched by Guid against the three space-rock kinds; other rocks,
                    // gems and metals stay.
                    if (metalBase.Guid == RockGemMetal.SpaceRockLarge ||
                        metalBase.Guid == RockGemMetal.SpaceRockMedium ||
                        metalBase.Guid == RockGemMetal.SpaceRockSmall)
                    {
                        // Collected rocks belong to someone and are skipped.
                        if (!metalBase.Collected)
                        {
                            metalBase.RemoveFromWorld();
                            metalBase.Destroy();
                        }
                    }
                }
            }

            foreach (Lot lot in LotManager.AllLots)
            {
                lot.RemoveAllFires();   //removing burnt tiles takes longer, lots of tiles (~3 secs)

                // remove all burnt tiles, unless burnt in a tomb room
                LotLocation[] burntTiles = World.GetBurntTiles(lot.LotId, LotLocation.Invalid);
                if (burntTiles.Length > 0)
                {
                    foreach (LotLocation loc in burntTiles)
                    {
                        // Tiles inside a tomb room stay burnt; tiles on lots without a tomb-room
                        // manager are always cleared.
                        if (lot.TombRoomManager == null || !lot.TombRoomManager.IsObjectInATombRoom(loc))
                        {
                            World.SetBurnt(lot.LotId, loc, false);
                        }
                    }
                }
            }
        }
        #endregion


        /// <summary>
        /// The watching interaction: the sim runs to a viewing spot, loops an animation while
        /// polling the meteor's cringe flag, and may run home when its deadline passes.
        /// </summary>
        private sealed class ReactToMeteorShower : Interaction<Sim, MeteorShower>, 
            ICannotStartInPool
        {
            #region ReactToMeteorShower Tunables
            [Tunable]
            [TunableComment("Array of traits that run home to react to the meteor.")]
            private static TraitNames[] kRunHomeTraits = new TraitNames[] { TraitNames.Coward };

            [Tunable]
            [TunableComment("Range 0.0f - 1.0f: Chance a sim without any of the run home traits will run home.")]
            private static float kRunHomeChance = .1f;

            /// <summary>
            /// The random delay in minutes between reaching the viewing spot and leaving.
            /// </summary>
            [Tunable]
            [TunableComment("Time in sim minutes a sim will run away after routing to the meteor.")]
            private static float[] kRunAwayTimeRange = new float[] { 1.0f, 15.0f };
            #endregion

            /// <summary>
            /// Shared definition that both the broadcaster callback and the cringe-phase push use
            /// to create instances.
            /// </summary>
            public static readonly InteractionDefinition Singleton = new Definition();

            #region ReactToMeteorShower WorldData
            /// <summary>
            /// Guards the cringe so it plays at most once per interaction.
            /// </summary>
            private bool mIsCringing = false;
            /// <summary>
            /// A value of −1 means no deadline; Run sets a real elapsed-minutes deadline only for
            /// sims that will run home.
            /// </summary>
            private float mRunAwayTime = -1.0f ;
            #endregion

            protected override bool Run()
            {
                RequestWalkStyle(Sim.WalkStyle.Run);

                bool runsHome = false;
                // Pets always run home; other sims do so when they have a listed trait or pass the
                // 10% roll.
                if (Actor.IsPet || Actor.TraitManager.HasAnyElement(ReactToMeteorShower.kRunHomeTraits) || RandomUtil.RandomChance01(ReactToMeteorShower.kRunHomeChance))
                {
                    runsHome = true;
                }

                // Sims already in the meteor's room skip routing. Others route with line of sight
                // to a random distance between the crater and blast radii, e.g. 3.5 to 15 units.
                if (!Lot.AreInSameRoom(Actor, Target))
                {
                    float radius = RandomUtil.GetFloat(MeteorShower.kMeteorShowerCraterRadius, MeteorShower.kMeteorShowerBlastZoneRadius);
                    Route route = Actor.CreateRoute();
                    route.SetOption(Route.RouteOption.FaceTargetAtRouteEnd, false);
                    route.SetOption(Route.RouteOption.DoLineOfSightTest, true);

                    route.PlanToPointRadiusFromPoint(Actor.Position, Target.Position, radius);
                    if (!Actor.DoRoute(route))
                    {
                        return false;
                    }
                }

                if (runsHome)
                {
                    // The deadline is set after arrival, e.g. elapsed 600 plus a roll of 5 gives
                    // 605, so routing time does not count against it.
                    mRunAwayTime = SimClock.ElapsedTime(TimeUnit.Minutes) + RandomUtil.GetFloat(ReactToMeteorShower.kRunAwayTimeRange[0], ReactToMeteorShower.kRunAwayTimeRange[1]);
                }

                if (!Actor.RouteTurnToFace(Target.Position))
                {
                    return false;
                }

                ClearRequestedWalkStyles();
                StandardEntry();
                EnterStateMachine("MeteorStorm", "Enter", "x");
                AnimateSim("SkyIsFallingLoop");

                // Checked once before the loop so that a sim arriving during the cringe phase
                // reacts at once.
                CheckAndTriggerCringe();

                BeginCommodityUpdates();
                // The loop ends on an exit reason: StageComplete when the deadline passes,
                // Finished when a pet is startled, or a cancel.
                bool result = DoLoop(ExitReason.Default, ReactionLoop, mCurrentStateMachine);              
                EndCommodityUpdates(result);

                // Humans who were neither timed out nor cancelled play Shocked before exiting,
                // e.g. when the meteor object goes away during the loop.
                if (Actor.IsHuman && !Actor.HasExitReason(ExitReason.StageComplete) && !Actor.HasExitReason(ExitReason.Canceled))
                {
                    AnimateSim("Shocked");
                }

                AnimateSim("Exit");
                StandardExit();

                // Only a deadline timeout leads to the run-home branch. Exit reasons are cleared
                // before the new route so that the old StageComplete does not stop it.
                if (Actor.HasExitReason(ExitReason.StageComplete))
                {
                    RequestWalkStyle(Sim.WalkStyle.Run);

                    Route route = Actor.CreateRoute();
                    route.SetOption(Route.RouteOption.FaceTargetAtRouteEnd, false);

                    if (Actor.LotHome != null)
                    {
                        Actor.ClearExitReasons();
                        RoutePlanResult planResult;
                        if (Actor.IsHuman)
                        {
                            // Humans route to within 3 units of a point inside their home lot;
                            // pets instead route to within 15 of the meteor.
                            Vector3 pos = World.LotGetPtInside(Actor.LotHome.LotId);
                            planResult = route.PlanToPointRadius(pos, 3.0f);
                        }
                        else
                        {
                            planResult = route.PlanToPointRadius(Target.Position, 15.0f);
                        }
                        // If planning or routing fails, the sim is sent home with the standard
                        // go-home behaviour, and its result becomes the interaction result.
                        if (!planResult.Succeeded() || !Actor.DoRoute(route))
                        {
                            result = Sim.MakeSimGoHome(Actor, false);
                        }
                        else
                        {
                            result = true;
                        }
                    }
                    else
                    {
                        // Sims with no home lot just route 20 to 100 units away using this
                        // interaction's priority and flags.
                        Actor.RouteAway(20.0f, 100.0f, true, GetPriority(), Autonomous, CancellableByPlayer, Hidden, RouteDistancePreference.PreferNothing);
                    }
                }

                return result;
            }

            /// <summary>
            /// Called by DoLoop on each iteration, so the deadline and cringe flag are polled for
            /// the whole time the sim watches.
            /// </summary>
            public void ReactionLoop(StateMachineClient smc, LoopData ld)
            {
                CheckAndTriggerCringe();
            }

            private void CheckAndTriggerCringe()
            {
                // The deadline check comes first and returns, so a timed-out sim leaves without
                // cringing.
                if (mRunAwayTime > 0.0f && mRunAwayTime < SimClock.ElapsedTime(TimeUnit.Minutes))
                {
                    Actor.AddExitReason(ExitReason.StageComplete);
                    return;
                }


                if (Target.SimsShouldCringe && !mIsCringing)
                {
                    mIsCringing = true;
                    // Humans play the cringe animation once. Pets are startled and end with
                    // Finished rather than StageComplete, so they skip the run-home branch.
                    if (Actor.IsHuman)
                    {
                        AnimateSim("Cringe");
                    }
                    else
                    {
                        PetStartleBehavior.StartlePet(Actor, StartleType.Meteor, Target, false, PetStartleReactionType.Default);
                        Actor.AddExitReason(ExitReason.Finished);
                    }
                }
            }

            /// <summary>
            /// Run requests the running walk style and can return early, so it is always
            /// unrequested here.
            /// </summary>
            public override void Cleanup()
            {
                UnrequestWalkStyle(Sim.WalkStyle.Run);
                base.Cleanup();
            }

            private sealed class Definition : 
                InteractionDefinition<Sim, MeteorShower, ReactToMeteorShower>
            {
                /// <summary>
                /// No conditions: the interaction is available for any sim and meteor.
                /// </summary>
                protected override bool Test(Sim a, MeteorShower target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
                {
                    return true;
                }
            }
        }
    }
}
