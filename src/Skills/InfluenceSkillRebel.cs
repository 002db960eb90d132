/*
 * Runs the per-level rewards and journal counters of an influence skill that carries the hidden
 * InfluenceRebel trait. A static table, filled once by RegisterUnlockCallbacks, maps each skill
 * level to a reward callback. CheckForUnlocks hands that table to ExecuteUnlockDelegates, and
 * GrantUnlockObjects calls CheckForUnlocks after making sure the owner has a phone. Three counters
 * capped at 999 are saved and loaded by hash key and copied across in MergeTravelData. Three small
 * nested stat classes read the counters back live for the journal.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Vehicles;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.StoryProgression;
using Sims3.Gameplay.Objects.Misc;
using Sims3.Gameplay.Pools;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI.Hud;
using Sims3.UI;

namespace Sims3.Gameplay.Skills
{
	public class InfluenceSkillRebel : InfluenceSkill, IHasUnlockObjects
	{
		#region Tunables
		/// <summary>
		/// The whole array is passed to UnlockSocialGroupTrait at level four, so editing it changes
		/// the pool offered there.
		/// </summary>
		[Tunable, TunableComment("Range: TraitNames.  Description: Suggested Traits of which one will be randomly picked on Socialite Group Level 4 unlock.")]
		public static TraitNames[] kSuggestedTraits = new TraitNames[] { TraitNames.AvantGarde, TraitNames.Artistic, TraitNames.Rebellious};
		[Tunable, TunableComment("The amount of rebel influence the LHR will give a sim when purchased.")]
		public static float kRebelInfluenceLHRPoints = 500.0f;
		#endregion

		#region Object names
		static string kDuffelBagNameMedator = "graffitiArtDuffelBag";
		static string kMegaphoneNameMedator = "megaphone";
		#endregion

		/// <summary>
		/// Static, so every instance shares one table keyed by skill level. Level 0 maps to null,
		/// which gives each level from 0 to 5 an entry.
		/// </summary>
		protected static Dictionary<uint, InfluenceSkill.UnlockFuncSimDescriptionParam> mUnlockDelegates = new Dictionary<uint, InfluenceSkill.UnlockFuncSimDescriptionParam>();

		#region Protected methods
		protected override void AddTrait()
		{
			// The check stops a repeat call from adding the trait a second time.
			if (!mSkillOwner.TraitManager.HasElement(TraitNames.InfluenceRebel))
			{
				mSkillOwner.TraitManager.AddHiddenElement(TraitNames.InfluenceRebel);
			}
		}

		protected override void RemoveTrait()
		{
			mSkillOwner.TraitManager.RemoveElement(TraitNames.InfluenceRebel);
		}

		/// <summary>
		/// Builds a fresh list on each call, so calling it from both InitSkill and
		/// CreateSkillJournalInfo replaces the list instead of appending duplicate stats. Each stat
		/// holds this instance and reads its counters when asked.
		/// </summary>
		protected void AddTrackedStats()
		{
			mTrackedStats = new List<ITrackedStat>();
			mTrackedStats.Add(new HerbsEaten(this));
			mTrackedStats.Add(new NumberOfSuccessfulProtests(this));
			mTrackedStats.Add(new DumpsterDives(this));
		}

		public override void InitSkill()
		{
			// The stats are built before base.InitSkill, so the list already exists while the base
			// initialization runs.
			AddTrackedStats();
			base.InitSkill();
		}

		public override void CreateSkillJournalInfo()
		{
			AddTrackedStats();
		}

		protected override void SkillLevelDecayedText()
		{
			ShowTNSWindow(LocalizeString(mSkillOwner.IsFemale, "RebelSkillLevelDecreaseDialogText", new object[] { mSkillOwner, GetLevelTitleForSim(mSkillOwner) }));
		}

		protected override void RegisterUnlockCallbacks()
		{
			// The Count guard makes registration happen once across all instances. Without it, a
			// second skill would make Dictionary.Add throw on a duplicate key.
			if (mUnlockDelegates.Count == 0)
			{
				mUnlockDelegates.Add(0u, null);
				mUnlockDelegates.Add(1u, RebelUnlockLevelOne);
				mUnlockDelegates.Add(2u, RebelUnlockLevelTwo);
				mUnlockDelegates.Add(3u, RebelUnlockLevelThree);
				mUnlockDelegates.Add(4u, RebelUnlockLevelFour);
				mUnlockDelegates.Add(5u, RebelUnlockLevelFive);
			}
		}

		void RebelUnlockLevelOne(SimDescription simDesc)
		{
			ShowUnlockTNS(simDesc, "RebelUnlockLevelOne");             // Graffiti supply bag in inventory
			Sim sim = simDesc.CreatedSim;
			if (sim != null)
			{
				IGameObject obj = null;
				// Each item is created only when the inventory holds nothing of that kind, so
				// running the level-one unlock again does not stack extra bags or megaphones.
				ITagBag bag = sim.Inventory.Find<ITagBag>();
				if (bag == null)
				{
					obj = GlobalFunctions.CreateObjectOutOfWorld(kDuffelBagNameMedator, ProductVersion.EP9);
					// If creation returns null, nothing is added and the megaphone step still
					// runs.
					if (obj != null)
					{
						sim.TryAddObjectToInventory(obj);
					}
				}

				IMegaphone megaphone = sim.Inventory.Find<IMegaphone>();
				if (megaphone == null)
				{
					obj = GlobalFunctions.CreateObjectOutOfWorld(kMegaphoneNameMedator, ProductVersion.EP9);
					if (obj != null)
					{
						sim.TryAddObjectToInventory(obj);
					}
				}
			}
		}

		void RebelUnlockLevelTwo(SimDescription simDesc)
		{
			ShowUnlockTNS(simDesc, "RebelUnlockLevelTwo");
		}

		void RebelUnlockLevelThree(SimDescription simDesc)
		{
			ShowUnlockTNS(simDesc, "RebelUnlockLevelThree");
			// The CreatedSim check guards the Find call. The skin is unlocked only when the sim is
			// instantiated, carries a smart phone and is selectable.
			IPhoneSmart ptb = (simDesc.CreatedSim != null) ? simDesc.CreatedSim.Inventory.Find<IPhoneSmart>() : null; 
			if ((ptb != null) && (simDesc.CreatedSim.IsSelectable))
			{
				ptb.UnlockPhoneSkin(PhoneSkins.Rebel);
			}
		}

		void RebelUnlockLevelFour(SimDescription simDesc)
		{
			ShowUnlockTNS(simDesc, "RebelUnlockLevelFour");             // Special Rebel socialite group
			UnlockSocialGroupTrait(simDesc, kSuggestedTraits);
		}

		void RebelUnlockLevelFive(SimDescription simDesc)
		{
			ShowUnlockTNS(simDesc, "RebelUnlockLevelFive");             // Special Rebel jobs
			ShowInfluenceDreamJobs(simDesc.CreatedSim);
		}

		protected override void CheckForUnlocks()
		{
			ExecuteUnlockDelegates(mUnlockDelegates);
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Order matters here. A phone is granted first when none is found, so the level-three
		/// phone lookup that CheckForUnlocks replays runs after it. CheckForUnlocks still runs when
		/// there is no owner or no created sim.
		/// </summary>
		public void GrantUnlockObjects()
		{
			if (mSkillOwner != null && mSkillOwner.CreatedSim != null)
			{
				IPhoneSmart phoneSmart = mSkillOwner.CreatedSim.Inventory.Find<IPhoneSmart>();
				if (phoneSmart == null)
				{
					mSkillOwner.CreatedSim.GrantCellPhone(false, false);
				}
			}
			CheckForUnlocks();
		}
		#endregion

		#region Constructors
		public InfluenceSkillRebel(SkillNames guid) : base(guid)
		{
		}

		public InfluenceSkillRebel()
		{
		}
		#endregion

		#region The leftSkill Journal code
		/// <summary>
		/// The counter saturates at 999 by incrementing first and then clamping, e.g. 999 becomes
		/// 1000 and is set back to 999.
		/// </summary>
		public void AddHerbsUsed()
		{
			mNumberHerbsUsed++;
			if (mNumberHerbsUsed > 999)
			{
				mNumberHerbsUsed = 999;
			}
		}

		public uint GetHerbsUsed()
		{
			return mNumberHerbsUsed;
		}

		/// <summary>
		/// Same 999 ceiling as the herb counter.
		/// </summary>
		public void AddSuccessfulProtests()
		{
			mNumberSuccessfulProtests++;
			if (mNumberSuccessfulProtests > 999)
			{
				mNumberSuccessfulProtests = 999;
			}
		}

		public uint GetSuccessfulProtests()
		{
			return mNumberSuccessfulProtests;
		}

		/// <summary>
		/// Same 999 ceiling as the other two counters.
		/// </summary>
		public void AddDumpsterDives()
		{
			mDumpsterDives++;
			if (mDumpsterDives > 999)
			{
				mDumpsterDives = 999;
			}
		}

		public uint GetDumpsterDives()
		{
			return mDumpsterDives;
		}

		private uint mNumberHerbsUsed;
		private uint mNumberSuccessfulProtests;
		private uint mDumpsterDives;
		#endregion

		#region Serialization code
		public override uint GetSkillHash()
		{
			return kHashInfluenceSkillRebel;
		}

		/// <summary>
		/// These keys tag the skill and each counter in the property stream. If one changes, values
		/// written under the old key no longer match, and import falls back to 0.
		/// </summary>
		const uint kHashInfluenceSkillRebel = 2294464008u;
		const uint kHashNumberHerbsUsed = 1918418198u;
		const uint kHashNumberSuccessfulProtests = 921400585u;
		const uint kHashNumberDumpsterDives = 1133987078u;

		public override bool ExportContent(IPropertyStreamWriter writer)
		{
			// Base data is written before the three counters. The base return value is ignored and
			// true is returned.
			base.ExportContent(writer);
			writer.WriteUint32(kHashNumberHerbsUsed, mNumberHerbsUsed);
			writer.WriteUint32(kHashNumberSuccessfulProtests, mNumberSuccessfulProtests);
			writer.WriteUint32(kHashNumberDumpsterDives, mDumpsterDives);
			return true;
		}

		public override bool ImportContent(IPropertyStreamReader reader)
		{
			base.ImportContent(reader);
			// A missing key loads as 0, the same as a new skill's counters.
			reader.ReadUint32(kHashNumberHerbsUsed, out mNumberHerbsUsed, 0);
			reader.ReadUint32(kHashNumberSuccessfulProtests, out mNumberSuccessfulProtests, 0);
			reader.ReadUint32(kHashNumberDumpsterDives, out mDumpsterDives, 0);
			return true;
		}

		public override void MergeTravelData(Skill skill)
		{
			base.MergeTravelData(skill);
			// Values are overwritten, not added, so this skill ends up with the other instance's
			// counts.
			InfluenceSkillRebel socialite = skill as InfluenceSkillRebel;
			mNumberHerbsUsed = socialite.mNumberHerbsUsed;
			mNumberSuccessfulProtests = socialite.mNumberSuccessfulProtests;
			mDumpsterDives = socialite.mDumpsterDives;
		}
		#endregion

        /// <summary>
        /// The description is the herb count as a plain number string, read from the skill on each
        /// access.
        /// </summary>
        private class HerbsEaten : ITrackedStat
        {
			InfluenceSkillRebel mSkill;
			
			public HerbsEaten(InfluenceSkillRebel skill)
			{
				mSkill = skill;
			}
			
            public string Description
            {
                get { return mSkill.GetHerbsUsed().ToString(); }
            }
        }

        /// <summary>
        /// The description is the protest count as a plain number string.
        /// </summary>
        private class NumberOfSuccessfulProtests : ITrackedStat
        {
            InfluenceSkillRebel mSkill;

            public NumberOfSuccessfulProtests(InfluenceSkillRebel skill)
			{
				mSkill = skill;
			}

            public string Description
            {
                get { return mSkill.GetSuccessfulProtests().ToString(); }
            }
        }

        /// <summary>
        /// The description is the dumpster-dive count as a plain number string.
        /// </summary>
        private class DumpsterDives : ITrackedStat
        {
            InfluenceSkillRebel mSkill;

            public DumpsterDives(InfluenceSkillRebel skill)
			{
				mSkill = skill;
			}

            public string Description
            {
                get { return mSkill.GetDumpsterDives().ToString(); }
            }
        }
	}
}
