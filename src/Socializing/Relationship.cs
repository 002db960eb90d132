/*
 * Keeps the state between two sims: a short-term context (mSTC), a long-term relationship (mLTR),
 * what each sim has learned about the other, an attraction score, optional romance visibility, and
 * a memory of pet social actions. The static two-level map sAllRelationships files every
 * Relationship under both sims, so a lookup from either side finds the same object, and any
 * removal must edit both inner maps. New pairs come only through GetInternal, which builds the
 * object, may score attraction, applies trait and reputation liking changes, and then registers it
 * on both sides. DecayAll runs periodically, moves liking toward zero and drops stranger pairs
 * that have sat at zero too long. ExportContent and ImportContent save and restore fields under
 * fixed hash keys, and the string parsers turn saved or tuned names back into enum values.
 */
namespace Sims3.Gameplay.Socializing
{
	/// <summary>
	/// SimDescriptionA and SimDescriptionB keep the order given to the constructor. Each
	/// learned-info field is named for who learns about whom, so every method that picks a side
	/// compares against A first and treats anything else as B.
	/// </summary>
	[global::Sims3.SimIFace.Persistable]
	public class Relationship : global::Sims3.SimIFace.CustomContent.IExportableContent, global::Sims3.UI.CAS.IMiniRelationship
	{
        /// <summary>
        /// Matches exactly and is case sensitive, so "Best Friend" and "BestFriend" both give
        /// BestFriend, but "best friend" gives Undefined. Some names merge into one value: "Date"
        /// gives Friend and "PetRomanticInterest" gives RomanticInterest. Null, empty or unlisted
        /// text gives Undefined and never throws.
        /// </summary>
        public static global::Sims3.UI.Controller.LongTermRelationshipTypes GetLtrEnumValue(string ltr)
		{
			if (string.IsNullOrEmpty(ltr))
			{
				return global::Sims3.UI.Controller.LongTermRelationshipTypes.Undefined;
			}
			string text = ltr;
			switch (text)
			{
				case "All":
					return global::Sims3.UI.Controller.LongTermRelationshipTypes.All;
				case "Stranger":
					return global::Sims3.UI.Controller.LongTermRelationshipTypes.Stranger;
				case "Acquaintance":
					return global::Sims3.UI.Controller.LongTermRelationshipTypes.Acquaintance;
				case "Disliked":
					return global::Sims3.UI.Controller.LongTermRelationshipTypes.Disliked;
				case "Distant Friend":
				case "DistantFriend":
					return global::Sims3.UI.Controller.LongTermRelationshipTypes.DistantFriend;
				case "Date":
				case "Friend":
					return global::Sims3.UI.Controller.LongTermRelationshipTypes.Friend;
				case "Good Friend":
				case "GoodFriend":
					return global::Sims3.UI.Controller.LongTermRelationshipTypes.GoodFriend;
				case "Best Friend":
				case "BestFriend":
					return global::Sims3.UI.Controller.LongTermRelationshipTypes.BestFriend;
				case "Old Friend":
				case "OldFriend":
					return global::Sims3.UI.Controller.LongTermRelationshipTypes.OldFriend;
				case "Best Friends Forever":
				case "BestFriendsForever":
					return global::Sims3.UI.Controller.LongTermRelationshipTypes.BestFriendsForever;
				case "Romantic Interest":
				case "RomanticInterest":
				case "PetRomanticInterest":
					return global::Sims3.UI.Controller.LongTermRelationshipTypes.RomanticInterest;
				case "Ex Spouse":
				case "ExSpouse":
					return global::Sims3.UI.Controller.LongTermRelationshipTypes.ExSpouse;
				case "Ex":
					return global::Sims3.UI.Controller.LongTermRelationshipTypes.Ex;
				case "Enemy":
					return global::Sims3.UI.Controller.LongTermRelationshipTypes.Enemy;
				case "Old Enemies":
				case "OldEnemies":
					return global::Sims3.UI.Controller.LongTermRelationshipTypes.OldEnemies;
				case "Partner":
					return global::Sims3.UI.Controller.LongTermRelationshipTypes.Partner;
				case "Fiancee":
					return global::Sims3.UI.Controller.LongTermRelationshipTypes.Fiancee;
				case "Spouse":
					return global::Sims3.UI.Controller.LongTermRelationshipTypes.Spouse;
				case "Default":
					return global::Sims3.UI.Controller.LongTermRelationshipTypes.Default;
				case "Parent_Dependant":
					return global::Sims3.UI.Controller.LongTermRelationshipTypes.Parent_Dependant;
				case "Neighbor":
					return global::Sims3.UI.Controller.LongTermRelationshipTypes.Neighbor;
			}
			return global::Sims3.UI.Controller.LongTermRelationshipTypes.Undefined;
		}

 		/// <summary>
 		/// Uses the same exact, case-sensitive matching as GetLtrEnumValue. The switch has no
 		/// "Undefined" case, but an unlisted name, null or empty text still returns Undefined
 		/// through the fallback.
 		/// </summary>
 		public static CommodityTypes GetCommodityEnumValue(string commodity)
		{
			if (string.IsNullOrEmpty(commodity))
			{
				return CommodityTypes.Undefined;
			}
			string text = commodity;
			switch (text)
			{
				case "Neutral":
					return CommodityTypes.Neutral;
				case "Boring":
					return CommodityTypes.Boring;
				case "Creepy":
					return CommodityTypes.Creepy;
				case "Insulting":
					return CommodityTypes.Insulting;
				case "Friendly":
					return CommodityTypes.Friendly;
				case "Funny":
					return CommodityTypes.Funny;
				case "Amorous":
					return CommodityTypes.Amorous;
				case "Awkward":
					return CommodityTypes.Awkward;
				case "Steamed":
					return CommodityTypes.Steamed;
			}
			return CommodityTypes.Undefined;
		}

 		/// <summary>
 		/// Used by ImportContent and PreviousRelationship.LoadFieldSTC to turn a saved Stc string
 		/// back into the enum. The export writes the enum with ToString, which gives the unspaced
 		/// name (for example "VeryScary"), so every enum name must stay in this switch for the
 		/// round trip to work. The spaced and lower-case spellings are also accepted. Unknown text
 		/// gives Undefined.
 		/// </summary>
 		public static ShortTermContextTypes GetStcEnumValue(string stc)
		{
			if (string.IsNullOrEmpty(stc))
			{
				return ShortTermContextTypes.Undefined;
			}
			string text = stc;
			switch (text)
			{
				case "Undefined":
					return ShortTermContextTypes.Undefined;
				case "Dull":
					return ShortTermContextTypes.Dull;
				case "Drab":
					return ShortTermContextTypes.Drab;
				case "Insufferably Tedious":
				case "Insufferably tedious":
				case "InsufferablyTedious":
					return ShortTermContextTypes.InsufferablyTedious;
				case "Odd":
					return ShortTermContextTypes.Odd;
				case "Creepy":
					return ShortTermContextTypes.Creepy;
				case "Frightening":
					return ShortTermContextTypes.Frightening;
				case "Very Scary":
				case "Very scary":
				case "VeryScary":
					return ShortTermContextTypes.VeryScary;
				case "Impolite":
					return ShortTermContextTypes.Impolite;
				case "Insulting":
					return ShortTermContextTypes.Insulting;
				case "Unforgivably Rude":
				case "Unforgivably rude":
				case "UnforgivablyRude":
					return ShortTermContextTypes.UnforgivablyRude;
				case "Ok":
				case "OK":
					return ShortTermContextTypes.Ok;
				case "Friendly":
					return ShortTermContextTypes.Friendly;
				case "Very Friendly":
				case "Very friendly":
				case "VeryFriendly":
					return ShortTermContextTypes.VeryFriendly;
				case "Amusing":
					return ShortTermContextTypes.Amusing;
				case "Funny":
					return ShortTermContextTypes.Funny;
				case "Hilarious":
					return ShortTermContextTypes.Hilarious;
				case "Flirty":
					return ShortTermContextTypes.Flirty;
				case "Seductive":
					return ShortTermContextTypes.Seductive;
				case "Hot":
					return ShortTermContextTypes.Hot;
				case "Awkward":
					return ShortTermContextTypes.Awkward;
				case "Very Awkward":
				case "Very awkward":
				case "VeryAwkward":
					return ShortTermContextTypes.VeryAwkward;
				case "Steamed":
					return ShortTermContextTypes.Steamed;
			}
			return ShortTermContextTypes.Undefined;
		}

		/// <summary>
		/// Puts the class key and a colon in front of the name, so "Mood" looks up
		/// "Gameplay/Socializing/Relationship:Mood". The parameters are passed through for the
		/// localized text to fill in.
		/// </summary>
		private static string LocalizeString(string name, params object[] parameters)
		{
			return global::Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Socializing/Relationship:" + name, parameters);
		}

		/// <summary>
		/// Builds the pair state but does not add it to sAllRelationships; GetInternal does that
		/// afterwards. mSTC and mLTR must exist before the SocialComponents are told about the
		/// relationship and before HasInteractionBitSet reads the LTR below. UpdateLTR runs last,
		/// once the roommate, pet and previous-relationship fields are set.
		/// </summary>
		public Relationship(global::Sims3.Gameplay.CAS.SimDescription simDescriptionA, global::Sims3.Gameplay.CAS.SimDescription simDescriptionB)
		{
			this.SimDescriptionA = simDescriptionA;
			this.SimDescriptionB = simDescriptionB;
			this.mSTC = new ShortTermContext(simDescriptionA, simDescriptionB);
			this.mLTR = new LongTermRelationship(this);
			// A description with no CreatedSim (a sim not in the world) is skipped. Only sims that
			// are present get the relationship added to their SocialComponent.
			if (simDescriptionA.CreatedSim != null)
			{
				simDescriptionA.CreatedSim.SocialComponent.AddRelationship(this);
			}
			if (simDescriptionB.CreatedSim != null)
			{
				simDescriptionB.CreatedSim.SocialComponent.AddRelationship(this);
			}
			// The first argument is the sim who learns: B learns about A here, and A learns about
			// B on the next line.
			this.mWhatBHasLearnedAboutA = new global::Sims3.Gameplay.Socializing.InformationLearnedAboutSim(simDescriptionB, this);
			this.mWhatAHasLearnedAboutB = new global::Sims3.Gameplay.Socializing.InformationLearnedAboutSim(simDescriptionA, this);
			// Coworkers, and sims where one is the other's boss, know each other's career from the
			// start. This needs both sims to be in the world, because the occupation checks take
			// Sim objects.
			if ((simDescriptionA.CreatedSim != null) && (simDescriptionB.CreatedSim != null) && ((global::Sims3.Gameplay.Careers.Occupation.HaveCoworkerRelation(simDescriptionA.CreatedSim, simDescriptionB.CreatedSim) || global::Sims3.Gameplay.Careers.Occupation.HaveBossRelation(simDescriptionA.CreatedSim, simDescriptionB.CreatedSim))))
			{
				this.mWhatBHasLearnedAboutA.CareerKnown = true;
				this.mWhatAHasLearnedAboutB.CareerKnown = true;
			}
			// Reads the bit on the LTR created just above. If it is set, both sides start out
			// knowing each other's celebrity level.
			if (this.HasInteractionBitSet(global::Sims3.Gameplay.Socializing.LongTermRelationship.InteractionBits.CelebrityImpressed))
			{
				this.mWhatBHasLearnedAboutA.KnowsCelebrityLevel = true;
				this.mWhatAHasLearnedAboutB.KnowsCelebrityLevel = true;
			}
			// The pair counts as roommates when either sim is an NPC roommate. With no
			// RoommateManager the flag is false.
			if (global::Sims3.Gameplay.CAS.Household.RoommateManager != null)
			{
				this.Roommates = global::Sims3.Gameplay.CAS.Household.RoommateManager.IsNPCRoommate(simDescriptionA) || global::Sims3.Gameplay.CAS.Household.RoommateManager.IsNPCRoommate(simDescriptionB);
			}
			else
			{
				this.Roommates = false;
			}
			// True when either sim is not human. IsPetRel is readonly, so this choice is fixed for
			// the life of the object.
			this.IsPetRel = (!simDescriptionA.IsHuman || !simDescriptionB.IsHuman);
			// Starts the snapshot as a positive social in the Ok context, with zero liking on both
			// scales and no interaction bits.
			this.mPreviousRelationship = new global::Sims3.Gameplay.Socializing.Relationship.PreviousRelationship(true, global::Sims3.Gameplay.Socializing.ShortTermContextTypes.Ok, 0f, 0f, global::Sims3.Gameplay.Socializing.LongTermRelationship.InteractionBits.None);
			this.mLTR.UpdateLTR();
		}

		/// <summary>
		/// On load, a saved field named mProposer (a Sim) is sent here. It sets ProposerDesc only
		/// when that sim's description belongs to this pair and differs from the current one. A
		/// null proposer, or one outside the pair, leaves the value unchanged.
		/// </summary>
		[global::Sims3.SimIFace.LoadField("mProposer")]
		private void LoadFieldHiddenFlags(global::Sims3.Gameplay.Actors.Sim proposer)
		{
			if (proposer != null)
			{
				global::Sims3.Gameplay.CAS.SimDescription simDescription = proposer.SimDescription;
				if ((simDescription != this.mProposerDesc) && ((simDescription == this.SimDescriptionA) || (simDescription == this.SimDescriptionB)))
				{
					this.ProposerDesc = simDescription;
				}
			}
		}

		/// <summary>
		/// Creates an instance with none of the constructor's wiring: no STC, LTR or learned-info
		/// objects are made here.
		/// </summary>
		private Relationship() { }

		/// <summary>
		/// Checks the boss link in both directions. If either sim's boss is the other, both sides
		/// learn each other's career. It never sets the flags back to false.
		/// </summary>
		public void UpdateLearnedInfoForBoss()
		{
			if (((this.SimDescriptionA.CareerManager.Occupation != null) && (this.SimDescriptionA.CareerManager.Occupation.Boss == this.SimDescriptionB)) || ((this.SimDescriptionB.CareerManager.Occupation != null) && (this.SimDescriptionB.CareerManager.Occupation.Boss == this.SimDescriptionA)))
			{
				this.mWhatAHasLearnedAboutB.CareerKnown = true;
				this.mWhatBHasLearnedAboutA.CareerKnown = true;
			}
		}

		/// <summary>
		/// Compares CreatedSim references. Passing A's sim gives B's sim and the reverse; any other
		/// sim gives null. The result is also null when the other sim is not in the world.
		/// </summary>
		public global::Sims3.Gameplay.Actors.Sim GetOtherSim(global::Sims3.Gameplay.Actors.Sim s)
		{
			global::Sims3.Gameplay.Actors.Sim createdSim = this.SimDescriptionA.CreatedSim;
			global::Sims3.Gameplay.Actors.Sim createdSim2 = this.SimDescriptionB.CreatedSim;
			if (createdSim == s)
			{
				return createdSim2;
			}
			if (createdSim2 == s)
			{
				return createdSim;
			}
			return null;
		}

		/// <summary>
		/// Only checks for A. Any description other than A, including one outside the pair, returns
		/// A, so callers must pass one of the two sims.
		/// </summary>
		public global::Sims3.Gameplay.CAS.SimDescription GetOtherSimDescription(global::Sims3.Gameplay.CAS.SimDescription d)
		{
			if (this.SimDescriptionA == d)
			{
				return this.SimDescriptionB;
			}
			return this.SimDescriptionA;
		}

		/// <summary>
		/// Same rule as the overload above, but matched by id: any id other than A's returns A.
		/// </summary>
		public global::Sims3.Gameplay.CAS.SimDescription GetOtherSimDescription(ulong simDescriptionId)
		{
			if (this.SimDescriptionA.SimDescriptionId == simDescriptionId)
			{
				return this.SimDescriptionB;
			}
			return this.SimDescriptionA;
		}

		/// <summary>
		/// Goes through the id overload, so an id that is not in the pair returns A's id.
		/// </summary>
		public ulong GetOtherSimDescriptionId(global::Sims3.UI.CAS.IMiniSimDescription d)
		{
			return this.GetOtherSimDescription(d.SimDescriptionId).SimDescriptionId;
		}

		/// <summary>
		/// Refreshes the socializing UI for each sim that is in the world; a missing sim is
		/// skipped.
		/// </summary>
		public void UpdateSocializingUI()
		{
			global::Sims3.Gameplay.Actors.Sim createdSim = this.SimDescriptionA.CreatedSim;
			global::Sims3.Gameplay.Actors.Sim createdSim2 = this.SimDescriptionB.CreatedSim;
			if (createdSim != null)
			{
				createdSim.SocialComponent.UpdateSocializingUI();
			}
			if (createdSim2 != null)
			{
				createdSim2.SocialComponent.UpdateSocializingUI();
			}
		}

		/// <summary>
		/// True if at least one in-world sim is the active sim. Sims without a CreatedSim count as
		/// not active.
		/// </summary>
		public bool EitherSimIsPlayerSim()
		{
			global::Sims3.Gameplay.Actors.Sim createdSim = this.SimDescriptionA.CreatedSim;
			global::Sims3.Gameplay.Actors.Sim createdSim2 = this.SimDescriptionB.CreatedSim;
			return ((createdSim != null) && createdSim.IsActiveSim) || ((createdSim2 != null) && createdSim2.IsActiveSim);
		}

		/// <summary>
		/// Checks A first, so when both sims are selectable A is returned.
		/// </summary>
		public global::Sims3.Gameplay.Actors.Sim GetASelectableSimIfAny()
		{
			global::Sims3.Gameplay.Actors.Sim createdSim = this.SimDescriptionA.CreatedSim;
			if ((createdSim != null) && createdSim.IsSelectable)
			{
				return createdSim;
			}
			createdSim = this.SimDescriptionB.CreatedSim;
			if ((createdSim != null) && createdSim.IsSelectable)
			{
				return createdSim;
			}
			return null;
		}

		public bool AreFriendsOrRomantic()
		{
			return (this.AreFriends() || this.AreRomantic());
		}

		/// <summary>
		/// Decided by the LTRData row for the current LTR, not by liking directly.
		/// </summary>
		public bool AreFriends()
		{
			return global::Sims3.Gameplay.Socializing.LTRData.Get(this.LTR.CurrentLTR).IsFriendly;
		}

		public bool AreEnemies()
		{
			return global::Sims3.Gameplay.Socializing.LTRData.Get(this.LTR.CurrentLTR).IsEnemy;
		}

		/// <summary>
		/// A relationship with no romance visibility state has never been romantic by this measure,
		/// so AreRomantic and WasRomantic are both false. With a state present, exactly one of them
		/// is true.
		/// </summary>
		public bool AreRomantic()
		{
			if (this.RomanceVisibilityState != null)
			{
				return this.RomanceVisibilityState.IsActive;
			}
			return false;
		}

		public bool WasRomantic()
		{
			if (this.RomanceVisibilityState != null)
			{
				return !this.RomanceVisibilityState.IsActive;
			}
			return false;
		}

		/// <summary>
		/// Returns the LTR liking value as the rating.
		/// </summary>
		public float GetCareerRating()
		{
			return this.mLTR.Liking;
		}

		/// <summary>
		/// Read from the LTRData row for the current LTR state.
		/// </summary>
		public float GetVisitorPriveleges()
		{
			return global::Sims3.Gameplay.Socializing.LTRData.Get(this.mLTR.CurrentLTR).VisitorPriveleges;
		}

		/// <summary>
		/// Records whether HasMet was clear before setting it. That way the kMetSim events fire
		/// only the first time the pair meets. Each in-world sim gets one event naming the other
		/// sim's description.
		/// </summary>
		public void UpdateKnown()
		{
			bool flag = (this.LTR.LTRInteractionBits & global::Sims3.Gameplay.Socializing.LongTermRelationship.InteractionBits.HasMet) == global::Sims3.Gameplay.Socializing.LongTermRelationship.InteractionBits.None;
			this.LTR.AddInteractionBit(global::Sims3.Gameplay.Socializing.LongTermRelationship.InteractionBits.HasMet);
			if (flag)
			{
				global::Sims3.Gameplay.Actors.Sim createdSim = this.SimDescriptionA.CreatedSim;
				if (createdSim != null)
				{
					global::Sims3.Gameplay.EventSystem.EventTracker.SendEvent(new global::Sims3.Gameplay.EventSystem.SimDescriptionTargetEvent(global::Sims3.Gameplay.EventSystem.EventTypeId.kMetSim, createdSim, this.SimDescriptionB));
				}
				global::Sims3.Gameplay.Actors.Sim createdSim2 = this.SimDescriptionB.CreatedSim;
				if (createdSim2 != null)
				{
					global::Sims3.Gameplay.EventSystem.EventTracker.SendEvent(new global::Sims3.Gameplay.EventSystem.SimDescriptionTargetEvent(global::Sims3.Gameplay.EventSystem.EventTypeId.kMetSim, createdSim2, this.SimDescriptionA));
				}
			}
		}

		/// <summary>
		/// Runs MakeAcquaintances first, so a forced state always comes with HasMet, the lot
		/// knowledge and the map tags.
		/// </summary>
		public void ForceChangeState(global::Sims3.UI.Controller.LongTermRelationshipTypes ltr)
		{
			this.MakeAcquaintances();
			this.LTR.ForceChangeState(ltr);
		}

		/// <summary>
		/// Does nothing once HasMet is set. On first meeting it calls UpdateKnown. If both sims are
		/// in the world and live on different lots, each learns the other's home lot, and then map
		/// tags are added both ways.
		/// </summary>
		public void MakeAcquaintances()
		{
			if ((this.LTR.LTRInteractionBits & global::Sims3.Gameplay.Socializing.LongTermRelationship.InteractionBits.HasMet) == global::Sims3.Gameplay.Socializing.LongTermRelationship.InteractionBits.None)
			{
				this.UpdateKnown();
				global::Sims3.Gameplay.Actors.Sim createdSim = this.SimDescriptionA.CreatedSim;
				global::Sims3.Gameplay.Actors.Sim createdSim2 = this.SimDescriptionB.CreatedSim;
				if ((createdSim != null) && (createdSim2 != null))
				{
					global::Sims3.Gameplay.Core.Lot lotHome = createdSim.LotHome;
					global::Sims3.Gameplay.Core.Lot lotHome2 = createdSim2.LotHome;
					if (lotHome != lotHome2)
					{
						createdSim.Autonomy.AddLotKnownAbout(lotHome2);
						createdSim2.Autonomy.AddLotKnownAbout(lotHome);
					}
					global::Sims3.Gameplay.Socializing.Relationship.AddMapTags(createdSim, createdSim2);
				}
			}
		}

		/// <summary>
		/// Returns what the other sim knows about target. Any target other than A gets
		/// mWhatAHasLearnedAboutB, so target must be one of the pair.
		/// </summary>
		public global::Sims3.Gameplay.Socializing.InformationLearnedAboutSim InformationAbout(global::Sims3.Gameplay.Actors.Sim target)
		{
			if (target.SimDescription == this.SimDescriptionA)
			{
				return this.mWhatBHasLearnedAboutA;
			}
			return this.mWhatAHasLearnedAboutB;
		}

		/// <summary>
		/// Same rule as the Sim overload, compared by description reference.
		/// </summary>
		public global::Sims3.Gameplay.Socializing.InformationLearnedAboutSim InformationAbout(global::Sims3.Gameplay.CAS.SimDescription targetDesc)
		{
			if (targetDesc == this.SimDescriptionA)
			{
				return this.mWhatBHasLearnedAboutA;
			}
			return this.mWhatAHasLearnedAboutB;
		}

		/// <summary>
		/// An Observant sim learns a batch of traits the first time the target is observed. Then
		/// one more fact is tried: if the target is teen or older and the partner is still unknown,
		/// a coin flip can reveal the partner; otherwise a random trait is tried. The return value
		/// reports only that second step, not the Observant batch.
		/// </summary>
		public bool ConsiderLearningAboutTargetSim(global::Sims3.Gameplay.Actors.Sim sim, global::Sims3.Gameplay.Actors.Sim targetSim)
		{
			global::Sims3.Gameplay.Socializing.InformationLearnedAboutSim informationLearnedAboutSim = this.InformationAbout(targetSim);
			bool flag = false;
			// HasBeenObserved guards the batch, assuming LearnXTraits marks the target as
			// observed.
			if (sim.HasTrait(global::Sims3.Gameplay.ActorSystems.TraitNames.Observant) && !informationLearnedAboutSim.HasBeenObserved)
			{
				informationLearnedAboutSim.LearnXTraits(sim, targetSim, global::Sims3.Gameplay.TuningValues.TraitTuning.ObservantNumTraitsToLearn);
			}
			if (!informationLearnedAboutSim.PartnerKnown && targetSim.SimDescription.TeenOrAbove && global::Sims3.Gameplay.Core.RandomUtil.CoinFlip())
			{
				informationLearnedAboutSim.PartnerKnown = true;
				flag = true;
			}
			else
			{
				flag = informationLearnedAboutSim.LearnRandomTrait(sim.SimDescription, targetSim.SimDescription, 100, false, true);
			}
			return flag;
		}

		/// <summary>
		/// Returns false only when every category that LearnAnythingAboutTargetSim could offer is
		/// already known, so the two methods must change together. Alma mater counts only with EP4
		/// or EP9 installed, degrees only with EP9, the sign is skipped for IsEP11Bot targets, and
		/// wealth matters only for a rich target. Any gap on that chain falls through to true.
		/// </summary>
		public bool CanLearnAnythingAboutTargetSim(global::Sims3.Gameplay.CAS.SimDescription targetSim)
		{
			global::Sims3.Gameplay.Socializing.InformationLearnedAboutSim informationLearnedAboutSim = this.InformationAbout(targetSim);
			if ((!global::Sims3.SimIFace.GameUtils.IsInstalled(global::Sims3.SimIFace.ProductVersion.EP4) && !global::Sims3.SimIFace.GameUtils.IsInstalled(global::Sims3.SimIFace.ProductVersion.EP9)) || informationLearnedAboutSim.AlmaMaterKnown)
			{
				if (informationLearnedAboutSim.CareerKnown && informationLearnedAboutSim.PartnerKnown)
				{
					if (targetSim.IsEP11Bot || informationLearnedAboutSim.SignKnown)
					{
						if (informationLearnedAboutSim.IsRichKnown || !targetSim.IsRich)
						{
							if (!informationLearnedAboutSim.CanSimLearnAnyMoreTraits(targetSim))
							{
								if (!global::Sims3.SimIFace.GameUtils.IsInstalled(global::Sims3.SimIFace.ProductVersion.EP9) || informationLearnedAboutSim.KnowsAllDegrees(targetSim))
								{
									return false;
								}
							}
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Builds a list of the categories still unknown, picks one at random with equal weight and
		/// learns it. Example: if only career and sign are unknown, each has a one-in-two chance.
		/// Returns false only when the list is empty.
		/// </summary>
		public bool LearnAnythingAboutTargetSim(global::Sims3.Gameplay.CAS.SimDescription sim, global::Sims3.Gameplay.CAS.SimDescription targetSim)
		{
			global::Sims3.Gameplay.Socializing.InformationLearnedAboutSim informationLearnedAboutSim = this.InformationAbout(targetSim);
			global::System.Collections.Generic.List<global::Sims3.Gameplay.Socializing.LearnableInformationType> list = new global::System.Collections.Generic.List<global::Sims3.Gameplay.Socializing.LearnableInformationType>();
			if (global::Sims3.SimIFace.GameUtils.IsInstalled(global::Sims3.SimIFace.ProductVersion.EP4) || global::Sims3.SimIFace.GameUtils.IsInstalled(global::Sims3.SimIFace.ProductVersion.EP9))
			{
				if (!informationLearnedAboutSim.AlmaMaterKnown)
				{
					list.Add(global::Sims3.Gameplay.Socializing.LearnableInformationType.AlmaMater);
				}
			}

			if (!informationLearnedAboutSim.CareerKnown)
			{
				list.Add(global::Sims3.Gameplay.Socializing.LearnableInformationType.Career);
			}
			if (global::Sims3.SimIFace.GameUtils.IsInstalled(global::Sims3.SimIFace.ProductVersion.EP9) && !informationLearnedAboutSim.KnowsAllDegrees(targetSim))
			{
				list.Add(global::Sims3.Gameplay.Socializing.LearnableInformationType.Degrees);
			}
			if (!informationLearnedAboutSim.PartnerKnown)
			{
				list.Add(global::Sims3.Gameplay.Socializing.LearnableInformationType.Relationships);
			}
			if (!targetSim.IsEP11Bot && !informationLearnedAboutSim.SignKnown)
			{
				list.Add(global::Sims3.Gameplay.Socializing.LearnableInformationType.Sign);
			}
			if (informationLearnedAboutSim.CanSimLearnAnyMoreTraits(targetSim))
			{
				list.Add(global::Sims3.Gameplay.Socializing.LearnableInformationType.Traits);
			}
			if (!informationLearnedAboutSim.IsRichKnown && targetSim.IsRich)
			{
				list.Add(global::Sims3.Gameplay.Socializing.LearnableInformationType.Wealth);
			}
			if (list.Count > 0)
			{
				// Degrees and Traits reveal one item per call, so those categories can stay on the
				// list for later calls. The other cases set a flag and leave the list for good.
				global::Sims3.Gameplay.Socializing.LearnableInformationType randomObjectFromList = global::Sims3.Gameplay.Core.RandomUtil.GetRandomObjectFromList<global::Sims3.Gameplay.Socializing.LearnableInformationType>(list);
				switch (randomObjectFromList)
				{
					case global::Sims3.Gameplay.Socializing.LearnableInformationType.AlmaMater:
						informationLearnedAboutSim.AlmaMaterKnown = true;
						break;
					case global::Sims3.Gameplay.Socializing.LearnableInformationType.Career:
						informationLearnedAboutSim.CareerKnown = true;
						break;
					case global::Sims3.Gameplay.Socializing.LearnableInformationType.CelebrityLevel:
						informationLearnedAboutSim.KnowsCelebrityLevel = true;
						break;
					case global::Sims3.Gameplay.Socializing.LearnableInformationType.Degrees:
						informationLearnedAboutSim.LearnAboutRandomDegree(targetSim);
						break;
					case global::Sims3.Gameplay.Socializing.LearnableInformationType.Relationships:
						informationLearnedAboutSim.PartnerKnown = true;
						break;
					case global::Sims3.Gameplay.Socializing.LearnableInformationType.Sign:
						informationLearnedAboutSim.SignKnown = true;
						break;
					case global::Sims3.Gameplay.Socializing.LearnableInformationType.Traits:
						informationLearnedAboutSim.LearnRandomTrait(sim, targetSim, 100, false, true);
						break;
					case global::Sims3.Gameplay.Socializing.LearnableInformationType.Wealth:
						informationLearnedAboutSim.IsRichKnown = true;
						break;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Does nothing unless sim is the active sim. The rule's left side decides which single
		/// kind of fact is learned. Its right side then adds any traits it names for either sim.
		/// </summary>
		public void ConsiderLearningAboutTargetSim(global::Sims3.Gameplay.Actors.Sim sim, global::Sims3.Gameplay.Actors.Sim targetSim, global::Sims3.Gameplay.Socializing.SocialRule bestEffect)
		{
			global::Sims3.Gameplay.Socializing.InformationLearnedAboutSim informationLearnedAboutSim = this.InformationAbout(targetSim);
			if (sim.IsActiveSim)
			{
				if (sim.HasTrait(global::Sims3.Gameplay.ActorSystems.TraitNames.Observant) && !informationLearnedAboutSim.HasBeenObserved)
				{
					informationLearnedAboutSim.LearnXTraits(sim, targetSim, global::Sims3.Gameplay.TuningValues.TraitTuning.ObservantNumTraitsToLearn);
				}
				// Only a negative TargetMood other than -101 shows the mood notification. Zero and
				// positive values show nothing.
				if ((bestEffect.LHS.TargetMood != -101) && (bestEffect.LHS.TargetMood < 0))
				{
					string text = global::Sims3.Gameplay.Socializing.Relationship.LocalizeString("Mood", new object[]
					{
						targetSim
					});
					global::Sims3.UI.StyledNotification.Format format = new global::Sims3.UI.StyledNotification.Format(text, global::Sims3.SimIFace.ObjectGuid.InvalidObjectGuid, targetSim.ObjectId, global::Sims3.UI.StyledNotification.NotificationStyle.kGameMessagePositive);
					global::Sims3.UI.StyledNotification.Show(format);
				}
				// A rule that needs a partner reveals the partner and shows a notice, but only the
				// first time. The else chain below runs only for rules without that requirement,
				// and in it only the first branch that applies runs.
				if (bestEffect.LHS.Partner == global::Sims3.Gameplay.Socializing.MaybeBool.True)
				{
					if (!informationLearnedAboutSim.PartnerKnown)
					{
						string text2 = global::Sims3.Gameplay.Socializing.Relationship.LocalizeString("LearnedPartnerText", new object[]
						{
							sim,
							targetSim
						});
						global::Sims3.UI.StyledNotification.Format format2 = new global::Sims3.UI.StyledNotification.Format(text2, global::Sims3.SimIFace.ObjectGuid.InvalidObjectGuid, targetSim.ObjectId, global::Sims3.UI.StyledNotification.NotificationStyle.kGameMessagePositive);
						global::Sims3.UI.StyledNotification.Show(format2);
						informationLearnedAboutSim.PartnerKnown = true;
					}
				}
				else
				{
					if (bestEffect.LHS.TargetTraits != null)
					{
						foreach (global::Sims3.Gameplay.Utilities.Pair<global::Sims3.Gameplay.ActorSystems.TraitNames, bool> current in bestEffect.LHS.TargetTraits)
						{
							global::Sims3.Gameplay.ActorSystems.TraitNames first;
							first = current.First;
							// Looks for a trait the rule lists as wanted (Second is true) that the
							// target has and that is not yet known. The break stops after one, so
							// each call reveals at most one trait.
							if (current.Second && targetSim.TraitManager.HasElement(first) && !informationLearnedAboutSim.KnowsTrait(first))
							{
								informationLearnedAboutSim.LearnTrait(first, sim.SimDescription, targetSim.SimDescription);
								break;
							}
						}
					}
					else if (bestEffect.LHS.TargetIncreasedEffectiveness != SocialManager.SocialEffectiveness.None)
					{
						// Reveals the first of the target's traits, in TraitManager order, that
						// boosts the social's effectiveness type and is still unknown.
						foreach (global::Sims3.Gameplay.ActorSystems.Trait current2 in targetSim.TraitManager.List)
						{
							if (((current2.IncreasedEffectiveness != null) && current2.IncreasedEffectiveness.Contains(bestEffect.LHS.TargetIncreasedEffectiveness)) && !informationLearnedAboutSim.KnowsTrait(current2.Guid))
							{
								informationLearnedAboutSim.LearnTrait(current2.Guid, sim.SimDescription, targetSim.SimDescription);
								break;
							}
						}
					}
					else if (bestEffect.LHS.TargetReducedEffectiveness != SocialManager.SocialEffectiveness.None)
					{
						// Same as the branch above, but for traits that reduce the effectiveness
						// type.
						foreach (global::Sims3.Gameplay.ActorSystems.Trait current3 in targetSim.TraitManager.List)
						{
							if (((current3.ReducedEffectiveness != null) && current3.ReducedEffectiveness.Contains(bestEffect.LHS.TargetReducedEffectiveness)) && !informationLearnedAboutSim.KnowsTrait(current3.Guid))
							{
								informationLearnedAboutSim.LearnTrait(current3.Guid, sim.SimDescription, targetSim.SimDescription);
								break;
							}
						}
					}
					else if (bestEffect.RHS.LearnRandomTrait && sim.IsActiveSim)
					{
						// Wealth is tried first. A random trait is tried only when wealth was not
						// learned, so one social never reveals both.
						bool flag = informationLearnedAboutSim.ConsiderLearningWhetherSimIsRich(sim.SimDescription, targetSim.SimDescription, bestEffect.RHS.IntimacyLevel);
						if (!flag)
						{
							informationLearnedAboutSim.ConsiderLearningRandomTrait(sim.SimDescription, targetSim.SimDescription, bestEffect.RHS.IntimacyLevel);
						}
					}
				}
				// The direction is reversed here: InformationAbout(sim) is what the target knows
				// about the actor. So the learner and the subject are swapped in the LearnTrait
				// call. Every listed trait the actor really has is revealed, not just one.
				global::System.Collections.Generic.List<global::Sims3.Gameplay.ActorSystems.TraitNames> actorTraitsLearned = bestEffect.RHS.ActorTraitsLearned;
				if ((actorTraitsLearned != null) && (actorTraitsLearned.Count > 0))
				{
					global::Sims3.Gameplay.Socializing.InformationLearnedAboutSim informationLearnedAboutSim2 = this.InformationAbout(sim);
					foreach (global::Sims3.Gameplay.ActorSystems.TraitNames current4 in actorTraitsLearned)
					{
						if (sim.TraitManager.HasElement(current4))
						{
							informationLearnedAboutSim2.LearnTrait(current4, targetSim.SimDescription, sim.SimDescription);
						}
					}
				}
				// Every listed trait the target really has is revealed to the actor; traits it
				// lacks are skipped.
				global::System.Collections.Generic.List<global::Sims3.Gameplay.ActorSystems.TraitNames> targetTraitsLearned = bestEffect.RHS.TargetTraitsLearned;
				if ((targetTraitsLearned != null) && (targetTraitsLearned.Count > 0))
				{
					foreach (global::Sims3.Gameplay.ActorSystems.TraitNames current5 in targetTraitsLearned)
					{
						if (targetSim.TraitManager.HasElement(current5))
						{
							informationLearnedAboutSim.LearnTrait(current5, sim.SimDescription, targetSim.SimDescription);
						}
					}
				}
			}
		}

		/// <summary>
		/// Only for the active sim. The partner is handled only when no random trait was learned,
		/// the partner is still unknown and the target is teen or older. The notice appears only
		/// when the target has a partner, but PartnerKnown is set either way, so a sim with no
		/// partner is also marked as known.
		/// </summary>
		public void ConsiderLearningAboutTargetSim(global::Sims3.Gameplay.Actors.Sim sim, global::Sims3.Gameplay.Actors.Sim targetSim, int intimacyLevel)
		{
			global::Sims3.Gameplay.Socializing.InformationLearnedAboutSim informationLearnedAboutSim = this.InformationAbout(targetSim);
			if (sim.IsActiveSim && !informationLearnedAboutSim.ConsiderLearningRandomTrait(sim.SimDescription, targetSim.SimDescription, intimacyLevel) && (!informationLearnedAboutSim.PartnerKnown && targetSim.SimDescription.TeenOrAbove))
			{
				if (targetSim.Partner != null)
				{
					string text = global::Sims3.Gameplay.Socializing.Relationship.LocalizeString("LearnedPartnerText", new object[]
					{
						sim,
						targetSim
					});
					global::Sims3.UI.StyledNotification.Format format = new global::Sims3.UI.StyledNotification.Format(text, global::Sims3.SimIFace.ObjectGuid.InvalidObjectGuid, targetSim.ObjectId, global::Sims3.UI.StyledNotification.NotificationStyle.kGameMessagePositive);
					global::Sims3.UI.StyledNotification.Show(format);
					informationLearnedAboutSim.PartnerKnown = true;
				}
				else
				{
					informationLearnedAboutSim.PartnerKnown = true;
				}
			}
		}

		/// <summary>
		/// Gives "&lt;A, B&gt;", using each description's own ToString.
		/// </summary>
		public override string ToString()
		{
			return string.Concat(new string[]
			{
				"<",
				this.SimDescriptionA.ToString(),
				", ",
				this.SimDescriptionB.ToString(),
				">"
			});
		}

		/// <summary>
		/// The STC is updated first, so LTR liking moves according to the context this social just
		/// produced, with a multiplier of 1. Also marks the current time as the last talk.
		/// </summary>
		public void UpdateSTCAndLTR(global::Sims3.Gameplay.Actors.Sim sim, global::Sims3.Gameplay.Actors.Sim targetSim, global::Sims3.Gameplay.Socializing.CommodityTypes commodity, float amount)
		{
			this.mSTC.Update(sim, targetSim, commodity, amount);
			this.mLTR.UpdateLikingFromSTC(this.mSTC.CurrentSTC, 1f);
			this.WhenLastTalked = global::Sims3.Gameplay.Utilities.SimClock.CurrentTime();
		}

		/// <summary>
		/// Changes only the short-term context; liking is left alone. It still resets
		/// WhenLastTalked, which GetWhenLastTalked reports.
		/// </summary>
		public void UpdateSTCFromOutsideConversation(global::Sims3.Gameplay.CAS.SimDescription perceivedSim, global::Sims3.Gameplay.CAS.SimDescription perceivingSim, global::Sims3.Gameplay.Socializing.CommodityTypes commodity, float amount)
		{
			this.mSTC.Update(perceivedSim, perceivingSim, commodity, amount);
			this.WhenLastTalked = global::Sims3.Gameplay.Utilities.SimClock.CurrentTime();
		}

		/// <summary>
		/// Unwraps both sims to descriptions and uses the overload above.
		/// </summary>
		public void UpdateSTCFromOutsideConversation(global::Sims3.Gameplay.Actors.Sim perceivedSim, global::Sims3.Gameplay.Actors.Sim perceivingSim, global::Sims3.Gameplay.Socializing.CommodityTypes commodity, float amount)
		{
			this.UpdateSTCFromOutsideConversation(perceivedSim.SimDescription, perceivingSim.SimDescription, commodity, amount);
		}

		/// <summary>
		/// Adds three parts: the STC threshold, the LTR threshold, and a term for how many favors
		/// requestee has already been asked. Example: 10 from the STC, -5 from the LTR and 3 from
		/// favors give 8.
		/// </summary>
		public float GetMoodThresholdToAcceptRequest(global::Sims3.Gameplay.Actors.Sim requestee)
		{
			float moodThresholdForAcceptRequest = global::Sims3.Gameplay.Socializing.STCData.Get(this.STC.CurrentSTC).MoodThresholdForAcceptRequest;
			float moodThresholdForAcceptRequest2 = global::Sims3.Gameplay.Socializing.LTRData.Get(this.LTR.CurrentLTR).MoodThresholdForAcceptRequest;
			float b = requestee.SocialComponent.MoodThresholdBasedOnNumFavorsAlreadyRequested();
			float result = moodThresholdForAcceptRequest + moodThresholdForAcceptRequest2 + b;
			return result;
		}

		/// <summary>
		/// Goes through every relationship of d. For any pair with an invalid description it builds
		/// text listing both full names, each marked (Valid) or (Invalid). Get also creates an
		/// empty inner map for d if none existed.
		/// </summary>
		public static void ValidateRelationships(global::Sims3.Gameplay.CAS.SimDescription d)
		{
			global::System.Collections.Generic.IEnumerable<global::Sims3.Gameplay.Socializing.Relationship> enumerable = global::Sims3.Gameplay.Socializing.Relationship.Get(d);
			foreach (global::Sims3.Gameplay.Socializing.Relationship current in enumerable)
			{
				global::Sims3.Gameplay.CAS.SimDescription simDescriptionA = current.SimDescriptionA;
				global::Sims3.Gameplay.CAS.SimDescription simDescriptionB = current.SimDescriptionB;
				if (!simDescriptionA.IsValidDescription || !simDescriptionB.IsValidDescription)
				{
					string text = "Trying to get a relationship where one Sim is Invalid. Sims:";
					text = text + "\n" + simDescriptionA.FullName;
					if (simDescriptionA.IsValidDescription)
					{
						text += ": (Valid)";
					}
					else
					{
						text += ": (Invalid)";
					}
					text = text + "\n" + simDescriptionB.FullName;
					if (simDescriptionB.IsValidDescription)
					{
						text += ": (Valid)";
					}
					else
					{
						text += ": (Invalid)";
					}
				}
			}
		}

		/// <summary>
		/// s is the sim asking. The method finds the other sim and returns a new list of the traits
		/// s knows about them, so callers may change the result. If nothing is found, the list is
		/// empty.
		/// </summary>
		public global::System.Collections.Generic.List<global::Sims3.Gameplay.ActorSystems.TraitNames> KnownTraits(global::Sims3.UI.CAS.IMiniSimDescription s)
		{
			global::Sims3.Gameplay.CAS.SimDescription otherSimDescription = this.GetOtherSimDescription(s.SimDescriptionId);
			if (otherSimDescription != null)
			{
				global::Sims3.Gameplay.Socializing.InformationLearnedAboutSim informationLearnedAboutSim = this.InformationAbout(otherSimDescription);
				if (informationLearnedAboutSim != null)
				{
					return new global::System.Collections.Generic.List<global::Sims3.Gameplay.ActorSystems.TraitNames>(informationLearnedAboutSim.Traits);
				}
			}
			return new global::System.Collections.Generic.List<global::Sims3.Gameplay.ActorSystems.TraitNames>();
		}

		/// <summary>
		/// False when there is no LTR yet, so it is safe to call from the constructor path.
		/// </summary>
		public bool HasInteractionBitSet(global::Sims3.Gameplay.Socializing.LongTermRelationship.InteractionBits bit)
		{
			return this.LTR != null && this.LTR.HasInteractionBit(bit);
		}

		/// <summary>
		/// The flag keeps DecayAll from decaying this pair. An existing Partner, Fiancee or Spouse
		/// state is kept; any other state is forced to RomanticInterest. Liking is then set to 100.
		/// </summary>
		public void GenieWishForLove()
		{
			this.mIsGenieWishRelationship = true;
			if (this.mLTR.CurrentLTR != global::Sims3.UI.Controller.LongTermRelationshipTypes.Spouse && this.mLTR.CurrentLTR != global::Sims3.UI.Controller.LongTermRelationshipTypes.Fiancee && this.mLTR.CurrentLTR != global::Sims3.UI.Controller.LongTermRelationshipTypes.Partner)
			{
				this.ForceChangeState(global::Sims3.UI.Controller.LongTermRelationshipTypes.RomanticInterest);
			}
			this.LTR.SetLiking(100f);
		}

		public global::Sims3.Gameplay.CAS.SimDescription ProposerDesc
		{
			get
			{
				return this.mProposerDesc;
			}
			set
			{
				this.mProposerDesc = value;
			}
		}

		public global::Sims3.Gameplay.Socializing.ShortTermContext STC
		{
			get
			{
				return this.mSTC;
			}
		}

		/// <summary>
		/// Falls back to Ok when mSTC is null; it never returns Undefined for that case.
		/// </summary>
		public global::Sims3.Gameplay.Socializing.ShortTermContextTypes CurrentSTC
		{
			get
			{
				if (this.mSTC != null)
				{
					return this.mSTC.CurrentSTC;
				}
				return global::Sims3.Gameplay.Socializing.ShortTermContextTypes.Ok;
			}
		}

		public global::Sims3.Gameplay.Socializing.LongTermRelationship LTR
		{
			get
			{
				return this.mLTR;
			}
		}

		public global::Sims3.Gameplay.Utilities.DateAndTime WhenLastTalked
		{
			get
			{
				return this.mWhenLastTalked;
			}
			set
			{
				this.mWhenLastTalked = value;
			}
		}

		/// <summary>
		/// Uses Get without creation, so asking never creates a pair. With no relationship it
		/// returns the current time minus a fixed DateAndTime(48, 0, 0), so callers see an old
		/// time.
		/// </summary>
		public static global::Sims3.Gameplay.Utilities.DateAndTime GetWhenLastTalked(global::Sims3.Gameplay.Actors.Sim a, global::Sims3.Gameplay.Actors.Sim b)
		{
			global::Sims3.Gameplay.Socializing.Relationship relationship = global::Sims3.Gameplay.Socializing.Relationship.Get(a, b, false);
			if (relationship == null)
			{
				return global::Sims3.Gameplay.Utilities.SimClock.CurrentTime() - new global::Sims3.Gameplay.Utilities.DateAndTime(48, 0, 0);
			}
			return relationship.WhenLastTalked;
		}

		public global::Sims3.Gameplay.Socializing.Relationship.PreviousRelationship PreviousRelationshipAttributes
		{
			get
			{
				return this.mPreviousRelationship;
			}
		}

		public void SetMarriedInGame()
		{
			this.mMarriedInGame = true;
		}

		public bool MarriedInGame
		{
			get
			{
				return this.mMarriedInGame;
			}
		}

		/// <summary>
		/// Gives Undefined when the LTR is missing. The static GetLongTermRelationship gives
		/// Stranger for a missing relationship instead.
		/// </summary>
		public global::Sims3.UI.Controller.LongTermRelationshipTypes CurrentLTR
		{
			get
			{
				if (this.LTR != null)
				{
					return this.LTR.CurrentLTR;
				}
				return global::Sims3.UI.Controller.LongTermRelationshipTypes.Undefined;
			}
		}

		public float CurrentLTRLiking
		{
			get
			{
				if (this.LTR != null)
				{
					return this.LTR.Liking;
				}
				return 0f;
			}
		}

		/// <summary>
		/// PositiveInfinity means the score was never computed, and it must not count as attracted.
		/// Example: with a threshold of 70, a score of 74 is attracted and 69 is not.
		/// </summary>
		public bool AreAttracted
		{
			get
			{
				return ((this.AttractionScore != float.PositiveInfinity) && (this.AttractionScore >= global::Sims3.Gameplay.Socializing.Relationship.kAttractionThreshold));
			}
		}

		public static bool AreStrangers(global::Sims3.Gameplay.Actors.Sim simA, global::Sims3.Gameplay.Actors.Sim simB)
		{
			return global::Sims3.Gameplay.Socializing.Relationship.AreStrangers(simA.SimDescription, simB.SimDescription);
		}

		/// <summary>
		/// A pair with no relationship, or one that cannot be looked up (same sim or invalid
		/// description), counts as strangers.
		/// </summary>
		public static bool AreStrangers(global::Sims3.Gameplay.CAS.SimDescription simA, global::Sims3.Gameplay.CAS.SimDescription simB)
		{
			global::Sims3.Gameplay.Socializing.Relationship relationship = global::Sims3.Gameplay.Socializing.Relationship.Get(simA, simB, false);
			return relationship == null || relationship.LTR.CurrentLTR == global::Sims3.UI.Controller.LongTermRelationshipTypes.Stranger;
		}

		/// <summary>
		/// Needs an existing relationship that is neither an enemy state by LTRData nor Stranger.
		/// </summary>
		public static bool AreAcquaintedOrBetter(global::Sims3.Gameplay.Actors.Sim simA, global::Sims3.Gameplay.Actors.Sim simB)
		{
			global::Sims3.Gameplay.Socializing.Relationship relationship = global::Sims3.Gameplay.Socializing.Relationship.Get(simA, simB, false);
			return relationship != null && !relationship.AreEnemies() && relationship.LTR.CurrentLTR != global::Sims3.UI.Controller.LongTermRelationshipTypes.Stranger;
		}

		/// <summary>
		/// True only for Fiancee or Spouse; Partner does not count.
		/// </summary>
		public static bool AreFianceeOrSpouse(global::Sims3.Gameplay.Actors.Sim simA, global::Sims3.Gameplay.Actors.Sim simB)
		{
			global::Sims3.Gameplay.Socializing.Relationship relationship = global::Sims3.Gameplay.Socializing.Relationship.Get(simA, simB, false);
			if (relationship != null)
			{
				global::Sims3.UI.Controller.LongTermRelationshipTypes currentLTR = relationship.LTR.CurrentLTR;
				if (currentLTR == global::Sims3.UI.Controller.LongTermRelationshipTypes.Fiancee || currentLTR == global::Sims3.UI.Controller.LongTermRelationshipTypes.Spouse)
				{
					return true;
				}
			}
			return false;
		}

		public static global::Sims3.UI.Controller.LongTermRelationshipTypes GetLongTermRelationship(global::Sims3.Gameplay.Actors.Sim simA, global::Sims3.Gameplay.Actors.Sim simB)
		{
			return global::Sims3.Gameplay.Socializing.Relationship.GetLongTermRelationship(simA.SimDescription, simB.SimDescription);
		}

		/// <summary>
		/// A missing relationship is reported as Stranger without creating one.
		/// </summary>
		public static global::Sims3.UI.Controller.LongTermRelationshipTypes GetLongTermRelationship(global::Sims3.Gameplay.CAS.SimDescription simA, global::Sims3.Gameplay.CAS.SimDescription simB)
		{
			global::Sims3.Gameplay.Socializing.Relationship relationship = global::Sims3.Gameplay.Socializing.Relationship.Get(simA, simB, false);
			if (relationship == null)
			{
				return global::Sims3.UI.Controller.LongTermRelationshipTypes.Stranger;
			}
			return relationship.LTR.CurrentLTR;
		}

		/// <summary>
		/// Each pair is stored under both sims, so the id test visits each pair once, from its
		/// lower-id side. The key list is copied before the loop. Pairs in the same household or
		/// related by blood learn each other's info.
		/// </summary>
		public static void LearnInfoAboutHouseholdsAndRelatives()
		{
			foreach (global::System.Collections.Generic.KeyValuePair<global::Sims3.Gameplay.CAS.SimDescription, global::System.Collections.Generic.Dictionary<global::Sims3.Gameplay.CAS.SimDescription, global::Sims3.Gameplay.Socializing.Relationship>> current in global::Sims3.Gameplay.Socializing.Relationship.sAllRelationships)
			{
				global::Sims3.Gameplay.CAS.SimDescription key = current.Key;
				global::System.Collections.Generic.List<global::Sims3.Gameplay.CAS.SimDescription> list2 = new global::System.Collections.Generic.List<global::Sims3.Gameplay.CAS.SimDescription>(current.Value.Keys);
				foreach (global::Sims3.Gameplay.CAS.SimDescription current2 in list2)
				{
					if (key.SimDescriptionId < current2.SimDescriptionId)
					{
						global::Sims3.Gameplay.Socializing.Relationship relationship = current.Value[current2];
						if ((relationship.SimDescriptionA.Household == relationship.SimDescriptionB.Household) || relationship.SimDescriptionA.Genealogy.IsBloodRelated(relationship.SimDescriptionB.Genealogy))
						{
							global::Sims3.Gameplay.Socializing.Relationship.LearnInfoAboutEachOther(relationship);
						}
					}
				}
			}
		}

		/// <summary>
		/// One decay pass over every pair, each visited once from its lower-id side. Pairs to drop
		/// are collected and removed only after the loop, because removing entries from
		/// sAllRelationships while enumerating it would break the enumeration. A dropped pair loses
		/// both inner entries, but its sims keep their (possibly empty) outer maps.
		/// </summary>
		public static void DecayAll()
		{
			global::System.Collections.Generic.List<global::Sims3.Gameplay.Socializing.Relationship> list = new global::System.Collections.Generic.List<global::Sims3.Gameplay.Socializing.Relationship>();
			foreach (global::System.Collections.Generic.KeyValuePair<global::Sims3.Gameplay.CAS.SimDescription, global::System.Collections.Generic.Dictionary<global::Sims3.Gameplay.CAS.SimDescription, global::Sims3.Gameplay.Socializing.Relationship>> current in global::Sims3.Gameplay.Socializing.Relationship.sAllRelationships)
			{
				global::Sims3.Gameplay.CAS.SimDescription key = current.Key;
				global::Sims3.Gameplay.Skills.Charisma skill = key.SkillManager.GetSkill<global::Sims3.Gameplay.Skills.Charisma>(global::Sims3.Gameplay.Skills.SkillNames.Charisma);
				// flag is false when the key sim's Charisma counts as super friendly. Friendly
				// pairs involving that sim are then skipped below.
				bool flag = true;
				if (skill != null && skill.IsSuperFriendly())
				{
					flag = false;
				}
				// A key sim with the LongDistanceFriend trait skips its whole row. The same trait
				// on the other sim is checked further on, so the rule works on both sides.
				if (!key.TraitManager.HasElement(global::Sims3.Gameplay.ActorSystems.TraitNames.LongDistanceFriend))
				{
					global::System.Collections.Generic.List<global::Sims3.Gameplay.CAS.SimDescription> list2 = new global::System.Collections.Generic.List<global::Sims3.Gameplay.CAS.SimDescription>(current.Value.Keys);
					foreach (global::Sims3.Gameplay.CAS.SimDescription current2 in list2)
					{
						if (key.SimDescriptionId < current2.SimDescriptionId)
						{
							global::Sims3.Gameplay.Socializing.Relationship relationship = current.Value[current2];
							if ((relationship.SimDescriptionA.Household == relationship.SimDescriptionB.Household) || relationship.SimDescriptionA.Genealogy.IsBloodRelated(relationship.SimDescriptionB.Genealogy))
							{
								global::Sims3.Gameplay.Socializing.Relationship.LearnInfoAboutEachOther(relationship);
							}
							// Genie-wish pairs, pairs where the other sim is a long-distance
							// friend, and pairs where the other sim is at boarding school skip all
							// decay below, including romance visibility and STC decay.
							if (!relationship.mIsGenieWishRelationship && !current2.TraitManager.HasElement(global::Sims3.Gameplay.ActorSystems.TraitNames.LongDistanceFriend) && !current2.IsEnrolledInBoardingSchool())
							{
								if (relationship.RomanceVisibilityState != null)
								{
									relationship.RomanceVisibilityState.DecayVisibility();
								}
								// A pair must have held its current LTR state for at least
								// MinHoursToHoldRelationshipState hours before liking decays.
								if (global::Sims3.Gameplay.Utilities.SimClock.ElapsedTime(global::Sims3.Gameplay.Utilities.TimeUnit.Hours, relationship.LTR.WhenStateStarted) >= global::Sims3.Gameplay.Socializing.SocialComponent.MinHoursToHoldRelationshipState)
								{
									global::Sims3.Gameplay.Socializing.LTRData lTRData = global::Sims3.Gameplay.Socializing.LTRData.Get(relationship.LTR.CurrentLTR);
									if (lTRData.IsFriendly)
									{
										// For friendly states, a super-friendly sim on either side
										// stops the rest of this pair's step. The continue also
										// skips the STC decay and the zero-timer check.
										if (!flag)
										{
											continue;
										}
										global::Sims3.Gameplay.Skills.Charisma skill2 = current2.SkillManager.GetSkill<global::Sims3.Gameplay.Skills.Charisma>(global::Sims3.Gameplay.Skills.SkillNames.Charisma);
										if (skill2 != null && skill2.IsSuperFriendly())
										{
											continue;
										}
									}
									global::Sims3.Gameplay.Socializing.STCData sTCData = global::Sims3.Gameplay.Socializing.STCData.Get(relationship.STC.CurrentSTC);
									float num = 1f;
									// A side with no CreatedSim counts as an NPC. The NPC
									// multiplier applies only when both sides are NPCs.
									bool flag2 = relationship.SimDescriptionA.CreatedSim == null || relationship.SimDescriptionA.CreatedSim.IsNPC;
									bool flag3 = relationship.SimDescriptionB.CreatedSim == null || relationship.SimDescriptionB.CreatedSim.IsNPC;
									if (flag2 && flag3)
									{
										num = global::Sims3.Gameplay.Socializing.SocialComponent.NPCRelationshipDecayMultiplier;
									}
									if (relationship.LTR.Liking > 0f)
									{
										// The STC and LTR decay rates are added together, scaled
										// and then added to liking. The result is clamped so decay
										// never pushes liking below zero. Example: liking 31, a
										// combined rate of -2 and a multiplier of 1 give 29.
										float num2 = sTCData.LTRDecayFromAbove + lTRData.LTRDecayFromAbove;
										num2 *= num;
										float liking = relationship.LTR.Liking;
										relationship.LTR.UpdateLiking(num2);
										if (relationship.LTR.Liking < 0f)
										{
											relationship.LTR.SetLiking(0f);
										}
										// Any nonzero liking at the start of the step resets the
										// zero timer, so the drop countdown starts again only
										// after liking reaches zero.
										relationship.mWhenStartedBeingZero.Ticks = 0L;
										global::Sims3.Gameplay.Socializing.LTRData lTRData2 = global::Sims3.Gameplay.Socializing.LTRData.Get(global::Sims3.UI.Controller.LongTermRelationshipTypes.Friend);
										// For human pairs, falling from at or above the Friend
										// liking level to below it sets DistantFriends. Example:
										// with the Friend level at 30, going from 31 to 29 sets
										// the bit.
										if (!relationship.IsPetRel && relationship.LTR.Liking < lTRData2.Liking && liking >= lTRData2.Liking)
										{
											relationship.LTR.AddInteractionBit(global::Sims3.Gameplay.Socializing.LongTermRelationship.InteractionBits.DistantFriends);
										}
									}
									else if (relationship.LTR.Liking < 0f)
									{
										// Mirror of the positive case: negative liking moves up by
										// the from-below rates and is clamped at zero so it cannot
										// become positive.
										float num3 = sTCData.LTRDecayFromBelow + lTRData.LTRDecayFromBelow;
										num3 *= num;
										relationship.LTR.UpdateLiking(num3);
										if (relationship.LTR.Liking > 0f)
										{
											relationship.LTR.SetLiking(0f);
										}
										relationship.mWhenStartedBeingZero.Ticks = 0L;
									}
									relationship.STC.DecayCurrentCommodityValue(global::Sims3.Gameplay.Socializing.SocialComponent.kSTCDecayRateMultiplier);
									// Liking within 1E-05 of zero counts as zero. The first zero
									// step stores the start time; later steps compare the days
									// since then with NumDaysAfterWhichZeroRelationshipIsDropped.
									// Liking that is exactly zero skips both branches above, so
									// the timer keeps running.
									if ((System.Math.Abs(relationship.LTR.Liking) < 1E-05f) && relationship.CanRelationshipDecayAway())
									{
										if (relationship.mWhenStartedBeingZero.Ticks == 0L)
										{
											relationship.mWhenStartedBeingZero = global::Sims3.Gameplay.Utilities.SimClock.CurrentTime();
										}
										else
										{
											float num4 = global::Sims3.Gameplay.Utilities.SimClock.ElapsedTime(global::Sims3.Gameplay.Utilities.TimeUnit.Days, relationship.mWhenStartedBeingZero);
											if (num4 >= global::Sims3.Gameplay.Socializing.SocialComponent.NumDaysAfterWhichZeroRelationshipIsDropped)
											{
												list.Add(relationship);
											}
										}
									}
								}
							}
						}
					}
				}
			}
			foreach (global::Sims3.Gameplay.Socializing.Relationship current3 in list)
			{
				global::Sims3.Gameplay.Socializing.Relationship.sAllRelationships[current3.SimDescriptionA].Remove(current3.SimDescriptionB);
				global::Sims3.Gameplay.Socializing.Relationship.sAllRelationships[current3.SimDescriptionB].Remove(current3.SimDescriptionA);
			}
		}

		/// <summary>
		/// Each side's learned-info object is filled through LearnInfoAboutHouseholdMember.
		/// Notifications are turned off for the duration. The previous value of the static flag is
		/// saved and put back rather than set to false, so a caller that had already suppressed
		/// notifications keeps that setting.
		/// </summary>
		public static void LearnInfoAboutEachOther(global::Sims3.Gameplay.Socializing.Relationship r)
		{
			bool sSuppressTNS = global::Sims3.Gameplay.Socializing.InformationLearnedAboutSim.sSuppressTNS;
			global::Sims3.Gameplay.Socializing.InformationLearnedAboutSim.sSuppressTNS = true;
			global::Sims3.Gameplay.Socializing.InformationLearnedAboutSim informationLearnedAboutSim = r.InformationAbout(r.SimDescriptionA);
			informationLearnedAboutSim.LearnInfoAboutHouseholdMember(r.SimDescriptionB, r.SimDescriptionA, true);
			global::Sims3.Gameplay.Socializing.InformationLearnedAboutSim informationLearnedAboutSim2 = r.InformationAbout(r.SimDescriptionB);
			informationLearnedAboutSim2.LearnInfoAboutHouseholdMember(r.SimDescriptionA, r.SimDescriptionB, true);
			global::Sims3.Gameplay.Socializing.InformationLearnedAboutSim.sSuppressTNS = sSuppressTNS;
		}

		/// <summary>
		/// Only Stranger or Acquaintance pairs can be dropped, and only when the sims share no
		/// household, are not related by blood and have no working relation.
		/// </summary>
		private bool CanRelationshipDecayAway()
		{
			switch (this.LTR.CurrentLTR)
			{
				case global::Sims3.UI.Controller.LongTermRelationshipTypes.Stranger:
				case global::Sims3.UI.Controller.LongTermRelationshipTypes.Acquaintance:
					if ((this.SimDescriptionA.Household != this.SimDescriptionB.Household) && !this.SimDescriptionA.Genealogy.IsBloodRelated(this.SimDescriptionB.Genealogy) && !global::Sims3.Gameplay.Careers.Occupation.HaveWorkingRelation(this.SimDescriptionA, this.SimDescriptionB))
					{
						return true;
					}
					break;
			}
			return false;
		}

		/// <summary>
		/// Creates the relationship if none exists, so the result is normally not null.
		/// </summary>
		public static global::Sims3.Gameplay.Socializing.ShortTermContext GetSTC(global::Sims3.Gameplay.Actors.Sim a, global::Sims3.Gameplay.Actors.Sim b)
		{
			global::Sims3.Gameplay.Socializing.Relationship relationship = global::Sims3.Gameplay.Socializing.Relationship.Get(a, b, true);
			return relationship.mSTC;
		}

		public static global::System.Collections.Generic.IEnumerable<Relationship> Get(global::Sims3.Gameplay.Actors.Sim x)
		{
			return Get(x.SimDescription);
		}

		/// <summary>
		/// Has a side effect: if d has no entry, an empty inner map is created for it. It returns
		/// the live value collection, not a copy, so the map must not change while the result is
		/// being enumerated.
		/// </summary>
		public static global::System.Collections.Generic.IEnumerable<global::Sims3.Gameplay.Socializing.Relationship> Get(global::Sims3.Gameplay.CAS.SimDescription d)
		{
			if (!global::Sims3.Gameplay.Socializing.Relationship.sAllRelationships.ContainsKey(d))
			{
				global::Sims3.Gameplay.Socializing.Relationship.sAllRelationships[d] = new global::System.Collections.Generic.Dictionary<global::Sims3.Gameplay.CAS.SimDescription, global::Sims3.Gameplay.Socializing.Relationship>();
			}
			global::System.Collections.Generic.Dictionary<global::Sims3.Gameplay.CAS.SimDescription, global::Sims3.Gameplay.Socializing.Relationship> d2 = global::Sims3.Gameplay.Socializing.Relationship.sAllRelationships[d];
			if (d2 != null)
			{
				return d2.Values;
			}
			return null;
		}

		/// <summary>
		/// Attraction is checked when a new pair is created through this overload.
		/// </summary>
		public static global::Sims3.Gameplay.Socializing.Relationship Get(global::Sims3.Gameplay.Actors.Sim s1, global::Sims3.Gameplay.Actors.Sim s2, bool createIfNone)
		{
			return global::Sims3.Gameplay.Socializing.Relationship.Get(s1.SimDescription, s2.SimDescription, createIfNone, true);
		}

		public static global::Sims3.Gameplay.Socializing.Relationship Get(global::Sims3.Gameplay.Actors.Sim s1, global::Sims3.Gameplay.Actors.Sim s2, bool createIfNone, bool checkForAttraction)
		{
			return global::Sims3.Gameplay.Socializing.Relationship.Get(s1.SimDescription, s2.SimDescription, createIfNone, checkForAttraction);
		}

		public static global::Sims3.Gameplay.Socializing.Relationship Get(global::Sims3.Gameplay.CAS.SimDescription x, global::Sims3.Gameplay.CAS.SimDescription y, bool createIfNone)
		{
			return global::Sims3.Gameplay.Socializing.Relationship.Get(x, y, createIfNone, true);
		}

		/// <summary>
		/// Returns null when either description is null, when both are the same sim, or when either
		/// is invalid. Otherwise it finds or creates the pair through GetInternal.
		/// </summary>
		public static global::Sims3.Gameplay.Socializing.Relationship Get(global::Sims3.Gameplay.CAS.SimDescription x, global::Sims3.Gameplay.CAS.SimDescription y, bool createIfNone, bool checkForAttraction)
		{
			if (x == null || y == null)
			{
				return null;
			}
			if (x == y)
			{
				return null;
			}
			if (!x.IsValidDescription || !y.IsValidDescription)
			{
				return null;
			}
			return global::Sims3.Gameplay.Socializing.Relationship.GetInternal(x, y, createIfNone, checkForAttraction);
		}

		/// <summary>
		/// Lists the in-world relationships, then adds mini relationships whose other sim exists
		/// only as a MiniSimDescription that is not instantiated. Instantiated sims are therefore
		/// covered only by the full Relationship entries.
		/// </summary>
		public static global::System.Collections.Generic.IEnumerable<global::Sims3.UI.CAS.IMiniRelationship> GetAllInAndOutOfWorld(global::Sims3.Gameplay.CAS.SimDescription simDescription)
		{
			global::System.Collections.Generic.List<global::Sims3.UI.CAS.IMiniRelationship> list = new global::System.Collections.Generic.List<global::Sims3.UI.CAS.IMiniRelationship>();
			foreach (global::Sims3.Gameplay.Socializing.Relationship current in global::Sims3.Gameplay.Socializing.Relationship.Get(simDescription))
			{
				list.Add(current);
			}
			global::Sims3.Gameplay.CAS.MiniSimDescription miniSimDescription = global::Sims3.Gameplay.CAS.MiniSimDescription.Find(simDescription.SimDescriptionId);
			if (miniSimDescription != null)
			{
				foreach (global::Sims3.Gameplay.CAS.MiniRelationship current2 in miniSimDescription.MiniRelationships)
				{
					global::Sims3.Gameplay.CAS.MiniSimDescription miniSimDescription2 = global::Sims3.Gameplay.CAS.MiniSimDescription.Find(current2.SimDescriptionId);
					if (miniSimDescription2 != null && !miniSimDescription2.Instantiated)
					{
						list.Add(current2);
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Skips the null, same-sim and validity checks. It always creates a missing pair and never
		/// scores attraction.
		/// </summary>
		internal static global::Sims3.Gameplay.Socializing.Relationship GetUnsafely(global::Sims3.Gameplay.CAS.SimDescription x, global::Sims3.Gameplay.CAS.SimDescription y)
		{
			return global::Sims3.Gameplay.Socializing.Relationship.GetInternal(x, y, true, false);
		}

		/// <summary>
		/// Looks only in x's map and relies on each pair being stored under both sims. When x has
		/// no map, it either creates one or returns null, depending on createIfNone. Dictionary.Add
		/// throws on a duplicate key, so the pair must be missing from y's map too, which that rule
		/// guarantees.
		/// </summary>
		private static global::Sims3.Gameplay.Socializing.Relationship GetInternal(global::Sims3.Gameplay.CAS.SimDescription x, global::Sims3.Gameplay.CAS.SimDescription y, bool createIfNone, bool checkForAttraction)
		{
			global::Sims3.Gameplay.Socializing.Relationship relationship;
			global::System.Collections.Generic.Dictionary<global::Sims3.Gameplay.CAS.SimDescription, global::Sims3.Gameplay.Socializing.Relationship> dictionary;
			if (global::Sims3.Gameplay.Socializing.Relationship.sAllRelationships.TryGetValue(x, out dictionary))
			{
				if (dictionary.TryGetValue(y, out relationship))
				{
					return relationship;
				}
				if (!createIfNone)
				{
					return null;
				}
			}
			else if (createIfNone)
			{
				dictionary = new global::System.Collections.Generic.Dictionary<global::Sims3.Gameplay.CAS.SimDescription, global::Sims3.Gameplay.Socializing.Relationship>();
				global::Sims3.Gameplay.Socializing.Relationship.sAllRelationships.Add(x, dictionary);
			}
			else
			{
				return null;
			}
			global::System.Collections.Generic.Dictionary<global::Sims3.Gameplay.CAS.SimDescription, global::Sims3.Gameplay.Socializing.Relationship> dictionary2;
			if (!global::Sims3.Gameplay.Socializing.Relationship.sAllRelationships.TryGetValue(y, out dictionary2))
			{
				dictionary2 = new global::System.Collections.Generic.Dictionary<global::Sims3.Gameplay.CAS.SimDescription, global::Sims3.Gameplay.Socializing.Relationship>();
				global::Sims3.Gameplay.Socializing.Relationship.sAllRelationships.Add(y, dictionary2);
			}
			// The constructor runs before the pair is added, so during construction the pair
			// cannot be found in sAllRelationships.
			relationship = new global::Sims3.Gameplay.Socializing.Relationship(x, y);
			if (checkForAttraction)
			{
				relationship.CalculateAttractionScore();
			}
			// The Attractive trait on either sim adds the same starting liking once, not once per
			// sim.
			if (x.TraitManager.HasElement(global::Sims3.Gameplay.ActorSystems.TraitNames.Attractive) || y.TraitManager.HasElement(global::Sims3.Gameplay.ActorSystems.TraitNames.Attractive))
			{
				relationship.LTR.UpdateLiking(global::Sims3.Gameplay.TuningValues.TraitTuning.AttractiveInitialRelationship);
			}
			// Reputation counts only when each sim is open to romance with the other's gender.
			// Casanova takes priority: if one sim is a Casanova and the other a Slimeball, only
			// the boost is applied.
			if (x.NotOpposedToRomanceWithGender(y.Gender) && y.NotOpposedToRomanceWithGender(x.Gender))
			{
				if (x.Reputation == Reputation.Casanova || y.Reputation == Reputation.Casanova)
				{
					relationship.LTR.UpdateLiking(global::Sims3.Gameplay.Socializing.RomanceVisibilityState.kCasanovaReputationNewRelationshipLtrLikingBoost);
				}
				else if (x.Reputation == Reputation.Slimeball || y.Reputation == Reputation.Slimeball)
				{
					relationship.LTR.UpdateLiking(-global::Sims3.Gameplay.Socializing.RomanceVisibilityState.kSlimeballReputationNewRelationshipLtrLikingHit);
				}
			}
			dictionary.Add(y, relationship);
			dictionary2.Add(x, relationship);
			return relationship;
		}

		/// <summary>
		/// Returns a new array, so callers may add or remove relationships while going through it.
		/// Unlike Get, it does not create an empty map for an unknown sim.
		/// </summary>
		public static global::Sims3.Gameplay.Socializing.Relationship[] GetRelationships(global::Sims3.Gameplay.CAS.SimDescription s)
		{
			if (global::Sims3.Gameplay.Socializing.Relationship.sAllRelationships.ContainsKey(s))
			{
				global::System.Collections.Generic.Dictionary<global::Sims3.Gameplay.CAS.SimDescription, global::Sims3.Gameplay.Socializing.Relationship> dictionary = global::Sims3.Gameplay.Socializing.Relationship.sAllRelationships[s];
				global::Sims3.Gameplay.Socializing.Relationship[] array = new global::Sims3.Gameplay.Socializing.Relationship[dictionary.Values.Count];
				dictionary.Values.CopyTo(array, 0);
				return array;
			}
			return new global::Sims3.Gameplay.Socializing.Relationship[0];
		}

		public static global::Sims3.Gameplay.Socializing.Relationship[] GetRelationships(global::Sims3.Gameplay.Actors.Sim s)
		{
			return global::Sims3.Gameplay.Socializing.Relationship.GetRelationships(s.SimDescription);
		}

		/// <summary>
		/// Full relationships come first, and their other sims' ids are recorded. A mini
		/// relationship is added only when its other sim has no full entry, so each other sim
		/// appears once.
		/// </summary>
		public static global::System.Collections.Generic.List<global::Sims3.UI.CAS.IMiniRelationship> GetMiniRelationships(global::Sims3.Gameplay.CAS.SimDescription s)
		{
			global::System.Collections.Generic.List<global::Sims3.UI.CAS.IMiniRelationship> list = new global::System.Collections.Generic.List<global::Sims3.UI.CAS.IMiniRelationship>();
			global::System.Collections.Generic.Dictionary<ulong, bool> dictionary = new global::System.Collections.Generic.Dictionary<ulong, bool>();
			if (global::Sims3.Gameplay.Socializing.Relationship.sAllRelationships.ContainsKey(s))
			{
				global::System.Collections.Generic.Dictionary<global::Sims3.Gameplay.CAS.SimDescription, global::Sims3.Gameplay.Socializing.Relationship> dictionary2 = global::Sims3.Gameplay.Socializing.Relationship.sAllRelationships[s];
				foreach (global::Sims3.Gameplay.CAS.SimDescription current in new global::System.Collections.Generic.List<global::Sims3.Gameplay.CAS.SimDescription>(dictionary2.Keys))
				{
					if (!dictionary.ContainsKey(current.SimDescriptionId))
					{
						dictionary.Add(current.SimDescriptionId, true);
					}
					if (!list.Contains(dictionary2[current]))
					{
						list.Add(dictionary2[current]);
					}
				}
			}
			global::Sims3.Gameplay.CAS.MiniSimDescription miniSimDescription = global::Sims3.Gameplay.CAS.MiniSimDescription.Find(s.SimDescriptionId);
			if (miniSimDescription != null)
			{
				foreach (global::Sims3.Gameplay.CAS.MiniRelationship current2 in miniSimDescription.MiniRelationships)
				{
					if (!dictionary.ContainsKey(current2.SimDescriptionId))
					{
						list.Add(current2);
					}
				}
			}
			return list;
		}

		/// <summary>
		/// First removes live references through RemoveReferencesToSim. Then x is removed from
		/// every partner's map, and finally x's own map is dropped. The x != other check stops the
		/// loop from editing x's own map while it is being enumerated.
		/// </summary>
		public static void RemoveSimDescriptionRelationships(global::Sims3.Gameplay.CAS.SimDescription x)
		{
			if (x.CreatedSim != null)
			{
				global::Sims3.Gameplay.Socializing.Relationship.RemoveReferencesToSim(x.CreatedSim);
			}
			global::System.Collections.Generic.IEnumerable<global::Sims3.Gameplay.Socializing.Relationship> enumerable = global::Sims3.Gameplay.Socializing.Relationship.Get(x);
			if (enumerable == null)
			{
				return;
			}
			foreach (global::Sims3.Gameplay.Socializing.Relationship current in enumerable)
			{
				global::Sims3.Gameplay.CAS.SimDescription otherSimDescription = current.GetOtherSimDescription(x);
				if (x != otherSimDescription)
				{
					global::Sims3.Gameplay.Socializing.Relationship.sAllRelationships[otherSimDescription].Remove(x);
				}
			}
			global::Sims3.Gameplay.Socializing.Relationship.sAllRelationships.Remove(x);
		}

		/// <summary>
		/// Cleans up only the other sims' SocialComponents and conversations; sAllRelationships
		/// itself is not changed. Partners that are not in the world are skipped.
		/// </summary>
		public static void RemoveReferencesToSim(global::Sims3.Gameplay.Actors.Sim sim)
		{
			global::System.Collections.Generic.Dictionary<global::Sims3.Gameplay.CAS.SimDescription, global::Sims3.Gameplay.Socializing.Relationship> dictionary;
			if (!global::Sims3.Gameplay.Socializing.Relationship.sAllRelationships.TryGetValue(sim.SimDescription, out dictionary))
			{
				return;
			}
			global::System.Collections.Generic.IEnumerable<global::Sims3.Gameplay.Socializing.Relationship> values = dictionary.Values;
			if (values == null)
			{
				return;
			}
			foreach (global::Sims3.Gameplay.Socializing.Relationship current in values)
			{
				global::Sims3.Gameplay.CAS.SimDescription otherSimDescription = current.GetOtherSimDescription(sim.SimDescription);
				global::Sims3.Gameplay.Actors.Sim createdSim = otherSimDescription.CreatedSim;
				if (createdSim != null)
				{
					createdSim.SocialComponent.RemoveReferencesTo(sim);
					createdSim.SocialComponent.OnRemoveRelationship(current);
					if (createdSim.Conversation != null && createdSim.Conversation.ContainsSim(sim))
					{
						createdSim.Conversation.RemoveSim(sim);
					}
				}
			}
		}

		/// <summary>
		/// Does nothing if either sim is missing or performing a service. For each side that has a
		/// map tag manager but no tag for the other sim yet, it tags that sim and their home lot. A
		/// lot tagged as UnknownCelebrityLotMapTag is removed and added again.
		/// </summary>
		public static void AddMapTags(global::Sims3.Gameplay.Actors.Sim simA, global::Sims3.Gameplay.Actors.Sim simB)
		{
			if (simA == null || simA.IsPerformingAService || simB == null || simB.IsPerformingAService)
			{
				return;
			}
			global::Sims3.Gameplay.MapTags.MapTagManager mapTagManager = simA.MapTagManager;
			global::Sims3.Gameplay.MapTags.MapTagManager mapTagManager2 = simB.MapTagManager;
			global::Sims3.Gameplay.Core.Lot lotHome = simA.LotHome;
			global::Sims3.Gameplay.Core.Lot lotHome2 = simB.LotHome;
			if (mapTagManager != null && !mapTagManager.HasTag(simB))
			{
				mapTagManager.AddTag(simB);
				if (lotHome2 != null)
				{
					global::Sims3.Gameplay.MapTags.MapTag tag = mapTagManager.GetTag(lotHome2);
					if (tag == null)
					{
						mapTagManager.AddTag(lotHome2);
					}
					else if (tag is global::Sims3.Gameplay.MapTags.UnknownCelebrityLotMapTag)
					{
						mapTagManager.RemoveTag(lotHome2);
						mapTagManager.AddTag(lotHome2);
					}
				}
			}
			if (mapTagManager2 != null && !mapTagManager2.HasTag(simA))
			{
				mapTagManager2.AddTag(simA);
				if (lotHome != null)
				{
					global::Sims3.Gameplay.MapTags.MapTag tag2 = mapTagManager2.GetTag(lotHome);
					if (tag2 == null)
					{
						mapTagManager2.AddTag(lotHome);
						return;
					}
					if (tag2 is global::Sims3.Gameplay.MapTags.UnknownCelebrityLotMapTag)
					{
						mapTagManager2.RemoveTag(lotHome);
						mapTagManager2.AddTag(lotHome);
					}
				}
			}
		}

		/// <summary>
		/// Creates the relationship if needed. The negative-context flag can be flipped at random
		/// by GroupTalkPercentageChanceOfResponseFlip. Negative gives an Insulting feedback, a
		/// liking decrease and GroupListenReject. Positive gives Friendly feedback, a liking
		/// increase (the boarding-school value if either sim is enrolled) and GroupListenAccept.
		/// Feedback is shown only on sim_2, and only when sim_2 is in the world.
		/// </summary>
		public static global::Sims3.Gameplay.ActorSystems.ReactionTypes UpdateRelationshipForGroupTalk(global::Sims3.Gameplay.CAS.SimDescription sim, global::Sims3.Gameplay.CAS.SimDescription sim_2)
		{
			global::Sims3.Gameplay.Socializing.Relationship relationship = global::Sims3.Gameplay.Socializing.Relationship.Get(sim, sim_2, true);
			if (relationship == null)
			{
				return global::Sims3.Gameplay.ActorSystems.ReactionTypes.None;
			}
			global::Sims3.Gameplay.Socializing.STCData.Get(relationship.STC.CurrentSTC);
			bool flag = relationship.STC.InNegativeContext;
			if (global::Sims3.Gameplay.Core.RandomUtil.RandomChance(global::Sims3.Gameplay.Actors.Sim.GroupTalkPercentageChanceOfResponseFlip))
			{
				flag = !flag;
				if (flag)
				{
					global::Sims3.Gameplay.Socializing.STCData.Get(global::Sims3.Gameplay.Socializing.ShortTermContextTypes.Insulting);
				}
			}
			global::Sims3.Gameplay.ActorSystems.ReactionTypes result;
			if (flag)
			{
				if (sim_2.CreatedSim != null)
				{
					global::Sims3.Gameplay.Socializing.SocialComponent.SetSocialFeedback(global::Sims3.Gameplay.Socializing.CommodityTypes.Insulting, sim_2.CreatedSim, false, 0, global::Sims3.UI.Controller.LongTermRelationshipTypes.Undefined, global::Sims3.UI.Controller.LongTermRelationshipTypes.Undefined);
				}
				relationship.LTR.UpdateLiking(global::Sims3.Gameplay.Actors.Sim.GroupTalkLTRDecreaseInNegativeContext);
				result = global::Sims3.Gameplay.ActorSystems.ReactionTypes.GroupListenReject;
			}
			else
			{
				if (sim_2.CreatedSim != null)
				{
					global::Sims3.Gameplay.Socializing.SocialComponent.SetSocialFeedback(global::Sims3.Gameplay.Socializing.CommodityTypes.Friendly, sim_2.CreatedSim, true, 0, global::Sims3.UI.Controller.LongTermRelationshipTypes.Undefined, global::Sims3.UI.Controller.LongTermRelationshipTypes.Undefined);
				}
				float delta = ((sim.IsEnrolledInBoardingSchool() || sim_2.IsEnrolledInBoardingSchool())) ? global::Sims3.Gameplay.Actors.Sim.BoardingSchoolLTRIncreaseInPositiveContext : global::Sims3.Gameplay.Actors.Sim.GroupTalkLTRIncreaseInPositiveContext;
				relationship.LTR.UpdateLiking(delta);
				result = global::Sims3.Gameplay.ActorSystems.ReactionTypes.GroupListenAccept;
			}
			return result;
		}

		/// <summary>
		/// Removes the pair from both sims' maps. The indexer throws if either sim has no map, so
		/// call this only for registered pairs.
		/// </summary>
		public static void RemoveRelationship(global::Sims3.Gameplay.Socializing.Relationship r)
		{
			global::Sims3.Gameplay.Socializing.Relationship.sAllRelationships[r.SimDescriptionA].Remove(r.SimDescriptionB);
			global::Sims3.Gameplay.Socializing.Relationship.sAllRelationships[r.SimDescriptionB].Remove(r.SimDescriptionA);
		}

		/// <summary>
		/// Counts relationships whose LTR state LTRData marks as an enemy state.
		/// </summary>
		public static int GetNumberOfEnemiesOf(global::Sims3.Gameplay.CAS.SimDescription simA)
		{
			int num = 0;
			global::Sims3.Gameplay.Socializing.Relationship[] relationships = global::Sims3.Gameplay.Socializing.Relationship.GetRelationships(simA);
			for (int i = 0; i < relationships.Length; i++)
			{
				global::Sims3.Gameplay.Socializing.Relationship relationship = relationships[i];
				if (relationship.AreEnemies())
				{
					num++;
				}
			}
			return num;
		}

		/// <summary>
		/// Returns the first human, in map order, that has the BFF bit with this pet and is in the
		/// world; otherwise null.
		/// </summary>
		public static global::Sims3.Gameplay.Actors.Sim GetBFFForPet(global::Sims3.Gameplay.Actors.Sim pet)
		{
			global::System.Collections.Generic.IEnumerable<global::Sims3.Gameplay.Socializing.Relationship> enumerable = global::Sims3.Gameplay.Socializing.Relationship.Get(pet);
			foreach (global::Sims3.Gameplay.Socializing.Relationship current in enumerable)
			{
				if (current.IsPetToHumanRelationship && (current.LTR.LTRInteractionBits & global::Sims3.Gameplay.Socializing.LongTermRelationship.InteractionBits.BFF) != global::Sims3.Gameplay.Socializing.LongTermRelationship.InteractionBits.None)
				{
					global::Sims3.Gameplay.CAS.SimDescription otherSimDescription = current.GetOtherSimDescription(pet.SimDescription);
					if (otherSimDescription != null)
					{
						global::Sims3.Gameplay.Actors.Sim createdSim = otherSimDescription.CreatedSim;
						if (createdSim != null)
						{
							return createdSim;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Keeps every in-world human tied at the highest liking seen, starting the bar at -100,
		/// and picks one of them at random. Example: likings 40, 40 and 10 give two candidates,
		/// each with a one-in-two chance. Humans with liking below -100 are never chosen.
		/// </summary>
		public static global::Sims3.Gameplay.Actors.Sim GetHighestRelationshipSimForPet(global::Sims3.Gameplay.Actors.Sim pet)
		{
			global::System.Collections.Generic.List<global::Sims3.Gameplay.Actors.Sim> list = new global::System.Collections.Generic.List<global::Sims3.Gameplay.Actors.Sim>();
			float num = -100f;
			global::System.Collections.Generic.IEnumerable<global::Sims3.Gameplay.Socializing.Relationship> enumerable = global::Sims3.Gameplay.Socializing.Relationship.Get(pet);
			foreach (global::Sims3.Gameplay.Socializing.Relationship current in enumerable)
			{
				if (current.IsPetToHumanRelationship)
				{
					float liking = current.LTR.Liking;
					if (liking >= num)
					{
						global::Sims3.Gameplay.CAS.SimDescription otherSimDescription = current.GetOtherSimDescription(pet.SimDescription);
						if (otherSimDescription != null)
						{
							global::Sims3.Gameplay.Actors.Sim createdSim = otherSimDescription.CreatedSim;
							if (createdSim != null)
							{
								if (liking > num)
								{
									list.Clear();
									num = liking;
								}
								list.Add(createdSim);
							}
						}
					}
				}
			}
			int count = list.Count;
			if (count == 0)
			{
				return null;
			}
			if (count == 1)
			{
				return list[0];
			}
			return global::Sims3.Gameplay.Core.RandomUtil.GetRandomObjectFromList<global::Sims3.Gameplay.Actors.Sim>(list);
		}

		/// <summary>
		/// The BFF wins. If there is none, the method falls back to the human with the highest
		/// liking.
		/// </summary>
		public static global::Sims3.Gameplay.Actors.Sim GetBFFOrSimWithHighestLikingForPet(global::Sims3.Gameplay.Actors.Sim pet)
		{
			global::Sims3.Gameplay.Actors.Sim bFFForPet = global::Sims3.Gameplay.Socializing.Relationship.GetBFFForPet(pet);
			if (bFFForPet == null)
			{
				bFFForPet = global::Sims3.Gameplay.Socializing.Relationship.GetHighestRelationshipSimForPet(pet);
			}
			return bFFForPet;
		}

		/// <summary>
		/// Clears Marry only on pet-to-pet pairs; pet-to-human pairs are not touched.
		/// </summary>
		public static void RemoveAllPetMateFlags(global::Sims3.Gameplay.Actors.Sim pet)
		{
			global::System.Collections.Generic.IEnumerable<global::Sims3.Gameplay.Socializing.Relationship> enumerable = global::Sims3.Gameplay.Socializing.Relationship.Get(pet);
			foreach (global::Sims3.Gameplay.Socializing.Relationship current in enumerable)
			{
				if (current.IsPetToPetRelationship)
				{
					current.LTR.RemoveInteractionBit(global::Sims3.Gameplay.Socializing.LongTermRelationship.InteractionBits.Marry);
				}
			}
		}

		/// <summary>
		/// Only for a pet in the Child stage whose human is an AnimalLover, or a CatPerson adopting
		/// a cat, or a DogPerson adopting a dog. The pair is created if needed before the bit is
		/// set.
		/// </summary>
		public static void CheckAddHumanParentFlagOnAdoption(global::Sims3.Gameplay.Actors.Sim human, global::Sims3.Gameplay.Actors.Sim pet)
		{
			if (pet.SimDescription.Child)
			{
				global::Sims3.Gameplay.ActorSystems.TraitManager traitManager = human.TraitManager;
				if (traitManager.HasElement(global::Sims3.Gameplay.ActorSystems.TraitNames.AnimalLover) || (pet.IsCat && traitManager.HasElement(global::Sims3.Gameplay.ActorSystems.TraitNames.CatPerson)) || (pet.IsADogSpecies && traitManager.HasElement(global::Sims3.Gameplay.ActorSystems.TraitNames.DogPerson)))
				{
					global::Sims3.Gameplay.Socializing.Relationship relationship = global::Sims3.Gameplay.Socializing.Relationship.Get(human, pet, true);
					if (relationship != null)
					{
						relationship.LTR.AddInteractionBit(global::Sims3.Gameplay.Socializing.LongTermRelationship.InteractionBits.HumanParentPetRel);
					}
				}
			}
		}

		/// <summary>
		/// Replaces the map instead of clearing it, so code still holding the old map keeps its
		/// contents.
		/// </summary>
		public static void ClearStatics()
		{
			global::Sims3.Gameplay.Socializing.Relationship.sAllRelationships = new global::System.Collections.Generic.Dictionary<global::Sims3.Gameplay.CAS.SimDescription, global::System.Collections.Generic.Dictionary<global::Sims3.Gameplay.CAS.SimDescription, global::Sims3.Gameplay.Socializing.Relationship>>();
		}

		public static void ClearRelationships()
		{
			global::Sims3.Gameplay.Socializing.Relationship.ClearStatics();
		}

		/// <summary>
		/// STC and LTR are always written as child streams. Romance visibility is written only if
		/// it exists, and the proposer id only if there is a proposer. The previous STC is written
		/// as its enum name, which GetStcEnumValue parses on import. An uncomputed AttractionScore
		/// is written as PositiveInfinity.
		/// </summary>
		public bool ExportContent(global::Sims3.SimIFace.CustomContent.ResKeyTable resKeyTable, global::Sims3.SimIFace.CustomContent.ObjectIdTable objIdTable, global::Sims3.SimIFace.IPropertyStreamWriter writer)
		{
			writer.WriteBool(93664374u, this.mWhatBHasLearnedAboutA.PartnerKnown);
			writer.WriteBool(1630689554u, this.mWhatAHasLearnedAboutB.PartnerKnown);
			global::Sims3.SimIFace.IPropertyStreamWriter child;
			child = writer.CreateChild(628126515u);
			this.mSTC.ExportContent(resKeyTable, objIdTable, child);
			writer.CommitChild();
			child = null;
			child = writer.CreateChild(931256501u);
			this.mLTR.ExportContent(resKeyTable, objIdTable, child);
			writer.CommitChild();
			child = null;
			if (this.RomanceVisibilityState != null)
			{
				child = writer.CreateChild(931256502u);
				this.RomanceVisibilityState.ExportContent(resKeyTable, objIdTable, child);
				writer.CommitChild();
				child = null;
			}
			writer.WriteBool(112342798u, this.mPreviousRelationship.WasPreviousSocialPositive);
			writer.WriteString(1168650201u, this.mPreviousRelationship.Stc.ToString());
			writer.WriteFloat(848988673u, this.mPreviousRelationship.STCLiking);
			writer.WriteFloat(56231355u, this.mPreviousRelationship.LTRLiking);
			writer.WriteUint32(2499957253u, (uint)this.mPreviousRelationship.LTRInteractionBits);
			if (this.ProposerDesc != null)
			{
				writer.WriteUint64(156269391u, this.ProposerDesc.SimDescriptionId);
			}
			writer.WriteBool(4096026229u, this.HasSavedFromDeath);
			writer.WriteFloat(3161435687u, this.AttractionScore);
			return true;
		}

		/// <summary>
		/// The LTR must be read before the romance child, because romance visibility is restored
		/// only when the imported LTR state is romantic. Missing fields fall back to the defaults
		/// given, and a missing attraction score becomes PositiveInfinity, so it can be computed
		/// again later.
		/// </summary>
		public bool ImportContent(global::Sims3.SimIFace.CustomContent.ResKeyTable resKeyTable, global::Sims3.SimIFace.CustomContent.ObjectIdTable objIdTable, global::Sims3.SimIFace.IPropertyStreamReader reader)
		{
			bool partnerKnown;
			reader.ReadBool(93664374u, out partnerKnown, false);
			this.mWhatBHasLearnedAboutA.PartnerKnown = partnerKnown;
			reader.ReadBool(1630689554u, out partnerKnown, false);
			this.mWhatAHasLearnedAboutB.PartnerKnown = partnerKnown;
			global::Sims3.SimIFace.IPropertyStreamReader child;
			child = reader.GetChild(628126515u);
			if (child != null)
			{
				this.mSTC.ImportContent(resKeyTable, objIdTable, child);
			}
			child = reader.GetChild(931256501u);
			if (child != null)
			{
				this.mLTR.ImportContent(resKeyTable, objIdTable, child);
			}
			child = reader.GetChild(931256502u);
			if (child != null && global::Sims3.Gameplay.Socializing.LTRData.Get(CurrentLTR).IsRomantic)
			{
				if (this.RomanceVisibilityState == null)
				{
					this.RomanceVisibilityState = new global::Sims3.Gameplay.Socializing.RomanceVisibilityState(this);
				}
				this.RomanceVisibilityState.ImportContent(resKeyTable, objIdTable, child);
			}
			reader.ReadBool(112342798u, out this.mPreviousRelationship.WasPreviousSocialPositive, false);
			string stc;
			reader.ReadString(1168650201u, out stc, "");
			this.mPreviousRelationship.Stc = global::Sims3.Gameplay.Socializing.Relationship.GetStcEnumValue(stc);
			reader.ReadFloat(848988673u, out this.mPreviousRelationship.STCLiking, 0f);
			reader.ReadFloat(56231355u, out this.mPreviousRelationship.LTRLiking, 0f);
			uint interactionBits;
			reader.ReadUint32(2499957253u, out interactionBits, 0u);
			this.mPreviousRelationship.LTRInteractionBits = (global::Sims3.Gameplay.Socializing.LongTermRelationship.InteractionBits)interactionBits;
			// ulong.MaxValue means no proposer was saved. A saved id is first mapped through the
			// old-to-new id table, if there is one, and otherwise looked up directly. If nothing
			// is found, ProposerDesc becomes null.
			ulong num;
			reader.ReadUint64(156269391u, out num, ulong.MaxValue);
			if (num != ulong.MaxValue)
			{
				global::Sims3.Gameplay.CAS.SimDescription proposer;
				if (global::Sims3.Gameplay.CAS.Household.sOldIdToNewSimDescriptionMap == null || !global::Sims3.Gameplay.CAS.Household.sOldIdToNewSimDescriptionMap.TryGetValue(num, out proposer))
				{
					proposer = global::Sims3.Gameplay.CAS.SimDescription.Find(num);
				}
				this.ProposerDesc = proposer;
			}
			reader.ReadBool(4096026229u, out this.HasSavedFromDeath, false);
			reader.ReadFloat(3161435687u, out this.AttractionScore, float.PositiveInfinity);
			return true;
		}

		/// <summary>
		/// Writes one Relationship element from s's side: the other sim's full name, the LTR state,
		/// the liking and the STC state, as plain strings.
		/// </summary>
		public void DnPExport(global::Sims3.Gameplay.Actors.Sim s, global::Sims3.Gameplay.Utilities.CustomXmlWriter writer)
		{
			global::Sims3.Gameplay.CAS.SimDescription simDescription = this.GetOtherSimDescription(s.SimDescription);
			writer.WriteStartElement("Relationship");
			writer.WriteElementString("OtherSim", simDescription.FullName);
			writer.WriteElementString("LTR", this.LTR.CurrentLTR.ToString());
			writer.WriteElementString("Liking", this.LTR.Liking.ToString());
			writer.WriteElementString("STC", this.STC.CurrentSTC.ToString());
			writer.WriteEndElement();
		}

		/// <summary>
		/// Reads Marry, Propose and MakeCommitment before clearing them along with
		/// HaveParentsBlessed. A married pair gets Divorce, and its anniversary alarm is removed
		/// and the anniversary dropped. An engaged or committed pair gets BreakUp. A pair with none
		/// of these just loses the bits.
		/// </summary>
		public void SetInteractionBitsAfterBreakup()
		{
			bool flag = this.LTR.HasInteractionBit(global::Sims3.Gameplay.Socializing.LongTermRelationship.InteractionBits.Marry);
			bool flag2 = this.LTR.HasInteractionBit(global::Sims3.Gameplay.Socializing.LongTermRelationship.InteractionBits.Propose) || this.LTR.HasInteractionBit(global::Sims3.Gameplay.Socializing.LongTermRelationship.InteractionBits.MakeCommitment);
			this.LTR.RemoveInteractionBit(global::Sims3.Gameplay.Socializing.LongTermRelationship.InteractionBits.Propose);
			this.LTR.RemoveInteractionBit(global::Sims3.Gameplay.Socializing.LongTermRelationship.InteractionBits.MakeCommitment);
			this.LTR.RemoveInteractionBit(global::Sims3.Gameplay.Socializing.LongTermRelationship.InteractionBits.Marry);
			this.LTR.RemoveInteractionBit(global::Sims3.Gameplay.Socializing.LongTermRelationship.InteractionBits.HaveParentsBlessed);
			if (flag)
			{
				this.LTR.AddInteractionBit(global::Sims3.Gameplay.Socializing.LongTermRelationship.InteractionBits.Divorce);
				if (this.WeddingAnniversary != null)
				{
					global::Sims3.Gameplay.Utilities.AlarmManager.Global.RemoveAlarm(this.WeddingAnniversary.AnniversaryAlarm);
					this.WeddingAnniversary = null;
					return;
				}
			}
			else if (flag2)
			{
				this.LTR.AddInteractionBit(global::Sims3.Gameplay.Socializing.LongTermRelationship.InteractionBits.BreakUp);
			}
		}

		/// <summary>
		/// Adding zero does nothing. Once the total reaches the absolute threshold, A is recorded
		/// as impressed by B, whichever sim shows the effect, and the full effect plays. Below it,
		/// this call's own points choose the high or low effect.
		/// </summary>
		public void AddImpressCelebrityPoints(uint pointsToAdd, global::Sims3.Gameplay.Actors.Sim simThatShowsVfx)
		{
			if (pointsToAdd == 0u)
			{
				return;
			}
			string name = null;
			this.mLTR.ImpressCelebrityPoints += pointsToAdd;
			if (this.mLTR.ImpressCelebrityPoints >= global::Sims3.Gameplay.CelebritySystem.CelebrityManager.kAbsoluteCelebrityImpressThreshold)
			{
				this.SimDescriptionA.CelebrityManager.AddImpressedBy(this.SimDescriptionB, true);
				name = "ep3CelebrityImpressFull";
			}
			else
			{
				name = ((pointsToAdd >= global::Sims3.Gameplay.CelebritySystem.CelebrityManager.kCelebrityImpressSocialAcceptThreshold)) ? "ep3CelebrityImpressHigh" : "ep3CelebrityImpressLow";
			}
			global::Sims3.SimIFace.VisualEffect vfxController = global::Sims3.SimIFace.VisualEffect.Create(name);
			simThatShowsVfx.ParentHeadlineFx(vfxController);
			vfxController.SubmitOneShotEffect(global::Sims3.SimIFace.VisualEffect.TransitionType.SoftTransition);
		}

		/// <summary>
		/// Clamps at zero so the unsigned total cannot wrap. Example: 5 minus 8 gives 0.
		/// </summary>
		internal void SubtractImpressCelebrityPoints(uint pointsToSubtract)
		{
			if (this.mLTR.ImpressCelebrityPoints > pointsToSubtract)
			{
				this.mLTR.ImpressCelebrityPoints -= pointsToSubtract;
				return;
			}
			this.mLTR.ImpressCelebrityPoints = 0u;
		}

		/// <summary>
		/// Strictly greater, so a later category that ties the current high score does not replace
		/// the earlier one.
		/// </summary>
		private bool TestWasNewHighScore(Relationship.AttractionType type, float newScore, ref float highScore)
		{
			if (newScore > highScore)
			{
				highScore = newScore;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Categories without a case, including None, give TNSNames.None, and then no notification
		/// is shown.
		/// </summary>
		private global::Sims3.Gameplay.Actors.TNSNames GetReasonTNS(global::Sims3.Gameplay.Socializing.Relationship.AttractionType type)
		{
			global::Sims3.Gameplay.Actors.TNSNames result = global::Sims3.Gameplay.Actors.TNSNames.None;
			global::Sims3.Gameplay.Socializing.Relationship.AttractionType attractionType = type;
			switch (attractionType)
			{
				case global::Sims3.Gameplay.Socializing.Relationship.AttractionType.Astro:
					result = global::Sims3.Gameplay.Actors.TNSNames.AttractiveAstro;
					break;
				case global::Sims3.Gameplay.Socializing.Relationship.AttractionType.Attractive:
					result = global::Sims3.Gameplay.Actors.TNSNames.AttractiveAttractive;
					break;
				case global::Sims3.Gameplay.Socializing.Relationship.AttractionType.Buffs:
					result = global::Sims3.Gameplay.Actors.TNSNames.AttractiveBuffs;
					break;
				case global::Sims3.Gameplay.Socializing.Relationship.AttractionType.Career:
					result = global::Sims3.Gameplay.Actors.TNSNames.AttractiveCareer;
					break;
				case global::Sims3.Gameplay.Socializing.Relationship.AttractionType.Celebrity:
					result = global::Sims3.Gameplay.Actors.TNSNames.AttractiveCelebrity;
					break;
				case global::Sims3.Gameplay.Socializing.Relationship.AttractionType.Money:
					result = global::Sims3.Gameplay.Actors.TNSNames.AttractiveMoney;
					break;
				case global::Sims3.Gameplay.Socializing.Relationship.AttractionType.Occult:
					result = global::Sims3.Gameplay.Actors.TNSNames.AttractiveOccult;
					break;
				case global::Sims3.Gameplay.Socializing.Relationship.AttractionType.Physical:
					result = global::Sims3.Gameplay.Actors.TNSNames.AttractivePhysical;
					break;
				case global::Sims3.Gameplay.Socializing.Relationship.AttractionType.Skill:
					result = global::Sims3.Gameplay.Actors.TNSNames.AttractiveSkill;
					break;
				case global::Sims3.Gameplay.Socializing.Relationship.AttractionType.Trait:
					result = global::Sims3.Gameplay.Actors.TNSNames.AttractiveTrait;
					break;
			}
			return result;
		}

		/// <summary>
		/// Scores only once: a finite score returns at once. A bot or the Grim Reaper sets 0, which
		/// also stops later attempts. Other early exits (a sim not in the world, no selectable sim,
		/// a non-human, a spouse or fiancee, no romance allowed, gender preference) leave infinity,
		/// so the score can be tried again later. The reason shown is the category with the largest
		/// positive gain.
		/// </summary>
		public void CalculateAttractionScore()
		{
			if (this.AttractionScore != float.PositiveInfinity)
			{
				return;
			}
			global::Sims3.Gameplay.Actors.Sim createdSim = this.SimDescriptionA.CreatedSim;
			global::Sims3.Gameplay.Actors.Sim createdSim2 = this.SimDescriptionB.CreatedSim;
			if (createdSim == null || createdSim2 == null)
			{
				return;
			}
			if (!createdSim.IsSelectable && !createdSim2.IsSelectable)
			{
				return;
			}
			if (!createdSim.IsHuman || !createdSim2.IsHuman)
			{
				return;
			}
			if (createdSim.SimDescription.IsEP11Bot || createdSim2.SimDescription.IsEP11Bot)
			{
				this.AttractionScore = 0f;
				return;
			}
			if (createdSim.Service is global::Sims3.Gameplay.Services.GrimReaper || createdSim2.Service is global::Sims3.Gameplay.Services.GrimReaper)
			{
				this.AttractionScore = 0f;
				return;
			}
			global::Sims3.UI.Controller.LongTermRelationshipTypes currentLTR = this.LTR.CurrentLTR;
			if (currentLTR == global::Sims3.UI.Controller.LongTermRelationshipTypes.Spouse || currentLTR == global::Sims3.UI.Controller.LongTermRelationshipTypes.Fiancee)
			{
				return;
			}
			if (!this.SimDescriptionA.CanHaveRomanceWith(this.SimDescriptionB))
			{
				return;
			}
			if (!this.SimDescriptionA.CheckAutonomousGenderPreference(this.SimDescriptionB))
			{
				return;
			}
			// Starts from a random value between index 0 and index 1 of kBaseRandomAttraction.
			float num = global::Sims3.Gameplay.Core.RandomUtil.GetFloat(global::Sims3.Gameplay.Socializing.Relationship.kBaseRandomAttraction[0], global::Sims3.Gameplay.Socializing.Relationship.kBaseRandomAttraction[1]);
			float num2 = num;
			float highScore = 0f;
			float num3 = 0f;
			global::Sims3.Gameplay.Socializing.Relationship.AttractionType attractionType = global::Sims3.Gameplay.Socializing.Relationship.AttractionType.None;
			// Compares every trait pair across the two sims. Each shared trait adds kTraitModifier
			// once, and each conflicting pair subtracts it once.
			foreach (global::Sims3.Gameplay.ActorSystems.Trait current in createdSim.TraitManager.List)
			{
				foreach (global::Sims3.Gameplay.ActorSystems.Trait current2 in createdSim2.TraitManager.List)
				{
					if (current.TraitGuid == current2.TraitGuid)
					{
						num += global::Sims3.Gameplay.Socializing.Relationship.kTraitModifier;
					}
					else if (global::Sims3.Gameplay.ActorSystems.TraitManager.DoTraitsConflict(current.Guid, current2.Guid))
					{
						num -= global::Sims3.Gameplay.Socializing.Relationship.kTraitModifier;
					}
				}
			}
			// num3 is this category's own gain, and num2 becomes the new baseline. The same two
			// steps follow each category. Example: base 20, one shared trait (+10), career levels
			// 5 and 3 (+8), 12 skill levels in total (+6), matching signs (+20) and funds of 80000
			// and 10000 (+10) give 74, which is attracted, with Astro as the reason.
			num3 = num - num2;
			num2 = num;
			if (this.TestWasNewHighScore(global::Sims3.Gameplay.Socializing.Relationship.AttractionType.Trait, num3, ref highScore))
			{
				attractionType = global::Sims3.Gameplay.Socializing.Relationship.AttractionType.Trait;
			}
			global::Sims3.Gameplay.Careers.Occupation occupation = createdSim.Occupation;
			if (occupation != null)
			{
				num += occupation.CareerLevel * global::Sims3.Gameplay.Socializing.Relationship.kCareerBonusPerLevel;
			}
			global::Sims3.Gameplay.Careers.Occupation occupation2 = createdSim2.Occupation;
			if (occupation2 != null)
			{
				num += occupation2.CareerLevel * global::Sims3.Gameplay.Socializing.Relationship.kCareerBonusPerLevel;
			}
			num3 = num - num2;
			num2 = num;
			if (this.TestWasNewHighScore(global::Sims3.Gameplay.Socializing.Relationship.AttractionType.Career, num3, ref highScore))
			{
				attractionType = global::Sims3.Gameplay.Socializing.Relationship.AttractionType.Career;
			}
			foreach (global::Sims3.Gameplay.Skills.Skill current3 in createdSim.SkillManager.List)
			{
				num += (float)current3.SkillLevel * global::Sims3.Gameplay.Socializing.Relationship.kSkillBonusPerLevel;
			}
			foreach (global::Sims3.Gameplay.Skills.Skill current4 in createdSim2.SkillManager.List)
			{
				num += (float)current4.SkillLevel * global::Sims3.Gameplay.Socializing.Relationship.kSkillBonusPerLevel;
			}
			num3 = num - num2;
			num2 = num;
			if (this.TestWasNewHighScore(global::Sims3.Gameplay.Socializing.Relationship.AttractionType.Skill, num3, ref highScore))
			{
				attractionType = global::Sims3.Gameplay.Socializing.Relationship.AttractionType.Skill;
			}
			// One matching occult bonus at most, even when several conditions hold.
			if ((createdSim.IsGhostOrHasGhostBuff && createdSim2.IsGhostOrHasGhostBuff) || (this.SimDescriptionA.IsMummy && this.SimDescriptionB.IsMummy) || (this.SimDescriptionA.IsVampire && this.SimDescriptionB.IsVampire) || (this.SimDescriptionA.IsMummy && this.SimDescriptionB.IsMummy))
			{
				num += global::Sims3.Gameplay.Socializing.Relationship.kBonusForMatchingOccult;
			}
			num3 = num - num2;
			num2 = num;
			if (this.TestWasNewHighScore(global::Sims3.Gameplay.Socializing.Relationship.AttractionType.Occult, num3, ref highScore))
			{
				attractionType = global::Sims3.Gameplay.Socializing.Relationship.AttractionType.Occult;
			}
			global::Sims3.Gameplay.CelebritySystem.CelebrityManager celebrityManager = createdSim.CelebrityManager;
			if (celebrityManager != null)
			{
				num += (float)celebrityManager.Level * global::Sims3.Gameplay.Socializing.Relationship.kCelebrityBonusPerLevel;
			}
			global::Sims3.Gameplay.CelebritySystem.CelebrityManager celebrityManager2 = createdSim2.CelebrityManager;
			if (celebrityManager2 != null)
			{
				num += (float)celebrityManager2.Level * global::Sims3.Gameplay.Socializing.Relationship.kCelebrityBonusPerLevel;
			}
			num3 = num - num2;
			num2 = num;
			if (this.TestWasNewHighScore(global::Sims3.Gameplay.Socializing.Relationship.AttractionType.Celebrity, num3, ref highScore))
			{
				attractionType = global::Sims3.Gameplay.Socializing.Relationship.AttractionType.Celebrity;
			}
			if (this.SimDescriptionA.Zodiac == this.SimDescriptionB.Zodiac)
			{
				num += global::Sims3.Gameplay.Socializing.Relationship.kMatchingSignsBonus;
			}
			num3 = num - num2;
			num2 = num;
			if (this.TestWasNewHighScore(global::Sims3.Gameplay.Socializing.Relationship.AttractionType.Astro, num3, ref highScore))
			{
				attractionType = global::Sims3.Gameplay.Socializing.Relationship.AttractionType.Astro;
			}
			// Each sim gets only the highest tier its funds reach. Example: 75000 passes 70000 but
			// not 200000, so it adds 10.
			int familyFunds = createdSim.FamilyFunds;
			if (familyFunds >= global::Sims3.Gameplay.Socializing.Relationship.kAttractedMoneyAmounts[2])
			{
				num += global::Sims3.Gameplay.Socializing.Relationship.kAttractedMoneyBonuses[2];
			}
			else if (familyFunds >= global::Sims3.Gameplay.Socializing.Relationship.kAttractedMoneyAmounts[1])
			{
				num += global::Sims3.Gameplay.Socializing.Relationship.kAttractedMoneyBonuses[1];
			}
			else if (familyFunds >= global::Sims3.Gameplay.Socializing.Relationship.kAttractedMoneyAmounts[0])
			{
				num += global::Sims3.Gameplay.Socializing.Relationship.kAttractedMoneyBonuses[0];
			}
			int familyFunds2 = createdSim2.FamilyFunds;
			if (familyFunds2 >= global::Sims3.Gameplay.Socializing.Relationship.kAttractedMoneyAmounts[2])
			{
				num += global::Sims3.Gameplay.Socializing.Relationship.kAttractedMoneyBonuses[2];
			}
			else if (familyFunds2 >= global::Sims3.Gameplay.Socializing.Relationship.kAttractedMoneyAmounts[1])
			{
				num += global::Sims3.Gameplay.Socializing.Relationship.kAttractedMoneyBonuses[1];
			}
			else if (familyFunds2 >= global::Sims3.Gameplay.Socializing.Relationship.kAttractedMoneyAmounts[0])
			{
				num += global::Sims3.Gameplay.Socializing.Relationship.kAttractedMoneyBonuses[0];
			}
			num3 = num - num2;
			num2 = num;
			if (this.TestWasNewHighScore(global::Sims3.Gameplay.Socializing.Relationship.AttractionType.Money, num3, ref highScore))
			{
				attractionType = global::Sims3.Gameplay.Socializing.Relationship.AttractionType.Money;
			}
			if (createdSim.HasTrait(global::Sims3.Gameplay.ActorSystems.TraitNames.Attractive))
			{
				num += global::Sims3.Gameplay.Socializing.Relationship.kAttractionLifetimeRewardBonus;
			}
			if (createdSim2.HasTrait(global::Sims3.Gameplay.ActorSystems.TraitNames.Attractive))
			{
				num += global::Sims3.Gameplay.Socializing.Relationship.kAttractionLifetimeRewardBonus;
			}
			num3 = num - num2;
			num2 = num;
			if (this.TestWasNewHighScore(global::Sims3.Gameplay.Socializing.Relationship.AttractionType.Attractive, num3, ref highScore))
			{
				attractionType = global::Sims3.Gameplay.Socializing.Relationship.AttractionType.Attractive;
			}
			global::Sims3.Gameplay.ActorSystems.BuffManager buffManager = createdSim.BuffManager;
			global::Sims3.Gameplay.ActorSystems.BuffManager buffManager2 = createdSim2.BuffManager;
			// Each listed buff is counted per sim: positive buffs add kPerBuffModifier and
			// negative ones subtract it.
			global::Sims3.Gameplay.ActorSystems.BuffNames[] array = global::Sims3.Gameplay.Socializing.Relationship.kPositiveBuffList;
			for (int i = 0; i < array.Length; i++)
			{
				global::Sims3.Gameplay.ActorSystems.BuffNames key = array[i];
				if (buffManager.HasElement(key))
				{
					num += global::Sims3.Gameplay.Socializing.Relationship.kPerBuffModifier;
				}
				if (buffManager2.HasElement(key))
				{
					num += global::Sims3.Gameplay.Socializing.Relationship.kPerBuffModifier;
				}
			}
			global::Sims3.Gameplay.ActorSystems.BuffNames[] array2 = global::Sims3.Gameplay.Socializing.Relationship.kNegativeBuffList;
			for (int j = 0; j < array2.Length; j++)
			{
				global::Sims3.Gameplay.ActorSystems.BuffNames key2 = array2[j];
				if (buffManager.HasElement(key2))
				{
					num -= global::Sims3.Gameplay.Socializing.Relationship.kPerBuffModifier;
				}
				if (buffManager2.HasElement(key2))
				{
					num -= global::Sims3.Gameplay.Socializing.Relationship.kPerBuffModifier;
				}
			}
			num3 = num - num2;
			num2 = num;
			if (this.TestWasNewHighScore(global::Sims3.Gameplay.Socializing.Relationship.AttractionType.Buffs, num3, ref highScore))
			{
				attractionType = global::Sims3.Gameplay.Socializing.Relationship.AttractionType.Buffs;
			}
			// The score is stored whether or not it passes the threshold. Only an attracted pair
			// gets the NPC controller, the headline effects, the speech balloons showing the other
			// sim's thumbnail, the events and the sound.
			this.AttractionScore = num;
			if (this.AreAttracted)
			{
				this.AttractionNPCController = new global::Sims3.Gameplay.Socializing.AttractionNPCBehaviorController(this);
				global::Sims3.SimIFace.VisualEffect vfxController = global::Sims3.SimIFace.VisualEffect.Create("ep8AttractionSystem");
				createdSim.ParentHeadlineFx(vfxController);
				vfxController.SubmitOneShotEffect(global::Sims3.SimIFace.VisualEffect.TransitionType.SoftTransition);
				global::Sims3.SimIFace.VisualEffect vfxController2 = global::Sims3.SimIFace.VisualEffect.Create("ep8AttractionSystem");
				createdSim2.ParentHeadlineFx(vfxController2);
				vfxController2.SubmitOneShotEffect(global::Sims3.SimIFace.VisualEffect.TransitionType.SoftTransition);
				global::Sims3.Gameplay.ThoughtBalloons.ThoughtBalloonManager.BalloonData balloonData = new global::Sims3.Gameplay.ThoughtBalloons.ThoughtBalloonManager.BalloonData(createdSim2.GetThumbnailKey());
				balloonData.BalloonType = global::Sims3.Gameplay.ThoughtBalloons.ThoughtBalloonTypes.kSpeechBalloon;
				createdSim.ThoughtBalloonManager.ShowBalloon(balloonData);
				global::Sims3.Gameplay.ThoughtBalloons.ThoughtBalloonManager.BalloonData balloonData2 = new global::Sims3.Gameplay.ThoughtBalloons.ThoughtBalloonManager.BalloonData(createdSim.GetThumbnailKey());
				balloonData2.BalloonType = global::Sims3.Gameplay.ThoughtBalloons.ThoughtBalloonTypes.kSpeechBalloon;
				createdSim2.ThoughtBalloonManager.ShowBalloon(balloonData2);
				global::Sims3.Gameplay.Actors.TNSNames reasonTNS = this.GetReasonTNS(attractionType);
				if (reasonTNS != global::Sims3.Gameplay.Actors.TNSNames.None)
				{
					// The notice goes to the selectable sim, A when both are selectable, and names
					// the other sim.
					global::Sims3.Gameplay.Actors.Sim sim = (!createdSim.IsSelectable) ? createdSim2 : createdSim;
					global::Sims3.Gameplay.Actors.Sim sim2 = (createdSim != sim) ? createdSim : createdSim2;
					sim.ShowTNSIfSelectable(reasonTNS, sim2, sim, new object[]
					{
						sim2,
						sim
					});
				}
				global::Sims3.Gameplay.EventSystem.EventTracker.SendEvent(global::Sims3.Gameplay.EventSystem.EventTypeId.kMeetAttractiveSim, createdSim);
				global::Sims3.Gameplay.EventSystem.EventTracker.SendEvent(global::Sims3.Gameplay.EventSystem.EventTypeId.kMeetAttractiveSim, createdSim2);
				global::Sims3.SimIFace.Audio.StartObjectSound(createdSim.IsSelectable ? createdSim.ObjectId : createdSim2.ObjectId, "sting_attraction", false);
			}
		}

		/// <summary>
		/// Builds a fresh copy of the known-trait list on every call.
		/// </summary>
		public int KnownTraitsCount(global::Sims3.UI.CAS.IMiniSimDescription s)
		{
			return this.KnownTraits(s).Count;
		}

		/// <summary>
		/// The ulong is cast straight to TraitNames before the lookup.
		/// </summary>
		public bool KnownTraitsContains(global::Sims3.UI.CAS.IMiniSimDescription s, ulong traitName)
		{
			return this.KnownTraits(s).Contains((global::Sims3.Gameplay.ActorSystems.TraitNames)traitName);
		}

		/// <summary>
		/// The ulong is cast straight to InteractionBits, so it must carry valid bit values.
		/// </summary>
		public bool HasInteractionBitSet(ulong bit)
		{
			return this.HasInteractionBitSet((global::Sims3.Gameplay.Socializing.LongTermRelationship.InteractionBits)bit);
		}

		public string GetDebugTextForRomanceVisibility(ulong simDescriptionId)
		{
			if (this.RomanceVisibilityState != null)
			{
				return this.RomanceVisibilityState.ToString();
			}
			return null;
		}

		/// <summary>
		/// Tells the state whether A is the cheater. Any id that is not A's is treated as B.
		/// </summary>
		public void SetRomanceToCheating(ulong cheaterSimDescriptionId)
		{
			if (this.RomanceVisibilityState != null)
			{
				this.RomanceVisibilityState.SetRomanceToCheating(this.SimDescriptionA.SimDescriptionId == cheaterSimDescriptionId);
			}
		}

		/// <summary>
		/// The out value is the start in ticks only while the romance is active; otherwise it is 0
		/// and the method returns false.
		/// </summary>
		public bool TryGetActiveRomanceStartTime(out long startTime)
		{
			if (this.RomanceVisibilityState != null && this.RomanceVisibilityState.IsActive)
			{
				startTime = this.RomanceVisibilityState.StartTime.Ticks;
				return true;
			}
			startTime = 0L;
			return false;
		}

		public float RomanceVisibilityPoints
		{
			get
			{
				if (this.RomanceVisibilityState == null)
				{
					return 0f;
				}
				return this.RomanceVisibilityState.Points;
			}
		}

		public bool IsPetRelationship
		{
			get
			{
				return this.IsPetRel;
			}
		}

		/// <summary>
		/// Needs both sims to be pets. IsPetToHumanRelationship is the rest of the pet
		/// relationships.
		/// </summary>
		public bool IsPetToPetRelationship
		{
			get
			{
				return this.SimDescriptionA.IsPet && this.SimDescriptionB.IsPet;
			}
		}

		public bool IsPetToHumanRelationship
		{
			get
			{
				return this.IsPetRelationship && !this.IsPetToPetRelationship;
			}
		}

		/// <summary>
		/// A romantic state is reset to Friend through ForceChangeState, and then the romance
		/// visibility state is cleaned up and dropped.
		/// </summary>
		public void CleanSlate(ulong simDescriptionId)
		{
			global::Sims3.Gameplay.Socializing.LTRData lTRData = global::Sims3.Gameplay.Socializing.LTRData.Get(this.CurrentLTR);
			if (lTRData != null && lTRData.IsRomantic)
			{
				this.ForceChangeState(global::Sims3.UI.Controller.LongTermRelationshipTypes.Friend);
			}
			this.RomanceVisibilityState.Cleanup();
			this.RomanceVisibilityState = null;
		}

		public bool AreRoommates()
		{
			return this.Roommates;
		}

		/// <summary>
		/// Copies a relationship of the same two sims whose A and B may be in the other order. When
		/// A's id does not match, the per-side fields (stay-over times and learned info) are
		/// crossed over so each side keeps its own data.
		/// </summary>
		internal void CopyRelationship(global::Sims3.Gameplay.Socializing.Relationship relationship)
		{
			this.LastDayFlirty = relationship.LastDayFlirty;
			this.mMarriedInGame = relationship.mMarriedInGame;
			this.mPreviousRelationship = relationship.mPreviousRelationship;
			this.NumberOfDates = relationship.NumberOfDates;
			this.mIsGenieWishRelationship = relationship.mIsGenieWishRelationship;
			this.AttractionScore = relationship.AttractionScore;
			if (relationship.SimDescriptionA.SimDescriptionId == this.SimDescriptionA.SimDescriptionId)
			{
				this.mWhenAllowedToStayOverSimA = relationship.mWhenAllowedToStayOverSimA;
				this.mWhenAllowedToStayOverSimB = relationship.mWhenAllowedToStayOverSimB;
				this.mWhatAHasLearnedAboutB.CopyInfo(relationship.mWhatAHasLearnedAboutB);
				this.mWhatBHasLearnedAboutA.CopyInfo(relationship.mWhatBHasLearnedAboutA);
			}
			else
			{
				this.mWhenAllowedToStayOverSimA = relationship.mWhenAllowedToStayOverSimB;
				this.mWhenAllowedToStayOverSimB = relationship.mWhenAllowedToStayOverSimA;
				this.mWhatAHasLearnedAboutB.CopyInfo(relationship.mWhatBHasLearnedAboutA);
				this.mWhatBHasLearnedAboutA.CopyInfo(relationship.mWhatAHasLearnedAboutB);
			}
			this.mLTR.CopyLtr(relationship.mLTR);
			this.mSTC.CopyStc(relationship.mSTC);
			// Keeps the partner links in step with the copied LTR. Partner, Fiancee and Spouse
			// link both sims; any other state clears A's partner if it was B.
			switch (this.mLTR.CurrentLTR)
			{
				case global::Sims3.UI.Controller.LongTermRelationshipTypes.Partner:
				case global::Sims3.UI.Controller.LongTermRelationshipTypes.Fiancee:
				case global::Sims3.UI.Controller.LongTermRelationshipTypes.Spouse:
					if (this.SimDescriptionA.Partner != this.SimDescriptionB)
					{
						this.SimDescriptionA.Partner = this.SimDescriptionB;
						this.SimDescriptionB.Partner = this.SimDescriptionA;
					}
					break;
				default:
					if (this.SimDescriptionA.Partner == this.SimDescriptionB)
					{
						this.SimDescriptionA.ClearPartner();
					}
					break;
			}
			// The proposer is matched by id: A if the id is A's, otherwise B.
			if (relationship.mProposerDesc != null)
			{
				if (relationship.mProposerDesc.SimDescriptionId == this.SimDescriptionA.SimDescriptionId)
				{
					this.mProposerDesc = this.SimDescriptionA;
				}
				else
				{
					this.mProposerDesc = this.SimDescriptionB;
				}
			}
			if (relationship.RomanceVisibilityState != null)
			{
				if (this.RomanceVisibilityState == null)
				{
					this.RomanceVisibilityState = new global::Sims3.Gameplay.Socializing.RomanceVisibilityState(this);
				}
				this.RomanceVisibilityState.CopyRomanceVisibilityState(relationship.RomanceVisibilityState);
			}
		}

		/// <summary>
		/// A mini relationship's SimDescriptionId names the other sim, so if mrA points at B it
		/// holds A's view of B. The LTR is taken from mrA only. A romance state is created only
		/// when both sides are flagged as in an active romance.
		/// </summary>
		internal void UpdateFromMiniRelationship(global::Sims3.Gameplay.CAS.MiniRelationship mrA, global::Sims3.Gameplay.CAS.MiniRelationship mrB)
		{
			this.LTR.UpdateFromMiniRelationship(mrA);
			if (mrA.SimDescriptionId == this.SimDescriptionB.SimDescriptionId)
			{
				this.mWhatAHasLearnedAboutB.UpdateFromMiniRelationship(mrA);
				this.mWhatBHasLearnedAboutA.UpdateFromMiniRelationship(mrB);
			}
			else
			{
				this.mWhatAHasLearnedAboutB.UpdateFromMiniRelationship(mrB);
				this.mWhatBHasLearnedAboutA.UpdateFromMiniRelationship(mrA);
			}
			if (mrA.HasFlags(global::Sims3.Gameplay.CAS.MiniRelationship.FlagField.IsRomanceActive) && mrB.HasFlags(global::Sims3.Gameplay.CAS.MiniRelationship.FlagField.IsRomanceActive) && this.RomanceVisibilityState == null)
			{
				this.RomanceVisibilityState = new global::Sims3.Gameplay.Socializing.RomanceVisibilityState(this);
			}
			if (this.RomanceVisibilityState != null)
			{
				this.RomanceVisibilityState.UpdateFromMiniRelationships(mrA, mrB);
			}
		}

		/// <summary>
		/// Looks at sims in the radius, in the actor's room, other than the pair, who are on a
		/// world lot or can see either sim. The highest visibility among them updates the points
		/// once. Medium and High jealousy also make each such watcher accuse the pair.
		/// </summary>
		internal void UpdateRomanceVisibilityForPdaIfNecessary(global::Sims3.Gameplay.Actors.Sim pdaActor, global::Sims3.Gameplay.Actors.Sim pdaTarget, global::Sims3.Gameplay.Socializing.JealousyLevel jealousyLevel)
		{
			if (this.RomanceVisibilityState != null)
			{
				int roomId = pdaActor.RoomId;
				float num = 0f;
				foreach (global::Sims3.Gameplay.Actors.Sim current in Queries.GetObjects<global::Sims3.Gameplay.Actors.Sim>(pdaActor.Position, global::Sims3.Gameplay.Socializing.RomanceVisibilityState.kRomanceVisibilityRadius))
				{
					if (current != pdaActor && current != pdaTarget && current.RoomId == roomId && (current.LotCurrent.IsWorldLot || current.CanSeeObject(pdaActor) || current.CanSeeObject(pdaTarget)))
					{
						bool flag;
						bool flag2;
						float romanceVisibilityForPda = this.RomanceVisibilityState.GetRomanceVisibilityForPda(current, out flag, out flag2);
						if (romanceVisibilityForPda > num)
						{
							num = romanceVisibilityForPda;
						}
						switch (jealousyLevel)
						{
							case global::Sims3.Gameplay.Socializing.JealousyLevel.Medium:
							case global::Sims3.Gameplay.Socializing.JealousyLevel.High:
								this.RomanceVisibilityState.AccuseSimForPda(current, this.SimDescriptionA, flag, this.SimDescriptionB, flag2);
								break;
						}
					}
				}
				global::Sims3.Gameplay.Socializing.RomanceVisibilityState.UpdateVisibilityPoints(this.RomanceVisibilityState, (global::Sims3.Gameplay.CAS.SimDescription)null, (global::Sims3.Gameplay.CAS.MiniSimDescription)null, num, true);
			}
		}

		/// <summary>
		/// Visibility rises only when some other household member is on the same lot as the caller,
		/// or, failing that, as the receiver.
		/// </summary>
		public void UpdateRomanceVisibilityForPhoneCallIfNecessary(global::Sims3.Gameplay.Actors.Sim caller, global::Sims3.Gameplay.Actors.Sim receiver)
		{
			if (this.RomanceVisibilityState != null)
			{
				bool flag = false;
				global::Sims3.Gameplay.Core.Lot lotCurrent = caller.LotCurrent;
				foreach (global::Sims3.Gameplay.Actors.Sim current in caller.Household.Sims)
				{
					if (current != caller && current.LotCurrent == lotCurrent)
					{
						flag = true;
						break;
					}
				}
				if (!flag)
				{
					lotCurrent = receiver.LotCurrent;
					foreach (global::Sims3.Gameplay.Actors.Sim current2 in receiver.Household.Sims)
					{
						if (current2 != receiver && current2.LotCurrent == lotCurrent)
						{
							flag = true;
							break;
						}
					}
				}
				if (flag)
				{
					this.RomanceVisibilityState.UpdateRomanceVisibilityForPhoneCalls();
				}
			}
		}

		/// <summary>
		/// Runs only when no romance state exists yet. The cheating checks pass 0, so no partner is
		/// excluded. This pair has no state yet, so it cannot count itself as a competing romance.
		/// Each cheater's count rises by one, both reputations update and the lesson triggers.
		/// </summary>
		internal void UpdateRomanceVisibilityForBrandNewRomance()
		{
			if (this.RomanceVisibilityState == null)
			{
				global::Sims3.Gameplay.Socializing.RomanceVisibilityStateType romanceVisibilityStateType;
				this.UpdateRomanceStateIfSimIsCheating(this.SimDescriptionA, 0uL, out romanceVisibilityStateType);
				global::Sims3.Gameplay.Socializing.RomanceVisibilityStateType romanceVisibilityStateType2;
				this.UpdateRomanceStateIfSimIsCheating(this.SimDescriptionB, 0uL, out romanceVisibilityStateType2);
				this.RomanceVisibilityState = new global::Sims3.Gameplay.Socializing.RomanceVisibilityState(this, romanceVisibilityStateType, romanceVisibilityStateType2);
				if (romanceVisibilityStateType == global::Sims3.Gameplay.Socializing.RomanceVisibilityStateType.Cheating)
				{
					this.SimDescriptionA.IncrementNumberOfCheatingRelationships();
				}
				if (romanceVisibilityStateType2 == global::Sims3.Gameplay.Socializing.RomanceVisibilityStateType.Cheating)
				{
					this.SimDescriptionB.IncrementNumberOfCheatingRelationships();
				}
				global::Sims3.Gameplay.Socializing.RomanceVisibilityState.UpdateSimReputation(this.SimDescriptionA, true);
				global::Sims3.Gameplay.Socializing.RomanceVisibilityState.UpdateSimReputation(this.SimDescriptionB, true);
				global::Sims3.Gameplay.Tutorial.Tutorialette.TriggerLesson(global::Sims3.Gameplay.Tutorial.Lessons.RomanticMoments, null);
			}
		}

		/// <summary>
		/// Skips each sim's romance with the other, so only third-party romances count. This
		/// relationship is then marked as cheating on each side that has one.
		/// </summary>
		internal void UpdateRomanceVisibilityForRecreatingRomance()
		{
			ulong simDescriptionId = this.SimDescriptionA.SimDescriptionId;
			ulong simDescriptionId2 = this.SimDescriptionB.SimDescriptionId;
			global::Sims3.Gameplay.Socializing.RomanceVisibilityStateType romanceVisibilityStateType;
			this.UpdateRomanceStateIfSimIsCheating(this.SimDescriptionA, simDescriptionId2, out romanceVisibilityStateType);
			global::Sims3.Gameplay.Socializing.RomanceVisibilityStateType romanceVisibilityStateType2;
			this.UpdateRomanceStateIfSimIsCheating(this.SimDescriptionB, simDescriptionId, out romanceVisibilityStateType2);
			if (romanceVisibilityStateType == global::Sims3.Gameplay.Socializing.RomanceVisibilityStateType.Cheating)
			{
				this.SetRomanceToCheating(simDescriptionId);
			}
			if (romanceVisibilityStateType2 == global::Sims3.Gameplay.Socializing.RomanceVisibilityStateType.Cheating)
			{
				this.SetRomanceToCheating(simDescriptionId2);
			}
		}

		/// <summary>
		/// Starts as Virtuous. A full relationship counts if it has a romance state and a romantic
		/// LTR state; a mini relationship counts if AreRomantic says so. Every romance found
		/// becomes Cheating and is itself marked as cheated on by sim.
		/// </summary>
		private void UpdateRomanceStateIfSimIsCheating(global::Sims3.Gameplay.CAS.SimDescription sim, ulong ignoringSimId, out global::Sims3.Gameplay.Socializing.RomanceVisibilityStateType brandNewRomanceType)
		{
			brandNewRomanceType = global::Sims3.Gameplay.Socializing.RomanceVisibilityStateType.Virtuous;
			global::System.Collections.Generic.List<global::Sims3.UI.CAS.IMiniRelationship> miniRelationships = global::Sims3.Gameplay.Socializing.Relationship.GetMiniRelationships(sim);
			foreach (global::Sims3.UI.CAS.IMiniRelationship current in miniRelationships)
			{
				if (current.GetOtherSimDescriptionId(sim) != ignoringSimId)
				{
					bool flag = false;
					global::Sims3.Gameplay.Socializing.Relationship relationship = current as global::Sims3.Gameplay.Socializing.Relationship;
					if (relationship != null)
					{
						if (relationship.RomanceVisibilityState != null)
						{
							global::Sims3.Gameplay.Socializing.LTRData lTRData = global::Sims3.Gameplay.Socializing.LTRData.Get(relationship.LTR.CurrentLTR);
							if (lTRData != null && lTRData.IsRomantic)
							{
								flag = true;
							}
						}
					}
					else if (current.AreRomantic())
					{
						flag = true;
					}
					if (flag)
					{
						brandNewRomanceType = global::Sims3.Gameplay.Socializing.RomanceVisibilityStateType.Cheating;
						current.SetRomanceToCheating(sim.SimDescriptionId);
					}
				}
			}
		}

		/// <summary>
		/// Checks both directions: each sim, against the other sim's description.
		/// </summary>
		internal void UpdateBetrayedBuffIfNecessary(global::Sims3.Gameplay.Socializing.WaysToFixBetrayedBuff type)
		{
			global::Sims3.Gameplay.Socializing.RomanceVisibilityState.RemoveBetrayedBuffInNecessary(this.SimDescriptionA.CreatedSim, this.SimDescriptionB, type);
			global::Sims3.Gameplay.Socializing.RomanceVisibilityState.RemoveBetrayedBuffInNecessary(this.SimDescriptionB.CreatedSim, this.SimDescriptionA, type);
		}

		/// <summary>
		/// Non-pet relationships return false and leave chances at 0. For pets, chances is the
		/// action's NumChances minus the remembered uses. Example: 3 chances and 2 remembered uses
		/// give 1. A missing action gives 0 and still returns true.
		/// </summary>
		public bool NumActionPerform(string actionKey, out int chances)
		{
			chances = 0;
			if (this.IsPetRel)
			{
				global::Sims3.Gameplay.Socializing.ActionData actionData = global::Sims3.Gameplay.Socializing.ActionData.Get(actionKey);
				if (actionData != null)
				{
					chances = actionData.NumChances;
				}
				global::System.Collections.Generic.List<global::Sims3.Gameplay.Utilities.DateAndTime> list;
				if (global::Sims3.SimIFace.Lazy.TryGetValue<global::Sims3.Gameplay.Utilities.PairedListDictionary<string, global::System.Collections.Generic.List<global::Sims3.Gameplay.Utilities.DateAndTime>>, string, global::System.Collections.Generic.List<global::Sims3.Gameplay.Utilities.DateAndTime>>(this.mSocialActionMemory, actionKey, out list) && actionData != null)
				{
					chances -= list.Count;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Appends the current time, so each list stays in time order, which
		/// PruneInvalidActionMemory depends on. The list is stored back through Lazy.Set, with the
		/// field passed by reference.
		/// </summary>
		private void RegisterActionPerformed(string actionKey)
		{
			global::System.Collections.Generic.List<global::Sims3.Gameplay.Utilities.DateAndTime> list;
			if (!global::Sims3.SimIFace.Lazy.TryGetValue<global::Sims3.Gameplay.Utilities.PairedListDictionary<string, global::System.Collections.Generic.List<global::Sims3.Gameplay.Utilities.DateAndTime>>, string, global::System.Collections.Generic.List<global::Sims3.Gameplay.Utilities.DateAndTime>>(this.mSocialActionMemory, actionKey, out list))
			{
				list = new global::System.Collections.Generic.List<global::Sims3.Gameplay.Utilities.DateAndTime>();
			}
			list.Add(global::Sims3.Gameplay.Utilities.SimClock.CurrentTime());
			global::Sims3.SimIFace.Lazy.Set<global::Sims3.Gameplay.Utilities.PairedListDictionary<string, global::System.Collections.Generic.List<global::Sims3.Gameplay.Utilities.DateAndTime>>, string, global::System.Collections.Generic.List<global::Sims3.Gameplay.Utilities.DateAndTime>>(ref this.mSocialActionMemory, actionKey, list);
		}

		/// <summary>
		/// Counts the oldest entries until it reaches one younger than
		/// kNumMinutesForPruningSocialAction, then removes that prefix. Example: with a 30-minute
		/// limit and uses 40, 35 and 10 minutes ago, the first two are removed. If every entry is
		/// old, the key goes, and an empty memory becomes null.
		/// </summary>
		public void PruneInvalidActionMemory(string actionKey)
		{
			global::System.Collections.Generic.List<global::Sims3.Gameplay.Utilities.DateAndTime> list;
			if (global::Sims3.SimIFace.Lazy.TryGetValue<global::Sims3.Gameplay.Utilities.PairedListDictionary<string, global::System.Collections.Generic.List<global::Sims3.Gameplay.Utilities.DateAndTime>>, string, global::System.Collections.Generic.List<global::Sims3.Gameplay.Utilities.DateAndTime>>(this.mSocialActionMemory, actionKey, out list))
			{
				int num = 0;
				foreach (global::Sims3.Gameplay.Utilities.DateAndTime current in list)
				{
					if (!(global::Sims3.Gameplay.Utilities.SimClock.ElapsedTime(global::Sims3.Gameplay.Utilities.TimeUnit.Minutes, current) >= global::Sims3.Gameplay.Socializing.Relationship.kNumMinutesForPruningSocialAction))
					{
						break;
					}
					num++;
				}
				if (num > 0)
				{
					if (num != list.Count)
					{
						list.RemoveRange(0, num);
						global::Sims3.SimIFace.Lazy.Set<global::Sims3.Gameplay.Utilities.PairedListDictionary<string, global::System.Collections.Generic.List<global::Sims3.Gameplay.Utilities.DateAndTime>>, string, global::System.Collections.Generic.List<global::Sims3.Gameplay.Utilities.DateAndTime>>(ref this.mSocialActionMemory, actionKey, list);
					}
					else
					{
						this.mSocialActionMemory.Remove(actionKey);
						if (this.mSocialActionMemory.Count == 0)
						{
							this.mSocialActionMemory = null;
						}
					}
				}
			}
		}

		public void ClearInvalidActionMemory()
		{
			if (this.mSocialActionMemory != null)
			{
				// The keys are copied first, because pruning can remove keys from the dictionary.
				global::System.Collections.Generic.List<string> list = new global::System.Collections.Generic.List<string>(this.mSocialActionMemory.Keys);
				foreach (string current in list)
				{
					this.PruneInvalidActionMemory(current);
				}
			}
		}

		public void ClearAllActionMemory()
		{
			if (this.mSocialActionMemory != null)
			{
				this.mSocialActionMemory.Clear();
				this.mSocialActionMemory = null;
			}
		}

		public static void ClearAllRelationShipActionMemory(global::Sims3.Gameplay.CAS.SimDescription description)
		{
			global::Sims3.Gameplay.Socializing.Relationship[] relationships = global::Sims3.Gameplay.Socializing.Relationship.GetRelationships(description);
			global::Sims3.Gameplay.Socializing.Relationship[] array = relationships;
			for (int i = 0; i < array.Length; i++)
			{
				global::Sims3.Gameplay.Socializing.Relationship relationship = array[i];
				relationship.ClearAllActionMemory();
			}
		}

		/// <summary>
		/// Records the use only for an existing pet relationship; it never creates a pair.
		/// </summary>
		public static void RegisterActionMemory(global::Sims3.Gameplay.Actors.Sim actor, global::Sims3.Gameplay.Actors.Sim target, string actionkey)
		{
			global::Sims3.Gameplay.Socializing.Relationship relationship = global::Sims3.Gameplay.Socializing.Relationship.Get(actor, target, false);
			if (relationship != null && relationship.IsPetRelationship)
			{
				relationship.RegisterActionPerformed(actionkey);
			}
		}

		/// <summary>
		/// Recreates the anniversary alarm for every stored relationship that has one. Each pair is
		/// stored twice, so CreateAlarm is called from both sides.
		/// </summary>
		public static void PostWorldInit()
		{
			foreach (global::System.Collections.Generic.KeyValuePair<global::Sims3.Gameplay.CAS.SimDescription, global::System.Collections.Generic.Dictionary<global::Sims3.Gameplay.CAS.SimDescription, global::Sims3.Gameplay.Socializing.Relationship>> current in global::Sims3.Gameplay.Socializing.Relationship.sAllRelationships)
			{
				global::System.Collections.Generic.Dictionary<global::Sims3.Gameplay.CAS.SimDescription, global::Sims3.Gameplay.Socializing.Relationship> value = current.Value;
				foreach (global::Sims3.Gameplay.Socializing.Relationship current2 in value.Values)
				{
					if (current2 != null)
					{
						global::Sims3.Gameplay.Seasons.WeddingAnniversary weddingAnniversary = current2.WeddingAnniversary;
						if (weddingAnniversary != null)
						{
							weddingAnniversary.CreateAlarm();
						}
					}
				}
			}
		}

		/// <summary>
		/// Disposes every attraction controller, reaching each pair from both sides. The references
		/// themselves are left in place.
		/// </summary>
		public static void PostWorldShutdown()
		{
			foreach (global::System.Collections.Generic.KeyValuePair<global::Sims3.Gameplay.CAS.SimDescription, global::System.Collections.Generic.Dictionary<global::Sims3.Gameplay.CAS.SimDescription, global::Sims3.Gameplay.Socializing.Relationship>> current in global::Sims3.Gameplay.Socializing.Relationship.sAllRelationships)
			{
				global::System.Collections.Generic.Dictionary<global::Sims3.Gameplay.CAS.SimDescription, global::Sims3.Gameplay.Socializing.Relationship> value = current.Value;
				foreach (global::Sims3.Gameplay.Socializing.Relationship current2 in value.Values)
				{
					if (current2 != null)
					{
						global::Sims3.Gameplay.Socializing.AttractionNPCBehaviorController aTTController = current2.AttractionNPCController;
						if (aTTController != null)
						{
							aTTController.Dispose();
						}
					}
				}
			}
		}

		/// <summary>
		/// A snapshot of an earlier social. Its fields are saved separately in ExportContent, and
		/// Stc is restored from its string form.
		/// </summary>
		[global::Sims3.SimIFace.Persistable]
		public class PreviousRelationship
		{
			public PreviousRelationship(bool positiveSocial, global::Sims3.Gameplay.Socializing.ShortTermContextTypes STC, float sTCLiking, float lTRLiking, global::Sims3.Gameplay.Socializing.LongTermRelationship.InteractionBits interactionBits)
			{
				this.WasPreviousSocialPositive = positiveSocial;
				this.Stc = STC;
				this.STCLiking = sTCLiking;
				this.LTRLiking = lTRLiking;
				this.LTRInteractionBits = interactionBits;
			}

			/// <summary>
			/// On load, a saved field named "STC" (a string) is parsed into Stc through
			/// GetStcEnumValue.
			/// </summary>
			[global::Sims3.SimIFace.LoadField("STC")]
			private void LoadFieldSTC(string stc)
			{
				this.Stc = global::Sims3.Gameplay.Socializing.Relationship.GetStcEnumValue(stc);
			}

			private PreviousRelationship() 
			{
			}

			public bool WasPreviousSocialPositive;

			public global::Sims3.Gameplay.Socializing.ShortTermContextTypes Stc;

			public float STCLiking;

			public float LTRLiking;

			public global::Sims3.Gameplay.Socializing.LongTermRelationship.InteractionBits LTRInteractionBits;
		}

		/// <summary>
		/// CalculateAttractionScore keeps the category with the largest positive gain. None stays
		/// when no category gains, and then no reason notification is shown.
		/// </summary>
		private enum AttractionType
		{
			None,
			Physical,
			Trait,
			Career,
			Skill,
			Occult,
			Celebrity,
			Astro,
			Money,
			Attractive,
			Buffs
		}

		/// <summary>
		/// Entries at least this many minutes old are removed by PruneInvalidActionMemory, which
		/// gives their chances back.
		/// </summary>
		[global::Sims3.SimIFace.Tunable]
		[global::Sims3.SimIFace.TunableComment("Range:  0 - 100  Description:  Number of minutes before social action can be pruned and allowed to be used again")]
		private static float kNumMinutesForPruningSocialAction = 30f;

		/// <summary>
		/// Index 0 is the minimum and index 1 the maximum of the random starting score.
		/// </summary>
		[global::Sims3.SimIFace.Tunable]
		[global::Sims3.SimIFace.TunableComment("Range: Any float values where max > min  Description: [Min,Max] The range for the initial random value of attraction score.")]
		private static float[] kBaseRandomAttraction = new float[]
		{
			-50f,
			50f
		};

		[global::Sims3.SimIFace.TunableComment("Range: float Description: Modifier to attraction score. Bonus if matching traits, penalty if opposing traits.")]
		[global::Sims3.SimIFace.Tunable]
		private static float kTraitModifier = 10f;

		[global::Sims3.SimIFace.Tunable]
		[global::Sims3.SimIFace.TunableComment("Range: positive float Description: Bonus multiplier per career level. i.e. level 7 would be 7 times this value. (Applies for each sim)")]
		private static float kCareerBonusPerLevel = 1f;

		[global::Sims3.SimIFace.TunableComment("Range: positive float Description: Bonus multiplier per skill level. i.e. level 7 would be 7 times this value. (Applies for each sim)")]
		[global::Sims3.SimIFace.Tunable]
		private static float kSkillBonusPerLevel = 0.5f;

		[global::Sims3.SimIFace.TunableComment("Range: positive float Description: Bonus to attraction score when both sims have the same occult type.")]
		[global::Sims3.SimIFace.Tunable]
		private static float kBonusForMatchingOccult = 15f;

		[global::Sims3.SimIFace.Tunable]
		[global::Sims3.SimIFace.TunableComment("Range: positive float Description: Bonus multiplier per Celebrity level. i.e. level 7 would be 7 times this value. (Applies for each sim)")]
		private static float kCelebrityBonusPerLevel = 2f;

		[global::Sims3.SimIFace.TunableComment("Range: positive float Description: Bonus for matching zodiac signs.")]
		[global::Sims3.SimIFace.Tunable]
		private static float kMatchingSignsBonus = 20f;

		[global::Sims3.SimIFace.TunableComment("Range: positive float Description: Bonus for having a buff in the bonus list (this is per sim, so if both sims have it, it gets applied twice)")]
		[global::Sims3.SimIFace.Tunable]
		private static global::Sims3.Gameplay.ActorSystems.BuffNames[] kPositiveBuffList = new global::Sims3.Gameplay.ActorSystems.BuffNames[]
		{
			global::Sims3.Gameplay.ActorSystems.BuffNames.Suntanned,
			global::Sims3.Gameplay.ActorSystems.BuffNames.Attractive
		};

		[global::Sims3.SimIFace.TunableComment("Range: positive float Description: Penalty for having a buff in the bonus list (this is per sim, so if both sims have it, it gets applied twice)")]
		[global::Sims3.SimIFace.Tunable]
		private static global::Sims3.Gameplay.ActorSystems.BuffNames[] kNegativeBuffList = new global::Sims3.Gameplay.ActorSystems.BuffNames[]
		{
			global::Sims3.Gameplay.ActorSystems.BuffNames.GarlicBreath
		};

		[global::Sims3.SimIFace.Tunable]
		[global::Sims3.SimIFace.TunableComment("Range: positive float Description: Bonus/Penalty for having a buff in the bonus list (this is per sim, so if both sims have it, it gets applied twice)")]
		private static float kPerBuffModifier = 10f;

		[global::Sims3.SimIFace.TunableComment("Range: positive float Description: Multiplier to LTR gains for attracted sims.")]
		[global::Sims3.SimIFace.Tunable]
		public static float kAttractedLTRChangeMultiplier = 1.5f;

		/// <summary>
		/// A pair is attracted when its score is at least this value. PositiveInfinity never
		/// counts.
		/// </summary>
		[global::Sims3.SimIFace.TunableComment("Range: positive float Description: AttractionScore threshold for these two sims being considered attracted to one another.")]
		[global::Sims3.SimIFace.Tunable]
		public static float kAttractionThreshold = 70f;

		[global::Sims3.SimIFace.TunableComment("Range: positive float Description: Multiplier to LTR gains for attracted sims.")]
		[global::Sims3.SimIFace.Tunable]
		public static float kAttractedRomanticSocialChanceMultiplier = 1.3f;

		[global::Sims3.SimIFace.TunableComment("Range: positive float Description: Bonus added to the relationship's liking value when calculating the suitability of a romantic social.")]
		[global::Sims3.SimIFace.Tunable]
		public static float kLikingBonusForAttractedSimsInRomanticSocials = 20f;

		/// <summary>
		/// Must stay in ascending order. Each index matches the same index in
		/// kAttractedMoneyBonuses, and CalculateAttractionScore checks from index 2 down.
		/// </summary>
		[global::Sims3.SimIFace.TunableComment("Range: positive ints Description: Thresholds for [low,med,high] attraction based on family funds.")]
		[global::Sims3.SimIFace.Tunable]
		public static int[] kAttractedMoneyAmounts = new int[]
		{
			20000,
			70000,
			200000
		};

		[global::Sims3.SimIFace.TunableComment("Range: positive float Description: Bonuses for having a certain amount of family funds, determined by kAttractedMoneyAmounts.")]
		[global::Sims3.SimIFace.Tunable]
		public static float[] kAttractedMoneyBonuses = new float[]
		{
			5f,
			10f,
			20f
		};

		[global::Sims3.SimIFace.TunableComment("Range: positive float Description: Bonus for having the Attractive lifetime reward from base game.")]
		[global::Sims3.SimIFace.Tunable]
		public static float kAttractionLifetimeRewardBonus = 40f;

		/// <summary>
		/// Maps each sim to its partners and their shared Relationship. Every pair must be stored
		/// under both sims; GetInternal, RemoveRelationship and DecayAll keep that rule.
		/// </summary>
		[global::Sims3.SimIFace.PersistableStatic]
		public static global::System.Collections.Generic.Dictionary<global::Sims3.Gameplay.CAS.SimDescription, global::System.Collections.Generic.Dictionary<global::Sims3.Gameplay.CAS.SimDescription, global::Sims3.Gameplay.Socializing.Relationship>> sAllRelationships = new global::System.Collections.Generic.Dictionary<global::Sims3.Gameplay.CAS.SimDescription, global::System.Collections.Generic.Dictionary<global::Sims3.Gameplay.CAS.SimDescription, global::Sims3.Gameplay.Socializing.Relationship>>();

		public readonly global::Sims3.Gameplay.CAS.SimDescription SimDescriptionA;

		public readonly global::Sims3.Gameplay.CAS.SimDescription SimDescriptionB;

		private global::Sims3.Gameplay.CAS.SimDescription mProposerDesc;

		private global::Sims3.Gameplay.Socializing.InformationLearnedAboutSim mWhatBHasLearnedAboutA;

		private global::Sims3.Gameplay.Socializing.InformationLearnedAboutSim mWhatAHasLearnedAboutB;

		private global::Sims3.Gameplay.Socializing.ShortTermContext mSTC;

		private global::Sims3.Gameplay.Socializing.LongTermRelationship mLTR;

		private global::Sims3.Gameplay.Utilities.DateAndTime mWhenLastTalked;

		/// <summary>
		/// Zero ticks means the zero-liking timer is not running. DecayAll sets it when liking
		/// first reaches zero.
		/// </summary>
		private global::Sims3.Gameplay.Utilities.DateAndTime mWhenStartedBeingZero = new global::Sims3.Gameplay.Utilities.DateAndTime(0L);

		public global::Sims3.Gameplay.Utilities.DateAndTime WhenLastGreeted = new global::Sims3.Gameplay.Utilities.DateAndTime(0L);

		public global::Sims3.Gameplay.Utilities.DateAndTime WhenLastTriedToDispelRumor = new global::Sims3.Gameplay.Utilities.DateAndTime(0L);

		public global::Sims3.Gameplay.Utilities.DateAndTime WhenLastTriedToAskAutograph = new global::Sims3.Gameplay.Utilities.DateAndTime(0L);

		public global::Sims3.Gameplay.Utilities.DateAndTime WhenLastHadBadDate = new global::Sims3.Gameplay.Utilities.DateAndTime(0L);

		public global::Sims3.Gameplay.Seasons.WeddingAnniversary WeddingAnniversary;

		public global::Sims3.Gameplay.Utilities.DateAndTime mWhenAllowedToStayOverSimA;

		public global::Sims3.Gameplay.Utilities.DateAndTime mWhenAllowedToStayOverSimB;

		/// <summary>
		/// True when either sim is not human. It is the basis for the pet checks and for action
		/// memory.
		/// </summary>
		public readonly bool IsPetRel;

		/// <summary>
		/// Set by GenieWishForLove; it excludes the pair from DecayAll.
		/// </summary>
		private bool mIsGenieWishRelationship;

		public global::Sims3.Gameplay.Socializing.Relationship.PreviousRelationship mPreviousRelationship;

		public global::Sims3.Gameplay.Utilities.DateAndTime[] mSnubStartTime = new global::Sims3.Gameplay.Utilities.DateAndTime[2];

		public bool[] mHasGivenSnubTNS = new bool[2];

		private bool mMarriedInGame;

		/// <summary>
		/// Null until a romance starts or is restored. AreRomantic, WasRomantic and export all
		/// treat null as never romantic.
		/// </summary>
		internal global::Sims3.Gameplay.Socializing.RomanceVisibilityState RomanceVisibilityState;

		/// <summary>
		/// PositiveInfinity means not yet computed, so CalculateAttractionScore will try again. Any
		/// finite value, including 0, is final.
		/// </summary>
		public float AttractionScore = float.PositiveInfinity;

		public int LastDayFlirty = -1;

		public global::System.Collections.Generic.List<ulong> SimsNeedingThankyouLetters;

		public bool HasSavedFromDeath;

		public global::Sims3.Gameplay.Socializing.AttractionNPCBehaviorController AttractionNPCController;

		private const string sLocalizationKey = "Gameplay/Socializing/Relationship";

		public bool Roommates;

		public uint NumberOfDates;

		/// <summary>
		/// Null whenever no action is remembered; PruneInvalidActionMemory and ClearAllActionMemory
		/// set it back to null.
		/// </summary>
		private global::Sims3.Gameplay.Utilities.PairedListDictionary<string, global::System.Collections.Generic.List<global::Sims3.Gameplay.Utilities.DateAndTime>> mSocialActionMemory;

		/// <summary>
		/// These keys name fields in exported content and must stay constant, or content saved
		/// earlier will not load.
		/// </summary>
		private const uint kHashWhatBHasLearnedAboutA = 93664374u;

		private const uint kHashWhatAHasLearnedAboutB = 1630689554u;

		private const uint kHashSTC = 628126515u;

		private const uint kHashLTR = 931256501u;

		private const uint kHashRomanceVisibilityState = 931256502u;

		private const uint kHashPRWasPreviousSocialPositive = 112342798u;

		private const uint kHashPRSTC = 1168650201u;

		private const uint kHashPRSTCLiking = 848988673u;

		private const uint kHashPRLTRLiking = 56231355u;

		private const uint kHashPRLTRInteractionBits = 2499957253u;

		private const uint kHashProposerID = 156269391u;

		private const uint kHasSavedFromDeath = 4096026229u;

		private const uint kHashAttractionScore = 3161435687u;
	}
}
