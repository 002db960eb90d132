// Stand-in for the engine's OnlineFeatures: the online services (sign-in, sharing, downloads, telemetry). The stand-in has no online service: it is never connected and shares or downloads nothing; telemetry events and the dialogs the gameplay registers are kept.
using System.Collections.Generic;

namespace Sims3.SimIFace
{
    public delegate void UiPromptForCredentialsDelegate();

    public delegate void UiPromptForShareCredentialsDelegate();

    public delegate void UiPromptForCredentialsFromScriptDelegate();

    public delegate void UiShowProgressDialogDelegate(string text);

    public delegate void UiCloseProgressDialogDelegate();

    public enum TelemetryModuleId
    {
        Invalid,
        Gameplay,
        BasicGameplay
    }

    [System.Flags]
    public enum BroadcastType : uint
    {
        Self = 1u,
        Friends = 2u
    }

    public interface IShareableLifeEvent
    {
        uint Id { get; }

        uint Identifier { get; }

        ResourceKey Snapshot { get; }

        string Name { get; }

        string Description { get; }

        string ActorName { get; }

        bool IsCustom { get; }
    }

    public static class OnlineFeatures
    {
        public static readonly List<string> TelemetryLog = new List<string>();

        private static UiPromptForCredentialsDelegate sPromptForCredentials;
        private static UiPromptForShareCredentialsDelegate sPromptForShareCredentials;
        private static UiPromptForCredentialsFromScriptDelegate sPromptForCredentialsFromScript;
        private static UiShowProgressDialogDelegate sShowProgressDialog;
        private static UiCloseProgressDialogDelegate sCloseProgressDialog;
        private static bool sCallbacksRegistered;
        private static uint sMemoriesShared;
        private static uint sCustomMemoriesShared;

        public static bool IsConnectedToInternet()
        {
            return false;
        }

        public static string GetPersonaName()
        {
            return string.Empty;
        }

        public static string GetUserID()
        {
            return string.Empty;
        }

        public static void LogTelemetryEvent(TelemetryModuleId module, TelemetryGroupId group, string text)
        {
            TelemetryLog.Add(module + "/" + group + ": " + text);
        }

        public static bool WaitForDownload(ulong instanceId)
        {
            return false;
        }

        // Sharing needs the online service, which is not there, so nothing is shared or counted.
        public static bool ShareMemory(uint services, IShareableLifeEvent lifeEvent)
        {
            if (!IsConnectedToInternet() || lifeEvent == null)
            {
                return false;
            }
            sMemoriesShared++;
            if (lifeEvent.IsCustom)
            {
                sCustomMemoriesShared++;
            }
            return true;
        }

        public static uint GetNumberOfMemoriesShared()
        {
            return sMemoriesShared;
        }

        public static uint GetNumberOfCustomMemoriesShared()
        {
            return sCustomMemoriesShared;
        }

        public static void RegisterPromptForCredentialsDelegate(UiPromptForCredentialsDelegate callback)
        {
            sPromptForCredentials = callback;
        }

        public static void RegisterPromptForShareCredentialsDelegate(UiPromptForShareCredentialsDelegate callback)
        {
            sPromptForShareCredentials = callback;
        }

        public static void RegisterPromptForCredentialsFromScriptDelegate(UiPromptForCredentialsFromScriptDelegate callback)
        {
            sPromptForCredentialsFromScript = callback;
        }

        public static void RegisterShowProgressDialogDelegate(UiShowProgressDialogDelegate callback)
        {
            sShowProgressDialog = callback;
        }

        public static void RegisterCloseProgressDialogDelegate(UiCloseProgressDialogDelegate callback)
        {
            sCloseProgressDialog = callback;
        }

        public static void RegisterAllCallbacksForGame()
        {
            sCallbacksRegistered = true;
        }
    }
}
