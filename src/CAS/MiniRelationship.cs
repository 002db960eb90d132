/*
 * Holds one side's record of a relationship with another sim, addressed by that sim's description
 * id: a liking value, the long-term relationship state, romance visibility state and points,
 * interaction bits, and a packed set of knowledge flags. GetKnownInfo turns the knowledge flags,
 * displayed traits and known degrees into the entries a UI list shows about the other sim.
 * UpdateLTR recomputes the relationship state from the interaction bits and liking. Lookups
 * through MiniSimDescription.Find reach the other sim's record, so SetRomanceToCheating, the
 * romance debug text and CleanSlate can read or change the matching side held by the other sim.
 */
using System;
using System.Collections.Generic;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.Academics;

namespace Sims3.Gameplay.CAS
{
	// This is one person's view of a single relationship between two people. There are two instances
	// of this per relationship pair.
    [Persistable]
    public class MiniRelationship : IMiniRelationship
	{
		/// <summary>
		/// Each member is a single bit of the ushort mFlags, so several can be combined and tested
		/// or cleared together.
		/// </summary>
		[Flags]
		internal enum FlagField : ushort
		{
			None						= 0x0000,
			KnowsPartner				= 0x0001,
			KnowsCareer					= 0x0002,
			IsKnownRich					= 0x0004,
			SignKnown					= 0x0008,
			AlmaMaterKnown				= 0x0010,
			IsRomanceActive				= 0x0020,
			IsPetRel					= 0x0040,
			IsPetToPetRel				= 0x0080,
		}

		/// <summary>
		/// Restores the enum state from a saved name through Relationship.GetLtrEnumValue rather
		/// than reading a number.
		/// </summary>
		[LoadField("CurrentLTRName")]
		void LoadFieldCurrentLTRName(string ltrName)
		{
			this.CurrentLtr = Relationship.GetLtrEnumValue(ltrName);
		}

		/// <summary>
		/// These bool loaders only add their flag on true; a false value leaves mFlags as it is and
		/// never clears a bit.
		/// </summary>
		[LoadField("KnowsPartner")]
		void LoadFieldKnowsPartner(bool knowsPartner)
		{
			if(knowsPartner)
			{
				AddFlags(FlagField.KnowsPartner);
			}
		}

		[LoadField("KnowsCareer")]
		void LoadFieldKnowsCareer(bool knowsCareer)
		{
			if(knowsCareer)
			{
				AddFlags(FlagField.KnowsCareer);
			}
		}

		[LoadField("IsKnownRich")]
		void LoadFieldIsKnownRich(bool isKnownRich)
		{
			if(isKnownRich)
			{
				AddFlags(FlagField.IsKnownRich);
			}
		}

		[LoadField("SignKnown")]
		void LoadFieldSignKnown(bool signKnown)
		{
			if(signKnown)
			{
				AddFlags(FlagField.SignKnown);
			}
		}

		[LoadField("AlmaMaterKnown")]
		void LoadFieldAlmaMaterKnown(bool almaMaterKnown)
		{
			if(almaMaterKnown)
			{
				AddFlags(FlagField.AlmaMaterKnown);
			}
		}

		[LoadField("IsRomanceActive")]
        void LoadFieldIsRomanceActive(bool isRomanceActive)
		{
			if(isRomanceActive)
			{
				AddFlags(FlagField.IsRomanceActive);
			}
		}

		/// <summary>
		/// True only when every bit in test is set, and always true for None. Example: with mFlags
		/// 0x0009 and test KnowsPartner|KnowsCareer (0x0003), 0x0009 &amp; 0x0003 is 0x0001, so the
		/// result is false.
		/// </summary>
		internal bool HasFlags(FlagField test)
		{
			return (mFlags & test) == test;
		}

		internal void AddFlags(FlagField add)
		{
			mFlags |= add;
		}

		internal void RemoveFlags(FlagField remove)
		{
			// Clearing through the complement leaves other bits alone, and removing a bit that is
			// not set changes nothing.
			mFlags &= ~remove;
		}

		/// <summary>
		/// Lets the bool pet properties write one flag with a single call.
		/// </summary>
		internal void SetFlags(FlagField flags, bool add)
		{
			if(add)
			{
				AddFlags(flags);
			}
			else
			{
				RemoveFlags(flags);
			}
		}

		/// <summary>
		/// Returns an empty list when otherTsd is null. Entries are added in a fixed order: traits,
		/// career, partner, degrees, school, wealth, zodiac, alma mater, celebrity.
		/// </summary>
		public List<KnownInfo> GetKnownInfo(MiniSimDescription tsd, MiniSimDescription otherTsd)
		{
			List<KnownInfo> knownInfoList = new List<KnownInfo>();
			if(otherTsd == null)
			{
				return knownInfoList;
			}
			bool otherIsHuman = otherTsd.IsHuman;
			string unknownStr = Localization.LocalizeString("Ui/Caption/HUD/RelationshipsPanel:UnknownTrait", new object[0]);
			ResourceKey unknownKey = ResourceKey.CreatePNGKey("trait_unknown", 0u);
			// An Unknown placeholder still gets a slot, using the shared unknown caption and icon,
			// so hidden traits show as unknown entries.
			foreach(TraitNames traitName in TraitsDisplayed)
			{
				if(traitName == TraitNames.Unknown)
				{
					knownInfoList.Add(new KnownInfo(unknownStr, unknownKey, KnownInfoType.Description));
				}
				else
				{
					Trait trait = TraitManager.GetTraitFromDictionary(traitName);
					knownInfoList.Add(new KnownInfo(trait.TraitName(otherTsd.IsFemale), trait.IconKey, KnownInfoType.Trait));
				}
			}
			// Only for humans whose career is known. No job gives the unemployed caption; a job
			// without an icon gets its name with an invalid key; otherwise the name plus a PNG
			// icon.
			if(otherIsHuman && HasFlags(FlagField.KnowsCareer))
			{
				if(string.IsNullOrEmpty(otherTsd.JobOrServiceName))
				{
					knownInfoList.Add(new KnownInfo(Localization.LocalizeString(otherTsd.IsFemale, "Ui/Caption/HUD/KnownInfoDialog:Unemployed", new object[0]), ResourceKey.kInvalidResourceKey, KnownInfoType.Career));
				}
				else if(string.IsNullOrEmpty(otherTsd.JobIcon))
				{
					string jobName = Localization.LocalizeString(otherTsd.IsFemale, otherTsd.JobOrServiceName, new object[0]);
					knownInfoList.Add(new KnownInfo(jobName, ResourceKey.kInvalidResourceKey, KnownInfoType.Career));
				}
				else
				{
					knownInfoList.Add(new KnownInfo(Localization.LocalizeString(otherTsd.IsFemale, otherTsd.JobOrServiceName, new object[0]), ResourceKey.CreatePNGKey(otherTsd.JobIcon, 0u), KnownInfoType.Career));
				}
			}
			// Needs both the flag and a nonzero PartnerId, and the partner must be found. The
			// state is read from the other sim's side toward that partner; None, Ex and ExSpouse
			// show the "None" caption instead of a name.
			if(HasFlags(FlagField.KnowsPartner) && otherTsd.PartnerId != 0ul)
			{
				MiniSimDescription knownPartner = MiniSimDescription.Find(otherTsd.PartnerId);
				if(knownPartner != null)
				{
					LongTermRelationshipTypes CurrentLTR = otherTsd.GetMiniRelationship(knownPartner).CurrentLTR;
					switch(CurrentLTR)
					{
						case LongTermRelationshipTypes.None:
						case LongTermRelationshipTypes.Ex:
						case LongTermRelationshipTypes.ExSpouse:
							knownInfoList.Add(new KnownInfo(Localization.LocalizeString("Ui/Caption/HUD/KnownInfoDialog:None", new object[0]), ResourceKey.kInvalidResourceKey, KnownInfoType.RelationShip));
							break;
						default:
							// The icon depends on this relationship's pet-to-pet flag.
							knownInfoList.Add(new KnownInfo(knownPartner.FirstName, RelationshipFunctions.GetLTRRelationshipImageKey(CurrentLTR, HasFlags(FlagField.IsPetToPetRel)), KnownInfoType.RelationShip));
							break;
					}
				}
			}
			// Degrees are grouped into DegreeElement entries of at most five icons. Example: seven
			// degrees with static data fill one entry with five icons; the sixth pushes it and
			// starts a new one, which holds two and is added after the loop. Each group's caption
			// and main icon come from its last degree. Degrees without static data are skipped,
			// but one entry is still added whenever DegreesKnown is non-empty.
			if(DegreesKnown.Count > 0)
			{
				KnownInfo degreeInfo = new KnownInfo("", ResourceKey.kInvalidResourceKey, KnownInfoType.DegreeElement);
				foreach(AcademicDegreeNames elm in DegreesKnown)
				{
					AcademicDegreeStaticData staticData = AcademicDegreeManager.GetStaticElement(elm);
					if(staticData != null)
					{
						if(degreeInfo.mDegreeIcons.Count == 5)
						{
							knownInfoList.Add(degreeInfo);
							degreeInfo = new KnownInfo("", ResourceKey.kInvalidResourceKey, KnownInfoType.DegreeElement);
						}
						ResourceKey degreeIcon = ResourceKey.CreatePNGKey(staticData.DegreeIcon, 0u);
						degreeInfo.mDegreeIcons.Add(degreeIcon);
						degreeInfo.mIconKey = degreeIcon;
						degreeInfo.mInfo = staticData.DegreeName;
					}
				}
				knownInfoList.Add(degreeInfo);
			}
			// Shown for any human with a school name, without checking a knowledge flag.
			if(otherIsHuman && !string.IsNullOrEmpty(otherTsd.SchoolName))
			{
				knownInfoList.Add(new KnownInfo(otherTsd.SchoolName, ResourceKey.CreatePNGKey(otherTsd.SchoolIconName, 0), KnownInfoType.Degree));
			}
			if(HasFlags(FlagField.IsKnownRich))
			{
				knownInfoList.Add(new KnownInfo(Localization.LocalizeString(otherTsd.IsFemale, "Ui/Caption/HUD/KnownInfoDialog:IsRich", new object[0]), ResourceKey.CreatePNGKey("w_simoleon_32", 0u), KnownInfoType.Millionaire));
			}
			// The icon name and caption key are both built from the Zodiac enum name, giving
			// sign_<name>_sm for the icon.
			if(otherIsHuman && (HasFlags(FlagField.SignKnown)) && !otherTsd.IsEP11Bot)
			{
				string str = "sign_";
				str = str + otherTsd.Zodiac.ToString() + "_sm";
				ResourceKey iconKey = ResourceKey.CreatePNGKey(str, 0u);
				knownInfoList.Add(new KnownInfo(Localization.LocalizeString(otherTsd.IsFemale, "Ui/Caption/HUD/KnownInfoDialog:" + otherTsd.Zodiac.ToString(), new object[0]), iconKey, KnownInfoType.Zodiac));
			}
			if(otherIsHuman && (HasFlags(FlagField.AlmaMaterKnown)) && otherTsd.AlmaMater != AlmaMater.None)
			{
				knownInfoList.Add(new KnownInfo(otherTsd.AlmaMaterName, ResourceKey.CreatePNGKey("w_simple_school_career_s", 0u), KnownInfoType.AlmaMater));
			}
			// A level of zero means no celebrity entry; any higher level is kept on the entry as
			// well as in its caption.
			uint celebrityLevel = otherTsd.CelebrityLevel;
			if(celebrityLevel > 0)
			{
				string name = CelebrityManager.GetLevelName(otherTsd.CelebrityLevel, otherTsd.IsFemale);
				KnownInfo celebInfo = new KnownInfo(name, ResourceKey.CreatePNGKey("hud_i_celebrity_page", 0u), KnownInfoType.Celebrity);
				celebInfo.mCelebrityLevel = celebrityLevel;
				knownInfoList.Add(celebInfo);
			}
			return knownInfoList;
		}

        /// <summary>
        /// Liking is held within -100 to 100; setting 130 stores 100 and setting -150 stores -100.
        /// </summary>
        public float Value
        {
			get
			{
				return mValue;
			}
			set
			{
				mValue = MathUtils.Clamp(value, -100f, 100f);
			}
		}

		/// <summary>
		/// Held within 0 to 100 through this setter; CleanSlateInternal writes the field directly.
		/// </summary>
		public float RomanceVisibilityPoints
		{
			get
			{
				return mRomanceVisibilityPoints;
			}
			set
			{
				mRomanceVisibilityPoints = MathUtils.Clamp(value, 0f, 100f);
			}
		}

		/// <summary>
		/// PositiveInfinity is ruled out explicitly, since it would otherwise pass the threshold
		/// test.
		/// </summary>
		public bool AreAttracted
		{
			get
			{
				return AttractionScore != float.PositiveInfinity && AttractionScore >= Relationship.kAttractionThreshold;
			}
		}

		/// <summary>
		/// Romantic now needs all three: a romantic state, a romance state other than None, and the
		/// active flag. WasRomantic requires a non-romantic state and a cleared flag while a
		/// romance state is still recorded.
		/// </summary>
		public bool AreRomantic()
		{
			return LTRData.Get(CurrentLtr).IsRomantic && RomanceState != RomanceVisibilityStateType.None && HasFlags(FlagField.IsRomanceActive);
		}

		public bool WasRomantic()
		{
			return !LTRData.Get(CurrentLtr).IsRomantic && RomanceState != RomanceVisibilityStateType.None && !HasFlags(FlagField.IsRomanceActive);
		}

		public bool AreFriends()
		{
			return LTRData.Get(CurrentLtr).IsFriendly;
		}

		public bool AreEnemies()
		{
			return LTRData.Get(CurrentLtr).IsEnemy;
		}

		/// <summary>
		/// Relation is judged only by whether a familial description is present.
		/// </summary>
		public bool AreRelated()
		{
			return !string.IsNullOrEmpty(FamilialString);
		}

		public bool AreRoommates()
		{
			return mAreRoommates;
		}

		public LongTermRelationshipTypes CurrentLTR
		{
			get
			{
				return CurrentLtr;
			}
		}

		/// <summary>
		/// Reports the same clamped liking as Value.
		/// </summary>
		public float CurrentLTRLiking
		{
			get
			{
				return Value;
			}
		}

		public bool IsPetRelationship
		{
			get
			{
				return HasFlags(FlagField.IsPetRel);
			}
			set
			{
				SetFlags(FlagField.IsPetRel, value);
			}
		}

		public bool IsPetToPetRelationship
		{
			get
			{
				return HasFlags(FlagField.IsPetToPetRel);
			}
			set
			{
				SetFlags(FlagField.IsPetToPetRel, value);
			}
		}

		/// <summary>
		/// Ignores its argument and returns the stored id of the other sim.
		/// </summary>
		public ulong GetOtherSimDescriptionId(IMiniSimDescription d)
		{
			return SimDescriptionId;
		}

		/// <summary>
		/// Removes Unknown placeholders so only revealed traits are returned; KnownTraitsCount and
		/// KnownTraitsContains rebuild this list on each call and ignore their sim argument.
		/// </summary>
		public List<TraitNames> KnownTraits()
		{
			List<TraitNames> output = new List<TraitNames>();
			foreach(TraitNames t in TraitsDisplayed)
			{
				if(t != TraitNames.Unknown)
				{
					output.Add(t);
				}
			}
			return output;
		}

		public bool HasInteractionBitSet(LongTermRelationship.InteractionBits bit)
		{
			// Unlike HasFlags, true when any one bit of the mask is set.
			return !((InteractionBits & bit) == 0);
		}

		public void AddInteractionBit(LongTermRelationship.InteractionBits bit)
		{
			InteractionBits |= bit;
		}

		public void RemoveInteractionBit(LongTermRelationship.InteractionBits bit)
		{
			// With a multi-bit mask, one set bit is enough for the call to clear every bit in that
			// mask.
			if(HasInteractionBitSet(bit))
			{
				InteractionBits &= ~bit;
			}
		}

		public int KnownTraitsCount(IMiniSimDescription s)
		{
			return KnownTraits().Count;
		}

		public bool KnownTraitsContains(IMiniSimDescription s, ulong traitName)
		{
			return KnownTraits().Contains((TraitNames)traitName);
		}

		public bool HasInteractionBitSet(ulong bit)
		{
			// The ulong is narrowed to int before the enum cast, so bits above the low 32 are
			// dropped.
			return HasInteractionBitSet((LongTermRelationship.InteractionBits)(int)bit);
		}

		/// <summary>
		/// Does nothing when the other sim cannot be found. The new state comes from the
		/// interaction bits, liking, previous state, a default time and both genealogies; the
		/// localized name is refreshed only when LTRData has an entry.
		/// </summary>
		public void UpdateLTR(MiniSimDescription myMSD)
		{
			MiniSimDescription otherMSD = MiniSimDescription.Find(SimDescriptionId);
			if(otherMSD != null)
			{
				CurrentLtr = LongTermRelationship.CalculateLTRState(InteractionBits, Value, CurrentLtr, default(DateAndTime), myMSD.Genealogy, otherMSD.Genealogy);
				LTRData ltrData = LTRData.Get(CurrentLtr);
				if(ltrData != null)
				{
					CurrentLTRNameLocalized = ltrData.GetName(myMSD, otherMSD);
				}
			}
		}

		/// <summary>
		/// Returns null when there is no romance state, when either sim is missing, or when the
		/// other sim has no record toward the owner; otherwise both sides' romance states are
		/// combined into the text.
		/// </summary>
		public string GetDebugTextForRomanceVisibility(ulong simDescriptionIdOwner)
		{
			if(RomanceState == RomanceVisibilityStateType.None)
			{
				return null;
			}
			MiniSimDescription simDescriptionOwner = MiniSimDescription.Find(simDescriptionIdOwner);
			MiniSimDescription simDescriptionRomanced = MiniSimDescription.Find(SimDescriptionId);
			if(simDescriptionOwner == null || simDescriptionRomanced == null)
			{
				return null;
			}
			MiniRelationship relRomanced = simDescriptionRomanced.GetMiniRelationship(simDescriptionOwner) as MiniRelationship;
			if(relRomanced == null)
			{
				return null;
			}
			return RomanceVisibilityState.GetDebugTextForRomanceVisibilityInternal(null, null, simDescriptionOwner.FullName, simDescriptionRomanced.FullName, RomanceState, relRomanced.RomanceState, RomanceVisibilityState.GetLevel(mRomanceVisibilityPoints), mRomanceVisibilityPoints, HasFlags(FlagField.IsRomanceActive));
		}

		public void SetRomanceToCheating(ulong cheaterSimDescriptionId)
		{
			// When the cheater is a sim other than the one this side points to, only this side is
			// marked.
			if(cheaterSimDescriptionId != SimDescriptionId)
			{
				RomanceState = RomanceVisibilityStateType.Cheating;
			}
			else
			{
				MiniSimDescription cheaterSimDescription = MiniSimDescription.Find(cheaterSimDescriptionId);
				MiniSimDescription victimSimDescription = MiniSimDescription.Find(SimDescriptionId);
				if(cheaterSimDescription != null && victimSimDescription != null)
				{
					MiniRelationship relStuckOnCheater = cheaterSimDescription.GetMiniRelationship(victimSimDescription) as MiniRelationship;
					if(relStuckOnCheater != null)
					{
						relStuckOnCheater.RomanceState = RomanceVisibilityStateType.Cheating;
					}
				}
			}
		}

		/// <summary>
		/// The start time is reported only while the romance flag is set; otherwise startTime is 0
		/// and the result is false.
		/// </summary>
		public bool TryGetActiveRomanceStartTime(out long startTime)
		{
			if(HasFlags(FlagField.IsRomanceActive))
			{
				startTime = RomanceStartTime.Ticks;
				return true;
			}
			startTime = 0L;
			return false;
		}

		/// <summary>
		/// Resets this side first, then looks up the other sim and, from it, its record toward
		/// simCleaningSlate, trying a full SimDescription before a MiniSimDescription. If either
		/// lookup fails, only this side is reset.
		/// </summary>
		public void CleanSlate(ulong simCleaningSlate)
		{
			CleanSlateInternal();
			MiniSimDescription msdCleaningSlate = MiniSimDescription.Find(SimDescriptionId);
			if(msdCleaningSlate != null)
			{
				IMiniSimDescription simDescriptionCleaningSlateMine = SimDescription.Find(simCleaningSlate);
				if(simDescriptionCleaningSlateMine == null)
				{
					simDescriptionCleaningSlateMine = MiniSimDescription.Find(simCleaningSlate);
				}
				if(simDescriptionCleaningSlateMine != null)
				{
					MiniRelationship relCleaningSlate = msdCleaningSlate.GetMiniRelationship(simDescriptionCleaningSlateMine) as MiniRelationship;
					if(relCleaningSlate != null)
					{
						relCleaningSlate.CleanSlateInternal();
					}
				}
			}
		}
		
		/// <summary>
		/// Clears the romance state, points, start time and active flag. Only a romantic state is
		/// then demoted: the listed bits are removed before the acquaintance bits are added, so
		/// acquaintance bits also in the removal list remain, and the state is forced to
		/// Acquaintance.
		/// </summary>
		private void CleanSlateInternal()
		{
			RomanceState = RomanceVisibilityStateType.None;
			mRomanceVisibilityPoints = 0f;
			RomanceStartTime = new DateAndTime(0L);
			RemoveFlags(FlagField.IsRomanceActive);
			LTRData exitRomanceLTR = LTRData.Get(CurrentLTR);
			if(exitRomanceLTR != null && exitRomanceLTR.IsRomantic)
			{
				foreach(LongTermRelationship.InteractionBits interactionBit in RomanceVisibilityState.kLtrBitsToRemoveOnCleanSlate)
				{
					RemoveInteractionBit(interactionBit);
				}
				LTRData acquaintanceLTR = LTRData.Get(LongTermRelationshipTypes.Acquaintance);
				if(acquaintanceLTR != null)
				{
					AddInteractionBit(acquaintanceLTR.InteractionBits);
				}
				CurrentLtr = LongTermRelationshipTypes.Acquaintance;
			}
		}

		/// <summary>
		/// Zero ticks marks no recorded start; CleanSlateInternal resets it to this.
		/// </summary>
		public DateAndTime RomanceStartTime = new DateAndTime(0L);
		/// <summary>
		/// Identifies the other sim; every MiniSimDescription.Find in this class that looks up the
		/// other side uses it.
		/// </summary>
		public ulong SimDescriptionId;
		/// <summary>
		/// Written through Value so the -100 to 100 clamp holds.
		/// </summary>
		private float mValue = 0;
		public float LastChange = 0;
		public string CoworkerTitle = string.Empty;
		public float HighestLtrLiking = 0;
		public float AttractionScore = 0;
		/// <summary>
		/// Backing for CurrentLTR; UpdateLTR and CleanSlateInternal replace it.
		/// </summary>
		public LongTermRelationshipTypes CurrentLtr;
		public string Entry = null;
		public string CurrentLTRNameLocalized = null;
		public string FamilialString = null;
		public string STCEntry = null;
		public RelationshipCategory Type;
		public RomanceVisibilityStateType RomanceState = RomanceVisibilityStateType.None;
		private float mRomanceVisibilityPoints = 0f;
		/// <summary>
		/// Input to CalculateLTRState in UpdateLTR; changed through the interaction-bit methods.
		/// </summary>
		public LongTermRelationship.InteractionBits InteractionBits;
		private FlagField mFlags = FlagField.None;
		/// <summary>
		/// May hold Unknown placeholders alongside real traits; GetKnownInfo shows them and
		/// KnownTraits filters them out.
		/// </summary>
		public List<TraitNames> TraitsDisplayed = new List<TraitNames>();
		public List<AcademicDegreeNames> DegreesKnown = new List<AcademicDegreeNames>();
		public bool mAreRoommates;
    }
}
