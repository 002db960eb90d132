/*
 * Holds process-wide autonomy levels, one for humans and one for pets, and answers per-Sim
 * questions about which kinds of autonomy and motive decay are allowed. Levels are set through
 * SetLevel and SetPetLevel, or through the string and Toggle shortcuts. Each setter stores the
 * value and then calls OnSetLevel, which refreshes the debug panel and cancels queued interactions
 * when a level turns autonomy off. The Is…Enabled checks compare the integer value of the Sim's
 * level against a threshold, and selectable Sims need a higher level than the rest. All state is
 * static, so every caller sees the same levels.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;

namespace Sims3.Gameplay.Autonomy
{
	public class AutonomyRestrictions
	{
		/// <summary>
		/// Makes the first Toggle switch both levels off instead of stepping them, whatever they
		/// were before.
		/// </summary>
		private static bool firstTime = true;

		private static AutonomyLevel sLevel = AutonomyLevel.Three;

		private static AutonomyLevel sPetLevel = AutonomyLevel.Three;

		/// <summary>
		/// When set, IsAutoSolveEnabled and IsLocalAutonomyEnabled return false for the active Sim
		/// even when its level is high enough.
		/// </summary>
		public static bool sDisableAutonomyForSelectedSim;

		/// <summary>
		/// Only the human level is changed. Unrecognised strings are ignored and leave the level as
		/// it was, and "full" and "three" both select Three.
		/// </summary>
		public static void SetLevel(string level)
		{
			if (level == "off")
			{
				AutonomyRestrictions.SetLevel(AutonomyLevel.OffForAllSims);
			}
			else if (level == "npconly")
			{
				AutonomyRestrictions.SetLevel(AutonomyLevel.OffForSelectableSims);
			}
			else if (level == "full")
			{
				AutonomyRestrictions.SetLevel(AutonomyLevel.Three);
			}
			else if (level == "one")
			{
				AutonomyRestrictions.SetLevel(AutonomyLevel.One);
			}
			else if (level == "two")
			{
				AutonomyRestrictions.SetLevel(AutonomyLevel.Two);
			}
			else if (level == "three")
			{
				AutonomyRestrictions.SetLevel(AutonomyLevel.Three);
			}
			else if (level == "max")
			{
				AutonomyRestrictions.SetLevel(AutonomyLevel.Max);
			}
		}

		public static void SetLevel(AutonomyLevel level)
		{
			AutonomyRestrictions.sLevel = level;
			// The field is stored first because OnSetLevel reads it back to decide what to cancel.
			AutonomyRestrictions.OnSetLevel(true);
		}

		public static void SetPetLevel(AutonomyLevel level)
		{
			AutonomyRestrictions.sPetLevel = level;
			AutonomyRestrictions.OnSetLevel(false);
		}

		public static void SetOff()
		{
			// Unlike SetLevel and SetPetLevel, this skips OnSetLevel, so no interactions are
			// cancelled and the debug panel is not refreshed.
			AutonomyRestrictions.sLevel = AutonomyLevel.OffForAllSims;
			AutonomyRestrictions.sPetLevel = AutonomyLevel.OffForAllSims;
		}

		public static AutonomyLevel GetLevel()
		{
			return AutonomyRestrictions.GetLevel(true);
		}

		public static AutonomyLevel GetLevel(bool isHuman)
		{
			if (isHuman)
			{
				return AutonomyRestrictions.sLevel;
			}
			return AutonomyRestrictions.sPetLevel;
		}

		public static string GetLevelString()
		{
			string text = string.Empty;
			AutonomyLevel autonomyLevel = sLevel;
			switch (autonomyLevel)
			{
				case AutonomyLevel.OffForAllSims:
					text = "Autonomy Disabled (and motives disabled) for All Sims";
					break;
				case AutonomyLevel.OffForSelectableSims:
					text = "Autonomy Disabled (and motives disabled) for Selectable Sims";
					break;
				case AutonomyLevel.One:
					text = "Autonomy Restricted to Level One";
					break;
				case AutonomyLevel.Two:
					text = "Autonomy Restricted to Level Two";
					break;
				case AutonomyLevel.Three:
					text = "Normal Autonomy";
					break;
				case AutonomyLevel.Max:
					text = "Max Autonomy Level (unrestricted)";
					break;
				default:
					text = "<Undefined autonomy level>";
					break;
			}

			// The pet part is appended only when the pet level is not normal and differs from the
			// human level. For example, human Three with pet One gives "Normal Autonomy -
			// (Pet)Autonomy Restricted to Level One", while human Two with pet Two gives just the
			// human text.
			if (sPetLevel != AutonomyLevel.Three && sPetLevel != sLevel)
			{
				autonomyLevel = sPetLevel;
				switch (autonomyLevel)
				{
					case AutonomyLevel.OffForAllSims:
						{
							text += " - (Pet)Autonomy Disabled (and motives disabled) for All Sims";
							break;
						}
					case AutonomyLevel.OffForSelectableSims:
						{
							text += " - (Pet)Autonomy Disabled (and motives disabled) for Selectable Sims";
							break;
						}
					case AutonomyLevel.One:
						{
							text += " - (Pet)Autonomy Restricted to Level One";
							break;
						}
					case AutonomyLevel.Two:
						{
							text += " - (Pet)Autonomy Restricted to Level Two";
							break;
						}
					case AutonomyLevel.Three:
						{
							text += " - (Pet)Normal Autonomy";
							break;
						}
					case AutonomyLevel.Max:
						{
							text += " - (Pet)Max Autonomy Level (unrestricted)";
							break;
						}
					default:
						{
							text += " - (Pet)<Undefined autonomy level>";
							break;
						}
				}
			}
			return text;
		}

		public static void Toggle()
		{
			if (AutonomyRestrictions.firstTime)
			{
				AutonomyRestrictions.SetLevel(AutonomyLevel.OffForAllSims);
				AutonomyRestrictions.SetPetLevel(AutonomyLevel.OffForAllSims);
				AutonomyRestrictions.firstTime = false;
				return;
			}
			// While the human level's integer value is below 5, both levels step up by one;
			// otherwise both wrap back to OffForAllSims. The pet level is stepped whatever its own
			// value is.
			if ((int)AutonomyRestrictions.sLevel < 5)
			{
				AutonomyRestrictions.SetLevel(AutonomyRestrictions.sLevel + 1);
				AutonomyRestrictions.SetPetLevel(AutonomyRestrictions.sPetLevel + 1);
				return;
			}
			AutonomyRestrictions.SetLevel(AutonomyLevel.OffForAllSims);
			AutonomyRestrictions.SetPetLevel(AutonomyLevel.OffForAllSims);
		}

		public static void SetDefault()
		{
			AutonomyRestrictions.SetLevel(AutonomyLevel.Three);
			AutonomyRestrictions.SetPetLevel(AutonomyLevel.Three);
		}

		public static bool IsDefault()
		{
			// True only when both levels are normal.
			return AutonomyRestrictions.sLevel == AutonomyLevel.Three && AutonomyRestrictions.sPetLevel == AutonomyLevel.Three;
		}

		public static bool IsMotiveDecayEnabled(Sim sim)
		{
			if (Autonomy.DisableMoodContributors)
			{
				return false;
			}
			if (sim != null && sim.SimDescription.MotivesDontDecay)
			{
				return false;
			}
			if (sim != null && !sim.IsSelectable)
			{
				// Non-selectable Sims need an integer level of 1 or more.
				return (int)AutonomyRestrictions.GetLevel(sim.IsHuman) >= 1;
			}
			// A null sim is treated as a selectable human, so it needs a human level of 2 or more.
			return (int)AutonomyRestrictions.GetLevel((sim == null) || sim.IsHuman) >= 2;
		}

		public static bool IsAutoSolveEnabled(Sim sim, bool isExtreme)
		{
			if (sim.Autonomy.AutonomyDisabled)
			{
				return false;
			}
			if (sim.Occupation != null && sim.Occupation.IsAtWork)
			{
				return false;
			}
			if (sim.IsSelectable)
			{
				// Selectable Sims need level 3, and when sDisableAutonomyForSelectedSim is set
				// they must also not be the active Sim. Other Sims only need level 1.
				return (int)AutonomyRestrictions.GetLevel(sim.IsHuman) >= 3 && (!AutonomyRestrictions.sDisableAutonomyForSelectedSim || !sim.IsActiveSim);
			}
			return (int)AutonomyRestrictions.GetLevel(sim.IsHuman) >= 1;
		}

		public static bool IsLocalAutonomyEnabled(Sim sim)
		{
			if (sim.IsSelectable)
			{
				// Has the same shape as IsAutoSolveEnabled, but selectable Sims need 4 and the
				// disabled and at-work checks are absent.
				return (int)AutonomyRestrictions.GetLevel(sim.IsHuman) >= 4 && (!AutonomyRestrictions.sDisableAutonomyForSelectedSim || !sim.IsActiveSim);
			}
			return (int)AutonomyRestrictions.GetLevel(sim.IsHuman) >= 1;
		}

		public static bool IsMetaAutonomyEnabled(Sim sim)
		{
			if (sim.IsSelectable)
			{
				return (int)AutonomyRestrictions.GetLevel(sim.IsHuman) >= 2;
			}
			return (int)AutonomyRestrictions.GetLevel(sim.IsHuman) >= 1;
		}

		public static bool IsAnyAutonomyEnabled(Sim sim)
		{
			// The global cheat and the per-Sim flag override any level.
			if (Cheats.sAutonomyDisabled)
			{
				return false;
			}
			if (sim.Autonomy.AutonomyDisabled)
			{
				return false;
			}
			if (sim.IsSelectable)
			{
				return (int)AutonomyRestrictions.GetLevel(sim.IsHuman) >= 2;
			}
			return (int)AutonomyRestrictions.GetLevel(sim.IsHuman) >= 1;
		}

		public static bool IsTotallyOffForAllSims
		{
			get
			{
				// Looks only at the human level; the pet level may still allow autonomy.
				return AutonomyRestrictions.sLevel == AutonomyLevel.OffForAllSims;
			}
		}

		private static void OnSetLevel(bool humanLevel)
		{
			// humanLevel picks which level to act on and, in the loops below, which Sims: the
			// human level skips pets and the pet level skips humans.
			AutonomyLevel autonomyLevel = humanLevel ? AutonomyRestrictions.sLevel : AutonomyRestrictions.sPetLevel;
			InWorldState.TriggerUpdateDebugDisplayPanelText();
			// When autonomy is off for all, every visible Sim of that kind loses its autonomous
			// interactions, and Sims with a non-null Service lose all their interactions.
			if (autonomyLevel == AutonomyLevel.OffForAllSims)
			{
				if (Sim.VisibleActors != null)
				{
					foreach (Sim current in Sim.VisibleActors)
					{
						if ((!humanLevel || !current.IsPet) && (humanLevel || !current.IsHuman))
						{
							if (current.InteractionQueue != null)
							{
								if (current.Service != null)
								{
									current.InteractionQueue.CancelAllInteractions();
								}
								else
								{
									current.InteractionQueue.CancelAutonomousInteractions();
								}
							}
						}
					}
					return;
				}
			}
			else if (autonomyLevel == AutonomyLevel.OffForSelectableSims)
			{
				// When autonomy is off for selectable Sims, only the active household's Sims are
				// affected and only their autonomous interactions are cancelled. Any other level
				// cancels nothing.
				Household activeHousehold = Household.ActiveHousehold;
				if (activeHousehold != null)
				{
					foreach (Sim current in activeHousehold.AllActors)
					{
						if ((!humanLevel || !current.IsPet) && (humanLevel || !current.IsHuman))
						{
							current.InteractionQueue.CancelAutonomousInteractions();
						}
					}
				}
			}
		}
	}
}
