/*
 * Keeps a static registry of live spawners and lets a collection helper highlight those that match
 * a chosen search type. A spawner adds itself to the registry in OnStartup, at most once, and
 * removes itself and stops its effect in Dispose. SetSearchType stores the flags and then calls
 * Refresh. Refresh starts the helper effect on each registered spawner whose type shares a flag
 * with the search and that has an active spawned object, and stops it on all the others.
 * Subclasses supply their type, spawned-object state and effects by overriding the virtual
 * members; with the base defaults, no spawner is ever highlighted.
 */
using System;
using System.Collections.Generic;

namespace Sims3.Gameplay.Abstracts
{
    public abstract class SpawnerBase : GameObject
    {
        /// <summary>
        /// These are bit flags, so one search can combine several kinds; kNone matches nothing.
        /// </summary>
        [Flags]
        public enum CollectionHelperSearchType : uint
        {
            kNone = 0x0,
            kRocksAndGems = 0x1,
            kFish = 0x2,
            kSeeds = 0x4,
            kInsects = 0x8,
            kNanites = 0x10,
            kDigSitesAndRelics = 0x20,
            kBirds = 0x40,
            kLizards = 0x80,
            kRodents = 0x100,
            kSnakes = 0x200,
            kTurtles = 0x400,
            kSeashells = 0x800,
            kSeaLife = 0x1000,
            kCrystalPlant = 0x2000
        }

        // What the collection helper searches for, and the spawners it lights up.
        public static class CollectionHelper
        {
            private static CollectionHelperSearchType sSearchType = CollectionHelperSearchType.kNone;
            public static List<ulong> LotIds = new List<ulong>();

            public static CollectionHelperSearchType GetSearchType()
            {
                return sSearchType;
            }

            public static void SetSearchType(CollectionHelperSearchType type)
            {
                sSearchType = type;
                Refresh();
            }

            public static void Refresh()
            {
                LotIds.Clear();
                // The loop runs over a copy of the registry, so an effect call that adds or
                // removes spawners cannot change the list while it is being enumerated.
                foreach (SpawnerBase spawner in new List<SpawnerBase>(sSpawners))
                {
                    // Example: a search of kFish|kSeeds and a spawner of kSeeds give a nonzero
                    // AND, so that spawner lights up if it has an active object.
                    if (sSearchType != CollectionHelperSearchType.kNone && (spawner.SpawnerType & sSearchType) != CollectionHelperSearchType.kNone && spawner.HasActiveSpawnedObject)
                    {
                        spawner.StartHelperEffect(sSearchType);
                    }
                    else
                    {
                        spawner.StopHelperEffect();
                    }
                }
            }
        }

        private static List<SpawnerBase> sSpawners = new List<SpawnerBase>();

        public virtual CollectionHelperSearchType SpawnerType
        {
            get { return CollectionHelperSearchType.kNone; }
        }

        public virtual bool HasActiveSpawnedObject
        {
            get { return false; }
        }

        public virtual bool StaysAfterBulldoze
        {
            get { return false; }
        }

        public override void OnStartup()
        {
            base.OnStartup();
            // This check stops a spawner from being registered twice when OnStartup runs again.
            if (!sSpawners.Contains(this))
            {
                sSpawners.Add(this);
            }
        }

        public override void Dispose()
        {
            sSpawners.Remove(this);
            StopHelperEffect();
            base.Dispose();
        }

        // Each kind of spawner shows its own effect; the base has none.
        protected virtual void StartHelperEffect(CollectionHelperSearchType type)
        {
        }

        protected virtual void StopHelperEffect()
        {
        }
    }
}
