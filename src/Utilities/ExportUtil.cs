using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;

namespace Sims3.Gameplay.Utilities
{
	/// <summary>
	/// A single place for static object/Id conversion methods for OnExport/OnImport.
	/// </summary>
	public static class ExportUtil
	{
		/// <summary>
		/// Same as the Sims3.Simulator version but converts straight to 
		/// an object id for you and supports null values.
		/// </summary>
		public static void WriteObject(ObjectIdTable objIdTable, IPropertyStreamWriter writer, uint key, IScriptLogic obj)
		{
			if (obj == null || obj.Proxy == null)
			{
				// -1 is written as the marker for a null object or an object with no proxy.
				writer.WriteInt32(key, -1);
				return;
			}

			writer.WriteInt32(key, objIdTable.AddId(obj.Proxy.ObjectId));
		}

		/// <summary>
		/// Same as the Sims3.Simulator version, but outputs null for those
		/// rare cases where the provided ObjectGuid turns out to be invalid.
		/// </summary>
		public static bool ReadObject<T> (ObjectIdTable objIdTable, IPropertyStreamReader reader, uint key, out T obj) where T : class, IScriptLogic
		{
			int id;
			// A missing key reads as id 0 and returns false.
			if (!reader.ReadInt32(key, out id, 0))
			{
				obj = default(T);
				return false;
			}

			ObjectGuid guid = objIdTable[id];

			// An invalid guid means a null reference was saved. This still counts as a successful
			// read.
			if (!guid.IsValid)
			{
				obj = default(T);
				return true;
			}

			IScriptProxy proxy = Simulator.GetProxyPreInit(guid);
			if (proxy == null)
			{
				obj = default(T);
				return false;
			}

			IScriptLogic script = proxy.Target;
			if (script == null)
			{
				obj = default(T);
				return false;
			}

			// If the target is not of type T, obj is null and the method returns false.
			obj = script as T;
			if (obj == null)
			{
				return false;
			}

			return true;
		}
	}
}
