/*
 * Builds an XML report for a script exception. The constructor records the proxy, the exception
 * and the time. Init then finds the acting object, its interaction target and the interaction
 * name, first from the proxy and the Sim's current interaction, then from "Actor", "Target" and
 * "Interaction" entries in the exception's Data. WriteMiniScriptError and WriteFullScriptError
 * reset the depth limit and both tables, seed mGuids with object ids and call WriteError.
 * WriteError fills the file the simulator creates with the exception text and build data, and full
 * reports add a reflection dump of every seeded object and of the event tracker. That dump walks
 * fields recursively and gives each printed object an index, so a repeat becomes a back-reference.
 */
using System;
using System.Collections;
using System.Text;
using System.Reflection;
using Sims3.Gameplay.Abstracts;
using Sims3.SimIFace;
using Sims3.Gameplay.Interfaces;
using Sims3.Metadata;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.EventSystem;
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.UI;

namespace Sims3.Gameplay.Utilities
{
    public class ScriptError
    {
        /*
        * *** IMPORTANT: If you change the version here, add another entry to the Version enum below!
        */
        public const Version sCurrentVersion = Version.SCRIPTERROR_VERSION_3_1;

        /// <summary>
        /// The Version attribute holds the integer value of sCurrentVersion, not its name, so
        /// version 3.1 is written as "6".
        /// </summary>
        public enum Version
        {
            SCRIPTERROR_VERSION_1_0 = 1,
            SCRIPTERROR_VERSION_1_1 = 2,
            SCRIPTERROR_VERSION_2_0 = 3,
            SCRIPTERROR_VERSION_2_1 = 4,
            SCRIPTERROR_VERSION_3_0 = 5,
            SCRIPTERROR_VERSION_3_1 = 6,
        }

        /// <summary>
        /// Maximum number of parent objects to write in the hierarchy of an object. For example, if
        /// it is 3, then the writing will only go 3 levels deep before forcing a return. 20
        /// is a reasonable amount.
        /// </summary>
        private int mMaxRecursionDepth;
        /// <summary>
        /// Depth limit for full reports: GetObjectFieldData writes depths 0 through 20 and replaces
        /// anything deeper with a comment.
        /// </summary>
        private const int kFullErrorRecursionDepth = 20;
        /// <summary>
        /// Depth limit for mini reports when the constructor got no override.
        /// </summary>
        private const int kMiniErrorRecursionDepth = 0;

        private IScriptProxy mSimProxy;
        private Exception mException;
        private DateTime mErrorTime;

        /// <summary>
        /// -1 means no override; the constructor stores any other depth. Only WriteMiniScriptError
        /// reads this, because full reports always use kFullErrorRecursionDepth.
        /// </summary>
        private int mRecursionDepthOverride = -1;

        /// <summary>
        /// The object running the script when the error happened. Init fills it from the proxy or
        /// from the exception's "Actor" entry.
        /// </summary>
        public IGameObject mSimulatingObject;
        /// <summary>
        /// After Init this is either the exception's "Interaction" string or empty, never null,
        /// which matters because GetInteractionObjectText compares it with "".
        /// </summary>
        public string mInteraction = "";
        public IGameObject mGameObject;

        /// <summary>
        /// Table of all objects we've already written to the uber error file. Prevents
        /// infinite recursion and too-big files.
        /// </summary>
        private Hashtable mGuids = new Hashtable();
        /// <summary>
        /// Mapping of indices for the objects we've printed, uses a hash table for speed
        /// </summary>
        private Hashtable mPrintedObjects = new Hashtable();

        /// <summary>
        /// Pass -1 as depth to keep the mini report's default limit.
        /// </summary>
        public ScriptError(IScriptProxy p, Exception e, int depth)
        {
            mSimProxy = p;
            mException = e;
            mErrorTime = DateTime.Now;
            if (depth != -1)
            {
                mRecursionDepthOverride = depth;
            }

            Init();
        }

        /// <summary>
        /// Associate any game objects with the error we exist to write. 
        /// </summary>
        public void Init()
        {
            if (mSimProxy != null)
            {
                // The proxy's object id is the first source for the acting object.
                mSimulatingObject = GameObject.GetObject(mSimProxy.ObjectId);
            }

            Sim s = mSimulatingObject as Sim;
            if (s != null)
            {
                if (s.CurrentInteraction != null)
                {
                    // When the actor is a Sim with a current interaction, that interaction's
                    // target becomes the object it was interacting with.
                    mGameObject = s.CurrentInteraction.Target;
                }
            }

            if (mSimulatingObject == null && mException != null)
            {
                // Data entries only fill gaps left by the proxy and the Sim. Their values are
                // unboxed straight to ulong, so they must be stored as ulong.
                if (mException.Data.Contains("Actor"))
                {
                    ObjectGuid g = new ObjectGuid((ulong)mException.Data["Actor"]);
                    mSimulatingObject = GameObject.GetObject(g);
                }
            }

            if (mGameObject == null && mException != null)
            {
                if (mException.Data.Contains("Target"))
                {
                    ObjectGuid g = new ObjectGuid((ulong)mException.Data["Target"]);
                    mGameObject = GameObject.GetObject(g);
                }
            }

            this.mInteraction = null;
            if (mException != null)
            {
                if (mException.Data.Contains("Interaction"))
                {
                    // The as cast leaves mInteraction null when the entry is not a string, and the
                    // next check turns that into "".
                    this.mInteraction = mException.Data["Interaction"] as string;
                }
            }

            if (this.mInteraction == null)
            {
                this.mInteraction = "";
            }
        }

        public IScriptProxy Proxy { get { return this.mSimProxy; } }
        public Exception Exception { get { return this.mException; } }

        private string WriteError(bool isFullError)
        {
            uint length = 0;
            // The simulator creates the output file and reports its size through length. The file
            // name is returned even when length is 0, and in that case nothing is written.
            string errorFileName = Simulator.CreateScriptErrorFile(ref length);

            
            if (length > 0)
            {
                CustomXmlWriter xmlWriter = new CustomXmlWriter(length);
                xmlWriter.WriteStartDocument();
                // The root element records the format version, whether this is a full or mini
                // report, and the depth limit in force.
                xmlWriter.WriteStartElement("ScriptError", new CustomXmlAttribute("Version", ((int)sCurrentVersion).ToString()), new CustomXmlAttribute("Type", isFullError ? "FullScriptError" : "MiniScriptError"), new CustomXmlAttribute("MaxRecursionDepth", mMaxRecursionDepth.ToString()));

                //write out the exception data
                string exception = GetErrorText();
                // Only the exception text is escaped here, since it holds free-form message and
                // stack trace text.
                exception = Escape(exception);

                xmlWriter.WriteElementString("ExceptionData", exception);

                //write out the game data
                this.GetGameData(xmlWriter);

                // Object and event data go only into full reports; a mini report ends after the
                // exception and game data.
                if (isFullError)
                {
                    //write out every object in the sim
                    DumpAllObjects(xmlWriter);

                    GetMiscData(xmlWriter);
                }

                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndDocument();
            }

            return errorFileName;
        }

        public string WriteMiniScriptError()
        {
            // The default is set again on every call, so a limit from an earlier full report does
            // not carry over.
            this.mMaxRecursionDepth = kMiniErrorRecursionDepth;
            if (this.mRecursionDepthOverride != -1)
            {
                this.mMaxRecursionDepth = this.mRecursionDepthOverride;
            }
            // Both tables are cleared so that indices and seeded ids from an earlier write do not
            // leak into this one.
            mGuids.Clear();
            mPrintedObjects.Clear();

            if (mSimProxy != null)
            {
                // Only the acting proxy and the interaction target are seeded here, not every
                // object in the simulation.
                mGuids[mSimProxy.ObjectId] = true;
            }

            if (mGameObject != null)
            {
                mGuids[mGameObject.ObjectId] = true;
            }

            return WriteError(false);
        }

        public string WriteFullScriptError()
        {
            mMaxRecursionDepth = kFullErrorRecursionDepth;

            mGuids.Clear();
            mPrintedObjects.Clear();

            // Every live ITask is seeded, so each task-backed object is dumped once under
            // ObjectData and referenced by guid everywhere else.
            ITask[] tasks = SimIFace.Queries.GetObjects(typeof(ITask)) as ITask[];
            foreach (ITask t in tasks)
            {
                mGuids.Add(t.ObjectId, true);
            }

            return WriteError(true);
        }

        private void GetMiscData(CustomXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("EventSystem");
            // The event tracker goes through the same reflection walk from depth 0, so it shares
            // printed-object indices with the object dump.
            GetObjectFieldData(xmlWriter, EventTracker.Instance, 0);
            xmlWriter.WriteEndElement();
        }

        #region GameData
        private void GetGameData(CustomXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("GameData");
            //write out build data
            xmlWriter.WriteElementString("BuildType", SimIFace.Environment.BuildType + " " + SimIFace.Environment.CLRType);
            xmlWriter.WriteElementString("CommandLine", GameUtils.GetGenericString(GenericStringID.BuildInfoCommandLine));
            //programatically grab the build data from the game
            string tags = GameUtils.GetGenericString(GenericStringID.BuildInfoTags);
            string tagValues = GameUtils.GetGenericString(GenericStringID.BuildInfoTagValues);
            char[] splitwith = { '\n' };
            // Tags and values are paired by position after splitting on newlines.
            string[] tg = tags.Split(splitwith);
            string[] tgv = tagValues.Split(splitwith);
            for (int i = 0; i < tg.Length; i++)
            {
                // Each tag becomes an element name, so colons are removed and spaces become
                // underscores: "Some Tag:" becomes "Some_Tag".
                tg[i] = tg[i].Replace(":", "");
                tg[i] = tg[i].Replace(" ", "_");
            }
            // Only as many pairs as the shorter list holds are written: 5 tags with 4 values give
            // 4 elements.
            int count = tg.Length > tgv.Length ? tgv.Length : tg.Length;
            for (int i = 0; i < count; i++)
            {
                xmlWriter.WriteElementString(tg[i], tgv[i]);
            }
            xmlWriter.WriteEndElement();
        }
        #endregion

        #region DumpAllObjects
        private void DumpAllObjects(CustomXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("ObjectData");

            // The loop runs over the seeded ids, so the order is the Hashtable's and not the order
            // in which objects were created.
            foreach (ObjectGuid g in this.mGuids.Keys)
            {
                IGameObject obj = GameObject.GetObject(g);
                if (obj == null)
                {
                    // Ids whose object can no longer be found are skipped.
                    continue;
                }

                Type type = obj.GetType();

                Sim s = obj as Sim;

                xmlWriter.WriteStartElement("Object");
                // The guid is printed as 16 hex digits, the same format RecursionCase uses, so
                // references can be searched for.
                xmlWriter.WriteElementString("Guid", string.Format("{0:X16}", g.mValue));
                xmlWriter.WriteElementString("ObjectType", type.ToString());
                if (s != null)
                {
                    xmlWriter.WriteStartElement("SimData");
                    xmlWriter.WriteElementString("Name", s.Name);
                    // For Sims, the names of the active animation clips are listed.
                    AnimationUtil.ActiveClips clips = AnimationUtil.GetActiveClips(s.ObjectId);
                    for (uint i = 0; i < clips.Count; i++)
                    {
                        ClipInfo clipInfo = clips[i];
                        xmlWriter.WriteElementString("ActiveAnimation", clipInfo.mName);
                    }
                    xmlWriter.WriteEndElement();
                }
                GetObjectFieldData(xmlWriter, obj, 0);
                xmlWriter.WriteEndElement(); //end of object
            }

            xmlWriter.WriteEndElement();
        }

        private void GetObjectFieldData(CustomXmlWriter xmlWriter, object obj, int depth)
        {
            // A depth above the limit writes only a comment. With a limit of 20, depth 21 is the
            // first level that is cut off.
            if (depth > mMaxRecursionDepth)
            {
                xmlWriter.WriteComment(string.Format("Maximum recursion depth of {0} has been hit", mMaxRecursionDepth));
                return;
            }

            Type type = obj.GetType();

            ReflectionTypeFlags flags = Reflection.GetTypeClassification(type);

            ulong guid = GetObjectGuid(obj);

            // An index is assigned unless the object is classified as both IScriptProxy and
            // IGameObject and its guid is not seeded. Such objects are expanded with no index and
            // no duplicate check.
            if (guid != ObjectGuid.InvalidObjectGuid.Value || (flags & ReflectionTypeFlags.IScriptProxy) == 0 || (flags & ReflectionTypeFlags.IGameObject) == 0)
            {
                if (mPrintedObjects.ContainsKey(obj))
                {
                    // A repeat, including one from a cycle, becomes a comment pointing to the
                    // first copy's index instead of being written again. The Hashtable matches
                    // keys by Equals and GetHashCode.
                    uint index = (uint)mPrintedObjects[obj];
                    xmlWriter.WriteComment(string.Format("this object has already been written, search for object index 0x{0:X8}", index));
                    return;
                }
                // Indices follow insertion order: the first object gets 0x00000000, the second
                // 0x00000001.
                uint count = (uint)mPrintedObjects.Count;
                mPrintedObjects.Add(obj, count);
                xmlWriter.WriteElementString("ObjectIndex", string.Format("0x{0:X8}", count));
            }
            while (type != null)
            {
                // Writes one MemberFields element per class level, from the runtime type upward,
                // each tagged with the current depth.
                xmlWriter.WriteStartElement("MemberFields", new CustomXmlAttribute("Type", type.FullName), new CustomXmlAttribute("Depth", depth.ToString()));
                WriteMemberData(xmlWriter, obj, depth, type);
                xmlWriter.WriteEndElement();

                //advance to the parent class.
                type = type.BaseType;

                // The walk stops below System.Object, which has no instance fields.
                if (type == null || type == typeof(object))
                {
                    // Done.
                    break;
                }

                // For value types the walk stops at System.ValueType, so neither it nor
                // System.Object is written.
                if (type == typeof(System.ValueType))
                {
                    return;
                }
            }
        }

        private void WriteMemberData(CustomXmlWriter xmlWriter, object obj, int depth, Type type)
        {
            FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

            foreach (FieldInfo field in fields)
            {
                xmlWriter.WriteStartElement("Field", new CustomXmlAttribute("Name", field.Name), new CustomXmlAttribute("Type", field.FieldType.ToString()));
                object fieldValue = field.GetValue(obj);

                if (fieldValue == null)
                {
                    xmlWriter.WriteElementString("Value", "null");
                }
                else
                {
                    // The kind of field is checked in this order: null, then any ICollection, then
                    // a declared type with more than one instance field, then ToString for
                    // everything else.
                    ICollection collection = fieldValue as ICollection;
                    // This uses the declared field type, not the runtime type of the value. A
                    // field declared as object, or as a type with one field, is written with
                    // ToString whatever it holds.
                    FieldInfo[] fieldFields = field.FieldType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

                    //hashtables, vectors, etc.
                    if (collection != null)
                    {
                        // Collections and nested objects go one level deeper, and that level is
                        // what the depth limit counts.
                        GetCollectionData(xmlWriter, collection, depth + 1);
                    }
                    else if (fieldFields.Length > 1 && field.FieldType != typeof(string))
                    {
                        //avoid infinite recursion with an object's IScriptProxy guid.
                        RecursionCase(xmlWriter, fieldValue, depth + 1);
                    }
                    else
                    {
                        //int, bool, enum, etc.

                        xmlWriter.WriteElementString("Value", fieldValue.ToString());
                    }
                }
                xmlWriter.WriteEndElement();
            }
        }

        private void RecursionCase(CustomXmlWriter xmlWriter, object obj, int depth)
        {
            ulong guid = GetObjectGuid(obj);
            Type type = obj.GetType();

            // Objects with no seeded guid are expanded in place.
            if (guid == ObjectGuid.InvalidObjectGuid.Value)
            {
                GetObjectFieldData(xmlWriter, obj, depth);
                return;
            }
            // Seeded objects are written only as a guid reference, because DumpAllObjects writes
            // their fields once under ObjectData. This also keeps the walk from looping back
            // through the proxy.
            xmlWriter.WriteElementString("IGameObject", String.Format("{0:X16}", guid));
            xmlWriter.WriteComment("search for the above guid to find the data for this object");

        }

        private void GetCollectionData(CustomXmlWriter xmlWriter, ICollection collection, int depth)
        {
            // Count is written even for empty collections, which get no entries.
            xmlWriter.WriteStartElement("Collection", new CustomXmlAttribute("Count", collection.Count.ToString()));

            if (collection.Count > 0)
            {
                int index = 0;
                foreach (object collValue in collection)
                {
                    // Index counts every entry, nulls included, so positions match the
                    // collection's enumeration order.
                    CustomXmlAttribute[] attributes = new CustomXmlAttribute[] { new CustomXmlAttribute("Index", (index++).ToString()) };
                    if (collValue == null)
                    {
                        xmlWriter.WriteElementString("CollectionEntry", "null", attributes);
                    }
                    else
                    {
                        xmlWriter.WriteStartElement("CollectionEntry", attributes);
                        xmlWriter.WriteElementString("Type", collValue.GetType().ToString());
                        // Entries stay at the depth the caller passed in. For a Hashtable, each
                        // entry is a DictionaryEntry whose key and value are walked as its fields.
                        GetObjectFieldData(xmlWriter, collValue, depth);
                        xmlWriter.WriteEndElement();
                    }
                }
            }

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Returns the proxy's id only for game objects whose proxy id is seeded in mGuids.
        /// Everything else gets the invalid guid value, which callers treat as "expand inline".
        /// </summary>
        private ulong GetObjectGuid(object obj)
        {
            IGameObject gameobj = obj as IGameObject;
            if (gameobj != null)
            {
                if (gameobj.Proxy != null)
                {
                    if (mGuids.ContainsKey(gameobj.Proxy.ObjectId))
                    {
                        ObjectGuid guid = gameobj.Proxy.ObjectId;
                        return guid.Value;
                    }
                }
            }

            return ObjectGuid.InvalidObjectGuid.Value;
        }
        #endregion
        private static string Escape(string text)
        {
            // & is replaced first; replacing it later would turn the &lt; produced for "<" into
            // &amp;lt;.
            text = text.Replace("&", "&amp;");
            text = text.Replace("<", "&lt;");
            text = text.Replace(">", "&gt;");
            text = text.Replace("\"", "&quot;");
            text = text.Replace("'", "&apos;");
            return text;
        }

        #region Text 
        private string GetErrorText()
        {
            string simulator = GetSimulatingObjectText();
            string interaction = GetInteractionObjectText();
            string exception = GetExceptionText();
            // Four lines: acting object, interaction object, interaction name (possibly empty),
            // then message and stack trace.
            return simulator + System.Environment.NewLine +
                   interaction + System.Environment.NewLine +
                   mInteraction + System.Environment.NewLine +
                   exception;
        }

       
        public string GetExceptionText()
        {
            if (mException != null)
            {
                // The message comes first, then the stack trace on a new line.
                return mException.Message + System.Environment.NewLine + mException.StackTrace;
            }
            else
            {
                return "exception is null";
            }
        }

        public string GetSimulatingObjectText()
        {
            if (mSimulatingObject != null)
            {
                Sim simulatingSim = mSimulatingObject as Sim;
                if (simulatingSim != null)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("Sim name ");
                    // Appending the Sim writes its ToString text.
                    sb.Append(simulatingSim);
                    // LotCurrent is null for a Sim or object with no current lot, such as one held
                    // in an inventory.
                    sb.AppendFormat(" guid: {0:x} currently on lot #{1}: ", simulatingSim.ObjectId,
                                    simulatingSim.LotCurrent != null ? (object)simulatingSim.LotCurrent.LotId : "none");
                    sb.Append(simulatingSim.LotCurrent != null ? simulatingSim.LotCurrent.Name : "");
                    return sb.ToString();
                }
                else
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("Simulating Object ");
                    sb.Append(mSimulatingObject.GetType().FullName);
                    // Actors that are not Sims are described by full type name, hex guid, and lot
                    // id or "none".
                    sb.AppendFormat(", guid:{0:x} on lot#{1}", mSimulatingObject.ObjectId,
                                    mSimulatingObject.LotCurrent != null ? (object)mSimulatingObject.LotCurrent.LotId : "none");
                    return sb.ToString();
                }
            }
            return "simulating object is null";
        }

        public string GetInteractionObjectText()
        {
            // Either an interaction name or a target object is enough to start building this text.
            if (mInteraction != "" || mGameObject != null)
            {
                StringBuilder sb = new StringBuilder();
                if (mInteraction != "")
                {
                    sb.Append("Interaction name: ");
                    sb.Append(mInteraction);
                }
                if (mGameObject != null)
                {
                    sb.Append(" Interacting with ");
                    sb.Append(mGameObject.GetType().FullName);
                    sb.AppendFormat(", guid:{0:x}", mGameObject.ObjectId);
                    return sb.ToString();
                }
            }
            return "unable to obtain an interaction object";
        }
        #endregion
    }
}
