/*
 * Implements the imaginary-friend occult state carried by a SimDescription and the interactions
 * that move such a Sim between its doll form, its non-real live form and a real Sim. A non-real
 * friend is bound to a doll and an owner. It is limited to socializing with itself or its owner,
 * faded out unless its owner or itself is selected, and short of three motives. The owner's
 * onlookers may react to it through a ReactionBroadcaster. Most instance members dereference
 * mSimDescription, so OnAddition or the re-bind override must run first. The owner-side
 * OfferToTurnReal and the friend-side AcceptOfferToTurnReal coordinate through a shared Status
 * value, ending in MakeReal, AddToActiveHousehold and RebuildAppearance. Static state includes a
 * list of descriptions queued for disposal on load and a pattern-to-hair-colour map parsed from a
 * spreadsheet.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.Hud;
using Sims3.Gameplay;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Electronics;
using Responder = Sims3.Gameplay.UI.Responder;

namespace Sims3.Gameplay.ActorSystems
{
	/// <summary>
	/// Occult state for one imaginary friend. mIsReal false means the Sim is the live form of a
	/// doll tied to an owner through mOwnerSimDescId and follows the restrictions below. mIsReal
	/// true lifts those restrictions.
	/// </summary>
	public class OccultImaginaryFriend : OccultBaseClass
	{
		#region Localization

		/// <summary>
		/// Prefix for every string key in this class. Each lookup joins it, a colon and the entry
		/// name, so "TurnIntoDoll" becomes the prefix followed by ":TurnIntoDoll".
		/// </summary>
		private static readonly string sLocalizationKey = "Gameplay/ActorSystems/OccultImaginaryFriend";

		/// <summary>
		/// Public overload with no gender, which passes isFemale false to the private overload.
		/// </summary>
		public static string LocalizeString(string name, params object[] parameters)
		{
			return LocalizeString(false, name, parameters);
		}

		private static string LocalizeString(bool isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
		}

		/// <summary>
		/// Array overload supplies one gender flag per Sim referenced in the string, as in the
		/// actor and target pair used by tooltips and the turned-real notification.
		/// </summary>
		private static string LocalizeString(bool[] isFemale, string name, params object[] parameters)
		{
			return Localization.LocalizeString(isFemale, sLocalizationKey + ":" + name, parameters);
		}

		#endregion

		#region Tunables

		/// <summary>
		/// Read as a 0..1 probability by RandomUtil.RandomChance01 in DeliverDollToHousehold. It is
		/// rolled once per birth, not per newborn, so 0.75 gives twins either both dolls or none
		/// about three times in four.
		/// </summary>
		[TunableComment("Float. Likelihood of getting dolls on childbirth."), Tunable]
		static float kChanceToGetImaginaryDollsOnChildBirth = 0.75f;

		/// <summary>
		/// A distance, not a squared one. GetNearOwner compares the squared offset with this value
		/// squared, so the default 30 is compared against 900.
		/// </summary>
		[TunableComment("Float. How close the Sims should to each other."), Tunable]
		private static float kHowCloseToStayToOwner = 30f;

		[TunableComment("Float. LTR hit for doing Leave Me Alone."), Tunable]
		public static float kLeaveMeAloneLtrLoss = 10;

		/// <summary>
		/// BeNeglected triggers only when liking toward the owner is strictly below this. At -25, a
		/// liking of -25.1 qualifies and -25 does not.
		/// </summary>
		[TunableComment("Float. Relationship threshold for the doll to turn Live when owner wakes up in the morning."), Tunable]
		public static float kRelationshipThresholdBeforeConsideredNeglected = -25f;

		/// <summary>
		/// OfferToTurnReal needs liking at or above this value, so a liking of exactly 75 passes.
		/// </summary>
		[Tunable, TunableComment("Float. Relationship threshold for offering to turn the imaginary friend real.")]
		public static float kRelationshipThresholdBeforeCanTurnFriendReal = 75f;

		[Tunable, TunableComment("RockGemMetal enum. The RGM that the player needs to send to the science lab to get a potion.")]
		public static RockGemMetal kRequiredRgmForPotion = RockGemMetal.Rainbow;

		[TunableComment("Int. Cost of imaginary friend potion at the science lab if player has the opportunity that lets them do so."), Tunable]
		public static int kCostToPurchaseImaginaryFriend = 1000;

		[Tunable, TunableComment("float. Time a Sim spends in the science lab when purchasing an imaginary friend potion.")]
		public static float kTimeToPurchaseImaginaryFriend = 10f;

		[TunableComment("float. Time a Sim spends in the science lab when delivering the rgm for an imaginary friend potion."),Tunable]
		public static float kTimeToDeliverImaginaryFriend = 10f;

		[TunableComment("float. Time a Sim spends in the science lab when creating offspring."), Tunable]
		public static float kTimeToCreateOffspring = 60f;

		/// <summary>
		/// Parameters for the broadcaster that StartReactionsIfNecessary centres on the owner Sim.
		/// Onlookers entering its range run OnEnterOwnerIsCrazyBroadcaster.
		/// </summary>
		[Tunable, TunableComment("Reaction broadcaster params for Sims doing the 'owner is crazy' reaction when owner interacts with imaginary friend.")]
		public static ReactionBroadcasterParams kOwnerIsCrazyReactionBroadcasterParams = new ReactionBroadcasterParams();

		/// <summary>
		/// Minutes an onlooker stays in mSimsReactedToCrazyOwner. StopReactionsIfNecessary removes
		/// entries stamped earlier than now minus this value.
		/// </summary>
		[Tunable, TunableComment("float. How often in minutes before a Sim is able to react to the owner and imaginary friend interacting.")]
		public static float kOwnerIsCrazyReactionCooldown = 60f;

		[TunableComment("float. If the LTR with owner falls below this, pulling pranks gets an autonomy multiplier."),Tunable]
		public static float kPrankMinLtr = 0f;

		[Tunable, TunableComment("float. Autonomy multiplier for pulling pranks when rel with owner falls too low.")]
		public static float kPrankMinLtrAutonomyMultiplier = 100f;

		#endregion


		#region Members

		/// <summary>
		/// Name under which a special outfit made in CAS is registered. Its 32-bit hash is the
		/// fallback key checked after the pattern uniform key in GetSpecialOutfitIndex and
		/// IsWearingSpecialOutfit.
		/// </summary>
		public static string sCASImFrOutfitName = "CASImFrOutfit";
		/// <summary>
		/// Spreadsheet read by ParseImaginaryFriendSpreadsheet. Its HairColor tab has one row per
		/// colour set, keyed by the Pattern column.
		/// </summary>
		private const string kImaginaryFriendSpreadsheetName = "ImaginaryFriend";
		private const string kTabNameHairColor = "HairColor";
		private const string kColumnPattern = "Pattern";
		private const string kColumnBase = "Base";
		private const string kColumnHighlight = "Highlight";
		private const string kColumnRoot = "Root";
		private const string kColumnTip = "Tip";
		private const string kColumnEyebrow = "Eyebrow";
		/// <summary>
		/// Channel suffixes appended to each colour column, so the Base column is read as Base_R,
		/// Base_G and Base_B.
		/// </summary>
		private const string kRedPostfix = "_R";
		private const string kGreenPostfix = "_G";
		private const string kBluePostfix = "_B";
		/// <summary>
		/// Doll object the friend lives in. MakeReal destroys that doll and resets this to invalid.
		/// </summary>
		private ObjectGuid mDollId = ObjectGuid.InvalidObjectGuid;
		/// <summary>
		/// Owner's SimDescriptionId. 0 means no owner, and GrantMilestoneBuff then refuses
		/// owner-targeted buffs.
		/// </summary>
		private ulong mOwnerSimDescId;
		/// <summary>
		/// Left false only by the doll constructor. The parameterless and pattern constructors
		/// start the friend as real.
		/// </summary>
		private bool mIsReal;
		private ImaginaryFriendPattern mPattern;

		/// <summary>
		/// Bound in OnAddition and when the occult is re-bound to a description. Members such as
		/// GetSpecialOutfitKey, RefreshAntennaEffect and MakeReal dereference it without a null
		/// check.
		/// </summary>
		private SimDescription mSimDescription;

		/// <summary>
		/// Maps each onlooker's SimDescriptionId to the time they last reacted. It is created
		/// lazily on the first reaction and set back to null once pruning empties it.
		/// </summary>
		private PairedListDictionary<ulong, DateAndTime> mSimsReactedToCrazyOwner;
		/// <summary>
		/// Non-null while reactions are active. StartReactionsIfNecessary returns early while it
		/// exists, so at most one broadcaster runs per friend.
		/// </summary>
		private ReactionBroadcaster mOwnerIsCrazyBroadcaster;
		/// <summary>
		/// Cached answer to whether the owner's current interaction involves the friend.
		/// OnEnterOwnerIsCrazyBroadcaster refreshes it when mLastCheckedIsInteractingWithOwner has
		/// Ticks 0 or is more than 5 minutes old.
		/// </summary>
		private bool mIsInteractingWithOwner;
		private DateAndTime mLastCheckedIsInteractingWithOwner = new DateAndTime(0);

		/// <summary>
		/// Null for friends not made from a doll, which turns GrantMilestoneBuff into a no-op.
		/// Entries are BuffNames values cast to ulong.
		/// </summary>
		private ListSorted<ulong> mMilestoneBuffHistory; // Track what milestone buffs were granted.

		/// <summary>
		/// Running antenna effect and the age it was created for. StartAntennaEffect rebuilds it
		/// when the age changes so the child or adult variant matches.
		/// </summary>
		private VisualEffect mAntennaVfx;
		private CASAgeGenderFlags mAntennaVfxAge;

		public bool ForceAllowClothesChangeWhenNotReal = false;

		public bool ForceImaginaryFriendWalkStyles;

		/// <summary>
		/// Registered only for non-real friends in SetupSimHandlers. RemoveListeners unregisters
		/// both and nulls them.
		/// </summary>
		private EventListener mOnSelectedSimChangedListener;
		private EventListener mOnOwnerFallingAsleepListener;


		/// <summary>
		/// Set only when entering special mode from a primary outfit category, otherwise invalid.
		/// In the invalid case, leaving special mode falls back to Everyday index 0.
		/// </summary>
		private ResourceKey mPreviousSimFormOutfitKey = ResourceKey.kInvalidResourceKey; // Keep track of the outfit the Sim had on the Sim form.

		/// <summary>
		/// Target object InteractionUpdateLoop is watching, and whether the owner has been seen in
		/// its use list since that object became the target.
		/// </summary>
		private ObjectGuid mTrackedInteractionObjectId;
		private bool mTrackedInteractionObjectHadOwnerInUseList;

		/// <summary>
		/// Descriptions of friends removed while non-real without the expansion installed. The
		/// static post-load method disposes them and clears the list.
		/// </summary>
		private static List<SimDescription> sSimsToNukeOnLoad = null;

		#endregion

		#region Constructors
		/// <summary>
		/// Makes a real friend whose pattern is drawn at random from every ImaginaryFriendPattern
		/// value.
		/// </summary>
		public OccultImaginaryFriend()
		{
			mIsReal = true;
			mPattern = RandomUtil.GetRandomObjectFromList<ImaginaryFriendPattern>((ImaginaryFriendPattern[])System.Enum.GetValues(typeof(ImaginaryFriendPattern)));
		}

		/// <summary>
		/// Constructor for a doll's live form. It leaves mIsReal false and is the only constructor
		/// that creates the milestone buff history.
		/// </summary>
		public OccultImaginaryFriend(IImaginaryDoll doll)
		{
			mDollId = doll.ObjectId;
			mOwnerSimDescId = doll.GetOwnerSimDescriptionId();
			mPattern = doll.GetPattern();
			mMilestoneBuffHistory = new ListSorted<ulong>();
		}

		public OccultImaginaryFriend(ImaginaryFriendPattern pattern)
		{
			mIsReal = true;
			mPattern = pattern;
		}

		/// <summary>
		/// Assigns each listed field directly from the old instance. mSimDescription, the cached
		/// outfit key and the tracked-interaction fields are not among them, so the description
		/// must be bound again before instance methods that use it.
		/// </summary>
		public OccultImaginaryFriend(OccultImaginaryFriend oldImFr)
		{
			mDollId = oldImFr.mDollId;
			mOwnerSimDescId = oldImFr.mOwnerSimDescId;
			mIsReal = oldImFr.mIsReal;
			mPattern = oldImFr.mPattern;
			mSimsReactedToCrazyOwner = oldImFr.mSimsReactedToCrazyOwner;
			mOwnerIsCrazyBroadcaster = oldImFr.mOwnerIsCrazyBroadcaster;
			mIsInteractingWithOwner = oldImFr.mIsInteractingWithOwner;
			mLastCheckedIsInteractingWithOwner = oldImFr.mLastCheckedIsInteractingWithOwner;
			mMilestoneBuffHistory = oldImFr.mMilestoneBuffHistory;
			mAntennaVfx = oldImFr.mAntennaVfx;
			mAntennaVfxAge = oldImFr.mAntennaVfxAge;
			ForceAllowClothesChangeWhenNotReal = oldImFr.ForceAllowClothesChangeWhenNotReal;
			mPreviousSimFormOutfitKey = oldImFr.mPreviousSimFormOutfitKey;
			mOnSelectedSimChangedListener = oldImFr.mOnSelectedSimChangedListener;
			mOnOwnerFallingAsleepListener = oldImFr.mOnOwnerFallingAsleepListener;
		}
		#endregion

		#region Properties
		public bool IsReal {
			get {
				return mIsReal;
			}
			set {
				mIsReal = value;
			}
		}
		/// <summary>
		/// Any non-real friend counts as wearing the special outfit. For a real friend with no
		/// description or no instantiated Sim, the !IsReal returns give false. Otherwise either the
		/// pattern uniform hash or the CAS outfit hash must match. When the age has no uniform (key
		/// 0), false is returned without checking the CAS hash.
		/// </summary>
		public bool IsWearingSpecialOutfit {
			get {
				if(!IsReal) {
					return true;
				}

				if (mSimDescription == null) {
					return !IsReal;
				}

				Sim createdSim = mSimDescription.CreatedSim;
				if (createdSim == null) {
					return !IsReal;
				}

				uint kHashForThisMod = GetSpecialOutfitKey();
				if (kHashForThisMod == 0u) {
					return false;
				}

				return createdSim.IsWearingSpecialOutfit(kHashForThisMod) || createdSim.IsWearingSpecialOutfit(ResourceUtils.HashString32(sCASImFrOutfitName));
			}
		}
		public ulong OwnerSimDescriptionId {
			get {
				return mOwnerSimDescId;
			}
		}
		public ImaginaryFriendPattern Pattern {
			get{
				return this.mPattern;
			}
		}
		#endregion

		/// <summary>
		/// Overlays the age and pattern uniform into SpecialDoNotAccess only when no special outfit
		/// exists yet. Success is confirmed by looking again, so false means the overlay produced
		/// nothing findable, for example for an age with no uniform name.
		/// </summary>
		public bool AddSpecialOutfit() {
			if(HasSpecialOutfit()) {
				return true;
			}
			OverlayUniform(mSimDescription, CreateUniformName(mSimDescription.Age, mPattern),ProductVersion.EP4, OutfitCategories.SpecialDoNotAccess, CASSkinTones.kNone, 0f);
			return HasSpecialOutfit();
		}

		private bool HasSpecialOutfit() {
			return GetSpecialOutfitIndex() > -1;
		}

		//Gets the outfit key for the Age on this doll.
		private uint mSpecialOutfitKey;
		private CASAgeGenderFlags mAgeOfSpecialOutfitKey;
		/// <summary>
		/// Cached hash of the uniform name, recomputed only when the description's age differs from
		/// the age last hashed. An age with no uniform name produces an empty string, which maps to
		/// 0, the value callers treat as "no uniform".
		/// </summary>
		private uint GetSpecialOutfitKey() {
			CASAgeGenderFlags age = mSimDescription.Age;
			if (mAgeOfSpecialOutfitKey != age) {
				string specialOutfitName = CreateUniformName(age, mPattern);
				mSpecialOutfitKey = String.IsNullOrEmpty(specialOutfitName) ? 0u : ResourceUtils.HashString32(specialOutfitName);
				mAgeOfSpecialOutfitKey = age;
			}

			return mSpecialOutfitKey;
		}

		/// <summary>
		/// Index inside the SpecialDoNotAccess category, or -1 when neither the pattern uniform key
		/// nor the CAS outfit key is present.
		/// </summary>
		public int GetSpecialOutfitIndex() {
			uint kHashForThisMod = GetSpecialOutfitKey();
			int specialOutfitIndex = kHashForThisMod == 0u ? -1 : mSimDescription.GetSpecialOutfitIndexFromKey(kHashForThisMod);
			if (specialOutfitIndex == -1) {
				// Also check for the CAS outfit key.
				specialOutfitIndex = mSimDescription.GetSpecialOutfitIndexFromKey(ResourceUtils.HashString32(sCASImFrOutfitName));
			}
			return specialOutfitIndex;
		}

		#region Converting Sim/Doll
		/// <summary>
		/// Runs the same detach steps as MakeReal (real flag, listeners, visibility, contact,
		/// aging, doll and owner ids, voice, fire immunity, school). It does not resume motives,
		/// destroy the doll, remove the owner's topic or copy the owner's aging progress.
		/// </summary>
		public void ForceSimToImaginaryFriend()
		{
			mIsReal = true;
			RemoveListeners();
			// Runs after mIsReal is set, so the fade resolves to visible.
			RefreshVisibility(false);
			mSimDescription.Contactable = true;
			mSimDescription.AgingEnabled = true;

			mDollId = ObjectGuid.InvalidObjectGuid;
			mOwnerSimDescId = 0;

			mSimDescription.VoicePitchModifier = 0.5f;
			mSimDescription.VoiceVariation = RandomUtil.GetRandomObjectFromList((VoiceVariationType[])System.Enum.GetValues(typeof(VoiceVariationType)));
			mSimDescription.TraitManager.RemoveElement(TraitNames.ImmuneToFire);
			
			mSimDescription.AssignSchool();
		}

		public void UpdateDollGuid(ObjectGuid newDollGuid)
		{
			mDollId = newDollGuid;
		}
		#endregion

		#region Static Membery Functions
		/// <summary>
		/// Collects instantiated Sims in a romantic relationship with the actor and of the opposite
		/// sex. Returns null rather than an empty list when none qualify, so callers must check for
		/// null.
		/// </summary>
		public static List<Sim> GetValidPartnersForCreatingOffspring(Sim actor)
		{
			SimDescription actorSimDescription = actor.SimDescription;
			List<Sim> sims = null;
			foreach (Relationship relationship in Relationship.GetRelationships(actorSimDescription)) {
				SimDescription otherSimDescription = relationship.GetOtherSimDescription(actorSimDescription);
				Sim otherSim = otherSimDescription.CreatedSim;
				if(otherSim != null) {
					if (relationship.AreRomantic() && actorSimDescription.IsFemale != otherSimDescription.IsFemale ) {
						if (sims == null) {
							sims = new List<Sim>();
						}
						sims.Add(otherSim);
					}
				}
			}
			return sims;
		}

		/// <summary>
		/// Scans every doll object in the world and returns the first one whose owner id equals the
		/// Sim's description id, or null.
		/// </summary>
		public static IImaginaryDoll GetDollForSim(Sim owner)
		{
			ulong machingSimDescId = owner.SimDescription.SimDescriptionId;
			foreach (IImaginaryDoll doll in Queries.GetObjects<IImaginaryDoll>()) {
				if (machingSimDescId == doll.GetOwnerSimDescriptionId()) {
					return doll;
				}
			}

			return null;
		}
		#endregion

		#region Relationship
		/// <summary>
		/// Requires both the description's IsImaginaryFriend flag and an OccultImaginaryFriend
		/// registered in the occult manager. A null Sim gives false with occult set to null.
		/// </summary>
		public static bool TryGetOccultFromSim(Sim sim, out OccultImaginaryFriend occult)
		{
			if (sim != null) {
				if (sim.SimDescription.IsImaginaryFriend) {
					occult = sim.OccultManager.GetOccultType(OccultTypes.ImaginaryFriend) as OccultImaginaryFriend;
					return (occult != null);
				}
			}

			occult = null;
			return false;
		}

		/// <summary>
		/// Checks both directions, so a non-real friend on either side of the pair limits the other
		/// Sim to itself or its owner.
		/// </summary>
		public static bool CanSimSocializeWithSim(Sim actor, Sim target)
		{
			OccultImaginaryFriend occ;
			if (OccultImaginaryFriend.TryGetOccultFromSim(actor, out occ)) {
				if (!occ.CanSocializeWith(target)) {
					return false;
				}
			}
			if (OccultImaginaryFriend.TryGetOccultFromSim(target, out occ)) {
				if (!occ.CanSocializeWith(actor)) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Romance is blocked whenever either Sim is in the special outfit. This includes every
		/// non-real friend, because IsWearingSpecialOutfit returns true for them.
		/// </summary>
		public static bool CanSimGetRomanticWithSim(Sim actor, Sim target)
		{
			OccultImaginaryFriend occ;
			if (OccultImaginaryFriend.TryGetOccultFromSim(actor, out occ)) {
				if (occ.IsWearingSpecialOutfit) {
					return false;
				}
			}
			if (OccultImaginaryFriend.TryGetOccultFromSim(target, out occ)) {
				if (occ.IsWearingSpecialOutfit) {
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// The actor's occult is looked up once, and each target is tested both ways. An empty
		/// collection returns true.
		/// </summary>
		public static bool CanSimSocializeWithListOfSims(Sim actor, ICollection<Sim> otherSims)
		{
			OccultImaginaryFriend occ;
			OccultImaginaryFriend.TryGetOccultFromSim(actor, out occ);

			foreach (Sim target in otherSims) {
				if (occ != null) {
					if (!occ.CanSocializeWith(target)) {
						return false;
					}
				}

				OccultImaginaryFriend occOther;
				if (OccultImaginaryFriend.TryGetOccultFromSim(target, out occOther)) {
					if (!occOther.CanSocializeWith(actor)) {
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Real friends are unrestricted. A non-real friend owned by id 42 accepts a null Sim,
		/// itself and the Sim whose description id is 42, and refuses everyone else.
		/// </summary>
		public bool CanSocializeWith(Sim otherSim)
		{
			if (IsReal) {
				return true;
			}
			
			if (otherSim == null) {
				return true;
			}
			
			SimDescription otherSimDes = otherSim.SimDescription;

			if (otherSimDes == mSimDescription) {
				return true;
			}

			if (otherSimDes.SimDescriptionId == mOwnerSimDescId) {
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// Order matters: allowed definitions and null objects pass before any Sim test, so
		/// marker-interface interactions work on any target, and a Sim target then falls back to
		/// the socializing rule.
		/// </summary>
		public bool CanInteractWith(IGameObject obj, InteractionDefinition def)
		{
			if (IsReal) {
				return true;
			}

			if (def is IImaginaryFriendAllowedInteractionDefinition) {
				return true;
			}

			if (obj == null) {
				return true;
			}

			if (obj == mSimDescription.CreatedSim) {
				return true;
			}

			// Allow social to owner.
			Sim otherSim = obj as Sim;
			if (otherSim != null) {
				if (CanSocializeWith(otherSim)) {
					return true;
				}
			}

			return false;
		}
		#endregion

		#region Milestone Buff
		
		public static void GrantMilestoneBuff(Sim sim, BuffNames buff, Origin origin, bool addAsPaused, bool isReal, bool onOwner)
		{
			OccultImaginaryFriend occult;
			if(!TryGetOccultFromSim(sim, out occult)) {
				return;
			}

			occult.GrantMilestoneBuff(buff, origin, addAsPaused, isReal, onOwner);
		}

		/// <summary>
		/// Grants each buff at most once per friend. isReal must match the friend's current state,
		/// and onOwner chooses the owner's Sim instead of the friend's. History is appended only
		/// when the add succeeds, so a failed add can be granted on a later call.
		/// </summary>
		private void GrantMilestoneBuff(BuffNames buff, Origin origin, bool addAsPaused, bool isReal, bool onOwner)
		{
			if (IsReal != isReal) {
				return;
			}

			if (mMilestoneBuffHistory == null) {
				return;
			}

			if (mMilestoneBuffHistory.Contains((ulong)buff)) {
				return;
			}

			Sim targetSim = null;
			if (onOwner) {
				if (mOwnerSimDescId == 0) {
					return;
				}

				SimDescription ownerSimDesc = SimDescription.Find(mOwnerSimDescId);
				if (ownerSimDesc == null) {
					return;
				}

				targetSim = ownerSimDesc.CreatedSim;
			} else {
				targetSim = mSimDescription.CreatedSim;
			}

			if (targetSim == null) {
				return;
			}

			bool added = addAsPaused ? targetSim.BuffManager.AddElementPaused(buff, origin) : targetSim.BuffManager.AddElement(buff, origin);
			if (added) {
				mMilestoneBuffHistory.Add((ulong)buff);
			}
		}
		#endregion Milestone Buff

		#region Checking for Crazy
		public static void StartReactionsIfNecessary(Sim actor, InteractionInstance ii)
		{
			OccultImaginaryFriend occult;
			if (!TryGetOccultFromSim(actor, out occult)) {
				return;
			}

			occult.StartReactionsIfNecessary(ii);
		}

		/// <summary>
		/// Entry point when a non-real friend starts an interaction. It skips transition
		/// interactions and an already running broadcaster, needs an instantiated owner, and then
		/// starts a broadcaster centred on the owner.
		/// </summary>
		private void StartReactionsIfNecessary(InteractionInstance ii)
		{
			if (IsReal) {
				return;
			}

			if (mOwnerIsCrazyBroadcaster != null) {
				return;
			}

			if (ii is IImaginaryFriendTransitionInteractionInstance) {
				return;
			}

			SimDescription ownerSimDesc = SimDescription.Find(mOwnerSimDescId);
 			if(ownerSimDesc == null) {
				return;
			}

			Sim ownerSim = ownerSimDesc.CreatedSim;
			if (ownerSim == null) {
				return;
			}

			// Interactions that update Fun grant the owner the Power of Imagination buff, subject
			// to the once-only history.
			if (ii.HasCommodityUpdate(CommodityKind.Fun)) {
				GrantMilestoneBuff(BuffNames.ImaginaryFriendPowerOfImagination, Origin.FromHavingImaginaryFriend, false, false, true);
			}

			mOwnerIsCrazyBroadcaster = new ReactionBroadcaster(ownerSim, kOwnerIsCrazyReactionBroadcasterParams, OnEnterOwnerIsCrazyBroadcaster);
	
			// Resets the cached owner check so the first onlooker triggers a fresh scan rather
			// than reusing an old answer.
			mIsInteractingWithOwner = false;

			mLastCheckedIsInteractingWithOwner.Ticks = 0;
		}
		
		public static void StopReactionsIfNecessary(Sim actor)
		{
			OccultImaginaryFriend occult;
			if (!TryGetOccultFromSim(actor, out occult)) {
				return;
			}

			occult.StopReactionsIfNecessary();
		}
		
		/// <summary>
		/// Prunes expired reactions even when no broadcaster exists, then disposes any broadcaster.
		/// With a cooldown of 60 at sim minute 200, entries stamped before minute 140 are dropped
		/// and one from minute 150 stays.
		/// </summary>
		private void StopReactionsIfNecessary()
		{
			if (mSimsReactedToCrazyOwner != null) {
				DateAndTime cooldownTime = SimClock.Subtract(SimClock.CurrentTime(), TimeUnit.Minutes, kOwnerIsCrazyReactionCooldown);

				// Keys are collected first because removing entries inside the foreach would
				// change the collection being enumerated.
				List<ulong> listToRemove = null;
				foreach(KeyValuePair<ulong,DateAndTime> keyValuePair in mSimsReactedToCrazyOwner) {
					if(keyValuePair.Value < cooldownTime) {
						if (listToRemove == null) {
							listToRemove = new List<ulong>();
						}
						listToRemove.Add(keyValuePair.Key);
					}
				}

				if (listToRemove != null) {
					foreach (ulong simDescId in listToRemove) {
						mSimsReactedToCrazyOwner.Remove(simDescId);
					}
				}
				
				if (mSimsReactedToCrazyOwner.Count == 0) {
					mSimsReactedToCrazyOwner = null;
				}
			}

			if (mOwnerIsCrazyBroadcaster == null) {
				return;
			}

			mOwnerIsCrazyBroadcaster.Dispose();
			mOwnerIsCrazyBroadcaster = null;
		}
		
		/// <summary>
		/// Called for each Sim entering the owner's broadcast range. The friend itself is ignored.
		/// </summary>
		private void OnEnterOwnerIsCrazyBroadcaster(Sim s, ReactionBroadcaster broadcaster)
		{
			if (mSimDescription == s.SimDescription) {
				return;
			}

			Sim broadcastingSim = broadcaster.BroadcastingObject as Sim;
			Sim imaginaryFriendSim = mSimDescription.CreatedSim;
			if (imaginaryFriendSim == null || broadcastingSim == null || broadcastingSim.HasBeenDestroyed) {
				// End the reaction - somehow we were instantiated when inactivated and turned real.
				broadcaster.EndBroadcast();
				mOwnerIsCrazyBroadcaster = null;
				return;
			}

			DateAndTime now = SimClock.CurrentTime();

			ulong simDescId = s.SimDescription.SimDescriptionId;

			if (mSimsReactedToCrazyOwner != null && mSimsReactedToCrazyOwner.ContainsKey(simDescId)) {
				return;
			}

			// Ticks 0 forces a scan. Otherwise the cached answer is reused until more than 5
			// minutes have passed: checked at minute 100, an onlooker at minute 104 reuses it and
			// one at minute 106 rescans.
			if (mLastCheckedIsInteractingWithOwner.Ticks == 0 || SimClock.Add(mLastCheckedIsInteractingWithOwner, TimeUnit.Minutes, 5f) < now) {
				mIsInteractingWithOwner = false;

				InteractionInstance interactionInstance = broadcastingSim.InteractionQueue.GetCurrentInteraction();
				if (interactionInstance != null) {
					GameObject gameObject = interactionInstance.Target as GameObject;
					if (gameObject != null) {
						// The owner counts as interacting with the friend when the owner's current
						// target is the friend, or is an object the friend is also using.
						if (gameObject == imaginaryFriendSim) {
							mIsInteractingWithOwner = true;
						} else {
							foreach (Sim otherSim in gameObject.ActorsUsingMe) {
								if (otherSim == imaginaryFriendSim) {
									mIsInteractingWithOwner = true;
									break;
								}
							}
						}
					}
				}

				mLastCheckedIsInteractingWithOwner = now;
			}

			if (!mIsInteractingWithOwner) {
				return;
			}

			// Sims already holding this conversation topic are treated as believers and never
			// react.
			if (s.SocialComponent.HasActiveTopic("BelievesInImaginaryFriend")) {
				// Already in conversation, don't react.
				return;
			}

			// Even odds between the generic awkward reaction and the imaginary-friend reaction.
			if(RandomUtil.CoinFlip()) { 
				s.PlayReaction(ReactionTypes.Awkward, broadcastingSim, ReactionSpeed.NowOrLater);
			} else {
				s.PlayReaction(ReactionTypes.ImaginaryFriendReact, broadcastingSim, ReactionSpeed.NowOrLater);
			}

			if (mSimsReactedToCrazyOwner == null) {
				mSimsReactedToCrazyOwner = new PairedListDictionary<ulong, DateAndTime>();
			}

			// Stamped after reacting, so this Sim is skipped until StopReactionsIfNecessary
			// expires the entry.
			mSimsReactedToCrazyOwner[simDescId] = now;
		}
		#endregion

		#region Occult Functions
		/// <summary>
		/// Binds the description and makes sure the hidden trait is present. With addOutfit it
		/// overlays the pattern uniform; otherwise an existing CAS special outfit is registered
		/// under sCASImFrOutfitName. A Sim already in the world is set up at once.
		/// </summary>
		public override void OnAddition(SimDescription simDes, bool addOutfit, bool isReward, bool fromRestore)
		{
			mSimDescription = simDes;

			if (!simDes.TraitManager.HasElement(TraitNames.ImaginaryFriendHiddenTrait)) {
				simDes.TraitManager.AddHiddenElement(TraitNames.ImaginaryFriendHiddenTrait);
			}

			if (addOutfit) {
				AddSpecialOutfit();
			} else {
				// Index 0 of SpecialDoNotAccess is taken as the outfit made in CAS.
				SimOutfit casOutfit = simDes.GetOutfit(OutfitCategories.SpecialDoNotAccess, 0);
				if (casOutfit != null) {
					simDes.AddSpecialOutfit(casOutfit, sCASImFrOutfitName);
				}
			}

			if (mSimDescription.CreatedSim != null) {
				SetupInstantiatedSim(mSimDescription.CreatedSim);
			}
		}

		/// <summary>
		/// Per-instantiation setup: conversation topic, antenna effect, HUD refresh, frozen motives
		/// for non-real friends, and an immediate visibility update so a hidden friend doesn't fade
		/// out visibly after appearing.
		/// </summary>
		public override void SetupInstantiatedSim(Sim owningSim)
		{
			base.SetupInstantiatedSim(owningSim);

			ActiveTopic.AddToSim(owningSim, "BelievesInImaginaryFriend");

			RefreshAntennaEffect();

			HudModel hudModel = Responder.Instance.HudModel as HudModel;
			if (hudModel != null) {
				hudModel.OnSimAppearanceChanged(owningSim.ObjectId);
			}

			FreezeMotives(owningSim);

			RefreshVisibility(true);
		}

		/// <summary>
		/// Each listener is added only if it is missing or no longer registered with EventTracker,
		/// so repeated calls don't stack duplicate handlers. Real friends get neither listener.
		/// </summary>
		public override void SetupSimHandlers()
		{
			base.SetupSimHandlers();
			if (!IsReal) {
				if (mOnSelectedSimChangedListener == null || !EventTracker.ContainsListener(mOnSelectedSimChangedListener)) {
					mOnSelectedSimChangedListener = EventTracker.AddListener(EventTypeId.kEventSimSelected, new ProcessEventDelegate(this.OnSelectedSimChanged));
				}
				if (mOnOwnerFallingAsleepListener == null || !EventTracker.ContainsListener(mOnOwnerFallingAsleepListener)) {
					mOnOwnerFallingAsleepListener = EventTracker.AddListener(EventTypeId.kSimFellAsleep, new ProcessEventDelegate(this.OnOwnerFallingAsleep));
				}
			}
		}

		/// <summary>
		/// Needs a live Sim to switch outfits. When the description isn't instantiated, a Sim is
		/// created off-screen on the active household's home lot and destroyed at the end.
		/// </summary>
		public override void OnRemoval(SimDescription simDes)
		{
			bool removeFromMemory = false;
			Sim createdSim = simDes.CreatedSim;
			if (createdSim == null) {
				createdSim = simDes.InstantiateOffScreen(Household.ActiveHousehold.LotHome);
				removeFromMemory = true;
			}

			simDes.TraitManager.RemoveElement(TraitNames.ImaginaryFriendHiddenTrait);

			simDes.RemoveSpecialOutfit(GetSpecialOutfitKey());

			createdSim.SwitchToOutfitWithoutSpin(OutfitCategories.Everyday);

			StopAntennaEffect();

			// A non-real friend can't remain doll-bound once the occult is gone. Without the
			// expansion it is queued for disposal on the next load; otherwise it is made real.
			if (!IsReal) {
				if (!GameUtils.IsInstalled(ProductVersion.EP4)) {
					if (sSimsToNukeOnLoad == null) {
						sSimsToNukeOnLoad = new List<SimDescription>();
					}
					sSimsToNukeOnLoad.Add(mSimDescription);
				} else {
					MakeReal();
				}
			}

			if (removeFromMemory) {
				createdSim.Destroy();
				createdSim = null;
			}
		}
		
		public override OccultTypes ClassOccultType {
			get {
				return OccultTypes.ImaginaryFriend;
			}
		}

		public override void UpdateSimOccultInfo(ref SimInfo.SimOccultInfo info)
		{
			info.OccultType = ClassOccultType;
			info.ShowGenderIcon = true;
		}

		public override void FixUpOccult(SimDescription simDescription)
		{
			mSimDescription = simDescription;
		}
		#endregion

		/// <summary>
		/// Only non-real friends lose Energy, Hygiene and Bladder. ResumeMotives re-enables the
		/// same three when MakeReal runs.
		/// </summary>
		public void FreezeMotives(Sim sim)
		{
			if (IsReal) {
				return;
			}

			Motives motives = sim.Motives;

			motives.DisableMotive(CommodityKind.Energy);
			motives.DisableMotive(CommodityKind.Hygiene);
			motives.DisableMotive(CommodityKind.Bladder);
		}
		
		private void ResumeMotives(Sim sim)
		{
			Motives motives = sim.Motives;

			motives.EnableMotive(CommodityKind.Energy);
			motives.EnableMotive(CommodityKind.Hygiene);
			motives.EnableMotive(CommodityKind.Bladder);
		}

		#region Misc

		/// <summary>
		/// Releases the per-Sim resources: reaction broadcaster, both event listeners and the
		/// antenna effect.
		/// </summary>
		public void OnSimDispose()
		{
			StopReactionsIfNecessary();
			RemoveListeners();
			StopAntennaEffect();
		}

		private void RemoveListeners()
		{
			EventTracker.RemoveListener(mOnSelectedSimChangedListener);
			mOnSelectedSimChangedListener = null;

			EventTracker.RemoveListener(mOnOwnerFallingAsleepListener);
			mOnOwnerFallingAsleepListener = null;
		}
		/// <summary>
		/// Disposes every queued description and clears the static list, including when nothing was
		/// queued.
		/// </summary>
		public static void PostLoadFixUp()
		{
			if (sSimsToNukeOnLoad != null) {
				foreach(SimDescription simDesc in sSimsToNukeOnLoad) {
					simDesc.Dispose();
				}
			}

			sSimsToNukeOnLoad = null;
		}
		
		/// <summary>
		/// The effect is shown only while the friend is instantiated and in the special outfit; in
		/// every other case it is stopped.
		/// </summary>
		public void RefreshAntennaEffect()
		{
			Sim specialOutfitSim = mSimDescription.CreatedSim;
			if (specialOutfitSim != null && IsWearingSpecialOutfit) {
				StartAntennaEffect(specialOutfitSim);
			} else {
				StopAntennaEffect();
			}
		}

		/// <summary>
		/// An age change stops the current effect, so the next block builds the child or adult
		/// variant. An effect already running for the same age is left alone.
		/// </summary>
		private void StartAntennaEffect(Sim imaginaryFriend)
		{
			CASAgeGenderFlags age = mSimDescription.Age;
			if(mAntennaVfxAge != age) {
				mAntennaVfxAge = age;
				StopAntennaEffect();
			}

			if (mAntennaVfx == null) {
				mAntennaVfx = VisualEffect.Create(mSimDescription.Child ? "ep4ImaginaryFriendGlowHeadChild" : "ep4ImaginaryFriendGlowHead");
				mAntennaVfx.ParentTo(imaginaryFriend, Sim.FXJoints.HatGrip);
				mAntennaVfx.Start(VisualEffect.TransitionType.SoftTransition);
			}
		}

		private void StopAntennaEffect()
		{
			if (mAntennaVfx != null) {
				mAntennaVfx.Stop(VisualEffect.TransitionType.SoftTransition);
				mAntennaVfx.Dispose();
				mAntennaVfx = null;
			}
		}

		/// <summary>
		/// When the friend is now in the special outfit, both singed buffs are removed. The antenna
		/// and HUD portrait are refreshed either way.
		/// </summary>
		public void PostOutfitSwap(Sim actor)
		{
			if(IsWearingSpecialOutfit) {
				actor.BuffManager.RemoveElement(BuffNames.Singed);
				actor.BuffManager.RemoveElement(BuffNames.SingedElectricity);
			}

			RefreshAntennaEffect();

			HudModel hudModel = Responder.Instance.HudModel as HudModel;
			if (hudModel != null) {
				hudModel.OnSimAppearanceChanged(actor.ObjectId);
			}
		}

		public static SimOutfit CreateImaginaryFriendUniform(CASAgeGenderFlags ageFlags, ImaginaryFriendPattern pattern, out string uniformName)
		{
			// Load outfit, hue shifting isn't needed as all logos are red, black and white.
			uniformName = CreateUniformName(ageFlags, pattern);
			return CreateUniform(uniformName, ageFlags, ProductVersion.EP4, CASSkinTones.kNone, 0f);
		}

		/// <summary>
		/// Maps the age to one letter, with YoungAdult sharing "a" with Adult. Teen with Dots1
		/// gives "tuBodyEP4ImFriend_Dots1". Ages outside these five return an empty string, which
		/// GetSpecialOutfitKey turns into key 0.
		/// </summary>
		private static string CreateUniformName(CASAgeGenderFlags ageFlags, ImaginaryFriendPattern pattern)
		{
			string ageName = string.Empty;
			switch (ageFlags) {
				case CASAgeGenderFlags.Child:
					ageName = "c";
					break;
				case CASAgeGenderFlags.Teen:
					ageName = "t";
					break;
				case CASAgeGenderFlags.YoungAdult:
				case CASAgeGenderFlags.Adult:
					ageName = "a";
					break;
				case CASAgeGenderFlags.Elder:
					ageName = "e";
					break;
				default:
					return ageName;
			}
			string uniformName = ageName + "uBodyEP4ImFriend_" + pattern.ToString();
			return uniformName;
		}

		/// <summary>
		/// Unlike CreateUniformName, unknown ages fall back to "a". It builds the uniform for every
		/// pattern and collects distinct full-body parts, or hair parts when isHead is true.
		/// </summary>
		public static ArrayList GetOccltOutfitParts(bool isHead, CASAgeGenderFlags ageFlags, CASAgeGenderFlags genderFlags)
		{
			ArrayList parts = new ArrayList();
			string ageName = string.Empty;
			switch (ageFlags) {
				case CASAgeGenderFlags.Child:
					ageName = "c";
					break;
				case CASAgeGenderFlags.Teen:
					ageName = "t";
					break;
				case CASAgeGenderFlags.YoungAdult:
				case CASAgeGenderFlags.Adult:
					ageName = "a";
					break;
				case CASAgeGenderFlags.Elder:
					ageName = "e";
					break;
				default:
					ageName = "a";
					break;
			}

			foreach (ImaginaryFriendPattern pattern in System.Enum.GetValues(typeof(ImaginaryFriendPattern))) {
				string uniformName = ageName + "uBodyEP4ImFriend_" + pattern.ToString();

				SimOutfit outfit = CreateUniform(uniformName, ageFlags, ProductVersion.EP4, CASSkinTones.kNone, 0f);
				foreach (CASPart part in outfit.Parts) {
					if (!isHead && part.BodyType == BodyTypes.FullBody) {
						if (!parts.Contains(part)) {
							parts.Add(part);
						}
					}
					if (isHead && part.BodyType == BodyTypes.Hair) {
						if (!parts.Contains(part)) {
							parts.Add(part);
						}
					}
				}
			}

			return parts;
		}
		
		/// <summary>
		/// Stays registered; every selection change re-evaluates visibility with a normal fade.
		/// </summary>
		private ListenerAction OnSelectedSimChanged(Event e)
		{
			RefreshVisibility(false);
			return ListenerAction.Keep;
		}

		/// <summary>
		/// A non-real friend is visible when the selected Sim is its owner or itself, or when the
		/// owner is dying; otherwise it is faded out. Returns false, with nothing changed, when
		/// there is no description or instantiated Sim.
		/// </summary>
		public bool RefreshVisibility(bool immediate)
		{
			if (mSimDescription == null) {
				return false;
			}

			Sim imFr = mSimDescription.CreatedSim;
			if(imFr == null) { 
				return false;
			}

			bool visible = false;
			if (IsReal) {
				visible = true;
			} else {
				Sim currentSim = PlumbBob.SelectedActor;
				SimDescription currentSimDesc = currentSim == null ? null : currentSim.SimDescription;

				if (currentSimDesc != null && (currentSimDesc.SimDescriptionId == mOwnerSimDescId || currentSim == imFr)) {
					visible = true;
				} else {
					SimDescription ownerSimDesc = SimDescription.Find(mOwnerSimDescId);
					Sim ownerSim = ownerSimDesc == null ? null : ownerSimDesc.CreatedSim;
					if (ownerSim != null && ownerSim.IsDying()) {
						visible = true;
					}
				}
			}
			
			// immediate true uses a zero fade time, so SetupInstantiatedSim shows or hides the
			// friend at once.
			float fadeTime = immediate ? 0f : GameObject.kGlobalObjectFadeTime;
			if(visible) { 
				imFr.FadeIn(false, fadeTime);
			} else { 
				imFr.FadeOut(false, false, fadeTime);
			}

			// Sound is muted exactly when the friend is hidden, so an invisible friend can't be
			// heard.
			Audio.MuteAllSounds(imFr.ObjectId, !visible);

			return visible;
		}

		/// <summary>
		/// The flag is set before RemoveListeners and RefreshVisibility so the fade resolves to
		/// visible. The owner id is still used for topic removal and aging before it is cleared to
		/// 0. Returns false, changing nothing, when the friend isn't instantiated.
		/// </summary>
		private bool MakeReal()
		{
			Sim imFr = mSimDescription.CreatedSim;
			if (imFr == null) {
				return false;
			}

			mIsReal = true;

			RemoveListeners();

			RefreshVisibility(false);

			ResumeMotives(imFr);

			// The doll is found through its simulator proxy and removed from the friend's own
			// inventory before being destroyed.
			IScriptProxy proxy = Simulator.GetProxy(mDollId);
			if (proxy != null) {
				IImaginaryDoll imFrDoll = proxy.Target as IImaginaryDoll;
				if (imFrDoll != null) {
					imFr.Inventory.RemoveByForce(imFrDoll);
					imFrDoll.Destroy();
					imFrDoll = null;
				}
			}

			mSimDescription.Contactable = true;
			mSimDescription.AgingEnabled = true;

			SimDescription ownerSimDescription = SimDescription.Find(mOwnerSimDescId);
			if (ownerSimDescription != null) {
				ActiveTopic.RemoveTopicFromSim(ownerSimDescription.CreatedSim, "HasImaginaryFriend");
				// Copies the owner's progress through the current age, so the new real Sim ages in
				// step with the owner.
				mSimDescription.AgingYearsSinceLastAgeTransition = ownerSimDescription.AgingYearsSinceLastAgeTransition;
			}

			mDollId = ObjectGuid.InvalidObjectGuid;
			mOwnerSimDescId = 0;

			mSimDescription.VoicePitchModifier = 0.5f;
			mSimDescription.VoiceVariation = RandomUtil.GetRandomObjectFromList((VoiceVariationType[])System.Enum.GetValues(typeof(VoiceVariationType)));
			mSimDescription.TraitManager.RemoveElement(TraitNames.ImmuneToFire);

			mSimDescription.AssignSchool();

			return true;
		}

		/// <summary>
		/// Moves the friend into the active household. It then adds the friend's pattern outfits
		/// for both genders and all five ages to the household wardrobe, 10 keys in total.
		/// </summary>
		private void AddToActiveHousehold(Sim imFr)
		{
			Household active = Household.ActiveHousehold;
			imFr.Household.RemoveSim(imFr);
			active.AddSim(imFr);

			CASAgeGenderFlags[] ageFlags = new CASAgeGenderFlags[] { 
				CASAgeGenderFlags.Child, 
				CASAgeGenderFlags.Teen, 
				CASAgeGenderFlags.YoungAdult, 
				CASAgeGenderFlags.Adult, 
				CASAgeGenderFlags.Elder 
			};

			foreach (CASAgeGenderFlags age in ageFlags) {
				string maleOutfitName = CreateOutfitOverlayName(age, CASAgeGenderFlags.Male, mPattern);
				ResourceKey maleOutfitKey = ResourceKey.CreateOutfitKeyFromProductVersion(maleOutfitName, ProductVersion.EP4);
				active.AddOutfitToWardrobe(maleOutfitKey);

				string femaleOutfitName = CreateOutfitOverlayName(age, CASAgeGenderFlags.Female, mPattern);
				ResourceKey femaleOutfitKey = ResourceKey.CreateOutfitKeyFromProductVersion(femaleOutfitName, ProductVersion.EP4);
				active.AddOutfitToWardrobe(femaleOutfitKey);
			}
		}

		/// <summary>
		/// Replaces the Everyday outfit, picks a random colour set for the pattern, or a
		/// default-constructed set when no spreadsheet row matched. It then rebuilds every outfit
		/// outside SpecialDoNotAccess with those colours and the Everyday hat preset.
		/// </summary>
		private void RebuildAppearance()
		{
			SetRealEverydayOutfit();

			HairColorSet hairColors;
			List<HairColorSet> listForPattern;
			if(sPatternHairColorMap != null && sPatternHairColorMap.TryGetValue(mPattern, out listForPattern)) { 	
				hairColors = RandomUtil.GetRandomObjectFromList(listForPattern);
			} else {
				hairColors = new HairColorSet();
			}

			#region Set hair colors
			// Four genetic colours in base, highlight, root and tip order, matching HairColorSet
			// indices 0 to 3.
			GeneticColor[] newHairColors = new GeneticColor[]{ 
				new GeneticColor(), new GeneticColor(), new GeneticColor(), new GeneticColor()
			};

			newHairColors[0].Genetic = hairColors.Base;
			newHairColors[1].Genetic = hairColors.Highlight;
			newHairColors[2].Genetic = hairColors.Root;
			newHairColors[3].Genetic = hairColors.Tip;

			foreach (GeneticColor geneticColor in newHairColors) {
				// Dye colour mirrors the base colour but is switched off, so the genetic colour
				// shows.
				geneticColor.DyeColor = geneticColor.BaseColor;
				geneticColor.UseDye = false;
			}

			mSimDescription.HairColors = newHairColors;
			#endregion


			#region Set eyebrow color
			mSimDescription.EyebrowColor.ActiveColor = hairColors.Eyebrow;
			mSimDescription.EyebrowColor.DyeColor = hairColors.Eyebrow;
			mSimDescription.EyebrowColor.UseDye = false;
			#endregion
	
			#region Restyle outfits and hats
			OutfitCategoryMap outfits = mSimDescription.Outfits;
			string presetString = string.Empty; // The preset applied to the hat.
			
			// The placeholder part is used only when a preset string was found, and finding the
			// preset also assigns the real hat part.
			CASPart hatPart = new CASPart();

			SimOutfit simOutfit = mSimDescription.GetOutfit(OutfitCategories.Everyday, 0);
			if (simOutfit != null) {
				CASPart[] array = simOutfit.Parts;
				foreach (CASPart currentPart in array) {
					if (currentPart.BodyType == BodyTypes.HairAccessory) {
						hatPart = currentPart;
						presetString = simOutfit.GetPartPreset(currentPart.Key);
						break;
					}
				}
			}

			foreach (OutfitCategories outfitCategory in outfits.Keys) {
				if (outfitCategory == OutfitCategories.SpecialDoNotAccess) {
					continue;
				}
				ArrayList arrayList = outfits[outfitCategory] as ArrayList;
				if (arrayList == null) {
					break;
				}
				for (int i = 0; i < arrayList.Count; i++) {
					SimBuilder simBuilder = new SimBuilder();
					simBuilder.UseCompression = true;
					simBuilder.Age = mSimDescription.Age;
					SimOutfit origOutfit = arrayList[i] as SimOutfit;

					OutfitUtils.SetOutfit(simBuilder, origOutfit, mSimDescription);
					OutfitUtils.SetAutomaticModifiers(simBuilder);

					OutfitUtils.InjectHairColor(simBuilder, new Color[]{ hairColors.Base, hairColors.Highlight, hairColors.Root, hairColors.Tip }, BodyTypes.Hair);
					OutfitUtils.InjectEyeBrowHairColor(simBuilder, hairColors.Eyebrow);
					if (!string.IsNullOrEmpty(presetString)) {
						OutfitUtils.ApplyPresetStringToPart(simBuilder, hatPart, presetString);
					}

					// The cache name includes age, elapsed ticks and category so each rebuilt
					// outfit gets its own key.
					ResourceKey resourceKey = simBuilder.CacheOutfit(string.Format("MakeCategoryOutfitUsingEveryday_{0}_{1}_{2}", simBuilder.Age, Simulator.TicksElapsed(), outfitCategory));
					SimOutfit simOutfit2;
					// The outfit at index i is replaced only when generation succeeds; otherwise
					// the original stays in place.
					if (OutfitUtils.TryGenerateSimOutfit(resourceKey, out simOutfit2)) {
						mSimDescription.RemoveOutfit(outfitCategory, i, true);
						mSimDescription.AddOutfit(simOutfit2, outfitCategory, i);
					}
					simBuilder.Dispose();
				}
			}
			#endregion
		}

		/// <summary>
		/// Existing Everyday outfits are kept when the overlay outfit can't be built or is invalid.
		/// </summary>
		private void SetRealEverydayOutfit()
		{
			string everydayOutfit = CreateOutfitOverlayName(mSimDescription.Age, mSimDescription.Gender, mPattern);
			ResourceKey everydayOutfitKey = ResourceKey.CreateOutfitKeyFromProductVersion(everydayOutfit, ProductVersion.EP4);
			SimOutfit outfit = OutfitUtils.CreateOutfitForSim(mSimDescription, everydayOutfitKey, OutfitCategories.Everyday, OutfitCategories.Everyday, false);

			if (outfit == null || !outfit.IsValid) {
				return;
			}
			mSimDescription.RemoveOutfits(OutfitCategories.Everyday, true);
			mSimDescription.AddOutfit(outfit, OutfitCategories.Everyday);
		}

		/// <summary>
		/// A female elder with Dots1 gives "efBodyEP4ImFriendReal_Dots1". Any gender value other
		/// than Female gives "m". Unknown ages return an empty string.
		/// </summary>
		private static string CreateOutfitOverlayName(CASAgeGenderFlags ageFlags, CASAgeGenderFlags genderFlags, ImaginaryFriendPattern pattern)
		{
			string ageName = string.Empty;
			switch (ageFlags) {
				case CASAgeGenderFlags.Child:
					ageName = "c";
					break;
				case CASAgeGenderFlags.Teen:
					ageName = "t";
					break;
				case CASAgeGenderFlags.YoungAdult:
				case CASAgeGenderFlags.Adult:
					ageName = "a";
					break;
				case CASAgeGenderFlags.Elder:
					ageName = "e";
					break;
				default:
					return ageName;
			}

			string genderName = genderFlags == CASAgeGenderFlags.Female ? "f" : "m";

			string outfitName = ageName + genderName + "BodyEP4ImFriendReal_" + pattern.ToString();
			return outfitName;
		}

		/// <summary>
		/// Each time the owner falls asleep, the friend queues a return to doll form next to the
		/// owner. Other Sims falling asleep are ignored, and the listener always stays registered.
		/// </summary>
		private ListenerAction OnOwnerFallingAsleep(Event e)
		{
			Sim sleepingSim = e.Actor as Sim;
			if (sleepingSim == null || sleepingSim.SimDescription.SimDescriptionId != mOwnerSimDescId) {
				return ListenerAction.Keep;
			}

			TurnBackIntoDoll(Destination.Owner);

			return ListenerAction.Keep;
		}
		
		public bool TurnBackIntoDoll(Destination destination)
		{
			return TurnBackIntoDoll(destination, false);
		}

		/// <summary>
		/// Target choice: the owner's Sim, a bed on the owner's home lot listing the owner as an
		/// owner, or nothing. Any missing step falls back to the friend itself. The queue is then
		/// cleared and TurnIntoDoll is pushed next at critical priority, using the neglect variant
		/// when dueToNeglect is set.
		/// </summary>
		public bool TurnBackIntoDoll(Destination destination, bool dueToNeglect)
		{
			Sim imFr = mSimDescription.CreatedSim;
			if (imFr == null) {
				return false;
			}

			IGameObject targetObject = null;

			switch (destination) {
				case Destination.Owner: {
						SimDescription ownerSimDesc = SimDescription.Find(mOwnerSimDescId);
						if (ownerSimDesc != null) {
							targetObject = ownerSimDesc.CreatedSim;
						}
						break;
					}
				case Destination.BedOfOwner: {
						SimDescription ownerSimDesc = SimDescription.Find(mOwnerSimDescId);
						if (ownerSimDesc != null) {
							Sim ownerSim = ownerSimDesc.CreatedSim;
							if (ownerSim != null) {
								Lot lotHome = ownerSim.LotHome;
								if (lotHome != null) {
									foreach (IBed bed in lotHome.GetObjects<IBed>()) {
										if (bed.BedOwners().Contains(ownerSim)) {
											targetObject = bed;
											break;
										}
									}
								}
							}
						}
						break;
					}
				case Destination.None:
					break;
			} // switch

			if (targetObject == null) {
				targetObject = imFr;
			}

			imFr.InteractionQueue.CancelAllInteractions();

			InteractionInstance turnToDollInteractionInstance;
			if (dueToNeglect) {
				turnToDollInteractionInstance = TurnIntoDoll.LeftAloneSingleton.CreateInstance(targetObject, imFr, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), false, true);
			} else {
				turnToDollInteractionInstance = TurnIntoDoll.Singleton.CreateInstance(targetObject, imFr, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), false, true);
			}
			return imFr.InteractionQueue.AddNext(turnToDollInteractionInstance);
		}

		/// <summary>
		/// Returns the doll only when it exists and sits in the friend's inventory. Otherwise it
		/// returns null before notifying or moving anything.
		/// </summary>
		private IImaginaryDoll RetrieveDoll(bool ownerWantsToBeLeftAlone)
		{
			Sim imFr = mSimDescription.CreatedSim;
			if (imFr == null) {
				return null;
			}

			IScriptProxy proxy = Simulator.GetProxy(mDollId);
			
			IImaginaryDoll doll = proxy == null ? null : proxy.Target as IImaginaryDoll;
			if (doll == null) {
				return null;
			}

			Inventory inventory = imFr.Inventory;
			if (inventory == null || !inventory.Contains(doll)) {
				return null;
			}

			if (ownerWantsToBeLeftAlone) {
				doll.OnOwnerIsNeglecting();
			}

			inventory.RemoveByForce(doll); // First remove it, otherwise we end up putting a raw object into the world that we later try and restore.

			return doll;
		}

		
		/// <summary>
		/// Two phases separated by yields. First every doll is reset and Simulator.Sleep(0) lets
		/// the resets run. Then each doll outside its owner's inventory is moved into it, and any
		/// live-form Sim of that doll is destroyed.
		/// </summary>
		public static void ForceHouseholdImaginaryFriendsBackToInventory(Household household)
		{
			List<DollMoveDatum> dollData = FindAllDollsForHousehold(household);
			if(dollData == null) { 
				return;
			}

			foreach (DollMoveDatum datum in dollData) {
				datum.Doll.SetObjectToReset();
			}

			Simulator.Sleep(0);

			foreach (DollMoveDatum datum in dollData) {
				Inventory ownerInventory = datum.Owner.Inventory;
				Inventory dollsInventory = datum.Doll.ItemComp.InventoryParent;
				if (dollsInventory != ownerInventory) {
					if (dollsInventory != null) {
						dollsInventory.RemoveByForce(datum.Doll);
					}
	

					ownerInventory.ForceAdd(datum.Doll);
				} 

				Sim dollLiveform = datum.Doll.GetLiveFormSim();
				if (dollLiveform != null) {
					dollLiveform.Destroy();
					dollLiveform = null;
				}
			}

			dollData = null;

			Simulator.Sleep(0);
		}

		private class DollMoveDatum
		{
			public Sim Owner;
			public IImaginaryDoll Doll;
		}

		/// <summary>
		/// Returns null rather than an empty list when no Sim in the household owns a doll.
		/// </summary>
		private static List<DollMoveDatum> FindAllDollsForHousehold(Household household)
		{
			List<DollMoveDatum> dollData = new List<DollMoveDatum>();

			foreach (Sim sim in household.Sims) {
				IImaginaryDoll doll = GetDollForSim(sim);
				if (doll != null) {
					DollMoveDatum datum = new DollMoveDatum();
					datum.Owner = sim;
					datum.Doll = doll;
					dollData.Add(datum);
				}
			}

			if (dollData.Count == 0) {
				return null;
			}

			return dollData;
		}

		public static void DeliverDollToHousehold(List<Sim> newborns)
		{
			DeliverDollToHousehold(newborns, false);
		}

		/// <summary>
		/// A single roll decides for the whole birth; when it passes, each newborn is given a doll
		/// in turn. first and count tell TryDeliverToSim where this doll falls in the batch. A
		/// failed placement destroys only that doll, while a failed creation stops delivery for the
		/// remaining newborns.
		/// </summary>
		public static void DeliverDollToHousehold(List<Sim> newborns, bool addToInventory)
		{
			if (!GameUtils.IsInstalled(ProductVersion.EP4) || !RandomUtil.RandomChance01(kChanceToGetImaginaryDollsOnChildBirth)) {
				return;
			}

			bool first = true;
			int count = newborns.Count;
			foreach (Sim newborn in newborns) {
				IImaginaryDoll doll = GlobalFunctions.CreateObjectOutOfWorld("imaginaryFriendDoll", ProductVersion.EP4) as IImaginaryDoll;
				if (doll == null) {
					return;
				}

				doll.SetOpacity(1f, 0f);

				if (addToInventory) {
					doll.SetOwner(newborn.SimDescription);
					if (!newborn.Inventory.TryToAdd(doll)) {
						doll.Destroy();
					}
				} else {
					if (!doll.TryDeliverToSim(newborn.SimDescription, first, count)) {
						doll.Destroy();
					}
				}

				first = false;
			}
		}
		
		/// <summary>
		/// True while any active-household Sim is running OfferToTurnReal. False with no active
		/// household or no Sims.
		/// </summary>
		public static bool AnImaginaryFriendIsTurningReal()
		{
			Household household = Household.ActiveHousehold;
			List<Sim> sims = (household == null) ? null : household.Sims;
			if (sims == null || sims.Count == 0) {
				return false;
			}

			foreach (Sim sim in sims) {
				if (sim.InteractionQueue.RunningInteraction is OfferToTurnReal) {
					return true;
				}
			}

			return false;
		}
		#endregion

		#region Hair Colors

		/// <summary>
		/// Five colours: indices 0 to 3 for hair and 4 for eyebrows, in the same order as the
		/// spreadsheet columns.
		/// </summary>
		[PersistableAttribute(false)]
		private class HairColorSet
		{
			public Color[] mColors = new Color[5];
			public Color Base { get { return mColors[0]; } }
			public Color Highlight { get { return mColors[1]; } }
			public Color Root { get { return mColors[2]; } }
			public Color Tip { get { return mColors[3]; } }
			public Color Eyebrow { get { return mColors[4]; } }
		}

		private static PairedListDictionary<ImaginaryFriendPattern, List<HairColorSet>> sPatternHairColorMap = null;

		/// <summary>
		/// Rows whose Pattern fails to parse are skipped. Each channel is read as an int,
		/// defaulting to 0, and clamped to 0..255, so Base_R 300 becomes 255 and -4 becomes 0. Rows
		/// for the same pattern accumulate so RebuildAppearance can choose among them.
		/// </summary>
		public static void ParseImaginaryFriendSpreadsheet()
		{
			string[] listColumns = new string[]{ kColumnBase, kColumnHighlight, kColumnRoot, kColumnTip, kColumnEyebrow };

			XmlDbData xdbd = XmlDbData.ReadData(kImaginaryFriendSpreadsheetName);
			if (xdbd == null || xdbd.Tables == null) {
				return;
			}

			XmlDbTable table;
			if(!xdbd.Tables.TryGetValue(kTabNameHairColor, out table)) {
				return;
			}

			foreach (XmlDbRow row in table.Rows) {
				ImaginaryFriendPattern pattern;
				if (row.TryGetEnum<ImaginaryFriendPattern>(kColumnPattern, out pattern, ImaginaryFriendPattern.Dots1)) {
					HairColorSet newHairColor = new HairColorSet();

					for (int i = 0; i < listColumns.Length; ++i) {
						string col = listColumns[i];
						newHairColor.mColors[i].Red = (byte)MathUtils.Clamp(row.GetInt(col+kRedPostfix, 0), 0, 255);
						newHairColor.mColors[i].Green = (byte)MathUtils.Clamp(row.GetInt(col + kGreenPostfix, 0), 0, 255);
						newHairColor.mColors[i].Blue = (byte)MathUtils.Clamp(row.GetInt(col + kBluePostfix, 0), 0, 255);
					}

					if (sPatternHairColorMap == null) {
						sPatternHairColorMap = new PairedListDictionary<ImaginaryFriendPattern, List<HairColorSet>>();
					}
					List<HairColorSet> listForPattern;
					if (!sPatternHairColorMap.TryGetValue(pattern, out listForPattern)) {
						listForPattern = new List<HairColorSet>();
						sPatternHairColorMap[pattern] = listForPattern;
					}
					listForPattern.Add(newHairColor);

				}
			}


		}
		#endregion

		#region Interaction helpers
		/// <summary>
		/// Called during a non-real friend's interaction with a non-Sim object. Once the owner has
		/// appeared in that object's use list, the friend is cancelled if it is still using the
		/// object while the owner is in neither the use list nor the reference lists.
		/// </summary>
		public static void InteractionUpdateLoop(InteractionInstance interactionInstance)
		{
			Sim actor = interactionInstance.InstanceActor;
			if (actor.HasExitReason(ExitReason.Default)) {
				return;
			}

			OccultImaginaryFriend occult;
			if (!TryGetOccultFromSim(actor, out occult)) { 
				return;
			}

			if(occult.IsReal) { 
				return;
			}

			GameObject gameObject = interactionInstance.Target as GameObject;
			if (gameObject == null || gameObject is Sim) {
				return;
			}

			// Test that the owner is using it somehow.
			bool isOwnerInUseList = false;
			bool isActorInUseList = false;
			bool isOwnerInRefList = false;
			foreach (Sim otherSim in gameObject.ActorsUsingMe) {
				if (otherSim == actor) {
					isActorInUseList = true;
				} else if (otherSim.SimDescription.SimDescriptionId == occult.OwnerSimDescriptionId) {
					isOwnerInUseList = true;
					isOwnerInRefList = true;
				}

				if (isActorInUseList && isOwnerInUseList) {
					break;
				}
			}

			// The reference and routing reference lists are scanned only when the use list didn't
			// already set both flags.
			if (!isActorInUseList || !isOwnerInUseList) {
				List<Sim> otherSims = new List<Sim>(gameObject.ReferenceList);
				if (gameObject.RoutingReferenceList != null) {
					otherSims.AddRange(gameObject.RoutingReferenceList);
				}

				foreach (Sim otherSim in otherSims) {
					if (otherSim == actor) {
						isActorInUseList = true;
					} else if (otherSim.SimDescription.SimDescriptionId == occult.OwnerSimDescriptionId) {
						isOwnerInRefList = true;
					}

					if (isActorInUseList && isOwnerInRefList) {
						break;
					}
				}
			}

			// A new target resets tracking, so owner presence on an earlier object doesn't carry
			// over.
			if (occult.mTrackedInteractionObjectId != gameObject.ObjectId) {
				occult.mTrackedInteractionObjectId = gameObject.ObjectId;
				occult.mTrackedInteractionObjectHadOwnerInUseList = false;
			}

			if(!occult.mTrackedInteractionObjectHadOwnerInUseList) {
				if (isOwnerInUseList) {
					occult.mTrackedInteractionObjectHadOwnerInUseList = true;
				}
			} else {
				if (isActorInUseList && !isOwnerInRefList) {
					actor.AddExitReason(ExitReason.CanceledByScript);

					Sim owner = SimDescription.Find(occult.OwnerSimDescriptionId).CreatedSim;
					return;
				}
			}
		}

		#endregion
		#region Interactions

		/// <summary>
		/// Replaces the friend's live Sim with its doll. It routes near the target if needed, plays
		/// an animation that swaps opacity midway, places the doll, then destroys the Sim unless
		/// the doll's turn-live interaction continues instead.
		/// </summary>
		public class TurnIntoDoll : Interaction<Sim, IGameObject>, IImaginaryFriendTransitionInteractionInstance
		{
			[Autonomy.DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, IGameObject, TurnIntoDoll>, IImaginaryFriendAllowedInteractionDefinition
			{
				/// <summary>
				/// True for LeftAloneSingleton. It is passed to RetrieveDoll so the doll is told
				/// its owner is neglecting it.
				/// </summary>
				public bool OwnerWantsToBeLeftAlone = false;
				
				private Definition() { }
				public Definition(bool ownerWantsToBeLeftAlone) { 
					OwnerWantsToBeLeftAlone = ownerWantsToBeLeftAlone;
				}

				protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction)
				{
					return LocalizeString("TurnIntoDoll");
				}

				protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return a.SimDescription.IsImaginaryFriend;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition(false);
			public static readonly InteractionDefinition LeftAloneSingleton = new Definition(true);

			private IImaginaryDoll mDoll;

			/// <summary>
			/// When set, the friend stands up and pushes the doll's turn-live interaction as a
			/// continuation instead of being destroyed.
			/// </summary>
			public bool TurnLiveAgain = false;

			protected override bool Run()
			{
				OccultImaginaryFriend occ;
				if (!OccultImaginaryFriend.TryGetOccultFromSim(Actor, out occ)) {
					return false;
				}

				// Jump to target if needed.
				if (Target != Actor) {
					Vector3 position = Target.Position;
					Route r = Actor.CreateRoute();
					RouteDestinations.RadialRangeDestination radialRange = new RouteDestinations.RadialRangeDestination();

					// Destination anywhere from 0 to 5 metres around the target, limited to the
					// target's room.
					radialRange.mCenterPoint = position;
					radialRange.mfMinRadius = 0;
					radialRange.mfMaxRadius = 5;
					radialRange.ScoreFunctionWeights[2] = 1;
					r.AddDestination(radialRange);

					r.SetValidRooms(Target.LotCurrent.LotId, new int[] { Target.RoomId });

					RoutePlanResult planResult = r.Plan();
					if (planResult.Succeeded()) {
						Actor.DoRoute(r);

						Vector3 actorPosition = Actor.Position;
						// Faces away from the target: the look-at point is the actor position
						// pushed further along the target-to-actor direction. With the target at
						// (0,0,0) and the actor at (2,0,0), the friend faces (4,0,0).
						Vector3 directionVector = actorPosition - position;
						Vector3 lookAtVector = actorPosition + directionVector;
						Actor.RouteTurnToFace(lookAtVector);
					}
				}

				// An exit reason here ends the interaction successfully before the doll is
				// touched.
				if (Actor.HasExitReason()) {
					return true;
				}

				Definition d = this.InteractionDefinition as Definition;

				occ.StopReactionsIfNecessary();
				mDoll = occ.RetrieveDoll(d.OwnerWantsToBeLeftAlone);
				if (mDoll != null) {
					// The doll is placed at the friend's position and facing, fully transparent
					// until SwapVisibility shows it.
					mDoll.AddToWorld();
					mDoll.SetPosition(Actor.Position);
					mDoll.SetForward(Actor.ForwardVector);
					mDoll.SetOpacity(0f, 0f);

					StandardEntry();
					BeginCommodityUpdates();
					
					EnterStateMachine("imaginaryFriendTransitions", "Enter", "x");
					SetActor("toy", mDoll);
					AddOneShotScriptEventHandler(112u, this.SwapVisibility);

					AnimateSim("ToDoll");
					AnimateSim("Exit");

					EndCommodityUpdates(true);
					StandardExit();


					MoveDollToValidPosition();

					if (TurnLiveAgain) {
						Actor.Posture = Actor.Standing;

						if (TryPushAsContinuation(mDoll.GetTurnLiveInteraction(Actor))) {
							return true;
						}
					}
				}

				// Without a successful continuation the Sim is destroyed and this script sleeps
				// indefinitely.
				Actor.Destroy();

				Simulator.Sleep(uint.MaxValue);
				

				return true;
			}

			/// <summary>
			/// Fired once by the animation. It hides the friend and shows the doll at the same
			/// instant, then clears the owner's interactions that involve the friend.
			/// </summary>
			private void SwapVisibility(StateMachineClient smc, IEvent evt)
			{
				Actor.SetOpacity(0f, 0f);
				mDoll.SetOpacity(1f, 0f);

				ulong simDescDollOwnerId = mDoll.GetOwnerSimDescriptionId();
				SimDescription ownerSimDesc = SimDescription.Find(simDescDollOwnerId);
				Sim sim = ownerSimDesc == null ? null : ownerSimDesc.CreatedSim;
				if (sim != null) {
					// Co-owner background wont happen if the sim is doing nothing.
					sim.InteractionQueue.PurgeInteractions(Actor);
				}
			}

			/// <summary>
			/// If the doll ended up off the owner's home lot, it goes into the owner's inventory,
			/// or else beside the home mailbox, or else it is destroyed. Separately, if the friend
			/// was standing in a pool, the doll moves to the nearest good spot with a poof effect.
			/// </summary>
			private void MoveDollToValidPosition()
			{
				SimDescription simDescDollOwner = SimDescription.Find(mDoll.GetOwnerSimDescriptionId());
				if (simDescDollOwner != null) {
					if (mDoll.LotCurrent != simDescDollOwner.LotHome) {
						bool shouldDestroyDoll = true;

						Sim ownerSim = simDescDollOwner.CreatedSim;
						if (ownerSim != null) {
							Inventory ownerInventory = ownerSim.Inventory;
							if (ownerInventory != null) {
								if(ownerInventory.TryToAdd(mDoll)) {
									shouldDestroyDoll = false;
								}
							}
						}

						if(shouldDestroyDoll) { 
							Lot homeLot = simDescDollOwner.LotHome;
							if (homeLot != null) {
								Mailbox mailbox = homeLot.FindMailbox();
								if (mailbox != null) {
									Vector3 location = mailbox.Position;
									Vector3 forwardVector = mailbox.ForwardVector;
									if (GlobalFunctions.FindGoodLocationNearby(mDoll, ref location, ref forwardVector)) {
										mDoll.SetPosition(location);
										mDoll.SetForward(forwardVector);
										shouldDestroyDoll = false;
									}
								}
							}
							if(shouldDestroyDoll) { 
								mDoll.Destroy();
							}
						}
					}
				}

				Vector3 vector2 = Actor.Position;
				if (World.IsInPool(vector2)) {
					Vector3 vector3 = mDoll.Position;
					Vector3 forwardVector2 = mDoll.ForwardVector;
					if (GlobalFunctions.FindGoodLocationNearby(mDoll, ref vector3, ref forwardVector2, 0f, GlobalFunctions.FindGoodLocationStrategies.All, FindGoodLocationBooleans.Default)) {
						mDoll.SetPosition(vector3);
						mDoll.SetForward(forwardVector2);
						VisualEffect visualEffect = VisualEffect.Create("ep2GnomePoof");
						visualEffect.SetPosAndOrient(vector3, -forwardVector2, Slots.GetUpOfSlot(mDoll.ObjectId, (Slot)831137836uL));
						visualEffect.SubmitOneShotEffect(VisualEffect.TransitionType.HardTransition);
					}

				}
			}

			/// <summary>
			/// Makes the doll visible if Run stopped after placing it transparent but before the
			/// swap event fired.
			/// </summary>
			public override void Cleanup()
			{
				if (mDoll != null) {
					mDoll.SetOpacity(1f, 0f);
				}
				base.Cleanup();
			}
		}

		/// <summary>
		/// Autonomous-only pull back to the owner when they are in different rooms, or too far
		/// apart while on different lots or outdoors.
		/// </summary>
		public class GetNearOwner : Interaction<Sim, Sim>
		{
			public static readonly ISoloInteractionDefinition Singleton = new Definition();

			/// <summary>
			/// Any privacy situation registered for the owner's current room counts.
			/// </summary>
			private static bool OwnerHasPrivacySituation(Sim owner) {
				List<PrivacySituation> privacySituation = owner.LotCurrent.GetRoomPrivacySituations(owner.RoomId);
				if (privacySituation != null && privacySituation.Count > 0) {
					return true;  
				} 
				
				return false;
			}

			private sealed class Definition : SoloSimInteractionDefinition<GetNearOwner>, IImaginaryFriendAllowedInteractionDefinition
			{
				public Definition()
				{
				}

				protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
				{
					return LocalizeString("GetNearOwner");
				}

				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (!isAutonomous) {
						return false;
					}

					OccultImaginaryFriend occ;
					if (!OccultImaginaryFriend.TryGetOccultFromSim(target, out occ)) {
						return false;
					}

					SimDescription ownerSimDesc = SimDescription.Find(occ.mOwnerSimDescId);
					Sim ownerSim = (ownerSimDesc == null) ? null : ownerSimDesc.CreatedSim;
					if (ownerSim == null) {
						return false;
					}


					if (OwnerHasPrivacySituation(ownerSim)) {
						return false;
					}

					if (target.LotCurrent != ownerSim.LotCurrent || target.IsOutside || ownerSim.IsOutside) {
						 // If we are not on the same lot, or either is outside: use distance instead.
						Vector3 distance = target.Position - ownerSim.Position;
						float distanceSq = distance.LengthSqr();

						if (distanceSq > kHowCloseToStayToOwner * kHowCloseToStayToOwner) {
							return true;
						}
					}

					// Test that the rooms are the same.

					if (target.RoomId != ownerSim.RoomId) {
						return true;
					}

					return false;
				}
			}

			/// <summary>
			/// Tries up to 3 routes to within 0.5 to 2 metres of the owner, with route-fail
			/// animations suppressed and RouteFailed cleared between tries. If all fail, it
			/// teleports next to the owner, leaving out the owner's room when that room has
			/// privacy.
			/// </summary>
			protected override bool Run()
			{
				OccultImaginaryFriend occ;
				if (!OccultImaginaryFriend.TryGetOccultFromSim(Actor, out occ)) {
					return false;
				}
				SimDescription ownerSimDesc = SimDescription.Find(occ.mOwnerSimDescId);
				Sim ownerSim = (ownerSimDesc == null) ? null : ownerSimDesc.CreatedSim;
				if (ownerSim != null) {
					Actor.GreetSimOnLot(ownerSim.LotCurrent);

					Sim.RouteFailFrequency routeFailFrequency = Actor.PlayRouteFailFrequency;
					try {
						Actor.PlayRouteFailFrequency = Sim.RouteFailFrequency.NeverPlayRouteFail;

						for (int i = 0; i < 3; i++) {
							if (Actor.RoutingComponent.RouteToDynamicObjectRadius(ownerSim, 0.5f, 2f, null)) {
								return true;
							}
							Actor.RemoveExitReason(ExitReason.RouteFailed);
							if (Actor.HasExitReason()) {
								return false;
							}
							Simulator.Sleep(0U);
						}
						if (Actor.HasExitReason()) {
							return false;
						}
					} finally {
						// Restores the Sim's route-fail setting on every exit path, including the
						// early returns inside the loop.
						Actor.PlayRouteFailFrequency = routeFailFrequency;
					}

					GlobalFunctions.FindGoodLocationStrategies findGoodLocationStrategies = GlobalFunctions.FindGoodLocationStrategies.SamePosition
						| GlobalFunctions.FindGoodLocationStrategies.SameRoom
						| GlobalFunctions.FindGoodLocationStrategies.AdjacentRooms
						| GlobalFunctions.FindGoodLocationStrategies.Indoors
						| GlobalFunctions.FindGoodLocationStrategies.SameLot;

					if (OwnerHasPrivacySituation(ownerSim)) {
						findGoodLocationStrategies &= ~GlobalFunctions.FindGoodLocationStrategies.SameRoom;
					}

					findGoodLocationStrategies |= GlobalFunctions.FindGoodLocationStrategies.Outdoors;

					Vector3 position = ownerSim.Position;
					Vector3 forwardVector = ownerSim.ForwardVector;
					if (GlobalFunctions.FindGoodLocationNearby(Actor, ref position, ref forwardVector, findGoodLocationStrategies, false)) {
						// The plumb bob follows the teleport only when the owner is the selected
						// Sim.
						bool movePlumbBobWithSim = PlumbBob.SelectedActor == ownerSim;
						Terrain.Teleport(Actor, position, null, false, false, movePlumbBobWithSim, true, false);
						return true;
					}
				}

				// Fail since we couldn't find anywhere to move to.
				return false;
			}

		}
		
		/// <summary>
		/// Autonomous-only: when liking toward the owner falls below the neglect threshold, the
		/// friend returns to the owner's bed as a doll through the left-alone variant.
		/// </summary>
		public class BeNeglected : Interaction<Sim, Sim>
		{
			public static readonly ISoloInteractionDefinition Singleton = new Definition();

			private sealed class Definition : SoloSimInteractionDefinition<BeNeglected>, IImaginaryFriendAllowedInteractionDefinition
			{
				public Definition()
				{
				}

				protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
				{
					return LocalizeString("BeNeglected");
				}

				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (!isAutonomous) {
						return false;
					}

					OccultImaginaryFriend occ;
					if (!OccultImaginaryFriend.TryGetOccultFromSim(a, out occ)) {
						return false;
					}

					SimDescription ownerSimDesc = SimDescription.Find(occ.mOwnerSimDescId);
					Sim ownerSim = (ownerSimDesc == null) ? null : ownerSimDesc.CreatedSim;
					if (ownerSim == null) {
						return false;
					}

					// A missing relationship counts as not neglected.
					Relationship r = Relationship.Get(a, ownerSim, false);
					if(r == null) {
						return false;
					}

					float ltrLiking = r.CurrentLTRLiking;
					if (ltrLiking < kRelationshipThresholdBeforeConsideredNeglected) {
						return true;
					}

					return false;
				}
			}

			protected override bool Run()
			{
				OccultImaginaryFriend occ;
				if (!OccultImaginaryFriend.TryGetOccultFromSim(Actor, out occ)) {
					return false;
				}

				return occ.TurnBackIntoDoll(Destination.BedOfOwner, true);
			}
		}

		/// <summary>
		/// A non-real friend eats a random treat: a temporary ingredient is created, added to
		/// inventory and eaten through the regular Eat interaction as a continuation.
		/// </summary>
		public class ImaginaryFriendEat : Interaction<Sim, Sim>
		{
			public static readonly ISoloInteractionDefinition Singleton = new Definition();

			static readonly string[] kFoodNames = new string[] { "foodEatCookieRainbow", "foodEatCookieSpaceship", "foodEatCupcake", "foodEatDonut" };

			private sealed class Definition : SoloSimInteractionDefinition<ImaginaryFriendEat>, IImaginaryFriendAllowedInteractionDefinition
			{
				public Definition()
				{
				}

				protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
				{
					return LocalizeString("ImaginaryFriendEat");
				}
				
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					OccultImaginaryFriend occ;
					if (!OccultImaginaryFriend.TryGetOccultFromSim(a, out occ)) {
						return false;
					}

					if (!occ.IsReal) {
						return true;
					}

					return false;
				}
			}

			protected override bool Run()
			{
				string objectStateName = RandomUtil.GetRandomObjectFromList(kFoodNames);
				Ingredient tempIngredient = Ingredient.Create(IngredientData.NameToDataMap[objectStateName]);

				Actor.Inventory.TryToAddTemporary(tempIngredient);

				InteractionInstance instanceActor = Eat.Singleton.CreateInstance(tempIngredient, Actor, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), true, false);

				Actor.InteractionQueue.PushAsContinuation(instanceActor, true);
				
				return true;
			}
		}
		
		/// <summary>
		/// Owner-side half of turning a friend real. It runs alongside AcceptOfferToTurnReal on the
		/// friend and coordinates through that instance's CurrentStatus.
		/// </summary>
		public class OfferToTurnReal : Interaction<Sim, Sim>
		{
			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, Sim, OccultImaginaryFriend.OfferToTurnReal>, IOverridesVisualType
			{
				public InteractionVisualTypes GetVisualType {
					get {
						return InteractionVisualTypes.Opportunity;
					}
				}

				protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
				{
					return LocalizeString("OfferToTurnReal");
				}

				/// <summary>
				/// Check order decides the tooltip. Without a potion, a hint appears only if the
				/// relationship is already high enough. With a potion, low liking or a full
				/// household each show their own reason.
				/// </summary>
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					OccultImaginaryFriend occ;
					if (!OccultImaginaryFriend.TryGetOccultFromSim(target, out occ) || occ.IsReal) {
						return false;
					}

					if (occ.OwnerSimDescriptionId != a.SimDescription.SimDescriptionId) {
						return false;
					}
					

					Relationship r = Relationship.Get(a, target, false);
					bool rel = (r != null && r.CurrentLTRLiking >= kRelationshipThresholdBeforeCanTurnFriendReal);

					IImaginaryFriendPotion potion = a.Inventory.Find<IImaginaryFriendPotion>(true);
					if (potion == null) {
						if (rel) {
							greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString(a.IsFemale, "NeedImaginaryFriendPotion", new object[] { a }));
						}
						return false;
					}


					if (!rel) {
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString(new bool[] { a.IsFemale, target.IsFemale }, "NeedRelToUseImaginaryFriendPotion", new object[] { a, target }));
						return false;
					}
					if(!Household.ActiveHousehold.CanAddSpeciesToHousehold(target.SimDescription.Species)) {
						greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString(a.IsFemale, "NotEnoughHouseholdSpace", new object[] { a }));
						return false;
					}

					return true;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			private IImaginaryFriendPotion mPotion;
			private SocialJig mJig;
			private VisualEffect mTransformEffect;
			private AcceptOfferToTurnReal mLinkedInteraction;

			protected override bool Run()
			{
				// Saving is disabled for the whole exchange; Cleanup re-enables it on every exit.
				Gameflow.Singleton.DisableSave(this, OccultImaginaryFriend.sLocalizationKey + ":SaveDisableReason");

				Inventory actorInventory = Actor.Inventory;
				
				mPotion = actorInventory.Find<IImaginaryFriendPotion>(true);
				if (mPotion == null) {
					return false;
				}

				// Marks the potion in use. Cleanup clears the mark and returns the potion to
				// inventory if it wasn't consumed.
				mPotion.AddToUseList(Actor);

				if(!CreateAndPlaceJig()) { 
					return false;
				}

				// The friend-side instance receives the shared jig and potion, then is queued next
				// on the friend.
				mLinkedInteraction = AcceptOfferToTurnReal.Singleton.CreateInstance(Actor, Target, new InteractionPriority(InteractionPriorityLevel.CriticalNPCBehavior), false, false) as AcceptOfferToTurnReal;
				mLinkedInteraction.mJig = mJig;
				mLinkedInteraction.mPotion = mPotion;

				InteractionQueue queue = Target.InteractionQueue;
				queue.AddNext(mLinkedInteraction);
				
				// Run to the jig.
				if (!RouteSimToJig()) {
					return false;
				}

				// Wait until the other accepts.
				while (mLinkedInteraction.CurrentStatus != AcceptOfferToTurnReal.Status.Started) {
					if (mLinkedInteraction.CurrentStatus == AcceptOfferToTurnReal.Status.Cancelled || Actor.HasExitReason()) {
						return false;
					}
					Simulator.Sleep(0);
				}
				
				EnterStateMachine("imaginaryFriendSocials", "Enter", "x", "y");
				SetActor("potion", mPotion);
				SetParameter("Age", Actor.SimDescription.Age);
				BeginCommodityUpdates();

				AnimateJoinSims("HandPotion");

				// The two animation events start the transform effect and then set CanTransform,
				// which releases the friend side's wait loop.
				AddOneShotScriptEventHandler(101u, StartTransformEffect);
				AddOneShotScriptEventHandler(102u, StartOutfitChange);
				
				AnimateNoYield("x", "ExitX");
				AnimateNoYield("y", "ExitDrink");

				Actor.LoopIdle();

				// Spins until the friend side reports Done, then destroys the potion and clears
				// both references so neither Cleanup touches it.
				while (true) {
					if (mLinkedInteraction.CurrentStatus == AcceptOfferToTurnReal.Status.Cancelled) {
						return false;
					}
					if(mLinkedInteraction.CurrentStatus == AcceptOfferToTurnReal.Status.Done) {
						actorInventory.RemoveByForce(mPotion);
						mPotion.Destroy();
						mPotion = null;
						mLinkedInteraction.mPotion = null;

						break;
					}
					Simulator.Sleep(0);
				}

				return true;
			}

			private bool CreateAndPlaceJig()
			{
				mJig = GlobalFunctions.CreateObjectOutOfWorld("SocialJigTwoPerson") as SocialJigTwoPerson;
				if (mJig == null) { 
					return false;
				}

				mJig.AddToWorld();
				mJig.SetHiddenFlags(HiddenFlags.Net);

				mJig.RegisterParticipants(Actor, Target);
				
				Vector3 position = Actor.Position;
				Vector3 forwardVector = Actor.ForwardVector;
				if (!GlobalFunctions.FindGoodLocationNearby(mJig, ref position, ref forwardVector, true)) {
					return false;
				}

				mJig.SetPosition(position);
				mJig.SetForward(forwardVector);

				return true;
			}

			private bool RouteSimToJig()
			{
				Route route = mJig.RouteToJigA(Actor);
				if (!Actor.DoRoute(route)) {
					return false;
				}

				return true;
			}

			private void StartTransformEffect(StateMachineClient smc, IEvent evt)
			{
				string vfxName = "ep4ImaginaryTransition" + (Target.SimDescription.ChildOrBelow ? "Child" : "Adult");
				mTransformEffect = VisualEffect.Create(vfxName);
				
				mTransformEffect.SetPosAndOrient(Target.Position, Target.ForwardVector, Target.UpVector);
				mTransformEffect.Start();
			}

			private void StartOutfitChange(StateMachineClient smc, IEvent evt)
			{
				mLinkedInteraction.CurrentStatus = AcceptOfferToTurnReal.Status.CanTransform;
			}

			public override void Cleanup()
			{
				Gameflow.Singleton.EnableSave(this);
				if (mTransformEffect != null) {
					mTransformEffect.Stop();
					mTransformEffect.Dispose();
					mTransformEffect = null;
				}

				if(mJig != null) {
					mJig.Destroy();
					mJig = null;
				}

				if(mLinkedInteraction != null) {
					// If the friend side hasn't finished, it is told Cancelled so its wait loop
					// exits.
					if(mLinkedInteraction.CurrentStatus != AcceptOfferToTurnReal.Status.Done) {
						mLinkedInteraction.CurrentStatus = AcceptOfferToTurnReal.Status.Cancelled;
					}
				}

				if(mPotion != null) {
					if (mPotion.IsActorUsingMe(Actor)) {
						mPotion.RemoveFromUseList(Actor);
					}

					if (!Actor.Inventory.Contains(mPotion)) {
						Actor.Inventory.ForceAdd(mPotion);
						mPotion.UnParent();
					}
				}
				
				base.Cleanup();
			}
		}

		/// <summary>
		/// Friend-side half. Status moves from NotStarted to Started after routing, waits for
		/// CanTransform from the owner's animation, then becomes Done after conversion. Cancelled
		/// set from either side ends both waits.
		/// </summary>
		public class AcceptOfferToTurnReal : SocialInteraction
		{
			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, Sim, OccultImaginaryFriend.AcceptOfferToTurnReal>
			{
				protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
				{
					return LocalizeString("OfferToTurnReal");
				}

				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			public enum Status { 
				NotStarted,
				Started,
				CanTransform,
				Done,
				Cancelled
			}

			private Sim.SwitchOutfitHelper mSwitchOutfitHelper;
			public SocialJig mJig;
			public IImaginaryFriendPotion mPotion;

			public Status CurrentStatus;
			
			protected override bool Run()
			{
				if (mJig == null) {
					return false;
				}

				Route route = mJig.RouteToJigB(Actor);
				this.RequestWalkStyle(Sim.WalkStyle.Run);
				bool result = Actor.DoRoute(route);
				this.UnrequestWalkStyle(Sim.WalkStyle.Run);

				if (!result) {
					return false;
				}

				CurrentStatus = Status.Started;

				while(CurrentStatus != Status.CanTransform) {
					if (CurrentStatus == Status.Cancelled) { 
						return false;
					}
					Simulator.Sleep(0);
				}

				// Household space is checked again because it can change between the offer's Test
				// and this point.
				if(!Household.ActiveHousehold.CanAddSpeciesToHousehold(Target.SimDescription.Species)) {
					return false;
				}

				OccultImaginaryFriend occImFr = null;
				if (!OccultImaginaryFriend.TryGetOccultFromSim(Actor, out occImFr)) {
					return false;
				}

				Actor.InteractionQueue.CancelAllInteractions();
				
				// Joins the household, becomes real, then rebuilds outfits; the following Everyday
				// switch shows the rebuilt outfit.
				occImFr.AddToActiveHousehold(Actor);
				occImFr.MakeReal();
				occImFr.RebuildAppearance();

				SwitchToEverydayOutfit();

				EventTracker.SendEvent(EventTypeId.kTurnImaginaryFriendReal, Target);

				string stringKey = LocalizeString(new bool[]{Actor.IsFemale, Target.IsFemale}, "ImaginaryFriendTurnedRealTNS", new object[]{ Actor, Target });
				Actor.ShowTNSAndPlayStingIfSelectable(stringKey, StyledNotification.NotificationStyle.kSimTalking, Actor.ObjectId, Target.ObjectId, "sting_imaginary_real");

				BuffManager targetBuffManager = Target.BuffManager;
				targetBuffManager.AddElement(BuffNames.ImaginaryFriendTurnedReal, Origin.FromHavingImaginaryFriend);
					// Each buff is linked to the other Sim after being added.
					BuffImaginaryFriendTurnedReal.BuffInstanceImaginaryFriendTurnedReal buff1 = targetBuffManager.GetElement(BuffNames.ImaginaryFriendTurnedReal) as BuffImaginaryFriendTurnedReal.BuffInstanceImaginaryFriendTurnedReal;
					buff1.SetImaginaryFriend(this.Actor);

				BuffManager actorBuffManager = Actor.BuffManager;
				actorBuffManager.AddElement(BuffNames.ImaginaryFriendIAmReal, Origin.FromImaginaryFriendFirstTime);
					BuffImaginaryFriendIAmReal.BuffInstanceImaginaryFriendIAmReal buff2 = actorBuffManager.GetElement(BuffNames.ImaginaryFriendIAmReal) as BuffImaginaryFriendIAmReal.BuffInstanceImaginaryFriendIAmReal;
					buff2.SetOwner(this.Target);

				CurrentStatus = Status.Done;
				
				return true;
			}

			/// <summary>
			/// Any exit short of Done reports Cancelled to the owner side.
			/// </summary>
			public override void Cleanup()
			{
				if (mSwitchOutfitHelper != null) {
					mSwitchOutfitHelper.Dispose();
					mSwitchOutfitHelper = null;
				}

				if(CurrentStatus != Status.Done) {
					CurrentStatus = Status.Cancelled;
				}

				if(mPotion != null) {
					mPotion.UnParent();
				}
			}


			private void SwitchToEverydayOutfit()
			{
				mSwitchOutfitHelper = new Sim.SwitchOutfitHelper(Actor, OutfitCategories.Everyday, 0);
				if(mSwitchOutfitHelper == null) {
					return;
				}
				mSwitchOutfitHelper.Start();
				mSwitchOutfitHelper.ChangeOutfit();

				HudModel hudModel = Responder.Instance.HudModel as HudModel;
				if (hudModel != null) {
					hudModel.OnSimAppearanceChanged(Actor.ObjectId);
				}
			}
		}

		/// <summary>
		/// Toggles between the special outfit and the outfit worn before entering it.
		/// </summary>
		public class ImaginaryFriendChangeMode : Interaction<Sim, Sim>
		{
			public static readonly ISoloInteractionDefinition Singleton = new Definition();

			[DoesntRequireTuning]
			private sealed class Definition : SoloSimInteractionDefinition<ImaginaryFriendChangeMode>, IImaginaryFriendAllowedInteractionDefinition
			{
				public Definition()
				{
				}

				protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
				{
					OccultImaginaryFriend occ;
					if (OccultImaginaryFriend.TryGetOccultFromSim(a, out occ) && occ.IsWearingSpecialOutfit) {
						return LocalizeString("ImaginaryFriendModeNormal");
					} else {
						return LocalizeString("ImaginaryFriendModeSpecial");
					}
				}

				/// <summary>
				/// Toddlers and younger can't toggle. Entering special mode is blocked while
				/// visibly pregnant, but leaving it is not.
				/// </summary>
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					SimDescription simDesc = a.SimDescription;
					if (simDesc.ToddlerOrBelow) {
						return false;
					}

					OccultImaginaryFriend occ;
					if (!OccultImaginaryFriend.TryGetOccultFromSim(a, out occ)) {
						return false;
					}

					if (!occ.IsWearingSpecialOutfit) {
						if (simDesc.IsVisuallyPregnant) {
							greyedOutTooltipCallback = InteractionInstance.CreateTooltipCallback(LocalizeString(simDesc.IsFemale, "ImaginaryFriendModeDisabledPregnancy", new object[] { simDesc }));
							return false;
						}
					}

					return true;
				}

				/// <summary>
				/// Adds a standing posture precondition so the spin happens while standing.
				/// </summary>
				protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
				{
					InteractionInstance interactionInstance = base.CreateInstance(ref parameters);
					PosturePreconditionOptionsData posturePreconditionOptionsData = new PosturePreconditionOptionsData();
					posturePreconditionOptionsData.AddOption(new PosturePreconditionSetData(CommodityKind.Standing, 1f));
					interactionInstance.PosturePreconditions = new PreconditionOptions(posturePreconditionOptionsData);
					return interactionInstance;
				}
			}

			private Sim.SwitchOutfitHelper mSwitchOutfitHelper;

			protected override bool Run()
			{
				OccultImaginaryFriend occ;
				if (!OccultImaginaryFriend.TryGetOccultFromSim(Actor, out occ)) {
					return false;
				}

				// Leaving special mode: the remembered outfit is found by key, and Everyday index
				// 0 is used when it no longer exists.
				if (occ.IsWearingSpecialOutfit) {
					int outfitIndex;
					OutfitCategories preferedOutfitCategory = Actor.SimDescription.GetOutfitCategoryFromResKey(occ.mPreviousSimFormOutfitKey, out outfitIndex);
					if (preferedOutfitCategory == OutfitCategories.None) {
						preferedOutfitCategory = (OutfitCategories.Everyday);
						outfitIndex = 0;
					}
					
					mSwitchOutfitHelper = new Sim.SwitchOutfitHelper(Actor, preferedOutfitCategory, outfitIndex);
				} else {
					
					if (!occ.AddSpecialOutfit()) {
						return false; // Unable to perform this as the specified outfit doesn't exist - EG. If it is a CAS outfit or content has been removed.
					}

					// Remember the current outfit if it is one of the primary categories so it can be swapped back with this interaction.
					if ((Actor.CurrentOutfitCategory & OutfitUtils.GetHumanPrimaryOutfitCategories()) != OutfitCategories.None) {
						occ.mPreviousSimFormOutfitKey = Actor.CurrentOutfit.Key;
					} else {
						occ.mPreviousSimFormOutfitKey = ResourceKey.kInvalidResourceKey;
					}
					
					mSwitchOutfitHelper = new Sim.SwitchOutfitHelper(Actor, OutfitCategories.SpecialDoNotAccess, occ.GetSpecialOutfitIndex());
				}

				if (mSwitchOutfitHelper == null) {
					return false;
				}

				mSwitchOutfitHelper.Start();

				Actor.SwitchToOutfitWithSpin(mSwitchOutfitHelper);

				return true;
			}

			public override void Cleanup()
			{
				if (mSwitchOutfitHelper != null) {
					mSwitchOutfitHelper.Dispose();
					mSwitchOutfitHelper = null;
				}
				base.Cleanup(); 
			}
		}

		/// <summary>
		/// Ages a non-real friend up through AgeUp.Execute when its age value is below its owner's;
		/// equal ages fail. Blocked when an AgeUp is already queued or a player travel request is
		/// pending.
		/// </summary>
		public class ImaginaryFriendAgeUpToOwnersAge : Interaction<Sim, Sim>
		{
			public static readonly ISoloInteractionDefinition Singleton = new Definition();

			private sealed class Definition : SoloSimInteractionDefinition<ImaginaryFriendAgeUpToOwnersAge>, IImaginaryFriendAllowedInteractionDefinition
			{
				public Definition()
				{
				}

				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					OccultImaginaryFriend occ;
					if (!OccultImaginaryFriend.TryGetOccultFromSim(a, out occ) || occ.IsReal) { 
						return false;
					}
					
					SimDescription ownerSimDesc = SimDescription.Find(occ.OwnerSimDescriptionId);
					if (ownerSimDesc == null || a.SimDescription.Age >= ownerSimDesc.Age) {
						return false;
					}

					if (a.InteractionQueue.HasInteractionOfType(AgeUp.Singleton)) {
						return false;
					}

					if (Visa.TravelUtil.PlayerMadeTravelRequest) {
						return false;
					}

					return true;
				}
			}

			protected override bool Run()
			{
				AgeUp.Execute(Actor.SimDescription, false, true, null);
				return true;
			}
		}

		/// <summary>
		/// Each run pushes one cleaning step and queues a fresh copy of itself whenever a step was
		/// pushed. It tries the best BeMaid action on the lot first, then puddle mopping unless
		/// that failed before, then burnt-tile mopping.
		/// </summary>
		public class ImaginaryFriendCleanHouse : Interaction<Sim, Sim>
		{
			public static readonly SoloSimInteractionDefinition<ImaginaryFriendCleanHouse> Singleton = new Definition();

			private sealed class Definition : SoloSimInteractionDefinition<ImaginaryFriendCleanHouse>
			{

				protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
				{
					return LocalizeString("CleaningHouse");
				}

				protected override bool Test(Sim actor, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return true;
				}
			}
			
			public bool HasFailedMopPuddles = false;
			/// <summary>
			/// Marks the already queued copy, so the next run skips puddle mopping.
			/// </summary>
			private void MopPuddlesFailureCallBack(Sim s, float x)
			{
				// We can't reinstance the interaction to persist HasFailedMopPuddles so we need to manually set it.
				IEnumerable<InteractionInstance> list = s.InteractionQueue.InteractionList;
				foreach(InteractionInstance interactionInstance in list) {
					ImaginaryFriendCleanHouse ifFriend = interactionInstance as ImaginaryFriendCleanHouse;
					if (ifFriend != null) {
						ifFriend.HasFailedMopPuddles = true;
						break;
					}
				}
			}
			/// <summary>
			/// A failure to mop burnt tiles cancels every copy in the queue, ending the loop.
			/// </summary>
			private void MopBurntTilesFailureCallBack(Sim s, float x)
			{
				s.InteractionQueue.CancelAllInteractionsByType(Singleton);
			}

			protected override bool Run()
			{
				InteractionInstance mopSpillsPriorityMop = Actor.Autonomy.FindBestActionForCommodityOnLot(CommodityKind.BeMaid, Actor.LotCurrent, (AutonomySearchType)4);
				bool flag = false;
				InteractionPriority priority = GetPriority();

				if (mopSpillsPriorityMop != null) {
					mopSpillsPriorityMop.SetPriority(priority);
					flag = TryPushAsContinuation(mopSpillsPriorityMop);
				} else {
					if (!HasFailedMopPuddles) {
						mopSpillsPriorityMop = Sim.MopPuddles.Singleton.CreateInstanceWithCallbacks(Actor, Actor, priority, true, true, null, null, MopPuddlesFailureCallBack);
						flag = TryPushAsContinuation(mopSpillsPriorityMop);
					}


					if (!flag) {
						mopSpillsPriorityMop = Sim.MopBurntTiles.Singleton.CreateInstanceWithCallbacks(Actor, Actor, priority, true, true, null, null, MopBurntTilesFailureCallBack);
						flag = TryPushAsContinuation(mopSpillsPriorityMop);
					}
				}
				if (flag) {
					ImaginaryFriendCleanHouse cleanHouseInteraction = Singleton.CreateInstance(Actor, Actor, priority, false, true) as ImaginaryFriendCleanHouse;
					// Carries the failure flag forward, since each iteration is a new instance.
					cleanHouseInteraction.HasFailedMopPuddles = this.HasFailedMopPuddles;
					Actor.InteractionQueue.Add(cleanHouseInteraction);
				}
				return flag;
			}
			private bool ExitDueToStress()
			{
				Tradeoff tradeoff = InteractionObjectPair.Tuning.mTradeoff;
				if (tradeoff.StressExit && Actor.Motives.StressExitCheck()) {
					Actor.AddExitReason(ExitReason.MoodFailure);
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Debug action that turns a non-real friend back into a doll where it stands.
		/// </summary>
		public class DEBUG_ForceDoll : ImmediateInteraction<Sim, Sim>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, Sim, OccultImaginaryFriend.DEBUG_ForceDoll>
			{
				protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
				{
					return LocalizeString("DEBUG_ForceDoll");
				}

				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					OccultImaginaryFriend occ;
					return (OccultImaginaryFriend.TryGetOccultFromSim(target, out occ) && !occ.IsReal);
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				OccultImaginaryFriend occ;
				if (!OccultImaginaryFriend.TryGetOccultFromSim(Target, out occ)) {
					return false;
				}

				return occ.TurnBackIntoDoll(Destination.None);
			}
		}

		/// <summary>
		/// Debug action that makes a non-real friend real, adds it to the active household and
		/// rebuilds its appearance. Here MakeReal runs before AddToActiveHousehold, the reverse of
		/// the order in AcceptOfferToTurnReal.
		/// </summary>
		public class DEBUG_ForceReal : ImmediateInteraction<Sim, Sim>
		{
			[DoesntRequireTuning]
			private sealed class Definition : ActorlessInteractionDefinition<Sim, Sim, OccultImaginaryFriend.DEBUG_ForceReal>
			{
				protected override string GetInteractionName(Sim a, Sim target, InteractionObjectPair interaction)
				{
					return LocalizeString("DEBUG_ForceReal");
				}

				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{

					OccultImaginaryFriend occ;
					return (OccultImaginaryFriend.TryGetOccultFromSim(target, out occ) && !occ.IsReal);
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			protected override bool Run()
			{
				OccultImaginaryFriend occ;
				if (OccultImaginaryFriend.TryGetOccultFromSim(Target, out occ)) {
					occ.MakeReal();
					occ.AddToActiveHousehold(Target);
					occ.RebuildAppearance();
				}

				return false;
			}
		}
		#endregion

		/// <summary>
		/// Where TurnBackIntoDoll sends the friend. None, and any target that can't be found,
		/// leaves it where it stands.
		/// </summary>
		public enum Destination
		{
			None,
			Owner,
			BedOfOwner
		}
	}
}
