/*
 * Each hour, OnSpawnAlarm rolls a chance and, while fewer objects are tracked than the capacity
 * allows, calls SpawnOne. SpawnOne asks the subclass's SpawnObject for one object. The subclass
 * places that object with TryPlaceSpawnedObjectInWorld, which destroys it and nulls the reference
 * when no spot fits, so SpawnOne then tracks nothing. Tracked objects sit in mObjectSet and are
 * watched through their item component's inventory event. RemoveObjectFromSpawner drops an object,
 * unhooks that event and can spawn a replacement. The protest boosts are static, so they change
 * capacity and chance for every spawner at once.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Abstracts
{
    // A world spawner that, hour by hour, puts objects out around itself up to its capacity,
    // and lets go of each one when a sim takes it into an inventory. The subclass makes the
    // object and places it through TryPlaceSpawnedObjectInWorld.
    public abstract class ObjectSpawner : SpawnerBase
    {
        public class ObjectSpawnerTuning
        {
            [TunableComment("Most spawned objects this spawner keeps in the world at once")]
            public int MaxSpawnCapacity = 3;
            [TunableComment("Chance (0 to 1) each sim hour that the spawner puts out one more object")]
            public float SpawnChancePerHour = 0.25f;
        }

        public class SpawnedObjectData
        {
            public DateAndTime mSpawnTime;

            public SpawnedObjectData()
            {
                mSpawnTime = SimClock.CurrentTime();
            }
        }

        [Tunable, TunableComment("Tries at finding a place for a spawned object before giving it up")]
        public static int kFindLocationAttempts = 5;
        public static bool EnableSpawnerWarnings;
        // Raised for a while when a protest for the world's resources succeeds.
        private static float sProtestChanceBoost;
        private static int sProtestCapacityBoost;

        private static ObjectSpawnerTuning sDefaultTuning = new ObjectSpawnerTuning();
        /// <summary>
        /// The keys are the objects that still count toward capacity. Count is what OnSpawnAlarm
        /// and HasActiveSpawnedObject read.
        /// </summary>
        protected Dictionary<IGameObject, SpawnedObjectData> mObjectSet = new Dictionary<IGameObject, SpawnedObjectData>();
        private AlarmHandle mSpawnAlarm = AlarmHandle.kInvalidHandle;

        public virtual ObjectSpawnerTuning TuningObjectSpawner
        {
            get { return sDefaultTuning; }
        }

        protected abstract float SpawnDiameter { get; }

        /// <summary>
        /// A final position whose ground distance from Position is more than half this value is
        /// rejected, even after FindGoodLocationNearby has moved it.
        /// </summary>
        protected abstract float InvalidSpawnDiameter { get; }

        protected abstract IGameObject SpawnObject();

        public virtual bool CountsAsLotObject
        {
            get { return false; }
        }

        public override bool HasActiveSpawnedObject
        {
            get { return mObjectSet.Count > 0; }
        }

        public virtual void OnStartupSpawner()
        {
        }

        public static void SetProtestBoosts(float chanceBoost, int capacityBoost)
        {
            sProtestChanceBoost = chanceBoost;
            sProtestCapacityBoost = capacityBoost;
        }

        public override void OnStartup()
        {
            base.OnStartup();
            OnStartupSpawner();
            // It first fires one sim hour after startup and then every hour. The handle is kept so
            // Dispose can remove the alarm.
            mSpawnAlarm = AddAlarmRepeating(1f, TimeUnit.Hours, OnSpawnAlarm, 1f, TimeUnit.Hours, "Object spawner", AlarmType.AlwaysPersisted);
        }

        private void OnSpawnAlarm()
        {
            // With default tuning and boosts of 2 and 0.5, the capacity is 3 + 2 = 5 and the
            // hourly chance is 0.25 * 1.5 = 0.375. Each alarm adds at most one object.
            int capacity = TuningObjectSpawner.MaxSpawnCapacity + sProtestCapacityBoost;
            if (mObjectSet.Count < capacity && RandomUtil.RandomChance01(TuningObjectSpawner.SpawnChancePerHour * (1f + sProtestChanceBoost)))
            {
                SpawnOne();
            }
        }

        protected bool SpawnOne()
        {
            IGameObject obj = SpawnObject();
            // TryPlaceSpawnedObjectInWorld leaves the reference null when placement fails, so
            // SpawnObject may return null. In that case nothing is tracked and no refresh runs.
            if (obj == null || obj.HasBeenDestroyed)
            {
                return false;
            }
            mObjectSet[obj] = new SpawnedObjectData();
            GameObject gameObject = obj as GameObject;
            if (gameObject != null && gameObject.ItemComp != null)
            {
                // Only objects with an item component are released when they are picked up. Others
                // stay counted until RemoveObjectFromSpawner is called for them, for example by
                // Dispose.
                gameObject.ItemComp.OnAddToInventoryEvent += OnObjectAddedToInventory;
            }
            CollectionHelper.Refresh();
            return true;
        }

        // Puts a spawned object somewhere around the spawner; an object with no place within
        // InvalidSpawnDiameter is destroyed and obj comes back null.
        protected void TryPlaceSpawnedObjectInWorld(ref IGameObject obj)
        {
            if (obj == null)
            {
                return;
            }
            // Offsets are drawn per axis, so starting points fill a square, not a circle. A
            // SpawnDiameter of 10 gives x and z offsets each within ±5.
            float radius = SpawnDiameter / 2f;
            float invalidRadius = InvalidSpawnDiameter / 2f;
            for (int i = 0; i < kFindLocationAttempts; i++)
            {
                Vector3 pos = Position + new Vector3(RandomUtil.GetFloat(-radius, radius), 0f, RandomUtil.GetFloat(-radius, radius));
                Vector3 forward = ForwardVector;
                if (GlobalFunctions.FindGoodLocationNearby(obj, ref pos, ref forward))
                {
                    // Height is dropped so only ground distance counts. With an
                    // InvalidSpawnDiameter of 8, the limit is 4 squared = 16. A spot at offset (3,
                    // 3) gives 18, which is over the limit, so it is rejected.
                    Vector3 offset = pos - Position;
                    offset.y = 0f;
                    if (offset.LengthSqr() <= invalidRadius * invalidRadius)
                    {
                        obj.SetPosition(pos);
                        obj.SetForward(forward);
                        obj.AddToWorld();
                        return;
                    }
                }
            }
            // This is reached when every attempt fails, or at once if kFindLocationAttempts is
            // zero or less. The caller then sees null through the ref.
            obj.Destroy();
            obj = null;
        }

        protected virtual void OnObjectAddedToInventory(IGameObject obj, Inventory inventory)
        {
            RemoveObjectFromSpawner(obj, false);
        }

        protected void RemoveObjectFromSpawner(IGameObject obj, bool spawnReplacement)
        {
            // Remove returns false for an object that is not tracked, so a second call for the
            // same object does nothing.
            if (obj == null || !mObjectSet.Remove(obj))
            {
                return;
            }
            GameObject gameObject = obj as GameObject;
            if (gameObject != null && gameObject.ItemComp != null)
            {
                gameObject.ItemComp.OnAddToInventoryEvent -= OnObjectAddedToInventory;
            }
            if (spawnReplacement)
            {
                SpawnOne();
            }
            else
            {
                CollectionHelper.Refresh();
            }
        }

        public override void Dispose()
        {
            RemoveAlarm(mSpawnAlarm);
            mSpawnAlarm = AlarmHandle.kInvalidHandle;
            // The keys are copied because RemoveObjectFromSpawner removes entries from mObjectSet,
            // and changing a Dictionary while enumerating it throws. The objects are released
            // here, not destroyed.
            foreach (IGameObject obj in new List<IGameObject>(mObjectSet.Keys))
            {
                RemoveObjectFromSpawner(obj, false);
            }
            base.Dispose();
        }
    }
}
