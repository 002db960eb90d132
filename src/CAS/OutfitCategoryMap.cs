/*
 * Keeps a Sim's outfits grouped by OutfitCategories, each key holding an ArrayList of SimOutfit
 * objects, and moves that grouping into and out of two formats. Read and Write use a flat binary
 * stream with one category-and-resource-key record per outfit, and Read regroups the records by
 * category. ExportContent and ImportContent use a property stream with one numbered child per
 * category, where outfit keys are stored as indexes into a shared ResKeyTable. Add and the indexer
 * setter drop keys that aren't defined OutfitCategories values, so both load paths filter through
 * that check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
namespace Sims3.Gameplay.CAS;

public class OutfitCategoryMap : Hashtable, IPersistable, IExportableContent
{
	/// <summary>
	/// These property ids are shared by ExportContent and ImportContent, so changing any one of
	/// them breaks reading data exported before the change.
	/// </summary>
	private const uint kHashCategoryCount = 2374630982u;

	private const uint kHashCategory = 2709938145u;

	private const uint kHashOutfitKeys = 3780773548u;

	public override object this[object key]
	{
		get
		{
			if ((Sim.ValidateForESRB & Sim.ESRBChecks.Clothing) == 0)
			{
				IsValidCategory(key);
			}
			return base[key];
		}
		set
		{
			// An invalid key is ignored without error, so the assignment silently does nothing.
			if (IsValidCategory(key))
			{
				base[key] = value;
			}
		}
	}

	/// <summary>
	/// The field order must mirror WriteResourceKey: 64-bit instance, then group, then type.
	/// </summary>
	private static void ReadResourceKey(FastStreamReader reader, ref ResourceKey key)
	{
		key.InstanceId = reader.ReadUInt64();
		key.GroupId = reader.ReadUInt32();
		key.TypeId = reader.ReadUInt32();
	}

	private static void WriteResourceKey(FastStreamWriter writer, ResourceKey key)
	{
		writer.Write(key.InstanceId);
		writer.Write(key.GroupId);
		writer.Write(key.TypeId);
	}

	/// <summary>
	/// Matching uses Equals against boxed enum values, so a key boxed as a plain int is rejected,
	/// and so is a flag combination with no named member.
	/// </summary>
	private bool IsValidCategory(object category)
	{
		return Array.IndexOf(Enum.GetValues(typeof(OutfitCategories)), category) >= 0;
	}

	public override void Add(object key, object value)
	{
		bool flag = IsValidCategory(key);
		if (flag)
		{
			base.Add(key, value);
		}
	}

	public void Read(FastStreamReader reader, IPersistReader persistReader)
	{
		// This is a count of outfit records, not categories; records with an invalid key or
		// unknown category are skipped, so fewer may be kept.
		int num = reader.ReadInt32();
		ResourceKey key = default(ResourceKey);
		for (int i = 0; i < num; i++)
		{
			OutfitCategories outfitCategories = (OutfitCategories)reader.ReadUInt32();
			ReadResourceKey(reader, ref key);
			if (key != ResourceKey.kInvalidResourceKey && IsValidCategory(outfitCategories))
			{
				SimOutfit value = new SimOutfit(key);
				ArrayList arrayList = (ArrayList)this[outfitCategories];
				if (arrayList == null)
				{
					arrayList = new ArrayList();
					Add(outfitCategories, arrayList);
				}
				arrayList.Add(value);
			}
		}
	}

	public void Write(FastStreamWriter writer, IPersistWriter persistWriter)
	{
		// The first pass sums outfits over the non-null lists so that the leading count equals the
		// number of records the second pass writes.
		int num = 0;
		foreach (DictionaryEntry item in this)
		{
			ArrayList arrayList = (ArrayList)item.Value;
			if (arrayList != null)
			{
				num += arrayList.Count;
			}
		}
		writer.Write(num);
		foreach (DictionaryEntry item2 in this)
		{
			ArrayList arrayList2 = (ArrayList)item2.Value;
			if (arrayList2 == null)
			{
				continue;
			}
			OutfitCategories outfitCategories = (OutfitCategories)item2.Key;
			foreach (SimOutfit item3 in arrayList2)
			{
				// The category is repeated for every outfit, which is what lets Read rebuild the
				// grouping.
				writer.Write((uint)outfitCategories);
				WriteResourceKey(writer, item3.Key);
				CASUtils.sSimOutfitAddRef(item3.Key);
			}
		}
	}

	public void Traverse(IPersistWriter persistWriter)
	{
	}

	public void ChangeBodyShape(float fat, float fit, float thin, float pregnant)
	{
		foreach (OutfitCategories key in base.Keys)
		{
			// Accessory outfits keep their existing morph weights.
			if (this[key] == null || key == OutfitCategories.Accessory)
			{
				continue;
			}
			ArrayList arrayList = this[key] as ArrayList;
			foreach (SimOutfit item in arrayList)
			{
				item.MorphWeightA = fat;
				item.MorphWeightB = fit;
				item.MorphWeightC = thin;
				item.MorphWeightD = pregnant;
			}
		}
	}

	public bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
	{
		writer.WriteInt32(kHashCategoryCount, base.Keys.Count);
		List<int> list = new List<int>();
		uint num = 0u;
		foreach (OutfitCategories key in base.Keys)
		{
			// Children are numbered 0 to Keys.Count-1 in key order, matching the count written
			// above; a category with no outfits still gets a child that holds just its category.
			IPropertyStreamWriter iPropertyStreamWriter = writer.CreateChild(num++);
			iPropertyStreamWriter.WriteUint32(kHashCategory, (uint)key);
			ArrayList arrayList = this[key] as ArrayList;
			if (arrayList != null && arrayList.Count > 0)
			{
				list.Clear();
				foreach (SimOutfit item in arrayList)
				{
					list.Add(resKeyTable.AddKey(item.Key));
				}
				iPropertyStreamWriter.WriteInt32(kHashOutfitKeys, list.ToArray());
			}
			writer.CommitChild();
		}
		return true;
	}

	public bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
	{
		// Replaces all current content rather than merging with it.
		Clear();
		reader.ReadInt32(kHashCategoryCount, out var value, 0);
		for (uint num = 0u; num < value; num++)
		{
			IPropertyStreamReader child = reader.GetChild(num);
			child.ReadUint32(kHashCategory, out var value2, 0u);
			child.ReadInt32(kHashOutfitKeys, out int[] value3);
			ArrayList arrayList = new ArrayList(value3.Length);
			int[] array = value3;
			foreach (int index in array)
			{
				SimOutfit simOutfit = new SimOutfit(resKeyTable[index], asReference: true);
				if (simOutfit.Key != ResourceKey.kInvalidResourceKey)
				{
					arrayList.Add(simOutfit);
				}
			}
			// Categories whose outfits all had invalid keys are left out entirely.
			if (arrayList.Count > 0)
			{
				// Category value 62 is stored with bit 256 added; if the result is not a defined
				// category, Add discards the whole list.
				if (value2 == 62)
				{
					value2 |= 256u;
				}
				Add((OutfitCategories)value2, arrayList);
			}
		}
		return true;
	}

	public void NukeSpecialOutfits()
	{
		// Does nothing when there is no Special entry.
		Remove(OutfitCategories.Special);
	}
}
