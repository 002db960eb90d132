/*
 * Keeps a band's name and its member sims as a persisted list of ulong ids. Each time a member is
 * needed, the id is resolved through SimDescription.Find, and ids that no longer resolve are
 * skipped. Removing a member can also cancel that sim's skill opportunity when it requires an
 * active rock band. When only one member remains, that member's RockBand skill is told to drop its
 * owner from the band. A rename shows a dialog, then sends the new name to every member's RockBand
 * skill through BandNameUpdate.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Opportunities;
using Sims3.SimIFace;
using Sims3.Gameplay;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CAS;
using Sims3.UI;

namespace Sims3.Gameplay.Skills
{
	[Persistable]
	public class RockBandInfo
	{
		private string mBandName;

		/// <summary>
		/// Stays null until the first AddBandMember call, and every reader treats null as an empty
		/// band. AddBandMember checks Contains before adding, so an id is never stored twice.
		/// </summary>
		private List<ulong> mBandMemberIds;

		public int NumBandMembers
		{
			get
			{
				if (mBandMemberIds == null)
				{
					return 0;
				}
				return mBandMemberIds.Count;
			}
		}

		public string BandName => mBandName;

		public RockBandInfo()
		{
		}

		public bool IsBandMember(ulong id)
		{
			if (mBandMemberIds != null && mBandMemberIds.Contains(id))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the first member, in list order, whose household is the active one. Returns null
		/// when no member qualifies or the list is null.
		/// </summary>
		public SimDescription GetAnyActiveHouseholdBandMember()
		{
			if (mBandMemberIds != null)
			{
				Household activeHousehold = Sims3.Gameplay.CAS.Household.ActiveHousehold;
				foreach (ulong mBandMemberId in mBandMemberIds)
				{
					SimDescription simDescription = SimDescription.Find(mBandMemberId);
					if (simDescription != null && simDescription.Household == activeHousehold)
					{
						return simDescription;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Builds a new list on each call and drops ids that cannot be found, so its count can be
		/// lower than NumBandMembers.
		/// </summary>
		public List<SimDescription> BandMemberDescriptions()
		{
			List<SimDescription> list = new List<SimDescription>();
			if (mBandMemberIds == null)
			{
				return list;
			}
			foreach (ulong mBandMemberId in mBandMemberIds)
			{
				SimDescription simDescription = SimDescription.Find(mBandMemberId);
				if (simDescription != null)
				{
					list.Add(simDescription);
				}
			}
			return list;
		}

		/// <summary>
		/// Returns true only when the id was newly added. A duplicate id returns false and leaves
		/// the list unchanged.
		/// </summary>
		public bool AddBandMember(ulong bandMemberId)
		{
			if (mBandMemberIds == null)
			{
				mBandMemberIds = new List<ulong>();
				mBandMemberIds.Add(bandMemberId);
				return true;
			}
			if (!mBandMemberIds.Contains(bandMemberId))
			{
				mBandMemberIds.Add(bandMemberId);
				return true;
			}
			return false;
		}

		public bool RemoveBandMember(ulong bandMemberId)
		{
			if (mBandMemberIds == null)
			{
				return false;
			}
			// Remove returns false for an id that is not in the list, so nothing else runs in that
			// case.
			if (mBandMemberIds.Remove(bandMemberId))
			{
				SimDescription simDescription = SimDescription.Find(bandMemberId);
				if (simDescription != null)
				{
					Sim createdSim = simDescription.CreatedSim;
					if (createdSim != null)
					{
						OpportunityManager opportunityManager = createdSim.OpportunityManager;
						if (opportunityManager != null)
						{
							Opportunity activeOpportunity = createdSim.OpportunityManager.GetActiveOpportunity(OpportunityCategory.Skill);
							if (activeOpportunity != null)
							{
								// Only the sim's active Skill-category opportunity is checked. It
								// is cancelled at the first HasActiveRockBand requirement, and the
								// break then ends the scan.
								foreach (object mRequirement in activeOpportunity.SharedData.mRequirementList)
								{
									if (mRequirement is Opportunity.OpportunitySharedData.RequirementInfo requirementInfo && requirementInfo.mType == RequirementType.HasActiveRockBand)
									{
										createdSim.OpportunityManager.CancelOpportunity(activeOpportunity.Guid);
										break;
									}
								}
							}
						}
					}
				}
				// The count is read after the removal. For example, a two-member band that loses
				// one member has a count of 1, and the remaining sim's skill gets
				// RemoveOwnerFromBand.
				if (mBandMemberIds.Count == 1)
				{
					SimDescription simDescription2 = SimDescription.Find(mBandMemberIds[0]);
					if (simDescription2 != null)
					{
						RockBand skill = simDescription2.SkillManager.GetSkill<RockBand>(SkillNames.RockBand);
						if (skill != null)
						{
							skill.RemoveOwnerFromBand();
						}
					}
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// When the band has no name, the dialog offers a random localized band name; otherwise it
		/// offers the current name. A null or empty result leaves the name unchanged, and the
		/// method returns mBandName in every case.
		/// </summary>
		public string RenameBandName()
		{
			string title = RockBand.LocalizeString("NameDialogTitle");
			string result = null;
			if (string.IsNullOrEmpty(mBandName))
			{
				string message = RockBand.LocalizeString("NewNameDialogMessage");
				string text = RockBand.LocalizeString("BandNames", false, "Random", new object[0]);
				result = StringInputDialog.Show(title, message, text, RockBand.kMaxLengthBandName, StringInputDialog.Validation.ValidateDefault);
			}
			else
			{
				string message2 = RockBand.LocalizeString("ReNameDialogMessage", mBandName);
				result = StringInputDialog.Show(title, message2, mBandName, RockBand.kMaxLengthBandName, StringInputDialog.Validation.ValidateDefault);
			}
			if (!string.IsNullOrEmpty(result))
			{
				OnSetBandName(result);
			}
			return mBandName;
		}

		/// <summary>
		/// Does nothing when the name is unchanged. Otherwise it stores the name and calls
		/// BandNameUpdate on the RockBand skill of each member that can be resolved.
		/// </summary>
		public void OnSetBandName(string name)
		{
			if (mBandName != name)
			{
				mBandName = name;
				if (mBandMemberIds != null)
				{
					foreach (ulong mBandMemberId in mBandMemberIds)
					{
						SimDescription simDescription = SimDescription.Find(mBandMemberId);
						if (simDescription != null)
						{
							RockBand skill = simDescription.SkillManager.GetSkill<RockBand>(SkillNames.RockBand);
							if (skill != null)
							{
								skill.BandNameUpdate(mBandName);
							}
						}
					}
				}
			}
		}
	}
}
