/*
 * Builds two static lookup tables from XML rows that list which social actions are offered. One
 * table is keyed by an active-topic string and the other by a short-term context. Both are then
 * keyed by long-term relationship group, then by a bool that separates actions read from the "FPA"
 * column (true) from those read from "SPA" (false). Initialize must run before rows are fed,
 * because all parse state lives in a helper object that FreeMemory nulls. The current category and
 * grouping carry over from row to row. Get looks up a category, falls back to the Default group,
 * and filters each stored action through its test.
 */
namespace Sims3.Gameplay.Socializing
{
    using System;
    using System.Collections.Generic;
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
    using PieMenu = Sims3.Gameplay.UI.PieMenu;

    public class ActionAvailabilityData
    {
        /// <summary>
        /// Maps topic category, then relationship group, then FPA/SPA flag, to action names in the
        /// order they were read.
        /// </summary>
        private static Dictionary<string, Dictionary<LongTermRelationshipTypes, Dictionary<bool, List<string>>>> sActiveTopicInteractions = new Dictionary<string, Dictionary<LongTermRelationshipTypes, Dictionary<bool, List<string>>>>();
        private static Dictionary<ShortTermContextTypes, Dictionary<LongTermRelationshipTypes, Dictionary<bool, List<string>>>> sStcInteractions = new Dictionary<ShortTermContextTypes, Dictionary<LongTermRelationshipTypes, Dictionary<bool, List<string>>>>();
        private static DataParseHelpers sDataParseHelpers = new DataParseHelpers();

        /// <summary>
        /// Replaces only the parse state; the two tables are not cleared, so repeated loads add to
        /// what is already stored.
        /// </summary>
        public static void Initialize(bool isActiveTopic)
        {
            sDataParseHelpers = new DataParseHelpers();
            sDataParseHelpers.IsActiveTopic = isActiveTopic;
        }

        /// <summary>
        /// Rows must not be processed after this until Initialize runs again, since every row
        /// handler dereferences the helper.
        /// </summary>
        public static void FreeMemory()
        {
            sDataParseHelpers = null;
        }

        public static void ProcessActiveTopicRow(XmlDbRow row)
        {
            string str = row.GetString("Cat");
            // A row with an empty "Cat" keeps the previous topic, so following rows keep filling
            // the same category.
            if (!string.IsNullOrEmpty(str))
            {
                sDataParseHelpers.CurrentActiveTopic = str;
                if (!sActiveTopicInteractions.ContainsKey(str))
                {
                    sActiveTopicInteractions[str] = new Dictionary<LongTermRelationshipTypes, Dictionary<bool, List<string>>>();
                }
            }
            ProcessRowInternal(row);
        }

        public static void ProcessStcRow(XmlDbRow row)
        {
            ShortTermContextTypes stcEnumValue = Relationship.GetStcEnumValue(row.GetString("Cat"));
            // Names that map to Undefined leave the current context unchanged, so such rows add to
            // the last valid one.
            if (stcEnumValue != ShortTermContextTypes.Undefined)
            {
                sDataParseHelpers.CurrentStc = stcEnumValue;
                if (!sStcInteractions.ContainsKey(stcEnumValue))
                {
                    sStcInteractions[stcEnumValue] = new Dictionary<LongTermRelationshipTypes, Dictionary<bool, List<string>>>();
                }
            }
            ProcessRowInternal(row);
        }

        /// <summary>
        /// Applies the row's grouping, then files its FPA and SPA actions under the current
        /// category for every group in that grouping.
        /// </summary>
        private static void ProcessRowInternal(XmlDbRow row)
        {
            int num;
            LongTermRelationshipTypes ltrEnumValue = Relationship.GetLtrEnumValue(row.GetString("Gr"));
            if (ltrEnumValue != LongTermRelationshipTypes.Undefined)
            {
                // Consecutive rows with a "Gr" value build up one grouping; the first such row
                // after a row without one starts a fresh grouping. Rows without "Gr" reuse the
                // last grouping.
                if (!sDataParseHelpers.PreviousLineWasGrouping)
                {
                    sDataParseHelpers.Grouping.Clear();
                }
                if (ltrEnumValue == LongTermRelationshipTypes.Any)
                {
                    // Any expands to the enum values 1 through 17, skipping those already present,
                    // and Any itself is appended below.
                    for (num = 1; num <= 0x11; num++)
                    {
                        if (!sDataParseHelpers.Grouping.Contains((LongTermRelationshipTypes)num))
                        {
                            sDataParseHelpers.Grouping.Add((LongTermRelationshipTypes)num);
                        }
                    }
                }
                // This Add has no duplicate check, so a group named on two consecutive rows is
                // stored twice and its actions are then filed twice.
                sDataParseHelpers.Grouping.Add(ltrEnumValue);
                sDataParseHelpers.PreviousLineWasGrouping = true;
            }
            else
            {
                sDataParseHelpers.PreviousLineWasGrouping = false;
            }
            string str = row.GetString("FPA");
            string str2 = row.GetString("SPA");
            // An action with no ActionData is dropped here; AddAction also requires its social
            // rules.
            if (str != "")
            {
                ActionData data = ActionData.Get(str);
                if (data != null)
                {
                    AddAction(str, true);
                }
            }
            if (str2 != "")
            {
                ActionData data2 = ActionData.Get(str2);
                if (data2 != null)
                {
                    AddAction(str2, false);
                }
            }
        }

        /// <summary>
        /// Returns an empty list for a context that no row defined.
        /// </summary>
        public static List<SocialInteractionCandidate> Get(Sim actor, Sim target, ShortTermContextTypes stc, LongTermRelationshipTypes group, bool isActive, ActiveTopic topic, bool isAutonomous)
        {
            Dictionary<LongTermRelationshipTypes, Dictionary<bool, List<string>>> dictionary;
            if (sStcInteractions.TryGetValue(stc, out dictionary))
            {
                return GetInternal(actor, target, group, isActive, topic, isAutonomous, dictionary);
            }
            return new List<SocialInteractionCandidate>();
        }

        public static List<SocialInteractionCandidate> Get(Sim actor, Sim target, string category, LongTermRelationshipTypes group, bool isActive, ActiveTopic topic, bool isAutonomous)
        {
            Dictionary<LongTermRelationshipTypes, Dictionary<bool, List<string>>> dictionary;
            if (sActiveTopicInteractions.TryGetValue(category, out dictionary))
            {
                return GetInternal(actor, target, group, isActive, topic, isAutonomous, dictionary);
            }
            return new List<SocialInteractionCandidate>();
        }

        private static List<SocialInteractionCandidate> GetInternal(Sim actor, Sim target, LongTermRelationshipTypes group, bool isActive, ActiveTopic topic, bool isAutonomous, Dictionary<LongTermRelationshipTypes, Dictionary<bool, List<string>>> interactionCategories)
        {
            Dictionary<bool, List<string>> dictionary;
            // When the requested group has no entries, the Default group is used instead; if that
            // is missing too, the result is empty.
            bool flag = interactionCategories.TryGetValue(group, out dictionary);
            if (!flag)
            {
                group = LongTermRelationshipTypes.Default;
                flag = interactionCategories.TryGetValue(group, out dictionary);
            }
            List<SocialInteractionCandidate> list = new List<SocialInteractionCandidate>();
            List<string> list2;
            // isActive chooses between the FPA list (true) and the SPA list (false).
            if (flag && dictionary.TryGetValue(isActive, out list2))
            {
                ActionData data;
                foreach (string str in list2)
                {
                    // Not null-checked, because names are stored only after ActionData.Get
                    // returned a value during parsing.
                    data = ActionData.Get(str);
                    GreyedOutTooltipCallback callback = null;
                    // A candidate is kept if its test passes, if the failing test supplied a
                    // greyed-out tooltip callback, or whenever PieMenu.PieMenuShowFailureReason is
                    // set.
                    if (IUtil.IsPass(data.Test(actor, target, isAutonomous, topic, ref callback)) || (callback != null) || PieMenu.PieMenuShowFailureReason)
                    {
                        list.Add(new SocialInteractionCandidate(str, data.GetParentMenu(actor, target), topic));
                    }
                }
            }
            return list;
        }

        public static IEnumerable<string> AllActiveTopicCategories
        {
            // Exposes the live key collection rather than a copy.
            get { return sActiveTopicInteractions.Keys; }
        }

        public static IEnumerable<ShortTermContextTypes> AllStcCategories
        {
            get { return sStcInteractions.Keys; }
        }

        /// <summary>
        /// Every action is filed under Any first, then under each group in the grouping. For
        /// example, a grouping of one group G gives entries under Any and G; a grouping built from
        /// an Any row files the action under Any twice.
        /// </summary>
        private static void AddAction(string action, bool isActive)
        {
            AddAction(action, isActive, LongTermRelationshipTypes.Any);
            foreach (LongTermRelationshipTypes types in sDataParseHelpers.Grouping)
            {
                AddAction(action, isActive, types);
            }
        }

        private static void AddAction(string action, bool isActive, LongTermRelationshipTypes group)
        {
            ActionData data = ActionData.Get(action);
            List<SocialRuleLHS> list = SocialRuleLHS.Get(action);
            List<SocialRuleRHS> list2 = SocialRuleRHS.Get(action);
            // An action lacking ActionData or either rule list is skipped silently.
            if (((data != null) && (list != null)) && (list2 != null))
            {
                Dictionary<LongTermRelationshipTypes, Dictionary<bool, List<string>>> dictionary;
                // The load mode set in Initialize decides which table receives the action, not
                // which row handler was called.
                if (sDataParseHelpers.IsActiveTopic)
                {
                    if (string.IsNullOrEmpty(sDataParseHelpers.CurrentActiveTopic))
                    {
                        // Rows read before any valid category has been seen are dropped. Once a
                        // category is set, its entry exists, because the row handlers create it
                        // before recording it.
                        return;
                    }
                    dictionary = sActiveTopicInteractions[sDataParseHelpers.CurrentActiveTopic];
                }
                else
                {
                    if (sDataParseHelpers.CurrentStc == ShortTermContextTypes.Undefined)
                    {
                        return;
                    }
                    dictionary = sStcInteractions[sDataParseHelpers.CurrentStc];
                }
                Dictionary<bool, List<string>> dictionary2;
                if (!dictionary.TryGetValue(group, out dictionary2))
                {
                    dictionary2 = new Dictionary<bool, List<string>>();
                    dictionary.Add(group, dictionary2);
                }
                List<string> list3;
                if (!dictionary2.TryGetValue(isActive, out list3))
                {
                    list3 = new List<string>();
                    dictionary2.Add(isActive, list3);
                }
                list3.Add(action);
            }
        }

        /// <summary>
        /// Mutable state carried from one row to the next while a single file is parsed.
        /// </summary>
        private class DataParseHelpers
        {
            public bool IsActiveTopic;
            public bool PreviousLineWasGrouping;
            public string CurrentActiveTopic;
            public ShortTermContextTypes CurrentStc;
            public List<LongTermRelationshipTypes> Grouping = new List<LongTermRelationshipTypes>();
        }
    }
}
