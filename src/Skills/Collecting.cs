/*
 * Tracks what a Sim has collected and awards skill points for it. Rocks, gems and metals,
 * ingredients, insects and seashells each keep a list of kinds found. The Collected and
 * CollectSeaShell methods pass through Record, which adds unseen kinds and grants points.
 * Harvests, spirits and seeds only raise counters, though harvested ingredients also join the
 * ingredient list that IsMushroomCollector reads.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Insect;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Skills
{
    [Persistable]
    public class Collecting : Skill
    {
        [Tunable, TunableComment("Skill points gained the first time a kind of collectible is found.")]
        public static float kPointsForNewCollectible = 20f;
        [Tunable, TunableComment("Skill points gained for each further find of a known kind.")]
        public static float kPointsForKnownCollectible = 2f;
        [Tunable, TunableComment("Distinct kinds of harvested ingredients after which the sim counts as a mushroom collector.")]
        public static int kKindsForMushroomCollector = 10;

        /// <summary>
        /// Each list holds a kind at most once, since Record and CollectedFromHarvest add a kind
        /// only when Contains fails.
        /// </summary>
        private List<RockGemMetal> mRockGemMetalsCollected = new List<RockGemMetal>();
        private List<string> mIngredientsCollected = new List<string>();
        private List<InsectType> mInsectsCollected = new List<InsectType>();
        private List<SeashellTypes> mSeaShellsCollected = new List<SeashellTypes>();
        private int mNumHarvested;
        private int mNumSpiritsCaptured;
        private int mNumSeedsCollected;

        public Collecting(SkillNames guid)
            : base(guid)
        {
        }

        protected Collecting()
        {
        }

        public override Skill Clone(SimDescription owner)
        {
            // The clone gets new empty lists, so it starts knowing no kinds and shares no list
            // with the original Sim.
            Collecting clone = base.Clone(owner) as Collecting;
            clone.mRockGemMetalsCollected = new List<RockGemMetal>();
            clone.mIngredientsCollected = new List<string>();
            clone.mInsectsCollected = new List<InsectType>();
            clone.mSeaShellsCollected = new List<SeashellTypes>();
            return clone;
        }

        public int NumSpiritsCaptured
        {
            get { return mNumSpiritsCaptured; }
        }

        public int NumSeedsCollected
        {
            get { return mNumSeedsCollected; }
        }

        public int NumHarvested
        {
            get { return mNumHarvested; }
        }

        /// <summary>
        /// Points are granted whether or not the kind is new. With the defaults, the first find of
        /// a rock kind adds it, gives 20 points and returns true; finding it again gives 2 points
        /// and returns false.
        /// </summary>
        private bool Record<T>(List<T> collected, T kind)
        {
            bool isNew = !collected.Contains(kind);
            if (isNew)
            {
                collected.Add(kind);
            }
            AddPoints(isNew ? kPointsForNewCollectible : kPointsForKnownCollectible);
            return isNew;
        }

        public void Collected(RockGemMetalBase rockGemMetal, out bool brandNew)
        {
            // A null rock gives false without touching the list or the points, because && stops
            // before Record.
            brandNew = rockGemMetal != null && Record(mRockGemMetalsCollected, rockGemMetal.Guid);
        }

        public void Collected(Ingredient ingredient, out bool brandNew)
        {
            brandNew = ingredient != null && Record(mIngredientsCollected, ingredient.Key);
        }

        public void Collected(InsectType insectType, Sim actor, IGameObject container, out bool newForScience, out bool alreadyCollected)
        {
            alreadyCollected = !Record(mInsectsCollected, insectType);
            // Only a first find of this insect kind by an actor with the Science skill counts as
            // new for science; a null actor gives false.
            newForScience = !alreadyCollected && actor != null && actor.SkillManager.HasElement(SkillNames.Science);
        }

        public void CollectSeaShell(ISeaShell shell)
        {
            if (shell != null)
            {
                Record(mSeaShellsCollected, shell.ShellType);
            }
        }

        public void CollectedFromHarvest(List<GameObject> objectsHarvested)
        {
            if (objectsHarvested == null)
            {
                return;
            }
            // Every harvested object counts here, ingredient or not.
            mNumHarvested += objectsHarvested.Count;
            foreach (GameObject obj in objectsHarvested)
            {
                Ingredient ingredient = obj as Ingredient;
                // Harvested ingredients join the list without points, so a later Collected call
                // for the same key earns only the known-kind points and reports false.
                if (ingredient != null && !mIngredientsCollected.Contains(ingredient.Key))
                {
                    mIngredientsCollected.Add(ingredient.Key);
                }
            }
        }

        public void IncrementSpiritsCaptured(int count)
        {
            mNumSpiritsCaptured += count;
        }

        public void IncrementNumberOfSeedsCollected(int count)
        {
            mNumSeedsCollected += count;
        }

        public bool IsMushroomCollector()
        {
            // With the default of 10, the tenth distinct ingredient key makes this true.
            return mIngredientsCollected.Count >= kKindsForMushroomCollector;
        }
    }
}
