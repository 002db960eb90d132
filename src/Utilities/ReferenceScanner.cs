using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Utilities
{
  /// <summary>
  /// Breadth-first reference walk from statics and simulator objects. Call Reset between searches,
  /// because the visited set, results and count persist.
  /// </summary>
  public class ReferenceScanner
  {
    private List<ReferenceRecord> mOpenList = new List<ReferenceRecord>();
    private ReferenceHashtable mScannedObjects = new ReferenceHashtable();
    public List<ReferenceRecord> ReferencingObjects = new List<ReferenceRecord>();

    private object mSearchObject;

    private MatchPredicate mPredicate;

    private uint mReferenceCount;

    /// <summary>
    /// Basic object membership oriented search.
    /// </summary>
    /// <param name="obj">Candidate reference object</param>
    /// <returns>
    /// <code>true</code> if the object has an inbound reference from any of the predefined
    /// roots, <code>false</code> otherwise.
    /// </returns>
    public bool Find(object obj)
    {
      // Value types are copied when boxed, so no reference could ever equal them. The search
      // returns false at once.
      if (obj.GetType().IsValueType)
      {
        return false;
      }

      mSearchObject = obj;

      // This stores the predicate and runs the whole scan. Every match increments mReferenceCount,
      // so true means at least one referencing path was found.
      return Find(DefaultPredicate);
    }

    /// <summary>
    /// Customizable search, allows for advanced search functionality.
    /// </summary>
    /// <param name="predicate"><code>MatchPredicate</code> instance.</param>
    /// <returns>
    /// <code>true</code> if any predefined root has a reference to the object that satisfies
    /// the predicate.
    /// </returns>
    public bool Find(MatchPredicate predicate)
    {
      mPredicate = predicate;

      GatherRootObjects();

      while (mOpenList.Count > 0)
      {
        // The queue is taken from the front, so the walk is breadth-first and records nearer a
        // root are scanned first.
        const int index = 0;

        ReferenceRecord parent = mOpenList[index];

        mOpenList.RemoveAt(index);

        Scan(parent);
      }

      return mReferenceCount != 0;
    }

    /// <summary>
    /// Final reporting step
    /// </summary>
    public void LogReferences()
    {
    }

    /// <summary>
    /// Resets the scanner, required before each scan.  
    /// </summary>
    public void Reset()
    {
      mSearchObject = null;
      mOpenList.Clear();
      mScannedObjects.Clear();
      ReferencingObjects.Clear();
      mReferenceCount = 0;
    }

    /// <summary>
    /// Gathers assumed root nodes from the environment.
    /// </summary>
    private void GatherRootObjects()
    {
      GatherStatics();
      GatherSimulatorObjects();
    }

    /// <summary>
    /// Finds references in the simulator.
    /// </summary>
    private void GatherSimulatorObjects()
    {
      SimulatorRecord record = new SimulatorRecord();

      foreach (IScriptLogic logic in Queries.GetObjects<IScriptLogic>())
      {
        EncounteredObject(logic.Proxy, null, record);
      }
    }

    /// <summary>
    /// Finds static references
    /// </summary>
    private void GatherStatics()
    {
      Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();

      foreach (Assembly assembly in assemblies)
      {
        Type[] types = null;

        // GetTypes can throw on some assemblies. Those assemblies are skipped entirely.
        try
        {
          types = assembly.GetTypes();
        }
        catch (Exception)
        {
          // Semi-filter obscure error conditions.
          continue;
        }

        foreach (Type type in types)
        {
          // Open generic types have no readable static field values, so they are skipped.
          if (!type.ContainsGenericParameters)
          {
            FieldInfo[] list = type.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);

            StaticRecord staticRecord = new StaticRecord(type);

            foreach (FieldInfo field in list)
            {
              Type fieldType = field.FieldType;

              ReflectionTypeFlags typeFlags = Reflection.GetTypeClassification(fieldType);

              // Value-type and enum static fields are skipped, so statics are walked only through
              // reference-typed fields.
              if (0 == (typeFlags & (ReflectionTypeFlags.isValueType | ReflectionTypeFlags.isEnum)))
              {
                object value = null;

                try
                {
                  // Static fields ignore the target object passed to GetValue. A field that throws
                  // on read is skipped.
                  value = field.GetValue(type);
                }
                catch (Exception)
                {
                  continue;
                }

                if (value != null)
                {
                  EncounteredObject(value, field, staticRecord);
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Scans an existing reference
    /// </summary>
    /// <param name="parent">parent object reference</param>
    private void Scan(ReferenceRecord parent)
    {
      object obj = parent.Object;

      if (obj == null)
      {
        return;
      }

      Type type = obj.GetType();

      if (type.IsPointer || (typeof(string) == type))
      {
        return;
      }

      IEnumerable enumerable = obj as IEnumerable;

      // Synchronized collections, and this one named XML type, are walked through their fields
      // instead of being enumerated. The named ListView collection is not scanned at all.
      if (obj is ICollection)
      {
        ICollection collection = obj as ICollection;

        if (collection.IsSynchronized)
        {
          enumerable = null;
        }
      }

      if (enumerable != null)
      {
        string name = obj.GetType().FullName;

        if (name == "System.Xml.Schema.DtdValidator+NamespaceManager")
        {
          enumerable = null;
        }
        else
        {
          if (name == "System.Windows.Forms.ListView+SelectedListViewItemCollection")
          {
            return;
          }
        }
      }

      if (enumerable == null)
      {
        Type baseType = type;

        while (baseType != null)
        {
          FieldInfo[] fields = baseType.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);

          foreach (FieldInfo field in fields)
          {
            Type fieldType = field.FieldType;

            ReflectionTypeFlags typeFlags = Reflection.GetTypeClassification(fieldType);

            if (0 == (typeFlags & (ReflectionTypeFlags.isValueType | ReflectionTypeFlags.isEnum)))
            {
              object child = null;

              try
              {
                child = field.GetValue(obj);

                if (null == child)
                {
                  continue;
                }

                // Fields that point back to the object itself are skipped, so no self-edge is
                // recorded.
                if (child.Equals(obj))
                {
                  continue;
                }
              }
              catch (Exception)
              {
                continue;
              }

              ConsiderEncountering(child, field, parent);
            }
          }

          // Private fields are not inherited through reflection, so each base type is read in
          // turn.
          baseType = baseType.BaseType;
        }
      }
      else
      {
        try
        {
          int i = 0;

          IEnumerator enumerator = enumerable.GetEnumerator();

          while (enumerator != null && enumerator.MoveNext())
          {
            object child = enumerator.Current;

            if (child != null)
            {
              // For enumerated children, the position index stands in for a field. FullName
              // renders it as [i].
              ConsiderEncountering(child, i, parent);
            }

            i++;
          }
        }
        catch (Exception)
        { }
      }
    }

    /// <summary>
    /// Considers the reference for presence in the open list (to be scanned)
    /// </summary>
    /// <param name="candidate">Candidate reference</param>
    /// <param name="field">Meta object</param>
    /// <param name="parent">Referencing object</param>
    private void ConsiderEncountering(object candidate, object field, ReferenceRecord parent)
    {
      if (candidate != null)
      {
        Type type = candidate.GetType();

        if (type != typeof(Pointer))
        {
          if (!type.IsValueType)
          {
            EncounteredObject(candidate, field, parent);
          }
          else
          {
            // Boxed value types are scanned immediately, not queued and not deduplicated, because
            // they have no identity to track.
            ReferenceRecord record = new ReferenceRecord(candidate, field, parent);

            Scan(record);
          }
        }
      }
    }

    /// <summary>
    /// Runs the predicate on the reference.  If the reference passes, it will be ignored
    /// in the list of open items - matching items are overly common in custom predicates.
    /// </summary>
    /// <param name="obj">Candidate reference</param>
    /// <param name="field">Meta Object</param>
    /// <param name="parent">Referencing object</param>
    private void EncounteredObject(object obj, object field, ReferenceRecord parent)
    {
      ReferenceRecord record = new ReferenceRecord(obj, field, parent);

      // A match is recorded but never queued, so the scan does not continue through a matched
      // object. Matches are not deduplicated, so one object reached by several paths counts once
      // per path.
      if (mPredicate(obj))
      {
        mReferenceCount++;

        ReferencingObjects.Add(record);
      }
      else
      {
        // The visited check covers only non-matching objects, so each one is scanned at most once.
        // This is what keeps cycles from looping.
        if (!mScannedObjects.ContainsKey(obj))
        {
          mScannedObjects.Add(obj, 0);

          mOpenList.Add(record);
        }
      }
    }

    /// <summary>
    /// Default predicate, checks for object equivalence
    /// </summary>
    /// <param name="obj">Candidate object</param>
    /// <returns><code>true</code> if objects match, <code>false</code> otherwise</returns>
    private bool DefaultPredicate(object obj)
    {
      return obj == mSearchObject;
    }

    /// <summary>
    /// Delegate type for specialized searches
    /// </summary>
    /// <param name="obj">Candidate object</param>
    /// <returns><code>true</code> if matching, <code>false</code> otherwise</returns>
    public delegate bool MatchPredicate(object obj);

    /// <summary>
    /// Represented referencing object
    /// </summary>
    public class ReferenceRecord
    {
      public readonly object Object;

      private readonly object mField;

      public readonly ReferenceRecord Parent;

      public ReferenceRecord(object obj, object field, ReferenceRecord parent)
      {
        Object = obj;

        mField = field;

        Parent = parent;
      }

      public string FullName()
      {
        return FullName(null);
      }

      /// <summary>
      /// The path is built by walking up the Parent chain. A root without a parent shows as "???".
      /// Field names are joined with a dot and indexes with brackets, for example (Static class
      /// T).sList[2].
      /// </summary>
      protected virtual string FullName(ReferenceRecord child)
      {
        string fullname;

        if (Parent != null)
        {
          fullname = Parent.FullName(this);
        }
        else
        {
          fullname = "???";
        }

        if (mField != null)
        {
          if (mField is FieldInfo)
          {
            fullname = fullname + "." + Field;
          }
          else
          {
            fullname = fullname + "[" + Field + "]";
          }
        }

        return fullname;
      }

      public override string ToString()
      {
        return Object.ToString();
      }

      public string Field
      {
        get
        {
          if (mField != null)
          {
            FieldInfo fieldInfo = mField as FieldInfo;

            if (fieldInfo != null)
            {
              return fieldInfo.Name;
            }
            else
            {
              return mField.ToString();
            }
          }

          return "";
        }
      }
    }

    /// <summary>
    /// Reference record for references from static classes
    /// </summary>
    protected class StaticRecord : ReferenceRecord
    {
      public StaticRecord(Type type)
        : base(type, null, null)
      {
      }

      /// <summary>
      /// Static roots end the path at their class name, whatever child is asking.
      /// </summary>
      protected override string FullName(ReferenceRecord child)
      {
        return "(" + ToString() + ")";
      }

      public override string ToString()
      {
        return "Static class " + Object.ToString();
      }
    }

    /// <summary>
    /// Reference record for references from the simulator.
    /// </summary>
    protected class SimulatorRecord : ReferenceRecord
    {
      public SimulatorRecord()
        : base(typeof(Sims3.SimIFace.Simulator), null, null)
      {
      }

      protected override string FullName(ReferenceRecord child)
      {
        // For a simulator root, the path starts with the type of the proxy directly below it.
        if (child != null)
        {
          return "(" + child.Object.GetType().ToString() + " instance)";
        }

        return "(" + ToString() + ")";
      }

      public override string ToString()
      {
        return "Simulator";
      }
    }
  }
}
