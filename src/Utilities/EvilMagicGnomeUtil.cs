/*
 * Decides whether a sim receives an evil magic gnome and can mail one to a household. A daily
 * repeating alarm, registered in PostWorldInit and removed in PostWorldShutdown, calls
 * TryToMailEvilGnome for the active household, where the chance scales with the enemy count of the
 * member who has the most enemies. ShouldSimGetEvilGnomeInsteadOfRegular computes a probability
 * adjusted by traits and relationships. Both paths require EP7 and skip households that already
 * own an evil gnome.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace;
using Sims3.Gameplay.CAS;
using Sims3.UI;

namespace Sims3.Gameplay.Utilities
{
	public class EvilMagicGnomeUtil
	{
		[Tunable, TunableComment("The base chance to get an evil gnome instead of a regular magic gnome.  0.0 - 1.0")]
		private static float kBaseChanceToGetEvilGnome = 0.2f;
		[Tunable]
		[TunableComment("The added chance to get an evil gnome for mean-spirited sims.  0.0+  added to kBaseChanceToGetEvilGnome")]
		private static float kAddedChanceForMeanSpiritedSims = 0.1f;
		[Tunable]
		[TunableComment("The list of traits that will qualify a sim to get the kAddedChanceForMeanSpiritedSims. Modifier will only be added once, regardless of how many of these traits the sim has.")]
		private static TraitNames[] kMeanSpiritedTraits = new TraitNames[] {
			TraitNames.MeanSpirited,
		};
		[TunableComment("The added chance to get an evil gnome for sims with an average LTR at or BELOW the kLowAverageLtrLikingThreshold.")]
		[Tunable]
		private static float kAddedChanceForLowAverageLtrLiking = 0.1f;
		[Tunable]
		[TunableComment("The low average LTR with sims in order to get the kAddedChanceForLowAverageLtrLiking bonus.  -100.0 - 100.0")]
		private static float kLowAverageLtrLikingThreshold = -20f;
		[Tunable]
		[TunableComment("The added chance to get an evil gnome for good, friendly sims.  Added to kBaseChanceToGetEvilGnome (probably should be a negative number)")]
		private static float kAddedChanceForGoodFriendlySims = -0.1f;
		[Tunable]
		[TunableComment("The list of traits that will qualify a sim to get the kAddedChanceForGoodFriendlySims.  Modifier will only be added once, regardless of how many of the traits the sim has.")]
		private static TraitNames[] kGoodFriendlyTraits = new TraitNames[] {
			TraitNames.Good,
			TraitNames.Friendly,
		};
		[Tunable]
		[TunableComment("The added chance to get an evil gnome for sims with an average LTR at or ABOVE the kHighAverageLtrLikingThreshold.")]
		private static float kAddedChanceForHighAverageLtrLiking = -0.1f;
		[TunableComment("The high average LTR with sims in order to get the kAddedChanceForHighAverageLtrLiking bonus.  -100.0 - 100.0")]
		[Tunable]
		private static float kHighAverageLtrLikingThreshold = 70f;
		[TunableComment("If a sim in the household has an enemy, this is the daily chance they will get an evil gnome in the mail, per enemy.  0.0 - 1.0")]
		[Tunable]
		private static float kDailyChancePerEnemyToGetEvilGnomeInMail = 0.05f;

		/// <summary>
		/// Holds the repeating alarm between PostWorldInit and PostWorldShutdown; kInvalidHandle
		/// when none is registered.
		/// </summary>
		static AlarmHandle sTryToMailEvilGnomeAlarm = AlarmHandle.kInvalidHandle;

		public static void PostWorldInit()
		{
			// The alarm is registered only outside GlassTower worlds and only when EP7 is
			// installed; it first fires after one day, repeats daily and is never persisted.
			if (GameUtils.GetCurrentWorldType() != WorldType.GlassTower
				&& GameUtils.IsInstalled(ProductVersion.EP7))
			{
				sTryToMailEvilGnomeAlarm = AlarmManager.Global.AddAlarmRepeating(1f, TimeUnit.Days, TryToMailEvilGnome, 1f, TimeUnit.Days,
					"Try to mail evil gnome alarm", AlarmType.NeverPersisted, null);
			}
		}

		public static void PostWorldShutdown()
		{
			AlarmManager.Global.RemoveAlarm(sTryToMailEvilGnomeAlarm);
			// Reset so the field again reads as no alarm registered.
			sTryToMailEvilGnomeAlarm = AlarmHandle.kInvalidHandle;
		}

		public static void TryToMailEvilGnome()
		{
			TryGiveSimEvilGnomeInMail(Household.ActiveHousehold);
		}

		public static bool ShouldSimGetEvilGnomeInsteadOfRegular(Sim s)
		{
			if (!GameUtils.IsInstalled(ProductVersion.EP7)
				|| s == null)
			{
				return false;
			}

			if (DoesHouseholdAlreadyHaveEvilGnome(s.Household))
			{
				return false;
			}

			// Worked example: a Good sim whose relationships average 80 liking gets 0.2 - 0.1 -
			// 0.1 = 0.0, while a MeanSpirited sim averaging -30 gets 0.2 + 0.1 + 0.1 = 0.4. A sim
			// with both a good/friendly and a mean-spirited trait receives both modifiers.
			float chance = kBaseChanceToGetEvilGnome;

			TraitManager tm = s.TraitManager;
			if (tm.HasAnyElement(kGoodFriendlyTraits))
			{
				chance += kAddedChanceForGoodFriendlySims;
			}
			if (tm.HasAnyElement(kMeanSpiritedTraits))
			{
				chance += kAddedChanceForMeanSpiritedSims;
			}

			int count = 0;
			float avg = 0f;
			foreach (Relationship r in Relationship.GetRelationships(s))
			{
				avg += r.CurrentLTRLiking;
				count++;
			}

			// With no relationships the average is skipped, so no liking modifier applies; the
			// else-if means at most one of the low and high modifiers is added.
			if (count != 0)
			{
				avg /= count;
				if (avg <= kLowAverageLtrLikingThreshold)
				{
					chance += kAddedChanceForLowAverageLtrLiking;
				}
				else if (avg >= kHighAverageLtrLikingThreshold)
				{
					chance += kAddedChanceForHighAverageLtrLiking;
				}
			}

			return RandomUtil.RandomChance01(chance);
		}

		public static void TryGiveSimEvilGnomeInMail(Household household)
		{
			if (!GameUtils.IsInstalled(ProductVersion.EP7))
			{
				return;
			}
			
			if (DoesHouseholdAlreadyHaveEvilGnome(household))
			{
				return;
			}

			int max = 0;
			Sim enemySim = null;
			// Finds the member with the most enemies; on a tie the earlier sim is kept because the
			// comparison is strict.
			foreach (Sim s in household.Sims)
			{
				int count = 0;
				foreach (Relationship r in Relationship.GetRelationships(s))
				{
					if (r.AreEnemies())
					{
						count++;
					}
				}

				if (count > max)
				{
					max = count;
					enemySim = s;
				}
			}

			// Null when no member has any enemy, so nothing is mailed.
			if (enemySim == null)
			{
				return;
			}

			// The chance counts only that one sim's enemies: three enemies give 0.05 * 3 = 0.15
			// per day.
			if (RandomUtil.RandomChance01(kDailyChancePerEnemyToGetEvilGnomeInMail * max))
			{
				// The gnome is created only after a mailbox is found, and it goes into the first
				// mailbox returned.
				Mailbox[] mailboxes = Queries.GetObjects<Mailbox>(household.LotHome);
				if (mailboxes.Length == 0)
				{
					return;
				}

				IGameObject mail = GlobalFunctions.CreateObjectOutOfWorld("MagicGnomeEvil", ProductVersion.EP7);
				mailboxes[0].AddMail(mail, true);

				NotificationSystem.Show(TNSNames.EvilGnomeInMail);
			}
		}

		/// <summary>
		/// Returns true if an evil gnome is placed on the household's home lot, in the inventory of
		/// any sim on that lot, or in the shared family inventory; a null household or home lot
		/// counts as none.
		/// </summary>
		static bool DoesHouseholdAlreadyHaveEvilGnome(Household household)
		{
			if (household == null)
			{
				return false;
			}
			Lot lotHome = household.LotHome;
			if (lotHome == null)
			{
				return false;
			}
			if (lotHome.GetObjects<IMagicGnomeEvil>().Length > 0)
			{
				return true;
			}
			foreach (Sim s in lotHome.GetSims())
			{
				if (s.Inventory.Find<IMagicGnomeEvil>() != null)
				{
					return true;
				}
			}
			Inventory inventory = household.SharedFamilyInventory.Inventory;
			if (inventory != null && inventory.Find<IMagicGnomeEvil>() != null)
			{
				return true;
			}
			return false;
		}
	}

}
