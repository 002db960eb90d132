/*
 * Records a sim's state at one moment as plain values and writes it out as XML. The constructor
 * copies name, age, description id, traits, skill levels, job and school details, buffs,
 * pregnancy, relationships and mood from the live sim, so a later export shows that moment even if
 * the sim has changed since. The nested SkillInfo, CareerInfo and RelationshipInfo classes each
 * hold one copied entry and write their own elements, and DnPExport calls them in a fixed order
 * inside a SimSnapshot element.
 */
namespace Sims3.Gameplay.DreamsAndPromises
{
	using Sims3.Gameplay.Actors;
	using Sims3.Gameplay.ActorSystems;
	using Sims3.Gameplay.Careers;
	using Sims3.Gameplay.Skills;
	using Sims3.Gameplay.Socializing;
	using Sims3.Gameplay.Utilities;
	using Sims3.SimIFace.CAS;
	using System;
	using System.Collections.Generic;
	using Sims3.UI.Controller;
	using SimDescription = Sims3.Gameplay.CAS.SimDescription;

	public class SimSnapshot
	{
		/// <summary>
		/// Copies one skill's id and level so export reads the stored values, not the live skill.
		/// </summary>
		private class SkillInfo
		{
			private SkillNames mName;

			private int mLevel;

			public SkillInfo(Skill s)
			{
				mName = s.Guid;
				mLevel = s.SkillLevel;
			}

			public void DnPExport(CustomXmlWriter writer)
			{
				writer.WriteStartElement("Skill");
				writer.WriteElementString("Name", mName.ToString());
				writer.WriteElementString("Level", mLevel.ToString());
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Holds one occupation's details and is used for both the job and the school.
		/// </summary>
		private class CareerInfo
		{
			private OccupationNames mName;

			private string mBranch;

			private int mLevel;

			private float mPerformance;

			private string mBossname;

			public CareerInfo(Occupation o)
			{
				mName = o.Guid;
				mBranch = o.CurLevelBranchName;
				// Level stays 0 unless the occupation is a Career with a current level; for
				// example, a Career at level 3 gives 3, and any other occupation gives 0.
				mLevel = 0;
				Career career = o as Career;
				if (career != null)
				{
					mLevel = ((career.CurLevel == null) ? 0 : career.CurLevel.Level);
				}
				mPerformance = o.Performance;
				// A missing boss is stored as "None", so export never writes a null name.
				mBossname = ((o.Boss == null) ? "None" : o.Boss.FullName);
			}

			/// <summary>
			/// Writes bare elements with no wrapper of its own; SimSnapshot.DnPExport supplies the
			/// Job or School element around them.
			/// </summary>
			public void DnPExport(CustomXmlWriter writer)
			{
				writer.WriteElementString("Name", mName.ToString());
				// A null branch name is written as "None".
				string text = (mBranch == null) ? "None" : mBranch.ToString();
				writer.WriteElementString("Branch", text);
				writer.WriteElementString("Level", mLevel.ToString());
				writer.WriteElementString("Performance", mPerformance.ToString());
				writer.WriteElementString("Boss", mBossname.ToString());
			}
		}

		/// <summary>
		/// Stores the relationship from the snapshot sim's side: the other sim's full name, the
		/// long-term type and liking, and the short-term context.
		/// </summary>
		private class RelationshipInfo
		{
			private string mOtherSim;

			private LongTermRelationshipTypes mLTR;

			private float mLiking;

			private ShortTermContextTypes mSTC;

			public RelationshipInfo(Sim s, Relationship r)
			{
				// The other side is looked up against s, so the name recorded belongs to the other
				// party, not to s itself.
				SimDescription otherSimDescription = r.GetOtherSimDescription(s.SimDescription);
				mOtherSim = otherSimDescription.FullName;
				mLTR = r.LTR.CurrentLTR;
				mLiking = r.LTR.Liking;
				mSTC = r.STC.CurrentSTC;
			}

			public void DnPExport(CustomXmlWriter writer)
			{
				writer.WriteStartElement("Relationship");
				writer.WriteElementString("OtherSim", mOtherSim);
				writer.WriteElementString("LTR", mLTR.ToString());
				writer.WriteElementString("Liking", mLiking.ToString());
				writer.WriteElementString("STC", mSTC.ToString());
				writer.WriteEndElement();
			}
		}

		private string mName;

		private CASAgeGenderFlags mAge;

		private ulong mSimDescriptionId;

		private List<TraitNames> mTraits = new List<TraitNames>();

		private List<SkillInfo> mSkills = new List<SkillInfo>();

		/// <summary>
		/// Left null when the sim has no occupation; mSchool is likewise null when there is no
		/// school.
		/// </summary>
		private CareerInfo mJob;

		private CareerInfo mSchool;

		private List<BuffNames> mBuffs = new List<BuffNames>();

		private bool mIsPregnant;

		private List<RelationshipInfo> mRelationships = new List<RelationshipInfo>();

		private MoodAxis mMoodAxis;

		private MoodFlavor mMoodFlavor;

		private int mMoodValue;

		public SimSnapshot(Sim s)
		{
			mName = s.Name;
			mAge = s.SimDescription.Age;
			mSimDescriptionId = s.SimDescription.SimDescriptionId;
			foreach (Trait current in s.TraitManager.List)
			{
				mTraits.Add(current.Guid);
			}
			foreach (Skill current2 in s.SkillManager.List)
			{
				mSkills.Add(new SkillInfo(current2));
			}
			if (s.Occupation != null)
			{
				mJob = new CareerInfo(s.Occupation);
			}
			if (s.School != null)
			{
				mSchool = new CareerInfo(s.School);
			}
			foreach (BuffInstance current3 in s.BuffManager.List)
			{
				mBuffs.Add(current3.Guid);
			}
			mIsPregnant = s.SimDescription.IsPregnant;
			// Null entries in the returned array are skipped, so mRelationships holds only real
			// relationships.
			Relationship[] relationships = Relationship.GetRelationships(s);
			for (int i = 0; i < relationships.Length; i++)
			{
				Relationship r = relationships[i];
				if (r != null)
				{
					mRelationships.Add(new RelationshipInfo(s, r));
				}
			}
			mMoodAxis = s.MoodManager.GetMoodAxis;
			mMoodFlavor = s.MoodManager.MoodFlavor;
			mMoodValue = s.MoodManager.MoodValue;
		}

		public void DnPExport(CustomXmlWriter writer)
		{
			writer.WriteStartElement("SimSnapshot");
			writer.WriteElementString("Name", this.mName);
			writer.WriteElementString("Age", this.mAge.ToString());
			writer.WriteElementString("SimDescriptionID", this.mSimDescriptionId.ToString());
			writer.WriteStartElement("Traits");
			foreach (TraitNames current in this.mTraits)
			{
				writer.WriteElementString("Trait", current.ToString());
			}
			writer.WriteEndElement();
			writer.WriteStartElement("Skills");
			foreach (SimSnapshot.SkillInfo current2 in this.mSkills)
			{
				current2.DnPExport(writer);
			}
			writer.WriteEndElement();
			// Job and School elements are always written, and stay empty when the sim had none, so
			// readers see the same structure either way.
			writer.WriteStartElement("Career");
			writer.WriteStartElement("Job");
			if (this.mJob != null)
			{
				this.mJob.DnPExport(writer);
			}
			writer.WriteEndElement();
			writer.WriteStartElement("School");
			if (this.mSchool != null)
			{
				this.mSchool.DnPExport(writer);
			}
			writer.WriteEndElement();
			writer.WriteEndElement();
			writer.WriteStartElement("Buffs");
			foreach (BuffNames current3 in this.mBuffs)
			{
				writer.WriteElementString("Buff", current3.ToString());
			}
			writer.WriteEndElement();
			writer.WriteElementString("IsPregnant", this.mIsPregnant.ToString());
			writer.WriteStartElement("Relationships");
			foreach (SimSnapshot.RelationshipInfo current4 in this.mRelationships)
			{
				current4.DnPExport(writer);
			}
			writer.WriteEndElement();
			writer.WriteStartElement("Mood");
			writer.WriteElementString("MoodAxis", this.mMoodAxis.ToString());
			writer.WriteElementString("MoodFlavor", this.mMoodFlavor.ToString());
			writer.WriteElementString("MoodValue", this.mMoodValue.ToString());
			writer.WriteEndElement();
			writer.WriteEndElement();
		}
	}
}
