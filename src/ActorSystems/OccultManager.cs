/*
 * Tracks which supernatural kinds one sim description has. It keeps a flag set in
 * mCurrentOccultTypes alongside a list of per-kind OccultBaseClass objects, which do the work of
 * adding, removing and fixing up each kind. AddOccultType and RemoveOccultType change the flags
 * and the list together, then refresh the HUD, raise OccultUpdated and send tracker events.
 * MergeOccult, PrePackAddVampire and ImportContent change only the flags, so the list can lag
 * behind them. RestoreOccults schedules a one-shot that rebuilds missing list objects from the
 * flags and hidden traits, and OnLoadFixup strips kinds whose required ProductVersion is not
 * installed.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.SimIFace.CustomContent;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.ActorSystems
{
	/// <summary>
	/// Each instance serves the one SimDescription given to the public constructor, and every
	/// instance member reads or changes that owner.
	/// </summary>
	[Persistable]
	public class OccultManager : IExportableContent
	{
		/// <summary>
		/// Handlers take no arguments; UpdateOccultUI invokes them after each successful add and
		/// after each remove of a held flag.
		/// </summary>
		[Persistable(false)]
		public delegate void OccultUpdatedCallback();

		/// <summary>
		/// Property keys shared by ExportContent and ImportContent. Each value must be written and
		/// read under the same key, or the import falls back to its default.
		/// </summary>
		private const uint kCurrentOccultTypes = 0x8BC810D;
		private const uint kIsLifetimeReward = 0x983C840;
		private const uint kPreviousFavoriteFood = 0xA04DB00;

		/// <summary>
		/// Hidden traits that mark an occult sim. RestoreOccultIfNecessary and RestoreOccults test
		/// for any of them so that a sim can be rebuilt even when its flags are empty. It has the
		/// same thirteen entries as the switch in HasOccultTrait.
		/// </summary>
		private readonly TraitNames[] kOccultTraits = new TraitNames[]
		{
			TraitNames.MummyHiddenTrait,
			TraitNames.FrankensteinHiddenTrait,
			TraitNames.VampireHiddenTrait,
			TraitNames.ImaginaryFriendHiddenTrait,
			TraitNames.UnicornHiddenTrait,
			TraitNames.GenieHiddenTrait,
			TraitNames.LycanthropyHuman,
			TraitNames.FairyHiddenTrait,
			TraitNames.WitchHiddenTrait,
			TraitNames.PlantSim,
			TraitNames.MermaidHiddenTrait,
			TraitNames.RobotHiddenTrait,
			TraitNames.TimeTravelerHiddenTrait
		};

		/// <summary>
		/// Set only by the public constructor; the private constructor leaves it null.
		/// </summary>
		private SimDescription mOwnerDescription;

		/// <summary>
		/// Bit flags for the kinds held. They can gain bits without a matching list object through
		/// MergeOccult, PrePackAddVampire or ImportContent.
		/// </summary>
		private OccultTypes mCurrentOccultTypes;

		/// <summary>
		/// Created on demand by VerifyOccultList and set back to null by RemoveOccultType when its
		/// last entry goes, so every reader null-checks it.
		/// </summary>
		private List<OccultBaseClass> mOccultList;

		/// <summary>
		/// The pending restore task, if any. While it is non-null, RestoreOccults schedules nothing
		/// more; ClearOneShot destroys it and resets it to null.
		/// </summary>
		private OneShotFunction mOneShot;

		/// <summary>
		/// Holds the isReward value from the most recent AddOccultType and is cleared by any
		/// successful removal. The restore pass and the Frankenstein merge pass it on.
		/// </summary>
		private bool mIsLifetimeReward;

		public event OccultUpdatedCallback OccultUpdated;

		public ObjectSound LoopingSound;

		/// <summary>
		/// Persisted through export and import; nothing else in this class reads it.
		/// </summary>
		public FavoriteFoodType PreviousFavoriteFood;

		/// <summary>
		/// Does nothing when no handler is attached.
		/// </summary>
		public void UpdateOccultUI()
		{
			if (OccultUpdated != null)
			{
				OccultUpdated();
			}
		}

		public OccultTypes CurrentOccultTypes
		{
			get
			{
				return mCurrentOccultTypes;
			}
		}

		/// <summary>
		/// The owner must be non-null, since most instance methods dereference it without checking.
		/// </summary>
		public OccultManager(SimDescription simDescription)
		{
			mOwnerDescription = simDescription;
		}

		private OccultManager()
		{
		}

		/// <summary>
		/// Writes only the flag set, the favorite food and the reward flag. The OccultBaseClass
		/// objects are not written, so an imported manager has flags but no list entries until a
		/// restore pass builds them.
		/// </summary>
		public bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			writer.WriteUint32(kCurrentOccultTypes, (uint)mCurrentOccultTypes);
			writer.WriteUint32(kPreviousFavoriteFood, (uint)PreviousFavoriteFood);
			writer.WriteBool(kIsLifetimeReward, mIsLifetimeReward);
			return true;
		}

		/// <summary>
		/// Each value comes back under the key it was written with, and a missing key yields 0 or
		/// false.
		/// </summary>
		public bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			uint value;
			reader.ReadUint32(kCurrentOccultTypes, out value, 0U);
			// Values holding bits outside the defined enum members fall back to None; combinations
			// of defined flags are kept.
			uint occultMask = 0U;
			foreach (OccultTypes definedType in Enum.GetValues(typeof(OccultTypes)))
			{
				occultMask |= (uint)definedType;
			}

			if ((value & ~occultMask) == 0U)
			{
				mCurrentOccultTypes = (OccultTypes)value;
			}
			else
			{
				mCurrentOccultTypes = OccultTypes.None;
			}

			// The food value must equal one defined member exactly; any other number becomes
			// Undefined.
			reader.ReadUint32(kPreviousFavoriteFood, out value, 0U);
			if (Enum.IsDefined(typeof(FavoriteFoodType), value))
			{
				PreviousFavoriteFood = (FavoriteFoodType)value;
			}
			else
			{
				PreviousFavoriteFood = FavoriteFoodType.Undefined;
			}

			reader.ReadBool(kIsLifetimeReward, out mIsLifetimeReward, false);
			return true;
		}

		/// <summary>
		/// True when at least one flag bit is set, whether or not a list object exists for it.
		/// </summary>
		public bool HasAnyOccultType()
		{
			return mCurrentOccultTypes != OccultTypes.None;
		}

		/// <summary>
		/// Tests for any overlap. With a combined mask such as Vampire | Witch, the result is true
		/// if either bit is set.
		/// </summary>
		public bool HasOccultType(OccultTypes type)
		{
			return (mCurrentOccultTypes & type) != OccultTypes.None;
		}

		/// <summary>
		/// Looks at the owner's hidden traits rather than the flags, so it can detect a kind whose
		/// flag was lost. Werewolf maps to LycanthropyHuman, and any type outside the thirteen
		/// handled here returns false.
		/// </summary>
		public bool HasOccultTrait(OccultTypes type)
		{
			switch (type)
			{
				case OccultTypes.Vampire:
					return mOwnerDescription.TraitManager.HasElement(TraitNames.VampireHiddenTrait);
				case OccultTypes.Frankenstein:
					return mOwnerDescription.TraitManager.HasElement(TraitNames.FrankensteinHiddenTrait);
				case OccultTypes.Mummy:
					return mOwnerDescription.TraitManager.HasElement(TraitNames.MummyHiddenTrait);
				case OccultTypes.ImaginaryFriend:
					return mOwnerDescription.TraitManager.HasElement(TraitNames.ImaginaryFriendHiddenTrait);
				case OccultTypes.Unicorn:
					return mOwnerDescription.TraitManager.HasElement(TraitNames.UnicornHiddenTrait);
				case OccultTypes.Genie:
					return mOwnerDescription.TraitManager.HasElement(TraitNames.GenieHiddenTrait);
				case OccultTypes.Werewolf:
					return mOwnerDescription.TraitManager.HasElement(TraitNames.LycanthropyHuman);
				case OccultTypes.Fairy:
					return mOwnerDescription.TraitManager.HasElement(TraitNames.FairyHiddenTrait);
				case OccultTypes.Witch:
					return mOwnerDescription.TraitManager.HasElement(TraitNames.WitchHiddenTrait);
				case OccultTypes.PlantSim:
					return mOwnerDescription.TraitManager.HasElement(TraitNames.PlantSim);
				case OccultTypes.Mermaid:
					return mOwnerDescription.TraitManager.HasElement(TraitNames.MermaidHiddenTrait);
				case OccultTypes.Robot:
					return mOwnerDescription.TraitManager.HasElement(TraitNames.RobotHiddenTrait);
				case OccultTypes.TimeTraveler:
					return mOwnerDescription.TraitManager.HasElement(TraitNames.TimeTravelerHiddenTrait);
				default:
					return false;
			}
		}

		/// <summary>
		/// Same as the five-argument overload with no override object, so a fresh object of the
		/// matching class is built.
		/// </summary>
		public bool AddOccultType(OccultTypes type, bool addOutfit, bool isReward, bool fromRestore)
		{
			return AddOccultType(type, addOutfit, isReward, fromRestore, null);
		}

		/// <summary>
		/// Returns false when the type has no class here or when the new object's CanAdd refuses
		/// it. On success the object joins the list, the flag is set, and events, equipment checks,
		/// the HUD and the idle animation are updated.
		/// </summary>
		public bool AddOccultType(OccultTypes type, bool addOutfit, bool isReward, bool fromRestore, OccultBaseClass overrideOccultToAdd)
		{
			// Pulls any existing object of this type out of the list, creating the list if needed.
			// The result is kept so that its data can be merged into the replacement further down.
			OccultBaseClass occultBaseClass = VerifyOccultList(type);
			if (overrideOccultToAdd == null)
			{
				switch (type)
				{
					case OccultTypes.Mummy:
						overrideOccultToAdd = new OccultMummy();
						break;
					case OccultTypes.Frankenstein:
						overrideOccultToAdd = new OccultFrankenstein();
						break;
					case OccultTypes.Vampire:
						overrideOccultToAdd = new OccultVampire();
						break;
					case OccultTypes.ImaginaryFriend:
						{
							// An imaginary friend is copy-constructed from the object it replaces,
							// so it is built from that object's state rather than from defaults.
							OccultImaginaryFriend occultImaginaryFriend = occultBaseClass as OccultImaginaryFriend;
							if (occultImaginaryFriend != null)
							{
								overrideOccultToAdd = new OccultImaginaryFriend(occultImaginaryFriend);
							}
							else
							{
								overrideOccultToAdd = new OccultImaginaryFriend();
							}

							break;
						}

					case OccultTypes.Unicorn:
						overrideOccultToAdd = new OccultUnicorn();
						break;
					case OccultTypes.Genie:
						overrideOccultToAdd = new OccultGenie();
						break;
					case OccultTypes.Werewolf:
						overrideOccultToAdd = new OccultWerewolf();
						break;
					case OccultTypes.Fairy:
						overrideOccultToAdd = new OccultFairy();
						break;
					case OccultTypes.Witch:
						overrideOccultToAdd = new OccultWitch();
						break;
					case OccultTypes.PlantSim:
						overrideOccultToAdd = new OccultPlantSim();
						break;
					case OccultTypes.Mermaid:
						overrideOccultToAdd = new OccultMermaid();
						break;
					case OccultTypes.Robot:
						overrideOccultToAdd = new OccultRobot();
						break;
					case OccultTypes.TimeTraveler:
						overrideOccultToAdd = new OccultTimeTraveler();
						break;
					default:
						return false;
				}
			}

			// fromRestore is passed through so that each class can decide whether to allow a
			// rebuild that a fresh addition would not allow.
			if (!overrideOccultToAdd.CanAdd(mOwnerDescription, fromRestore))
			{
				return false;
			}

			// Supernatural data is created only for the first kind added. A later kind leaves the
			// existing data, and its OccultType, unchanged.
			if (mOwnerDescription.SupernaturalData == null)
			{
				mOwnerDescription.AddSupernaturalData(type);
			}

			// Overwrites any earlier reward flag, so the most recent addition decides it for the
			// whole manager.
			mIsLifetimeReward = isReward;
			// OnAddition runs before the object joins the list and before the flag is set, so
			// during it HasOccultType does not yet report this type.
			overrideOccultToAdd.OnAddition(mOwnerDescription, addOutfit, mIsLifetimeReward, fromRestore);
			mOccultList.Add(overrideOccultToAdd);
			mCurrentOccultTypes |= type;

			// CreatedSim can be null here when the description has no instantiated sim; the event
			// is sent either way.
			EventTracker.SendEvent(new BeAnOccultEvent(EventTypeId.kBeAnOccult, mOwnerDescription.CreatedSim, (uint)type));
			// Canes, backpacks and jetpacks are checked only for an instantiated sim; any that the
			// new kind no longer allows are stopped.
			if (mOwnerDescription.CreatedSim != null)
			{
				if (!Sims3.Gameplay.Objects.Cane.IsAllowedToUseCane(mOwnerDescription.CreatedSim))
				{
					Sims3.Gameplay.Objects.Cane.StopUsingAnyActiveCanes(mOwnerDescription.CreatedSim);
				}

				if (!Sims3.Gameplay.Objects.Backpack.IsAllowedToUseBackpack(mOwnerDescription.CreatedSim))
				{
					Backpack.StopUsingAnyActiveBackpacks(mOwnerDescription.CreatedSim);
				}

				if (!Sims3.Gameplay.Objects.Jetpack.IsAllowedToUseJetpack(mOwnerDescription.CreatedSim))
				{
					Jetpack.StopUsingAnyActiveJetpacks(mOwnerDescription.CreatedSim);
				}
			}

			((Responder.Instance.HudModel as HudModel)).OnSimDaysPerAgingYearChanged();

			// Cancels a pending restore task, because this addition may already have built what it
			// would have rebuilt.
			ClearOneShot();

			UpdateOccultUI();
			// The became-occult event is skipped for rebuilds, so that restoring a saved occult
			// does not count as a new transformation.
			if (!fromRestore)
			{
				EventTracker.SendEvent(EventTypeId.kBecameOccult, mOwnerDescription.CreatedSim);
			}

			// Old data merges into the new object only after OnAddition, so anything OnAddition
			// sets can be overwritten by the previous object's data.
			if (occultBaseClass != null)
			{
				overrideOccultToAdd.MergeOccultData(occultBaseClass);
			}

			// The default idle animation is reapplied only when the sim is standing, so the change
			// takes effect without a posture change.
			if (mOwnerDescription.CreatedSim != null)
			{
				Sim.StandingPosture standingPosture = mOwnerDescription.CreatedSim.Standing as Sim.StandingPosture;
				if (standingPosture != null)
				{
					standingPosture.SetDefaultIdleAnim();
				}
			}

			return true;
		}

		public void OnDispose()
		{
			ClearOneShot();
		}

		/// <summary>
		/// The return value reports whether a list object was found and removed. If the flag was
		/// set without an object, it is still cleared, the HUD and UI are refreshed and the lost
		/// event is sent, but the result is false.
		/// </summary>
		public bool RemoveOccultType(OccultTypes type)
		{
			bool result = false;
			if (HasOccultType(type))
			{
				// HasOccultType has just confirmed the bit, so for a single flag the XOR clears
				// it.
				mCurrentOccultTypes ^= type;
				foreach (OccultBaseClass current in mOccultList)
				{
					if (type == current.ClassOccultType)
					{
						// Supernatural data is dropped only when it belongs to this very type, so
						// another kind's data survives.
						if (mOwnerDescription.SupernaturalData != null && mOwnerDescription.SupernaturalData.OccultType == type)
						{
							mOwnerDescription.RemoveSupernaturalData();
						}

						current.OnRemoval(mOwnerDescription);
						// The loop breaks right after Remove, so the enumerator never advances
						// over the changed list.
						mOccultList.Remove(current);
						// Any removal clears the reward flag for the whole manager, even if other
						// kinds remain.
						mIsLifetimeReward = false;
						if (mOccultList.Count == 0)
						{
							mOccultList = null;
						}

						result = true;
						break;
					}
				}

				((Responder.Instance.HudModel as HudModel)).OnSimDaysPerAgingYearChanged();
				UpdateOccultUI();

				// The lost-occult event is sent for every held flag that is removed, even when no
				// list object was found.
				EventTracker.SendEvent(EventTypeId.kLostOccult, mOwnerDescription.CreatedSim);
			}

			return result;
		}

		/// <summary>
		/// Each object is fixed up against the description before it is bound to the instantiated
		/// sim. Nothing happens when the list is null.
		/// </summary>
		public void SetupForInstantiatedSim()
		{
			if (mOccultList != null)
			{
				foreach (OccultBaseClass current in mOccultList)
				{
					current.FixUpOccult(mOwnerDescription);
					current.SetupInstantiatedSim(mOwnerDescription.CreatedSim);
				}
			}
		}

		/// <summary>
		/// Each call returns early when its flag is absent. Order matters only because events and
		/// UI updates fire once for each kind actually held.
		/// </summary>
		public void RemoveAllOccultTypes()
		{
			RemoveOccultType(OccultTypes.Mummy);
			RemoveOccultType(OccultTypes.Frankenstein);
			RemoveOccultType(OccultTypes.Vampire);
			RemoveOccultType(OccultTypes.ImaginaryFriend);
			RemoveOccultType(OccultTypes.Unicorn);
			RemoveOccultType(OccultTypes.Genie);
			RemoveOccultType(OccultTypes.Werewolf);
			RemoveOccultType(OccultTypes.Fairy);
			RemoveOccultType(OccultTypes.Witch);
			RemoveOccultType(OccultTypes.PlantSim);
			RemoveOccultType(OccultTypes.Mermaid);
			RemoveOccultType(OccultTypes.Robot);
			RemoveOccultType(OccultTypes.TimeTraveler);
		}

		/// <summary>
		/// Returns the first object whose ClassOccultType equals the argument exactly, or null. A
		/// combined mask never matches.
		/// </summary>
		public OccultBaseClass GetOccultType(OccultTypes type)
		{
			if (mOccultList != null)
			{
				foreach (OccultBaseClass current in mOccultList)
				{
					if (type == current.ClassOccultType)
					{
						return current;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Besides creating the list, it removes and returns the existing object of the given type.
		/// The caller is responsible for putting an object back.
		/// </summary>
		private OccultBaseClass VerifyOccultList(OccultTypes type)
		{
			if (mOccultList == null)
			{
				mOccultList = new List<OccultBaseClass>();
			}

			foreach (OccultBaseClass current in mOccultList)
			{
				if (current.ClassOccultType == type)
				{
					mOccultList.Remove(current);
					return current;
				}
			}

			return null;
		}

		/// <summary>
		/// With no list objects, a rebuild is scheduled only if flags or hidden traits show the sim
		/// is occult. When objects exist, each is just fixed up and nothing is added.
		/// </summary>
		public void RestoreOccultIfNecessary()
		{
			if (mOccultList == null || mOccultList.Count == 0)
			{
				if (HasAnyOccultType() || mOwnerDescription.TraitManager.HasAnyElement(kOccultTraits))
				{
					RestoreOccults();
				}
			}
			else
			{
				foreach (OccultBaseClass current in mOccultList)
				{
					current.FixUpOccult(mOwnerDescription);
				}
			}
		}

		/// <summary>
		/// Nothing is scheduled in edit-town mode, when the sim has neither flags nor hidden
		/// traits, or while a task is already pending.
		/// </summary>
		public void RestoreOccults()
		{
			if (!GameStates.IsEditTownState && (mCurrentOccultTypes != OccultTypes.None || mOwnerDescription.TraitManager.HasAnyElement(kOccultTraits)) && mOneShot == null)
			{
				mOneShot = new OneShotFunction(RestoreOccultsOneShot);
				Simulator.AddObject(mOneShot);
			}
		}

		/// <summary>
		/// Entry point for the simulator task, which always sleeps first.
		/// </summary>
		private void RestoreOccultsOneShot()
		{
			RestoreOccultsOneShot(true);
		}

		/// <summary>
		/// OnLoadFixup passes false to run the whole pass at once. The task passes true so that the
		/// pass runs only after the simulator lets it resume.
		/// </summary>
		private void RestoreOccultsOneShot(bool yield)
		{
			if (yield)
			{
				Simulator.Sleep(10U);
			}

			// None and HauntsBuyers have no class here. Every other value is rebuilt when its flag
			// or hidden trait is present and the list has no object for it.
			foreach (OccultTypes current in Enum.GetValues(typeof(OccultTypes)))
			{
				switch (current)
				{
					case OccultTypes.None:
						break;
					case OccultTypes.HauntsBuyers:
						break;
					default:
						if (HasOccultType(current) || HasOccultTrait(current))
						{
							if (!HasOccultInList(current))
							{
								// The outfit is not added again, and the stored reward flag is
								// reused, so rebuilding keeps the original reward status.
								AddOccultType(current, false, mIsLifetimeReward, true);
							}
						}

						break;
				}
			}
		}

		/// <summary>
		/// Afterwards, this manager's flags match mergedManager's for every kind looped over.
		/// Missing kinds are taken in through MergeOccult, which adds no list object, and extra
		/// kinds are removed through RemoveOccultType.
		/// </summary>
		public void MergeOccults(OccultManager mergedManager)
		{
			OccultTypes occultTypes = mergedManager.mCurrentOccultTypes;
			foreach (OccultTypes current in Enum.GetValues(typeof(OccultTypes)))
			{
				switch (current)
				{
					case OccultTypes.None:
						break;
					case OccultTypes.HauntsBuyers:
						break;
					default:
						// The incoming test needs every bit of the value, while HasOccultType
						// needs any one; for single-bit members the two agree.
						if ((occultTypes & current) == current && !HasOccultType(current))
						{
							MergeOccult(current);
						}

						if (!mergedManager.HasOccultType(current) && HasOccultType(current))
						{
							RemoveOccultType(current);
						}

						// Runs only when both managers hold Fairy, after the steps above, and only
						// if a list object exists to receive the wings.
						if (current == OccultTypes.Fairy && mergedManager.HasOccultType(OccultTypes.Fairy) && HasOccultType(OccultTypes.Fairy))
						{
							OccultFairy occultFairy = GetOccultType(OccultTypes.Fairy) as OccultFairy;
							if (occultFairy != null)
							{
								occultFairy.GrantWings();
							}
						}

						break;
				}
			}
		}

		/// <summary>
		/// Only Mummy and Frankenstein get a merge hook, and Frankenstein's receives the reward
		/// flag. Every kind gets only its flag, with no list object, so a later restore pass has to
		/// build one.
		/// </summary>
		private void MergeOccult(OccultTypes occultToMerge)
		{
			switch (occultToMerge)
			{
				case OccultTypes.Mummy:
					OccultMummy.OnMerge(mOwnerDescription);
					break;
				case OccultTypes.Frankenstein:
					OccultFrankenstein.OnMerge(mOwnerDescription, mIsLifetimeReward);
					break;
			}

			mCurrentOccultTypes |= occultToMerge;
		}

		/// <summary>
		/// True for either kind; the check uses flags alone.
		/// </summary>
		public bool ScaresBurglar()
		{
			return HasOccultType(OccultTypes.Frankenstein) || HasOccultType(OccultTypes.Mummy);
		}

		/// <summary>
		/// A sim with no occult flags can always use a cane. Otherwise a single allowed kind is
		/// enough, so a Vampire that is also a Mummy still returns true.
		/// </summary>
		public bool CanUseCane()
		{
			return !HasAnyOccultType() || HasOccultType(OccultTypes.Vampire) || HasOccultType(OccultTypes.ImaginaryFriend) || HasOccultType(OccultTypes.Mermaid);
		}

		/// <summary>
		/// Four kinds always block clothes changes. An imaginary friend blocks them only while not
		/// real and not forced to allow them.
		/// </summary>
		public bool DisallowClothesChange()
		{
			if (HasOccultType(OccultTypes.Frankenstein) || HasOccultType(OccultTypes.Mummy) || HasOccultType(OccultTypes.Robot) || HasOccultType(OccultTypes.TimeTraveler))
			{
				return true;
			}

			// The flag alone leads to a cast of the list object, so this branch expects an object
			// to exist for ImaginaryFriend.
			if (HasOccultType(OccultTypes.ImaginaryFriend))
			{
				OccultImaginaryFriend occultImaginaryFriend = GetOccultType(OccultTypes.ImaginaryFriend) as OccultImaginaryFriend;
				return !occultImaginaryFriend.IsReal && !occultImaginaryFriend.ForceAllowClothesChangeWhenNotReal;
			}

			return false;
		}

		/// <summary>
		/// True means the requested outfit may not be used. For example, a Mummy asking for
		/// Everyday index 0 gets false and may switch to it, while index 1 gets true.
		/// </summary>
		public bool DisallowClothesChangeExceptForDefaultOutfit(OutfitCategories category, int index)
		{
			if (!DisallowClothesChange())
			{
				return false;
			}

			// An imaginary friend is blocked from every outfit, the default one included.
			if (HasOccultType(OccultTypes.ImaginaryFriend))
			{
				return true;
			}

			return category != OutfitCategories.Everyday || index != 0;
		}

		/// <summary>
		/// Info comes from the first list object only, so a sim with several kinds reports
		/// whichever was added first. The alien info is used only when the list is empty.
		/// </summary>
		public Sims3.UI.Hud.SimInfo.SimOccultInfo GetSimOccultInfo()
		{
			Sims3.UI.Hud.SimInfo.SimOccultInfo simOccultInfo = new Sims3.UI.Hud.SimInfo.SimOccultInfo(mOwnerDescription.Species);
			if (mOccultList != null && mOccultList.Count > 0)
			{
				mOccultList[0].UpdateSimOccultInfo(ref simOccultInfo);
			}
			else if (mOwnerDescription.IsAlienEvolved)
			{
				AlienUtils.GetAlienOccultInfo(ref simOccultInfo);
			}

			return simOccultInfo;
		}

		public string GetSleepFXName()
		{
			if (HasAnyOccultType() && mOccultList != null && mOccultList.Count > 0)
			{
				// The list is indexed only when it has an entry, since MergeOccult and
				// PrePackAddVampire can set flags without one.
				return mOccultList[0].SleepFX;
			}

			// Default sleep effect name for a sim with no occult list object.
			return "zzz";
		}

		/// <summary>
		/// Compares for an exact value, so a combined mask returns false even when one of its kinds
		/// would transfer.
		/// </summary>
		public static bool DoesOccultTransferToOffspring(OccultTypes parentsOccult)
		{
			switch (parentsOccult)
			{
				case OccultTypes.Vampire:
				case OccultTypes.ImaginaryFriend:
				case OccultTypes.Unicorn:
				case OccultTypes.Genie:
				case OccultTypes.Werewolf:
				case OccultTypes.Fairy:
				case OccultTypes.Witch:
				case OccultTypes.Mermaid:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Exact-value switch. None, Ghost and All are always supported, Vampire needs either of
		/// two versions, and any other combination of flags falls to false.
		/// </summary>
		public static bool IsOccultTypeSupportedWithCurrentInstall(OccultTypesAll input)
		{
			switch (input)
			{
				case OccultTypesAll.None:
				case OccultTypesAll.Ghost:
					return true;
				case OccultTypesAll.ImaginaryFriend:
					return GameUtils.IsInstalled(ProductVersion.EP4);
				case OccultTypesAll.ImaginaryFriendDoll:
					return GameUtils.IsInstalled(ProductVersion.EP4);
				case OccultTypesAll.Vampire:
					return GameUtils.IsInstalled(ProductVersion.EP3) || GameUtils.IsInstalled(ProductVersion.EP7);
				case OccultTypesAll.Mummy:
					return GameUtils.IsInstalled(ProductVersion.EP1);
				case OccultTypesAll.SimBot:
					return GameUtils.IsInstalled(ProductVersion.EP2);
				case OccultTypesAll.Unicorn:
					return GameUtils.IsInstalled(ProductVersion.EP5);
				case OccultTypesAll.Genie:
					return GameUtils.IsInstalled(ProductVersion.EP6);
				case OccultTypesAll.Werewolf:
					return GameUtils.IsInstalled(ProductVersion.EP7);
				case OccultTypesAll.Fairy:
					return GameUtils.IsInstalled(ProductVersion.EP7);
				case OccultTypesAll.Witch:
					return GameUtils.IsInstalled(ProductVersion.EP7);
				case OccultTypesAll.PlantSim:
					return GameUtils.IsInstalled(ProductVersion.EP9);
				case OccultTypesAll.Mermaid:
					return GameUtils.IsInstalled(ProductVersion.EP10);
				case OccultTypesAll.Robot:
					return GameUtils.IsInstalled(ProductVersion.EP11);
				case OccultTypesAll.TimeTraveler:
					return GameUtils.IsInstalled(ProductVersion.EP11);
				case OccultTypesAll.All:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Same checks as the OccultTypesAll overload for the matching kinds, with Frankenstein
		/// tied to the version that gates SimBot there; unlisted or combined values return false.
		/// </summary>
		public static bool IsOccultTypeSupportedWithCurrentInstall(OccultTypes input)
		{
			switch (input)
			{
				case OccultTypes.None:
					return true;
				case OccultTypes.Mummy:
					return GameUtils.IsInstalled(ProductVersion.EP1);
				case OccultTypes.Frankenstein:
					return GameUtils.IsInstalled(ProductVersion.EP2);
				case OccultTypes.Vampire:
					return GameUtils.IsInstalled(ProductVersion.EP3) || GameUtils.IsInstalled(ProductVersion.EP7);
				case OccultTypes.ImaginaryFriend:
					return GameUtils.IsInstalled(ProductVersion.EP4);
				case OccultTypes.Unicorn:
					return GameUtils.IsInstalled(ProductVersion.EP5);
				case OccultTypes.Genie:
					return GameUtils.IsInstalled(ProductVersion.EP6);
				case OccultTypes.Werewolf:
					return GameUtils.IsInstalled(ProductVersion.EP7);
				case OccultTypes.Fairy:
					return GameUtils.IsInstalled(ProductVersion.EP7);
				case OccultTypes.Witch:
					return GameUtils.IsInstalled(ProductVersion.EP7);
				case OccultTypes.PlantSim:
					return GameUtils.IsInstalled(ProductVersion.EP9);
				case OccultTypes.Mermaid:
					return GameUtils.IsInstalled(ProductVersion.EP10);
				case OccultTypes.Robot:
					return GameUtils.IsInstalled(ProductVersion.EP11);
				case OccultTypes.TimeTraveler:
					return GameUtils.IsInstalled(ProductVersion.EP11);
				default:
					return false;
			}
		}

		/// <summary>
		/// Maps each set bit to its counterpart and ignores bits without one, such as Ghost or
		/// ImaginaryFriendDoll. For example, Mummy | Ghost gives Mummy.
		/// </summary>
		public static OccultTypes ConvertOccultTypesAllToOccultType(OccultTypesAll input)
		{
			OccultTypes occultTypes = OccultTypes.None;
			if ((input & OccultTypesAll.Mummy) != OccultTypesAll.None)
			{
				occultTypes |= OccultTypes.Mummy;
			}

			if ((input & OccultTypesAll.Robot) != OccultTypesAll.None)
			{
				occultTypes |= OccultTypes.Robot;
			}

			// SimBot in OccultTypesAll corresponds to Frankenstein in OccultTypes, while Robot
			// maps to Robot.
			if ((input & OccultTypesAll.SimBot) != OccultTypesAll.None)
			{
				occultTypes |= OccultTypes.Frankenstein;
			}

			if ((input & OccultTypesAll.ImaginaryFriend) != OccultTypesAll.None)
			{
				occultTypes |= OccultTypes.ImaginaryFriend;
			}

			if ((input & OccultTypesAll.Vampire) != OccultTypesAll.None)
			{
				occultTypes |= OccultTypes.Vampire;
			}

			if ((input & OccultTypesAll.Werewolf) != OccultTypesAll.None)
			{
				occultTypes |= OccultTypes.Werewolf;
			}

			if ((input & OccultTypesAll.TimeTraveler) != OccultTypesAll.None)
			{
				occultTypes |= OccultTypes.TimeTraveler;
			}

			if ((input & OccultTypesAll.Mermaid) != OccultTypesAll.None)
			{
				occultTypes |= OccultTypes.Mermaid;
			}

			if ((input & OccultTypesAll.Fairy) != OccultTypesAll.None)
			{
				occultTypes |= OccultTypes.Fairy;
			}

			if ((input & OccultTypesAll.Witch) != OccultTypesAll.None)
			{
				occultTypes |= OccultTypes.Witch;
			}

			if ((input & OccultTypesAll.PlantSim) != OccultTypesAll.None)
			{
				occultTypes |= OccultTypes.PlantSim;
			}

			if ((input & OccultTypesAll.Unicorn) != OccultTypesAll.None)
			{
				occultTypes |= OccultTypes.Unicorn;
			}

			if ((input & OccultTypesAll.Genie) != OccultTypesAll.None)
			{
				occultTypes |= OccultTypes.Genie;
			}

			return occultTypes;
		}

		/// <summary>
		/// Reverse of the mapping above. Bits outside the thirteen handled kinds, such as
		/// HauntsBuyers, are dropped.
		/// </summary>
		public static OccultTypesAll ConvertOccultTypeToOccultTypesAll(OccultTypes input)
		{
			OccultTypesAll occultTypesAll = OccultTypesAll.None;
			if ((input & OccultTypes.Frankenstein) != OccultTypes.None)
			{
				occultTypesAll |= OccultTypesAll.SimBot;
			}

			if ((input & OccultTypes.Vampire) != OccultTypes.None)
			{
				occultTypesAll |= OccultTypesAll.Vampire;
			}

			if ((input & OccultTypes.Mummy) != OccultTypes.None)
			{
				occultTypesAll |= OccultTypesAll.Mummy;
			}

			if ((input & OccultTypes.ImaginaryFriend) != OccultTypes.None)
			{
				occultTypesAll |= OccultTypesAll.ImaginaryFriend;
			}

			if ((input & OccultTypes.Unicorn) != OccultTypes.None)
			{
				occultTypesAll |= OccultTypesAll.Unicorn;
			}

			if ((input & OccultTypes.Genie) != OccultTypes.None)
			{
				occultTypesAll |= OccultTypesAll.Genie;
			}

			if ((input & OccultTypes.Werewolf) != OccultTypes.None)
			{
				occultTypesAll |= OccultTypesAll.Werewolf;
			}

			if ((input & OccultTypes.Witch) != OccultTypes.None)
			{
				occultTypesAll |= OccultTypesAll.Witch;
			}

			if ((input & OccultTypes.Fairy) != OccultTypes.None)
			{
				occultTypesAll |= OccultTypesAll.Fairy;
			}

			if ((input & OccultTypes.PlantSim) != OccultTypes.None)
			{
				occultTypesAll |= OccultTypesAll.PlantSim;
			}

			if ((input & OccultTypes.Mermaid) != OccultTypes.None)
			{
				occultTypesAll |= OccultTypesAll.Mermaid;
			}

			if ((input & OccultTypes.Robot) != OccultTypes.None)
			{
				occultTypesAll |= OccultTypesAll.Robot;
			}

			if ((input & OccultTypes.TimeTraveler) != OccultTypes.None)
			{
				occultTypesAll |= OccultTypesAll.TimeTraveler;
			}

			return occultTypesAll;
		}

		/// <summary>
		/// Matches a single exact value. None, combinations and any unlisted member fall to the
		/// Supernatural key.
		/// </summary>
		public static string GetSingularOccultName(OccultTypesAll occult)
		{
			string key = string.Empty;
			switch (occult)
			{
				case OccultTypesAll.Mummy:
					key = "Gameplay/ActorSystems/OccultManager/OccultTypeSingular:Mummy";
					break;
				case OccultTypesAll.Ghost:
					key = "Gameplay/ActorSystems/OccultManager/OccultTypeSingular:Ghost";
					break;
				case OccultTypesAll.SimBot:
					key = "Gameplay/ActorSystems/OccultManager/OccultTypeSingular:SimBot";
					break;
				case OccultTypesAll.ImaginaryFriend:
					key = "Gameplay/ActorSystems/OccultManager/OccultTypeSingular:ImaginaryFriend";
					break;
				case OccultTypesAll.Vampire:
					key = "Gameplay/ActorSystems/OccultManager/OccultTypeSingular:Vampire";
					break;
				case OccultTypesAll.Unicorn:
					key = "Gameplay/ActorSystems/OccultManager/OccultTypeSingular:Unicorn";
					break;
				case OccultTypesAll.Genie:
					key = "Gameplay/ActorSystems/OccultManager/OccultTypeSingular:Genie";
					break;
				case OccultTypesAll.Werewolf:
					key = "Gameplay/ActorSystems/OccultManager/OccultTypeSingular:Werewolf";
					break;
				case OccultTypesAll.Fairy:
					key = "Gameplay/ActorSystems/OccultManager/OccultTypeSingular:Fairy";
					break;
				case OccultTypesAll.Witch:
					key = "Gameplay/ActorSystems/OccultManager/OccultTypeSingular:Witch";
					break;
				case OccultTypesAll.PlantSim:
					key = "Gameplay/ActorSystems/OccultManager/OccultTypeSingular:PlantSim";
					break;
				case OccultTypesAll.Mermaid:
					key = "Gameplay/ActorSystems/OccultManager/OccultTypeSingular:Mermaid";
					break;
				case OccultTypesAll.Robot:
					key = "Gameplay/ActorSystems/OccultManager/OccultTypeSingular:Robot";
					break;
				case OccultTypesAll.TimeTraveler:
					key = "Gameplay/ActorSystems/OccultManager/OccultTypeSingular:TimeTraveler";
					break;
				default:
					key = "Gameplay/ActorSystems/OccultManager/OccultTypeSingular:Supernatural";
					break;
			}

			if (!string.IsNullOrEmpty(key))
			{
				return Localization.LocalizeString(key, new object[0]);
			}

			return string.Empty;
		}

		/// <summary>
		/// The input is first converted to OccultTypes, so a combined value or a Ghost-only value
		/// matches no case below and gives an empty string.
		/// </summary>
		public static string GetPluralOccultName(OccultTypesAll occult)
		{
			return GetPluralOccultName(OccultManager.ConvertOccultTypesAllToOccultType(occult));
		}

		/// <summary>
		/// Only an exact single kind listed here gets a name. ImaginaryFriend, Werewolf, None and
		/// combinations return an empty string.
		/// </summary>
		public static string GetPluralOccultName(OccultTypes occult)
		{
			string key = string.Empty;
			switch (occult)
			{
				case OccultTypes.Frankenstein:
					key = "Gameplay/ActorSystems/OccultManager/OccultTypePlural:SimBot";
					break;
				case OccultTypes.Mummy:
					key = "Gameplay/ActorSystems/OccultManager/OccultTypePlural:Mummy";
					break;
				case OccultTypes.Vampire:
					key = "Gameplay/ActorSystems/OccultManager/OccultTypePlural:Vampire";
					break;
				case OccultTypes.Unicorn:
					key = "Gameplay/ActorSystems/OccultManager/OccultTypePlural:Unicorn";
					break;
				case OccultTypes.Genie:
					key = "Gameplay/ActorSystems/OccultManager/OccultTypePlural:Genie";
					break;
				case OccultTypes.Witch:
					key = "Gameplay/ActorSystems/OccultManager/OccultTypePlural:Witches";
					break;
				case OccultTypes.Fairy:
					key = "Gameplay/ActorSystems/OccultManager/OccultTypePlural:Fairies";
					break;
				case OccultTypes.PlantSim:
					key = "Gameplay/ActorSystems/OccultManager/OccultTypePlural:PlantSims";
					break;
				case OccultTypes.Mermaid:
					key = "Gameplay/ActorSystems/OccultManager/OccultTypePlural:Mermaids";
					break;
				case OccultTypes.Robot:
					key = "Gameplay/ActorSystems/OccultManager/OccultTypePlural:Robots";
					break;
				case OccultTypes.TimeTraveler:
					key = "Gameplay/ActorSystems/OccultManager/OccultTypePlural:TimeTravelers";
					break;
			}

			if (!string.IsNullOrEmpty(key))
			{
				return Localization.LocalizeString(key, new object[0]);
			}

			return string.Empty;
		}

		/// <summary>
		/// Resetting the field to null is what lets RestoreOccults schedule a new task later.
		/// </summary>
		private void ClearOneShot()
		{
			if (mOneShot != null)
			{
				mOneShot.Destroy();
				mOneShot = null;
			}
		}

		/// <summary>
		/// Each kind that is flagged but lacks its required ProductVersion is removed. A
		/// synchronous restore pass runs first so that RemoveOccultType can find the list object
		/// and call its OnRemoval.
		/// </summary>
		public void OnLoadFixup()
		{
			if (!GameUtils.IsInstalled(ProductVersion.EP1) && HasOccultType(OccultTypes.Mummy))
			{
				RestoreOccultsOneShot(false);
				RemoveOccultType(OccultTypes.Mummy);
			}

			if (!GameUtils.IsInstalled(ProductVersion.EP2) && HasOccultType(OccultTypes.Frankenstein))
			{
				RestoreOccultsOneShot(false);
				RemoveOccultType(OccultTypes.Frankenstein);
			}

			if (!GameUtils.IsInstalled(ProductVersion.EP3 | ProductVersion.EP7) && HasOccultType(OccultTypes.Vampire))
			{
				RestoreOccultsOneShot(false);
				RemoveOccultType(OccultTypes.Vampire);
			}

			if (!GameUtils.IsInstalled(ProductVersion.EP4) && HasOccultType(OccultTypes.ImaginaryFriend))
			{
				RestoreOccultsOneShot(false);
				RemoveOccultType(OccultTypes.ImaginaryFriend);
			}

			if (!GameUtils.IsInstalled(ProductVersion.EP5) && HasOccultType(OccultTypes.Unicorn))
			{
				RestoreOccultsOneShot(false);
				RemoveOccultType(OccultTypes.Unicorn);
			}

			if (!GameUtils.IsInstalled(ProductVersion.EP6) && HasOccultType(OccultTypes.Genie))
			{
				RestoreOccultsOneShot(false);
				RemoveOccultType(OccultTypes.Genie);
			}

			if (!GameUtils.IsInstalled(ProductVersion.EP7) && HasOccultType(OccultTypes.Witch))
			{
				RestoreOccultsOneShot(false);
				RemoveOccultType(OccultTypes.Witch);
			}

			if (!GameUtils.IsInstalled(ProductVersion.EP7) && HasOccultType(OccultTypes.Fairy))
			{
				RestoreOccultsOneShot(false);
				RemoveOccultType(OccultTypes.Fairy);
			}

			if (!GameUtils.IsInstalled(ProductVersion.EP7) && HasOccultType(OccultTypes.Werewolf))
			{
				RestoreOccultsOneShot(false);
				RemoveOccultType(OccultTypes.Werewolf);
			}

			if (!GameUtils.IsInstalled(ProductVersion.EP9) && HasOccultType(OccultTypes.PlantSim))
			{
				RestoreOccultsOneShot(false);
				RemoveOccultType(OccultTypes.PlantSim);
			}

			if (!GameUtils.IsInstalled(ProductVersion.EP10) && HasOccultType(OccultTypes.Mermaid))
			{
				RestoreOccultsOneShot(false);
				RemoveOccultType(OccultTypes.Mermaid);
			}

			if (!GameUtils.IsInstalled(ProductVersion.EP11) && HasOccultType(OccultTypes.Robot))
			{
				RestoreOccultsOneShot(false);
				RemoveOccultType(OccultTypes.Robot);
			}

			if (!GameUtils.IsInstalled(ProductVersion.EP11) && HasOccultType(OccultTypes.TimeTraveler))
			{
				RestoreOccultsOneShot(false);
				RemoveOccultType(OccultTypes.TimeTraveler);
			}
		}

		/// <summary>
		/// Each object is fixed up before its handlers are attached, matching the order in
		/// SetupForInstantiatedSim.
		/// </summary>
		public void SetupSimHandlers()
		{
			if (mOccultList != null)
			{
				foreach (OccultBaseClass current in mOccultList)
				{
					current.FixUpOccult(mOwnerDescription);
					current.SetupSimHandlers();
				}
			}
		}

		/// <summary>
		/// Skipped without error when the sim, its motives or the list is missing. Otherwise every
		/// list object adds its motives in list order.
		/// </summary>
		public void CreateMotives(Sim sim, InteractionScorer scorer)
		{
			if (sim != null && sim.Motives != null && mOccultList != null)
			{
				foreach (OccultBaseClass current in mOccultList)
				{
					current.CreateMotives(sim, scorer);
				}
			}
		}

		/// <summary>
		/// Sets only the flag, so a restore pass is needed to create the vampire object.
		/// RestoreOccultIfNecessary schedules one because the flag is set and the list is empty.
		/// </summary>
		public void PrePackAddVampire()
		{
			mCurrentOccultTypes |= OccultTypes.Vampire;
		}

		/// <summary>
		/// Tests for a list object by exact type, unlike HasOccultType's bit test. This is how the
		/// restore pass avoids adding duplicates.
		/// </summary>
		public bool HasOccultInList(OccultTypes type)
		{
			bool result = false;
			if (mOccultList != null)
			{
				foreach (OccultBaseClass current in mOccultList)
				{
					if (current.ClassOccultType == type)
					{
						result = true;
						break;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Scans sims on lots for any overlap with the mask. Sims without a household, the owner
		/// and members of the owner's household are excluded, so a combined mask returns sims
		/// holding any of its kinds.
		/// </summary>
		public List<Sim> FindAllNonHouseholdSimsOfOccultTypes(OccultTypes occultType)
		{
			List<Sim> list = new List<Sim>();
			foreach (Sim current in LotManager.Actors)
			{
				if (current.SimDescription != mOwnerDescription && current.Household != null && current.Household != mOwnerDescription.Household && current.OccultManager != null && current.OccultManager.HasOccultType(occultType))
				{
					list.Add(current);
				}
			}

			return list;
		}

		/// <summary>
		/// These predicates take the Opportunity argument only to fit the expected signature; each
		/// reads a property of the sim's description and ignores the opportunity.
		/// </summary>
		public static bool SimIsFairy(Sim s, Opportunity oppor)
		{
			return s.SimDescription.IsFairy;
		}

		public static bool SimIsNotFairy(Sim s, Opportunity oppor)
		{
			return !s.SimDescription.IsFairy;
		}

		public static bool SimIsVampire(Sim s, Opportunity oppor)
		{
			return s.SimDescription.IsVampire;
		}

		public static bool SimIsWitch(Sim s, Opportunity oppor)
		{
			return s.SimDescription.IsWitch;
		}

		public static bool SimIsWerewolf(Sim s, Opportunity oppor)
		{
			return s.SimDescription.IsWerewolf;
		}

		public static bool SimIsRobot(Sim s, Opportunity oppor)
		{
			return s.SimDescription.IsEP11Bot;
		}
	}
}
