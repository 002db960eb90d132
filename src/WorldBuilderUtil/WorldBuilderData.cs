/*
 * Keeps per-lot world-builder data, keyed by a system name and an object guid, and moves it
 * between tuning bytes and the game's IHasWorldBuilderData objects. Each lot's tables live in one
 * WorldBuilderDataObject, found or created lazily through two static caches. A static mode gates
 * access: StartupBegin sets Read and prunes the data objects, StartupComplete lets objects load
 * and then destroys the data objects, and PreWorldBuilderSaveWorld switches to Write while objects
 * save. Values are stored either as whole-object "roots" or as keyed "attributes".
 * Non-IWorldBuilderData types are wrapped in a per-type stub struct.
 */
namespace Sims3.Gameplay.WorldBuilderUtil
{
  using System.Collections.Generic;
  using System.Runtime.CompilerServices;
  using Sims3.Gameplay.Core;
  using Sims3.Gameplay.Abstracts;
  using Sims3.Gameplay.Interfaces;
  using Sims3.Metadata.Tuning;
  using Sims3.SimIFace;
  using System;
  using Sims3.UI;
  using Queries = Sims3.Gameplay.Queries;

  /// <summary>
  /// An instance holds the two tables for one lot's data object; the static members are the access
  /// API and the load/save lifecycle that decides when those tables may be read or written.
  /// </summary>
  [Persistable]
  public class WorldBuilderData
  {
    /// <summary>
    /// Game object carrying one WorldBuilderData; its tables reach storage only as the bytes of the
    /// SerializedWorldBuilderData tunable.
    /// </summary>
    [Persistable]
    public class WorldBuilderDataObject : GameObject, INotHauntable
    {
      /// <summary>
      /// Only objects with exactly this key count as proper data objects; SafeGetOnLot skips others
      /// and ReplaceWithCorrectInstanceIfNecessary swaps them out.
      /// </summary>
      private static ResourceKey sWorldBuilderDataObjectResourceKey = GlobalFunctions.CreateProductKey("WorldBuilderDataObject");

      /// <summary>
      /// Raw tuning bytes, held only between the tunable setter and OnStartup, which deserializes
      /// and drops them.
      /// </summary>
      [Persistable(false)]
      byte[] mSerializedWorldBuilderData;

      /// <summary>
      /// Live tables for this lot; after OnStartup this is never null unless
      /// ReplaceWithCorrectInstanceIfNecessary has handed it to a replacement object.
      /// </summary>
      [Persistable(false)]
      public WorldBuilderData WorldBuilderData = null;

      /// <summary>
      /// Asymmetric: the getter serializes the live WorldBuilderData together with LotCurrent,
      /// while the setter only stashes bytes for OnStartup to deserialize.
      /// </summary>
      [InstanceTunable]
      public byte[] SerializedWorldBuilderData
      {
        get
        {
          return CacheManager.Serialize(WorldBuilderData, LotCurrent);
        }
        set
        {
          mSerializedWorldBuilderData = value;
        }
      }

      public override void OnStartup()
      {
        // Populating the tunables first is what fills mSerializedWorldBuilderData through the
        // setter before it is read.
        GlobalFunctions.PopulateWorldBuilderTunables(this);
        // If deserialization gives null or something other than a WorldBuilderData, the null check
        // below replaces it with empty tables.
        WorldBuilderData = CacheManager.Deserialize(mSerializedWorldBuilderData) as WorldBuilderData;
        mSerializedWorldBuilderData = null;
        if (WorldBuilderData == null)
        {
          WorldBuilderData = new WorldBuilderData();
        }
        // Back-pointer from the tables to the object that carries them.
        WorldBuilderData.mWorldBuilderDataObject = this;
      }

      /// <summary>
      /// Emptiness means both tables are null; SetInternal nulls a table once its last entry is
      /// cleared, but the Clear*Internal methods can leave empty dictionaries, which this check
      /// does not treat as empty.
      /// </summary>
      public void DestroyIfEmpty()
      {
        if (WorldBuilderData == null || (WorldBuilderData.mAttributes == null && WorldBuilderData.mRoots == null))
        {
          Simulator.DestroyObject(ObjectId);
        }
      }

      /// <summary>
      /// Creates a proper-key object at the lot position, moves the tables to it, and nulls this
      /// object's reference before destroying it, so the data survives on the new object only.
      /// </summary>
      public void ReplaceWithCorrectInstanceIfNecessary()
      {
        if (GetResourceKey() != sWorldBuilderDataObjectResourceKey)
        {
          WorldBuilderDataObject newObject = GlobalFunctions.CreateObject("WorldBuilderDataObject", LotCurrent.Position, 0, Vector3.UnitZ) as WorldBuilderDataObject;
          newObject.WorldBuilderData = WorldBuilderData;
          WorldBuilderData = null;
          Simulator.DestroyObject(ObjectId);
        }
      }

      /// <summary>
      /// Lot-scoped lookup that ignores data objects whose resource key differs from the expected
      /// one.
      /// </summary>
      internal static List<WorldBuilderDataObject> SafeGetOnLot(Lot lot)
      {
        List<WorldBuilderDataObject> res = new List<WorldBuilderDataObject>();
        foreach (WorldBuilderDataObject o in Queries.GetObjects<WorldBuilderDataObject>())
        {
          if (o.LotCurrent == lot && o.GetResourceKey() == sWorldBuilderDataObjectResourceKey)
          {
            res.Add(o);
          }
        }
        return res;
      }
    }

    /// <summary>
    /// Starts as Read; StartupBegin sets Read, PreWorldBuilderSaveWorld sets Write, and both
    /// lifecycle paths finish in None, where GetWorldBuilderDataObject returns null.
    /// </summary>
    private static Mode sMode = Mode.Read;

    /// <summary>
    /// Write is the only mode in which SetInternal stores anything; in None, every public keyed
    /// get/set/clear finds no data object.
    /// </summary>
    public enum Mode
    {
      Read = 0,
      Write = 1,
      None = 2,
    }

    private static event VoidEventHandler sSaveWorldBuilderData;
    /// <summary>
    /// Subscriptions are kept only when the edit-in-game switch exists; otherwise add does nothing,
    /// while remove always runs.
    /// </summary>
    public static event VoidEventHandler SaveWorldBuilderData
    {
      add
      {
        if (Sims3.SimIFace.Environment.HasEditInGameModeSwitch)
        {
          sSaveWorldBuilderData += value;
        }
      }
      remove { sSaveWorldBuilderData -= value; }
    }

    /// <summary>
    /// Handlers run once at the end of StartupComplete and the list is then cleared, so a handler
    /// must re-subscribe to run on a later load.
    /// </summary>
    public static event VoidEventHandler PostLoadWorldBuilderData
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add             { sPostLoadWorldBuilderData += value; }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove          { sPostLoadWorldBuilderData -= value; }
    }
    static VoidEventHandler sPostLoadWorldBuilderData = null;

    /// <summary>
    /// Save hook, registered by StartupComplete: opens Write mode, lets event handlers and then
    /// every IHasWorldBuilderData object push their data, closes access, and then saves each data
    /// object's tunables.
    /// </summary>
    static void PreWorldBuilderSaveWorld()
    {
      sMode = Mode.Write;
      if (sSaveWorldBuilderData != null)
      {
        object[] args = new object[0];

        // Each handler is invoked separately through reflection and its exception is caught and
        // discarded, so one failing handler does not stop the rest.
        foreach (VoidEventHandler saveSomeData in sSaveWorldBuilderData.GetInvocationList())
        {
          try
          {
            saveSomeData.Method.Invoke(saveSomeData.Target, args);
          }
          catch (Exception e)
          {
            e.ToString();
          }
        }
      }

      // Objects write through Set/SetDirect while the mode is Write, which creates data objects on
      // their lots as needed.
      foreach (IHasWorldBuilderData o in Queries.GetObjects<IHasWorldBuilderData>())
      {
        try
        {
          o.SaveWorldBuilderData();
        }
        catch (Exception e)
        {
          e.ToString();
        }
      }
      // Access is closed before the tunables are saved, so the tables cannot change during
      // serialization.
      sMode = Mode.None;
      Simulator.Sleep(0);
      foreach (WorldBuilderDataObject o in Queries.GetObjects<WorldBuilderDataObject>())
      {
        // Data objects created during this save are included, since the query runs after all
        // saving objects have finished.
        GlobalFunctions.SaveWorldBuilderTunables(o);
      }
    }

    /// <summary>
    /// Unhooks the save hook and drops both caches so no stale data object references outlive the
    /// world.
    /// </summary>
    public static void ShutdownBegin()
    {
      LoadSaveManager.PreWorldBuilderSaveWorld -= PreWorldBuilderSaveWorld;
      sWorldBuilderDataObjectCache = null;
      sWorldBuilderDataObjectLotCache = null;
    }

    /// <summary>
    /// Load preparation, to be run before StartupComplete: prunes data objects, normalizes their
    /// resource keys and opens Read mode.
    /// </summary>
    public static void StartupBegin()
    {
      foreach (WorldBuilderDataObject o in Queries.GetObjects<WorldBuilderDataObject>())
      {
        o.DestroyIfEmpty();
      }
      // Every data object on a lot that holds more than one is destroyed, so such a lot is left
      // with no data at all.
      foreach (Lot lot in LotManager.AllLots)
      {
        WorldBuilderDataObject[] objs = lot.GetObjects<WorldBuilderDataObject>();
        if (objs.Length > 1)
        {
          foreach (WorldBuilderDataObject o in objs)
          {
            Simulator.DestroyObject(o.ObjectId);
          }
        }
      }

      foreach (WorldBuilderDataObject o in Queries.GetObjects<WorldBuilderDataObject>())
      {
        o.ReplaceWithCorrectInstanceIfNecessary();
      }

      // Read mode lets GetDirect reach data objects, while SetInternal still refuses writes.
      sMode = Mode.Read;
      Simulator.Sleep(0);
    }

    public static void StartupComplete()
    {
      // Remap starts cleared so a remap left from earlier does not apply to the first object's
      // load.
      ClearKeyRemap();
      if (HasData)
      {
        foreach (IHasWorldBuilderData o in Queries.GetObjects<IHasWorldBuilderData>())
        {
          try
          {
            // Each object reads its own data; an exception is caught and discarded so loading
            // continues with the next object.
            o.LoadWorldBuilderData();
          }
          catch (Exception e)
          {
            e.ToString();
          }
          // Clearing after each object limits a SetKeyRemap made inside one object's load to that
          // object's lookups.
          ClearKeyRemap();
        }
      }
      // After loading, data access is closed and the caches are dropped before their objects are
      // destroyed below.
      sMode = Mode.None;
      sWorldBuilderDataObjectCache = null;
      sWorldBuilderDataObjectLotCache = null;

      foreach (WorldBuilderDataObject o in Queries.GetObjects<WorldBuilderDataObject>())
      {
        // Data objects are destroyed once loaded; a later save recreates them through
        // GetWorldBuilderDataObject in Write mode.
        o.Destroy();
      }

      if (sPostLoadWorldBuilderData != null)
      {
        object[] args = new object[0];

        foreach (VoidEventHandler eventHandler in sPostLoadWorldBuilderData.GetInvocationList())
        {
          try
          {
            eventHandler.Method.Invoke(eventHandler.Target, args);
          }
          catch (Exception e)
          {
            e.ToString();
          }
        }
        // Clearing makes post-load subscriptions one-shot.
        sPostLoadWorldBuilderData = null;
      }

      if (Sims3.SimIFace.Environment.HasEditInGameModeSwitch)
      {
        // The save hook is registered only here and only with the edit-in-game switch, so saving
        // world-builder data needs this load to have completed first.
        LoadSaveManager.PreWorldBuilderSaveWorld += PreWorldBuilderSaveWorld;
      }
    }

    /// <summary>
    /// Flat array of pairs: each odd entry is a key a caller may ask for, and the entry before it
    /// is the stored key it maps to.
    /// </summary>
    static string[] sKeyRemap = null;

    public static void SetKeyRemap(string[] keyRemap)
    {
      // An odd-length array is rejected and leaves the current remap unchanged; null clears it.
      if (keyRemap != null && (keyRemap.Length % 2 != 0))
      {
        return;
      }
      sKeyRemap = keyRemap;
    }

    public static void ClearKeyRemap()
    {
      sKeyRemap = null;
    }

    /// <summary>
    /// Used only on an attribute miss. Example: with remap {"a","b"}, a lookup for "b" that misses
    /// becomes a lookup for "a"; only the first matching pair is applied.
    /// </summary>
    private bool RemapKey(ref string key)
    {
      if (sKeyRemap == null)
      {
        return false;
      }
      for (int i = 1; i < sKeyRemap.Length; i += 2)
      {
        if (key == sKeyRemap[i])
        {
          key = sKeyRemap[i - 1];
          return true;
        }
      }
      return false;
    }

    public static Mode Permission
    {
      get
      {
        return sMode;
      }
    }

    /// <summary>
    /// True while any data object exists, so it is false once StartupComplete has destroyed them.
    /// </summary>
    public static bool HasData
    {
      get
      {
        return Queries.CountObjects<WorldBuilderDataObject>() != 0;
      }
    }

    /// <summary>
    /// Guid to data object, including cached null results; rebuilt on demand and cleared at startup
    /// completion and shutdown.
    /// </summary>
    [Persistable(false)]
    static Dictionary<ObjectGuid, WorldBuilderDataObject> sWorldBuilderDataObjectCache = null;

    /// <summary>
    /// LotId to data object; entries may be null when a lot had none and none was created.
    /// </summary>
    [Persistable(false)]
    static Dictionary<ulong, WorldBuilderDataObject> sWorldBuilderDataObjectLotCache = null;

    /// <summary>
    /// System name, then object guid, to a single value per object.
    /// </summary>
    Dictionary<string, Dictionary<ObjectGuid, IWorldBuilderData>> mRoots = null;
    /// <summary>
    /// System name, then object guid, then attribute key, to a value.
    /// </summary>
    Dictionary<string, Dictionary<ObjectGuid, Dictionary<string, IWorldBuilderData>>> mAttributes = null;

    [Persistable(false)]
    WorldBuilderDataObject mWorldBuilderDataObject = null;

    private static WorldBuilderData GetWorldBuilderData(ObjectGuid id, bool createIfNecessary)
    {
      WorldBuilderDataObject o = GetWorldBuilderDataObject(id, createIfNecessary);
      return o == null ? null : o.WorldBuilderData;
    }
    /// <summary>
    /// Returns null in None mode. A cached null is rechecked only when createIfNecessary is set, so
    /// a read-only miss does not stop a later write from creating the object.
    /// </summary>
    private static WorldBuilderDataObject GetWorldBuilderDataObject(ObjectGuid id, bool createIfNecessary)
    {
      if (Permission == Mode.None)
      {
        return null;
      }
      if (sWorldBuilderDataObjectCache == null)
      {
        sWorldBuilderDataObjectCache = new Dictionary<ObjectGuid, WorldBuilderDataObject>();
      }
      WorldBuilderDataObject o;
      if (!sWorldBuilderDataObjectCache.TryGetValue(id, out o) || (o == null && createIfNecessary))
      {
        IGameObject obj = GameObject.GetObject(id);
        // An object that is missing or off any lot gets no data object, and this result is not
        // cached.
        if (obj == null || obj.LotCurrent == null)
        {
          return null;
        }
        if (sWorldBuilderDataObjectLotCache == null)
        {
          sWorldBuilderDataObjectLotCache = new Dictionary<ulong, WorldBuilderDataObject>();
        }
        // Example: a read for guid A on a lot with no data object caches A and the lot as null; a
        // later set for A retries the lot because createIfNecessary is true, and may create the
        // object.
        if (!sWorldBuilderDataObjectLotCache.TryGetValue(obj.LotCurrent.LotId, out o) || (o == null && createIfNecessary))
        {
          List<WorldBuilderDataObject> results = WorldBuilderDataObject.SafeGetOnLot(obj.LotCurrent);
          if (results == null || results.Count == 0)
          {
            // Creation needs both the edit-in-game switch and a create request; otherwise the lot
            // is recorded as having no data object.
            if (Sims3.SimIFace.Environment.HasEditInGameModeSwitch && createIfNecessary)
            {
              // Create an object on the lot / in the world
              IGameObject newobj = null;
              // World-lot data goes on an object created out of the world rather than placed at a
              // lot position.
              if (obj.LotCurrent.IsWorldLot)
              {
                newobj = GlobalFunctions.CreateObjectOutOfWorld("WorldBuilderDataObject");
              }
              else
              {
                newobj = GlobalFunctions.CreateObject("WorldBuilderDataObject", obj.LotCurrent.Position, 0, Vector3.UnitZ);
              }
              o = newobj as WorldBuilderDataObject;
            }
            else
            {
              o = null;
            }
          }
          else
          {
            // If a lot has several proper objects, the first found is used.
            o = results[0];
          }
          // Both caches are filled so other objects on the same lot skip the lot query.
          sWorldBuilderDataObjectLotCache[obj.LotCurrent.LotId] = o;
        }
        sWorldBuilderDataObjectCache[id] = o;
      }
      return o;
    }

    /// <summary>
    /// Writers ask to create the data object and readers do not; in None mode, or without a data
    /// object, sets do nothing and gets return null.
    /// </summary>
    public static void SetDirect(string systemName, ObjectGuid id, string key, IWorldBuilderData value)
    {
      WorldBuilderData wbd = GetWorldBuilderData(id, true);
      if (wbd == null)
      {
        return;
      }
      wbd.SetInternal(systemName, id, key, value);
    }

    public static IWorldBuilderData GetDirect(string systemName, ObjectGuid id, string key)
    {
      WorldBuilderData wbd = GetWorldBuilderData(id, false);
      if (wbd == null)
      {
        return null;
      }
      return wbd.GetInternal(systemName, id, key);
    }

    public static void SetDirect(string systemName, ObjectGuid id, IWorldBuilderData value)
    {
      WorldBuilderData wbd = GetWorldBuilderData(id, true);
      if (wbd == null)
      {
        return;
      }
      wbd.SetInternal(systemName, id, value);
    }

    public static IWorldBuilderData GetDirect(string systemName, ObjectGuid id)
    {
      WorldBuilderData wbd = GetWorldBuilderData(id, false);
      if (wbd == null)
      {
        return null;
      }
      return wbd.GetInternal(systemName, id);
    }

    /// <summary>
    /// Reads every data object regardless of mode; on duplicate guids the later data object wins,
    /// and the inner dictionaries are the stored ones, not copies.
    /// </summary>
    public static Dictionary<ObjectGuid, Dictionary<string, IWorldBuilderData>> GetAllAttributes(string systemName)
    {
      Dictionary<ObjectGuid, Dictionary<string, IWorldBuilderData>> result = new Dictionary<ObjectGuid, Dictionary<string, IWorldBuilderData>>();
      WorldBuilderDataObject[] wbds = Queries.GetObjects<WorldBuilderDataObject>();
      foreach (WorldBuilderDataObject o in wbds)
      {
        foreach (KeyValuePair<ObjectGuid, Dictionary<string, IWorldBuilderData>> kvp in o.WorldBuilderData.GetAllAttributesInternal(systemName))
        {
          result[kvp.Key] = kvp.Value;
        }
      }
      return result;
    }

    /// <summary>
    /// Unlike GetAllAttributes, the first data object holding a guid wins.
    /// </summary>
    public static Dictionary<ObjectGuid, IWorldBuilderData> GetAllRoots(string systemName)
    {
      Dictionary<ObjectGuid, IWorldBuilderData> result = new Dictionary<ObjectGuid, IWorldBuilderData>();
      WorldBuilderDataObject[] wbds = Queries.GetObjects<WorldBuilderDataObject>();
      foreach (WorldBuilderDataObject o in wbds)
      {
        foreach (KeyValuePair<ObjectGuid, IWorldBuilderData> kvp in o.WorldBuilderData.GetAllRootsInternal(systemName))
        {
          if (!result.ContainsKey(kvp.Key))
          {
            result[kvp.Key] = kvp.Value;
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Clears go through GetWorldBuilderData without creating, and the internal clears do not check
    /// for Write mode.
    /// </summary>
    public static void ClearAttribute(string systemName, ObjectGuid id, string key)
    {
      WorldBuilderData wbd = GetWorldBuilderData(id, false);
      if (wbd == null)
      {
        return;
      }
      wbd.ClearAttributeInternal(systemName, id, key);
    }

    public static void ClearAllAttributes(string systemName, ObjectGuid id)
    {
      WorldBuilderData wbd = GetWorldBuilderData(id, false);
      if (wbd == null)
      {
        return;
      }
      wbd.ClearAllAttributesInternal(systemName, id);
    }

    public static void ClearRoot(string systemName, ObjectGuid id)
    {
      WorldBuilderData wbd = GetWorldBuilderData(id, false);
      if (wbd == null)
      {
        return;
      }
      wbd.ClearRootInternal(systemName, id);
    }

    /// <summary>
    /// Removes the system from every data object, including empty tables.
    /// </summary>
    public static void Clear(string systemName)
    {
      WorldBuilderDataObject[] wbds = Queries.GetObjects<WorldBuilderDataObject>();
      foreach (WorldBuilderDataObject o in wbds)
      {
        o.WorldBuilderData.ClearInternal(systemName);
      }
    }

    public static void Clear(ObjectGuid id)
    {
      WorldBuilderData wbd = GetWorldBuilderData(id, false);
      if (wbd == null)
      {
        return;
      }
      wbd.ClearInternal(id);
    }

    /// <summary>
    /// Drops entries for guids that no longer have a simulator proxy, on every data object.
    /// </summary>
    public static void RemoveDataForDeletedObjects()
    {
      WorldBuilderDataObject[] wbds = Queries.GetObjects<WorldBuilderDataObject>();
      foreach (WorldBuilderDataObject o in wbds)
      {
        o.WorldBuilderData.RemoveDataForDeletedObjectsInternal();
      }
    }

    /// <summary>
    /// One generic instance per T chooses between storing T directly or wrapping it in a stub.
    /// </summary>
    private static class WorldBuilderDataHelper<T>
    {
      [System.Diagnostics.DebuggerDisplay("Stub({data})")]
      private struct WorldBuilderDataHelperStub : IWorldBuilderData
      {
        public T data;
      }

      static bool sBypass = false;

      /// <summary>
      /// Runs once per T: bypass when T itself implements IWorldBuilderData, so the value is stored
      /// as is.
      /// </summary>
      static WorldBuilderDataHelper()
      {
        if (typeof(IWorldBuilderData).IsAssignableFrom(typeof(T)))
        {
          sBypass = true;
        }
        else
        {
          sBypass = false;
        }
      }

      internal static void Set(string systemName, ObjectGuid id, string key, T value, T defaultValue)
      {
        if (sBypass)
        {
          // In bypass, a null value clears the key through SetInternal.
          SetDirect(systemName, id, key, value as IWorldBuilderData);
          return;
        }
        // Storing the default clears the key instead. Example: Set with value 5 and default 5
        // removes the key, and Get with default 5 then returns 5.
        if (object.Equals(defaultValue, value))
        {
          SetDirect(systemName, id, key, null);
        }
        else
        {
          WorldBuilderDataHelperStub stub = new WorldBuilderDataHelperStub();
          stub.data = value;
          SetDirect(systemName, id, key, stub);
        }
      }

      /// <summary>
      /// Returns false and leaves value unchanged when nothing is stored, so the caller's preset
      /// value serves as the default.
      /// </summary>
      internal static bool Get(string systemName, ObjectGuid id, string key, ref T value)
      {
        if (sBypass)
        {
          IWorldBuilderData o = GetDirect(systemName, id, key);
          if (o == null)
          {
            return false;
          }
          value = (T)o;
          return true;
        }
        else
        {
          IWorldBuilderData o = GetDirect(systemName, id, key);
          if (o == null)
          {
            return false;
          }
          WorldBuilderDataHelperStub stub = (WorldBuilderDataHelperStub)o;
          value = stub.data;
          return true;
        }
      }

      /// <summary>
      /// Root form of the keyed Set; default(T) is the value that clears.
      /// </summary>
      internal static void Set(string systemName, ObjectGuid id, T value)
      {
        if (sBypass)
        {
          SetDirect(systemName, id, value as IWorldBuilderData);
          return;
        }
        if (object.Equals(default(T), value))
        {
          SetDirect(systemName, id, null as IWorldBuilderData);
        }
        else
        {
          WorldBuilderDataHelperStub stub = new WorldBuilderDataHelperStub();
          stub.data = value;
          SetDirect(systemName, id, stub);
        }
      }

      /// <summary>
      /// Returns default(T) when no root is stored, which matches what Set stores by clearing.
      /// </summary>
      internal static T Get(string systemName, ObjectGuid id)
      {
        if (sBypass)
        {
          IWorldBuilderData o = GetDirect(systemName, id);
          if (o == null)
          {
            return default(T);
          }
          return (T)o;
        }
        else
        {
          IWorldBuilderData o = GetDirect(systemName, id);
          if (o == null)
          {
            return default(T);
          }
          WorldBuilderDataHelperStub stub = (WorldBuilderDataHelperStub)o;
          return stub.data;
        }
      }
    }

    /// <summary>
    /// With default(T) as the clearing value, for example storing 0 as an int removes the key.
    /// </summary>
    public static void Set<T>(string systemName, ObjectGuid id, string key, T value)
    {
      Set<T>(systemName, id, key, value, default(T));
    }

    public static void Set<T>(string systemName, ObjectGuid id, string key, T value, T defaultValue)
    {
      WorldBuilderDataHelper<T>.Set(systemName, id, key, value, defaultValue);
    }

    /// <summary>
    /// Result starts as defaultValue and is overwritten only if a value is found.
    /// </summary>
    public static T Get<T>(string systemName, ObjectGuid id, string key, T defaultValue)
    {
      T result = defaultValue;
      WorldBuilderDataHelper<T>.Get(systemName, id, key, ref result);
      return result;
    }

    public static bool Get<T>(string systemName, ObjectGuid id, string key, ref T value)
    {
      return WorldBuilderDataHelper<T>.Get(systemName, id, key, ref value);
    }

    public static void Set<T>(string systemName, ObjectGuid id, T value)
    {
      WorldBuilderDataHelper<T>.Set(systemName, id, value);
    }

    public static T Get<T>(string systemName, ObjectGuid id)
    {
      return WorldBuilderDataHelper<T>.Get(systemName, id);
    }

    /// <summary>
    /// Refuses outside Write mode. A null value removes the key and prunes every emptied level up
    /// to nulling mAttributes; a null for an absent path returns early without creating containers.
    /// </summary>
    private void SetInternal(string systemName, ObjectGuid id, string key, IWorldBuilderData value)
    {
      if (Permission != Mode.Write)
      {
        // No you didnt!
        return;
      }

      if (mAttributes == null)
      {
        if (value == null)
        {
          return;
        }
        mAttributes = new Dictionary<string, Dictionary<ObjectGuid, Dictionary<string, IWorldBuilderData>>>();
      }

      Dictionary<ObjectGuid, Dictionary<string, IWorldBuilderData>> objToKeyToData;
      if (!mAttributes.TryGetValue(systemName, out objToKeyToData))
      {
        if (value == null)
        {
          return;
        }
        objToKeyToData = new Dictionary<ObjectGuid, Dictionary<string, IWorldBuilderData>>();
        mAttributes[systemName] = objToKeyToData;
      }

      Dictionary<string, IWorldBuilderData> keyToData;
      if (!objToKeyToData.TryGetValue(id, out keyToData))
      {
        if (value == null)
        {
          return;
        }
        keyToData = new Dictionary<string, IWorldBuilderData>();
        objToKeyToData[id] = keyToData;
      }

      // Example: clearing the only key of the only object of the only system leaves mAttributes
      // null, which is what DestroyIfEmpty checks.
      if (value == null)
      {
        keyToData.Remove(key);
        if (keyToData.Count == 0)
        {
          objToKeyToData.Remove(id);
          if (objToKeyToData.Count == 0)
          {
            mAttributes.Remove(systemName);
            if (mAttributes.Count == 0)
            {
              mAttributes = null;
            }
          }
        }
      }
      else
      {
        keyToData[key] = value;
      }
    }

    private IWorldBuilderData GetInternal(string systemName, ObjectGuid id, string key)
    {
      if (mAttributes == null)
      {
        return null;
      }
      Dictionary<ObjectGuid, Dictionary<string, IWorldBuilderData>> objToKeyToData;
      if (!mAttributes.TryGetValue(systemName, out objToKeyToData))
      {
        return null;
      }
      Dictionary<string, IWorldBuilderData> keyToData;
      if (!objToKeyToData.TryGetValue(id, out keyToData))
      {
        return null;
      }
      IWorldBuilderData result;
      if (keyToData.TryGetValue(key, out result))
      {
        return result;
      }

      // The remap is tried only after the exact key misses, so a stored exact key always wins.
      if (RemapKey(ref key) && keyToData.TryGetValue(key, out result))
      {
        return result;
      }

      return null;
    }

    /// <summary>
    /// Same shape as the keyed SetInternal, with one value per object and the same pruning down to
    /// a null mRoots.
    /// </summary>
    private void SetInternal(string systemName, ObjectGuid id, IWorldBuilderData value)
    {
      if (Permission != Mode.Write)
      {
        // No you didnt!
        return;
      }

      if (mRoots == null)
      {
        if (value == null)
        {
          return;
        }
        mRoots = new Dictionary<string, Dictionary<ObjectGuid, IWorldBuilderData>>();
      }

      Dictionary<ObjectGuid, IWorldBuilderData> objToData;
      if (!mRoots.TryGetValue(systemName, out objToData))
      {
        if (value == null)
        {
          return;
        }
        objToData = new Dictionary<ObjectGuid, IWorldBuilderData>();
        mRoots[systemName] = objToData;
      }

      if (value == null)
      {
        objToData.Remove(id);
        if (objToData.Count == 0)
        {
          mRoots.Remove(systemName);
          if (mRoots.Count == 0)
          {
            mRoots = null;
          }
        }
      }
      else
      {
        objToData[id] = value;
      }
    }

    private IWorldBuilderData GetInternal(string systemName, ObjectGuid id)
    {
      if (mRoots == null)
      {
        return null;
      }
      Dictionary<ObjectGuid, IWorldBuilderData> objToData;
      if (!mRoots.TryGetValue(systemName, out objToData))
      {
        return null;
      }
      IWorldBuilderData result;
      if (!objToData.TryGetValue(id, out result))
      {
        return null;
      }
      return result;
    }

    /// <summary>
    /// Returns the stored dictionary itself when present, so changes by the caller affect the
    /// tables; otherwise a fresh empty one.
    /// </summary>
    private Dictionary<ObjectGuid, Dictionary<string, IWorldBuilderData>> GetAllAttributesInternal(string systemName)
    {
      if (mAttributes == null)
      {
        return new Dictionary<ObjectGuid, Dictionary<string, IWorldBuilderData>>();
      }
      Dictionary<ObjectGuid, Dictionary<string, IWorldBuilderData>> objToKeyToData;
      if (!mAttributes.TryGetValue(systemName, out objToKeyToData))
      {
        return new Dictionary<ObjectGuid, Dictionary<string, IWorldBuilderData>>();
      }
      return objToKeyToData;
    }

    private Dictionary<ObjectGuid, IWorldBuilderData> GetAllRootsInternal(string systemName)
    {
      if (mRoots == null)
      {
        return new Dictionary<ObjectGuid, IWorldBuilderData>();
      }
      Dictionary<ObjectGuid, IWorldBuilderData> objToData;
      if (!mRoots.TryGetValue(systemName, out objToData))
      {
        return new Dictionary<ObjectGuid, IWorldBuilderData>();
      }
      return objToData;
    }

    /// <summary>
    /// Unlike SetInternal with null, this creates any missing containers and does no pruning, so it
    /// can leave empty dictionaries.
    /// </summary>
    private void ClearAttributeInternal(string systemName, ObjectGuid id, string key)
    {
      if (mAttributes == null)
      {
        mAttributes = new Dictionary<string, Dictionary<ObjectGuid, Dictionary<string, IWorldBuilderData>>>();
      }

      Dictionary<ObjectGuid, Dictionary<string, IWorldBuilderData>> objToKeyToData;
      if (!mAttributes.TryGetValue(systemName, out objToKeyToData))
      {
        objToKeyToData = new Dictionary<ObjectGuid, Dictionary<string, IWorldBuilderData>>();
        mAttributes[systemName] = objToKeyToData;
      }

      Dictionary<string, IWorldBuilderData> keyToData;
      if (!objToKeyToData.TryGetValue(id, out keyToData))
      {
        keyToData = new Dictionary<string, IWorldBuilderData>();
        objToKeyToData[id] = keyToData;
      }

      keyToData.Remove(key);
    }

    /// <summary>
    /// Creates missing containers like ClearAttributeInternal and removes the object's whole key
    /// map, leaving the system entry even when it is empty.
    /// </summary>
    public void ClearAllAttributesInternal(string systemName, ObjectGuid id)
    {
      if (mAttributes == null)
      {
        mAttributes = new Dictionary<string, Dictionary<ObjectGuid, Dictionary<string, IWorldBuilderData>>>();
      }

      Dictionary<ObjectGuid, Dictionary<string, IWorldBuilderData>> objToKeyToData;
      if (!mAttributes.TryGetValue(systemName, out objToKeyToData))
      {
        objToKeyToData = new Dictionary<ObjectGuid, Dictionary<string, IWorldBuilderData>>();
        mAttributes[systemName] = objToKeyToData;
      }

      objToKeyToData.Remove(id);
    }

    /// <summary>
    /// Removes the root without pruning an emptied system entry.
    /// </summary>
    private void ClearRootInternal(string systemName, ObjectGuid id)
    {
      if (mRoots == null)
      {
        return;
      }

      Dictionary<ObjectGuid, IWorldBuilderData> objToData;
      if (!mRoots.TryGetValue(systemName, out objToData))
      {
        return;
      }

      objToData.Remove(id);
    }

    /// <summary>
    /// Drops one system from both tables without nulling a table that becomes empty.
    /// </summary>
    private void ClearInternal(string systemName)
    {
      if (mAttributes != null)
      {
        mAttributes.Remove(systemName);
      }
      if (mRoots != null)
      {
        mRoots.Remove(systemName);
      }
    }

    private void ClearInternal(ObjectGuid id)
    {
      if (mAttributes != null)
      {
        // The system names are copied into a list so the loop runs over a snapshot of the keys.
        foreach (string systemName in new List<string>(mAttributes.Keys))
        {
          ClearAllAttributesInternal(systemName, id);
        }
      }
      if (mRoots != null)
      {
        foreach (string systemName in new List<string>(mRoots.Keys))
        {
          ClearRootInternal(systemName, id);
        }
      }
    }

    private void RemoveDataForDeletedObjectsInternal()
    {
      // Guids are gathered first and cleared afterward so no table is changed while it is being
      // enumerated; a guid in several systems appears more than once, and clearing it again does
      // nothing.
      List<ObjectGuid> ids = new List<ObjectGuid>();
      if (mAttributes != null)
      {
        foreach (string systemName in mAttributes.Keys)
        {
          ids.AddRange(GetAllAttributesInternal(systemName).Keys);
        }
      }
      if (mRoots != null)
      {
        foreach (string systemName in new List<string>(mRoots.Keys))
        {
          ids.AddRange(GetAllRootsInternal(systemName).Keys);
        }
      }
      foreach (ObjectGuid id in ids)
      {
        // A guid with no proxy is taken as a deleted object, and all of its roots and attributes
        // are cleared.
        if (Simulator.GetProxy(id) == null)
        {
          ClearInternal(id);
        }
      }
    }
  }
}
