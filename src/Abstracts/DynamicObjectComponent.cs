/*
 * Maps a fixed set of component types to small numeric ids and back, and gives dynamic components
 * a lifecycle in which interactions are added at both creation and startup. GetIdByType and
 * GetTypeById must stay mirror images: ids 1 to 11 each pair with exactly one type, and unknown
 * input yields 0 or null. Subclasses hook in only through AddInteractions, because OnCreation,
 * OnLoad and OnStartup are sealed here.
 */
using System;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.StoryProgression;

namespace Sims3.Gameplay.Abstracts
{
    public abstract class DynamicObjectComponent : ObjectComponent
    {
        /// <summary>
        /// Compares exact types with ==, so a subclass of a listed component is not matched and
        /// gets 0. For example, TombObjectDynamicComponent gives 8 and SculptureComponent gives 11.
        /// </summary>
        public static uint GetIdByType(System.Type t)
        {
            if (t == typeof(ObjectOwnerComponent))
            {
                return 1;
            }

            if (t == typeof(HarvestableComponent))
            {
                return 2;
            }

            if (t == typeof(ComeAndSeeComponent))
            {
                return 3;
            }

            if (t == typeof(InteractionsDisabledComponent))
            {
                return 4;
            }
            
            if (t == typeof(ScienceComponent))
            {
                return 5;
            }
            
            if (t == typeof(SandsOfUnderstandingComponent))
            {
                return 6;
            }

            if (t == typeof(LootComponent))
            {
                return 7;
            }

            if (t == typeof(TombObjectDynamicComponent))
            {
                return 8;
            }
            if (t == typeof(OpportunitySetupObjectComponent))
            {
                return 9;
            }
            if (t == typeof(AdventureFXComponent))
            {
                return 10;
            }

            if (t == typeof(SculptureComponent))
            {
                return 11;
            }

            // 0 means the type is not in the table, and GetTypeById has no case for it, so a round
            // trip of an unknown type ends in null.
            return 0;
        }
        /// <summary>
        /// Inverse of GetIdByType. Adding a component means adding a matching case in both methods,
        /// or ids will not round-trip; for example, 8 returns TombObjectDynamicComponent.
        /// </summary>
        public static Type GetTypeById(uint id)
        {
            switch (id)
            {
                case 1:
                    return typeof (ObjectOwnerComponent);

                case 2:
                    return typeof (HarvestableComponent);

                case 3:
                    return typeof (ComeAndSeeComponent);

                case 4:
                    return typeof (InteractionsDisabledComponent);

                case 5:
                    return typeof (ScienceComponent);

                case 6:
                    return typeof (SandsOfUnderstandingComponent);

                case 7:
                    return typeof (LootComponent);

                case 8:
                    return typeof(TombObjectDynamicComponent);

                case 9:
                    return typeof(OpportunitySetupObjectComponent);

                case 10:
                    return typeof(AdventureFXComponent);

                case 11:
                    return typeof(SculptureComponent);
            }

            return null;
        }

        public DynamicObjectComponent() { }
        public DynamicObjectComponent(GameObject o) : base(o) { }

        public virtual void AddInteractions() { }

        /// <summary>
        /// Sealed, so every subclass gets its interactions at creation only through
        /// AddInteractions, which runs after the base creation step.
        /// </summary>
        public sealed override void OnCreation()
        {
            base.OnCreation();
            AddInteractions();
        }

        /// <summary>
        /// Empty and sealed: it neither calls the base OnLoad nor adds interactions, so
        /// interactions are added again at OnStartup instead.
        /// </summary>
        public sealed override void OnLoad() { }

        /// <summary>
        /// Same order as OnCreation: the base step runs first, then AddInteractions, so an override
        /// of AddInteractions can run twice on an object that is created and then started.
        /// </summary>
        public sealed override void OnStartup()
        {
            base.OnStartup();
            AddInteractions();
        }
    }
}
