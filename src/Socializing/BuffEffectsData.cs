/*
 * Parses rows describing buffs that interactions add or remove, and stores them in a public
 * dictionary keyed by interaction name. A row either names its interaction or inherits the last
 * one named. Each row yields at most one BuffRow, taken from the first non-empty of four buff
 * columns, together with mood flags from columns named after MoodFlavor values and a
 * comma-separated trait list. Initialize must run first because it creates the dictionary.
 * FreeMemory only forgets the current interaction and keeps the parsed data.
 */
namespace Sims3.Gameplay.Socializing
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using Sims3.Gameplay;
    using Sims3.Gameplay.ActorSystems;
    using Sims3.Gameplay.Controllers;
    using Sims3.Gameplay.Core;
    using Sims3.Gameplay.Interactions;
    using Sims3.Gameplay.UI;
    using Sims3.Gameplay.Utilities;
    using Sims3.SimIFace;
    using Sims3.UI.Controller;

    public class BuffEffectsData
    {
        /// <summary>
        /// Each interaction's list keeps its rows in file order.
        /// </summary>
        public static Dictionary<string, List<BuffRow>> sInteractionBuffs;
        private static string sCurrentInteraction;

        public static void Initialize()
        {
            sCurrentInteraction = null;
            sInteractionBuffs = new Dictionary<string, List<BuffRow>>();
        }

        public static void FreeMemory()
        {
            sCurrentInteraction = null;
        }

        public static void ProcessRow(XmlDbRow row)
        {
            string str = row.GetString("Interaction");
            // An empty cell keeps the previous interaction, so a row needs an interaction named on
            // it or on an earlier row; sCurrentInteraction is used as the dictionary key.
            if (str != "")
            {
                sCurrentInteraction = str;
            }
            BuffNames buff = BuffNames.Undefined;
            BuffTarget target = BuffTarget.None;
            ProcessBuffSection(ref row, out buff, out target);
            // Rows whose buff resolves to Undefined add nothing, even if they carry moods or
            // traits.
            if (buff != BuffNames.Undefined)
            {
                List<MoodFlavor> list;
                ProcessMoodSection(ref row, out list);
                string commaSepararatedTraits = row.GetString("Trait");
                List<TraitNames> parsedTraits;
                // Unrecognized trait names fall back to TraitNames.Unknown.
                ParserFunctions.TryParseCommaSeparatedList<TraitNames>(commaSepararatedTraits, out parsedTraits, TraitNames.Unknown);
                List<BuffRow> list3;
                if (!sInteractionBuffs.TryGetValue(sCurrentInteraction, out list3))
                {
                    list3 = new List<BuffRow>();
                    sInteractionBuffs.Add(sCurrentInteraction, list3);
                }
                list3.Add(new BuffRow(buff, target, list, parsedTraits));
            }
        }

        /// <summary>
        /// Checks the columns in the order ActorBuff, ActorBuffRemove, TargetBuff,
        /// TargetBuffRemove, and uses only the first non-empty one. A row filling both ActorBuff
        /// and TargetBuff therefore records only the actor buff.
        /// </summary>
        private static void ProcessBuffSection(ref XmlDbRow row, out BuffNames addBuff, out BuffTarget addTarget)
        {
            string buffString = row.GetString("ActorBuff");
            string str2 = row.GetString("ActorBuffRemove");
            string str3 = row.GetString("TargetBuff");
            string str4 = row.GetString("TargetBuffRemove");
            if ((buffString != null) && (buffString != ""))
            {
                ParserFunctions.TryParseEnum<BuffNames>(buffString, out addBuff, BuffNames.Undefined);
                addTarget = BuffTarget.ActorBuff;
            }
            else if ((str2 != null) && (str2 != ""))
            {
                ParserFunctions.TryParseEnum<BuffNames>(str2, out addBuff, BuffNames.Undefined);
                addTarget = BuffTarget.ActorBuffRemove;
            }
            else if ((str3 != null) && (str3 != ""))
            {
                ParserFunctions.TryParseEnum<BuffNames>(str3, out addBuff, BuffNames.Undefined);
                addTarget = BuffTarget.TargetBuff;
            }
            else if ((str4 != null) && (str4 != ""))
            {
                ParserFunctions.TryParseEnum<BuffNames>(str4, out addBuff, BuffNames.Undefined);
                addTarget = BuffTarget.TargetBuffRemove;
            }
            else
            {
                addBuff = BuffNames.Undefined;
                addTarget = BuffTarget.None;
            }
        }

        private static void ProcessMoodSection(ref XmlDbRow row, out List<MoodFlavor> moods)
        {
            moods = new List<MoodFlavor>();
            foreach (string str in Enum.GetNames(typeof(MoodFlavor)))
            {
                // Each MoodFlavor name serves as a column name; any non-empty cell adds that
                // flavor, and the cell's own content is not read.
                if ((str != null) && (row.GetString(str) != ""))
                {
                    MoodFlavor flavor;
                    // Parses the column name back into the enum, with Angry given as the fallback.
                    ParserFunctions.TryParseEnum<MoodFlavor>(str, out flavor, MoodFlavor.Angry);
                    moods.Add(flavor);
                }
            }
        }

        /// <summary>
        /// None means that no buff column was filled on the row.
        /// </summary>
        public enum BuffTarget
        {
            None,
            ActorBuff,
            ActorBuffRemove,
            TargetBuff,
            TargetBuffRemove
        }

        /// <summary>
        /// Read-only after construction, though the mood and trait lists are stored as the
        /// references passed in, so their contents can still change.
        /// </summary>
        public struct BuffRow
        {
            private readonly BuffNames mBuff;
            private readonly BuffTarget mTarget;
            private readonly List<MoodFlavor> mMoods;
            private readonly List<TraitNames> mTraits;
            public BuffRow(BuffNames buff, BuffTarget target, List<MoodFlavor> moods, List<TraitNames> traits)
            {
                this.mBuff = buff;
                this.mTarget = target;
                this.mMoods = moods;
                this.mTraits = traits;
            }

            public BuffNames Buff
            {
                get { return this.mBuff; }
            }
            public BuffTarget Target
            {
                get { return this.mTarget; }
            }
            public List<MoodFlavor> Moods
            {
                get { return this.mMoods; }
            }
            public List<TraitNames> Traits
            {
                get { return this.mTraits; }
            }
        }
    }
}
