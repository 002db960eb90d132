// Stand-in for the engine's Simulator: runs the script tasks one at a time, in the order they were added, each on its
// own coroutine (a thread that only runs while the simulator hands it the turn); creates script objects from resource
// keys (by hand-registered names, else by the script class the key names; a sim's game object wears the outfit it is
// made with, its `simOutfitKey`); keeps the game time in ticks, which runs
// at the game's time scale and stands while the game is paused; holds the resources (XML tuning) and export files the
// host hands it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;

namespace Sims3.SimIFace
{
    public delegate void LogicFailureCallback(string failedClassName, out string newClassName);

    public static class Simulator
    {
        public enum CreateObjectError
        {
            None,
            ObjectNotFound,
            ScriptClassNotFound,
            InitFailed
        }

        public delegate void AssembliesLoadedHandler(Assembly[] assemblies);

        public class ObjectInitParameters
        {
            public ulong CreateGroupId;
            public Vector3 CreateAtPosition;
            public int CreateLevel;
            public Vector3 CreateFacing = Vector3.UnitZ;
            public HiddenFlags HiddenFlags;
            public bool SafeToRefresh;
            public bool OutOfWorld;
            public bool AddToObjectManager = true;

            public ObjectInitParameters()
            {
            }

            public ObjectInitParameters(bool outOfWorld)
            {
                OutOfWorld = outOfWorld;
            }

            public ObjectInitParameters(ulong groupId, Vector3 position, int level, Vector3 facing, HiddenFlags hiddenFlags)
            {
                CreateGroupId = groupId;
                CreateAtPosition = position;
                CreateLevel = level;
                CreateFacing = facing;
                HiddenFlags = hiddenFlags;
            }
        }

        private sealed class Entry
        {
            public ITask Task;
            public ObjectGuid Id;
            public bool Threaded;
            public long WakeTick;
            public bool Killed;
            public bool Destroyed;
            public bool Unwound;
            public bool Finished;
            public bool Disabled;
            public Thread Thread;
            public readonly SemaphoreSlim Resume = new SemaphoreSlim(0);
        }

        public static readonly ObjectGuid kBadObjectGuid = ObjectGuid.InvalidObjectGuid;
        public static CreateObjectError sCreateObjectError = CreateObjectError.None;
        public static bool YieldingDisabled;
        public static event EventHandler PostInit;
        public static event AssembliesLoadedHandler OnAssembliesLoaded;

        private static readonly List<Entry> sEntries = new List<Entry>();
        private static readonly Dictionary<ulong, Entry> sEntriesById = new Dictionary<ulong, Entry>();
        private static readonly Dictionary<ulong, ObjectInitParameters> sInitParameters = new Dictionary<ulong, ObjectInitParameters>();
        private static readonly Dictionary<ResourceKey, string> sObjectResources = new Dictionary<ResourceKey, string>();
        private static readonly Dictionary<string, string> sLogicReplacements = new Dictionary<string, string>();
        private static readonly Dictionary<string, Type> sTypeCache = new Dictionary<string, Type>();
        private static Dictionary<ulong, string> sScriptClassesByName;
        private static int sScriptClassAssemblies;
        private static readonly Dictionary<ResourceKey, string> sResources = new Dictionary<ResourceKey, string>();
        private static readonly Dictionary<uint, StringBuilder> sOpenFiles = new Dictionary<uint, StringBuilder>();
        private static readonly Dictionary<string, StringBuilder> sExportFiles = new Dictionary<string, StringBuilder>();
        private static readonly SemaphoreSlim sYielded = new SemaphoreSlim(0);
        private static LogicFailureCallback sLogicFailureCallback;
        private static ObjectInitParameters sPendingInit;
        private static uint sNextFileHandle = 1u;
        private static long sTicks;
        private static double sGameTime;
        private static Entry sRunning;
        private static int sStackSize = 16 * 1024 * 1024;

        [ThreadStatic]
        private static Entry tCurrent;

        public static ObjectGuid CurrentTask
        {
            get
            {
                Entry entry = tCurrent ?? sRunning;
                return entry != null ? entry.Id : ObjectGuid.InvalidObjectGuid;
            }
        }

        public static long TicksElapsed()
        {
            return sTicks;
        }

        public static int TaskCount
        {
            get { return sEntries.Count; }
        }

        public static ObjectGuid AddObject(ITask task)
        {
            if (task == null)
            {
                return ObjectGuid.InvalidObjectGuid;
            }
            ObjectGuid id = ScriptProxy.Register(task, ObjectGuid.InvalidObjectGuid);
            Schedule(task, id, task.ExecuteType);
            return id;
        }

        public static ObjectGuid AddObject(IScriptLogic logic)
        {
            return AddObjectWithId(logic, ObjectGuid.InvalidObjectGuid);
        }

        public static ObjectGuid AddObjectWithId(IScriptLogic logic, ObjectGuid id)
        {
            // An object the simulator holds already (a loaded one) keeps its one proxy and task.
            if (logic != null && logic.Proxy != null && ScriptProxy.Find(logic.Proxy.ObjectId) == logic.Proxy)
            {
                return logic.Proxy.ObjectId;
            }
            return Attach(logic, ResourceKey.kInvalidResourceKey, id, false);
        }

        public static ObjectGuid AddObjectPostLoad(object root, ObjectGuid id)
        {
            IScriptLogic logic = root as IScriptLogic;
            if (logic != null)
            {
                return Attach(logic, LoadSaveManager.LoadingKey(id), id, true);
            }
            ITask task = root as ITask;
            if (task != null)
            {
                id = ScriptProxy.Register(task, id);
                Schedule(task, id, task.ExecuteType);
                return id;
            }
            return ObjectGuid.InvalidObjectGuid;
        }

        private static ObjectGuid Attach(IScriptLogic logic, ResourceKey key, ObjectGuid id, bool postLoad)
        {
            if (logic == null)
            {
                return ObjectGuid.InvalidObjectGuid;
            }
            ScriptProxy proxy = ScriptProxy.Attach(logic, key, id, postLoad);
            Schedule(proxy, proxy.ObjectId, proxy.ExecuteType);
            World.TellLotType(logic as ILotScript);
            return proxy.ObjectId;
        }

        // The host names which script class the object resource behind a key creates.
        public static void RegisterObjectResource(ResourceKey key, string scriptClass)
        {
            sObjectResources[key] = scriptClass;
        }

        public static ObjectGuid CreateObject(ResourceKey key, Hashtable data)
        {
            return CreateObject(key, data, null);
        }

        public static ObjectGuid CreateObject(ResourceKey key, Hashtable data, ObjectInitParameters initData)
        {
            sCreateObjectError = CreateObjectError.None;
            string className = null;
            if (data != null)
            {
                className = (data["ScriptClass"] ?? data["scriptClass"]) as string;
            }
            if (className == null && !sObjectResources.TryGetValue(key, out className) && !ScriptClassesByName().TryGetValue(key.InstanceId, out className))
            {
                sCreateObjectError = CreateObjectError.ObjectNotFound;
                return ObjectGuid.InvalidObjectGuid;
            }
            Type type = FindScriptType(className);
            if (type == null && sLogicFailureCallback != null)
            {
                string replacement;
                sLogicFailureCallback(className, out replacement);
                type = FindScriptType(replacement);
            }
            IScriptLogic logic = type != null ? Activator.CreateInstance(type, true) as IScriptLogic : null;
            if (logic == null)
            {
                sCreateObjectError = CreateObjectError.ScriptClassNotFound;
                return ObjectGuid.InvalidObjectGuid;
            }
            ObjectInitParameters previous = sPendingInit;
            sPendingInit = initData;
            try
            {
                ScriptProxy proxy = ScriptProxy.Attach(logic, key, ObjectGuid.InvalidObjectGuid, false);
                if (initData != null)
                {
                    sInitParameters[proxy.ObjectId.Value] = initData;
                }
                if (data != null && data["simOutfitKey"] is ResourceKey)
                {
                    CAS.CASUtils.SetOutfitInGameObject((ResourceKey)data["simOutfitKey"], proxy.ObjectId);
                }
                Schedule(proxy, proxy.ObjectId, proxy.ExecuteType);
                return proxy.ObjectId;
            }
            finally
            {
                sPendingInit = previous;
            }
        }

        // An object resource nobody registered by hand is named by the script class it creates: its instance is the hash
        // of the class's short name (a top-level class of the loaded assemblies).
        private static Dictionary<ulong, string> ScriptClassesByName()
        {
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            if (sScriptClassesByName == null || sScriptClassAssemblies != assemblies.Length)
            {
                sScriptClassesByName = new Dictionary<ulong, string>();
                sScriptClassAssemblies = assemblies.Length;
                foreach (Assembly assembly in assemblies)
                {
                    Type[] types;
                    try
                    {
                        types = assembly.GetTypes();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        types = Array.FindAll(e.Types, delegate(Type t) { return t != null; });
                    }
                    foreach (Type type in types)
                    {
                        if (!type.IsNested && !type.IsAbstract && !type.IsGenericTypeDefinition && typeof(IScriptLogic).IsAssignableFrom(type))
                        {
                            sScriptClassesByName[ResourceUtils.HashString64(type.Name)] = type.FullName;
                        }
                    }
                }
            }
            return sScriptClassesByName;
        }

        public static ObjectInitParameters GetObjectInitParameters(ObjectGuid id)
        {
            ObjectInitParameters parameters;
            if (sInitParameters.TryGetValue(id.Value, out parameters))
            {
                return parameters;
            }
            ScriptProxy proxy = ScriptProxy.FindPreInit(id);
            return proxy != null && !proxy.Initialized ? sPendingInit : null;
        }

        public static void SetLogicReplacement(string oldClassName, Type newType)
        {
            SetLogicReplacement(oldClassName, newType.FullName);
        }

        public static void SetLogicReplacement(string oldClassName, string newClassName)
        {
            sLogicReplacements[oldClassName] = newClassName;
        }

        public static void SetLogicFailureCallback(LogicFailureCallback callback)
        {
            sLogicFailureCallback = callback;
        }

        private static Type FindScriptType(string className)
        {
            if (string.IsNullOrEmpty(className))
            {
                return null;
            }
            string replacement;
            if (sLogicReplacements.TryGetValue(className, out replacement))
            {
                className = replacement;
            }
            Type type;
            if (sTypeCache.TryGetValue(className, out type))
            {
                return type;
            }
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(className, false);
                if (type != null)
                {
                    break;
                }
            }
            sTypeCache[className] = type;
            return type;
        }

        public static IScriptProxy GetProxy(ObjectGuid id)
        {
            return ScriptProxy.Find(id);
        }

        public static IScriptProxy GetProxyPreInit(ObjectGuid id)
        {
            return ScriptProxy.FindPreInit(id);
        }

        public static ITask GetTask(ObjectGuid id)
        {
            return ScriptProxy.FindTask(id);
        }

        public static bool IsInitDone(ObjectGuid id)
        {
            return ScriptProxy.Find(id) != null;
        }

        public static void DisableScript(ObjectGuid id)
        {
            Entry entry;
            if (sEntriesById.TryGetValue(id.Value, out entry))
            {
                entry.Disabled = true;
            }
        }

        public static bool DestroyObject(ObjectGuid id)
        {
            if (!id.IsValid)
            {
                return false;
            }
            if (ScriptProxy.Find(id) != null)
            {
                World.RaiseObjectPendingDestruction(id);
                World.OnObjectDestroyed(id);
            }
            Entry entry;
            if (sEntriesById.TryGetValue(id.Value, out entry))
            {
                entry.Killed = true;
                entry.Destroyed = true;
                sEntriesById.Remove(id.Value);
            }
            sInitParameters.Remove(id.Value);
            return ScriptProxy.Remove(id);
        }

        // Leaving a world ends the tasks of its objects, which the table no longer holds.
        internal static void DropWorld()
        {
            Route.DropWorld();
            foreach (ulong id in ScriptProxy.DropWorld())
            {
                Entry entry;
                if (sEntriesById.TryGetValue(id, out entry))
                {
                    entry.Killed = true;
                    sEntriesById.Remove(id);
                }
                sInitParameters.Remove(id);
            }
        }

        private static void Schedule(ITask task, ObjectGuid id, ScriptExecuteType type)
        {
            if (type == ScriptExecuteType.None || !id.IsValid)
            {
                return;
            }
            Entry entry = new Entry();
            entry.Task = task;
            entry.Id = id;
            entry.Threaded = type != ScriptExecuteType.Normal
                && type != ScriptExecuteType.kScriptExecute_IfLoaded;
            entry.WakeTick = sTicks;
            sEntries.Add(entry);
            sEntriesById[id.Value] = entry;
        }

        // Whether the running code may yield: only a threaded task may, and not while yielding is disabled.
        public static bool CheckYieldingContext(bool throwException = true)
        {
            Entry entry = tCurrent;
            bool ok = entry != null && entry.Threaded && !YieldingDisabled;
            if (!ok && throwException)
            {
                throw new InvalidOperationException("Yielding is not allowed in this context.");
            }
            return ok;
        }

        // Suspends the running task for the given number of ticks (0: until the next tick; uint.MaxValue: until woken).
        public static void Sleep(uint ticks)
        {
            Entry entry = tCurrent;
            if (entry == null || !entry.Threaded || YieldingDisabled)
            {
                return;
            }
            entry.WakeTick = ticks == uint.MaxValue ? long.MaxValue : sTicks + ticks;
            YieldToScheduler(entry);
        }

        public static void Wake(ObjectGuid id)
        {
            Wake(id, true);
        }

        public static void Wake(ObjectGuid id, bool ignored)
        {
            Entry entry;
            if (sEntriesById.TryGetValue(id.Value, out entry) && entry.WakeTick > sTicks)
            {
                entry.WakeTick = sTicks;
            }
        }

        private static void YieldToScheduler(Entry entry)
        {
            sYielded.Release();
            entry.Resume.Wait();
            if (entry.Killed && !entry.Unwound)
            {
                entry.Unwound = true;
                DetachDestroyed(entry);
                throw new ResetException();
            }
        }

        // A task whose own object was destroyed while it ran ends its turn here: the object loses its proxy now.
        private static void DetachDestroyed(Entry entry)
        {
            ScriptProxy own = entry.Task as ScriptProxy;
            if (entry.Destroyed && own != null && own.Target != null)
            {
                own.Target.Proxy = null;
            }
        }

        public static void RaisePostInit()
        {
            if (PostInit != null)
            {
                PostInit(null, EventArgs.Empty);
            }
        }

        public static void RaiseAssembliesLoaded(Assembly[] assemblies)
        {
            if (OnAssembliesLoaded != null)
            {
                OnAssembliesLoaded(assemblies);
            }
        }

        // One simulator tick (a frame): every task whose time has come gets the turn once, in the order the tasks were
        // added; a task that yields gets it again next frame. The game time (the tick count) then moves on by the game's
        // time scale, and stands while the game is paused.
        public static void Tick()
        {
            if (tCurrent != null)
            {
                throw new InvalidOperationException("Simulator.Tick must be called by the host, not by a script task.");
            }
            StateMachineManager.Update();
            Route.UpdateFollowers();
            List<Entry> entries = new List<Entry>(sEntries);
            foreach (Entry entry in entries)
            {
                if (entry.Finished)
                {
                    continue;
                }
                if (entry.Killed)
                {
                    if (entry.Thread != null && !entry.Unwound)
                    {
                        RunThreaded(entry);
                    }
                    entry.Finished = true;
                    continue;
                }
                // While the buy or build panel is up, or the game speed is paused, the world's objects (sims among them) stand: their
                // tasks resume when it closes or the game time runs again (the tick count stands meanwhile).
                if (entry.Disabled || entry.WakeTick > sTicks || (entry.Task is ScriptProxy && (Sims3.UI.BuyController.IsLoaded || Sims3.UI.BuildController.IsLoaded || GameUtils.GetGameTimeScale() <= 0f)))
                {
                    continue;
                }
                if (entry.Threaded)
                {
                    RunThreaded(entry);
                }
                else
                {
                    RunInline(entry);
                }
            }
            sEntries.RemoveAll(delegate(Entry e) { return e.Finished; });
            sGameTime += GameUtils.IsPaused() ? 0.0 : GameUtils.GetGameTimeScale();
            sTicks = (long)sGameTime;
        }

        public static void RunTicks(long count)
        {
            for (long i = 0; i < count; i++)
            {
                Tick();
            }
        }

        private static void RunInline(Entry entry)
        {
            sRunning = entry;
            tCurrent = entry;
            try
            {
                entry.Task.Simulate();
            }
            catch (Exception e)
            {
                entry.Disabled = true;
                ReportScriptError(entry, e);
            }
            finally
            {
                tCurrent = null;
                sRunning = null;
                DetachDestroyed(entry);
            }
            entry.WakeTick = sTicks;
        }

        private static void RunThreaded(Entry entry)
        {
            sRunning = entry;
            if (entry.Thread == null)
            {
                entry.Thread = new Thread(delegate() { TaskMain(entry); }, sStackSize);
                entry.Thread.IsBackground = true;
                entry.Thread.Name = entry.Task.ClassName;
                entry.Thread.Start();
            }
            else
            {
                entry.Resume.Release();
            }
            sYielded.Wait();
            sRunning = null;
        }

        private static void TaskMain(Entry entry)
        {
            tCurrent = entry;
            try
            {
                while (!entry.Killed)
                {
                    entry.Task.Simulate();
                    if (entry.Killed)
                    {
                        break;
                    }
                    entry.WakeTick = sTicks;
                    YieldToScheduler(entry);
                }
            }
            catch (ResetException)
            {
            }
            catch (Exception e)
            {
                ReportScriptError(entry, e);
            }
            finally
            {
                DetachDestroyed(entry);
                entry.Finished = true;
                sEntriesById.Remove(entry.Id.Value);
                sYielded.Release();
            }
        }

        private static void ReportScriptError(Entry entry, Exception e)
        {
            Console.Error.WriteLine("Script error in " + entry.Task.ClassName + " (" + entry.Id + "): " + e);
        }

        // Resources: the host hands the simulator the XML resources (tuning, presets) the gameplay loads by key or name.
        public static void AddResource(ResourceKey key, string text)
        {
            sResources[key] = text;
        }

        public static void AddXmlResource(string name, string text)
        {
            AddResource(ResourceKey.CreateXMLKey(name, 0u), text);
        }

        public static ResourceKey[] FindResourceKeys(uint typeId)
        {
            List<ResourceKey> keys = new List<ResourceKey>();
            foreach (ResourceKey key in sResources.Keys)
            {
                if (key.TypeId == typeId)
                {
                    keys.Add(key);
                }
            }
            return keys.ToArray();
        }

        public static int CountResources(ResourceKey key)
        {
            return sResources.ContainsKey(key) ? 1 : 0;
        }

        public static string LoadXMLString(ResourceKey key)
        {
            string text;
            return sResources.TryGetValue(key, out text) ? text : null;
        }

        public static XmlDocument LoadFromResourceKey(ResourceKey key)
        {
            string text = LoadXMLString(key);
            if (text == null)
            {
                return null;
            }
            XmlDocument document = new XmlDocument();
            document.LoadXml(text);
            return document;
        }

        public static XmlDocument LoadXML(string name)
        {
            return LoadFromResourceKey(ResourceKey.CreateXMLKey(name, 0u));
        }

        public static XmlReader ReadXml(ResourceKey key)
        {
            string text = LoadXMLString(key);
            return text != null ? XmlReader.Create(new StringReader(text)) : null;
        }

        public static XmlReader ReadXml(string name)
        {
            return ReadXml(ResourceKey.CreateXMLKey(name, 0u));
        }

        // Export and script-error files are kept in memory by name; the host may read them back.
        public static string CreateExportFile(out uint fileHandle, string prefix)
        {
            return OpenFile(prefix, out fileHandle);
        }

        public static string CreateDnPExportFile(ref uint fileHandle)
        {
            return OpenFile("DnPExport", out fileHandle);
        }

        public static string CreateCharacterExportFile(ref uint fileHandle)
        {
            return OpenFile("CharacterExport", out fileHandle);
        }

        public static string CreateScriptErrorFile(ref uint fileHandle)
        {
            return OpenFile("ScriptError", out fileHandle);
        }

        public static void AppendToScriptErrorFile(uint fileHandle, char[] buffer)
        {
            StringBuilder file;
            if (buffer != null && sOpenFiles.TryGetValue(fileHandle, out file))
            {
                int length = Array.IndexOf(buffer, '\0');
                file.Append(buffer, 0, length < 0 ? buffer.Length : length);
            }
        }

        public static void CloseScriptErrorFile(uint fileHandle)
        {
            sOpenFiles.Remove(fileHandle);
        }

        /// <summary>
        /// The game writes script-error files to disk. This stub creates no file: the name it
        /// returns only keys the text kept in memory, and ReadExportFile gives that text back.
        /// </summary>
        private static string OpenFile(string prefix, out uint fileHandle)
        {
            fileHandle = sNextFileHandle++;
            string name = prefix + "_" + fileHandle + ".xml";
            StringBuilder file = new StringBuilder();
            sOpenFiles[fileHandle] = file;
            sExportFiles[name] = file;
            return name;
        }

        public static string ReadExportFile(string name)
        {
            StringBuilder file;
            return sExportFiles.TryGetValue(name, out file) ? file.ToString() : null;
        }
    }
}
