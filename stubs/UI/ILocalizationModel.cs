// Stand-in for the engine UI's localization model: how the UI asks the gameplay for localized text.
namespace Sims3.UI
{
    public interface ILocalizationModel
    {
        string LocalizeString(bool[] isFemaleString, string entryKey, params object[] parameters);
        string LocalizeString(bool isFemaleString, string entryKey, params object[] parameters);
        string LocalizeString(ulong stringKey);
        string LocalizeString(string entryKey, params object[] parameters);
        string LocalizeRelativeTime(string entryKey, float relativeTimeInMinutes, bool shortVersion);
        string GetLocalizedTimeText(int hour, int min);
        bool HasLocalizationString(string entryKey);
        bool HasLocalizationString(ulong entryKey);
        string FillInTokens(bool isFemale, string inString, params object[] parameters);
    }
}
