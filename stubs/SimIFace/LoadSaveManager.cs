// Stand-in for the engine's LoadSaveManager: the object groups script data is saved with (the global group and one per lot), the save/load events the gameplay hooks, and the saves, challenge and passport data it was asked to store (kept in memory by name).
using System;
using System.Collections;
using System.Collections.Generic;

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
            private readonly Hashtable mAttached = new Hashtable();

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

        public static event Action ObjectGroupsPreLoad;
        public static event Action ObjectGroupsPostLoad;
        public static event Action PreWorldBuilderSaveWorld;
        public static event ObjectGroupLoadedHandler ObjectGroupLoaded;
        public static event ObjectGroupLoadedHandler ObjectGroupSaving;

        private static readonly ObjectGroup sGlobalGroup = new ObjectGroup(ulong.MaxValue);
        private static readonly Dictionary<ulong, ObjectGroup> sGroups = new Dictionary<ulong, ObjectGroup>();
        private static readonly Dictionary<string, DateTime> sSaves = new Dictionary<string, DateTime>();
        private static readonly Dictionary<string, string> sChallengeData = new Dictionary<string, string>();
        private static readonly Dictionary<string, string> sPassportData = new Dictionary<string, string>();
        private static string sCurrentSave;
        private static int sWorldSaves;
        private static int sTravelSaves;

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
                info.SaveTime = sSaves[sCurrentSave];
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
            sSaves[info.ID] = DateTime.Now;
            info.SaveTime = sSaves[info.ID];
            if (withTravelData)
            {
                sTravelSaves++;
            }
            return eLoadSaveErrorCode.Success;
        }

        public static int SaveTravel()
        {
            RaiseSaving();
            sTravelSaves++;
            return (int)eLoadSaveErrorCode.Success;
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

        // Loading hands every group to the listeners, between the pre- and post-load events.
        public static void LoadObjectGroups()
        {
            if (ObjectGroupsPreLoad != null)
            {
                ObjectGroupsPreLoad();
            }
            if (ObjectGroupLoaded != null)
            {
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
