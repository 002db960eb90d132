/*
 * Builds a registry that maps each resource key listed in any modular object's key table to that
 * whole table. A piece can then find its base key, which is the table's first entry, and check
 * whether it sits at its own section index. The table is built in Init and rebuilt whenever new
 * content is installed. The two fixup methods raise the PostLoad and PreExit events. Cabinet
 * tuning flags, a debug naming helper and a slot/object pair sit alongside.
 */
using System.Collections.Generic;
using Sims3.Gameplay;
using Sims3.Gameplay.Interfaces;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Sims3.SimIFace.CAS;
using Sims3.UI;

namespace Sims3.Gameplay.Objects
{
    public static class ModularBuyModeObjectRegistry
    {
        /// <summary>
        /// Stays null until RefreshKeyTable first runs, and the lookup methods check for that.
        /// </summary>
        static Dictionary<ResourceKey, ResourceKey[]> sKeyTables;
        public static VoidEventHandler PostLoad;
        public static VoidEventHandler PreExit;
        /// <summary>
        /// Subscribes before the first build so that content installed later also triggers a
        /// rebuild.
        /// </summary>
        public static void Init()
        {
            UIManager.NewContentInstalled += new UIManager.NewContentInstalledCallback(NewContentAdded);
            RefreshKeyTable();
        }
        static void NewContentAdded(string message)
        {
            RefreshKeyTable();
        }
        /// <summary>
        /// Fills a new dictionary rather than clearing the old one, then reads every resource of
        /// one type as a ModularObject to get its key table.
        /// </summary>
        static void RefreshKeyTable()
        {
            Dictionary<ResourceKey, ResourceKey> lookup = new Dictionary<ResourceKey, ResourceKey>();
            sKeyTables = new Dictionary<ResourceKey, ResourceKey[]>();
            KeySearch search = new KeySearch(3482995406u);
            foreach (ResourceKey key in search)
            {
                ModularObject modObject = new ModularObject((ResourceKey)search.Current);
                ResourceKey[] keyTable = modObject.GetResourceKeys();
                foreach (ResourceKey id in keyTable)
                {
                    // Invalid slots in a table are skipped, so they never become lookup keys.
                    if (id == ResourceKey.kInvalidResourceKey)
                        continue;
                    // When an earlier table already claimed this key, the existing mapping is left
                    // unchanged, so the first table found wins.
                    if (sKeyTables.ContainsKey(id))
                    {
                        ResourceKey[] existingTable = sKeyTables[id];
                        ResourceKey baseKey = existingTable[0];
                        ResourceKey owner = lookup[baseKey];
                    }
                    else
                    {
                        // Every key of one table points to the same array. For a table [A, B, C],
                        // the entries for A, B and C all yield A as the base key.
                        sKeyTables[id] = keyTable;
                        lookup[id] = key;
                    }
                }
            }
        }

        public static void PostWorldLoadFixup()
        {
            if (PostLoad != null)
                PostLoad();
        }
        public static void PostWorldShutdownFixup()
        {
            if (PreExit != null)
                PreExit();
        }
        /// <summary>
        /// Returns null for a null object, before the first build, or when the object's key is in
        /// no table.
        /// </summary>
        public static ResourceKey[] GetKeyTable(IGameObject obj)
        {
            if (obj == null || sKeyTables == null)
                return null;
            ResourceKey[] result;
            if (!sKeyTables.TryGetValue(obj.GetResourceKey(), out result))
            {
                return null;
            }
            return result;
        }
        public static ResourceKey[] GetKeyTable(ResourceKey key)
        {
            ResourceKey[] array = new ResourceKey[0];
            return array;
        }
        /// <summary>
        /// Falls back to the object's own key when there is no registry, no table or an empty
        /// table.
        /// </summary>
        public static ResourceKey GetBaseKey(IGameObject obj)
        {
            if (obj == null)
                return ResourceKey.kInvalidResourceKey;
            if (sKeyTables == null)
            {
                return obj.GetResourceKey();
            }
            ResourceKey[] result;
            if (!sKeyTables.TryGetValue(obj.GetResourceKey(), out result) || result.Length == 0)
            {
                return obj.GetResourceKey();
            }
            return result[0];
        }
        /// <summary>
        /// For a table [A, B, C] and a unit with key B, Section 1 gives true, Section 2 compares B
        /// with C and gives false, and Section 3 fails the length check.
        /// </summary>
        public static bool IsNativeSection<UnitType>(IModularBuyModeObject<UnitType> unit) where UnitType : class, IModularBuyModeObject<UnitType>
        {
            ResourceKey resourceKey = ((IScriptObject)((IGameObject)unit)).GetResourceKey();
            ResourceKey[] keyTable = ModularBuyModeObjectRegistry.GetKeyTable((IGameObject)unit);
            if (keyTable == null)
                return false;
            if (keyTable.Length <= unit.Section)
                return false;
            return resourceKey == keyTable[unit.Section];
        }
    }
    public class ModularBuyModeObjectTuning
    {
        [Tunable]
        [TunableComment("If true, cabinets and counters will copy nearby cabinty while the user drags it around.")]
        public readonly bool SlurpComplatesWhileMoving;
        [TunableComment("If true, cabinets and counters will copy nearby cabinty patterns on placement.")]
        [Tunable]
        public readonly bool SlurpComplatesOnPlacement = true;
        [Tunable]
        [TunableComment("If true, cabinets and counters will revert to their old pattern when pulled away from other cabinetry.")]
        public readonly bool RememberOldComplatesAfterDrop;
    }
    public static class ModularBuyModeDebugHelper
    {
        /// <summary>
        /// Caches names by ObjectId so that the same object always gets the same name.
        /// </summary>
        static Dictionary<ObjectGuid, string> Names = new Dictionary<ObjectGuid, string>();
        static int Count;
        /// <summary>
        /// Calls are compiled only under the listed symbols. A name is the first letter of the type
        /// name plus a running count, so the third object named, of a type starting with "C",
        /// becomes "C2".
        /// </summary>
        [System.Diagnostics.Conditional("EA_DEBUG"), System.Diagnostics.Conditional("EA_DEBUGRELEASE")]
        public static void GetDebugString(Abstracts.GameObject o, ref string result)
        {
            if (o == null)
            {
                result = "null";
                return;
            }
            if (!Names.TryGetValue(o.ObjectId, out result))
            {
                result = string.Format("{0}{1}", o.GetType().Name[0], ModularBuyModeDebugHelper.Count);
                Names[o.ObjectId] = result;
                ModularBuyModeDebugHelper.Count++;
            }
        }
        [System.Diagnostics.Conditional("EA_DEBUG")]
        public static void ShowDebugText()
        {
        }
    }
    /// <summary>
    /// Pairs a slot with a game object.
    /// </summary>
    public struct SlotObjectPair
    {
        public Slot Slot;
        public IGameObject Object;
        public SlotObjectPair(Slot slot, IGameObject gameObject)
        {
            this.Slot = slot;
            this.Object = gameObject;
        }
    }
}
