/*
 * Keeps interaction tuning records in a two-level table and finds the best record for a given
 * interaction and target type. LoadAllInteractions fills the table at startup in one of two ways:
 * it restores it from the tuning cache, or it scans every resource of one type and parses each one
 * through LoadTuning into AddTuning. A hot-install event passes newly added resource keys through
 * the same parse path. Both load paths write the finished tables back to the cache. GetTuning
 * first walks up the target's class hierarchy, then falls back to interface type arguments found
 * on the interaction definition's generic base classes.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using System.Xml;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Autonomy
{
    public class AutonomyTuning
    {
        /// <summary>
        /// The outer key is the 32-bit hash of the interaction name and the inner key is the hash
        /// of the object's class full name. A cache restore replaces the whole field, not just its
        /// contents.
        /// </summary>
        private static Dictionary<uint, Dictionary<uint, InteractionTuning>> sTuning = new Dictionary<uint, Dictionary<uint, InteractionTuning>>();

        static AutonomyTuning()
        {
            // The handler is registered in the static constructor, so hot-installed tuning is
            // picked up only after the class has first been touched.
            Sims3.UI.UIManager.NewHotInstallTuningInteractionData += LoadNewlyAddedInteractionTuningRecrods;
        }

        public static void LoadNewlyAddedInteractionTuningRecrods(ResourceKey[] keys)
        {
            foreach (ResourceKey tunekey in keys)
            {
                XmlDocument doc = new XmlDocument();
                // Each key loads on its own: an exception while loading or parsing one record is
                // swallowed, and the loop carries on with the next key.
                try
                {
                    doc = Simulator.LoadFromResourceKey(tunekey);

                    try
                    {
                        LoadTuning(doc);
                    }
                    catch (Exception)
                    {
                    }
                }
                catch (Exception)
                {
                }
            }
            if (CacheManager.IsCachingEnabled)
            {
                // The array order (all tunings, then this table) must match the indexes that
                // LoadAllInteractions reads back.
                CacheManager.SaveTuningData("AutonomyTuning", new object[] { InteractionTuning.sAllTunings, sTuning });
            }
        }

        public static void LoadAllInteractions()
        {
            if (CacheManager.IsCachingEnabled)
            {
                object[] thisTunings = CacheManager.LoadTuningData("AutonomyTuning") as object[];
                // The cached data is used only if the array has at least two entries and both
                // casts succeed. Otherwise the code falls through to the full resource scan.
                if ((thisTunings != null) && (thisTunings.Length >= 2))
                {
                    Dictionary<uint, InteractionTuning> allTunings = thisTunings[0] as Dictionary<uint, InteractionTuning>;
                    Dictionary<uint, Dictionary<uint, InteractionTuning>> tunings = thisTunings[1] as Dictionary<uint, Dictionary<uint, InteractionTuning>>;
                    if ((tunings != null) && (allTunings != null))
                    {
                        // Both static tables are swapped in together, and the early return skips
                        // the scan entirely.
                        InteractionTuning.sAllTunings = allTunings;
                        sTuning = tunings;
                        return;
                    }
                }
            }

            int num = 0;
            // Enumerates every resource key of this resource type and feeds each one through the
            // same parse path as hot-installed keys.
            KeySearch search = new KeySearch(0x03B33DDF);
            foreach (ResourceKey tunekey in search)
            {
                num++;
                XmlDocument doc = new XmlDocument();
                try
                {
                   
                    doc = Simulator.LoadFromResourceKey(tunekey);

                    try
                    {
                        LoadTuning(doc);
                    }
                    catch (Exception)
                    {
                    }
                }
                catch (Exception)
                {
                }
            }
            if (CacheManager.IsCachingEnabled)
            {
                CacheManager.SaveTuningData("AutonomyTuning", new object[] { InteractionTuning.sAllTunings, sTuning });
            }
        }

        public static InteractionTuning GetTuning(string interaction, System.Type targetType)
        {
            // Passing null as the interaction type turns off the interface fallback, so only the
            // target's class chain is searched.
            return GetTuning(null, interaction, targetType);
        }

        /// <summary>
        /// Lookup order: the target type, then each base class, stopping after GameObject even
        /// though GameObject itself has a base. For Foo : Bar : GameObject, the method tries Foo,
        /// then Bar, then GameObject. A type outside that hierarchy is walked until its base type
        /// is null.
        /// </summary>
        public static InteractionTuning GetTuning(Type interactionType, string tuningFile, System.Type targetType)
        {
            while (true)
            {
                string className = targetType.FullName;
                InteractionTuning tuning = GetTuning(tuningFile, className);
                if (tuning != null)
                {
                    return tuning;
                }
                if (targetType == typeof(GameObject))
                {
                    break;
                }
                targetType = targetType.BaseType;
                if (targetType == null)
                {
                    break;
                }
            }
            // The fallback applies only to InteractionDefinition types. It climbs their base chain
            // one level at a time until the next base is object or null.
            if ((interactionType != null) && Reflection.IsTypeAssignableFrom(typeof(InteractionDefinition), interactionType))
            {
                while (interactionType.BaseType != typeof(object))
                {
                    if (interactionType.BaseType == null)
                    {
                        break;
                    }
                    if (interactionType.BaseType.IsGenericType)
                    {
                        Type baseType = interactionType.BaseType;
                        Type[] genericArguments = baseType.GetGenericArguments();
                        // From a generic base, the method keeps climbing until it finds a type
                        // with exactly three generic arguments. If the second of those arguments
                        // is an interface, its full name is used as the class key, for example
                        // when the target type tuning was registered against an interface rather
                        // than a class.
                        while ((genericArguments.Length != 3) && (baseType.BaseType != null))
                        {
                            baseType = baseType.BaseType;
                            genericArguments = baseType.GetGenericArguments();
                        }
                        if (genericArguments.Length == 3)
                        {
                            Type testedInterface = genericArguments[1];
                            if (testedInterface.IsInterface)
                            {
                                InteractionTuning tuning = GetTuning(tuningFile, testedInterface.FullName);
                                if (tuning != null)
                                {
                                    return tuning;
                                }
                            }
                        }
                    }
                    interactionType = interactionType.BaseType;
                }
            }
            return null;
        }

        private static void LoadTuning(XmlDocument doc)
        {
            // Empty names are passed in, and the keys come from the record's own
            // FullInteractionName and FullObjectName. A null result is dropped.
            InteractionTuning tuning = InteractionTuning.LoadTuning("", "", doc, true);
            if (tuning != null)
                AddTuning(tuning.FullInteractionName, tuning.FullObjectName, tuning);
        }

        private static void AddTuning(string interaction, string className, InteractionTuning tuning)
        {
            uint key = ResourceUtils.HashString32(interaction);
            Dictionary<uint, InteractionTuning> dictionary;
            if (!sTuning.TryGetValue(key, out dictionary))
            {
                dictionary = new Dictionary<uint, InteractionTuning>();
                sTuning.Add(key, dictionary);
            }
            // The inner dictionary is created on first use. A second record for the same
            // interaction and class overwrites the first, so the last one loaded wins.
            dictionary[ResourceUtils.HashString32(className)] = tuning;
        }

        public static InteractionTuning GetTuning(string interaction, string className)
        {
            Dictionary<uint, InteractionTuning> dictionary;
            // Returns null if either hash is missing. The inner TryGetValue leaves the tuning null
            // when the class is not found.
            if (!sTuning.TryGetValue(ResourceUtils.HashString32(interaction), out dictionary))
            {
                return null;
            }
            InteractionTuning tuning;
            dictionary.TryGetValue(ResourceUtils.HashString32(className), out tuning);
            return tuning;
        }
    }
}
