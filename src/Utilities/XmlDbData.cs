/*
 * Loads tuning XML into tables of rows whose columns are name/value strings. ReadData streams the
 * file through an XmlReader into the fast classes, where each run of adjacent same-named elements
 * under the root forms one table and the first of them becomes that table's default row.
 * ReadDataForUnitTest builds the same shape from an XmlDocument with XmlDataImp, which can also
 * merge modifier documents that add, update, change or delete rows by key. Every row lookup falls
 * back to its table's default row and then to the empty string, and the typed getters parse that
 * string.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Utilities
{
    /// <summary>
    /// Data structure to hold data read in from an xml file in the Tuning folder.
    /// </summary>
    public abstract class XmlDbData
    {
        /// <summary>
        /// Read the specified xml file from disk.
        /// </summary>
        /// <param name="file">Path to the file, relative to the TSData root folder.</param>
        /// <returns>XmlData object interface for accessing the read data.</returns>
        public static XmlDbData ReadData(string file)
        {
            // Same as the two-argument overload with the suppress flag off.
            return ReadData(file, false);
        }
        /// <summary>
        /// Read the specified xml file from disk.
        /// </summary>
        /// <param name="file">Path to the file, relative to the TSData root folder.</param>
        /// <param name="bSuppressLogs">Suppress log spam for certain warnings that are irrelevant
        /// during debugging, for instance if you know a file doesn't exist, you would not want
        /// the file-not-found warning.</param>
        /// <returns>XmlData object interface for accessing the read data.</returns>
        public static XmlDbData ReadData(string file, bool bSuppressLogs)
        {
            // The path is hashed into a resource key with a fixed type and passed to
            // Simulator.CountResources before reading. A null reader from Simulator.ReadXml gives
            // a null result rather than an empty object.
            ResourceKey key = new ResourceKey(ResourceUtils.HashString64(file), 0x1A3201CD, 0x00000000);
            Simulator.CountResources(key);

            XmlReader reader = Simulator.ReadXml(file);
            if (reader != null)
            {
                return XmlDbDataFast.Create(reader);
            }
            return null;
        }
        /// <summary>
        /// Read the specified xml file from disk.
        /// </summary>
        /// <param name="key">ResourceKey of the file, relative to the TSData root folder.</param>
        /// <param name="bSuppressLogs">Suppress log spam for certain warnings that are irrelevant
        /// during debugging, for instance if you know a file doesn't exist, you would not want
        /// the file-not-found warning.</param>
        /// <returns>XmlData object interface for accessing the read data.</returns>
        public static XmlDbData ReadData(ResourceKey key, bool bSuppressLogs)
        {
            // Unlike the path overload, nothing is counted; a null reader still gives null.
            XmlReader reader = Simulator.ReadXml(key);
            if (reader != null)
            {
                return XmlDbDataFast.Create(reader);
            }
            return null;
        }
        /// <summary>
        /// Read the specified xml file from memory.
        /// </summary>
        /// <param name="data">A parsed XML representation of the data file</param>
        /// <returns>XmlData object interface for accessing the read data.</returns>
        public static XmlDbData ReadDataForUnitTest(XmlDocument data)
        {
            if (data == null)
                return null;

            // Builds the DOM-based reader, whose class is the one that offers ApplyModifiers.
            return new XmlDataImp("DataForUnitTest", data);
        }

        /// <summary>
        /// Keyed by table element name; the default row of each table is kept apart from its Rows.
        /// </summary>
        public Dictionary<string, XmlDbTable> Tables;
        public string Name;

        #region Base Reader

        private class XmlDataImp : XmlDbData
        {
            public XmlDataImp(string name, XmlDocument data)
            {
                Name = name;
                Tables = new Dictionary<string, XmlDbTable>();
                // Each child of the root is one row element, and its name is its table's name. The
                // first element with a name creates the table as its default row, and later ones
                // are added as rows. Example: Trait, Trait, Buff gives table Trait with a default
                // row and one row, and table Buff with only a default row. Unlike the fast reader,
                // same-named elements need not be adjacent here.
                foreach (XmlNode table in data.DocumentElement.ChildNodes)
                {
                    if (!Tables.ContainsKey(table.Name))
                        Tables.Add(table.Name, new XmlTableImp(this, table.Name, table));
                    else
                        ((XmlTableImp)Tables[table.Name]).AddRow(table);
                }
            }

            #region Modifiers

            #region Public Methods

            /// <summary>
            /// Works in two passes: it first gathers ModificationSets per table name from all
            /// documents, then applies each table's sets in sorted order.
            /// </summary>
            public void ApplyModifiers(List<XmlDocument> modifiers)
            {
                // First, check for duplicates
                Dictionary<ulong, bool> uniqueIds = new Dictionary<ulong, bool>();
                Dictionary<string, List<ModificationSet>> tablesToModify = new Dictionary<string, List<ModificationSet>>();

                foreach (XmlDocument doc in modifiers)
                {
                    XmlAttribute instanceAttr = doc.DocumentElement.Attributes["id"];

                    if (instanceAttr != null)
                    {
                        ulong instance = 0;
                        // The root's id is parsed as hex, e.g. "1A" gives 26. A missing,
                        // unparsable or zero id drops the whole document, and a later document
                        // with an id already seen is skipped, so only the first one with each id
                        // counts.
                        try { instance = Convert.ToUInt64(instanceAttr.Value, 16); }
                        catch (Exception) { }

                        if (instance != 0)
                        {
                            if (!uniqueIds.ContainsKey(instance))
                            {
                                uniqueIds.Add(instance, true);
                                foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                                {
                                    // Children that are not usable Table elements parse to null
                                    // and are left out.
                                    ModificationSet set = ModificationSet.Parse(instance, node);
                                    if (set != null)
                                    {
                                        List<ModificationSet> setList;
                                        if (!tablesToModify.TryGetValue(set.Table, out setList))
                                        {
                                            setList = new List<ModificationSet>();
                                            tablesToModify.Add(set.Table, setList);
                                        }

                                        setList.Add(set);
                                    }
                                }
                            }
                        }
                    }
                }

                // Apply tuning modifications sorted by priority.
                foreach (KeyValuePair<string, List<ModificationSet>> modSet in tablesToModify)
                {
                    XmlDbTable table;
                    // Sets naming a table that was not loaded are dropped.
                    if (Tables.TryGetValue(modSet.Key, out table))
                    {
                        modSet.Value.Sort(SortFn);

                        string lastKey = null;
                        Dictionary<string, XmlDbRow> table2 = null;
                        foreach (ModificationSet set in modSet.Value)
                        {
                            // ok to do since sorted
                            if (set.Key != lastKey)
                            {
                                lastKey = set.Key;
                                // The index is rebuilt whenever the key column differs from the
                                // previous set's, so consecutive sets on the same key share one
                                // index. Their actions keep it in step with Rows by adding and
                                // removing entries.
                                table2 = BuildIndex(table, lastKey);
                            }
                            set.Apply(table, table2);
                        }
                    }
                }
            }

            #endregion Public Methods

            #region Private Methods

            /// <summary>
            /// Maps each row's key-column value to the row. Because the indexer falls back to the
            /// default row or the empty string, rows lacking the column all share that one entry,
            /// and for any repeated value the last row wins.
            /// </summary>
            private static Dictionary<string, XmlDbRow> BuildIndex(XmlDbTable table, string key)
            {
                Dictionary<string, XmlDbRow> index = new Dictionary<string, XmlDbRow>();
                foreach (XmlDbRow row in table.Rows)
                {
                    string val = row.GetString(key);
                    if (val != null)
                        index[val] = row;
                }
                return index;
            }

            /// <summary>
            /// Orders by priority descending, then key ascending, then file id ascending. For
            /// example, priorities 5 and 1 put the 5 first, and sets with equal priority and key
            /// apply in file-id order, so the higher id writes its values last.
            /// </summary>
            private static int SortFn(ModificationSet a, ModificationSet b)
            {
                if (a.Priority != b.Priority)
                    return b.Priority.CompareTo(a.Priority);

                if (a.Key != b.Key)
                    return a.Key.CompareTo(b.Key);

                return a.FileId.CompareTo(b.FileId);
            }

            #endregion Private Methods

            #region Modifier Type Hierarchy

            private interface IModifierAction
            {
                void Apply(XmlDbTable table, Dictionary<string, XmlDbRow> index);
            }

            /// <summary>
            /// One add, update or change of a row, found by the value of the set's key column.
            /// </summary>
            private class DataAction : IModifierAction
            {
                public enum ActionType
                {
                    Add,
                    Change,
                    Update,
                }

                string mKeyName;
                string mKeyValue;
                ActionType mType;
                Dictionary<string, string> mValues;

                /// <summary>
                /// Child element names map to their inner text, and a repeated name keeps the last
                /// text. A node with no child for the key column yields null, so the action is
                /// dropped.
                /// </summary>
                public static IModifierAction Parse(ActionType type, string key, XmlNode node)
                {
                    bool hasKey = false;

                    Dictionary<string, string> values = new Dictionary<string, string>();
                    foreach (XmlNode cNode in node.ChildNodes)
                    {
                        string name = cNode.Name;
                        string value = cNode.InnerText;
                        values[name] = value;

                        if (name == key)
                            hasKey = true;
                    }

                    if (!hasKey)
                        return null;

                    return new DataAction(type, key, values);
                }

                private DataAction(ActionType type, string key, Dictionary<string, string> values)
                {
                    mType = type;
                    mKeyName = key;
                    // Parse only constructs when values holds the key, so this lookup finds it.
                    mKeyValue = values[key];
                    mValues = values;
                }

                public void Apply(XmlDbTable table, Dictionary<string, XmlDbRow> index)
                {
                    XmlDbRow row;
                    index.TryGetValue(mKeyValue, out row);

                    // Existing row: Add leaves it untouched, while Update and Change overwrite
                    // only columns that the table's default row defines; other columns are
                    // ignored.
                    if (row != null)
                    {
                        if (mType == ActionType.Add)
                            return; // if it exists, don't add it.

                        // Rows in XmlDataImp tables are built as XmlRowImp, and this cast relies
                        // on that.
                        XmlRowImp iRow = (XmlRowImp)row;
                        foreach (KeyValuePair<string, string> kvp in mValues)
                        {
                            if (table.DefaultRow.Exists(kvp.Key))
                                iRow.SetValue(kvp.Key, kvp.Value);
                        }
                    }
                    else
                    {
                        // Missing row: Change does nothing, while Add and Update create a row
                        // holding only default-row columns. The new row goes into both the index
                        // and Rows, so later actions sharing the index see it.
                        if (mType == ActionType.Change)
                            return; // if it doesn't exist, don't update/change it.

                        Dictionary<string, string> values = new Dictionary<string, string>();
                        foreach (KeyValuePair<string, string> kvp in mValues)
                        {
                            if (table.DefaultRow.Exists(kvp.Key))
                                values.Add(kvp.Key, kvp.Value);
                        }

                        XmlRowImp newRow = new XmlRowImp(table, values);

                        index.Add(mKeyValue, newRow);
                        table.Rows.Add(newRow);
                    }
                }

                public override string ToString()
                {
                    return mType.ToString() + " " + mKeyValue;
                }
            }

            private class DeleteAction : IModifierAction
            {
                string mKeyName;
                string mKeyValue;

                /// <summary>
                /// The node's inner text is the key value of the row to delete; empty text yields
                /// no action.
                /// </summary>
                public static IModifierAction Parse(string key, XmlNode node)
                {
                    if (!string.IsNullOrEmpty(node.InnerText))
                        return new DeleteAction(key, node.InnerText);
                    else
                        return null;
                }

                private DeleteAction(string key, string value)
                {
                    mKeyName = key;
                    mKeyValue = value;
                }

                public void Apply(XmlDbTable table, Dictionary<string, XmlDbRow> index)
                {
                    XmlDbRow row;
                    index.TryGetValue(mKeyValue, out row);

                    if (row != null)
                    {
                        // Also dropped from the index, so later actions sharing it do not find the
                        // deleted row.
                        index.Remove(mKeyValue);
                        table.Rows.Remove(row);
                    }
                }

                public override string ToString()
                {
                    return "Delete " + mKeyValue;
                }
            }

            /// <summary>
            /// All actions from one Table element of one modifier document, together with the
            /// table, key column, document id and priority used for sorting.
            /// </summary>
            private class ModificationSet
            {
                public readonly string Table;
                public readonly string Key;
                public readonly ulong FileId;
                public readonly float Priority;

                private ModificationSet(ulong fileId, string table, string key, float priority)
                {
                    FileId = fileId;
                    Table = table;
                    Key = key;
                    Priority = priority;
                }

                public static ModificationSet Parse(ulong fileId, XmlNode node)
                {
                    // Only elements named Table with both name and key attributes produce a set. A
                    // priority that is missing or does not parse leaves 0.
                    if (node.Name == "Table")
                    {
                        XmlAttribute tableName = node.Attributes["name"];
                        XmlAttribute primary = node.Attributes["key"];
                        XmlAttribute priorityAttr = node.Attributes["priority"];

                        if ((tableName != null) && (primary != null))
                        {
                            float priority = 0;
                            if (priorityAttr != null)
                                float.TryParse(priorityAttr.Value, out priority);

                            ModificationSet newSet = new ModificationSet(fileId, tableName.Value, primary.Value, priority);

                            foreach (XmlNode action in node.ChildNodes)
                            {
                                IModifierAction newAction = null;
                                // Element names other than Add, Update, Change and Delete are
                                // skipped, as are actions whose Parse returned null.
                                switch (action.Name)
                                {
                                    case "Add":
                                        newAction = DataAction.Parse(DataAction.ActionType.Add, newSet.Key, action);
                                        break;
                                    case "Update":
                                        newAction = DataAction.Parse(DataAction.ActionType.Update, newSet.Key, action);
                                        break;
                                    case "Change":
                                        newAction = DataAction.Parse(DataAction.ActionType.Change, newSet.Key, action);
                                        break;
                                    case "Delete":
                                        newAction = DeleteAction.Parse(newSet.Key, action);
                                        break;
                                }

                                if (newAction != null)
                                    newSet.AddAction(newAction);
                            }

                            return newSet;
                        }
                    }

                    return null;
                }

                public void AddAction(IModifierAction action)
                {
                    mActions.Add(action);
                }

                public void Apply(XmlDbTable table, Dictionary<string, XmlDbRow> index)
                {
                    // Actions run in document order against the shared index.
                    foreach (IModifierAction action in mActions)
                    {
                        action.Apply(table, index);
                    }
                }

                List<IModifierAction> mActions = new List<IModifierAction>();
            }

            #endregion Modifier Type Hierarchy

            #endregion Modifiers
        }

        private class XmlTableImp : XmlDbTable
        {
            /// <summary>
            /// The node passed here becomes the default row; later same-named nodes go through
            /// AddRow.
            /// </summary>
            public XmlTableImp(XmlDbData database, string tableName, XmlNode defaultRowParent)
            {
                mDatabase = database;
                mName = tableName;
                Rows = new List<XmlDbRow>();
                mDefaultRow = new XmlRowImp(defaultRowParent, this);
            }

            public void AddRow(XmlNode rowParent)
            {
                Rows.Add(new XmlRowImp(rowParent, this));
            }

            public override string Name
            {
                get { return mName; }
            }

            public override XmlDbRow DefaultRow
            {
                get { return mDefaultRow; }
            }

            public override XmlDbData Database
            {
                get { return mDatabase; }
            }

            public XmlRowImp mDefaultRow;

            private string mName;
            private XmlDbData mDatabase;
        }

        private class XmlRowImp : XmlDbRow
        {
            /// <summary>
            /// Dictionary.Add throws if a row element has two children with the same name.
            /// </summary>
            public XmlRowImp(XmlNode rowParent, XmlDbTable table)
            {
                mTable = table;
                mRow = new Dictionary<string, string>(rowParent.ChildNodes.Count);
                foreach (XmlNode childNode in rowParent.ChildNodes)
                {
                    mRow.Add(childNode.Name, childNode.InnerText);
                }
            }

            public XmlRowImp(XmlDbTable table, Dictionary<string, string> values)
            {
                mTable = table;
                mRow = values;
            }

            /// <summary>
            /// Indexer assignment adds the column if it is new.
            /// </summary>
            public void SetValue(string column, string value)
            {
                mRow[column] = value;
            }

            // careful, this function doesn't check table default rows.
            protected override bool TryGetValueInternal(string column, out string value)
            {
                return mRow.TryGetValue(column, out value);
            }

            public override IEnumerable<string> ColumnNames
            {
                get { return mRow.Keys; }
            }

            /// <summary>
            /// Checks this row only and does not consult the default row, which is why DataAction
            /// calls it on DefaultRow to learn the table's columns.
            /// </summary>
            public override bool Exists(string column)
            {
                return mRow.ContainsKey(column);
            }

            Dictionary<string, string> mRow;
        }
        #endregion Base Reader
#region Fast Reader

        private class XmlDbDataFast : XmlDbData
        {
            public static XmlDbData Create(XmlReader reader)
            {
                XmlDbDataFast xmlData = new XmlDbDataFast();

                xmlData.Parse(reader);

                return xmlData;
            }
            /// <summary>
            /// Takes the root element's name as Name and steps inside it. Each table parse then
            /// consumes its run of elements until the root's end tag is reached.
            /// </summary>
            private void Parse(XmlReader reader)
            {
                Clear();

                reader.MoveToContent();
                Name = reader.Name;
                reader.ReadStartElement();
                reader.MoveToContent();

                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    XmlDbTable xmlTable = XmlDbTableFast.Create(reader, this);

                    // A table name that reappears after another table has intervened makes
                    // Tables.Add throw, because this reader groups only adjacent elements.
                    Tables.Add(xmlTable.Name, xmlTable);
                }
            }

            private void Clear()
            {
                Name = string.Empty;
                Tables = new Dictionary<string, XmlDbTable>();
            }
        }
#endregion Fast Reader
#region Base Fast Reader

        private class XmlDbTableFast : XmlDbTable
        {
            private XmlDbData mDatabase;
            private XmlDbRow mDefaultRow;
            private string mName;

            public override string Name
            {
                get { return this.mName; }
            }
            public override XmlDbRow DefaultRow
            {
                get { return this.mDefaultRow; }
            }
            public override XmlDbData Database
            {
                get { return this.mDatabase; }
            }

            public static XmlDbTable Create(XmlReader reader, XmlDbData database)
            {
                XmlDbTableFast xmlTable = new XmlDbTableFast();

                xmlTable.Parse(reader);
                // Assigned after Parse because Parse calls Clear, which resets mDatabase to null.
                xmlTable.mDatabase = database;

                return xmlTable;
            }
            private void Parse(XmlReader reader)
            {
                Clear();

                // The current element's name is the table name. The loop continues while the next
                // element has the same name, so the first differently named element or the root's
                // end tag ends this table.
                this.mName = reader.Name;

                do
                {
                    reader.ReadStartElement();
                    reader.MoveToContent();

                    // Example: Trait, Trait, Buff under the root gives this table a default row
                    // and one row, and leaves the reader on Buff for the next table.
                    XmlDbRow xmlRow = XmlDbRowFast.Create(reader, this);

                    // first one is always default values
                    if (this.mDefaultRow == null)
                        this.mDefaultRow = xmlRow;
                    else
                        this.Rows.Add(xmlRow);

                    // Consumes the row's end tag, then skips whitespace so the loop test sees the
                    // next element or the root's end tag.
                    reader.ReadEndElement();
                    reader.MoveToContent();
                } while ((reader.NodeType != XmlNodeType.EndElement) && (reader.Name == this.Name));
            }

            private void Clear()
            {
                this.mDatabase = null;
                this.mDefaultRow = null;
                this.mName = string.Empty;
                this.Rows = new List<XmlDbRow>();
            }
        }

        private class XmlDbRowFast : XmlDbRow
        {
            private Dictionary<string, string> mData;

            public static XmlDbRow Create(XmlReader reader, XmlDbTable table)
            {
                XmlDbRowFast xmlRow = new XmlDbRowFast();

                xmlRow.Parse(reader);
                // Assigned after Parse because Clear nulls mTable.
                xmlRow.mTable = table;

                return xmlRow;
            }
            private void Parse(XmlReader reader)
            {
                Clear();

                // Reads the child elements of one row until that row's end tag. An element with no
                // content gives the empty string, and a repeated column name keeps the last value.
                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    string key = reader.Name;
                    reader.ReadStartElement();

                    // Empty items have no content node, so expect the EndElement directly
                    string value = string.Empty;
                    if (reader.NodeType != XmlNodeType.EndElement)
                    {
                        value = reader.ReadContentAsString();
                    }

                    reader.ReadEndElement();

                    this.mData[key] = value;
                    reader.MoveToContent();
                }

            }
            private void Clear()
            {
                this.mTable = null;
                this.mData = new Dictionary<string, string>();
            }

            #region XmlDbRow Members

            public override bool Exists(string column)
            {
                return this.mData.ContainsKey(column);
            }

            public override IEnumerable<string> ColumnNames
            {
                get { return this.mData.Keys; }
            }

            protected override bool TryGetValueInternal(string column, out string value)
            {
                return this.mData.TryGetValue(column, out value);
            }

            #endregion
        }

        #endregion Base Fast Reader
    }

    #region Data Table

    public abstract class XmlDbTable
    {
        /// <summary>
        /// Holds only the non-default rows; the default row is kept apart in DefaultRow.
        /// </summary>
        public List<XmlDbRow> Rows;

        #region Properties
        public abstract string Name { get; }
        public abstract XmlDbRow DefaultRow { get; }
        public abstract XmlDbData Database { get; }
        #endregion
    }

    #endregion Data Table
    #region Data Row

    /// <summary>
    /// Subclasses supply only the column lookup, and every getter here reads through the indexer,
    /// so each one sees the default-row fallback.
    /// </summary>
    public abstract class XmlDbRow
    {
        protected static bool sReportWarnings = false;

        protected XmlDbTable mTable;

        protected abstract bool TryGetValueInternal(string column, out string value);

        public abstract IEnumerable<string> ColumnNames { get; }

        public abstract bool Exists(string column);

        #region Public Properties
        public XmlDbTable Table
        {
            get { return this.mTable; }
        }
        /// <summary>
        /// Returns the string value of the specified column name from this row.
        /// </summary>
        public string this[string columnName]
        {
            // Example: if the default row has Cost 10 and this row has no Cost, the result is
            // "10"; if neither has it, the result is the empty string. For a default row,
            // Table.DefaultRow is the row itself.
            get
            {
                string value;

                if (TryGetValueInternal(columnName, out value) || Table.DefaultRow.TryGetValueInternal(columnName, out value))
                    return value;
                else
                {
                    return string.Empty;
                }
            }
        }

        #endregion Public Properties

        #region Public Methods
        public string GetString(string column)
        {
            return this[column];
        }

        public List<string> GetStringList(string column, char delimiter)
        {
            return GetStringList(column, delimiter, true);
        }

        /// <summary>
        /// Only space characters are removed, then the text is split. For example, "a, b,c" on ','
        /// gives a, b, c, or a, " b", c when removal is off. An empty or missing value gives an
        /// empty list.
        /// </summary>
        public List<string> GetStringList(string column, char delimiter, bool bRemoveWhitespaces)
        {
            string list = this[column];
            if (string.IsNullOrEmpty(list))
                return new List<string>();

            if (bRemoveWhitespaces)
                list = list.Replace(" ", string.Empty);

            return new List<string>(list.Split(delimiter));
        }
        public int GetInt(string column, int failureValue)
        {
            // A missing column reaches ParserFunctions as the empty string, together with
            // failureValue.
            return ParserFunctions.ParseInt(this[column], failureValue);
        }

        public uint GetUInt(string column, uint failureValue)
        {
            return ParserFunctions.ParseUInt(this[column], failureValue);
        }

        public ulong GetUlong(string column, ulong failureValue)
        {
            return ParserFunctions.ParseUlong(this[column], failureValue);
        }

        public float GetFloat(string column, float failureValue)
        {
            return ParserFunctions.ParseFloat(this[column], failureValue);
        }

        public bool TryGetEnum<T>(string column, out T value, T defaultValue)
            where T : struct
        {
            return ParserFunctions.TryParseEnum<T>(this[column], out value, defaultValue, true);
        }

        public T GetEnum<T>(string column, T defaultValue)
            where T : struct
        {
            T value;
            // The parse's return value is discarded; whatever it leaves in value is returned.
            ParserFunctions.TryParseEnum<T>(this[column], out value, defaultValue, true);
            return value;
        }

        // This is used to test if We are looking for a dlc version, and the local computer has the requiste dlc.
        public bool IsInstalled(string column)
        {
            // The column is read as a ProductVersion, with BaseGame passed as the default.
            return GameUtils.IsInstalled(GetEnum<ProductVersion>(column, ProductVersion.BaseGame));
        }

        // Returns true if the current user is registered for the product enum passed into this function.
        public bool IsRegistered(string column)
        {
            return GameUtils.IsProductRegistered(GetEnum<ProductVersion>(column, ProductVersion.BaseGame));
        }

        public bool GetBool(string column)
        {
            return ParserFunctions.ParseBool(this[column]);
        }

        public bool GetIsNonEmpty(string column)
        {
            // A value inherited from the default row also counts as non-empty.
            return (this[column] != string.Empty);
        }

        public ulong GetHex(string column)
        {
            return ParserFunctions.ParseHex(this[column]);
        }

        public float GetTime(string column)
        {
            return ParserFunctions.ParseTime(this[column]);
        }

        public Type GetClassType(string column)
        {
            string typeName = this[column];
            if (typeName.Length <= 0)
                return null;

            typeName = typeName.Replace(" ", string.Empty);

            // Spaces are stripped first. Type.GetType with a name that is not assembly-qualified
            // searches only the calling assembly and mscorlib, and a name it cannot resolve gives
            // null.
            Type type = Type.GetType(typeName);
            if (type == null)
                return null;

            return type;
        }

        // The following methods assume the failure value is 0, which is normally the desired behavior.
        public int GetInt(string column)
        {
            return GetInt(column, 0);
        }

        public uint GetUInt(string column)
        {
            return GetUInt(column, 0);
        }

        public ulong GetUlong(string column)
        {
            return GetUlong(column, 0);
        }

        public float GetFloat(string column)
        {
            return GetFloat(column, 0);
        }

        #endregion Public Methods
    }

    #endregion Data Row
}
