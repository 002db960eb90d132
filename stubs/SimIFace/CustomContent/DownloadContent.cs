// Stand-in for the engine's DownloadContent: stored household, lot and inventory contents (kept in memory by content id, a household also as its export when stored,
// as the gameplay hands them over), exports to the export bin (see ExportBin; a household goes there as its export), travel, imported and preset sims (a sim is
// kept as its export and each import makes it anew; the presets, the sims Create-a-Sim starts from, are the ones the
// engine's package holds: the host hands them over at start-up), challenge
// downloads and package switches. Online exchanges (challenge downloads, passport invites) need a service the stand-in
// has not: they find nothing and fail.
using System.Collections.Generic;

namespace Sims3.SimIFace.CustomContent
{
    public enum ContentSourceType
    {
        Unknown,
        BaseGame,
        LocalPackage,
        Downloaded
    }

    public enum ExportContentType
    {
        Household,
        Lot,
        SimPickerTool
    }

    public static class DownloadContent
    {
        private static readonly Dictionary<ulong, object> sHouseholdContents = new Dictionary<ulong, object>();
        private static readonly Dictionary<ulong, List<KeyValuePair<System.Type, PropertyNode>>> sHouseholdExports = new Dictionary<ulong, List<KeyValuePair<System.Type, PropertyNode>>>();
        private static readonly Dictionary<ulong, ResKeyTable> sHouseholdOutfits = new Dictionary<ulong, ResKeyTable>();
        private static readonly Dictionary<ulong, WorldName> sHouseholdWorlds = new Dictionary<ulong, WorldName>();
        private static readonly Dictionary<ulong, object> sLotContents = new Dictionary<ulong, object>();
        private static readonly Dictionary<ulong, object> sInventories = new Dictionary<ulong, object>();
        private static readonly Dictionary<ResourceKey, StoredInventory> sSims = new Dictionary<ResourceKey, StoredInventory>();
        private static readonly Dictionary<ulong, bool> sPackages = new Dictionary<ulong, bool>();
        private static readonly HashSet<ResourceKey> sCustomContent = new HashSet<ResourceKey>();
        private static readonly List<ResourceKey> sImportedSims = new List<ResourceKey>();
        private static ulong sNextGuid = 0x5000uL;
        private static ulong sTravelBin;

        public static ulong GenerateGUID()
        {
            return sNextGuid++;
        }

        public static void RegisterCustomContent(ResourceKey key)
        {
            sCustomContent.Add(key);
        }

        public static bool IsCustomContent(ResourceKey key)
        {
            return sCustomContent.Contains(key);
        }

        public static ContentSourceType GetContentSource(ResourceKey key)
        {
            return sCustomContent.Contains(key) ? ContentSourceType.LocalPackage : ContentSourceType.BaseGame;
        }

        public static void SetPackageEnabled(ulong packageId, bool enabled)
        {
            sPackages[packageId] = enabled;
        }

        public static bool IsPackageEnabled(ulong packageId)
        {
            bool enabled;
            return !sPackages.TryGetValue(packageId, out enabled) || enabled;
        }

        // Household and lot contents.
        public static bool StoreHouseholdContents(object contents, ulong contentId)
        {
            if (contents == null)
            {
                return false;
            }
            sHouseholdContents[contentId] = contents;
            ResKeyTable outfits = new ResKeyTable();
            sHouseholdExports[contentId] = ExportHousehold(contents, outfits);
            sHouseholdOutfits[contentId] = outfits;
            sHouseholdWorlds[contentId] = GameUtils.GetCurrentWorld();
            return true;
        }

        // The household stored and its sims as they were when stored (their export), which an import into a world that holds
        // the household (loaded again from its save, as it was before) makes them anew from; their outfits are kept with it.
        private static List<KeyValuePair<System.Type, PropertyNode>> ExportHousehold(object contents, ResKeyTable outfits)
        {
            System.Reflection.PropertyInfo held = contents.GetType().GetProperty("Household");
            IExportableContent household = held != null ? held.GetValue(contents) as IExportableContent : null;
            System.Reflection.PropertyInfo members = household != null ? household.GetType().GetProperty("AllSimDescriptions") : null;
            if (members == null)
            {
                return null;
            }
            List<KeyValuePair<System.Type, PropertyNode>> export = new List<KeyValuePair<System.Type, PropertyNode>>();
            export.Add(Export(household, outfits));
            foreach (object sim in new List<object>((IEnumerable<object>)members.GetValue(household)))
            {
                export.Add(Export((IExportableContent)sim, outfits));
            }
            foreach (ResourceKey outfit in outfits)
            {
                Sims3.SimIFace.CAS.SimOutfit.AddRef(outfit);
            }
            return export;
        }

        private static KeyValuePair<System.Type, PropertyNode> Export(IExportableContent stored, ResKeyTable outfits)
        {
            PropertyStreamWriter writer = new PropertyStreamWriter();
            stored.ExportContent(outfits, new ObjectIdTable(), writer);
            return new KeyValuePair<System.Type, PropertyNode>(stored.GetType(), writer.mNode);
        }

        private static object Import(KeyValuePair<System.Type, PropertyNode> export, ResKeyTable outfits)
        {
            IExportableContent fresh = (IExportableContent)System.Activator.CreateInstance(export.Key, true);
            fresh.ImportContent(outfits, new ObjectIdTable(), new PropertyStreamReader(export.Value));
            return fresh;
        }

        // The import fills the contents handed in with what was stored under the id.
        public static bool ImportHouseholdContents(object contents, ulong contentId)
        {
            object stored;
            if (!sHouseholdContents.TryGetValue(contentId, out stored) || (contents != null && stored.GetType() != contents.GetType()))
            {
                return false;
            }
            if (contents != null)
            {
                HashSet<object> carried = new HashSet<object>();
                foreach (System.Reflection.FieldInfo field in stored.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
                {
                    field.SetValue(contents, field.GetValue(stored));
                    carried.Add(field.GetValue(stored));
                }
                foreach (object held in carried)
                {
                    if (!LoadSaveManager.HeldByLoadedSave(held))
                    {
                        DropLeftWorld(held, 4, new HashSet<object>(), carried);
                    }
                    MakeLiveHouseholdAnew(contents, held, contentId);
                }
            }
            return true;
        }

        // A household that the world it comes to already holds (on the way home, the home world's save, loaded again) is that
        // world's: the import makes the stored household and its sims anew from their data exported when it was stored (what
        // they did abroad), as the engine's does, and leaves the world's own to the gameplay; so does a trip's household
        // coming into any world loaded from its save (the future, a second time), or one that it or its sims live in too (held
        // by the save of another world than the one it leaves: the travellers left there by an earlier trip, or home).
        private static void MakeLiveHouseholdAnew(object contents, object held, ulong contentId)
        {
            List<KeyValuePair<System.Type, PropertyNode>> export;
            if (!(held is IExportableContent) || !sHouseholdExports.TryGetValue(contentId, out export) || export == null || !(LoadSaveManager.HeldByLoadedSave(held) || (contentId == sTravelBin && (LoadSaveManager.HasSave(GameUtils.LoadFileName) || HeldByAnotherWorld(held, sHouseholdWorlds[contentId])))))
            {
                return;
            }
            object fresh = Import(export[0], sHouseholdOutfits[contentId]);
            for (int i = 1; i < export.Count; i++)
            {
                fresh.GetType().GetMethod("AddSilent").Invoke(fresh, new object[] { Import(export[i], sHouseholdOutfits[contentId]) });
            }
            foreach (System.Reflection.FieldInfo field in contents.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic))
            {
                if (field.GetValue(contents) == held)
                {
                    field.SetValue(contents, fresh);
                }
            }
        }

        private static bool HeldByAnotherWorld(object household, WorldName left)
        {
            if (LoadSaveManager.HeldBySaveOfAnotherWorld(household, left))
            {
                return true;
            }
            foreach (object sim in (IEnumerable<object>)household.GetType().GetProperty("AllSimDescriptions").GetValue(household))
            {
                if (LoadSaveManager.HeldBySaveOfAnotherWorld(sim, left))
                {
                    return true;
                }
            }
            return false;
        }

        // What a stored household held of the world it left (its home lot, its sims' objects) was dropped with that world: it
        // does not come along, so the import makes its sims anew; the household itself comes. Walks the household's own data a
        // few references deep; a household the world it comes to already holds keeps what it holds there (its sims' lots).
        private static void DropLeftWorld(object held, int depth, HashSet<object> seen, HashSet<object> carried)
        {
            if (held == null || depth < 0 || held is string || held.GetType().IsPrimitive || !seen.Add(held))
            {
                return;
            }
            System.Collections.IEnumerable items = held as System.Collections.IEnumerable;
            if (items != null && held.GetType().Namespace.StartsWith("System"))
            {
                foreach (object item in items)
                {
                    DropLeftWorld(item, depth - 1, seen, carried);
                }
                return;
            }
            for (System.Type type = held.GetType(); type != null; type = type.BaseType)
            {
                foreach (System.Reflection.FieldInfo field in type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                {
                    object value = field.GetValue(held);
                    IHasScriptProxy worldObject = value as IHasScriptProxy;
                    if (worldObject != null && !carried.Contains(value) && worldObject.Proxy != null && ScriptProxy.FindTask(worldObject.Proxy.ObjectId) != worldObject.Proxy)
                    {
                        field.SetValue(held, null);
                    }
                    else if (!field.FieldType.IsValueType)
                    {
                        DropLeftWorld(value, depth - 1, seen, carried);
                    }
                }
            }
        }

        public static object GetHouseholdContents(ulong contentId)
        {
            object stored;
            return sHouseholdContents.TryGetValue(contentId, out stored) ? stored : null;
        }

        public static void DeleteHouseholdContents(ulong contentId)
        {
            sHouseholdContents.Remove(contentId);
            sHouseholdExports.Remove(contentId);
            sHouseholdOutfits.Remove(contentId);
            sHouseholdWorlds.Remove(contentId);
        }

        public static ulong StoreLotContents(object lot, ulong lotId)
        {
            ulong contentId = GenerateGUID();
            sLotContents[contentId] = lot;
            return contentId;
        }

        public static bool ImportLotContents(ulong contentId, object lot, ulong lotId, ref LotRotationAngle angle, ref LotPosition position)
        {
            return sLotContents.ContainsKey(contentId) && lot != null;
        }

        public static void DeleteLotContents(ulong contentId)
        {
            sLotContents.Remove(contentId);
        }

        // An inventory is stored as its export (the items' data and, for each item, its object resource and script class), since
        // its objects go with the world they were in; the import makes each item anew and hands the inventory its data back.
        public static bool ImportInventory(ulong inventoryId, object inventory)
        {
            object stored;
            IExportableContent target = inventory as IExportableContent;
            StoredInventory export;
            if (target == null || !sInventories.TryGetValue(inventoryId, out stored) || (export = stored as StoredInventory) == null)
            {
                return false;
            }
            ObjectIdTable made = new ObjectIdTable();
            for (int i = 0; i < export.Classes.Count; i++)
            {
                System.Collections.Hashtable data = new System.Collections.Hashtable();
                data["ScriptClass"] = export.Classes[i];
                made.IdList.Add(export.Classes[i] != null ? Simulator.CreateObject(export.Keys[i], data) : ObjectGuid.InvalidObjectGuid);
            }
            bool imported = target.ImportContent(new ResKeyTable(), made, new PropertyStreamReader(export.Data));
            made.InvokePostImportCallbacks();
            return imported;
        }

        public static void StoreInventory(ulong inventoryId, object inventory)
        {
            IExportableContent source = inventory as IExportableContent;
            StoredInventory export = new StoredInventory();
            PropertyStreamWriter writer = new PropertyStreamWriter();
            ObjectIdTable ids = new ObjectIdTable();
            if (source != null && source.ExportContent(new ResKeyTable(), ids, writer))
            {
                foreach (ObjectGuid id in ids.IdList)
                {
                    ScriptProxy item = ScriptProxy.FindTask(id) as ScriptProxy;
                    export.Keys.Add(item != null ? item.GetResourceKey() : default(ResourceKey));
                    export.Classes.Add(item != null && item.Target != null ? item.Target.GetType().FullName : null);
                }
            }
            export.Data = writer.mNode;
            sInventories[inventoryId] = export;
        }

        private sealed class StoredInventory
        {
            public PropertyNode Data;
            public readonly List<ResourceKey> Keys = new List<ResourceKey>();
            public readonly List<string> Classes = new List<string>();
            public readonly ResKeyTable Table = new ResKeyTable();
        }

        public static void DeleteInventory(ulong inventoryId)
        {
            sInventories.Remove(inventoryId);
        }

        // Exports go to the export bin under the package name.
        public static bool ExportHousehold(string packageName, object householdContents)
        {
            return ExportBin.AddPackage(packageName, householdContents);
        }

        public static bool ExportLot(string packageName, object lotContents)
        {
            return ExportBin.AddPackage(packageName, lotContents);
        }

        public static string ExportLotContentsToExportBin(ulong contentId)
        {
            object contents;
            if (!sLotContents.TryGetValue(contentId, out contents) && !sHouseholdContents.TryGetValue(contentId, out contents))
            {
                return null;
            }
            string package = "Lot_" + contentId;
            ExportBin.AddPackage(package, CopyHousehold(contents));
            return package;
        }

        // A package written to the export bin holds the household and its sims as their export, not the live objects: what
        // the game does to them after (CAS clears the outfits of the sim it edited at Done) does not reach the package, and
        // each import from the bin makes them anew from it. The package's outfits are its own. Lot contents are kept as they are.
        private static object CopyHousehold(object contents)
        {
            System.Reflection.PropertyInfo held = contents.GetType().GetProperty("Household");
            IExportableContent household = held != null ? held.GetValue(contents) as IExportableContent : null;
            System.Reflection.PropertyInfo members = household != null ? household.GetType().GetProperty("AllSimDescriptions") : null;
            if (members == null)
            {
                return contents;
            }
            ResKeyTable outfits = new ResKeyTable();
            object fresh = MakeAnew(household, outfits);
            foreach (object sim in new List<object>((IEnumerable<object>)members.GetValue(household)))
            {
                fresh.GetType().GetMethod("AddSilent").Invoke(fresh, new object[] { MakeAnew((IExportableContent)sim, outfits) });
            }
            foreach (ResourceKey outfit in outfits)
            {
                Sims3.SimIFace.CAS.SimOutfit.AddRef(outfit);
            }
            object copy = System.Activator.CreateInstance(contents.GetType(), true);
            foreach (System.Reflection.FieldInfo field in contents.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
            {
                object value = field.GetValue(contents);
                field.SetValue(copy, value == household ? fresh : value is System.Array ? ((System.Array)value).Clone() : value);
            }
            return copy;
        }

        private static object MakeAnew(IExportableContent stored, ResKeyTable table)
        {
            PropertyStreamWriter writer = new PropertyStreamWriter();
            stored.ExportContent(table, new ObjectIdTable(), writer);
            IExportableContent fresh = (IExportableContent)System.Activator.CreateInstance(stored.GetType(), true);
            fresh.ImportContent(table, new ObjectIdTable(), new PropertyStreamReader(writer.mNode));
            return fresh;
        }

        public static ulong ImportHouseholdContentsFromExportBin(string package)
        {
            object contents = ExportBin.GetPackage(package);
            if (contents == null)
            {
                return 0uL;
            }
            ulong contentId = GenerateGUID();
            sHouseholdContents[contentId] = CopyHousehold(contents);
            return contentId;
        }

        public static ulong ImportLotContentsFromExportBin(string package, ref ulong ownerIdOfLotContents)
        {
            object contents = ExportBin.GetPackage(package);
            if (contents == null)
            {
                return 0uL;
            }
            ulong contentId = GenerateGUID();
            sLotContents[contentId] = contents;
            ownerIdOfLotContents = 0uL;
            return contentId;
        }

        public static void ExportLotContentsToTravelBin(ulong contentId)
        {
            sTravelBin = contentId;
        }

        public static ulong ImportHouseholdContentsFromTravelBin()
        {
            return sHouseholdContents.ContainsKey(sTravelBin) ? sTravelBin : 0uL;
        }

        public static bool ExportContent(ExportContentType type, string name, int flags, object content, object description, int context)
        {
            return ExportBin.AddPackage(type + "_" + name, content);
        }

        // Sims handed over for travel or imported by key, kept as their export.
        public static bool SaveTravelSim(object simDescription, ResourceKey outfit, ref ResourceKey travelKey)
        {
            travelKey = new ResourceKey(GenerateGUID(), ResourceUtils.HashString32("ResourceType:SimDescription"), 0u);
            sSims[travelKey] = ExportSim(simDescription);
            sImportedSims.Add(travelKey);
            return true;
        }

        // The package's preset sims.
        public static ResourceKey AddPresetSim(object simDescription)
        {
            ResourceKey key = new ResourceKey(GenerateGUID(), ResourceUtils.HashString32("ResourceType:SimDescription"), 0u);
            StoredInventory export = ExportSim(simDescription);
            // Its outfits are the package's: a sim made from it that changes outfit does not release them.
            foreach (ResourceKey outfit in export.Table)
            {
                Sims3.SimIFace.CAS.SimOutfit.AddRef(outfit);
            }
            sSims[key] = export;
            sImportedSims.Add(key);
            return key;
        }

        private static StoredInventory ExportSim(object simDescription)
        {
            StoredInventory export = new StoredInventory();
            PropertyStreamWriter writer = new PropertyStreamWriter();
            IExportableContent source = simDescription as IExportableContent;
            if (source != null)
            {
                source.ExportContent(export.Table, new ObjectIdTable(), writer);
            }
            export.Data = writer.mNode;
            return export;
        }

        // The import fills the description handed in from the sim's export.
        public static bool ImportSimDescription(ResourceKey key, object simDescription, ref ResourceKeyContentCategory category)
        {
            category = ResourceKeyContentCategory.kSimDescription;
            StoredInventory stored;
            IExportableContent target = simDescription as IExportableContent;
            return sSims.TryGetValue(key, out stored) && target != null && target.ImportContent(stored.Table, new ObjectIdTable(), new PropertyStreamReader(stored.Data));
        }

        public static ResKeyTable GetImportedSimResourceKeys(bool travelOnly)
        {
            ResKeyTable table = new ResKeyTable();
            foreach (ResourceKey key in sImportedSims)
            {
                table.AddKey(key);
            }
            return table;
        }

        public static bool DeleteCustomSim(ResourceKey key)
        {
            sImportedSims.Remove(key);
            return sSims.Remove(key);
        }

        // Online exchanges: no service.
        public static void DownloadChallenges() { }
        public static void LoadNewlyDownloadedChallenges() { }
        public static uint GetNumChallengeManifestEntries() { return 0u; }
        public static bool ChallengeManifestContainsEntry(string guid) { return false; }

        public static bool CreateHostMySimInvite(long friend, int challenge, uint slot, long passportGuid, long number, int level, string occupation, string careerGuid, string careerLevel, string venue, object simDescription, object miniSimDescription)
        {
            return false;
        }

        public static bool AcceptSendMeYourSimInvite(uint postId, int challenge, uint slot, long passportGuid, long number, int level, string occupation, object simDescription, object miniSimDescription)
        {
            return false;
        }
    }
}
