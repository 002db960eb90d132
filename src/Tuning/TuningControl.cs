/*
 * Applies values from XML tuning data to static members marked with TunableAttribute, in loaded
 * assemblies that themselves carry that attribute. GameplayInitialize either replays a cached flat
 * list of entries through TuneObject or scans assemblies through FindTunables. Assemblies loaded
 * later are scanned through the OnAssembliesLoaded handler. TryMemberData parses simple values and
 * arrays directly and recurses into complex types. While sTuningEntries is non-null, TryMemberData
 * records each assignment so the list can be saved to the cache; both static collections exist
 * only during that caching scan.
 */
namespace Sims3.Gameplay.Tuning
{
	using System;
	using System.Xml;
	using System.Reflection;
	using System.Collections;
	using System.Collections.Generic;
	using Sims3.SimIFace;
	
	public class TuningControl
	{
		/// <summary>
		/// Flat record of assignments made during a caching scan, each parent placed before its
		/// children as TuneObject expects; null outside that scan, which turns recording off.
		/// </summary>
		static List<TuningEntry> sTuningEntries;
		/// <summary>
		/// Interning table shared by the TuningEntry constructors so equal member names and values
		/// reuse one object in the saved list.
		/// </summary>
		static Hashtable sValueCache;

		public static void GameplayInitialize()
		{
			if (CacheManager.IsCachingEnabled)
			{
				if (LoadCachedTuning())
				{
					// A successful replay returns before the event subscription below, so
					// assemblies loaded later in this session are not scanned.
					return;
				}
				// Creating these collections before the scan is what switches recording on in
				// TryMemberData.
				sTuningEntries = new List<TuningEntry>();
				sValueCache = new Hashtable();
			}

			FindTunables(false);

			if (CacheManager.IsCachingEnabled)
			{
				// The key must match the one LoadCachedTuning reads; nulling the collections
				// afterwards stops recording for assemblies tuned later through the event.
				CacheManager.SaveTuningData("TuningControl", sTuningEntries);
				sTuningEntries = null;
				sValueCache = null;
			}

			Simulator.OnAssembliesLoaded += TuneAssemblies;
		}
				
		public static void GameplayShutdown()
		{
			Simulator.OnAssembliesLoaded -= TuneAssemblies;
		}
				
		static bool LoadCachedTuning()
		{
			object loadedData = CacheManager.LoadTuningData("TuningControl");
			List<TuningEntry> tuningData = loadedData as List<TuningEntry>;

			// Anything other than a List<TuningEntry>, including null, counts as a miss and leads
			// to a full scan.
			if (tuningData != null)
			{
				try
				{
					// Top-level entries are static members, so replay starts with a null target
					// over the whole list; an exception escaping here also falls back to a full
					// scan.
					TuneObject(null, tuningData, 0, tuningData.Count);
				}
				catch (Exception)
				{
					return false;
				}

				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Replays a flattened entry list into baseObject. An entry with mSubEntries of N owns the
		/// next N entries, which tune the object read from that member, so index skips them even
		/// when the member fails to resolve. For example, entries [A(sub 2), a1, a2, B] tune a1 and a2 on A's
		/// value, then set A, then B.
		/// </summary>
		static void TuneObject (object baseObject, List<TuningEntry> tuningEntries, int index, int limit)
		{
			while (index < limit)
			{
				TuningEntry tuneData = tuningEntries[index++];
				object value = tuneData.mData;
				int subIndex = index;
				index += tuneData.mSubEntries;

				// Errors are caught per entry, so one entry that fails to resolve or assign does
				// not stop the rest of the replay.
				try
				{
					if (tuneData.mIsProperty)
					{
						PropertyInfo pi = tuneData.mType.GetProperty(tuneData.mFieldName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
						if (tuneData.mSubEntries > 0)
						{
							// The member's current value is read, its children are written into
							// it, and it is then written back, which matters when the value is a
							// boxed struct copy.
							value = pi.GetValue(baseObject, null);
							TuneObject(value, tuningEntries, subIndex, subIndex + tuneData.mSubEntries);
						}

						pi.SetValue(baseObject,value,null);
					}
					else
					{
						FieldInfo fi = tuneData.mType.GetField(tuneData.mFieldName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
						if (tuneData.mSubEntries > 0)
						{
							value = fi.GetValue(baseObject);
							TuneObject(value, tuningEntries, subIndex, subIndex + tuneData.mSubEntries);
						}

						fi.SetValue(baseObject,value);
					}
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Builds path\ShortName_0x&lt;16 hex digits&gt;.xml from the text after the last dot plus
		/// a 64-bit hash of the full name; for example "A.B.Foo" in path "p" gives "p\Foo_0x"
		/// followed by the hash.
		/// </summary>
		public static string XmlFileName (string path, string className)
		{
			// Take off any namespace (it makes for easier reading in explorer)
			int lastIndex = className.LastIndexOf(".");
			string fileName = "";
			if (lastIndex == -1)
				fileName = className;
			else
				fileName = className.Substring(lastIndex+1);

			// Add 64-bit hashcode of class name to file name.  This avoids conflicts if two classes
			// in different namespaces happen to have the same name.
			ulong hash = ResourceUtils.HashString64(className);
			fileName = fileName + "_0x" + String.Format("{0:x16}",hash);

			// Combine with path and file extension
			fileName = path + "\\" + fileName + ".xml";
			return fileName;
		}

		static bool TestMemberForTunableAttribute (MemberInfo mi, object obj)
		{
			// The true argument makes inherited attributes count as well.
			return mi.GetCustomAttributes(typeof(TunableAttribute), true).Length > 0;
		}

		static void FindTunables (bool updatedValues)
		{
			//find tunable attributes in game client
			Assembly[] assemblyList = AppDomain.CurrentDomain.GetAssemblies();
			TuneAssemblies(assemblyList, updatedValues);
		}

		static void TuneAssemblies (Assembly[] assemblyList)
		{
			TuneAssemblies(assemblyList, false);
		}

		static void TuneAssemblies (Assembly[] assemblyList, bool updatedValues)
		{
			foreach (Assembly assembly in assemblyList)
			{
				//only look at assemblies that have the TunableAttribute
				if (assembly.GetCustomAttributes(typeof(TunableAttribute), true).Length == 0)
					continue;
				
				Type[] typeArray = null;
				try
				{
					typeArray = assembly.GetTypes();
				}
				catch (Exception)
				{
					AssemblyName assemblyName = new AssemblyName(assembly.FullName);
					string msg = "TuningControl: GetTypes failed for '" + assemblyName.Name + "' - this assembly may be dependent on another that was not loaded";
					// A type load failure aborts the whole scan with a message naming the assembly
					// instead of skipping it.
					throw new ApplicationException(msg);
				}

				//find all members of all classes in all assemblies with a TunableAttribute
				foreach (Type t in typeArray)
				{
					XmlDocument xmldoc = null;
					bool xmlUpdated = false;
					string fileName = null;

					// Only static members are scanned at this level, so TryMemberData starts with
					// a null target object.
					MemberInfo[] members = t.FindMembers(MemberTypes.Field | MemberTypes.Property,
						BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic,
						new MemberFilter(TestMemberForTunableAttribute), null);

					foreach (MemberInfo mi in members)
					{
						// The XML name is the reflected type's full name, cut at any comma, and it
						// is loaded on the first tunable member, so types without tunables load no
						// XML.
						if (fileName == null)
						{
							fileName = mi.ReflectedType.FullName;
							int commaIndex = fileName.IndexOf(",");
							if (commaIndex != -1)
								fileName = fileName.Substring(0, commaIndex);
						}

						if (xmldoc == null)
						{
							try
							{
								xmldoc = Simulator.LoadXML(fileName);
							}
							finally
							{
							}
						}

						if (xmldoc != null && xmldoc.DocumentElement != null)
						{
							// Every top-level member's lookup starts at the first child element of
							// the document root.
							TryMemberData(xmldoc, mi, xmldoc.DocumentElement.SelectSingleNode("*") as XmlElement, null, ref xmlUpdated);
						}
					}
				}
			}
		}

		/// <summary>
		/// Reads one member's value from XML and assigns it to o, which is null for static members.
		/// Simple types, enums and one-dimensional arrays of them are parsed from a "value"
		/// attribute; other types are complex: the current value is read, each public member of its
		/// type is tuned recursively, and the value is written back.
		/// </summary>
		static void TryMemberData (XmlDocument doc, MemberInfo mi, XmlElement currentElement, object o, ref bool xmlUpdated)
		{
			// All exceptions are caught below, so a bad value, a missing element or a failed
			// conversion skips this member without affecting its siblings.
			try
			{
				PropertyInfo pi = mi as PropertyInfo;
				FieldInfo fi = mi as FieldInfo;
				Type dataType = null;

				// Indexed properties get no dataType, so the FindMembers call throws and the
				// member is skipped.
				if (pi != null && pi.GetIndexParameters().GetLength(0) == 0)
				{
					dataType = pi.PropertyType;
				}
				else if (fi != null)
				{
					dataType = fi.FieldType;
				}

				//find out if we are a complex data type
				MemberInfo[] dataMembers = dataType.FindMembers(MemberTypes.Field | MemberTypes.Property,
					BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null);

				//get out if we aren't a complex type
				ReflectionTypeFlags flags = SimIFace.Reflection.GetTypeClassification(dataType);
				Type arrayType = ((flags & ReflectionTypeFlags.ElementArray) > 0) ? dataType.GetElementType() : null;
				ReflectionTypeFlags arrayFlags = SimIFace.Reflection.GetTypeClassification(arrayType);
				// Simple means the listed primitives, string, an enum, an array whose element is
				// one of those, or any type with no public members.
				if (dataMembers.Length == 0
					|| dataType == typeof(System.Single)
					|| dataType == typeof(System.Int32)
					|| dataType == typeof(System.UInt32)
					|| dataType == typeof(System.Int64)
					|| dataType == typeof(System.UInt64)
					|| dataType == typeof(System.String)
					|| dataType == typeof(System.Boolean)
					|| (flags & ReflectionTypeFlags.Enum) > 0
					|| ((flags & ReflectionTypeFlags.ElementArray) > 0 && (arrayType == typeof(System.Single)
					|| arrayType == typeof(System.Int32)
					|| arrayType == typeof(System.UInt32)
					|| arrayType == typeof(System.Int64)
					|| arrayType == typeof(System.UInt64)
					|| arrayType == typeof(System.String)
					|| arrayType == typeof(System.Boolean)
					|| (arrayFlags & ReflectionTypeFlags.Enum) > 0
					)))
				{
					//try to get our child element out
					XmlElement childElement = null;
					string val = "";
					// Outside a Current_Tuning element, a missing child is appended from the
					// member's current value, so the XML gains a default entry and nothing is
					// assigned.
					if (currentElement == null || currentElement.Name != "Current_Tuning")
					{
						childElement = (XmlElement)currentElement.GetElementsByTagName(mi.Name)[0];
						if (childElement == null)
						{
							val = GetTunableValue(mi, o);
							AddNewAttributeNode (currentElement, mi, val);
							xmlUpdated = true;
							return;
						}
					}
					else
					{
						// Inside Current_Tuning, a missing child falls back to the same-named
						// element under the document root's last child.
						childElement = (XmlElement)currentElement.GetElementsByTagName(mi.Name)[0];
						if (childElement == null)
						{
							childElement = (XmlElement)((XmlElement)doc.DocumentElement.LastChild).GetElementsByTagName(mi.Name)[0];
						}
					}

					//get the field value from the xml
					if (childElement != null)
					{
						// GetAttribute returns an empty string when the attribute is absent; a
						// string member then gets "", while a numeric conversion of "" throws and
						// the member is skipped.
						val = childElement.GetAttribute("value");
					}
					else
					{
						// When there is no element here, the member is skipped.
						return;
					}

					object data = null;
					//now write the value to our field/property
					if (dataType == typeof(System.Single))
					{
						data = Convert.ToSingle(val);
					}
					else if (dataType == typeof(System.Int32))
					{
						data = Convert.ToInt32(val);
					}
					else if (dataType == typeof(System.UInt32))
					{
						data = Convert.ToUInt32(val);
					}
					else if (dataType == typeof(System.Int64))
					{
						data = Convert.ToInt64(val);
					}
					else if (dataType == typeof(System.UInt64))
					{
						data = Convert.ToUInt64(val);
					}
					else if (dataType == typeof(System.String))
					{
						data = val;
					}
					else if (dataType == typeof(System.Boolean))
					{
						data = Convert.ToBoolean(val);
					}
					else if ((flags & ReflectionTypeFlags.Enum) > 0)
					{
						// When the parse fails, the member is skipped.
						if (!Gameplay.Utilities.ParserFunctions.TryParseEnumType(dataType, val, out data, true))
							return;
					}
					else if ((flags & ReflectionTypeFlags.ElementArray) > 0)
					{
						// Arrays with more than one dimension are skipped.
						if (dataType.GetArrayRank() > 1)
							return;
						// Arrays are comma-separated and empty items are dropped, so "1, ,2" gives
						// two elements. An item that fails to parse skips the member.
						string[] vals = val.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
						Array dataArr = null;
						dataArr = Array.CreateInstance(arrayType, vals.Length);
						for (int i = 0; i < vals.Length; i++)
						{
							// Trimming lets "1, 2" parse, matching the ", " separator
							// GetTunableValue writes.
							vals[i] = vals[i].Trim();
							if (arrayType == typeof(System.Single))
							{
								dataArr.SetValue(Convert.ToSingle(vals[i]), i);
							}
							else if (arrayType == typeof(System.Int32))
							{
								dataArr.SetValue(Convert.ToInt32(vals[i]), i);
							}
							else if (arrayType == typeof(System.UInt32))
							{
								dataArr.SetValue(Convert.ToUInt32(vals[i]), i);
							}
							else if (arrayType == typeof(System.Int64))
							{
								dataArr.SetValue(Convert.ToInt64(vals[i]), i);
							}
							else if (arrayType == typeof(System.UInt64))
							{
								dataArr.SetValue(Convert.ToUInt64(vals[i]), i);
							}
							else if (arrayType == typeof(System.String))
							{
								dataArr.SetValue(vals[i], i);
							}
							else if (arrayType == typeof(System.Boolean))
							{
								dataArr.SetValue(Convert.ToBoolean(vals[i]), i);
							}
							else if ((arrayFlags & ReflectionTypeFlags.Enum) > 0)
							{
								object enumData;
								if (!Gameplay.Utilities.ParserFunctions.TryParseEnumType(arrayType, vals[i], out enumData, true))
									return;
								dataArr.SetValue(enumData, i);
							}
							else
							{
								//return if they are unsupported array elements
								return;
							}
						}
						data = dataArr;
					}
					// Simple values are recorded with zero sub-entries, so replay just assigns the
					// stored value.
					if (fi != null)
					{
						fi.SetValue(o, data);
						if (sTuningEntries != null)
							sTuningEntries.Add(new TuningEntry(fi, data, 0, sValueCache));
					}
					else if (pi != null)
					{
						pi.SetValue(o, data, null);
						if (sTuningEntries != null)
							sTuningEntries.Add(new TuningEntry(pi, data, 0, sValueCache));
					}
				}
				else
				{
					// A placeholder entry is appended before the children record theirs and
					// replaced once their count is known, keeping parent-before-children order.
					object data = null;
					if (fi != null)
					{
						data = fi.GetValue(o);
						if (sTuningEntries != null)
							sTuningEntries.Add(new TuningEntry());
					}
					else if (pi != null)
					{
						data = pi.GetValue(o, null);
						if (sTuningEntries != null)
							sTuningEntries.Add(new TuningEntry());
					}
					// The count taken after the placeholder makes tuningEntry - 1 its index; for
					// example, two simple children plus a complex child with one child of its own
					// add four entries, so mSubEntries becomes 4.
					int tuningEntry = sTuningEntries != null ? sTuningEntries.Count : 0;
					//if we're still here, we have complex data that we need to set recursively
					foreach (MemberInfo member in dataMembers)
					{
						PropertyInfo pi2 = member as PropertyInfo;
						FieldInfo fi2 = member as FieldInfo;
						Type dataType2 = null;

						//this is so we don't recurse when we have a custom class that is the same
						// eg. dataType = FormattingFlags.FormattingFlags
						if (pi2 != null && pi2.CanWrite && pi2.GetIndexParameters().GetLength(0) == 0)
						{
							dataType2 = pi2.PropertyType;
						}
						else if (fi2 != null)
						{
							dataType2 = fi2.FieldType;
						}

						if (dataType != dataType2 && dataType2 != null)
						{
							//try to get our child element out
							XmlElement childElement = (XmlElement)currentElement.GetElementsByTagName(mi.Name)[0];
							if (childElement == null)
							{
								childElement = (XmlElement)((XmlElement)doc.DocumentElement.LastChild).GetElementsByTagName(mi.Name)[0];
							}
							TryMemberData(doc, member, childElement, data, ref xmlUpdated);
						}
					}
					if (fi != null)
					{
						// Writing back after the children are set matters for value types, where
						// data is a boxed copy.
						fi.SetValue(o, data);
						if (sTuningEntries != null)
							sTuningEntries[tuningEntry - 1] = new TuningEntry(fi, null, sTuningEntries.Count - tuningEntry, sValueCache);
					}
					else if (pi != null)
					{
						pi.SetValue(o, data, null);
						if (sTuningEntries != null)
							sTuningEntries[tuningEntry - 1] = new TuningEntry(pi, null, sTuningEntries.Count - tuningEntry, sValueCache);
					}
				}
			}
			catch (Exception)
			{
				// this is not an error now
				if (currentElement != null)
				{
					string str = currentElement.Name;
				}
			}
		}

		/// <summary>
		/// Appends an element named after the member with a value attribute, the same shape
		/// TryMemberData reads back.
		/// </summary>
		static void AddNewAttributeNode (XmlElement ele, MemberInfo mi, string value)
		{
			XmlNode node = ele.OwnerDocument.CreateNode(XmlNodeType.Element, mi.Name, "");
			XmlAttribute att = (XmlAttribute)ele.OwnerDocument.CreateNode(XmlNodeType.Attribute, "value", "");
			att.Value = value;
			node.Attributes.Append(att);
			ele.AppendChild(node);
		}

		/// <summary>
		/// Formats the member's current value in the text form TryMemberData parses; array items
		/// are joined with ", ", so {1,2,3} gives "1, 2, 3" and an empty array gives an empty
		/// string.
		/// </summary>
		static string GetTunableValue (MemberInfo mi, object obj)
		{
			string val = "";

			FieldInfo fi = mi as FieldInfo;
			PropertyInfo pi = mi as PropertyInfo;
			if (fi != null)
			{
				if (fi.FieldType.IsArray)
				{
					Array o = fi.GetValue(obj) as Array;
					foreach (object obj2 in o)
					{
						val += obj2.ToString() + ", ";
					}
					if (val.Length > 2)
					{
						val = val.Substring(0,val.Length - 2);
					}
				}
				else
				{
					val = fi.GetValue(obj).ToString();
				}
			}
			else if (pi != null && pi != null)
			{
				if (pi.PropertyType.IsArray)
				{
					Array o = pi.GetValue(obj, null) as Array;
					foreach (object obj2 in o)
					{
						val += obj2.ToString() + ", ";
					}
					if (val.Length > 2)
					{
						val = val.Substring(0,val.Length - 2);
					}
				}
				else
				{
					val = pi.GetValue(obj,null).ToString();
				}
			}
			return val;
		}

		/// <summary>
		/// One recorded assignment: the type and member name to resolve by reflection, whether it
		/// is a property, the count of following entries that belong to it, and the value to set.
		/// </summary>
		struct TuningEntry
		{
			public Type mType;
			public string mFieldName;
			public bool mIsProperty;
			public int mSubEntries;
			public object mData;

			public TuningEntry(FieldInfo fieldInfo, object data, int subEntries, Hashtable valueCache)
			{
				// ReflectedType is the type the member was found through, which replay searches
				// with FlattenHierarchy.
				mType = fieldInfo.ReflectedType;
				// Names are interned as self-mapped keys in the same table as values, so every
				// entry for a member named "Speed" shares one string.
				mFieldName = (string)valueCache[fieldInfo.Name];
				if (mFieldName == null)
				{
					mFieldName = fieldInfo.Name;
					valueCache.Add(mFieldName, mFieldName);
				}
				mIsProperty = false;
				mSubEntries = subEntries;
				mData = data;
				if (data != null)
				{
					// Equal values resolve to the first instance stored, so two boxed ints of 5
					// end up as the same object.
					mData = valueCache[data];
					if (mData == null)
					{
						valueCache.Add(data, data);
						mData = data;
					}
				}
			}

			public TuningEntry(PropertyInfo propertyInfo, object data, int subEntries, Hashtable valueCache)
			{
				mType = propertyInfo.ReflectedType;
				mFieldName = (string)valueCache[propertyInfo.Name];
				if (mFieldName == null)
				{
					mFieldName = propertyInfo.Name;
					valueCache.Add(mFieldName, mFieldName);
				}
				mIsProperty = true;
				mSubEntries = subEntries;
				mData = data;
				if (data != null)
				{
					mData = valueCache[data];
					if (mData == null)
					{
						valueCache.Add(data, data);
						mData = data;
					}
				}
			}

			public override int GetHashCode ()
			{
				// The hash is the plain sum of the parts, with the property flag adding 1 and the
				// sub-entry count added directly.
				return mType.GetHashCode() + mFieldName.GetHashCode() +
					(mIsProperty ? 1 : 0) + mSubEntries + (mData != null ? mData.GetHashCode() : 0);
			}
		}
	}
}
