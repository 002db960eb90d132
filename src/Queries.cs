/*
 * Wraps the engine's SimIFace.Queries lookups in typed helpers that count or fetch live objects of
 * a given type. A lookup can be narrowed to a lot, a room on that lot, a sphere around a point or
 * the global set, and there are also footprint and object-overlap searches. Each getter passes
 * typeof(T) to the engine and turns a null engine result into an empty array, so callers can loop
 * over it without a null check. Overloads taking a Lot read lot.LotId, so that argument must not
 * be null.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using Sims3.Gameplay.Utilities;


namespace Sims3.Gameplay
{
	public static class Queries
	{
		/// <summary>
		/// Turns script tasks into the objects they drive. Each task that is an IScriptProxy adds
		/// its Target when that target is a T; all other tasks are skipped, so the list can be
		/// shorter than the input. A null array yields an empty list.
		/// </summary>
		private static List<T> ToObjects<T>(ITask[] tasks) where T : class
		{
			if (tasks == null)
			    return new List<T>();

		    // Capacity is set to the task count, which is the largest size the result can reach.
		    List<T> objects = new List<T>(tasks.Length);

		    foreach (ITask task in tasks)
		    {
		        IScriptProxy proxy = task as IScriptProxy;

		        if (proxy != null)
		        {
		            T t = proxy.Target as T;
		            if (t != null) { objects.Add(t); }
		        }
		    }
		    return objects;
		}

		public static uint CountObjects<T>() where T : class
		{
			return SimIFace.Queries.CountObjects(typeof(T));
		}

		public static uint CountObjects<T>(Lot lot) where T : class
		{
			return SimIFace.Queries.CountObjects(typeof(T), lot.LotId);
		}

		public static uint CountObjects<T>(Lot lot, int roomId) where T : class
		{
			return SimIFace.Queries.CountObjects(typeof(T), lot.LotId, roomId);
		}

		public static uint CountObjects<T>(Vector3 center, float radius) where T : class
		{
			return SimIFace.Queries.CountObjects(typeof(T), center, radius);
		}

		public static uint CountGlobalObjects<T>() where T : class
		{
			return SimIFace.Queries.CountGlobalObjects(typeof(T));
		}

		public static T[] GetObjects<T>() where T : class
		{
            Array retVal = SimIFace.Queries.GetObjects(typeof(T));
            // Null from the engine becomes a zero-length T[] rather than being passed on, and the
            // other generic getters below do the same.
            if (retVal != null)
                return retVal as T[];
            else
                return new T[0];
        }

		public static T[] GetObjects<T>(Lot lot) where T : class
		{
            Array retVal = SimIFace.Queries.GetObjects(typeof(T), lot.LotId);
            if (retVal != null)
                return retVal as T[];
            else
                return new T[0];
		}

		public static Array GetObjects(Type type)
		{
			return SimIFace.Queries.GetObjects(type);
		}

		public static uint CountObjects(Type type, ulong lotId)
		{
			return SimIFace.Queries.CountObjects(type, lotId);
		}

		public static Array GetObjects(Type type, Lot lot)
		{
		    Array objs = SimIFace.Queries.GetObjects(type, lot.LotId);

		    // Here the empty fallback is built with Array.CreateInstance, so its element type is
		    // the type passed in, and callers can cast it to that array type.
		    return objs ?? Array.CreateInstance(type, 0);
		}

		public static T[] GetObjects<T>(Lot lot, int roomId) where T : class
		{
            Array retVal = SimIFace.Queries.GetObjects(typeof(T), lot.LotId, roomId);
            if (retVal != null)
                return retVal as T[];
            else
                return new T[0];
		}

		public static T[] GetObjects<T>(Vector3 center, float radius) where T : class
		{
            Array retVal = SimIFace.Queries.GetObjects(typeof(T), center, radius);
            if (retVal != null)
                return retVal as T[];
            else
                return new T[0];
		}

		public static T[] GetGlobalObjects<T>() where T : class
		{
            Array retVal = SimIFace.Queries.GetGlobalObjects(typeof(T));
            if (retVal != null)
                return retVal as T[];
            else
                return new T[0];
		}

		/// <summary>
		/// Asks the engine for Sims that intersect the footprint with this name hash on the object
		/// objId. The result is cast to Sim[] because typeof(Sim) is the type requested.
		/// </summary>
		public static Sim[] GetSimsIntersectingFootprint(ObjectGuid objId, uint footprintNameHash, float simRadius)
        {
            Array retVal = SimIFace.Queries.GetSimsIntersectingFootprint(typeof(Sim), objId, footprintNameHash, simRadius);
            if (retVal != null)
                return retVal as Sim[];
            else
                return new Sim[0];
		}

		public static GameObject[] GetObjectsIntersectingObject(ObjectGuid objId)
		{
            Array retVal = SimIFace.Queries.GetObjectsIntersectingObject(typeof(GameObject), objId);
            if (retVal != null)
                return retVal as GameObject[];
            else
                return new GameObject[0];
		}
	}
}
