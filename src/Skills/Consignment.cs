/*
 * Keeps a Sim's consignment sales record: counts of sold and returned items, the highest sale
 * price, total earnings, a clamped reputation, and per-craft-type sale counts and takings. Sales
 * and returns arrive through the Track methods, which update these fields and re-test lifetime
 * opportunities whenever reputation changes. CreateSkillJournalInfo builds nested tracked-stat and
 * lifetime-opportunity objects that hold this skill and read its fields live. The per-type table
 * feeds a secondary journal tab whose columns match HeaderInfo. ExportContent and ImportContent
 * write and read the fields under fixed keys, and MergeTravelData copies them from another
 * instance.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.UI.ObjectPicker;
using StyledNotification = Sims3.UI.StyledNotification;

namespace Sims3.Gameplay.Skills
{
    public class Consignment : Skill
    {
        private const string kLocalizationKey = "Gameplay/Skills/Consignment";

        /// <summary>
        /// Upper clamp bound applied in TrackReputationChange. With the default values it equals
        /// the reputation opportunity target, so that opportunity completes only when reputation
        /// sits at this ceiling.
        /// </summary>
        [TunableComment("Range:  0+  Description:  The maximum reputation level")]
        [Tunable]
        private static float kReputationMaximum = 20000f;

        /// <summary>
        /// Lower clamp bound; a value from TrackReputationChange is never stored below it.
        /// </summary>
        [TunableComment("Range:  0-  Description:  The minimum reputation level")]
        [Tunable]
        private static float kReputationMinimum = -20000f;

        /// <summary>
        /// Thresholds in descending order, matched against reputation by ReputationTrackedStat.
        /// Index i pairs with kReputationNames[i], and the names array carries one extra entry used
        /// when reputation is below every threshold.
        /// </summary>
        [TunableComment("Range:  Array of ints  Description:  Define the thresholds for reputation levels")]
        [Tunable]
        private static float[] kReputationLevels = new float[8]
		{
			15000f,
			12000f,
			8000f,
			2000f,
			0f,
			-2000f,
			-8000f,
			-12000f
		};

        /// <summary>
        /// Suffixes appended to "Reputation" to form localization keys; the last entry is the
        /// fallback below the lowest threshold.
        /// </summary>
        [TunableComment("Range:  Array of strings  Description:  Define the level names for reputation levels")]
        [Tunable]
        private static string[] kReputationNames = new string[9]
		{
			"Impressive",
			"Excellent",
			"Good",
			"Decent",
			"Neutral",
			"Shady",
			"Bad",
			"Disgusting",
			"RockBottom"
		};

        /// <summary>
        /// Compared with &gt;= in OppReputationLifetimeOpportunityCompleted, as the other two
        /// targets are in their completion properties.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  0+  Description:  The required reputation to achieve the Reputation Lifetime Opportunity")]
        private static float kLifetimeOpportunityReputationTarget = 20000f;

        [TunableComment("Range:  0+  Description:  The required number of items sold to achieve the Sell X Items Lifetime Opportunity")]
        [Tunable]
        private static int kLifetimeOpportunityItemsSoldTarget = 500;

        [TunableComment("Range:  0+  Description:  The required amount of money made to achieve the Make X Simoleons Lifetime Opportunity")]
        [Tunable]
        private static int kLifetimeOpportunityMoneyMadeTarget = 50000;

        private const uint kHashOppMoneyMadeLifetimeOpportunityIsNew = 1552473888u;

        private const uint kHashOppItemsSoldLifetimeOpportunityIsNew = 1552473889u;

        private const uint kHashOppReputationLifetimeOpportunityIsNew = 1552473890u;

        private const uint kHashNumberOfItemsSold = 1552473891u;

        private const uint kHashNumberOfItemsReturnedUnsold = 1552473892u;

        private const uint kHashMostExpensiveItemSold = 1552473893u;

        private const uint kHashTotalAmountOfMoneyMade = 1552473894u;

        private const uint kHashReputation = 1552473895u;

        private const uint kHashNumberOfTypesSold = 1552473896u;

        /// <summary>
        /// Per craft type, First is the number of items sold and Second is the sum of their sell
        /// prices. It is null until Clone or ImportContent creates it, and both
        /// TrackConsignmentSale and the journal tab need it set.
        /// </summary>
        private PairedListDictionary<CraftType, Pair<int, int>> mNumberOfTypesSold;

        private int mNumberOfItemsSold = 0;

        private int mNumberOfItemsReturnedUnsold = 0;

        private int mMostExpensiveItemSold = 0;

        private int mTotalAmountOfMoneyMade = 0;

        /// <summary>
        /// Stored as read by ImportContent and MergeTravelData; only TrackReputationChange clamps
        /// it.
        /// </summary>
        private float mReputation = 0f;

        /// <summary>
        /// Neither list is saved; CreateSkillJournalInfo rebuilds both, and they are null until it
        /// runs.
        /// </summary>
        [Persistable(false)]
        private List<ITrackedStat> mTrackedStats;

        [Persistable(false)]
        private List<ILifetimeOpportunity> mLifetimeOpportunities;

        public float Reputation => mReputation;

        /// <summary>
        /// Prefixes the name with the skill's localization key and a colon, so "TabName" becomes
        /// "Gameplay/Skills/Consignment:TabName".
        /// </summary>
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString("Gameplay/Skills/Consignment:" + name, parameters);
        }

        public Consignment(SkillNames guid)
            : base(guid)
        {
        }

        private Consignment()
        {
        }

        /// <summary>
        /// Gives the clone its own empty per-type table to record sales into.
        /// </summary>
        public override Skill Clone(SimDescription owner)
        {
            Consignment consignment = (Consignment)base.Clone(owner);
            consignment.mNumberOfTypesSold = new PairedListDictionary<CraftType, Pair<int, int>>();
            return consignment;
        }

        /// <summary>
        /// Maps a craft type to its localized display name. A type without a case gives an empty
        /// string, which shows as a blank name cell in the tab.
        /// </summary>
        private static string GetCraftTypeName(CraftType craftType)
        {
            switch (craftType)
            {
                case CraftType.Book:
                    return LocalizeString("CraftTypeBook");
                case CraftType.Fish:
                    return LocalizeString("CraftTypeFish");
                case CraftType.Fruit:
                    return LocalizeString("CraftTypeFruit");
                case CraftType.Invention:
                    return LocalizeString("CraftTypeInvention");
                case CraftType.Nectar:
                    return LocalizeString("CraftTypeNectar");
                case CraftType.Painting:
                    return LocalizeString("CraftTypePainting");
                case CraftType.Photograph:
                    return LocalizeString("CraftTypePhotograph");
                case CraftType.Sculpture:
                    return LocalizeString("CraftTypeScultpure");
                default:
                    return string.Empty;
            }
        }

        public override bool IsVisibleInJournal()
        {
            return true;
        }

        /// <summary>
        /// Only counts the return; reputation and opportunities are left unchanged.
        /// </summary>
        public void TrackConsignmentReturn()
        {
            mNumberOfItemsReturnedUnsold++;
        }

        /// <summary>
        /// Folds one sale into the totals, the per-type table and reputation. For example, selling
        /// a painting for 300 when Painting holds (2, 500) stores (3, 800), raises the total by
        /// 300, and lifts the most expensive sale to 300 if it was lower.
        /// </summary>
        public void TrackConsignmentSale(IGameObject soldItem, int sellPrice, float reputationChange)
        {
            mNumberOfItemsSold++;
            mTotalAmountOfMoneyMade += sellPrice;
            mMostExpensiveItemSold = Math.Max(mMostExpensiveItemSold, sellPrice);
            CraftType? craftType = null;
            ICraft craft = soldItem as ICraft;
            if (craft != null)
            {
                craftType = craft.CraftType;
            }
            // Checked after ICraft, so an object with a sculpture component is filed as Sculpture
            // even if it reports another craft type. Objects matching neither are counted in the
            // totals but not in the table.
            if (soldItem.SculptureComponent != null)
            {
                craftType = CraftType.Sculpture;
            }
            if (craftType.HasValue)
            {
                // The result of TryGetValue is ignored: whatever pair it leaves in value,
                // including for a type not seen before, is incremented and written back under the
                // key.
                mNumberOfTypesSold.TryGetValue(craftType.Value, out Pair<int, int> value);
                mNumberOfTypesSold[craftType.Value] = new Pair<int, int>(value.First + 1, value.Second + sellPrice);
            }
            // Reputation is applied last, after the sale counters change, so the opportunity test
            // it triggers sees the new item and money totals.
            TrackReputationChange(reputationChange);
        }

        /// <summary>
        /// Adds the change and clamps the sum into the range from kReputationMinimum to
        /// kReputationMaximum; for example, 19000 plus 3000 stores 20000. The opportunity test then
        /// runs on the clamped value.
        /// </summary>
        public void TrackReputationChange(float change)
        {
            mReputation = MathUtils.Clamp(mReputation + change, kReputationMinimum, kReputationMaximum);
            TestForNewLifetimeOpp();
        }

        /// <summary>
        /// Rebuilds the unsaved journal lists. Each entry keeps a reference to this skill and reads
        /// its fields whenever queried, so the values stay current without a rebuild. The order of
        /// the Add calls is the order of the returned lists.
        /// </summary>
        public override void CreateSkillJournalInfo()
        {
            mTrackedStats = new List<ITrackedStat>();
            mTrackedStats.Add(new NumberOfItemsSoldTrackedStat(this));
            mTrackedStats.Add(new NumberOfItemsReturnedUnsoldTrackedStat(this));
            mTrackedStats.Add(new MostExpensiveItemSoldTrackedStat(this));
            mTrackedStats.Add(new TotalAmountOfMoneyMadeTrackedStat(this));
            mTrackedStats.Add(new ReputationTrackedStat(this));
            mLifetimeOpportunities = new List<ILifetimeOpportunity>();
            mLifetimeOpportunities.Add(new OppReputationLifetimeOpportunity(this));
            mLifetimeOpportunities.Add(new OppItemsSoldLifetimeOpportunity(this));
            mLifetimeOpportunities.Add(new OppMoneyMadeLifetimeOpportunity(this));
        }

        public override List<ITrackedStat> TrackedStats => mTrackedStats;

        /// <summary>
        /// Column headers for the per-type table in SecondaryTabs, in the same order as each row's
        /// cells: type name, items sold, money made. The first two columns get fixed widths, and
        /// page is not used.
        /// </summary>
        public override List<Sims3.UI.ObjectPicker.HeaderInfo> HeaderInfo(int page)
        {
            List<Sims3.UI.ObjectPicker.HeaderInfo> headers = new List<Sims3.UI.ObjectPicker.HeaderInfo>
			{
				new Sims3.UI.ObjectPicker.HeaderInfo("Gameplay/Skills/Consignment:ConsignedTypeName", "Gameplay/Skills/Consignment:ConsignedTypeTooltip", 125),
				new Sims3.UI.ObjectPicker.HeaderInfo("Gameplay/Skills/Consignment:NumberOfItemsSoldName", "Gameplay/Skills/Consignment:NumberOfItemsSoldToolTip", 275),
				new Sims3.UI.ObjectPicker.HeaderInfo("Gameplay/Skills/Consignment:TotalAmountOfMoneyMadeName", "Gameplay/Skills/Consignment:TotalAmountOfMoneyMadeTooltip")
			};
            return headers;
        }

        /// <summary>
        /// Builds one row per entry in the per-type table, in the table's own order, and wraps them
        /// in a single tab. A Sim who has sold no crafted items gets a tab with no rows.
        /// </summary>
        public override List<TabInfo> SecondaryTabs  {
            get
            {
                List<Sims3.UI.ObjectPicker.RowInfo> tableRows = new List<Sims3.UI.ObjectPicker.RowInfo>();
                foreach (KeyValuePair<CraftType, Pair<int, int>> numberOfTypeSold in mNumberOfTypesSold)
                {
                    List<Sims3.UI.ObjectPicker.ColumnInfo> columns = new List<Sims3.UI.ObjectPicker.ColumnInfo>();
                    columns.Add(new TextColumn(GetCraftTypeName(numberOfTypeSold.Key)));
                    List<Sims3.UI.ObjectPicker.ColumnInfo> obj = columns;
                    int first = numberOfTypeSold.Value.First;
                    obj.Add(new TextColumn(first.ToString()));
                    columns.Add(new MoneyColumn(numberOfTypeSold.Value.Second));
                    tableRows.Add(new RowInfo(null, columns));
                }
                List<TabInfo> tabs = new List<TabInfo>
                {
                    new TabInfo("coupon", LocalizeString("TabName"), tableRows)
                };
                return tabs;
            }
        }

        public override List<ILifetimeOpportunity> LifetimeOpportunities => mLifetimeOpportunities;

        /// <summary>
        /// Each completion flag compares a running value with its tunable target using &gt;=, so
        /// reaching the target exactly counts.
        /// </summary>
        public bool OppReputationLifetimeOpportunityCompleted => mReputation >= kLifetimeOpportunityReputationTarget;

        public bool OppItemsSoldLifetimeOpportunityCompleted => mNumberOfItemsSold >= kLifetimeOpportunityItemsSoldTarget;

        public bool OppMoneyMadeLifetimeOpportunityCompleted => mTotalAmountOfMoneyMade >= kLifetimeOpportunityMoneyMadeTarget;

        /// <summary>
        /// Reads the counters and reputation, falling back to zero for absent keys, and rebuilds
        /// the per-type table from a child stream. It then reads the opportunity new flags,
        /// defaulting to true, and finally defers to the base class.
        /// </summary>
        public override bool ImportContent(IPropertyStreamReader reader)
        {
            reader.ReadInt32(1552473891u, out mNumberOfItemsSold, 0);
            reader.ReadInt32(1552473892u, out mNumberOfItemsReturnedUnsold, 0);
            reader.ReadInt32(1552473893u, out mMostExpensiveItemSold, 0);
            reader.ReadInt32(1552473894u, out mTotalAmountOfMoneyMade, 0);
            reader.ReadFloat(1552473895u, out mReputation, 0f);
            mNumberOfTypesSold = new PairedListDictionary<CraftType, Pair<int, int>>();
            // The child holds the entry count under key 0, then one triple of craft type, count
            // and money under consecutive keys; two entries use keys 1 to 3 and 4 to 6.
            IPropertyStreamReader child = reader.GetChild(1552473896u);
            if (child != null)
            {
                // Without the child the table stays empty but not null.
                uint num = 0u;
                child.ReadInt32(num, out int numEntries, 0);
                for (int i = 0; i < numEntries; i++)
                {
                    child.ReadInt32(++num, out int craftType, int.MinValue);
                    child.ReadInt32(++num, out int numSold, 0);
                    child.ReadInt32(++num, out int moneySold, 0);
                    // An entry whose stored craft type is not a defined CraftType is dropped, but
                    // num has already advanced by three, so the following triples stay aligned.
                    if (Enum.IsDefined(typeof(CraftType), craftType))
                    {
                        mNumberOfTypesSold[(CraftType)craftType] = new Pair<int, int>(numSold, moneySold);
                    }
                }
            }
            reader.ReadBool(1552473890u, out mOppReputationLifetimeOpportunityIsNew, true);
            reader.ReadBool(1552473888u, out mOppMoneyMadeLifetimeOpportunityIsNew, true);
            reader.ReadBool(1552473889u, out mOppItemsSoldLifetimeOpportunityIsNew, true);
            return base.ImportContent(reader);
        }

        /// <summary>
        /// Writes under the same keys ImportContent reads. The per-type table goes into a child
        /// stream with its count first and one key per value, and it is committed before the flags
        /// and the base content are written.
        /// </summary>
        public override bool ExportContent(IPropertyStreamWriter writer)
        {
            writer.WriteInt32(1552473891u, mNumberOfItemsSold);
            writer.WriteInt32(1552473892u, mNumberOfItemsReturnedUnsold);
            writer.WriteInt32(1552473893u, mMostExpensiveItemSold);
            writer.WriteInt32(1552473894u, mTotalAmountOfMoneyMade);
            writer.WriteFloat(1552473895u, mReputation);
            IPropertyStreamWriter child = writer.CreateChild(1552473896u);
            uint num = 0u;
            child.WriteInt32(num, mNumberOfTypesSold.Count);
            foreach (KeyValuePair<CraftType, Pair<int, int>> numberOfTypeSold in mNumberOfTypesSold)
            {
                child.WriteInt32(++num, (int)numberOfTypeSold.Key);
                child.WriteInt32(++num, numberOfTypeSold.Value.First);
                child.WriteInt32(++num, numberOfTypeSold.Value.Second);
            }
            writer.CommitChild();
            writer.WriteBool(1552473890u, mOppReputationLifetimeOpportunityIsNew);
            writer.WriteBool(1552473888u, mOppMoneyMadeLifetimeOpportunityIsNew);
            writer.WriteBool(1552473889u, mOppItemsSoldLifetimeOpportunityIsNew);
            return base.ExportContent(writer);
        }

        /// <summary>
        /// After the base merge, takes over every counter, the reputation, the per-type table and
        /// the opportunity new flags from the other instance. The argument must be a Consignment,
        /// since the result of the as cast is used directly.
        /// </summary>
        public override void MergeTravelData(Skill skill)
        {
            base.MergeTravelData(skill);
            Consignment consignment = skill as Consignment;
            mNumberOfItemsSold = consignment.mNumberOfItemsSold;
            mNumberOfItemsReturnedUnsold = consignment.mNumberOfItemsReturnedUnsold;
            mMostExpensiveItemSold = consignment.mMostExpensiveItemSold;
            mTotalAmountOfMoneyMade = consignment.mTotalAmountOfMoneyMade;
            mReputation = consignment.mReputation;
            mNumberOfTypesSold = consignment.mNumberOfTypesSold;
            mOppItemsSoldLifetimeOpportunityIsNew = consignment.mOppItemsSoldLifetimeOpportunityIsNew;
            mOppMoneyMadeLifetimeOpportunityIsNew = consignment.mOppMoneyMadeLifetimeOpportunityIsNew;
            mOppReputationLifetimeOpportunityIsNew = consignment.mOppReputationLifetimeOpportunityIsNew;
        }

        /// <summary>
        /// Whether each lifetime opportunity is still marked new. The opportunity objects read and
        /// set these through IsNew, and the flags are saved and restored with the skill.
        /// </summary>
        private bool mOppReputationLifetimeOpportunityIsNew = true;

        private bool mOppItemsSoldLifetimeOpportunityIsNew = true;

        private bool mOppMoneyMadeLifetimeOpportunityIsNew = true;

        /// <summary>
        /// Each tracked stat holds the skill and formats one counter into its localized journal
        /// line on every read of Description.
        /// </summary>
        private class NumberOfItemsSoldTrackedStat : ITrackedStat
        {
            private Consignment mSkill;

            public string Description => LocalizeString("NumberOfItemsSold", mSkill.mNumberOfItemsSold);

            public NumberOfItemsSoldTrackedStat(Consignment skill)
            {
                mSkill = skill;
            }
        }

        private class NumberOfItemsReturnedUnsoldTrackedStat : ITrackedStat
        {
            private Consignment mSkill;

            public string Description => LocalizeString("NumberOfItemsReturnedUnsold", mSkill.mNumberOfItemsReturnedUnsold);

            public NumberOfItemsReturnedUnsoldTrackedStat(Consignment skill)
            {
                mSkill = skill;
            }
        }

        private class MostExpensiveItemSoldTrackedStat : ITrackedStat
        {
            private Consignment mSkill;

            public string Description => LocalizeString("MostExpensiveItemSold", mSkill.mMostExpensiveItemSold);

            public MostExpensiveItemSoldTrackedStat(Consignment skill)
            {
                mSkill = skill;
            }
        }

        private class TotalAmountOfMoneyMadeTrackedStat : ITrackedStat
        {
            private Consignment mSkill;

            public string Description => LocalizeString("TotalAmountOfMoneyMade", mSkill.mTotalAmountOfMoneyMade);

            public TotalAmountOfMoneyMadeTrackedStat(Consignment skill)
            {
                mSkill = skill;
            }
        }

        private class ReputationTrackedStat : ITrackedStat
        {
            private Consignment mSkill;

            public string Description
            {
                get
                {
                    // Starts from the name after the last threshold: index Math.Min(8, 8) = 8 with
                    // the default arrays, which is RockBottom. Math.Min keeps the index inside
                    // kReputationNames if it has no extra entry.
                    string repLevelName = LocalizeString("Reputation" + kReputationNames[Math.Min(kReputationLevels.Length, kReputationNames.Length - 1)]);
                    // Takes the first threshold the reputation meets. For example, 5000 fails
                    // 15000, 12000 and 8000, meets 2000 at index 3 and shows Decent, while -15000
                    // meets none and keeps RockBottom.
                    for (int i = 0; i < kReputationLevels.Length; i++)
                    {
                        if (mSkill.mReputation >= kReputationLevels[i])
                        {
                            repLevelName = LocalizeString("Reputation" + kReputationNames[i]);
                            break;
                        }
                    }
                    return LocalizeString("Reputation", repLevelName);
                }
            }

            public ReputationTrackedStat(Consignment skill)
            {
                mSkill = skill;
            }
        }

        /// <summary>
        /// Each opportunity wrapper exposes localized texts, a Completed flag from the skill's
        /// properties and an IsNew flag stored on the skill, so marking one as seen changes the
        /// saved skill state.
        /// </summary>
        private class OppReputationLifetimeOpportunity : ILifetimeOpportunity
        {
            private Consignment mSkill;

            public string Title => LocalizeString("ReputationLifetimeOpportunityTitle");

            public string RewardDescription => LocalizeString("ReputationLifetimeOpportunityDescription");

            public string AchievedDescription => LocalizeString("ReputationLifetimeOpportunityAchieved", mSkill.mSkillOwner);

            public bool IsNew
            {
                get
                {
                    return mSkill.mOppReputationLifetimeOpportunityIsNew;
                }
                set
                {
                    mSkill.mOppReputationLifetimeOpportunityIsNew = value;
                }
            }

            public bool Completed => mSkill.OppReputationLifetimeOpportunityCompleted;

            public OppReputationLifetimeOpportunity(Consignment skill)
            {
                mSkill = skill;
            }
        }

        /// <summary>
        /// Same shape as the reputation opportunity, with the item-count target passed into the
        /// reward text.
        /// </summary>
        private class OppItemsSoldLifetimeOpportunity : ILifetimeOpportunity
        {
            private Consignment mSkill;

            public string Title => LocalizeString("ItemsSoldLifetimeOpportunityTitle");

            public string RewardDescription => LocalizeString("ItemsSoldLifetimeOpportunityDescription", kLifetimeOpportunityItemsSoldTarget);

            public string AchievedDescription => LocalizeString("ItemsSoldLifetimeOpportunityAchieved", mSkill.mSkillOwner);

            public bool IsNew
            {
                get
                {
                    return mSkill.mOppItemsSoldLifetimeOpportunityIsNew;
                }
                set
                {
                    mSkill.mOppItemsSoldLifetimeOpportunityIsNew = value;
                }
            }

            public bool Completed => mSkill.OppItemsSoldLifetimeOpportunityCompleted;

            public OppItemsSoldLifetimeOpportunity(Consignment skill)
            {
                mSkill = skill;
            }
        }

        /// <summary>
        /// Same shape again, with the money target passed into the reward text.
        /// </summary>
        private class OppMoneyMadeLifetimeOpportunity : ILifetimeOpportunity
        {
            private Consignment mSkill;

            public string Title => LocalizeString("MoneyMadeLifetimeOpportunityTitle");

            public string RewardDescription => LocalizeString("MoneyMadeLifetimeOpportunityDescription", kLifetimeOpportunityMoneyMadeTarget);

            public string AchievedDescription => LocalizeString("MoneyMadeLifetimeOpportunityAchieved", mSkill.mSkillOwner);

            public bool IsNew
            {
                get
                {
                    return mSkill.mOppMoneyMadeLifetimeOpportunityIsNew;
                }
                set
                {
                    mSkill.mOppMoneyMadeLifetimeOpportunityIsNew = value;
                }
            }

            public bool Completed => mSkill.OppMoneyMadeLifetimeOpportunityCompleted;

            public OppMoneyMadeLifetimeOpportunity(Consignment skill)
            {
                mSkill = skill;
            }
        }
    }
}
