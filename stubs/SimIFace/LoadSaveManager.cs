// Stand-in for the engine's LoadSaveManager: the object groups script data is saved with (the global group and one per lot), the save/load events the gameplay hooks, and the saves, challenge and passport data it was asked to store (kept in memory by name).
// A save keeps the world it was made in: its lots, its script objects with their ids and transforms, the groups' attached
// data (IPersistable data written out and read back into a new instance), the [PersistableStatic] fields and what all
// these refer to, as it stood (persisted fields, arrays' elements); loading it
// hands the objects back to the gameplay through the groups, as the engine does, the lots first.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;

namespace Sims3.SimIFace
{
    public delegate void ObjectGroupLoadedHandler(IScriptObjectGroup group);

    public interface IScriptObjectGroup
    {
        ulong Id { get; }

        Hashtable AttachedObjects { get; }

        void AttachObject(object obj);

        void DetachObject(object obj);

        object FindAttachedObject(Type type);
    }

    public sealed class LoadSaveFileInfo : IDisposable
    {
        private string mID;

        public LoadSaveFileInfo(string id)
        {
            mID = id;
        }

        public string ID
        {
            get { return mID; }
        }

        public DateTime SaveTime;

        public void Dispose()
        {
        }
    }

    public static class LoadSaveManager
    {
        public enum eLoadSaveErrorCode
        {
            Success,
            InvalidSaveFileName,
            FailedToSerializeTooLarge,
            FailedToSaveFileTooLarge,
            Failed
        }

        private sealed class ObjectGroup : IScriptObjectGroup
        {
            private readonly ulong mId;
            private readonly Hashtable mAttached = new AttachedTable();

            public ObjectGroup(ulong id)
            {
                mId = id;
            }

            public ulong Id
            {
                get { return mId; }
            }

            public Hashtable AttachedObjects
            {
                get { return mAttached; }
            }

            public void AttachObject(object obj)
            {
                mAttached[obj] = 0uL;
            }

            public void DetachObject(object obj)
            {
                mAttached.Remove(obj);
            }

            public object FindAttachedObject(Type type)
            {
                foreach (object obj in mAttached.Keys)
                {
                    if (type.IsInstanceOfType(obj))
                    {
                        return obj;
                    }
                }
                return null;
            }
        }

        // A group's objects come out in the order they were attached (a Hashtable's own order follows the objects' hash codes,
        // which differ from process to process): the load hands the objects to the gameplay, which starts their tasks, in it.
        private sealed class AttachedTable : Hashtable
        {
            private readonly OrderedDictionary mOrdered = new OrderedDictionary();

            public override object this[object key]
            {
                get { return base[key]; }
                set
                {
                    base[key] = value;
                    mOrdered[key] = value;
                }
            }

            public override ICollection Keys
            {
                get { return mOrdered.Keys; }
            }

            public override void Remove(object key)
            {
                base.Remove(key);
                mOrdered.Remove(key);
            }

            public override void Clear()
            {
                base.Clear();
                mOrdered.Clear();
            }

            public override IDictionaryEnumerator GetEnumerator()
            {
                return mOrdered.GetEnumerator();
            }
        }

        public static event Action ObjectGroupsPreLoad;
        public static event Action ObjectGroupsPostLoad;
        public static event Action PreWorldBuilderSaveWorld;
        public static event ObjectGroupLoadedHandler ObjectGroupLoaded;
        public static event ObjectGroupLoadedHandler ObjectGroupSaving;

        private static readonly ObjectGroup sGlobalGroup = new ObjectGroup(ulong.MaxValue);
        // A save's lots load before what stands on them, as the engine loads a world's lots first.
        private static readonly ObjectGroup sLotGroup = new ObjectGroup(ulong.MaxValue);
        private static readonly Dictionary<ulong, ObjectGroup> sGroups = new Dictionary<ulong, ObjectGroup>();
        private sealed class SavedWorld
        {
            public DateTime Time;
            public WorldName World;
            public bool Travel;
            public string WorldFile;
            public object Lots;
            public object GlobalAlarms;
            public readonly Dictionary<ulong, KeyValuePair<IScriptLogic, ResourceKey>> Objects = new Dictionary<ulong, KeyValuePair<IScriptLogic, ResourceKey>>();
            public Dictionary<ulong, object> Transforms;
            public readonly Dictionary<ulong, Hashtable> Groups = new Dictionary<ulong, Hashtable>();
            public readonly Dictionary<FieldInfo, object> Statics = new Dictionary<FieldInfo, object>();
            public readonly Dictionary<IScriptLogic, Dictionary<FieldInfo, object>> Fields = new Dictionary<IScriptLogic, Dictionary<FieldInfo, object>>();
            public readonly Dictionary<object, object> Nested = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
        }

        private static readonly Dictionary<string, SavedWorld> sSaves = new Dictionary<string, SavedWorld>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<ulong, ResourceKey> sLoadingKeys = new Dictionary<ulong, ResourceKey>();
        private static readonly Dictionary<string, string> sChallengeData = new Dictionary<string, string>();
        private static readonly Dictionary<string, string> sPassportData = new Dictionary<string, string>();
        private static string sCurrentSave;
        private static int sWorldSaves;
        private static int sTravelSaves;
        private static string sLoadedSave;
        private static bool sSavingTravel;
        private static HashSet<object> sTripData = new HashSet<object>(ReferenceEqualityComparer.Instance);

        public static IScriptObjectGroup GetGlobalObjectGroup()
        {
            return sGlobalGroup;
        }

        public static IScriptObjectGroup GetObjectGroup(ObjectGuid id)
        {
            if (id.Value == ulong.MaxValue)
            {
                return sGlobalGroup;
            }
            ObjectGroup group;
            if (!sGroups.TryGetValue(id.Value, out group))
            {
                group = new ObjectGroup(id.Value);
                sGroups[id.Value] = group;
            }
            return group;
        }

        public static LoadSaveFileInfo GetCurrentSaveGameInfo()
        {
            LoadSaveFileInfo info = new LoadSaveFileInfo(sCurrentSave);
            if (sCurrentSave != null)
            {
                info.SaveTime = sSaves[sCurrentSave].Time;
            }
            return info;
        }

        public static LoadSaveFileInfo CreateLoadSaveFileInfo(string id)
        {
            return string.IsNullOrEmpty(id) ? null : new LoadSaveFileInfo(id);
        }

        // Saving tells each group's listeners it is being saved, then records the save under its id.
        public static eLoadSaveErrorCode SaveGame(LoadSaveFileInfo info, bool withTravelData)
        {
            if (info == null || string.IsNullOrEmpty(info.ID))
            {
                return eLoadSaveErrorCode.InvalidSaveFileName;
            }
            RaiseSaving();
            sCurrentSave = info.ID;
            SavedWorld save = new SavedWorld();
            save.Time = DateTime.Now;
            save.World = GameUtils.GetCurrentWorld();
            save.Travel = sSavingTravel;
            save.WorldFile = World.WorldFileName;
            save.Lots = World.SaveLots();
            foreach (ScriptProxy proxy in ScriptProxy.WorldObjects)
            {
                save.Objects[proxy.ObjectId.Value] = new KeyValuePair<IScriptLogic, ResourceKey>(proxy.Target, proxy.GetResourceKey());
                save.Fields[proxy.Target] = SaveFields(proxy.Target);
                FieldInfo global = proxy.Target is ILotScript ? GlobalAlarmsField(proxy.Target) : null;
                if (global != null)
                {
                    save.GlobalAlarms = global.GetValue(null);
                }
            }
            save.Transforms = Objects.Save(save.Objects.Keys);
            save.Groups[sGlobalGroup.Id] = SaveGroup(sGlobalGroup);
            foreach (ObjectGroup group in sGroups.Values)
            {
                save.Groups[group.Id] = SaveGroup(group);
            }
            foreach (FieldInfo field in PersistableStatics())
            {
                save.Statics[field] = Copy(field.GetValue(null));
            }
            SaveNested(save);
            sSaves[info.ID] = save;
            // The player's saves are the save files the engine lists (a trip's save of the world it leaves is no save of his).
            if (!sSavingTravel)
            {
                WorldFileSearch.AddFile(WorldFileSearch.kSaveFiles, info.ID);
            }
            info.SaveTime = save.Time;
            if (withTravelData)
            {
                sTravelSaves++;
            }
            return eLoadSaveErrorCode.Success;
        }

        // A trip saves the world it leaves into the save's folder under the world file's name and the world's number
        // ("Slot.sims3:SunsetValley_0x1"; a world started from its world file has no save yet: "NotSet.sims3"), where the
        // way back loads it from.
        public static int SaveTravel()
        {
            string folder = GameUtils.LoadFileName ?? string.Empty;
            folder = folder.IndexOf(':') >= 0 ? folder.Substring(0, folder.IndexOf(':')) : folder;
            if (folder.Length == 0 || folder.EndsWith(".world", StringComparison.OrdinalIgnoreCase))
            {
                folder = "NotSet.sims3";
            }
            string save = sCurrentSave;
            string name = folder + ":" + World.WorldFileName.Replace(".world", "_0x" + GameUtils.GetCurrentWorld().ToString("x"));
            sSavingTravel = true;
            eLoadSaveErrorCode result = SaveGame(new LoadSaveFileInfo(name), true);
            sSavingTravel = false;
            sCurrentSave = save;
            return (int)result;
        }

        public static void SaveWorld()
        {
            if (PreWorldBuilderSaveWorld != null)
            {
                PreWorldBuilderSaveWorld();
            }
            RaiseSaving();
            sWorldSaves++;
        }

        public static void ResetSaveLocation()
        {
            sCurrentSave = null;
        }

        // IPersistable data is written out as it stands; other attached data is kept as it is.
        private static Hashtable SaveGroup(ObjectGroup group)
        {
            Hashtable saved = new AttachedTable();
            foreach (DictionaryEntry entry in group.AttachedObjects)
            {
                IPersistable persistable = entry.Key as IPersistable;
                if (persistable != null)
                {
                    MemoryStream stream = new MemoryStream();
                    using (FastStreamWriter writer = new FastStreamWriter(stream))
                    {
                        persistable.Write(writer, null);
                    }
                    saved[new KeyValuePair<Type, byte[]>(entry.Key.GetType(), stream.ToArray())] = entry.Value;
                }
                else
                {
                    saved[entry.Key] = entry.Value;
                }
            }
            return saved;
        }

        private static void LoadGroup(ObjectGroup group, Hashtable saved)
        {
            foreach (DictionaryEntry entry in saved)
            {
                object obj = entry.Key;
                if (obj is KeyValuePair<Type, byte[]>)
                {
                    KeyValuePair<Type, byte[]> data = (KeyValuePair<Type, byte[]>)obj;
                    obj = Activator.CreateInstance(data.Key, true);
                    using (FastStreamReader reader = new FastStreamReader(new MemoryStream(data.Value)))
                    {
                        ((IPersistable)obj).Read(reader, null);
                    }
                }
                group.AttachedObjects[obj] = entry.Value;
            }
        }

        // A field not persisted comes back as the object's constructor leaves it, as when the engine makes the object anew.
        private static readonly object sNotPersisted = new object();

        private static object Construct(Type type)
        {
            try
            {
                return Spare(Activator.CreateInstance(type, true));
            }
            catch (MissingMethodException)
            {
                return null;
            }
        }

        // The engine makes a lot anew from its id (a lot is on its own lot from the start); the one made here never lives, so it hears no load.
        private static object ConstructLot(ILotScript lot, object savedGlobal)
        {
            ConstructorInfo made = lot.GetType().GetConstructor(new Type[] { typeof(ulong) });
            // The world lot's constructor names its alarm manager the global one: the restored world's (the one saved with it, not
            // the one of a world left for it) is global, as the engine's load leaves it.
            FieldInfo global = GlobalAlarmsField(lot);
            object fresh = made != null ? made.Invoke(new object[] { lot.LotId }) : Construct(lot.GetType());
            if (global != null)
            {
                global.SetValue(null, savedGlobal);
            }
            return Spare(fresh);
        }

        // The gameplay's global alarm manager, the world lot's (found through any object of the gameplay's).
        private static FieldInfo GlobalAlarmsField(object gameplay)
        {
            Type alarms = gameplay.GetType().Assembly.GetType("Sims3.Gameplay.Utilities.AlarmManager");
            return alarms != null ? alarms.GetField("sWorldAlarmManager", BindingFlags.Static | BindingFlags.NonPublic) : null;
        }

        // Only a spare object's fields are read: it never lives, so its finalizer must not run (PlumbBob's clears the live marker)
        // and it hears no load (a situation's constructor hooks its PostLoad).
        private static object Spare(object fresh)
        {
            GC.SuppressFinalize(fresh);
            foreach (Delegate handler in ObjectGroupsPostLoad != null ? ObjectGroupsPostLoad.GetInvocationList() : new Delegate[0])
            {
                if (handler.Target == fresh)
                {
                    ObjectGroupsPostLoad -= (Action)handler;
                }
            }
            return fresh;
        }

        // A script object's own fields as they were when it was saved (those not persisted come back as constructed); what they refer to is kept as it is.
        private static Dictionary<FieldInfo, object> SaveFields(object obj)
        {
            Dictionary<FieldInfo, object> fields = new Dictionary<FieldInfo, object>();
            for (Type type = obj.GetType(); type != null; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly)
                    {
                        continue;
                    }
                    PersistableAttribute persist = (PersistableAttribute)Attribute.GetCustomAttribute(field, typeof(PersistableAttribute));
                    if (persist != null && !persist.Persistable)
                    {
                        fields[field] = sNotPersisted;
                    }
                    else
                    {
                        fields[field] = field.GetValue(obj);
                    }
                }
            }
            return fields;
        }

        // What the script objects and persisted statics refer to is saved as it stands too (its persisted fields, an array's
        // elements), all the way down, so loading brings back the game as it was saved and not as it was left.
        private static void SaveNested(SavedWorld save)
        {
            Queue<object> queue = new Queue<object>();
            HashSet<object> seen = new HashSet<object>(ReferenceEqualityComparer.Instance);
            foreach (Dictionary<FieldInfo, object> fields in save.Fields.Values)
            {
                foreach (object value in fields.Values)
                {
                    queue.Enqueue(value);
                }
            }
            // The world's statics are rolled back too; what the statics marked to go across worlds hold (PersistableStatic(true): the
            // trip's data, the mini sims, the future's), up to the world's objects and the sims and households (which go by their
            // export), a trip's save names as the trip's own data (the engine's own copy of it, the relationships the travellers
            // carry among them): the world the trip loads (the way back, or a world visited before) does not roll it back.
            List<object> across = new List<object>();
            foreach (KeyValuePair<FieldInfo, object> entry in save.Statics)
            {
                if (AcrossWorlds(entry.Key))
                {
                    across.Add(entry.Value);
                }
                else
                {
                    queue.Enqueue(entry.Value);
                }
            }
            Walk(save, queue, seen, null);
            Walk(save, new Queue<object>(across), seen, null);
            if (sSavingTravel)
            {
                sTripData = new HashSet<object>(ReferenceEqualityComparer.Instance);
                Walk(save, new Queue<object>(across), new HashSet<object>(ReferenceEqualityComparer.Instance), sTripData);
            }
        }

        // What an object wrote of itself: its stream and the fields it handed the persist writer, read back in that order.
        private sealed class Persisted : IPersistWriter, IPersistReader
        {
            public byte[] Data;
            public readonly List<object> Values = new List<object>();
            private int mNext;

            public static Persisted Write(IPersistable obj)
            {
                if (obj == null || obj is IEnumerable)
                {
                    return null;
                }
                Persisted persisted = new Persisted();
                MemoryStream stream = new MemoryStream();
                using (FastStreamWriter writer = new FastStreamWriter(stream))
                {
                    obj.Write(writer, persisted);
                }
                persisted.Data = stream.ToArray();
                return persisted.Values.Count > 0 ? persisted : null;
            }

            // The object is made anew (its fields as its constructor leaves them) and reads itself back.
            public void Read(object obj)
            {
                object fresh = Construct(obj.GetType());
                for (Type type = obj.GetType(); fresh != null && type != null; type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!field.IsInitOnly)
                        {
                            field.SetValue(obj, field.GetValue(fresh));
                        }
                    }
                }
                mNext = 0;
                using (FastStreamReader reader = new FastStreamReader(new MemoryStream(Data)))
                {
                    ((IPersistable)obj).Read(reader, this);
                }
            }

            public void WriteReference(object value)
            {
                Values.Add(value);
            }

            public void WriteField(object value, Type type)
            {
                Values.Add(value);
            }

            public object ReadReference()
            {
                return Values[mNext++];
            }

            public object ReadField(Type type)
            {
                return Values[mNext++];
            }
        }

        private static bool AcrossWorlds(FieldInfo field)
        {
            foreach (CustomAttributeData data in field.GetCustomAttributesData())
            {
                if (data.AttributeType == typeof(PersistableStaticAttribute) && data.ConstructorArguments.Count > 0 && true.Equals(data.ConstructorArguments[0].Value))
                {
                    return true;
                }
            }
            return false;
        }

        private static void Walk(SavedWorld save, Queue<object> queue, HashSet<object> seen, HashSet<object> reached)
        {
            while (queue.Count > 0)
            {
                object obj = queue.Dequeue();
                // A delegate is saved with what it calls on (an alarm's callback and its target), as the engine keeps it.
                foreach (Delegate call in obj is Delegate ? ((Delegate)obj).GetInvocationList() : new Delegate[0])
                {
                    queue.Enqueue(call.Target);
                }
                if (obj == null || obj == sNotPersisted || !Nests(obj.GetType()) || (reached != null && (obj is IScriptLogic || obj is Sims3.UI.CAS.ISimDescription)) || (!obj.GetType().IsValueType && !seen.Add(obj)))
                {
                    continue;
                }
                if (reached != null && !obj.GetType().IsValueType)
                {
                    reached.Add(obj);
                }
                Array array = obj as Array;
                if (array != null)
                {
                    Array copy = (Array)array.Clone();
                    save.Nested[obj] = copy;
                    if (!array.GetType().GetElementType().IsPrimitive)
                    {
                        foreach (object item in copy)
                        {
                            queue.Enqueue(item);
                        }
                    }
                    continue;
                }
                // Data that writes itself out with the persist writer (its fields handed over by the object, an alarm manager's
                // saved alarms) is saved as it writes itself and read back into the object made anew.
                Persisted persisted = !obj.GetType().IsValueType && !(obj is IScriptLogic) ? Persisted.Write(obj as IPersistable) : null;
                if (persisted != null)
                {
                    save.Nested[obj] = persisted;
                    foreach (object value in persisted.Values)
                    {
                        queue.Enqueue(value);
                    }
                    continue;
                }
                Dictionary<FieldInfo, object> fields = new Dictionary<FieldInfo, object>();
                if (!obj.GetType().IsValueType && !(obj is IScriptLogic))
                {
                    save.Nested[obj] = fields;
                }
                for (Type type = obj.GetType(); type != null; type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        PersistableAttribute persist = (PersistableAttribute)Attribute.GetCustomAttribute(field, typeof(PersistableAttribute));
                        if (persist == null || persist.Persistable)
                        {
                            object value = field.GetValue(obj);
                            fields[field] = value;
                            queue.Enqueue(value);
                        }
                        else if (field.FieldType.IsValueType || MadeAnew(obj.GetType()))
                        {
                            fields[field] = sNotPersisted;
                        }
                    }
                }
            }
        }

        // An object of a class marked persistable (it or a class it derives from) the engine makes anew: its fields not persisted, values or not, come back as constructed.
        private static bool MadeAnew(Type type)
        {
            PersistableAttribute persist = type != null ? (PersistableAttribute)Attribute.GetCustomAttribute(type, typeof(PersistableAttribute)) : null;
            return type != null && (persist != null ? persist.Persistable : MadeAnew(type.BaseType));
        }

        // The gameplay's and the engine's own data, the collections they keep it in and every array (a dictionary's buckets are numbers); not strings,
        // delegates, types or the runtime's other objects.
        private static bool Nests(Type type)
        {
            if (type.IsArray)
            {
                return true;
            }
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Delegate).IsAssignableFrom(type) || typeof(MemberInfo).IsAssignableFrom(type))
            {
                return false;
            }
            string ns = type.Namespace ?? string.Empty;
            return ns.StartsWith("Sims3", StringComparison.Ordinal) || ns.StartsWith("System.Collections", StringComparison.Ordinal);
        }

        private static IEnumerable<FieldInfo> PersistableStatics()
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic || assembly.GetName().Name.StartsWith("System", StringComparison.Ordinal))
                {
                    continue;
                }
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                foreach (Type type in types)
                {
                    if (type == null || type.ContainsGenericParameters)
                    {
                        continue;
                    }
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        PersistableStaticAttribute persist = (PersistableStaticAttribute)Attribute.GetCustomAttribute(field, typeof(PersistableStaticAttribute));
                        if (!field.IsLiteral && !field.IsInitOnly && persist != null && persist.Persistable)
                        {
                            yield return field;
                        }
                    }
                }
            }
        }

        // A saved collection is the collection as it was, not the live one the game goes on changing.
        private static object Copy(object value)
        {
            if (value is ICollection && !(value is Array))
            {
                try
                {
                    return Activator.CreateInstance(value.GetType(), value);
                }
                catch (MissingMethodException)
                {
                }
            }
            return value;
        }

        internal static bool HasSave(string id)
        {
            return id != null && sSaves.ContainsKey(id);
        }

        // Whether the save the world in play was loaded from holds the object.
        internal static bool HeldByLoadedSave(object obj)
        {
            return obj != null && sLoadedSave != null && string.Equals(sLoadedSave, GameUtils.LoadFileName, StringComparison.OrdinalIgnoreCase) && (sSaves[sLoadedSave].Nested.ContainsKey(obj) || (obj is IScriptLogic && sSaves[sLoadedSave].Fields.ContainsKey((IScriptLogic)obj)));
        }

        // Whether the save of another world than the one named holds the object.
        internal static bool HeldBySaveOfAnotherWorld(object obj, WorldName world)
        {
            foreach (SavedWorld save in sSaves.Values)
            {
                if (save.World != world && (save.Nested.ContainsKey(obj) || (obj is IScriptLogic && save.Fields.ContainsKey((IScriptLogic)obj))))
                {
                    return true;
                }
            }
            return false;
        }

        // Loading a save: its world's lots, objects and statics come back, and the groups hand the objects to the gameplay.
        internal static WorldName LoadSavedWorld(string id)
        {
            SavedWorld save = sSaves[id];
            sCurrentSave = id;
            sLoadedSave = id;
            World.WorldFileName = save.WorldFile;
            World.LoadLots(save.Lots);
            Objects.Load(save.Transforms);
            // The world comes before its lots and objects: the alarm manager saved with it is the global one from the start (the one of
            // the world left was shut down with it), for what a constructor made anew below sets an alarm on.
            FieldInfo globalAlarms = save.GlobalAlarms != null ? GlobalAlarmsField(save.GlobalAlarms) : null;
            if (globalAlarms != null)
            {
                globalAlarms.SetValue(null, save.GlobalAlarms);
            }
            // The objects are made anew before the statics are set: what a constructor enters itself in (a service in the services' list) is the save's.
            // A trip's save is loaded by the trip, which keeps what it carries as it is.
            HashSet<object> carried = save.Travel ? sTripData : new HashSet<object>();
            HashSet<object> madeAnew = new HashSet<object>(ReferenceEqualityComparer.Instance);
            foreach (object obj in save.Nested.Keys)
            {
                if (!carried.Contains(obj) && MakeAnew(obj))
                {
                    madeAnew.Add(obj);
                }
            }
            foreach (KeyValuePair<FieldInfo, object> entry in save.Statics)
            {
                // A trip's save is loaded by a trip: the statics marked to go across worlds keep what the trip carries.
                if (!save.Travel || !AcrossWorlds(entry.Key))
                {
                    entry.Key.SetValue(null, Copy(entry.Value));
                }
            }
            foreach (KeyValuePair<ulong, Hashtable> entry in save.Groups)
            {
                LoadGroup((ObjectGroup)GetObjectGroup(new ObjectGuid(entry.Key)), entry.Value);
            }
            foreach (KeyValuePair<IScriptLogic, Dictionary<FieldInfo, object>> entry in save.Fields)
            {
                object fresh = null;
                foreach (KeyValuePair<FieldInfo, object> field in entry.Value)
                {
                    if (field.Value == sNotPersisted)
                    {
                        fresh = fresh ?? (entry.Key is ILotScript ? ConstructLot((ILotScript)entry.Key, save.GlobalAlarms) : Construct(entry.Key.GetType()));
                        // What the new object's constructor pointed at the object itself points at the loaded one.
                        object value = fresh != null ? field.Key.GetValue(fresh) : null;
                        field.Key.SetValue(entry.Key, value == fresh && value != null ? entry.Key : value);
                    }
                    else
                    {
                        field.Key.SetValue(entry.Key, field.Value);
                    }
                }
            }
            foreach (KeyValuePair<object, object> entry in save.Nested)
            {
                if (carried.Contains(entry.Key))
                {
                    continue;
                }
                Array array = entry.Key as Array;
                if (array != null)
                {
                    Array.Copy((Array)entry.Value, array, array.Length);
                    continue;
                }
                if (entry.Value is Persisted)
                {
                    continue;
                }
                // A field not persisted (a flag, a count, a list of menu items) comes back as the constructor leaves it, as the engine makes
                // the object anew; one the constructor leaves unset the engine's load fixes up from what the game holds (a skill's data
                // from its skill, a wish's node from its tree), which this layer leaves to the load: here it is the one it held. An object
                // made anew through its constructor above keeps what that constructor gave it (a skill's journal lists hold the skill itself).
                object fresh = null;
                foreach (KeyValuePair<FieldInfo, object> field in (Dictionary<FieldInfo, object>)entry.Value)
                {
                    if (field.Value == sNotPersisted && !field.Key.FieldType.IsValueType && madeAnew.Contains(entry.Key))
                    {
                        continue;
                    }
                    fresh = field.Value == sNotPersisted ? fresh ?? Construct(entry.Key.GetType()) : fresh;
                    object value = field.Value != sNotPersisted ? field.Value : fresh != null ? field.Key.GetValue(fresh) : null;
                    if (value != null || field.Value != sNotPersisted || field.Key.FieldType.IsValueType)
                    {
                        field.Key.SetValue(entry.Key, value);
                    }
                }
            }
            foreach (KeyValuePair<object, object> entry in save.Nested)
            {
                if (entry.Value is Persisted && !carried.Contains(entry.Key))
                {
                    ((Persisted)entry.Value).Read(entry.Key);
                }
            }
            foreach (KeyValuePair<ulong, KeyValuePair<IScriptLogic, ResourceKey>> entry in save.Objects)
            {
                sLoadingKeys[entry.Key] = entry.Value.Value;
                (entry.Value.Key is ILotScript ? sLotGroup : sGlobalGroup).AttachedObjects[entry.Value.Key] = entry.Key;
            }
            LoadObjectGroups();
            sLotGroup.AttachedObjects.Clear();
            foreach (ulong objectId in save.Objects.Keys)
            {
                sGlobalGroup.AttachedObjects.Remove(save.Objects[objectId].Key);
            }
            sLoadingKeys.Clear();
            return save.World;
        }

        // The engine's load makes each saved object of a class marked persistable anew through the constructor the class keeps
        // for it (no parameters), which sets up what the class keeps beside its objects' saved fields (its statics,
        // the lists its objects enter themselves in); the saved fields are set after.
        private static bool MakeAnew(object obj)
        {
            Type type = obj.GetType();
            ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (MadeAnew(type) && constructor != null)
            {
                constructor.Invoke(obj, null);
                return true;
            }
            return false;
        }

        // The resource an object was made from, while its save is loading.
        internal static ResourceKey LoadingKey(ObjectGuid id)
        {
            ResourceKey key;
            return sLoadingKeys.TryGetValue(id.Value, out key) ? key : ResourceKey.kInvalidResourceKey;
        }

        // Leaving a world drops what the groups held for it, and its scripts are shut down with it: the gameplay's global alarm
        // manager goes with the world left (a world made afresh starts its own, a world loaded again gets back the one saved with it).
        internal static void LeaveWorld()
        {
            sGlobalGroup.AttachedObjects.Clear();
            sGroups.Clear();
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type alarms = assembly.IsDynamic ? null : assembly.GetType("Sims3.Gameplay.Utilities.AlarmManager", false);
                if (alarms != null)
                {
                    alarms.GetMethod("ShutdownGlobalAlarmManager").Invoke(null, null);
                }
            }
        }

        // Loading hands every group to the listeners, between the pre- and post-load events.
        public static void LoadObjectGroups()
        {
            if (ObjectGroupsPreLoad != null)
            {
                ObjectGroupsPreLoad();
            }
            if (ObjectGroupLoaded != null)
            {
                ObjectGroupLoaded(sLotGroup);
                ObjectGroupLoaded(sGlobalGroup);
                foreach (ObjectGroup group in new List<ObjectGroup>(sGroups.Values))
                {
                    ObjectGroupLoaded(group);
                }
            }
            if (ObjectGroupsPostLoad != null)
            {
                ObjectGroupsPostLoad();
            }
        }

        public static void SaveChallengeData(string xml, string profile)
        {
            sChallengeData[profile ?? string.Empty] = xml;
        }

        public static string LoadChallengeData(string profile)
        {
            string xml;
            return sChallengeData.TryGetValue(profile ?? string.Empty, out xml) ? xml : null;
        }

        public static void SavePassportData(string xml, string profile)
        {
            sPassportData[profile ?? string.Empty] = xml;
        }

        public static string LoadPassportData(string profile)
        {
            string xml;
            return sPassportData.TryGetValue(profile ?? string.Empty, out xml) ? xml : null;
        }

        private static void RaiseSaving()
        {
            if (ObjectGroupSaving == null)
            {
                return;
            }
            ObjectGroupSaving(sGlobalGroup);
            foreach (ObjectGroup group in new List<ObjectGroup>(sGroups.Values))
            {
                ObjectGroupSaving(group);
            }
        }
    }
}
