/*
 * Saves a shared object as just its runtime type reference and a 64-bit id, and on load maps that
 * pair back to a live instance. Load events bracket a per-type lookup table: it is created before
 * object groups load and discarded afterward. During that window, Register fills the table and
 * Read looks entries up, returning null when none matches.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Utilities
{
  public class SharedObjectMarshaler : Sims3.SimIFace.IPersistGroupMarshaler
  {
    internal static Dictionary<Type, Dictionary<SharedObjectId, ISharedObject>> sObjects;

    public static void GameplayInitialize()
    {
      Sims3.SimIFace.LoadSaveManager.ObjectGroupsPreLoad += LoadSaveManager_ObjectGroupsPreLoad;
      Sims3.SimIFace.LoadSaveManager.ObjectGroupsPostLoad += LoadSaveManager_ObjectGroupsPostLoad;
    }

    private static void LoadSaveManager_ObjectGroupsPreLoad()
    {
      // Register and Read dereference this field, so they work only between this event and
      // post-load, which sets it back to null.
      sObjects = new Dictionary<Type, Dictionary<SharedObjectId, ISharedObject>>();
    }

    private static void LoadSaveManager_ObjectGroupsPostLoad()
    {
      sObjects = null;
    }
    #region IPersistGroupMarshaler Members

    public object Read(Sims3.SimIFace.FastStreamReader reader, Sims3.SimIFace.IPersistReader persistReader)
    {
      Type type = (Type)persistReader.ReadReference();

      // Read takes the type reference first and then the id, the same order Write emits them.
      SharedObjectId sharedObjectId = (SharedObjectId)reader.ReadUInt64();

      Dictionary<SharedObjectId, ISharedObject> group;

      // If the save file is corrupt, we can return null.
      if (!sObjects.TryGetValue(type, out group))
      {
        return null;
      }

      ISharedObject ret;
      if (!group.TryGetValue(sharedObjectId, out ret))
      {
        return null;
      }

      return ret;
    }

    public void Write(object obj, object objectGroup, Sims3.SimIFace.FastStreamWriter writer, Sims3.SimIFace.IPersistWriter persistWriter)
    {
      ISharedObject sharedObject = (ISharedObject)obj;

      Type type = sharedObject.GetType();
      persistWriter.WriteReference(type);

      SharedObjectId sharedObjectId = sharedObject.SharedObjectId;

      writer.Write((ulong)sharedObjectId);
    }

    public void Register(object obj)
    {
      ISharedObject sharedObject = (ISharedObject)obj;

      SharedObjectId sharedObjectId = sharedObject.SharedObjectId;

      // Objects with the invalid id are never registered, so reading one back yields null.
      if (sharedObjectId == SharedObjectId.InvalidSharedObjectId)
      {
        return;
      }

      Type type = sharedObject.GetType();

      Dictionary<SharedObjectId, ISharedObject> group;
      if (!sObjects.TryGetValue(type, out group))
      {
        group = new Dictionary<SharedObjectId, ISharedObject>();

        sObjects.Add(type, group);
      }

      ISharedObject currentObj;
      // On a duplicate id within one type, the first registered object is kept and later ones are
      // ignored.
      if (!group.TryGetValue(sharedObject.SharedObjectId, out currentObj))
      {
        group.Add(sharedObject.SharedObjectId, sharedObject);
      }
    }

    #endregion
  }
}
