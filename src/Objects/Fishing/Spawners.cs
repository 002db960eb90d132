/*
 * Declares FishingSpot subclasses that differ only in type, each keeping its own static
 * FishingSpotData. GetClonedData hands every caller a fresh Clone of that class's data. The field
 * must therefore be set before the first call, or Clone on null throws. FishingSpawner36 also
 * merges the terrain singleton's interactions into its own, so that spot offers both fishing and
 * terrain actions.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;

namespace Sims3.Gameplay.Objects.Fishing
{
    /// <summary>
    /// Spawner type whose data stays separate from every other spawner class, because each class
    /// declares its own static field.
    /// </summary>
    public class FishingSpawner20 : FishingSpot
    {
        /// <summary>
        /// Shared by all instances of this class. Only clones leave it, so callers cannot change
        /// the stored copy through the returned object.
        /// </summary>
        static FishingSpotData sFishingSpotData;

        /// <summary>
        /// Returns a new clone on each call; the static source is not handed out.
        /// </summary>
        protected override FishingSpotData GetClonedData()
        {
            return sFishingSpotData.Clone();
        }
    }

    /// <summary>
    /// Same pattern with its own separate static data.
    /// </summary>
    public class FishingSpawner21 : FishingSpot
    {
        static FishingSpotData sFishingSpotData;

        protected override FishingSpotData GetClonedData()
        {
            return sFishingSpotData.Clone();
        }
    }

    public class FishingSpawner22 : FishingSpot
    {
        static FishingSpotData sFishingSpotData;

        protected override FishingSpotData GetClonedData()
        {
            return sFishingSpotData.Clone();
        }
    }

    public class FishingSpawner23 : FishingSpot
    {
        static FishingSpotData sFishingSpotData;

        protected override FishingSpotData GetClonedData()
        {
            return sFishingSpotData.Clone();
        }
    }

    public class FishingSpawner24 : FishingSpot
    {
        static FishingSpotData sFishingSpotData;

        protected override FishingSpotData GetClonedData()
        {
            return sFishingSpotData.Clone();
        }
    }

    public class FishingSpawner25 : FishingSpot
    {
        static FishingSpotData sFishingSpotData;

        protected override FishingSpotData GetClonedData()
        {
            return sFishingSpotData.Clone();
        }
    }

    public class FishingSpawner26 : FishingSpot
    {
        static FishingSpotData sFishingSpotData;

        protected override FishingSpotData GetClonedData()
        {
            return sFishingSpotData.Clone();
        }
    }

    public class FishingSpawner27 : FishingSpot
    {
        static FishingSpotData sFishingSpotData;

        protected override FishingSpotData GetClonedData()
        {
            return sFishingSpotData.Clone();
        }
    }

    public class FishingSpawner28 : FishingSpot
    {
        static FishingSpotData sFishingSpotData;

        protected override FishingSpotData GetClonedData()
        {
            return sFishingSpotData.Clone();
        }
    }

    public class FishingSpawner29 : FishingSpot
    {
        static FishingSpotData sFishingSpotData;

        protected override FishingSpotData GetClonedData()
        {
            return sFishingSpotData.Clone();
        }
    }

    public class FishingSpawner30 : FishingSpot
    {
        static FishingSpotData sFishingSpotData;

        protected override FishingSpotData GetClonedData()
        {
            return sFishingSpotData.Clone();
        }
    }

    public class FishingSpawner31 : FishingSpot
    {
        static FishingSpotData sFishingSpotData;

        protected override FishingSpotData GetClonedData()
        {
            return sFishingSpotData.Clone();
        }
    }

    public class FishingSpawner32 : FishingSpot
    {
        static FishingSpotData sFishingSpotData;

        protected override FishingSpotData GetClonedData()
        {
            return sFishingSpotData.Clone();
        }
    }

    public class FishingSpawner33 : FishingSpot
    {
        static FishingSpotData sFishingSpotData;

        protected override FishingSpotData GetClonedData()
        {
            return sFishingSpotData.Clone();
        }
    }

    public class FishingSpawner34 : FishingSpot
    {
        static FishingSpotData sFishingSpotData;

        protected override FishingSpotData GetClonedData()
        {
            return sFishingSpotData.Clone();
        }
    }

    public class FishingSpawner35 : FishingSpot
    {
        static FishingSpotData sFishingSpotData;

        protected override FishingSpotData GetClonedData()
        {
            return sFishingSpotData.Clone();
        }
    }

    public class FishingSpawner36 : FishingSpot
    {
        static FishingSpotData sFishingSpotData;

        protected override FishingSpotData GetClonedData()
        {
            return sFishingSpotData.Clone();
        }

        /// <summary>
        /// Reports an interaction if either the fishing spot or the terrain singleton has one. The
        /// fishing spot is checked first, so the terrain check runs only when it finds none.
        /// </summary>
        public override bool HasAnyInteraction(IActor actor, ref InteractionInstanceParameters parameters)
        {
            return base.HasAnyInteraction(actor, ref parameters) || Terrain.Singleton.HasAnyInteraction(actor, ref parameters);
        }

        public override List<InteractionObjectPair> GetAllInteractionsForActor(IActor s)
        {
            // The terrain interactions are appended after the fishing spot's own interactions into
            // the list returned by the base call.
            List<InteractionObjectPair> list = base.GetAllInteractionsForActor(s);
            list.AddRange(Terrain.Singleton.GetAllInteractionsForActor(s));
            return list;
        }
    }
}
