/*
 * Stores availability tuning as public threshold and restriction fields plus a ushort bit set of
 * switches. On load, the LoadField methods map persisted booleans. The age booleans go through the
 * age properties into AgeSpeciesAvailabilityFlags, and the other booleans become bits of mFlags.
 * Callers test and change those bits through HasFlags, AddFlags, RemoveFlags and SetFlags.
 * OccultRestrictionAllMask lazily builds a static mask of every OccultTypes value, and
 * PersistGroup ties instances to the cache manager's persist group.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Careers;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Autonomy
{
	[Persistable]
	public class Availability : IPersistGroupAffinity
	{
		/// <summary>
		/// Each switch is one bit of a ushort, so sixteen switches fit at most. A new member needs
		/// an unused power of two so combinations stay distinct.
		/// </summary>
		[Flags]
		internal enum FlagField : ushort
		{
			None = 0x0,
			MotiveBelowCheck = 0x1,
			IncludePastCareers = 0x2,
			AllowNonGreetedSimsIfObjectOutsideAutonomous = 0x4,
			AllowNonGreetedSimsIfObjectOutsideUserDirected = 0x8,
			AllowGreetedSims = 0x10,
			AllowOnCommunityLots = 0x20,
			AllowOnAllLots = 0x40,
			DisallowedIfPregnant = 0x80,
			DisallowedFromInventory = 0x100,
			AllowInTombRoomAutonomous = 0x200,
			OccultRestrictionsHumanDisallowed = 0x400,
			AllowEvenIfNotAllowedInRoomAutonomous = 0x800,
		}

		public const OccultTypes kDefaultOccultRestrictions = OccultTypes.None;

		/// <summary>
		/// Starts as None, so every switch is off until a loader or AddFlags sets it.
		/// </summary>
		private Availability.FlagField mFlags;

		/// <summary>
		/// By default teens, young adults, adults and elders are allowed, while toddlers and
		/// children are not.
		/// </summary>
		public CASAGSAvailabilityFlags AgeSpeciesAvailabilityFlags = CASAGSAvailabilityFlags.Teen | CASAGSAvailabilityFlags.YoungAdult | CASAGSAvailabilityFlags.Adult | CASAGSAvailabilityFlags.Elder;

		public CommodityKind MotiveThresholdType;

		public float MotiveThresholdValue;

		public MoodThresholdType MoodThresholdType;

		public float MoodThresholdValue;

		public SkillNames SkillThresholdType;

		public int SkillThresholdValue;

		public List<TraitNames> ExcludingTraits;

		public List<TraitNames> RequiredTraits;

		public OccupationNames CareerThresholdType;

		public int CareerThresholdValue;

		public List<BuffNames> ExcludingBuffs;

		public List<BuffNames> RequiredBuffs;

		public WorldRestrictionType WorldRestrictionType;

		public List<WorldType> WorldRestrictionWorldTypes;

		public List<WorldName> WorldRestrictionWorldNames;

		public OccultTypes OccultRestrictions;

		public OccultRestrictionType OccultRestrictionType;

		/// <summary>
		/// None doubles as the not-yet-computed marker for OccultRestrictionAllMask, and the mask
		/// is shared by every instance.
		/// </summary>
		private static OccultTypes occultRestrictionTypeAllMask = OccultTypes.None;

		public short SnowLevelValue;

		public bool Children
		{
			// Tests one bit of the age mask; the setter changes only the Child flag and leaves the
			// other ages untouched.
			get
			{
				return ((long)this.AgeSpeciesAvailabilityFlags & 4L) != 0L;
			}
			set
			{
				if (value)
				{
					this.AgeSpeciesAvailabilityFlags |= CASAGSAvailabilityFlags.Child;
				}
				else
				{
					this.AgeSpeciesAvailabilityFlags &= ~CASAGSAvailabilityFlags.Child;
				}
			}
		}

		public bool Adults
		{
			get
			{
				// Reports true when either of two bits is set, while the setter always sets or
				// clears both together. A mask holding only one of them still reads as adults
				// allowed.
				return ((long)this.AgeSpeciesAvailabilityFlags & 32L) != 0L || ((long)this.AgeSpeciesAvailabilityFlags & 16L) != 0L;
			}
			set
			{
				if (value)
				{
					this.AgeSpeciesAvailabilityFlags |= CASAGSAvailabilityFlags.YoungAdult;
					this.AgeSpeciesAvailabilityFlags |= CASAGSAvailabilityFlags.Adult;
				}
				else
				{
					this.AgeSpeciesAvailabilityFlags &= ~CASAGSAvailabilityFlags.YoungAdult;
					this.AgeSpeciesAvailabilityFlags &= ~CASAGSAvailabilityFlags.Adult;
				}
			}
		}

		public bool Toddlers
		{
			get
			{
				return ((long)this.AgeSpeciesAvailabilityFlags & 2L) != 0L;
			}
			set
			{
				if (value)
				{
					this.AgeSpeciesAvailabilityFlags |= CASAGSAvailabilityFlags.Toddler;
				}
				else
				{
					this.AgeSpeciesAvailabilityFlags &= ~CASAGSAvailabilityFlags.Toddler;
				}
			}
		}

		public bool Teens
		{
			get
			{
				return ((long)this.AgeSpeciesAvailabilityFlags & 8L) != 0L;
			}
			set
			{
				if (value)
				{
					this.AgeSpeciesAvailabilityFlags |= CASAGSAvailabilityFlags.Teen;
				}
				else
				{
					this.AgeSpeciesAvailabilityFlags &= ~CASAGSAvailabilityFlags.Teen;
				}
			}
		}

		public bool Elders
		{
			get
			{
				return ((long)this.AgeSpeciesAvailabilityFlags & 64L) != 0L;
			}
			set
			{
				if (value)
				{
					this.AgeSpeciesAvailabilityFlags |= CASAGSAvailabilityFlags.Elder;
				}
				else
				{
					this.AgeSpeciesAvailabilityFlags &= ~CASAGSAvailabilityFlags.Elder;
				}
			}
		}

		/// <summary>
		/// The age loaders go through the setters, so a saved false clears the bit even where the
		/// default had it set. For example, Teens false removes teen from the default mask.
		/// </summary>
		[LoadField("Children")]
		private void LoadFieldChildren(bool children)
		{
			this.Children = children;
		}

		[LoadField("Adults")]
		private void LoadFieldAdults(bool adults)
		{
			this.Adults = adults;
		}

		[LoadField("Toddlers")]
		private void LoadFieldToddlers(bool toddlers)
		{
			this.Toddlers = toddlers;
		}

		[LoadField("Teens")]
		private void LoadFieldTeens(bool teens)
		{
			this.Teens = teens;
		}

		[LoadField("Elders")]
		private void LoadFieldElders(bool elders)
		{
			this.Elders = elders;
		}

		/// <summary>
		/// Unlike the age loaders, the flag loaders only add a bit when the saved value is true and
		/// never clear one. A saved false leaves the current bit as it was.
		/// </summary>
		[LoadField("MotiveBelowCheck")]
		private void LoadFieldMotiveBelowCheck(bool motiveBelowCheck)
		{
			if (motiveBelowCheck)
			{
				this.AddFlags(Availability.FlagField.MotiveBelowCheck);
			}
		}

		[LoadField("IncludePastCareers")]
		private void LoadFieldIncludePastCareers(bool iIncludePastCareers)
		{
			if (iIncludePastCareers)
			{
				this.AddFlags(Availability.FlagField.IncludePastCareers);
			}
		}

		[LoadField("AllowNonGreetedSimsIfObjectOutsideAutonomous")]
		private void LoadFieldAllowNonGreetedSimsIfObjectOutsideAutonomous(bool allowNonGreetedSimsIfObjectOutsideAutonomous)
		{
			if (allowNonGreetedSimsIfObjectOutsideAutonomous)
			{
				this.AddFlags(Availability.FlagField.AllowNonGreetedSimsIfObjectOutsideAutonomous);
			}
		}

		[LoadField("AllowNonGreetedSimsIfObjectOutsideUserDirected")]
		private void LoadFieldAllowNonGreetedSimsIfObjectOutsideUserDirected(bool allowNonGreetedSimsIfObjectOutsideUserDirected)
		{
			if (allowNonGreetedSimsIfObjectOutsideUserDirected)
			{
				this.AddFlags(Availability.FlagField.AllowNonGreetedSimsIfObjectOutsideUserDirected);
			}
		}

		[LoadField("AllowGreetedSims")]
		private void LoadFieldAllowGreetedSims(bool allowGreetedSims)
		{
			if (allowGreetedSims)
			{
				this.AddFlags(Availability.FlagField.AllowGreetedSims);
			}
		}

		[LoadField("AllowOnCommunityLots")]
		private void LoadFieldAllowOnCommunityLots(bool allowOnCommunityLots)
		{
			if (allowOnCommunityLots)
			{
				this.AddFlags(Availability.FlagField.AllowOnCommunityLots);
			}
		}

		[LoadField("AllowOnAllLots")]
		private void LoadFieldAllowOnAllLots(bool allowOnAllLots)
		{
			if (allowOnAllLots)
			{
				this.AddFlags(Availability.FlagField.AllowOnAllLots);
			}
		}

		[LoadField("DisallowedIfPregnant")]
		private void LoadFieldDisallowedIfPregnant(bool disallowedIfPregnant)
		{
			if (disallowedIfPregnant)
			{
				this.AddFlags(Availability.FlagField.DisallowedIfPregnant);
			}
		}

		[LoadField("DisallowedFromInventory")]
		private void LoadFieldDisallowedFromInventory(bool disallowedFromInventory)
		{
			if (disallowedFromInventory)
			{
				this.AddFlags(Availability.FlagField.DisallowedFromInventory);
			}
		}

		[LoadField("AllowInTombRoomAutonomous")]
		private void LoadFieldAllowInTombRoomAutonomous(bool allowInTombRoomAutonomous)
		{
			if (allowInTombRoomAutonomous)
			{
				this.AddFlags(Availability.FlagField.AllowInTombRoomAutonomous);
			}
		}

		public static OccultTypes OccultRestrictionAllMask
		{
			get
			{
				// Built on first use by OR-ing every declared OccultTypes value; for example,
				// values None, A and B give A|B. If that OR came out as None, the loop would run
				// again on every call.
				if (Availability.occultRestrictionTypeAllMask == OccultTypes.None)
				{
					Array values = Enum.GetValues(typeof(OccultTypes));
					foreach (OccultTypes occultTypes in values)
					{
						Availability.occultRestrictionTypeAllMask |= occultTypes;
					}
				}
				return Availability.occultRestrictionTypeAllMask;
			}
		}

		public object PersistGroup
		{
			get
			{
				// Supplies the persist group required by IPersistGroupAffinity, taken from the
				// cache manager.
				return CacheManager.PersistGroup;
			}
		}

		internal bool HasFlags(Availability.FlagField test)
		{
			// True only when every bit in test is set. With mFlags 0x01, testing 0x11 gives 0x01
			// and fails, and testing None always succeeds.
			return (this.mFlags & test) == test;
		}

		internal void AddFlags(Availability.FlagField add)
		{
			this.mFlags |= add;
		}

		internal void RemoveFlags(Availability.FlagField remove)
		{
			// Clears only the given bits and leaves the others unchanged.
			this.mFlags &= ~remove;
		}

		internal void SetFlags(Availability.FlagField flags, bool add)
		{
			// Lets a caller write a bool straight into one or more bits; false clears every bit in
			// flags.
			if (add)
			{
				this.AddFlags(flags);
			}
			else
			{
				this.RemoveFlags(flags);
			}
		}
	}
}
