/*
 * Extends the lot-visit interaction so a Sim can bring others along. The definition builds the
 * menu name from the lot and the Sim's situation: NPC parties, dorm, sorority and fraternity lots,
 * households, or named lots, with date, pack or group variants. The test requires either a callbox
 * on a residential lot or a household. It also requires either a grouping situation or at least
 * one valid follower, and it refuses Sims banned from a visible NPC party. When the Sim is not
 * already grouped, the pie menu lists valid followers to choose from.
 */
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.StoryProgression;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Pools;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.UI.ObjectPicker;

namespace Sims3.Gameplay.Core
{
	internal sealed class VisitLotWith : VisitLot
	{
		public class VisitWithDefinition : VisitLot.Definition
		{
			private const string sLocalizationKey = "Gameplay/Core/VisitLotWith";

			private static string GenderLocalizeString(bool isFemale, string name, params object[] parameters)
			{
				return Localization.LocalizeString(isFemale, "Gameplay/Core/VisitLotWith:" + name, parameters);
			}

			protected override string GetInteractionName(Sim a, Lot target, InteractionObjectPair interaction)
			{
				Household household = target.Household;
				Callbox callbox = null;
				if (target.IsResidentialLot)
				{
					callbox = target.FindCallbox();
				}
				bool forDate;
				// flag is true in a group or date situation. forDate and forPack then choose the
				// key suffix, and date is checked before pack. forPack comes from a separate
				// situation query.
				bool flag = a.IsInGroupOrDateSituation(out forDate);
				bool forPack;
				a.IsInGroupOrPackSituation(out forPack);
				if (callbox != null || household != null)
				{
					NpcParty npcParty = Situations.NpcParty.TryGetNpcPartyOnLot(target);
					if (npcParty != null && npcParty.IsVisibleToPlayer())
					{
						// The key starts as Attend or Crash depending on invitation, then gains
						// Date, Pack or Group when the Sim is grouped. For example, an uninvited
						// Sim on a date gets CrashNpcPartyDate. The host is the format argument.
						string localizedKey = npcParty.IsSimConsideredInvited(a) ? "AttendNpcParty" : "CrashNpcParty";
						if (flag)
						{
							if (forDate)
							{
								localizedKey += "Date";
							}
							else if (forPack)
							{
								localizedKey += "Pack";
							}
							else
							{
								localizedKey += "Group";
							}
						}
						return GenderLocalizeString(a.IsFemale, localizedKey, npcParty.Host);
					}
					// Dorm, sorority and fraternity lots return a name here only for grouped Sims.
					// An ungrouped Sim falls through to the household and lot-name strings below.
					if (target.IsCoedDormitoryLot)
					{
						if (flag)
						{
							if (forDate)
							{
								return GenderLocalizeString(a.IsFemale, "DormLotWithDate", new object[0]);
							}
							if (forPack)
							{
								return GenderLocalizeString(a.IsFemale, "DormLotWithPack", new object[0]);
							}
							return GenderLocalizeString(a.IsFemale, "DormLot", new object[0]);
						}
					}
					else if (target.IsSororityLot)
					{
						if (flag)
						{
							if (forDate)
							{
								return GenderLocalizeString(a.IsFemale, "SororityLotWithDate", new object[0]);
							}
							if (forPack)
							{
								return GenderLocalizeString(a.IsFemale, "SororityLotWithPack", new object[0]);
							}
							return GenderLocalizeString(a.IsFemale, "SororityLot", new object[0]);
						}
					}
					else if (target.IsFraternityLot && flag)
					{
						if (forDate)
						{
							return GenderLocalizeString(a.IsFemale, "FratLotWithDate", new object[0]);
						}
						if (forPack)
						{
							return GenderLocalizeString(a.IsFemale, "FratLotWithPack", new object[0]);
						}
						return GenderLocalizeString(a.IsFemale, "FratLot", new object[0]);
					}
					if (household != null)
					{
						if (flag)
						{
							string keySuffix = string.Empty;
							if (forDate)
							{
								keySuffix = "VisitNameLotWithDate";
							}
							else if (forPack)
							{
								keySuffix = "VisitNameLotWithPack";
							}
							else
							{
								keySuffix = "VisitNameLotWith";
							}
							// Grouped visits take their string from GroupingSituation's table with
							// the household name. Ungrouped visits use this class's VisitHousehold
							// key.
							return GroupingSituation.LocalizeString(a.IsFemale, keySuffix, household.Name);
						}
						return GenderLocalizeString(a.IsFemale, "VisitHousehold", household.Name);
					}
					string name = target.Name;
					if (!string.IsNullOrEmpty(name))
					{
						return Localization.LocalizeString(a.IsFemale, "Gameplay/Core/VisitCommunityLot:VisitNamedLotWith", name);
					}
					return Localization.LocalizeString(a.IsFemale, "Gameplay/Core/VisitCommunityLotWith:None", new object[0]);
				}
				// This covers a lot with neither a callbox nor a household, which Test rejects,
				// but naming still handles it. Grouped Sims get the pack key or the plain key;
				// there is no separate date key here.
				if (flag)
				{
					string text = string.Empty;
					if (forPack)
					{
						text = "VisitLotWithPack";
					}
					else
					{
						text = "VisitLotWith";
					}
					return GroupingSituation.LocalizeString(a.IsFemale, text, new object[0]);
				}
				// A venue-specific key under VisitLot is used when it exists. Otherwise the
				// generic "none" string is used.
				string text2 = "Gameplay/Core/VisitLot:" + target.GetMetaAutonomyVenueType();
				if (Localization.HasLocalizationString(text2))
				{
					return Localization.LocalizeString(a.IsFemale, text2);
				}
				return Localization.LocalizeString(a.IsFemale, "Gameplay/Core/VisitCommunityLotWith:None", new object[0]);
			}

			protected override bool Test(Sim a, Lot target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
			{
				// A non-residential lot never gets a callbox here, so it passes only if it has a
				// household.
				Callbox callbox = target.IsResidentialLot ? target.FindCallbox() : null;
				if (callbox == null && target.Household == null)
				{
					return false;
				}
				// A Sim already in a grouping situation passes. Otherwise GetValidFollowers must
				// find at least one Sim to bring.
				if (!a.IsInGroupingSituation() && Terrain.GoHereWith.GetValidFollowers(a, false).Count == 0)
				{
					return false;
				}
				Situations.NpcParty npcParty = Situations.NpcParty.TryGetNpcPartyOnLot(target);
				if (npcParty != null && npcParty.IsVisibleToPlayer() && npcParty.IsSimBanned(a))
				{
					// The tooltip delegate is set only in the banned case. Every other failing
					// path leaves it unchanged.
					greyedOutTooltipCallback = delegate
					{
						return VisitLot.LocalizeString("NotOnGuestList", a);
					};
					return false;
				}
				// The remaining conditions come from VisitLot's own definition test, which runs
				// only after the checks above pass.
				return base.Test(a, target, isAutonomous, ref greyedOutTooltipCallback);
			}

			public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
			{
				Sim sim = parameters.Actor as Sim;
				// Grouped Sims get no picker: null lists and zero selectable rows.
				if (sim.IsInGroupingSituation())
				{
					listObjs = null;
					headers = null;
					NumSelectableRows = 0;
				}
				else
				{
					NumSelectableRows = -1;
					// The picker rows are the actor's valid followers, using the one-argument
					// overload rather than Test's call that passes false.
					PopulateSimPicker(ref parameters, out listObjs, out headers, Terrain.GoHereWith.GetValidFollowers(parameters.Actor), false);
				}
			}
		}

		public static readonly InteractionDefinition VisitWithSingleton = new VisitWithDefinition();
	}
}
