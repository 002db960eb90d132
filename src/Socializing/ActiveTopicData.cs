/*
 * Keeps a registry of active-topic definitions keyed by topic name, each with read-only settings
 * and an optional localization key for pie-menu text. Add overwrites any entry of the same name.
 * Get returns the shared sDataNotFound placeholder instead of null for unknown names, so Exists is
 * the way to tell whether a topic is really defined. GetPieMenuText resolves a topic through Get
 * and localizes its key for the speaking Sim.
 */
namespace Sims3.Gameplay.Socializing
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using Sims3.Gameplay;
    using Sims3.Gameplay.Actors;
    using Sims3.Gameplay.Core;
    using Sims3.Gameplay.Interactions;
    using Sims3.Gameplay.UI;
    using Sims3.Gameplay.Utilities;
    using Sims3.SimIFace;
    using Sims3.SimIFace.CAS;
    using Sims3.UI;
    using Sims3.UI.CAS;
    using Sims3.UI.Controller;
    using Sims3.UI.GameEntry;
    using Sims3.UI.Hud;

    public class ActiveTopicData
    {
        /// <summary>
        /// Placeholder named "Undefined" with priority 0 and empty text, so HasPieMenuOverride is
        /// false for it and GetText returns an empty string.
        /// </summary>
        public static readonly ActiveTopicData sDataNotFound = new ActiveTopicData("Undefined", true, 0, "", false, false, false, false, null, 0f, "", true);
        private static Dictionary<string, ActiveTopicData> sData = new Dictionary<string, ActiveTopicData>();
        public readonly string ActiveTopic;
        public readonly bool AvailableWhenConversationStarts;
        public readonly bool AvailableBeforeTargetHasBeenGreeted;
        public readonly bool UsedUpAfterDoneOnce;
        public readonly bool AvailableForOtherSim;
        public readonly MethodInfo TestFunction;
        public readonly string Balloon;
        public readonly bool Forgettable;
        public readonly bool CheckRecency;
        public readonly int StaticPriority;
        public readonly float Duration;
        /// <summary>
        /// Holds the constructor's text argument, a localization key; empty means the topic has no
        /// pie-menu override.
        /// </summary>
        private readonly string mPieMenuOverrideKey;

        public ActiveTopicData(string activeTopic, bool forgettable, int staticPriority, string text, bool availableWhenConversationStarts, bool availableBeforeTargetHasBeenGreeted, bool usedUpAfterDoneOnce, bool availableForOtherSim, MethodInfo testFunction, float duration, string balloon, bool checkRecency)
        {
            this.ActiveTopic = activeTopic;
            this.mPieMenuOverrideKey = text;
            this.AvailableWhenConversationStarts = availableWhenConversationStarts;
            this.AvailableBeforeTargetHasBeenGreeted = availableBeforeTargetHasBeenGreeted;
            this.UsedUpAfterDoneOnce = usedUpAfterDoneOnce;
            this.AvailableForOtherSim = availableForOtherSim;
            this.TestFunction = testFunction;
            this.Balloon = balloon;
            this.Forgettable = forgettable;
            this.StaticPriority = staticPriority;
            this.Duration = duration;
            this.CheckRecency = checkRecency;
        }

        internal bool HasPieMenuOverride()
        {
            return !string.IsNullOrEmpty(this.mPieMenuOverrideKey);
        }

        /// <summary>
        /// The owner's gender selects the localized variant, and the parameters are passed to the
        /// localizer unchanged.
        /// </summary>
        public string GetText(Sim owner, params object[] parameters)
        {
            if (string.IsNullOrEmpty(this.mPieMenuOverrideKey))
            {
                return string.Empty;
            }
            return Localization.LocalizeString(owner.IsFemale, this.mPieMenuOverrideKey, parameters);
        }

        public static void Add(ActiveTopicData data)
        {
            // Last one wins: adding a second topic with the same name replaces the first.
            sData[data.ActiveTopic] = data;
        }

        public static List<string> GetAllActiveTopics()
        {
            // Built as a new list, so callers may change it without touching the registry.
            List<string> list = new List<string>();
            foreach (string item in sData.Keys)
            {
                list.Add(item);
            }
            return list;
        }

        public static ActiveTopicData Get(string name)
        {
            ActiveTopicData data;
            if (sData.TryGetValue(name, out data))
            {
                return data;
            }
            return sDataNotFound;
        }

        public static bool Exists(string name)
        {
            ActiveTopicData data;
            if (sData.TryGetValue(name, out data))
            {
                return true;
            }
            return false;
        }

        public static string GetPieMenuText(ActiveTopic topic, Sim speaker)
        {
            // Unknown topic types resolve to the placeholder, which yields empty text.
            ActiveTopicData data = Get(topic.Type);
            if (data != null)
            {
                return data.GetText(speaker, new object[0]);
            }
            return string.Empty;
        }
    }
}
