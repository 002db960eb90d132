/*
 * Keeps a saved registry of compact per-sim records, keyed by sim description id, so that sims not
 * loaded in the current world can still be shown, related to and rebuilt. SetMemberFields fills a
 * record from a live SimDescription. It copies names, age/gender/species bits, a status bitmask,
 * traits, household, job and school data, and one MiniRelationship per relationship, and it packs
 * the everyday outfit to a travel key. AddMiniSim, AddMiniSimLite and UpdateMiniSim create or
 * refresh entries, while AddMiniSims refreshes every sim in the world and waits for the thumbnail
 * tasks counted in sPendingSimUpdates. PackSim records a sim and disposes its description;
 * UnpackSim and UnpackSimAndUpdateRel rebuild a description from the travel key and push stored
 * relationships back into live ones. Lookups go through Find, which hides records whose home world
 * is not installed.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Academics;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CelebritySystem;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.PetSystems;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.UI.Hud;
using Responder = Sims3.Gameplay.UI.Responder;

namespace Sims3.Gameplay.CAS {
	[Persistable]
	public class MiniSimDescription : IMiniSimDescription, INameProxy {
		/// <summary>
		/// Carries one SimDescription into a one-shot simulator task, so that AddMiniSims can
		/// schedule a thumbnail for that sim as a separate task instead of generating it inside its
		/// own loop.
		/// </summary>
		class MiniSimUpdater {
			// Fields
			SimDescription mSimDesc;
			// Methods
			public MiniSimUpdater(SimDescription desc) {
				mSimDesc = desc;
			}
			public void UpdateMiniSim() {
				try {
					MiniSimDescription.GenerateCrossWorldThumbnail(mSimDesc);
				}
				finally {
					// Runs even when thumbnail generation throws. Without it the counter would
					// never reach zero and the wait loop in AddMiniSims would not end.
					MiniSimDescription.sPendingSimUpdates--;
				}
			}
		}
		/// <summary>
		/// Kinds of protection a record can hold. mProtectionFlags stores one entry per grant, so
		/// AddProtection can store the same kind more than once.
		/// </summary>
		public enum ProtectionFlag {
			None,
			PartialFromPlayer,
			FullFromOpportunities,
			FullFromOccupationJob
		}
		/// <summary>
		/// Bit set kept in mStatusFlags. Each value is a distinct power of two, so bits combine
		/// with | and are tested with &amp;. IsInstantiated is the only bit that SetMemberFields
		/// keeps across a refresh; it rebuilds the rest from the live description each time.
		/// </summary>
		[Flags]
		enum SimDescriptionStatus : uint {
			None = 0,
			IsInstantiated = 1,
			Pregnant = 2,
			Contactable = 4,
			ServicePerson = 8,
			Mummy = 16,
			AssignedRole = 32,
			IsRich = 64,
			PlayableGhost = 128,
			Frankenstein = 256,
			Vampire = 512,
			Unicorn = 1024,
			Genie = 2048,
			Werewolf = 4096,
			Fairy = 8192,
			Witch = 16384,
			Alien = 32768,
			Mermaid = 65536,
			Robot = 131072
		}
		/// <summary>
		/// Registry of all records keyed by sim description id, saved with the game. It starts null
		/// and the add methods create it when first needed, and Clear sets it back to null. Find,
		/// IsIdUsed and GetVacationWorldSimDescriptions check for null, while GetChildrenNeedFixUp,
		/// UpdateMiniSim, PackSim and UpdateOtherMiniRelationship expect it to exist.
		/// </summary>
		[PersistableStatic(true)]
		static Dictionary<ulong, MiniSimDescription> sMiniSims;
		/// <summary>
		/// SetLastMiniSimAdded writes this id and GetLastMSDID returns it; none of the add methods
		/// change it.
		/// </summary>
		[PersistableStatic(true)]
		static ulong sLastMiniSimAdded;
		/// <summary>
		/// Number of thumbnail tasks AddMiniSims has scheduled that have not yet finished. It is
		/// not saved.
		/// </summary>
		static uint sPendingSimUpdates;
		/// <summary>
		/// Key of the packed sim, which PackOutfitToDisk writes through a ref argument. UnpackSim
		/// imports the description from it.
		/// </summary>
		ResourceKey mTravelKey;
		/// <summary>
		/// Large thumbnail key built from mTravelKey with its group id forced to zero.
		/// GetThumbnailKey falls back to unpacking the sim when this key is not in the thumbnail
		/// database.
		/// </summary>
		ThumbnailKey mThumbKey;
		WorldName mHomeWorld;
		ulong mHomeLotId;
		/// <summary>
		/// Ids of the household's members. Only SetMemberFields (for a sim in its home world) and
		/// UpdateHouseholdMembers fill it, so it can be null, and IsMemberOfMyHousehold handles
		/// that.
		/// </summary>
		List<ulong> mHouseholdMembers;
		/// <summary>
		/// Trait ids, replaced on each SetMemberFields. Records made by the id-only constructor
		/// leave it null.
		/// </summary>
		List<TraitNames> mTraits;
		List<MiniRelationship> mMiniRelationships = new List<MiniRelationship>();
		List<MiniDegree> mDegrees = new List<MiniDegree>();
		/// <summary>
		/// One entry per protection grant; ProtectionFlags combines them.
		/// </summary>
		List<ProtectionFlag> mProtectionFlags = new List<ProtectionFlag>();
		/// <summary>
		/// Starts at -1 and is overwritten with the live value by SetMemberFields.
		/// </summary>
		public float AgingYearsSinceLastAgeTransition = (-1);
		SimDescriptionStatus mStatusFlags;
		/// <summary>
		/// Zero means no celebrity level (see IsCelebrity).
		/// </summary>
		uint mCelebrityLevel;
		/// <summary>
		/// AddMiniRelationship sets this when the relationship's other sim is desc's partner, and
		/// it is not reset there. Zero means no partner for PartnerId, HasPartner and IsMarried.
		/// </summary>
		public ulong PartnerSimDescriptionId;
		/// <summary>
		/// Raw SimFlags of the description. Age, gender and species are read from it by masking
		/// with the CAS masks.
		/// </summary>
		CASAgeGenderFlags mAgeGenderFlags;
		protected Zodiac mZodiac = Zodiac.None;
		protected string mAlmaMaterName = string.Empty;
		public string JobOrServiceName;
		public string JobIcon;
		public string SchoolName;
		public string SchoolIconName;
		/// <summary>
		/// The Rename attribute maps this field to the given persisted name. The field holds only
		/// the sim count; NumHouseholdMembersIncludingPregnant adds mNumPetsInHousehold to get the
		/// full total.
		/// </summary>
		[Sims3.SimIFace.Rename("mNumHouseholdMembersIncludingPregnant")]
		int mNumSimsInHousehold;
		int mNumPetsInHousehold;
		public SimDescription.DeathType mDeathStyle;
		ulong mSimDescriptionId;
		public bool mbAgingEnabled;
		/// <summary>
		/// A non-zero value makes GetChildrenNeedFixUp select this record when its home world is
		/// the current one.
		/// </summary>
		public ulong mMotherDescId;
		Genealogy mGenealogy;
		protected string mFirstName;
		protected string mLastName;
		protected Sims3.SimIFace.CAS.AlmaMater mAlmaMater;

		// Methods
		MiniSimDescription() {
		}
		/// <summary>
		/// Builds a placeholder that has only the id, the genealogy and the instantiated bit.
		/// Names, traits, outfit keys, flags and relationships stay at their defaults until
		/// SetMemberFields runs on it.
		/// </summary>
		MiniSimDescription(ulong descId, Genealogy gen, bool isInstantiated) {
			mSimDescriptionId = descId;
			this.Instantiated = isInstantiated;
			mGenealogy = gen;
			return;
		}
		/// <summary>
		/// Builds a full record from a live description. The home lot is recorded only when the sim
		/// has one; otherwise it stays 0.
		/// </summary>
		MiniSimDescription(SimDescription desc, bool updateOtherMiniRelationship) {
			mSimDescriptionId = desc.SimDescriptionId;
			if (desc.LotHome != null) {
				mHomeLotId = desc.LotHome.LotId;
			}
			SetMemberFields(desc, updateOtherMiniRelationship);
			return;
		}
		/// <summary>
		/// Creates or refreshes desc's record. The true argument also writes the mirrored
		/// relationship into every related sim's record, creating placeholders where needed. Unlike
		/// UpdateMiniSim, this ignores the change result from SetMemberFields.
		/// </summary>
		public static void AddMiniSim(SimDescription desc) {
			if (sMiniSims == null) {
				sMiniSims = new Dictionary<ulong, MiniSimDescription>();
			}
			MiniSimDescription descr;
			ulong key = desc.SimDescriptionId;
			if (sMiniSims.TryGetValue(key, out descr) == false) {
				MiniSimDescription msd = new MiniSimDescription(desc, true);
				sMiniSims.Add(key, msd);
			}
			else {
				descr.SetMemberFields(desc, true);
			}
			return;
		}
		/// <summary>
		/// Adds a placeholder marked instantiated only when the id is not registered yet; an
		/// existing record, full or placeholder, is left as it is. IsIdUsed returns false for a
		/// null registry, which is then created just before the add.
		/// </summary>
		public static void AddMiniSimLite(SimDescription desc) {
			if (IsIdUsed(desc.SimDescriptionId)) {
				return;
			}
			MiniSimDescription msd = new MiniSimDescription(desc.SimDescriptionId, desc.Genealogy, true);
			if (sMiniSims == null) {
				sMiniSims = new Dictionary<ulong, MiniSimDescription>();
			}
			sMiniSims.Add(desc.SimDescriptionId, msd);
			return;
		}
		public static void SetLastMiniSimAdded(SimDescription desc) {
			sLastMiniSimAdded = desc.SimDescriptionId;
			return;
		}
		/// <summary>
		/// Refreshes the record of every sim in the world. Game speed is locked to pause unless it
		/// is already locked. The pending counter is then reset before any thumbnail task is
		/// scheduled.
		/// </summary>
		public static void AddMiniSims() {
			if (sMiniSims == null) {
				sMiniSims = new Dictionary<ulong, MiniSimDescription>();
			}
			if (!Responder.Instance.ClockSpeedModel.GameSpeedLocked) {
				Gameflow.LockGameSpeed(Sims3.SimIFace.Gameflow.GameSpeed.Pause);
			}
			sPendingSimUpdates = 0;
			// Holds the active household's members for each traveler id. Entries can be null, and
			// the inner loop skips them.
			List<SimDescription> household = new List<SimDescription>();
			if ((Household.ActiveHousehold != null) && (GameStates.TravelerIds != null)) {
				foreach (ulong id in GameStates.TravelerIds) {
					household.Add(Household.ActiveHousehold.FindMember(id));
				}
			}
			foreach (SimDescription simDesc in SimDescription.GetSimDescriptionsInWorld()) {
				FixUpForeignPregnantSims(simDesc);
				// needLTR is true only when the record already existed, SetMemberFields reported
				// no change, and its thumbnail is already in the database. Such sims never get a
				// thumbnail task here.
				bool needLTR = UpdateMiniSim(simDesc);
				bool bNeedsUpdate = false;
				// A task is scheduled for a sim that is not a traveler but has a relationship with
				// at least one traveler. Example: travelers A and B, and sim C related only to B.
				// The check against A finds nothing, B sets the flag and the loop breaks, so C
				// gets one task.
				if ((!needLTR) && (household.Contains(simDesc) == false)) {
					foreach (SimDescription other in household) {
						if (other == null) {
							continue;
						}
						if (Relationship.Get(simDesc, other, false) != null) {
							bNeedsUpdate = true;
							break;
						}
					}
				}
				if (bNeedsUpdate) {
					sPendingSimUpdates++;
					MiniSimUpdater updater = new MiniSimUpdater(simDesc);
					// The task runs MiniSimUpdater.UpdateMiniSim, which lowers the counter that
					// was raised just above.
					Simulator.AddObject(new OneShotFunctionTask(new Function(updater.UpdateMiniSim)));
				}
			}
			// Sleep(0) yields so the scheduled tasks can run. The loop exits once every task has
			// reached its finally block.
			while (sPendingSimUpdates > 0) {
				Simulator.Sleep(0);
			}
			Gameflow.UnlockGameSpeed();
			return;
		}
		/// <summary>
		/// Removes a record and the links to it. Each related record loses its entry for msdId,
		/// then this record's own relationship list and genealogy are cleared and its registry
		/// entry is removed. Find skips records whose home world is not installed, so such records
		/// are neither removed nor updated here.
		/// </summary>
		public static void RemoveMSD(ulong msdId) {
			MiniSimDescription msd = MiniSimDescription.Find(msdId);
			if (msd != null) {
				// Iterate over all the miniRelationships of this MSD
				foreach (MiniRelationship otherRelationship in msd.MiniRelationships) {
					// Make relationships to this Sim
					MiniSimDescription otherMSD = Find(otherRelationship.SimDescriptionId);
					if (otherMSD != null) {
						otherMSD.RemoveMiniRelatioship(msdId);
					}
				}
				msd.ClearMiniRelationships();
				msd.Genealogy = null;
				sMiniSims.Remove(msdId);
			}
		}
		/// <summary>
		/// Asks whether a large thumbnail with zero indices exists for the outfit key. A null
		/// outfit in the overload below returns false.
		/// </summary>
		static bool ThumbnailExistsForOutfitKey(ResourceKey outfitKey) {
			ThumbnailKey thumbnail = new ThumbnailKey(outfitKey, 0, 0, 0, ThumbnailSize.Large);
			return ThumbnailManager.KeyExistsInDB(thumbnail);
		}
		static bool ThumbnailExistsForOutfit(SimOutfit outfit) {
			if (outfit == null) {
				return false;
			}
			return ThumbnailExistsForOutfitKey(outfit.Key);
		}
		/// <summary>
		/// Picks the first outfit that already has a large thumbnail. It tries, in turn: the first
		/// career outfit for a service person or the first everyday outfit otherwise; the created
		/// sim's current outfit; the default outfit key; then the first outfit of each category in
		/// enum order. If none has a thumbnail, it still returns DefaultOutfitKey.
		/// </summary>
		static ResourceKey GetTravelThumbnailOutfitForSim(SimDescription desc) {
			OutfitCategories defaultOutfitCattegory = (desc.IsServicePerson == true) ? OutfitCategories.Career : OutfitCategories.Everyday;
			if (ThumbnailExistsForOutfit(desc.GetOutfit(defaultOutfitCattegory, 0))) {
				return desc.GetOutfit(defaultOutfitCattegory, 0).Key;
			}
			if ((desc.CreatedSim != null) && (ThumbnailExistsForOutfit(desc.CreatedSim.CurrentOutfit))) {
				return desc.CreatedSim.CurrentOutfit.Key;
			}
			// Use the default outfit
			if (ThumbnailExistsForOutfitKey(desc.DefaultOutfitKey)) {
				return desc.DefaultOutfitKey;
			}
			foreach (OutfitCategories category in Enum.GetValues(typeof(OutfitCategories))) {
				if (ThumbnailExistsForOutfit(desc.GetOutfit(category, 0))) {
					return desc.GetOutfit(category, 0).Key;
				}
			}
			desc.GetOutfit(defaultOutfitCattegory, 0);
			return desc.DefaultOutfitKey;
		}
		/// <summary>
		/// Refreshes or creates desc's record without touching other records. It returns true only
		/// for an existing record that SetMemberFields reports as unchanged and whose mThumbKey is
		/// in the database. Newly added and changed records return false.
		/// </summary>
		static bool UpdateMiniSim(SimDescription desc) {
			MiniSimDescription msd;
			if (sMiniSims.TryGetValue(desc.SimDescriptionId, out msd)) {
				if (msd.SetMemberFields(desc, false) == false) {
					return ThumbnailManager.KeyExistsInDB(msd.mThumbKey);
				}
			}
			else {
				msd = new MiniSimDescription(desc, false);
				sMiniSims.Add(desc.SimDescriptionId, msd);
			}
			return false;
		}
		/// <summary>
		/// Copies only the names and the age/gender/species flags, and does nothing when desc is a
		/// different sim.
		/// </summary>
		public void UpdateForLocalization(SimDescription desc) {
			if (desc.SimDescriptionId != SimDescriptionId) {
				return;
			}
			mFirstName = desc.FirstName;
			mLastName = desc.LastName;
			mAgeGenderFlags = (CASAgeGenderFlags)desc.SimFlags;
		}
		/// <summary>
		/// Generates thumbnails only for sims whose home world is the current world.
		/// </summary>
		static void GenerateCrossWorldThumbnail(SimDescription desc) {
			GenerateCrossWorldThumbnail(desc, false);
		}
		/// <summary>
		/// Builds two large thumbnails from the chosen outfit: a household one keyed by the
		/// outfit's instance id, and a travel one keyed by the instance id of this record's
		/// mThumbKey, which is the key GetThumbnailKey checks. A zero instance id means no usable
		/// outfit, and nothing is generated. Dead sims use the posture technique. desc must already
		/// be registered, or the dictionary indexer throws KeyNotFoundException.
		/// </summary>
		public static void GenerateCrossWorldThumbnail(SimDescription desc, bool forceGeneration) {
			if ((forceGeneration == true) || (desc.HomeWorld == GameUtils.GetCurrentWorld())) {
				ResourceKey outfitKey = GetTravelThumbnailOutfitForSim(desc);
				if (outfitKey.InstanceId != 0) {
					ThumbnailTechnique technique = (desc.IsDead == true) ? ThumbnailTechnique.Posture : ThumbnailTechnique.Standard;
					ThumbnailManager.GenerateHouseholdSimThumbnail(outfitKey, outfitKey.InstanceId, 0, ThumbnailSizeMask.Large, technique, false, true, desc.AgeGenderSpecies);
					MiniSimDescription msd = sMiniSims[desc.SimDescriptionId];
					ThumbnailManager.GenerateTravelSimThumbnail(outfitKey, msd.mThumbKey.mDescKey.InstanceId, ThumbnailSizeMask.Large, technique);
				}
			}
		}
		public static ulong GetLastMSDID() {
			return sLastMiniSimAdded;
		}
		/// <summary>
		/// Returns a record only when the registry exists, holds the id, and the home world is
		/// installed or Undefined. Otherwise it returns null, so callers must handle null even for
		/// ids that IsIdUsed reports as used.
		/// </summary>
		public static MiniSimDescription Find(ulong descId) {
			MiniSimDescription ret;
			if ((sMiniSims != null) && sMiniSims.TryGetValue(descId, out ret)) {
				if (GameUtils.IsWorldInstalled(ret.mHomeWorld)) {
					return ret;
				}
				else if (ret.mHomeWorld == WorldName.Undefined) {
					return ret;
				}
			}
			return null;
		}
		public static bool IsIdUsed(ulong id) {
			if (sMiniSims == null) {
				return false;
			}
			return sMiniSims.ContainsKey(id);
		}
		/// <summary>
		/// Drops the whole registry; the add methods recreate it when next needed.
		/// </summary>
		internal static void Clear() {
			sMiniSims = null;
		}
		/// <summary>
		/// Stored as a bit in mStatusFlags so that it survives the reset in SetMemberFields, which
		/// keeps only this bit.
		/// </summary>
		public bool Instantiated {
			get {
				bool value = (mStatusFlags & SimDescriptionStatus.IsInstantiated) != SimDescriptionStatus.None;
				return value;
			}
			set {
				if (value == true) {
					mStatusFlags |= SimDescriptionStatus.IsInstantiated;
				}
				else {
					mStatusFlags &= ~SimDescriptionStatus.IsInstantiated;
				}
			}
		}
		public IEnumerable<MiniRelationship> MiniRelationships {
			get {
				return mMiniRelationships;
			}
		}
		/// <summary>
		/// Returns records whose home world is a vacation or castaway vacation world. RabbitHole is
		/// excluded before the world type is looked up. The list is empty when the registry is
		/// null.
		/// </summary>
		public static List<MiniSimDescription> GetVacationWorldSimDescriptions() {
			List<MiniSimDescription> msds = new List<MiniSimDescription>();
			if (sMiniSims != null) {
				foreach (MiniSimDescription msd in sMiniSims.Values) {
					if (msd.HomeWorld != WorldName.RabbitHole) {
						if ((GameUtils.GetWorldType(msd.HomeWorld) == WorldType.Vacation) || (GameUtils.GetWorldType(msd.HomeWorld) == WorldType.VacationCastaway)) {
							msds.Add(msd);
						}
					}
				}
			}
			return msds;
		}
		/// <summary>
		/// Returns records homed in the current world that have a non-zero mother id. This assumes
		/// the registry exists.
		/// </summary>
		public static List<MiniSimDescription> GetChildrenNeedFixUp() {
			List<MiniSimDescription> msds = new List<MiniSimDescription>();
			WorldName currentWorld = GameUtils.GetCurrentWorld();
			foreach (MiniSimDescription msd in sMiniSims.Values) {
				if ((currentWorld == msd.HomeWorld) && (msd.mMotherDescId > 0)) {
					msds.Add(msd);
				}
			}
			return msds;
		}
		public ResourceKey TravelKey {
			get {
				return mTravelKey;
			}
		}
		/// <summary>
		/// Household counts from the last refresh. When the sim had no household or was not in its
		/// home world, the counts are 1 sim and 0 pets, giving a total of 1.
		/// </summary>
		public int NumHouseholdMembersIncludingPregnant {
			get {
				return mNumSimsInHousehold + mNumPetsInHousehold;
			}
		}
		public int NumSimMemberIncludingPregnant {
			get {
				return mNumSimsInHousehold;
			}
		}
		public int NumPetMemberIncludingPregnant {
			get {
				return mNumPetsInHousehold;
			}
		}
		/// <summary>
		/// A non-zero level counts only when the EP3 product is installed.
		/// </summary>
		public bool IsCelebrity {
			get {
				return GameUtils.IsInstalled(ProductVersion.EP3) && mCelebrityLevel != 0;
			}
		}
		public uint CelebrityLevel {
			get {
				return mCelebrityLevel;
			}
		}
		/// <summary>
		/// Runs only for a new game in a vacation world with a registry. Each living record homed
		/// here that has no live description is unpacked, given a new household named after its
		/// last name, marked instantiated, and has its aging merged from the record. Records whose
		/// unpack returns null are skipped.
		/// </summary>
		public static void PostVacationWorldFixUp() {
			if (GameUtils.GetCurrentWorldType() != WorldType.Vacation) {
				return;
			}
			if (!GameStates.IsNewGame) {
				return;
			}
			if (sMiniSims == null) {
				return;
			}
			WorldName currentWorld = GameUtils.GetCurrentWorld();
			foreach (KeyValuePair<ulong, MiniSimDescription> kvp in sMiniSims) {
				MiniSimDescription msd = kvp.Value;
				if (currentWorld != msd.HomeWorld) {
					continue;
				}
				if (msd.IsDead) {
					continue;
				}
				if (SimDescription.Find(kvp.Key) != null) {
					continue;
				}
				// Besides unpacking, this restores relationships with other instantiated sims and
				// the two-way partner link.
				SimDescription desc = msd.UnpackSimAndUpdateRel();
				if (desc != null) {
					Household household = Household.Create();
					household.Name = msd.LastName;
					household.Add(desc);
					msd.Instantiated = true;
					desc.AgingState.MergeTravelInformation(msd);
				}
			}
		}
		/// <summary>
		/// Overwrites the record from desc. It returns true when the age/gender/species bits or the
		/// status flags differ from their earlier values; name, trait, relationship and household
		/// changes alone return false. Household, job, school and wealth data are read only when
		/// the sim's home world is the current world. Otherwise those fields keep their earlier
		/// values, except that the counts reset to one sim and no pets.
		/// </summary>
		bool SetMemberFields(SimDescription desc, bool updateOtherMiniRelationship) {
			bool changed = false;
			mHomeWorld = desc.HomeWorld;
			// Taken before the reset below, so the comparison at the end picks up any flag gained
			// or lost since the last refresh.
			SimDescriptionStatus oldFlags = mStatusFlags;
			// Clears every bit except IsInstantiated; the checks below then set the current bits
			// again.
			mStatusFlags &= SimDescriptionStatus.IsInstantiated;
			mGenealogy = desc.Genealogy;
			// When desc has no genealogy yet, Fixup runs on desc before its genealogy is used
			// below.
			if (mGenealogy == null) {
				desc.Fixup();
			}
			desc.Genealogy.ClearSimDescAddMiniSimDescription(this);
			// Each live relationship updates the entry matched by the other sim's id, or a new
			// one. With updateOtherMiniRelationship set, the other sim's record is refreshed too.
			foreach (Relationship relationship in Relationship.Get(desc)) {
				AddMiniRelationship(desc, relationship, updateOtherMiniRelationship);
			}
			// Writes the first everyday outfit to mTravelKey and rebuilds mThumbKey. If that
			// outfit is missing or invalid, both keys keep their previous values.
			PackOutfitToDisk(desc);
			mFirstName = desc.FirstName;
			mLastName = desc.LastName;
			AgingYearsSinceLastAgeTransition = desc.AgingYearsSinceLastAgeTransition;
			// Compared before the overwrite below, so any change of age, gender or species makes
			// the method return true.
			if ((uint)mAgeGenderFlags != desc.SimFlags) {
				changed = true;
			}
			mAgeGenderFlags = (CASAgeGenderFlags)desc.SimFlags;
			mbAgingEnabled = desc.AgingEnabled;
			if (desc.Pregnancy != null) {
				mStatusFlags |= SimDescriptionStatus.Pregnant;
			}
			if (desc.IsMummy) {
				mStatusFlags |= SimDescriptionStatus.Mummy;
			}
			if (desc.IsFrankenstein) {
				mStatusFlags |= SimDescriptionStatus.Frankenstein;
			}
			if (desc.IsVampire) {
				mStatusFlags |= SimDescriptionStatus.Vampire;
			}
			if (desc.IsUnicorn) {
				mStatusFlags |= SimDescriptionStatus.Unicorn;
			}
			if (desc.IsGenie) {
				mStatusFlags |= SimDescriptionStatus.Genie;
			}
			if (desc.IsWerewolf) {
				mStatusFlags |= SimDescriptionStatus.Werewolf;
			}
			if (desc.IsFairy) {
				mStatusFlags |= SimDescriptionStatus.Fairy;
			}
			if (desc.IsWitch) {
				mStatusFlags |= SimDescriptionStatus.Witch;
			}
			if (desc.IsAlien) {
				mStatusFlags |= SimDescriptionStatus.Alien;
			}
			if (desc.IsMermaid) {
				mStatusFlags |= SimDescriptionStatus.Mermaid;
			}
			if (desc.IsEP11Bot) {
				mStatusFlags |= SimDescriptionStatus.Robot;
			}
			mNumSimsInHousehold = 1;
			mNumPetsInHousehold = 0;
			// HomeWorld is the value copied from desc at the top of this method.
			if (GameUtils.GetCurrentWorld() == HomeWorld) {
				if (desc.Household != null) {
					mHouseholdMembers = new List<ulong>();
					foreach (SimDescription member in desc.Household.AllSimDescriptions) {
						mHouseholdMembers.Add(member.SimDescriptionId);
					}
					// Replaces the 1-sim, 0-pet defaults set just above with the household's real
					// counts.
					desc.Household.GetNumberOfSimsAndPets(true, out mNumSimsInHousehold, out mNumPetsInHousehold);
				}
				if (desc.IsRich) {
					mStatusFlags |= SimDescriptionStatus.IsRich;
				}
				if (desc.CareerManager != null) {
					Occupation occupation = desc.CareerManager.Occupation;
					if (occupation != null) {
						JobOrServiceName = occupation.CareerEntryTitle;
						JobIcon = occupation.CareerIcon;
					}
					if (desc.CareerManager.DegreeManager != null) {
						desc.CareerManager.DegreeManager.GetMiniDegrees(mDegrees);
					}
				}
				else if (desc.CreatedByService != null) {
					// Service people get a localization key built from the service type name.
					// GetKnownJobInfo later localizes it.
					JobOrServiceName = "Gameplay/Services/Title:" + desc.CreatedByService.ServiceType.ToString();
				}
				else if (desc.AssignedRole != null) {
					JobOrServiceName = desc.AssignedRole.CareerTitleKey;
				}
				// School data is copied only for teens and children who have a school.
				if (desc.Teen || desc.Child) {
					if ((desc.CareerManager != null) && (desc.CareerManager.School != null)) {
						SchoolName = desc.CareerManager.School.Name;
						SchoolIconName = desc.CareerManager.School.CareerIcon;
					}
				}
			}
			// The trait list is rebuilt from scratch each time, so removed traits disappear.
			mTraits = new List<TraitNames>();
			foreach (Trait trait in desc.TraitManager.List) {
				mTraits.Add(trait.Guid);
			}
			mDeathStyle = desc.DeathStyle;
			mCelebrityLevel = desc.CelebrityManager.Level;
			if (desc.Contactable) {
				mStatusFlags |= SimDescriptionStatus.Contactable;
			}
			if (desc.IsServicePerson) {
				mStatusFlags |= SimDescriptionStatus.ServicePerson;
			}
			if (desc.AssignedRole != null) {
				mStatusFlags |= SimDescriptionStatus.AssignedRole;
			}
			if (desc.IsPlayableGhost) {
				mStatusFlags |= SimDescriptionStatus.PlayableGhost;
			}
			mZodiac = desc.Zodiac;
			mAlmaMater = desc.AlmaMater;
			mAlmaMaterName = desc.AlmaMaterName;
			if (mStatusFlags != oldFlags) {
				changed = true;
			}
			return changed;
		}
		/// <summary>
		/// Copies one live relationship into this record's entry for the other sim, creating the
		/// entry if absent. It records liking, LTR state and text, short-term context text,
		/// category bits, what desc knows about the other sim, and romance visibility. With
		/// updateOtherMiniRelationship set, the other sim's record is created if needed and
		/// refreshed from its side with the flag off, so the mirrored call does not recurse back.
		/// </summary>
		public void AddMiniRelationship(SimDescription desc, Relationship r, bool updateOtherMiniRelationship) {
			SimDescription other = r.GetOtherSimDescription(desc);
			// A relationship whose other sim cannot be resolved is skipped, leaving the list
			// unchanged.
			if (other == null) {
				return;
			}
			string familialString = desc.GetMyFamilialDescriptionFor(other);
			MiniRelationship miniRel = FindMiniRelationship(other, true);
			miniRel.SimDescriptionId = other.SimDescriptionId;
			miniRel.Value = r.LTR.Liking;
			miniRel.LastChange = r.LTR.LastChange;
			miniRel.HighestLtrLiking = r.LTR.HighestLiking;
			miniRel.AttractionScore = r.AttractionScore;
			miniRel.CurrentLtr = r.LTR.CurrentLTR;
			miniRel.mAreRoommates = r.AreRoommates();
			LTRData ltrData = LTRData.Get(r.LTR.CurrentLTR);
			miniRel.Entry = ltrData.GetRelationshipText(desc, other);
			miniRel.CurrentLTRNameLocalized = ltrData.GetName((IMiniSimDescription)desc, (IMiniSimDescription)other);
			miniRel.FamilialString = familialString;
			ShortTermContext stc = r.STC;
			STCData stcData = STCData.Get(stc.CurrentSTC);
			// The active text is used when the other sim is not the perceived sim or the context
			// is symmetric; otherwise the passive text is used. With no STC data the entry is
			// empty.
			if (stcData != null) {
				if (!stc.IsPerceivedSim(other)) {
					miniRel.STCEntry = stcData.Text(desc, other);
				}
				else if (stcData.IsSymmetric) {
					miniRel.STCEntry = stcData.Text(desc, other);
				}
				else {
					miniRel.STCEntry = stcData.PassiveText(desc, other);
				}
			}
			else {
				miniRel.STCEntry = string.Empty;
			}
			miniRel.IsPetRelationship = r.IsPetRelationship;
			miniRel.IsPetToPetRelationship = r.IsPetToPetRelationship;
			// Every entry gets the All category. Friends, Work, Boss, Household and Hunted bits
			// are OR-ed in below as they apply.
			miniRel.Type = RelationshipCategory.All;
			if (r.AreFriendsOrRomantic()) {
				miniRel.Type |= RelationshipCategory.Friends;
			}
			Occupation occupation = desc.Occupation;
			if (occupation != null) {
				if (occupation.Coworkers != null) {
					foreach (SimDescription coworker in occupation.Coworkers) {
						if (coworker == other) {
							miniRel.Type |= RelationshipCategory.Work;
							miniRel.CoworkerTitle = occupation.GetCurLevelCoworkerTitle(coworker);
							break;
						}
					}
				}
				if (other == occupation.Boss) {
					miniRel.Type |= RelationshipCategory.Boss;
				}
			}
			if ((desc.Household != null) && (desc.Household.AllSimDescriptions != null)) {
				foreach (SimDescription member in desc.Household.AllSimDescriptions) {
					if (member == other) {
						miniRel.Type |= RelationshipCategory.Household;
					}
				}
			}
			// Marks the other sim as hunted only when desc is a vampire with a created sim whose
			// vampire occult records that target.
			if (desc.IsVampire && (desc.CreatedSim != null)) {
				Sim sim = desc.CreatedSim;
				OccultVampire vampire = sim.OccultManager.GetOccultType(OccultTypes.Vampire) as OccultVampire;
				if ((vampire != null) && (vampire.HuntedSimDescription == other)) {
					miniRel.Type |= RelationshipCategory.Hunted;
				}
			}
			// Each visible trait with a localized name adds one entry: the trait itself if info
			// lists it, or Unknown otherwise. Example: three such traits with one known gives, in
			// the other sim's trait order, the known trait and two Unknown entries, so the count
			// still shows how many visible traits exist.
			InformationLearnedAboutSim info = r.InformationAbout(other);
			miniRel.TraitsDisplayed.Clear();
			foreach (Trait trait in other.TraitManager.List) {
				if (trait.IsVisible && Localization.HasLocalizationString(trait.TraitNameInfo)) {
					bool known = false;
					foreach (TraitNames knownTrait in info.Traits) {
						if (trait.Guid == knownTrait) {
							miniRel.TraitsDisplayed.Add(knownTrait);
							known = true;
							break;
						}
					}
					if (!known) {
						miniRel.TraitsDisplayed.Add(TraitNames.Unknown);
					}
				}
			}
			miniRel.DegreesKnown.Clear();
			if ((other.CareerManager != null) && (other.CareerManager.DegreeManager != null)) {
				foreach (IDegreeEntry degree in other.CareerManager.DegreeManager.GetCompletedDegreeEntries()) {
					if (info.KnowsDegree((AcademicDegreeNames)degree.DegreeGuid)) {
						// DegreesKnown is cleared before this loop, so each refresh rebuilds the
						// list from the degrees known now.
						miniRel.DegreesKnown.Add((AcademicDegreeNames)degree.DegreeGuid);
					}
				}
			}
			// Career knowledge counts only when the other sim is a teen or older.
			miniRel.SetFlags(MiniRelationship.FlagField.KnowsCareer, info.CareerKnown && other.TeenOrAbove);
			miniRel.SetFlags(MiniRelationship.FlagField.KnowsPartner, info.PartnerKnown);
			miniRel.SetFlags(MiniRelationship.FlagField.SignKnown, info.SignKnown);
			if (desc.Partner == other) {
				PartnerSimDescriptionId = other.SimDescriptionId;
			}
			miniRel.SetFlags(MiniRelationship.FlagField.IsKnownRich, info.IsRichAndKnownToBeRich);
			miniRel.InteractionBits = r.LTR.LTRInteractionBits;
			// These defaults apply when the relationship has no romance visibility state: zero
			// points, state None, not active.
			float romancePoints = 0f;
			RomanceVisibilityStateType romanceState = RomanceVisibilityStateType.None;
			RomanceVisibilityState visibilityState = r.RomanceVisibilityState;
			bool romanceActive = false;
			if (visibilityState != null) {
				romancePoints = visibilityState.Points;
				romanceState = visibilityState.GetRomanceVisibilityStateForMsdCreation(desc, other);
				romanceActive = visibilityState.IsActive;
			}
			miniRel.RomanceState = romanceState;
			miniRel.RomanceVisibilityPoints = romancePoints;
			miniRel.SetFlags(MiniRelationship.FlagField.IsRomanceActive, romanceActive);
			// The mirrored update is requested only at the top level; UpdateOtherMiniRelationship
			// calls back here with the flag off.
			if (updateOtherMiniRelationship) {
				UpdateOtherMiniRelationship(other, r);
			}
		}
		/// <summary>
		/// Builds the info list in this order: visible traits, job (humans teen or older only),
		/// partner, degree icon groups, school (humans only), then wealth.
		/// </summary>
		public List<KnownInfo> GetKnownInfoOfSelf() {
			List<KnownInfo> infos = new List<KnownInfo>();
			foreach (TraitNames traitName in Traits) {
				Trait trait = TraitManager.GetTraitFromDictionary(traitName);
				if (trait.IsVisible) {
					infos.Add(new KnownInfo(trait.TraitName(IsFemale), trait.IconKey, KnownInfoType.Trait));
				}
			}
			if (IsHuman && TeenOrAbove) {
				GetKnownJobInfo(infos);
			}
			// The partner is looked up through Find. An LTR of Stranger, Ex or ExSpouse shows the
			// localized None entry; any other LTR shows the partner's first name with the LTR
			// image. The code expects this record to hold an entry for the partner.
			if (PartnerId != 0) {
				MiniSimDescription partner = Find(PartnerId);
				if (partner != null) {
					MiniRelationship partnerRel = GetMiniRelationship(partner) as MiniRelationship;
					LongTermRelationshipTypes ltr = partnerRel.CurrentLTR;
					switch (ltr) {
						case LongTermRelationshipTypes.Stranger:
						case LongTermRelationshipTypes.Ex:
						case LongTermRelationshipTypes.ExSpouse:
							infos.Add(new KnownInfo(Localization.LocalizeString("Ui/Caption/HUD/KnownInfoDialog:None"), ResourceKey.kInvalidResourceKey, KnownInfoType.Partner));
							break;
						default:
							infos.Add(new KnownInfo(partner.FirstName, RelationshipFunctions.GetLTRRelationshipImageKey(ltr, partnerRel.HasFlags(MiniRelationship.FlagField.IsPetToPetRel)), KnownInfoType.Partner));
							break;
					}
				}
			}
			// Degree icons are grouped at most five per entry. Example: seven degrees with static
			// data give one entry of five icons and a final one of two. Degrees without static
			// data are skipped, and the last entry is added even when none of the degrees had
			// data.
			if (mDegrees.Count > 0) {
				KnownInfo degreeInfo = new KnownInfo("", ResourceKey.kInvalidResourceKey, KnownInfoType.Degree);
				foreach (MiniDegree degree in mDegrees) {
					AcademicDegreeStaticData degreeData = AcademicDegreeManager.GetStaticElement(degree.AcademicDegreeName);
					if (degreeData != null) {
						if (degreeInfo.mDegreeIcons.Count == 5) {
							infos.Add(degreeInfo);
							degreeInfo = new KnownInfo("", ResourceKey.kInvalidResourceKey, KnownInfoType.Degree);
						}
						degreeInfo.mDegreeIcons.Add(ResourceKey.CreatePNGKey(degreeData.DegreeIcon, 0));
					}
				}
				infos.Add(degreeInfo);
			}
			if (IsHuman && !string.IsNullOrEmpty(SchoolName)) {
				infos.Add(new KnownInfo(SchoolName, ResourceKey.CreatePNGKey(SchoolIconName, 0), KnownInfoType.School));
			}
			if (IsRich) {
				infos.Add(new KnownInfo(Localization.LocalizeString(IsFemale, "Ui/Caption/HUD/KnownInfoDialog:IsRich"), ResourceKey.CreatePNGKey("w_simoleon_32", 0), KnownInfoType.Rich));
			}
			return infos;
		}
		/// <summary>
		/// Adds an Unemployed entry when there is no job name, a name-only entry when there is no
		/// icon, and otherwise the name with its PNG icon. The name is treated as a localization
		/// key and gendered by IsFemale.
		/// </summary>
		public void GetKnownJobInfo(List<KnownInfo> infos) {
			if (string.IsNullOrEmpty(JobOrServiceName)) {
				infos.Add(new KnownInfo(Localization.LocalizeString(IsFemale, "Ui/Caption/HUD/KnownInfoDialog:Unemployed"), ResourceKey.kInvalidResourceKey, KnownInfoType.Career));
				return;
			}
			if (string.IsNullOrEmpty(JobIcon)) {
				string jobName = Localization.LocalizeString(IsFemale, JobOrServiceName);
				infos.Add(new KnownInfo(jobName, ResourceKey.kInvalidResourceKey, KnownInfoType.Career));
				return;
			}
			infos.Add(new KnownInfo(Localization.LocalizeString(IsFemale, JobOrServiceName), ResourceKey.CreatePNGKey(JobIcon, 0), KnownInfoType.Career));
		}
		/// <summary>
		/// Searches linearly by the other sim's id. When creating, the new entry is appended with
		/// default fields, and the caller must set SimDescriptionId, as AddMiniRelationship does
		/// right after.
		/// </summary>
		MiniRelationship FindMiniRelationship(IMiniSimDescription otherDesc, bool createIfNotFound) {
			ulong otherId = otherDesc.SimDescriptionId;
			foreach (MiniRelationship miniRel in mMiniRelationships) {
				if (miniRel.SimDescriptionId == otherId) {
					return miniRel;
				}
			}
			if (createIfNotFound) {
				MiniRelationship newRel = new MiniRelationship();
				mMiniRelationships.Add(newRel);
				return newRel;
			}
			return null;
		}
		/// <summary>
		/// Makes sure the other sim has a record, creating a placeholder if needed. The placeholder
		/// is marked instantiated when the description is valid, but for a dead sim only if an
		/// urnstone exists for that id.
		/// </summary>
		void UpdateOtherMiniRelationship(SimDescription toUpdate, Relationship r) {
			ulong id = toUpdate.SimDescriptionId;
			MiniSimDescription otherMSD;
			if (!sMiniSims.TryGetValue(toUpdate.SimDescriptionId, out otherMSD)) {
				bool instantiated = toUpdate.IsValidDescription;
				if (instantiated && toUpdate.IsDead) {
					instantiated = SimDescription.DoesUrnstoneExistForSimDescriptionId(toUpdate.SimDescriptionId);
				}
				otherMSD = new MiniSimDescription(id, toUpdate.Genealogy, instantiated);
				sMiniSims.Add(id, otherMSD);
			}
			otherMSD.AddMiniRelationship(toUpdate, r, false);
		}
		void ClearMiniRelationships() {
			mMiniRelationships.Clear();
		}
		/// <summary>
		/// Removes only the first entry with that id; a missing id is ignored.
		/// </summary>
		public void RemoveMiniRelatioship(ulong descIdToRemove) {
			for (int i = 0; i < mMiniRelationships.Count; i++) {
				if (mMiniRelationships[i].SimDescriptionId == descIdToRemove) {
					mMiniRelationships.RemoveAt(i);
					return;
				}
			}
		}
		/// <summary>
		/// Returns false and leaves both keys alone when there is no valid first everyday outfit.
		/// Otherwise SaveTravelSim writes the key through ref and the thumbnail key is rebuilt from
		/// it.
		/// </summary>
		bool PackOutfitToDisk(SimDescription desc) {
			SimOutfit outfit = desc.GetOutfit(OutfitCategories.Everyday, 0);
			if ((outfit != null) && outfit.IsValid) {
				DownloadContent.SaveTravelSim(desc, outfit.Key, ref mTravelKey);
				mThumbKey = new ThumbnailKey(mTravelKey, 0, 0, 0, ThumbnailSize.Large);
				mThumbKey.mDescKey.GroupId = 0;
				return true;
			}
			return false;
		}
		/// <summary>
		/// Does nothing for a sim without a record. Otherwise it refreshes the record and the
		/// mirrored relationships, forces a thumbnail whatever the home world, removes the sim from
		/// its household, clears Instantiated, and disposes the description.
		/// </summary>
		public static void PackSim(SimDescription desc) {
			MiniSimDescription msd;
			if (!sMiniSims.TryGetValue(desc.SimDescriptionId, out msd)) {
				return;
			}
			FixUpForeignPregnantSims(desc);
			msd.SetMemberFields(desc, true);
			GenerateCrossWorldThumbnail(desc, true);
			if (desc.Household != null) {
				desc.Household.RemoveTemporary(desc);
			}
			msd.Instantiated = false;
			desc.Dispose(false, true);
		}
		public SimDescription UnpackSim() {
			return UnpackSim(true);
		}
		public SimDescription UnpackSimAndUpdateRel() {
			return UnpackSimAndUpdateRel(true);
		}
		/// <summary>
		/// The partner link is set on both descriptions only when the partner's live description
		/// exists at this point.
		/// </summary>
		public SimDescription UnpackSimAndUpdateRel(bool updateGenealogy) {
			SimDescription desc = UnpackSim(updateGenealogy);
			if (desc != null) {
				UpdateInWorldRelationships(desc);
				SimDescription partner = SimDescription.Find(PartnerId);
				if (partner != null) {
					desc.Partner = partner;
					partner.Partner = desc;
				}
			}
			return desc;
		}
		/// <summary>
		/// Imports a fresh description from mTravelKey and gives it this record's id. With
		/// updateGenealogy set and no travel in progress, a description without a default outfit
		/// key is rebuilt from its first everyday outfit, or disposed with null returned when that
		/// outfit is missing or invalid; the record's genealogy is then attached. In every other
		/// case the imported description is returned as it is.
		/// </summary>
		public SimDescription UnpackSim(bool updateGenealogy) {
			SimDescription desc = new SimDescription();
			ResourceKeyContentCategory category = default(ResourceKeyContentCategory);
			DownloadContent.ImportSimDescription(mTravelKey, desc, ref category);
			desc.SimDescriptionId = mSimDescriptionId;
			desc.Fixup();
			if (updateGenealogy && !GameStates.IsTravelling) {
				if (desc.DefaultOutfitKey == ResourceKey.kInvalidResourceKey) {
					SimOutfit outfit = desc.GetOutfit(OutfitCategories.Everyday, 0);
					if ((outfit != null) && outfit.IsValid) {
						desc.UpdateFromOutfit(OutfitCategories.Everyday);
					}
					else {
						desc.Dispose(false, false);
						return null;
					}
				}
				desc.CASGenealogy = CASGenealogy;
			}
			return desc;
		}
		/// <summary>
		/// For sims homed in RabbitHole or a vacation world, a pending pregnancy is turned into a
		/// baby before packing, and the father, if there is one, is reported through OnHadChild.
		/// </summary>
		static void FixUpForeignPregnantSims(SimDescription desc) {
			if ((desc.HomeWorld == WorldName.RabbitHole) || (GameUtils.GetWorldType(desc.HomeWorld) == WorldType.Vacation) || (GameUtils.GetWorldType(desc.HomeWorld) == WorldType.VacationCastaway)) {
				if (desc.Pregnancy != null) {
					if (desc.Pregnancy.Dad != null) {
						MidlifeCrisisManager.OnHadChild(desc.Pregnancy.Dad.SimDescription);
					}
					desc.Pregnancy.CreateBabyBeforePacking();
				}
			}
		}
		public void UpdateHouseholdMembers(List<SimDescription> currentHouseholdMembers) {
			if (mHouseholdMembers == null) {
				mHouseholdMembers = new List<ulong>();
			}
			else {
				mHouseholdMembers.Clear();
			}
			foreach (SimDescription member in currentHouseholdMembers) {
				mHouseholdMembers.Add(member.SimDescriptionId);
			}
		}
		/// <summary>
		/// Copies into a new list when none exists yet, so later changes to currentMembers do not
		/// affect the record; otherwise it replaces the contents in order.
		/// </summary>
		public void UpdateHouseholdMembers(List<ulong> currentMembers) {
			if (mHouseholdMembers == null) {
				mHouseholdMembers = new List<ulong>(currentMembers);
				return;
			}
			mHouseholdMembers.Clear();
			mHouseholdMembers.AddRange(currentMembers);
		}
		/// <summary>
		/// Names go through the string table, and the id is printed as 16 lowercase hex digits; for
		/// example, id 255 prints as 0x00000000000000ff.
		/// </summary>
		public override string ToString() {
			return string.Format("{0} {1} (0x{2:x016})", StringTable.GetLocalizedString(mFirstName), StringTable.GetLocalizedString(mLastName), SimDescriptionId);
		}
		public ulong SimDescriptionId {
			get {
				return mSimDescriptionId;
			}
		}
		public WorldName HomeWorld {
			get {
				return mHomeWorld;
			}
			set {
				mHomeWorld = value;
			}
		}
		public ulong LotHomeId {
			get {
				return mHomeLotId;
			}
			set {
				mHomeLotId = value;
			}
		}
		public string FullName {
			get {
				return SimDescription.GetLocalizedFullName(mFirstName, mLastName);
			}
		}
		/// <summary>
		/// The stored name may be a localization key. It is localized when a string exists for it
		/// and returned unchanged otherwise; LastName works the same way.
		/// </summary>
		public string FirstName {
			get {
				if (Localization.HasLocalizationString(mFirstName)) {
					return Localization.LocalizeString(mFirstName);
				}
				return mFirstName;
			}
		}
		public string LastName {
			get {
				if (Localization.HasLocalizationString(mLastName)) {
					return Localization.LocalizeString(mLastName);
				}
				return mLastName;
			}
		}
		public ThumbnailKey GetDeceasedThumbnailKey(ThumbnailSize size, int thumbIndex) {
			return GetThumbnailKey(size, thumbIndex);
		}
		public ThumbnailKey GetThumbnailKey(ThumbnailSize size, int thumbIndex) {
			return GetThumbnailKey(size);
		}
		/// <summary>
		/// When mThumbKey is not in the thumbnail database, a temporary description is unpacked
		/// without genealogy work, its own large thumbnail key is taken, and the description is
		/// disposed before the key is returned.
		/// </summary>
		public ThumbnailKey GetThumbnailKey(ThumbnailSize size) {
			if (!ThumbnailManager.KeyExistsInDB(mThumbKey)) {
				SimDescription desc = UnpackSim(false);
				ThumbnailKey key = desc.GetThumbnailKey(ThumbnailSize.Large, 0);
				desc.Dispose(false, true);
				return key;
			}
			return mThumbKey;
		}
		/// <summary>
		/// The setter replaces only the age bits; any bits of value outside AgeMask are dropped,
		/// and gender and species are kept.
		/// </summary>
		public CASAgeGenderFlags Age {
			get {
				return mAgeGenderFlags & CASAgeGenderFlags.AgeMask;
			}
			set {
				mAgeGenderFlags &= ~CASAgeGenderFlags.AgeMask;
				mAgeGenderFlags |= value & CASAgeGenderFlags.AgeMask;
			}
		}
		public CASAgeGenderFlags Species {
			get {
				return mAgeGenderFlags & CASAgeGenderFlags.SpeciesMask;
			}
		}
		public CASAgeGenderFlags Gender {
			get {
				return mAgeGenderFlags & CASAgeGenderFlags.GenderMask;
			}
		}
		public bool IsFemale {
			get {
				return (mAgeGenderFlags & CASAgeGenderFlags.Female) != CASAgeGenderFlags.None;
			}
		}
		public bool IsMale {
			get {
				return !IsFemale;
			}
		}
		public bool Baby {
			get {
				return (mAgeGenderFlags & CASAgeGenderFlags.Baby) != CASAgeGenderFlags.None;
			}
		}
		public bool Child {
			get {
				return (mAgeGenderFlags & CASAgeGenderFlags.Child) != CASAgeGenderFlags.None;
			}
		}
		public bool Teen {
			get {
				return (mAgeGenderFlags & CASAgeGenderFlags.Teen) != CASAgeGenderFlags.None;
			}
		}
		public bool ToddlerOrBelow {
			get {
				return (mAgeGenderFlags & (CASAgeGenderFlags.Baby | CASAgeGenderFlags.Toddler)) != CASAgeGenderFlags.None;
			}
		}
		public bool ChildOrBelow {
			get {
				return (mAgeGenderFlags & (CASAgeGenderFlags.Baby | CASAgeGenderFlags.Toddler | CASAgeGenderFlags.Child)) != CASAgeGenderFlags.None;
			}
		}
		public bool TeenOrBelow {
			get {
				return (mAgeGenderFlags & (CASAgeGenderFlags.Baby | CASAgeGenderFlags.Toddler | CASAgeGenderFlags.Child | CASAgeGenderFlags.Teen)) != CASAgeGenderFlags.None;
			}
		}
		public bool AdultOrBelow {
			get {
				return (mAgeGenderFlags & (CASAgeGenderFlags.Baby | CASAgeGenderFlags.Toddler | CASAgeGenderFlags.Child | CASAgeGenderFlags.Teen | CASAgeGenderFlags.YoungAdult | CASAgeGenderFlags.Adult)) != CASAgeGenderFlags.None;
			}
		}
		public bool ChildOrAbove {
			get {
				return (mAgeGenderFlags & (CASAgeGenderFlags.Child | CASAgeGenderFlags.Teen | CASAgeGenderFlags.YoungAdult | CASAgeGenderFlags.Adult | CASAgeGenderFlags.Elder)) != CASAgeGenderFlags.None;
			}
		}
		public bool TeenOrAbove {
			get {
				return (mAgeGenderFlags & (CASAgeGenderFlags.Teen | CASAgeGenderFlags.YoungAdult | CASAgeGenderFlags.Adult | CASAgeGenderFlags.Elder)) != CASAgeGenderFlags.None;
			}
		}
		public bool YoungAdultOrAbove {
			get {
				return (mAgeGenderFlags & (CASAgeGenderFlags.YoungAdult | CASAgeGenderFlags.Adult | CASAgeGenderFlags.Elder)) != CASAgeGenderFlags.None;
			}
		}
		/// <summary>
		/// A species of None counts as human, so a placeholder record with all flags zero is human
		/// and never a pet.
		/// </summary>
		public bool IsHuman {
			get {
				CASAgeGenderFlags species = mAgeGenderFlags & CASAgeGenderFlags.SpeciesMask;
				return (species == CASAgeGenderFlags.Human) || (species == CASAgeGenderFlags.None);
			}
		}
		public bool IsPet {
			get {
				CASAgeGenderFlags species = mAgeGenderFlags & CASAgeGenderFlags.SpeciesMask;
				return (species != CASAgeGenderFlags.Human) && (species != CASAgeGenderFlags.None);
			}
		}
		/// <summary>
		/// Any species other than cat is checked against the stray dog pool.
		/// </summary>
		public bool IsStray {
			get {
				PetPoolType poolType = IsCat ? PetPoolType.StrayCat : PetPoolType.StrayDog;
				return PetPoolManager.IsPetInPoolType(this, poolType);
			}
		}
		public bool IsHorse {
			get {
				return (mAgeGenderFlags & CASAgeGenderFlags.SpeciesMask) == CASAgeGenderFlags.Horse;
			}
		}
		public bool IsCat {
			get {
				return (mAgeGenderFlags & CASAgeGenderFlags.SpeciesMask) == CASAgeGenderFlags.Cat;
			}
		}
		public bool IsFullSizeDog {
			get {
				return (mAgeGenderFlags & CASAgeGenderFlags.SpeciesMask) == CASAgeGenderFlags.Dog;
			}
		}
		public bool IsLittleDog {
			get {
				return (mAgeGenderFlags & CASAgeGenderFlags.SpeciesMask) == CASAgeGenderFlags.LittleDog;
			}
		}
		public bool IsADogSpecies {
			get {
				CASAgeGenderFlags species = mAgeGenderFlags & CASAgeGenderFlags.SpeciesMask;
				return (species == CASAgeGenderFlags.Dog) || (species == CASAgeGenderFlags.LittleDog);
			}
		}
		public bool IsPuppy {
			get {
				return IsADogSpecies && (Age == CASAgeGenderFlags.Child);
			}
		}
		public bool IsKitten {
			get {
				return IsCat && (Age == CASAgeGenderFlags.Child);
			}
		}
		public bool IsFoal {
			get {
				return IsHorse && (Age == CASAgeGenderFlags.Child);
			}
		}
		public bool IsDeer {
			get {
				return (mAgeGenderFlags & CASAgeGenderFlags.SpeciesMask) == CASAgeGenderFlags.Deer;
			}
		}
		public bool IsRaccoon {
			get {
				return (mAgeGenderFlags & CASAgeGenderFlags.SpeciesMask) == CASAgeGenderFlags.Raccoon;
			}
		}
		public bool IsPregnant {
			get {
				return (mStatusFlags & SimDescriptionStatus.Pregnant) != SimDescriptionStatus.None;
			}
		}
		public bool IsMummy {
			get {
				return (mStatusFlags & SimDescriptionStatus.Mummy) != SimDescriptionStatus.None;
			}
		}
		public bool IsFrankenstein {
			get {
				return (mStatusFlags & SimDescriptionStatus.Frankenstein) != SimDescriptionStatus.None;
			}
		}
		public bool IsVampire {
			get {
				return (mStatusFlags & SimDescriptionStatus.Vampire) != SimDescriptionStatus.None;
			}
		}
		public bool IsUnicorn {
			get {
				return (mStatusFlags & SimDescriptionStatus.Unicorn) != SimDescriptionStatus.None;
			}
		}
		public bool IsGenie {
			get {
				return (mStatusFlags & SimDescriptionStatus.Genie) != SimDescriptionStatus.None;
			}
		}
		public bool IsWerewolf {
			get {
				return (mStatusFlags & SimDescriptionStatus.Werewolf) != SimDescriptionStatus.None;
			}
		}
		public bool IsWitch {
			get {
				return (mStatusFlags & SimDescriptionStatus.Witch) != SimDescriptionStatus.None;
			}
		}
		public bool IsFairy {
			get {
				return (mStatusFlags & SimDescriptionStatus.Fairy) != SimDescriptionStatus.None;
			}
		}
		public bool IsAlien {
			get {
				return (mStatusFlags & SimDescriptionStatus.Alien) != SimDescriptionStatus.None;
			}
		}
		public bool IsMermaid {
			get {
				return (mStatusFlags & SimDescriptionStatus.Mermaid) != SimDescriptionStatus.None;
			}
		}
		public bool IsEP11Bot {
			get {
				return (mStatusFlags & SimDescriptionStatus.Robot) != SimDescriptionStatus.None;
			}
		}
		/// <summary>
		/// Counts both the robot bit and the Frankenstein bit, whereas IsEP11Bot tests only the
		/// robot bit.
		/// </summary>
		public bool IsRobot {
			get {
				return ((mStatusFlags & SimDescriptionStatus.Robot) != SimDescriptionStatus.None) || ((mStatusFlags & SimDescriptionStatus.Frankenstein) != SimDescriptionStatus.None);
			}
		}
		public bool IsServicePerson {
			get {
				return (mStatusFlags & SimDescriptionStatus.ServicePerson) != SimDescriptionStatus.None;
			}
		}
		public bool HasAssignedRole {
			get {
				return (mStatusFlags & SimDescriptionStatus.AssignedRole) != SimDescriptionStatus.None;
			}
		}
		public bool IsRich {
			get {
				return (mStatusFlags & SimDescriptionStatus.IsRich) != SimDescriptionStatus.None;
			}
		}
		public Zodiac Zodiac {
			get {
				return mZodiac;
			}
		}
		public Sims3.SimIFace.CAS.AlmaMater AlmaMater {
			get {
				return mAlmaMater;
			}
		}
		public string AlmaMaterName {
			get {
				return mAlmaMaterName;
			}
		}
		public float YearsSinceLastAgeTransition {
			get {
				return AgingYearsSinceLastAgeTransition;
			}
		}
		/// <summary>
		/// Both the world and the lot id must match, so two records with lot 0 in the same world
		/// also match.
		/// </summary>
		public bool HasSameHomeLot(IMiniSimDescription desc) {
			return (HomeWorld == desc.HomeWorld) && (LotHomeId == desc.LotHomeId);
		}
		public bool IsMemberOfMyHousehold(IMiniSimDescription desc) {
			return (mHouseholdMembers != null) && mHouseholdMembers.Contains(desc.SimDescriptionId);
		}
		public List<ulong> HouseholdMembers {
			get {
				return mHouseholdMembers;
			}
		}
		public IEnumerable<TraitNames> Traits {
			get {
				return mTraits;
			}
		}
		public bool HasTrait(ulong guid) {
			TraitNames traitName = (TraitNames)guid;
			return mTraits.Contains(traitName);
		}
		/// <summary>
		/// Same test by trait name. A record whose traits were never filled in has none.
		/// </summary>
		public bool HasTrait(TraitNames trait) {
			return mTraits != null && mTraits.Contains(trait);
		}
		public bool HasConflictingTrait(ulong guid) {
			TraitNames traitName = (TraitNames)guid;
			foreach (TraitNames ownTrait in mTraits) {
				if (TraitManager.DoTraitsConflict(traitName, ownTrait)) {
					return true;
				}
			}
			return false;
		}
		public int CountVisibleTraits() {
			int count = 0;
			foreach (TraitNames traitName in mTraits) {
				if (TraitManager.IsTraitVisible(traitName)) {
					count++;
				}
			}
			return count;
		}
		public bool IsDead {
			get {
				return mDeathStyle != SimDescription.DeathType.None;
			}
		}
		public SimDescription.DeathType DeathStyle {
			get {
				return mDeathStyle;
			}
		}
		public bool IsContactable {
			get {
				return (mStatusFlags & SimDescriptionStatus.Contactable) != SimDescriptionStatus.None;
			}
		}
		public bool IsPlayableGhost {
			get {
				return (mStatusFlags & SimDescriptionStatus.PlayableGhost) != SimDescriptionStatus.None;
			}
		}
		/// <summary>
		/// True only when the partner's record is found through Find and this record's entry for it
		/// has the Spouse LTR.
		/// </summary>
		public bool IsMarried {
			get {
				if (PartnerSimDescriptionId > 0) {
					MiniSimDescription partner = Find(PartnerSimDescriptionId);
					if (partner != null) {
						IMiniRelationship partnerRel = GetMiniRelationship(partner);
						if (partnerRel != null) {
							return partnerRel.CurrentLTR == LongTermRelationshipTypes.Spouse;
						}
					}
				}
				return false;
			}
		}
		public ulong PartnerId {
			get {
				return PartnerSimDescriptionId;
			}
		}
		public bool HasPartner {
			get {
				return PartnerId != 0;
			}
		}
		/// <summary>
		/// The setter stores null for any value that is not a Genealogy, because of the as cast.
		/// </summary>
		public IGenealogy CASGenealogy {
			get {
				return mGenealogy;
			}
			set {
				mGenealogy = value as Genealogy;
			}
		}
		public Genealogy Genealogy {
			get {
				return mGenealogy;
			}
			set {
				mGenealogy = value;
			}
		}
		public IMiniRelationship GetMiniRelationship(IMiniSimDescription otherSim) {
			return FindMiniRelationship(otherSim, false);
		}
		/// <summary>
		/// Builds the pie menu when this sim is picked from a panel. The menu state is reset first,
		/// and the method returns with nothing shown when there is no active sim.
		/// </summary>
		public void OnPickFromPanel(UIMouseEventArgs eventArgs, GameObjectHit gameObjectHit) {
			Sims3.Gameplay.UI.PieMenu.ClearInteractions();
			Sims3.Gameplay.UI.PieMenu.HidePieMenuSimHead = true;
			Sims3.UI.Hud.PieMenu.sIncrementalButtonIndexing = true;
			Sim actor = Sim.ActiveActor;
			if (actor == null) {
				return;
			}
			// Offers a love letter when EP8 is installed, phone calls when the active sim carries
			// a phone, and texts when there is also EP9.
			if (actor.InteractionQueue.CanPlayerQueue()) {
				List<InteractionObjectPair> interactions = new List<InteractionObjectPair>();
				if (GameUtils.IsInstalled(ProductVersion.EP8)) {
					InteractionDefinition loveLetter = new Mailbox.WriteLoveLetter.Definition(SimDescriptionId);
					interactions.Add(new InteractionObjectPair(loveLetter, actor));
				}
				IPhone phone = actor.Inventory.Find<IPhone>();
				if (phone != null) {
					interactions.Add(new InteractionObjectPair(phone.GetCallInviteOverForeignVisitorsFromRelationPanelDefinition(this), (IGameObject)phone));
					interactions.Add(new InteractionObjectPair(phone.GetCallChatFromRelationPanelDefinition(this), (IGameObject)phone));
					interactions.Add(new InteractionObjectPair(phone.GetCallInviteToAttendGraduationFromRelationPanelDefinition(this), (IGameObject)phone));
				}
				if ((phone != null) && GameUtils.IsInstalled(ProductVersion.EP9)) {
					interactions.Add(new InteractionObjectPair(phone.GetSendChatTextFromRelationPanelDefinition(this), (IGameObject)phone));
					interactions.Add(new InteractionObjectPair(phone.GetSendInsultTextFromRelationPanelDefinition(this), (IGameObject)phone));
					interactions.Add(new InteractionObjectPair(phone.GetSendPictureTextFromRelationPanelDefinition(this), (IGameObject)phone));
					interactions.Add(new InteractionObjectPair(phone.GetSendSecretAdmirerTextFromRelationPanelDefinition(this), (IGameObject)phone));
					interactions.Add(new InteractionObjectPair(phone.GetSendBreakUpTextFromRelationPanelDefinition(this), (IGameObject)phone));
					interactions.Add(new InteractionObjectPair(phone.GetSendWooHootyTextFromRelationPanelDefinition(this), (IGameObject)phone));
				}
				// When celebrity rules block socializing, the same menu is shown greyed out with
				// the NotAbleToSocialize tooltip.
				if (CelebrityManager.CanSocialize(actor.SimDescription, (IMiniSimDescription)this)) {
					Sims3.Gameplay.UI.PieMenu.TestAndBringUpPieMenu(null, eventArgs, gameObjectHit, interactions, InteractionMenuTypes.Normal);
					return;
				}
				GreyedOutTooltipCallback greyedOutCallback = new GreyedOutTooltipCallback(() => {
					return Localization.LocalizeString("Gameplay/CelebritySystem/CelebrityManager:NotAbleToSocialize");
				});
				Sims3.Gameplay.UI.PieMenu.TestAndBringUpPieMenu(null, eventArgs, gameObjectHit, interactions, InteractionMenuTypes.Normal, "Gameplay/Abstracts/GameObject:NoInteractions", false, greyedOutCallback);
				return;
			}
			// Reached when the active sim's queue is full. The tooltip goes at the mouse position,
			// converted to screen coordinates when a destination window is given.
			Vector2 position;
			if (eventArgs.DestinationWindow != null) {
				position = eventArgs.DestinationWindow.WindowToScreen(eventArgs.MousePosition);
			}
			else {
				position = eventArgs.MousePosition;
			}
			Sims3.Gameplay.UI.PieMenu.ShowGreyedOutTooltip(Localization.LocalizeString("Gameplay/Abstracts/GameObject:TooManyInteractions"), position);
		}
		/// <summary>
		/// ORs every stored entry together; an empty list gives None.
		/// </summary>
		public ProtectionFlag ProtectionFlags {
			get {
				ProtectionFlag flags = ProtectionFlag.None;
				foreach (ProtectionFlag flag in mProtectionFlags) {
					flags |= flag;
				}
				return flags;
			}
		}
		/// <summary>
		/// PartialFromPlayer is stored at most once, while other kinds are appended on every call.
		/// Each such grant needs its own RemoveProtection, since List.Remove drops only the first
		/// matching entry.
		/// </summary>
		public void AddProtection(ProtectionFlag type) {
			if ((type == ProtectionFlag.PartialFromPlayer) && mProtectionFlags.Contains(type)) {
				return;
			}
			mProtectionFlags.Add(type);
		}
		public void RemoveProtection(ProtectionFlag type) {
			mProtectionFlags.Remove(type);
		}
		/// <summary>
		/// Also clears Protected on the live description when the record is instantiated and that
		/// description can be found.
		/// </summary>
		public void ClearAllProtection() {
			mProtectionFlags.Clear();
			if (Instantiated) {
				SimDescription desc = SimDescription.Find(mSimDescriptionId);
				if (desc != null) {
					desc.Protected = false;
				}
			}
		}
		/// <summary>
		/// For each stored relationship whose other record is found and instantiated, writes both
		/// sides into the live relationship. When the other sim's live description is gone, that
		/// record's Instantiated bit is cleared instead. GetUnsafely is used while travelling, and
		/// Get otherwise.
		/// </summary>
		internal void UpdateInWorldRelationships(SimDescription myDesc) {
			foreach (MiniRelationship miniRel in mMiniRelationships) {
				MiniSimDescription otherMSD = Find(miniRel.SimDescriptionId);
				if ((otherMSD != null) && otherMSD.Instantiated) {
					SimDescription otherDesc = SimDescription.Find(miniRel.SimDescriptionId);
					if (otherDesc == null) {
						otherMSD.Instantiated = false;
					}
					else {
						MiniRelationship otherMiniRel = otherMSD.FindMiniRelationship(this, false);
						Relationship relationship;
						if (GameStates.IsTravelling) {
							relationship = Relationship.GetUnsafely(myDesc, otherDesc);
						}
						else {
							relationship = Relationship.Get(myDesc, otherDesc, true);
						}
						relationship.UpdateFromMiniRelationship(miniRel, otherMiniRel);
					}
				}
			}
		}
	}
}
