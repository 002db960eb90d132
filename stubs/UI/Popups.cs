// Stand-in for the engine UI's small popups and notices; each keeps what it was asked to show.
// A popup that asks a question answers as a player who clicks nothing would: no (false), or cancelled (null).
using System;
using System.Collections.Generic;

namespace Sims3.UI
{
    public static class TutorialetteNotification
    {
        public static readonly List<KeyValuePair<string, int>> Shown = new List<KeyValuePair<string, int>>();

        public static void Show(string lessonTnsKey, int lesson)
        {
            Shown.Add(new KeyValuePair<string, int>(lessonTnsKey, lesson));
        }
    }

    public static class StringInputDialogRandom
    {
        public static string Show(string title, string prompt, string defaultText, int maxLength, StringInputDialog.Validation validation, bool isInitialPick, Func<string> randomText)
        {
            return StringInputDialog.Show(title, prompt, defaultText, maxLength, validation);
        }
    }

    public static class CarePackageOpenedPopup
    {
        public static readonly List<List<GiftObjectUIData>> Shown = new List<List<GiftObjectUIData>>();

        public static bool Show(List<GiftObjectUIData> gifts)
        {
            Shown.Add(gifts);
            return false;
        }
    }

    public static class MysteryGiftOpenedPopup
    {
        public static readonly List<GiftObjectUIData> Shown = new List<GiftObjectUIData>();

        public static bool Show(GiftObjectUIData gift)
        {
            Shown.Add(gift);
            return false;
        }
    }

    public class TitleDescriptionTooltip : SimpleTextTooltip
    {
        public readonly string Title;
        public readonly string Description;

        public TitleDescriptionTooltip(string title, string description)
            : base(title + "\n" + description, true, "TitleDescriptionTooltip", 1)
        {
            Title = title;
            Description = description;
        }
    }

    public class LiveUpdateSimpleTextTooltip : SimpleTextTooltip
    {
        private readonly Func<string> mTextFunc;

        public LiveUpdateSimpleTextTooltip(Func<string> textFunc)
            : base(textFunc == null ? null : textFunc())
        {
            mTextFunc = textFunc;
        }

        public string CurrentText
        {
            get { return mTextFunc == null ? null : mTextFunc(); }
        }
    }
}
