/*
 * Implements a Sim's homework as a carryable inventory object, plus the interactions that fetch
 * it, do it alone, do it alongside a classmate, copy it, and get or give help with it. The object
 * holds the owner, a completion percentage from 0 to 100, and cheated and old flags. Each working
 * interaction runs a timed loop whose tick asks GetCompletionRate for a percent-per-minute rate
 * and feeds it to UpdateProgress. The getter interactions first place the homework through
 * GetAndPlaceHomework and then push a working interaction as a continuation. Helping and copying
 * share state through the HelpingSim, CopyingSim and jig fields, and the solo, partner, copy and
 * get-help interactions send their Cleanup through CommonCleanup.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.ChildAndTeenUpdates;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.ActorSystems.Children;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using static Sims3.SimIFace.World;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.UI.ObjectPicker;
namespace Sims3.Gameplay.Objects.Miscellaneous
{
	public partial class Homework : GameObject, ICarryable, IBaseCarryable, GameObject.IDoNotDuplicateOnClone, INonPurgeableFromNPCInventory, Sim.GiveGift.IGiveGiftCustomTest, IDontUseAutonomouslyOutsideInRainObject
	{
		#region Localization
		/// <summary>
		/// Looks up a string under this class's key, with the entry name appended after a colon.
		/// </summary>
		private static string LocalizeString(string name, params object[] parameters)
		{
			return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
		}
		#endregion
		/// <summary>
		/// The Sim this homework belongs to. OnLoad destroys the object and ExportContent refuses
		/// to write when it is null, and IsSimsHomework and the pie tests dereference it without a
		/// check, so the rest of the class assumes it is set.
		/// </summary>
		public SimDescription OwningSimDescription;
		/// <summary>
		/// Set by HelpWithHomework for the length of its help loop and cleared when it exits or
		/// cleans up. While it is set, GetCompletionRate adds the helper bonuses, and
		/// GetHelpWithHomework waits for it to return to null before destroying the jig.
		/// </summary>
		public Sim HelpingSim;
		/// <summary>
		/// Set by CopyHomework while a Sim is copying this homework. CopyingReactionCallback and
		/// CopyHomeworkReaction act only while it is non-null.
		/// </summary>
		public Sim CopyingSim;
		/// <summary>
		/// Temporary one-person jig. CreateSoloJigAndRoute destroys it right after reading its
		/// spot, and CommonCleanup destroys any that is left.
		/// </summary>
		public SocialJigOnePerson HomeworkSoloJig;
		/// <summary>
		/// Two-person jig built by GetHelpWithHomework; the helper routes to side A and the student
		/// to side B.
		/// </summary>
		public SocialJigTwoPerson HomeworkTwoPersonJig;
		/// <summary>
		/// Set when anyone other than the owner does this homework, and on the copier's own
		/// homework during CopyHomework.
		/// </summary>
		public bool Cheated;
		/// <summary>
		/// Old homework can be sold and fails BaseTest, so it can no longer be worked on;
		/// CopyHomework can still use it as a source.
		/// </summary>
		public bool IsOld;
		/// <summary>
		/// School Guid kept once the homework became old. AreHomeworksSameGrade uses it in place of
		/// the owner's current school.
		/// </summary>
		public OccupationNames OldSchoolGuid;
		/// <summary>
		/// Completion in percent; UpdateProgress clamps it to 100, and IsComplete treats 100 or
		/// more as done.
		/// </summary>
		public float PercentComplete;
		/// <summary>
		/// Created when copying starts and disposed when it ends; through CopyingReactionCallback
		/// it lets the owner react to the copier.
		/// </summary>
		private ReactionBroadcaster mCopyingBroadcaster;
		/// <summary>
		/// Set by DoHomework's loop when a teen witch's magic roll succeeds. While true,
		/// UpdateProgress sets 100 directly, and nothing in this class sets it back to false.
		/// </summary>
		bool MagicallyComplete = false;
		#region Tunable Constants
		/// <summary>
		/// Strips the leading namespace segment and turns dots into slashes, giving a key of the
		/// form Gameplay/Objects/Miscellaneous/Homework.
		/// </summary>
		private static readonly string sLocalizationKey = ("Sims3.Gameplay.Objects.Miscellaneous".Substring("Sims3.".Length).Replace('.', '/')) + "/" + "Homework";
		/// <summary>
		/// Percent per minute. With default tuning an unmodified non-teen finishes in 50 Sim
		/// minutes (100 / 2), and a teen takes 100 once kTeenDifficultyMultiplier halves the rate.
		/// </summary>
		[Tunable]
		[TunableComment("The percent of homework that is completed per Sim minute before any modifiers.  This is the base completionRate")]
		static float kBaseCompletetionPerMinute = 2f;
		/// <summary>
		/// Base rate for vampires, used in place of kBaseCompletetionPerMinute; at 5 an unmodified
		/// non-teen vampire needs 20 minutes.
		/// </summary>
		[Tunable]
		[TunableComment("The percent of homework that is completed per Sim minute before any modifiers.  This is the base completionRate")]
		static float kBaseCompletetionPerMinuteVampire = 5f;
		[Tunable]
		[TunableComment("The amount added to completionRate if the Sim has the 'Failing' buff.")]
		static float kCompletetionRateModifierFailing = .5f;
		[Tunable]
		[TunableComment("The amount added to completionRate if the Sim is at a library.")]
		static float kCompletetionRateModifierLibrary = .5f;
		[Tunable]
		[TunableComment("The amount added to completionRate if the Sim is happy.")]
		static float kCompletetionRateModifierMoodHappy = .5f;
		[Tunable]
		[TunableComment("The amount added to completionRate if the Sim is very happy.")]
		static float kCompletetionRateModifierMoodVeryHappy = 1f;
		[Tunable]
		[TunableComment("The amount added to completionRate if the Sim is elated.")]
		static float kCompletetionRateModifierMoodElated = 1.5f;
		/// <summary>
		/// Scaled by the skill level divided by the maximum skill level, so a Sim at the maximum
		/// gets the full amount.
		/// </summary>
		[Tunable]
		[TunableComment("The amount added to completionRate when the Sim is at homework skill level 10.  " +
		"Other levels will be interpolated from this value.")]
		static float kCompletetionRateModifierHomeworkSkill = 5f;
		[Tunable]
		[TunableComment("The number of homework skill points gained per minute.")]
		static float kHomeworkSkillPPM = 2f;
		/// <summary>
		/// Multiplies the whole summed rate, bonuses included; at default tuning a plain rate of 2
		/// becomes 4 while copying.
		/// </summary>
		[Tunable]
		[TunableComment("The completion rate multiplier for when a Sim is copying another Sim's homework.")]
		static float kCopyingMultiplier = 2f;
		[Tunable]
		[TunableComment("The completion rate multiplier for when a Sim is copying old homework.")]
		static float kCopyingMultiplierOld = 1f;
		/// <summary>
		/// Applied in UpdateProgress according to the owner's age, after GetCompletionRate. A
		/// teen's homework therefore fills at half rate even when it is being copied into.
		/// </summary>
		[Tunable]
		[TunableComment("This multiplier is applied to how quickly Sims do homework when they are teens.  Expected less than 1 because teen homework is harder")]
		static float kTeenDifficultyMultiplier = .5f;
		[Tunable]
		[TunableComment("Broadcaster for copying someone's homework.")]
		static ReactionBroadcasterParams kCopyingBroadcasterParams = new ReactionBroadcasterParams();
		/// <summary>
		/// Compared with the rate after the teen multiplier: below 1 there is no glow, from 1 up to
		/// 2 the glow is weak, and 2 or more is strong.
		/// </summary>
		[Tunable]
		[TunableComment("Progress rates below this will have no glow.")]
		static float kNoGlowRateCap = 1f;
		[Tunable]
		[TunableComment("Progress rates below this will have no glow.")]
		static float kWeakGlowRateCap = 2f;
		[Tunable]
		[TunableComment("This is the max distance used when checking to see if nearby Sims are also doing homework.")]
		static float kMaxDistanceFromSim = 10f;
		[Tunable]
		[TunableComment("The amount added to completionRate if the Sim is near other Sims working on homework.")]
		static float kCompletetionRateModifierWorkingWithOthers = .5f;
		[Tunable]
		[TunableComment("The amount added to completionRate if Sim is doing homework in the Afterschool Activity Study Club.")]
		static float kCompletetionRateModifierStudyClub = .5f;
		[Tunable]
		[TunableComment("The amount added to completionRate if the Sim is being helped.")]
		static float kCompletetionRateModifierBeingHelped = .5f;
		/// <summary>
		/// Added on top of the being-helped bonus when the helper's Education level is at least
		/// kEducationCareerBonusLevelStart.
		/// </summary>
		[Tunable]
		[TunableComment("The additional amount added to completionRate if the helper is a qualified Educator.")]
		static float kCompletetionRateModifierEducationCareerBonusAmount = .2f;
		[Tunable]
		[TunableComment("The additional amount added to completionRate if the helper is a SuperNanny.")]
		static float kCompletetionRateModifierSuperNannyBonusAmount = .2f;
		[Tunable]
		[TunableComment("Level at which Educators start giving a bonus when helping with homework")]
		static int kEducationCareerBonusLevelStart = 4;
		[Tunable]
		[TunableComment("Social STC when receiving help.")]
		static CommodityTypes kBeingHelpedSTC = CommodityTypes.Friendly;
		/// <summary>
		/// Passed, together with kBeingHelpedLTRIncrement, to the relationship update that
		/// HelpWithHomework runs between helper and student.
		/// </summary>
		[Tunable]
		[TunableComment("The STC delta per hour when receiving help.")]
		static float kBeingHelpedSTCIncrement = 25f;
		[Tunable]
		[TunableComment("The LTR delta per hou when receiving help.")]
		static float kBeingHelpedLTRIncrement = 1f;
		[Tunable]
		[TunableComment("The social motive delta for the Sim helping with homework.")]
		static float kSocialDeltaHelper = 10f;
		[Tunable]
		[TunableComment("The social motive delta for the Sim being helped with homework.")]
		static float kSocialDeltaHelpee = 10f;
		#endregion
		/// <summary>
		/// Property keys shared by ExportContent and ImportContent; each must stay the same on both
		/// sides and distinct from the others.
		/// </summary>
		uint kOwningSimDescriptionKey = 470659300;
		uint kCheatedKey = 470659301;
		uint kIsOldKey = 470659302;
		uint kPercentCompleteKey = 470659303;
		#region GameObject
		/// <summary>
		/// Homework with no owner is destroyed on load, but base.OnLoad still runs afterwards.
		/// </summary>
		public override void OnLoad()
		{
			if (OwningSimDescription == null)
			{
				Destroy();
			}
			base.OnLoad();
		}
		/// <summary>
		/// Makes the object a non-stacking Sim inventory item whose admission goes through
		/// CanAddToInventory, and registers the world and inventory pie entries. The working
		/// interactions are pushed by these entries rather than registered directly.
		/// </summary>
		public override void OnStartup()
		{
			AddComponent<ItemComponent>(new object[] { ItemComponent.SimInventoryItem });
			AddFlags(FlagField.DoesNotStack);
			this.ItemComp.CanAddToInventoryDelegate = new ObjectComponents.ItemComponent.CanAddToInventoryCallback(this.CanAddToInventory);
			AddInteraction(GetHomework.SingletonDoHomework);
			AddInteraction(GetHomework.SingletonDoSomeonesHomework);
			AddInteraction(GetHomeworkForDoWith.SingletonDoHomeworkWith);
			AddInteraction(CopyHomework.Singleton);
			AddInteraction(GetHelpWithHomework.Singleton);
			AddInventoryInteraction(GetHomework.SingletonDoHomework);
			AddInventoryInteraction(GetHomeworkForDoWith.SingletonDoHomeworkWith);
			AddInventoryInteraction(GetHelpWithHomework.Singleton);
		}
		/// <summary>
		/// Adds the debug owner-assignment entry, which its own test offers only on homework with
		/// no owner.
		/// </summary>
		protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
		{
			base.AddDebugInteractions(debugInteractions);
			debugInteractions.Add(Debug_SetOwner.Singleton);
		}

		/// <summary>
		/// Writes the owner's id, the two flags and the percentage. Without an owner nothing is
		/// written and false is returned.
		/// </summary>
		public override bool ExportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamWriter writer)
		{
			if (OwningSimDescription == null)
			{
				return false;
			}
			writer.WriteUint64(kOwningSimDescriptionKey, OwningSimDescription.SimDescriptionId);
			writer.WriteBool(kCheatedKey, Cheated);
			writer.WriteBool(kIsOldKey, IsOld);
			writer.WriteFloat(kPercentCompleteKey, PercentComplete);
			return true;
		}

		/// <summary>
		/// Finds the owner by the stored id; when no such SimDescription exists the import fails
		/// before any other field is read.
		/// </summary>
		public override bool ImportContent(ResKeyTable resKeyTable, ObjectIdTable objIdTable, IPropertyStreamReader reader)
		{
			ulong simDescriptionId;
			reader.ReadUint64(kOwningSimDescriptionKey, out simDescriptionId, 0u);
			OwningSimDescription = SimDescription.Find(simDescriptionId);
			if (OwningSimDescription == null)
			{
				return false;
			}
			// Missing keys default to not cheated, old and 0 percent, so imported homework without
			// these entries cannot be worked on.
			reader.ReadBool(kCheatedKey, out Cheated, false);
			reader.ReadBool(kIsOldKey, out IsOld, true);
			reader.ReadFloat(kPercentCompleteKey, out PercentComplete, 0f);
			// Only homework that arrives as current is reconciled with the owner's school link.
			if (!IsOld && OwningSimDescription.CareerManager != null)
			{
				School school = OwningSimDescription.CareerManager.School;
				if (school != null)
				{
					// If the school already links to homework that has an OldSchoolGuid, or the
					// school's OwnerDescription is another description, this copy becomes finished
					// old homework tagged with the school's Guid and the link is cleared.
					// Otherwise the school links to this object.
					if (school.OwnersHomework != null
						&& (school.OwnersHomework.OldSchoolGuid != OccupationNames.Undefined || school.OwnerDescription != OwningSimDescription))
					{
						IsOld = true;
						OldSchoolGuid = school.Guid;
						PercentComplete = 100f;
						school.OwnersHomework = null;
					}
					else
					{
						school.OwnersHomework = this;
					}
				}
			}
			return true;
		}
		/// <summary>
		/// Unlinks this object from the owner's school, but only when the school still points here,
		/// so disposing a stale copy leaves another link intact.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			if (OwningSimDescription != null && OwningSimDescription.CareerManager != null)
			{
				School school = OwningSimDescription.CareerManager.School;
				if (school != null && school.OwnersHomework == this)
				{
					school.OwnersHomework = null;
				}
			}
		}
		#endregion
		#region ICarryable
		#region IBaseCarryable
		/// <summary>
		/// Distance the carry system uses when a Sim routes up to this object to pick it up.
		/// </summary>
		public float CarryRouteToObjectRadius
		{
			get
			{
				return 0.45f;
			}
		}
		#endregion
		#region ICarryable
		public string CarryModelName
		{
			get
			{
				return "homework";
			}
		}
		#endregion
		#region IHasSurface
		/// <summary>
		/// True only for a seat that sits in one of the chair slots belonging to the surface slot
		/// that holds this homework. Anything not sittable, or homework not on a surface, gives
		/// false.
		/// </summary>
		public override bool IsObjectInFrontOfMe(IGameObject gameObject)
		{
			ISittable sittable = gameObject as ISittable;
			if (sittable == null)
			{
				return false;
			}
			ISurface surface = Parent as ISurface;
			if (surface != null)
			{
				SurfaceSlot surfaceSlotFromContainedObject = surface.Surface.GetSurfaceSlotFromContainedObject(this);
				foreach (Slot slot2 in surfaceSlotFromContainedObject.ChairSlots)
				{
					if (surface.GetContainedObject(slot2) == sittable)
					{
						return true;
					}
				}
			}
			return false;
		}
		#endregion
		#endregion
		#region Overrides
		/// <summary>
		/// Only old homework can be sold.
		/// </summary>
		public override bool CanBeSold()
		{
			return IsOld;
		}
		public override bool PackForMovingOverride()
		{
			return true;
		}
		/// <summary>
		/// Gate shared by the pie tests: the homework must not be in use, finished, old, or already
		/// in the Sim's right hand.
		/// </summary>
		public bool BaseTest(Sim sim)
		{
			return !InUse && !IsComplete() && sim.GetObjectInRightHand() != this && !IsOld;
		}
		/// <summary>
		/// Compares description ids, so both the Sim's description and OwningSimDescription must be
		/// set.
		/// </summary>
		public bool IsSimsHomework(Sim sim)
		{
			return sim.SimDescription.SimDescriptionId == this.OwningSimDescription.SimDescriptionId;
		}
		/// <summary>
		/// Two homeworks are the same grade when their school Guids match, with old homework using
		/// its OldSchoolGuid as its school. Current homework reads its owner's school, so that
		/// owner must still have one.
		/// </summary>
		bool AreHomeworksSameGrade(Homework otherHomework)
		{
			if (IsOld && otherHomework.IsOld)
			{
				return OldSchoolGuid == otherHomework.OldSchoolGuid;
			}
			else if (IsOld && !otherHomework.IsOld)
			{
				return OldSchoolGuid == otherHomework.OwningSimDescription.CareerManager.School.Guid;
			}
			else if (!IsOld && otherHomework.IsOld)
			{
				return OwningSimDescription.CareerManager.School.Guid == otherHomework.OldSchoolGuid;
			}
			return OwningSimDescription.CareerManager.School.Guid == otherHomework.OwningSimDescription.CareerManager.School.Guid;
		}
		/// <summary>
		/// Attaches a reaction broadcaster to this homework using the tuned parameters, with
		/// CopyingReactionCallback as the reaction.
		/// </summary>
		void CopyingBroadcasterCreate(Homework copiedHomework)
		{
			mCopyingBroadcaster = new ReactionBroadcaster(this, kCopyingBroadcasterParams, CopyingReactionCallback);
		}
		/// <summary>
		/// Must follow CopyingBroadcasterCreate; it disposes the broadcaster and drops the
		/// reference.
		/// </summary>
		void CopyingBroadcasterDestroy()
		{
			mCopyingBroadcaster.Dispose();
			mCopyingBroadcaster = null;
		}
		/// <summary>
		/// Runs for each Sim the broadcaster reaches. Only the owner reacts, and only while
		/// CopyingSim is set; the reaction goes next in the owner's queue at high priority.
		/// </summary>
		static void CopyingReactionCallback(Sim s, ReactionBroadcaster rb)
		{
			Homework homework = rb.BroadcastingObject as Homework;
			if (homework.IsSimsHomework(s))
			{
				if (homework.CopyingSim != null)
				{
					InteractionInstance action = CopyHomeworkReaction.Singleton.CreateInstance(homework, s, new InteractionPriority(InteractionPriorityLevel.High), false, true);
					s.InteractionQueue.AddNext(action);
				}
			}
		}


		/// <summary>
		/// Done at 100 or more; UpdateProgress clamps the value to exactly 100.
		/// </summary>
		public bool IsComplete()
		{
			return PercentComplete >= 100;
		}
		#endregion
		#region Methods
		/// <summary>
		/// Lists other Sims on the actor's lot who are the same age and whose linked school
		/// homework is unfinished. On the actor's home lot a Sim must also be greeted there; on any
		/// other lot greeting is not checked.
		/// </summary>
		public static List<Sim> GetSimsToDoHomeworkWith(Sim initiatingSim)
		{
			List<Sim> simsToWorkWith = new List<Sim>();
			List<Sim> simsInTheRoom = initiatingSim.LotCurrent.GetSims();
			foreach (Sim supposedAnotherSim in simsInTheRoom)
			{
				if (initiatingSim != supposedAnotherSim)
				{
					if (supposedAnotherSim.School != null)
					{
						if (supposedAnotherSim.School.OwnersHomework != null && !supposedAnotherSim.School.OwnersHomework.IsComplete())
						{
							if (initiatingSim.SimDescription.Age == supposedAnotherSim.SimDescription.Age)
							{
								if (initiatingSim.LotCurrent != initiatingSim.LotHome || supposedAnotherSim.IsGreetedOnLot(initiatingSim.LotHome))
								{
									simsToWorkWith.Add(supposedAnotherSim);
								}
							}
						}
					}
				}
			}
			return simsToWorkWith;
		}


		/// <summary>
		/// Builds the helper list for GetHelpWithHomework from Sims on the actor's lot. An older
		/// Sim qualifies by age (a child can ask a teen or older, a teen a young adult or older),
		/// while a same-age Sim qualifies only if their own homework is complete. The two cases
		/// never match the same Sim, so nobody is listed twice.
		/// </summary>
		public static List<Sim> GetSimsToHelp(Sim initiatingSim)
		{
			List<Sim> simsInTheRoom = initiatingSim.LotCurrent.GetSims();
			List<Sim> simsToHelp = new List<Sim>();
			foreach (Sim supposedAnotherSim in simsInTheRoom)
			{
				if (initiatingSim != supposedAnotherSim)
				{
					if (initiatingSim.LotCurrent != initiatingSim.LotHome || supposedAnotherSim.IsGreetedOnLot(initiatingSim.LotHome))
					{
						// Sims that are not IsEP11Bot pass; those that are pass only when they
						// have no trait chip manager or have the trait chip checked here.
						if (!supposedAnotherSim.IsEP11Bot || supposedAnotherSim.SimDescription.TraitChipManager == null || supposedAnotherSim.SimDescription.TraitChipManager.HasElement(10ul))
						{
							if ((initiatingSim.SimDescription.Child && supposedAnotherSim.SimDescription.TeenOrAbove)
								|| (initiatingSim.SimDescription.Teen && supposedAnotherSim.SimDescription.YoungAdultOrAbove))
							{
								simsToHelp.Add(supposedAnotherSim);
							}
							if (initiatingSim.SimDescription.Child && supposedAnotherSim.SimDescription.Child
								|| (initiatingSim.SimDescription.Teen && supposedAnotherSim.SimDescription.Teen))
							{
								if (supposedAnotherSim.School != null)
								{
									if (supposedAnotherSim.School.OwnersHomework != null && supposedAnotherSim.School.OwnersHomework.IsComplete())
									{
										simsToHelp.Add(supposedAnotherSim);
									}
								}
							}
						}
					}
				}
			}
			return simsToHelp;
		}
		/// <summary>
		/// Puts the homework down in the world so someone can do it.
		/// </summary>
		/// <param name="interaction">
		/// The SimUsingHomework.Homework must be set before calling this function. (usually in test)
		/// </param>
		/// <returns></returns>
		public bool GetAndPlaceHomework(InteractionInstance interaction, Sim simToWorkNear)
		{
			// Picks the homework up from inventory or the world, then tries the nearest homework
			// surface. If that fails, it sets the homework on the floor at a spot found by
			// CreateSoloJigAndRoute and routes the Sim to a slot on it. With simToWorkNear, the
			// surface search centres on that Sim and the surface must be in that Sim's room.
			Sim simUsingHomework = interaction.InstanceActor;
			Homework homeworkToWorkOn = interaction.Target as Homework;
			if (simUsingHomework == null || homeworkToWorkOn == null)
			{
				return false;
			}
			// An NPC whose homework is unused and on another lot gets it moved straight into
			// inventory. The ObjectStateChanged exit reason is then cleared from the Sim so the
			// running interaction continues.
			if (simUsingHomework.IsNPC && !simUsingHomework.Inventory.Contains(homeworkToWorkOn) && simUsingHomework.LotCurrent != homeworkToWorkOn.LotCurrent
				&& homeworkToWorkOn.UseCount == 0)
			{
				simUsingHomework.Inventory.TryToAdd(homeworkToWorkOn);
				simUsingHomework.RemoveExitReason(ExitReason.ObjectStateChanged);
			}
			if (simUsingHomework.Inventory.Contains(homeworkToWorkOn))
			{
				if (!CarrySystem.PickUpFromSimInventory(simUsingHomework, homeworkToWorkOn))
				{
					return false;
				}
			}
			else
			{
				if (!CarrySystem.PickUp(simUsingHomework, homeworkToWorkOn))
				{
					return false;
				}
			}
			List<ISurface> allSurfacesInLot = new List<ISurface>(simUsingHomework.LotCurrent.GetObjects<ISurface>());
			ISurface surface = null;
			if (simToWorkNear != null)
			{
				surface = GlobalFunctions.FindNearestSurfaceOfType(simToWorkNear, SurfaceType.Homework, homeworkToWorkOn, allSurfacesInLot, true);
				if (surface == null || surface.RoomId != simToWorkNear.RoomId || !CarrySystem.PutDownOnSurface(simUsingHomework, surface, SurfaceType.Homework, true, true, true))
				{
					if (!CreateSoloJigAndRoute(simUsingHomework, simToWorkNear.Position))
					{
						return false;
					}
					// Teens route to RoutingSlot_3 and everyone else to RoutingSlot_2.
					Slot slot = simUsingHomework.SimDescription.Teen ? Slot.RoutingSlot_3 : Slot.RoutingSlot_2;
					if (!simUsingHomework.RouteToSlot(homeworkToWorkOn, slot))
					{
						// Routing failed, so the homework is picked back up and stored. If even
						// that pickup fails, it is faded out, added to inventory directly and made
						// fully visible again.
						if (!CarrySystem.PickUp(simUsingHomework, this))
						{
							FadeOut(true);
							simUsingHomework.TryAddObjectToInventory(this);
							SetOpacity(1.0f, 0f);
						}
						else
						{
							CarrySystem.PutInSimInventory(simUsingHomework);
						}
						return false;
					}
				}
			}
			else
			{
				surface = GlobalFunctions.FindNearestSurfaceOfType(simUsingHomework, SurfaceType.Homework, homeworkToWorkOn, allSurfacesInLot, true);
				if (surface == null || !CarrySystem.PutDownOnSurface(simUsingHomework, surface, SurfaceType.Homework, true, true, true))
				{
					// A Sim that already has the Default exit reason does not fall back to the
					// floor. The homework is stored, or put down where the Sim stands if the
					// inventory refuses it.
					if (simUsingHomework.HasExitReason(ExitReason.Default))
					{
						if (!CarrySystem.PutInSimInventory(simUsingHomework))
						{
							CarrySystem.PutDownOnFloor(simUsingHomework);
						}
						return false;
					}
					if (!CreateSoloJigAndRoute(simUsingHomework, simUsingHomework.Position))
					{
						return false;
					}
					Slot slot = simUsingHomework.SimDescription.Teen ? Slot.RoutingSlot_3 : Slot.RoutingSlot_2;
					if (!simUsingHomework.RouteToSlot(homeworkToWorkOn, slot))
					{
						if (!CarrySystem.PickUp(simUsingHomework, this))
						{
							FadeOut(true);
							simUsingHomework.TryAddObjectToInventory(this);
							SetOpacity(1.0f, 0f);
						}
						else
						{
							CarrySystem.PutInSimInventory(simUsingHomework);
						}
						return false;
					}
				}
			}
			// Marks the Sim as using the homework; CommonCleanup removes the Sim from the use list
			// again.
			homeworkToWorkOn.AddToUseList(simUsingHomework);
			return true;
		}




		/// <summary>
		/// Uses a throwaway one-person jig only to find a free spot near startPosition, first
		/// requiring a routable spot and then accepting any spot. The carried homework is put down
		/// there, facing the jig's direction. Any failure returns the carried homework to the Sim's
		/// inventory.
		/// </summary>
		bool CreateSoloJigAndRoute(Sim sim, Vector3 startPosition)
		{
			FindGoodLocationParams fglStartParams = new FindGoodLocationParams(startPosition);
			fglStartParams.BooleanConstraints |= FindGoodLocationBooleans.Routable;
			HomeworkSoloJig = GlobalFunctions.CreateObjectOutOfWorld("HomeworkSoloJig") as SocialJigOnePerson;
			if (!GlobalFunctions.PlaceAtGoodLocation(HomeworkSoloJig, fglStartParams, false))
			{
				// The bit was set just above, so XOR clears it and the retry drops the routable
				// requirement.
				fglStartParams.BooleanConstraints ^= FindGoodLocationBooleans.Routable;
				if (!GlobalFunctions.PlaceAtGoodLocation(HomeworkSoloJig, fglStartParams, true))
				{
					CarrySystem.PutInSimInventory(sim);
					return false;
				}
			}
			Vector3 pos = HomeworkSoloJig.Position;
			Vector3 forwardVector = HomeworkSoloJig.ForwardVector;
			HomeworkSoloJig.Destroy();
			HomeworkSoloJig = null;
			if (!CarrySystem.PutDownOnSpot(sim, pos, forwardVector))
			{
				CarrySystem.PutInSimInventory(sim);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Called from the Cleanup of the working interactions, so it runs however Run ended. It
		/// returns the homework to inventory when the cleaning-up Sim is its owner, destroys
		/// leftover jigs and turns look-ats back on.
		/// </summary>
		void CommonCleanup(Sim actor, Homework homework)
		{
			if (homework == null)
			{
				return; //nothing to cleanup.
			}
			if (homework.ActorsUsingMe.Contains(actor))
			{
				homework.RemoveFromUseList(actor);
			}
			if (homework.IsSimsHomework(actor))
			{
				if (actor.Inventory != null)
				{
					if (!actor.Inventory.Contains(homework))
					{
						actor.Inventory.TryToAdd(homework);
					}
				}
			}
			if (homework.HomeworkSoloJig != null)
			{
				homework.HomeworkSoloJig.Destroy();
				homework.HomeworkSoloJig = null;
			}
			if (homework.HomeworkTwoPersonJig != null)
			{
				homework.HomeworkTwoPersonJig.Destroy();
				homework.HomeworkTwoPersonJig = null;
			}
			actor.LookAtManager.EnableLookAts();
		}
		/// <summary>
		/// Sets up the SMC
		/// </summary>
		/// <param name="interaction">
		/// The interaction to use.
		/// </param>
		/// <param name="inInventory">
		/// True if the homework is in the student's inventory.  False if the homework is on a table.
		/// </param>
		/// <param name="isBeingHelped">
		/// True if the student is being helped by another sim.  False if the student is doing their homework
		/// with no help.
		/// </param>
		/// <param name="startFromInventory">
		/// True if the student began the do homework interaction from their inventory (like when doing it from a pie menu
		/// with the homework inside the inventory).  False if the student is starting from somewhere else.
		/// </param>
		public void DoHomeworkSMCSetup(InteractionInstance interaction, bool inInventory, bool isBeingHelped, bool startFromInventory)
		{
			// Solo animations put the same object in both homework roles. Homework with a parent
			// is treated as sitting on a table at medium height, with the chair taken from the
			// actor's posture container, so the actor must already be seated (see
			// DoHomeworkWhileSittingCheck). Otherwise the floor setup is used.
			interaction.EnterStateMachine("HomeworkSolo", "Enter", "x");
			interaction.SetActor("homework1", interaction.Target);
			interaction.SetActor("homework2", interaction.Target);
			interaction.SetParameter("inInventory", inInventory);
			interaction.SetParameter("isBeingHelped", isBeingHelped);
			interaction.SetParameter("startFromInventory", startFromInventory);
			if (interaction.Target.Parent != null)
			{
				interaction.SetParameter("surfaceHeight", SurfaceHeight.Medium);
				interaction.SetActor("chair", interaction.InstanceActor.Posture.Container);
				interaction.SetActor("table", interaction.Target.Parent);
			}
			else
			{
				interaction.SetParameter("surfaceHeight", SurfaceHeight.Floor);
			}
		}
		#region Overloads
		/// <summary>
		/// Old homework shows only the owner. Current homework also shows the percentage cut to a
		/// whole number, so 57.9 shows as 57.
		/// </summary>
		public override string ToTooltipString()
		{
			if (IsOld)
			{
				return LocalizeString("SimsOldHomework", new object[] { OwningSimDescription });
			}
			else
			{
				return LocalizeString("SimsHomework", new object[] { OwningSimDescription, ((int) PercentComplete) });
			}
		}
		public override Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
		{
			return new SimpleTextTooltip(this.ToTooltipString());
		}
		#endregion
		/// <summary>
		/// Gets the rate of completion for homework.  This is in percent per Sim minute.
		/// </summary>
		/// <param name="sim"></param>
		/// <param name="isCopying"></param>
		/// <returns></returns>
		public float GetCompletionRate(Sim sim, bool isCopying, bool isInStudyClub)
		{
			// Sums a base rate and additive bonuses, then applies multipliers for copying and
			// MultiTasker. Example with default tuning: a happy non-vampire with no skill, no
			// helper, no listed traits or buffs, alone and not at a library, gets 2 + 0.5 = 2.5;
			// copying current homework doubles that to 5. The teen multiplier is applied later, in
			// UpdateProgress.
			float rate;
			if (sim.SimDescription.IsVampire)
			{
				rate = kBaseCompletetionPerMinuteVampire;
			}
			else
			{
				rate = kBaseCompletetionPerMinute;
			}
			Skill simHomeworkSkill = sim.SkillManager.GetElement(SkillNames.Homework);
			Skill helperHomeworkSkill = null;
			if (HelpingSim != null)
			{
				helperHomeworkSkill = HelpingSim.SkillManager.GetElement(SkillNames.Homework);
			}
			// Only one skill bonus applies: the student's, if the student has the skill and
			// outranks any helper; otherwise the helper's, if the helper has it.
			if (simHomeworkSkill != null && (helperHomeworkSkill == null || simHomeworkSkill.SkillLevel > helperHomeworkSkill.SkillLevel))
			{
				float skillLevelFraction = simHomeworkSkill.SkillLevel / simHomeworkSkill.MaxSkillLevel;
				float modifier = kCompletetionRateModifierHomeworkSkill * skillLevelFraction;
				rate += modifier;
			}
			else if (helperHomeworkSkill != null)
			{
				float skillLevelFraction = helperHomeworkSkill.SkillLevel / helperHomeworkSkill.MaxSkillLevel;
				float modifier = kCompletetionRateModifierHomeworkSkill * skillLevelFraction;
				rate += modifier;
			}
			// The helper bonuses in this block stack: Education at level
			// kEducationCareerBonusLevelStart or above, SuperNanny, and the flat being-helped
			// bonus, for up to 0.9 at default tuning.
			if (HelpingSim != null)
			{
				if (HelpingSim.CareerManager != null)
				{
					Education education = HelpingSim.CareerManager.Occupation as Education;
					if (education != null)
					{
						if (education.CurLevel.Level >= kEducationCareerBonusLevelStart)
						{
							rate += kCompletetionRateModifierEducationCareerBonusAmount;
						}
					}
				}
				if (HelpingSim.HasTrait(TraitNames.SuperNanny))
				{
					rate += kCompletetionRateModifierSuperNannyBonusAmount;
				}
				rate += kCompletetionRateModifierBeingHelped;
			}
			// The nearby-homework bonus is added at most once. The loop stops at the first Sim,
			// other than the worker and the helper, who is in the same room and whose current
			// interaction targets a Homework.
			List<Sim> simsInTheRoom = new List<Sim>(Queries.GetObjects<Sim>(sim.Position, kMaxDistanceFromSim));
			if (simsInTheRoom.Count > 0)
			{
				foreach (Sim otherSim in simsInTheRoom)
				{ // don't add bonuses for being near ourselves.
					if (otherSim != sim && otherSim != HelpingSim) // don't add bonuses for being near our helper either
					{
						if ((otherSim.RoomId == sim.RoomId) && (otherSim.CurrentInteraction != null) && (otherSim.CurrentInteraction.Target is Homework))
						{
							//make sure they are doing homework, too.
							rate += kCompletetionRateModifierWorkingWithOthers;
							break;
						}
					}
				}
			}
			if (isInStudyClub)
			{
				rate += kCompletetionRateModifierStudyClub;
			}
			if (sim.HasTrait(TraitNames.Workaholic))
			{
				rate += TraitTuning.WorkaholicTraitHomeworkRateModifier;
			}
			if (sim.HasTrait(TraitNames.BookWorm))
			{
				rate += TraitTuning.BookwormTraitHomeworkRateMultiplier;
			}
			if (sim.HasTrait(TraitNames.Perfectionist))
			{
				rate += TraitTuning.PerfectionistTraitHomeworkRateMultiplier;
			}
			if ((HelpingSim != null) && (HelpingSim.HasTrait(TraitNames.Workaholic)))
			{
				rate += TraitTuning.WorkaholicTraitTutorHomeworkRateModifier;
			}

			LogicSkill sl = sim.SkillManager.GetSkill<LogicSkill>(SkillNames.Logic);
			if (sl != null)
			{
				rate += sl.CurHomemorkCompletionRateToAdd;
			}
			if (sim.BuffManager.HasElement(BuffNames.Failing))
			{
				rate += kCompletetionRateModifierFailing;
			}
			if (sim.LotCurrent.GetMetaAutonomyVenueType() == MetaAutonomyVenueType.Library)
			{
				rate += kCompletetionRateModifierLibrary;
			}
			if (sim.BuffManager.HasElement(BuffNames.NeuronicSynergy))
			{
				rate += BuffNeuronicSynergy.HomeworkCompletionRateModifier;
			}
			if (sim.BuffManager.HasElement(BuffNames.Zen))
			{
				rate += BuffZen.ZenHomeworkRateMultiplier;
			}
			if (sim.BuffManager.HasElement(BuffNames.HerbWonderpetal))
			{
				rate += Wonderpetal.StudyRateBump;
			}
			// Only one mood bonus applies; Fulfilled counts as Elated.
			if (sim.MoodManager.MoodFlavor == MoodFlavor.Happy)
			{
				rate += kCompletetionRateModifierMoodHappy;
			}
			else if (sim.MoodManager.MoodFlavor == MoodFlavor.VeryHappy)
			{
				rate += kCompletetionRateModifierMoodVeryHappy;
			}
			else if (sim.MoodManager.MoodFlavor == MoodFlavor.Elated || sim.MoodManager.MoodFlavor == MoodFlavor.Fulfilled)
			{
				rate += kCompletetionRateModifierMoodElated;
			}
			// The multipliers come after every addition, so they scale the bonuses too; copying
			// old homework uses kCopyingMultiplierOld instead.
			if (isCopying)
			{
				if (IsOld)
				{
					rate *= kCopyingMultiplierOld;
				}
				else
				{
					rate *= kCopyingMultiplier;
				}
			}
			if (sim.HasTrait(TraitNames.MultiTasker))
			{
				rate *= TraitTuning.MultiTaskerHomeworkTimeMultiplier;
			}
			return rate;
		}

		/// <summary>
		/// Updates the progress and progress meter based on the passed in rate and time passed.
		/// </summary>
		/// <param name="s"></param>
		/// <param name="rate"></param>
		/// <param name="deltaTime"></param>
		public void UpdateProgress(Sim s, float rate, float deltaTime)
		{
			// Adds rate times deltaTime, then updates the meter and handles completion. Example: a
			// teen's homework at rate 2.5 over a 4-minute tick becomes 1.25 per minute after the
			// multiplier and gains 5 percent, shown with a weak glow. The teen check reads the
			// owner's age, not the working Sim's.
			if (OwningSimDescription.Age == CASAgeGenderFlags.Teen)
			{
				rate *= kTeenDifficultyMultiplier;
			}
			if (MagicallyComplete)
			{
				// A magically completed homework jumps straight to 100, which completes it below.
				PercentComplete = 100f;
			}
			else
			{
				PercentComplete += rate * deltaTime;
			}

			// With no Sim the meter is skipped, but progress and the finished event still happen.
			if (s != null)
			{
				ProgressMeter.GlowType glow = ProgressMeter.GlowType.Strong;
				if (rate < kNoGlowRateCap)
				{
					glow = ProgressMeter.GlowType.None;
				}
				else if (rate < kWeakGlowRateCap)
				{
					glow = ProgressMeter.GlowType.Weak;
				}

				Core.ProgressMeter.UpdateProgressMeter(s, (PercentComplete * .01f), glow);
			}
			// The finished event fires when progress reaches 100, and progress is capped there.
			if (PercentComplete >= 100)
			{
				// The event is sent on every call made while the homework is at 100, not only on
				// the call that crosses it, so the loops add a Finished exit reason as soon as
				// IsComplete is true.
				PercentComplete = 100;
				EventTracker.SendEvent(EventTypeId.kFinishedHomework, s, this);
			}
		}

		/// <summary>
		/// Same filter as GetSimsToDoHomeworkWith but without the home-lot greeting rule; returns
		/// the nearest match, or null. Used by the partner test and by autonomous runs to pick a
		/// partner.
		/// </summary>
		Sim FindSimToDoHomeworkWith(Sim initiatingSim)
		{
			List<Sim> simsToWorkWith = new List<Sim>();
			List<Sim> simsInTheRoom = initiatingSim.LotCurrent.GetSims();
			foreach (Sim supposedAnotherSim in simsInTheRoom)
			{
				if (initiatingSim != supposedAnotherSim)
				{
					if (supposedAnotherSim.School != null)
					{
						if (supposedAnotherSim.School.OwnersHomework != null && !supposedAnotherSim.School.OwnersHomework.IsComplete())
						{
							if (initiatingSim.SimDescription.Age == supposedAnotherSim.SimDescription.Age)
							{
								simsToWorkWith.Add(supposedAnotherSim);
							}
						}
					}
				}
			}
			if (simsToWorkWith.Count == 0)
			{
				return null;
			}
			return GlobalFunctions.GetClosestObject<Sim>(simsToWorkWith, initiatingSim);
		}

		/// <summary>
		/// Called on every loop tick, so the event repeats for each group-talk partner whose
		/// current interaction implements ICountsAsDoingHomeworkForDnP, as DoHomework,
		/// DoHomeworkWith and CopyHomework do.
		/// </summary>
		internal void GiveCreditForDoingHomeworkTogether(Sim Actor)
		{
			foreach (Sim Person in Actor.GroupTalkMembers)
			{
				if ((Person != Actor) && (Person.CurrentInteraction is ICountsAsDoingHomeworkForDnP))
				{
					EventTracker.SendEvent(EventTypeId.kDidHomework, Actor, Person);
				}
			}
		}

		/// <summary>
		/// Homework on a surface requires the Sim to be sitting; homework on the floor allows any
		/// posture.
		/// </summary>
		bool DoHomeworkWhileSittingCheck(Sim sim)
		{
			if ((Parent != null) && !(sim.Posture is SittingPosture))
			{
				return false;
			}
			return true;
		}
		#endregion
		#region HomeworkMethods
		public void ResetPercentComplete()
		{
			PercentComplete = 0;
		}
		#endregion
		#region CanAddToInventory Callback Function
		/// <summary>
		/// Only the owning Sim's inventory accepts this item; other Sims' inventories and non-Sim
		/// inventories are refused.
		/// </summary>
		public bool CanAddToInventory(Inventory inventory)
		{
			Sim simInventory = inventory.Owner as Sim;
			if (simInventory != null && IsSimsHomework(simInventory))
			{
				return true;
			}
			return false;
		}
		#endregion
		/// <summary>
		/// Homework is never offered as a gift.
		/// </summary>
		public bool CanBeGivenAsGift(Sim giver)
		{
			return false;
		}
		#region Interactions
		#region GetHomework
		/// <summary>
		/// Entry interaction that puts the homework in front of the Sim and then hands over to
		/// DoHomework as a continuation. The registered singletons have no IntDef; AddInteractions
		/// produces per-target copies whose IntDef is DoHomework.Singleton, and Run uses that field
		/// to decide how the follow-up is created.
		/// </summary>
		public class GetHomework : Interaction<Sim, Homework>
		{
			public static readonly InteractionDefinition SingletonDoHomework = new DefinitionDoHomework();
			public static readonly InteractionDefinition SingletonDoSomeonesHomework = new DefinitionDoSomeonesHomework();
			const string sLocalizationKey = "Gameplay/Objects/Miscellaneous/Homework/GetHomework";
			static string LocalizeString(string name, params object[] parameters)
			{
				return Localization.LocalizeString(GetHomework.sLocalizationKey + ":" + name, parameters);
			}
			#region Helper Definition Classes
			abstract class Definition : InteractionDefinition<Sim, Homework, GetHomework>
			{
				public InteractionDefinition IntDef;
				protected Definition()
				{ }
			}
			#region DoHomeworkDefinition
			sealed class DefinitionDoHomework : Definition
			{
				public DefinitionDoHomework()
				{ }
				public DefinitionDoHomework(InteractionDefinition intDef)
				{
					this.IntDef = intDef;
				}

				/// <summary>
				/// Offers the entry only when the owner may do the homework, wrapping DoHomework as
				/// the follow-up.
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Homework target, List<InteractionObjectPair> results)
				{
					if (DoHomework.DoHomeworkGeneralTest(actor, target, false)) {
						DefinitionDoHomework defin = new DefinitionDoHomework(DoHomework.Singleton);
						InteractionObjectPair each = new InteractionObjectPair(defin, iop.Target);
						results.Add(each);
					}
				}
				protected override string GetInteractionName(Sim a, Homework target, InteractionObjectPair interaction)
				{
					return Localization.LocalizeString(a.IsFemale, "Gameplay/Objects/Miscellaneous/Homework/DoHomework:InteractionName");
				}
				protected override bool Test(Sim a, Homework target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return (target.BaseTest(a) && DoHomework.DoHomeworkGeneralTest(a, target, isAutonomous));
				}
			}
			#endregion
			#region DoSomeonesHomeworkDefinition
			[DoesntRequireTuning]
			sealed class DefinitionDoSomeonesHomework : Definition
			{
				public DefinitionDoSomeonesHomework()
				{ }
				public DefinitionDoSomeonesHomework(InteractionDefinition intDef)
				{
					this.IntDef = intDef;
				}
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Homework target, List<InteractionObjectPair> results)
				{
					if (DoHomework.DoSomeonesHomeworkGeneralTest(actor, target)) {
						DefinitionDoSomeonesHomework defin = new DefinitionDoSomeonesHomework(DoHomework.Singleton);
						InteractionObjectPair each = new InteractionObjectPair(defin, iop.Target);
						results.Add(each);
					}
				}

				protected override string GetInteractionName(Sim a, Homework target, InteractionObjectPair interaction)
				{
					return Localization.LocalizeString(a.IsFemale, "Gameplay/Objects/Miscellaneous/Homework/DoSomeonesHomework:InteractionName"
						, target.OwningSimDescription);
				}
				protected override bool Test(Sim a, Homework target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Doing someone else's homework is player-directed only.
					if (isAutonomous == true) {
						return false;
					}
					return (target.BaseTest(a) && DoHomework.DoSomeonesHomeworkGeneralTest(a, target));
				}
			}
			#endregion
			#endregion
			/// <summary>
			/// Without IntDef, the DoHomework instance keeps this interaction's priority and
			/// autonomy; with IntDef, it inherits the Sim's priority and is not autonomous.
			/// Homework on a surface adds a sitting precondition at that surface. If the
			/// continuation cannot be pushed, the homework fades out and AddToInventory stores it
			/// when the fade ends.
			/// </summary>
			protected override bool Run()
			{
				if (Target.GetAndPlaceHomework(this, null))
				{
					InteractionInstance doHomeworkInstance;
					InteractionDefinition intDef;
					if ((InteractionDefinition as Definition).IntDef == null)
					{
						doHomeworkInstance = DoHomework.Singleton.CreateInstance(Target, Actor, mPriority, Autonomous, true);
					}
					else
					{
						intDef = (InteractionDefinition as Definition).IntDef;
						doHomeworkInstance = intDef.CreateInstance(Target, Actor, Actor.InheritedPriority(), false, true);
					}
					if (Target.Parent != null)
					{
						ChildUtils.SetPosturePrecondition(doHomeworkInstance,
							CommodityKind.Sitting,
							//all the surface subclasses will route the sim into either CommodityKind.InFrontOfSurfaceForTarget
							// or CommodityKind.ChairScootedIntoSurface, so, this MultipleChoice will work.
							//See IHasSurface.
							new CommodityKind[] { CommodityKind.InFrontOfSurfaceForTarget, CommodityKind.ChairScootedIntoSurface });
					}
					if (Actor.InteractionQueue.PushAsContinuation(doHomeworkInstance, false == true) == true)
					{
						StandardExit(false, false);
						return true;
					}
					else
					{
						Target.FadeOut(false, GameObject.kGlobalObjectFadeTime, this.AddToInventory);
						StandardExit(true);
						return false;
					}
				}
				else
				{
					// Placement failed, so whatever the Sim carries goes back to inventory.
					CarrySystem.PutInSimInventory(Actor);
					return false;
				}
			}
			protected override bool RunFromInventory() {
				return this.Run();
			}
			/// <summary>
			/// Fade callback: stores the homework and restores full opacity.
			/// </summary>
			private void AddToInventory()
			{
				Actor.Inventory.TryToAdd(Target);
				Target.SetOpacity(1f, 0f);
			}
		}
		#endregion
		#region DoHomework
		/// <summary>
		/// Working loop for a single Sim, used both for one's own homework and for someone else's.
		/// Each tick adds progress from GetCompletionRate until the homework is complete or the Sim
		/// stops. A teen witch may instead finish it by magic once progress passes kDonePercentage.
		/// </summary>
		sealed class DoHomework : Interaction<Sim, Homework>, IGroupTalk, ICountsAsDoingHomeworkForDnP
		{
			private ISurface mHomeworkSurface;
			private Slot mHomeworkSlot;
			private Vector3 mPosition = Vector3.Invalid; // invalid = idle animation in place
			/// <summary>
			/// Keeps the magic roll to at most once per run; Run resets it at the start.
			/// </summary>
			bool mMagicCompletionChecked = false;
			/// <summary>
			/// Progress threshold for magic. With default tuning, the roll happens once, on the
			/// first tick at or above 50 percent, and succeeds 20 percent of the time.
			/// </summary>
			[TunableComment("The percentage of homework that must be done before testing the magically complete chance. Range 0 - 100.0f")]
			[Tunable]
			static float kDonePercentage = 50f;
			[Tunable]
			[TunableComment("The chance that a teen witch sim will magically complete their homework.")]
			static float kMagicallyCompleteChance = 0.2f;
			[Tunable]
			[TunableComment("The chance that a teen witch sim that has magically completed their homework will become singed.")]
			static float kMagicallyCompleteSingedChance = 0.2f;
			public static readonly InteractionDefinition Singleton = new Definition();
			sealed class Definition : InteractionDefinition<Sim, Homework, DoHomework>
			{
				/// <summary>
				/// Owners see the plain name; others see the version that names the owner.
				/// </summary>
				protected override string GetInteractionName(Sim a, Homework target, InteractionObjectPair interaction)
				{
					if (a.SimDescription.SimDescriptionId == target.OwningSimDescription.SimDescriptionId)
					{
						return Localization.LocalizeString(a.IsFemale, "Gameplay/Objects/Miscellaneous/Homework/DoHomework:InteractionName");
					}
					else
					{
						return Localization.LocalizeString(a.IsFemale, "Gameplay/Objects/Miscellaneous/Homework/DoSomeonesHomework:InteractionName"
							, target.OwningSimDescription);
					}
				}
				protected override bool Test(Sim a, Homework target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.IsSimsHomework(a))
					{
						return DoHomeworkGeneralTest(a, target, isAutonomous);
					}
					else
					{
						return DoSomeonesHomeworkGeneralTest(a, target);
					}
				}
			}
			/// <summary>
			/// Autonomy score of 1, raised by NightOwlFunModifier for a night owl past bedtime.
			/// </summary>
			[ScoringFunction]
			public static float DoHomeworkScoringFunction(Sim actor, InteractionObjectPair interactionObjectPair)
			{
				float score = 1f;
				if (actor.TraitManager.HasElement(TraitNames.NightOwlTrait)
					&& actor.BuffManager.HasElement(BuffNames.PastBedTime))
				{
					score += TraitTuning.NightOwlFunModifier;
				}
				return score;
			}
			/// <summary>
			/// Requires sitting for surface homework, remembers the homework's position for floor
			/// re-placement, and wires the animation events. On a surface, events 100 and 101 keep
			/// the homework in its slot and switch its geometry state; on the floor, event 101
			/// unparents it and places it back near the remembered spot.
			/// </summary>
			protected override bool Run()
			{
				if (!Target.DoHomeworkWhileSittingCheck(Actor))
				{
					return false;
				}
				StandardEntry(false);
				mPosition = Target.Position;

				Target.DoHomeworkSMCSetup(this, false, false, false);
				mMagicCompletionChecked = false;

				// Anyone other than the owner doing it marks the homework as cheated.
				if (!Target.IsSimsHomework(Actor))
				{
					Target.Cheated = true;
				}
				mHomeworkSurface = (Target.Parent as ISurface);

				if (mHomeworkSurface != null)
				{
					SurfaceSlot slotInfo = mHomeworkSurface.Surface.GetSurfaceSlotFromContainedObject(Target);
					mHomeworkSlot = slotInfo.ContainmentSlot;
					mCurrentStateMachine.AddSynchronousOneShotScriptEventHandler(100u, (SacsEventHandler) EventCallbackParentToSurface);
					mCurrentStateMachine.AddSynchronousOneShotScriptEventHandler( 101u, (SacsEventHandler) EventCallbackParentToSurface);
				}
				else
				{
					mCurrentStateMachine.AddSynchronousOneShotScriptEventHandler( 101u, (SacsEventHandler) EventCallbackParentToFloor);
				}

				BeginCommodityUpdates();

				if (Actor.TraitManager.HasElement(TraitNames.NightOwlTrait)
					&& Actor.BuffManager.HasElement(BuffNames.PastBedTime))
				{
					AlterMotiveMultiplier(CommodityKind.Fun, TraitTuning.NightOwlFunModifier);
				}
				if (Actor.HasTrait(TraitNames.Workaholic))
				{
					AddMotiveDelta(CommodityKind.Fun, TraitTuning.WorkaholicTraitHomeworkFunPerHour);
				}

				Actor.SkillManager.StartGainAndAddSkillIfNeeded(SkillNames.Homework, kHomeworkSkillPPM);
				Actor.LookAtManager.DisableLookAts();
				AnimateSim("DoHomeworkLoop");
				Actor.RegisterGroupTalk();
				ProgressMeter.ShowProgressMeter(Actor, 0f, ProgressMeter.GlowType.Weak);
				// DoLoop's result is both passed to EndCommodityUpdates and returned from Run.
				bool exitReason = DoLoop(ExitReason.Default, new InsideLoopFunction(LoopDel), null);
				ProgressMeter.HideProgressMeter(Actor, exitReason);
				Actor.LookAtManager.EnableLookAts();
				Actor.UnregisterGroupTalk();
				Actor.SkillManager.StopSkillGain(SkillNames.Homework);
				EndCommodityUpdates(exitReason);

				// Tells the exit animation whether the homework ends up in inventory, matching the
				// owner-only TryToAdd below.
				if (Target.IsSimsHomework(Actor))
				{
					SetParameter("inInventory", true);
				}
				else
				{
					SetParameter("inInventory", false);
				}

				// A magic success returned from LoopDel before any progress update. The singe roll
				// runs first, then a tiny update lets the flag set 100 and send the finished
				// event.
				if (Target.MagicallyComplete)
				{
					AnimateSim("MagicExit");
					if (RandomUtil.RandomChance01(kMagicallyCompleteSingedChance))
					{
						Actor.BuffManager.AddElement(BuffNames.Singed, Origin.FromFire);
					}
					Target.UpdateProgress(Actor, 1.0f, 0.01f);
				}
				else
				{
					AnimateSim("Exit");
				}
				StandardExit();
				if (Target.IsSimsHomework(Actor))
				{
					Actor.Inventory.TryToAdd(Target);
					Target.UnParent();
				}
				return exitReason;
			}
			protected override bool RunFromInventory()
			{
				return Run();
			}
			/// <summary>
			/// CommonCleanup runs before the base cleanup, whatever path Run took.
			/// </summary>
			public override void Cleanup()
			{
				Target.CommonCleanup(Actor, Target);
				base.Cleanup();
			}

			/// <summary>
			/// If the Sim cannot get into position, an owner puts the homework away through a
			/// PutInInventory continuation.
			/// </summary>
			public override void PostureTransitionFailed(bool transitionExitResult)
			{
				if (Target.IsSimsHomework(Actor))
				{
					InteractionInstance puthomework = PutInInventory.Singleton.CreateInstance(Target, Actor, GetPriority(), false, CancellableByPlayer);
					Actor.InteractionQueue.PushAsContinuation(puthomework, true);
				}
			}
			/// <summary>
			/// Allows only the owner's own unfinished homework; autonomous runs are also refused
			/// when the stress interaction test is true.
			/// </summary>
			public static bool DoHomeworkGeneralTest(Sim a, Homework target, bool isAutonomous)
			{
				if (isAutonomous && a.Motives.StressInteractionTest() == true)
				{
					return false;
				}
				return target.IsSimsHomework(a) && !target.IsComplete();
			}
			/// <summary>
			/// Allows anyone of the owner's age except the owner, while the homework is unfinished.
			/// </summary>
			public static bool DoSomeonesHomeworkGeneralTest(Sim a, Homework target)
			{
				return (a.SimDescription.SimDescriptionId != target.OwningSimDescription.SimDescriptionId
					&& a.SimDescription.Age == target.OwningSimDescription.Age
					&& !target.IsComplete());
			}
			/// <summary>
			/// One tick runs group talk, the shared-homework credit and a kDidHomework event, then
			/// either the magic roll or a progress update. Returning right after a magic success
			/// skips UpdateProgress on that tick.
			/// </summary>
			void LoopDel(StateMachineClient smc, LoopData loopData)
			{
				Actor.TryGroupTalk();
				Target.GiveCreditForDoingHomeworkTogether(Actor);
				EventTracker.SendEvent(new HomeworkEvent(EventTypeId.kDidHomework, Actor, null, Target));
				float completionRate = Target.GetCompletionRate(Actor, false, false);
				bool canMagicallyComplete = Actor.SimDescription.Teen &&
					Actor.OccultManager != null &&
					Actor.OccultManager.HasOccultType(Sims3.UI.Hud.OccultTypes.Witch);
				if (Target.PercentComplete >= kDonePercentage &&
					canMagicallyComplete &&
					mMagicCompletionChecked == false)
				{
					mMagicCompletionChecked = true;
					if (RandomUtil.RandomChance01(kMagicallyCompleteChance))
					{
						Target.MagicallyComplete = true;
						Actor.AddExitReason(ExitReason.Finished);
						return;
					}
				}
				Target.UpdateProgress(Actor, completionRate, loopData.mDeltaTime);
				// On completion the owner earns the homework absolving action and anyone else gets
				// the SellOut buff; either way the loop is told to finish.
				if (Target.IsComplete() == true)
				{
					if (Actor.HasTrait(TraitNames.Perfectionist))
					{
						Actor.PlayReaction(ReactionTypes.Mwah, ReactionSpeed.AfterInteraction);
					}
					if (Target.IsSimsHomework(Actor))
					{
						Punishment.ApplyAbsolvingActionToSim(Actor, Punishment.AbsolvingActionType.DoingHomework);
					}
					else
					{
						Actor.BuffManager.AddElement(BuffNames.SellOut, Origin.FromDoingSomeonesHomework);
					}
					Actor.AddExitReason(ExitReason.Finished);
				}
			}
			/// <summary>
			/// Keeps the homework in its surface slot at both events; event 100 opens it and event
			/// 101 sets the default geometry.
			/// </summary>
			void EventCallbackParentToSurface(StateMachineClient sender, IEvent evt)
			{
				Target.ParentToSlot(mHomeworkSurface, mHomeworkSlot);
				if (evt.EventId == 100)
				{
					Target.SetGeometryState("geoState_open");
				}
				if (evt.EventId == 101)
				{
					Target.SetGeometryState("default");
				}
			}
			/// <summary>
			/// Puts the homework back on the floor near where it started, falling back to the exact
			/// stored position.
			/// </summary>
			void EventCallbackParentToFloor(StateMachineClient sender, IEvent evt)
			{
				Target.UnParent();
				if (!GlobalFunctions.PlaceAtGoodLocation(Target, new FindGoodLocationParams(mPosition), false))
				{
					Target.SetPosition(mPosition);
				}
			}
		}
		#endregion
		#region CopyHomework
		/// <summary>
		/// Lets a Sim copy a classmate's further-along homework into their own. The target is set
		/// on the floor, the Sim's own homework leaves inventory at animation event 101, and each
		/// tick adds progress to the Sim's own homework. While this runs, the target's owner can
		/// react through the copying broadcaster.
		/// </summary>
		sealed class CopyHomework : Interaction<Sim, Homework>, ICountsAsDoingHomeworkForDnP
		{
			// The actor's own homework, which receives the copied progress.
			private Homework mMyHomework;
			public static readonly InteractionDefinition Singleton = new Definition();
			sealed class Definition : InteractionDefinition<Sim, Homework, CopyHomework>
			{
				protected override string GetInteractionName(Sim a, Homework target, InteractionObjectPair interaction)
				{
					return Localization.LocalizeString(a.IsFemale, "Gameplay/Objects/Miscellaneous/Homework/CopyHomework:InteractionName", new object[] { target.OwningSimDescription });
				}
				/// <summary>
				/// Offered only when the target is free, the actor has linked homework that is
				/// behind the target, and both are the same grade.
				/// </summary>
				protected override bool Test(Sim a, Homework target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (target.InUse || a.School == null || a.School.OwnersHomework == null || a.School.OwnersHomework.PercentComplete >= target.PercentComplete
						|| !(target.AreHomeworksSameGrade(a.School.OwnersHomework)))
					{
						return false;
					}
					return true;
				}
			}
			protected override bool Run()
			{
				// The actor's own homework comes from the school link.
				mMyHomework = Actor.School.OwnersHomework;
				if (mMyHomework == null)
				{
					return false;
				}
				//Since we know the homework is not null, and the pie menu option won't appear unless the progress on my homework < the others,
				//I'm going to skip most of the checks normally associated with an object existing in the world.
				if (!Actor.Inventory.Contains(mMyHomework))
				{
					// Own homework lying in the world is first picked up and stored, so that the
					// event 101 handler can take it out of inventory.
					if (!CarrySystem.PickUp(Actor, mMyHomework))
					{
						return false;
					}
					if (!CarrySystem.PutInSimInventory(Actor))
					{
						return false;
					}
				}
				if (!CarrySystem.PickUp(Actor, Target))
				{
					return false;
				}
				// The target goes on the floor to match the floor surface height set below; teens
				// route to slot 3 and others to slot 2.
				CarrySystem.PutDownOnFloor(Actor);
				if (Actor.SimDescription.Age == CASAgeGenderFlags.Teen)
				{
					if (!Actor.RouteToSlot(Target, Slot.RoutingSlot_3))
					{
						return false;
					}
				}
				else
				{
					if (!Actor.RouteToSlot(Target, Slot.RoutingSlot_2))
					{
						return false;
					}
				}
				StandardEntry();

				// homework1 is the copied target and homework2 the actor's own, whereas the solo
				// setup puts the same object in both roles.
				EnterStateMachine("HomeworkSolo", "Enter", "x");
				SetActor("homework1", Target);
				SetActor("homework2", mMyHomework);
				SetParameter("inInventory", true);
				SetParameter("isBeingHelped", false);
				SetParameter("surfaceHeight", SurfaceHeight.Floor);
				SetParameter("startFromInventory", true);

				mMyHomework.Cheated = true;
				BeginCommodityUpdates();
				Actor.SkillManager.StartGainAndAddSkillIfNeeded(SkillNames.Homework, kHomeworkSkillPPM);
				if (Actor.HasTrait(TraitNames.Workaholic))
				{
					AddMotiveDelta(CommodityKind.Fun, TraitTuning.WorkaholicTraitHomeworkFunPerHour);
				}
				// The broadcaster is created before CopyingSim is set, and the reaction checks
				// CopyingSim, so the owner reacts only once both are in place.
				Target.CopyingBroadcasterCreate(Target);
				Target.CopyingSim = Actor;
				Actor.LookAtManager.DisableLookAts();
				AddOneShotScriptEventHandler(101u, (SacsEventHandler) RemoveHomeworkFromInventory);
				AnimateSim("CopyHomeworkLoop");
				ProgressMeter.ShowProgressMeter(Actor, 0f, ProgressMeter.GlowType.Weak);
				bool exitReason = DoLoop(ExitReason.Default, new InsideLoopFunction(LoopDel), null);
				ProgressMeter.HideProgressMeter(Actor, exitReason);
				Actor.LookAtManager.EnableLookAts();
				// Teardown mirrors setup; once CopyingSim is cleared, CopyHomeworkReaction's test
				// fails.
				Target.CopyingBroadcasterDestroy();
				Target.CopyingSim = null;
				Actor.SkillManager.StopSkillGain(SkillNames.Homework);
				EndCommodityUpdates(exitReason);
				AnimateSim("Exit");
				// The actor's own homework leaves the world, goes back into inventory, and the
				// actor leaves its use list.
				mMyHomework.RemoveFromWorld();
				mMyHomework.UnParent();
				Actor.Inventory.TryToAdd(mMyHomework);
				mMyHomework.RemoveFromUseList(Actor);
				// Only a successful copy gives FightThePower and the cheating topic.
				if (exitReason)
				{
					Actor.BuffManager.AddElement(BuffNames.FightThePower, Origin.FromCopyingHomework);
					ActiveTopic.AddToSim(Actor, "Child Cheated on X");
				}
				StandardExit();
				return exitReason;
			}
			/// <summary>
			/// Cleans up the actor's own homework, not the target.
			/// </summary>
			public override void Cleanup()
			{
				Target.CommonCleanup(Actor, mMyHomework);
				base.Cleanup();
			}
			/// <summary>
			/// Each tick sends kCopiedHomework and adds progress to the actor's own homework;
			/// finishing it ends the loop.
			/// </summary>
			void LoopDel(StateMachineClient smc, LoopData loopData)
			{
				EventTracker.SendEvent(new HomeworkEvent(EventTypeId.kCopiedHomework, Actor, null, Target));
				// Progress goes to the actor's own homework using the copied homework's copy rates,
				// with the owner's teen multiplier applied.
				float completionRate = Target.GetCompletionRate(Actor, true, false);
				mMyHomework.UpdateProgress(Actor, completionRate, loopData.mDeltaTime);
				if (mMyHomework.IsComplete() == true)
				{
					if (Actor.HasTrait(TraitNames.Perfectionist))
					{
						Actor.PlayReaction(ReactionTypes.Mwah, ReactionSpeed.AfterInteraction);
					}
					Actor.AddExitReason(ExitReason.Finished);
				}
			}
			/// <summary>
			/// At event 101 the actor's own homework leaves inventory and the actor starts using
			/// it, so CommonCleanup can return it later.
			/// </summary>
			void RemoveHomeworkFromInventory(StateMachineClient sender, IEvent evt)
			{
				Actor.Inventory.TryToRemove(mMyHomework);
				mMyHomework.AddToUseList(Actor);
			}
		}
		#endregion
		#region CopyHomeworkReaction
		/// <summary>
		/// Queued on the owner by CopyingReactionCallback. Teens insult the copier and others shoo
		/// them, and then the owner queues PickUpHomework to take the homework back.
		/// </summary>
		sealed class CopyHomeworkReaction : Interaction<Sim, Homework>
		{
			public static readonly InteractionDefinition Singleton = new Definition();
			sealed class Definition : InteractionDefinition<Sim, Homework, CopyHomeworkReaction>
			{
				protected override string GetInteractionName(Sim a, Homework target, InteractionObjectPair interaction)
				{
					return Localization.LocalizeString(a.IsFemale, "Gameplay/Objects/Miscellaneous/Homework:CopyHomeworkReaction");
				}
				protected override bool Test(Sim a, Homework target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Valid only while copying is still in progress.
					return (target.IsSimsHomework(a) && target.CopyingSim != null);
				}
			}
			protected override bool Run()
			{
				string socialInteraction = Actor.SimDescription.Teen ? "Teen Insult" : "Shoo";
				Sim.ForceSocial(Actor, Target.CopyingSim, socialInteraction, InteractionPriorityLevel.High, true);
				InteractionInstance action = PickUpHomework.Singleton.CreateInstance(Target, Actor, new InteractionPriority(InteractionPriorityLevel.High), false, true);
				Actor.InteractionQueue.Add(action);
				return true;
			}
		}
		#endregion
		#region GetHomeworkForDoWith
		//I associated this with DoHomeworkWith because:
		//1. the Pie Menu option just says "Do Homework" (for either DoHomework or GetHomeworkForDoWith)
		//2. I made the GetHomework ... basically get the Homework onto the table, then go and call the DoHomework interaction
		//							 (as opposed to calling it directly) so I can basically reuse the code.
		public class GetHomeworkForDoWith : Interaction<Sim, Homework>
		{
			/// <summary>
			/// Registered entry; the usable copies come from AddInteractions, with DoHomeworkWith
			/// as IntDef and the candidate partners attached.
			/// </summary>
			public static readonly InteractionDefinition SingletonDoHomeworkWith = new DefinitionDoHomeworkWith();
			#region Helper Classes
			#region Definition Classes
			/// <summary>
			/// The definitions also carry the follow-up interaction, the partner list and, when
			/// another Sim queued this run, the Sim to route near.
			/// </summary>
			abstract class Definition : InteractionDefinition<Sim, Homework, GetHomeworkForDoWith>
			{
				public InteractionDefinition IntDef;
				public List<Sim> SimsToWorkWith;
				public Sim SimToRouteNear;
			}
			#region DoHomeworkWithDefinition
			sealed class DefinitionDoHomeworkWith : Definition
			{
				public DefinitionDoHomeworkWith()
				{ }
				public DefinitionDoHomeworkWith(InteractionDefinition intDef, List<Sim> simsToWorkWith, Sim simToRouteNear)
				{
					this.IntDef = intDef;
					this.SimsToWorkWith = simsToWorkWith;
					this.SimToRouteNear = simToRouteNear;
				}

				/// <summary>
				/// Offered to the owner when BaseTest passes and at least one partner exists;
				/// SimToRouteNear stays null, so the name is the multiple-partner version.
				/// </summary>
				protected override void AddInteractions(InteractionObjectPair iop, Sim actor, Homework target, List<InteractionObjectPair> results)
				{
					if (!target.BaseTest(actor) || actor.SimDescription.SimDescriptionId != target.OwningSimDescription.SimDescriptionId)
					{
						return;
					}
					List<Sim> simsToWorkWith = Homework.GetSimsToDoHomeworkWith(actor);
					if (simsToWorkWith.Count > 0)
					{
						DefinitionDoHomeworkWith defin = new DefinitionDoHomeworkWith(DoHomeworkWith.Singleton, simsToWorkWith, null);
						InteractionObjectPair each = new InteractionObjectPair(defin, iop.Target);
						results.Add(each);
					}
				}
				protected override string GetInteractionName(Sim a, Homework target, InteractionObjectPair interaction)
				{
					DefinitionDoHomeworkWith defin = interaction.InteractionDefinition as DefinitionDoHomeworkWith;
					if (defin.SimToRouteNear != null)
					{
						return Localization.LocalizeString(a.IsFemale, "Gameplay/Objects/Miscellaneous/Homework/DoHomeworkWith:InteractionName"
							, defin.SimToRouteNear);
					}
					else
					{
						return Localization.LocalizeString(a.IsFemale, "Gameplay/Objects/Miscellaneous/Homework/DoHomeworkWithMultiple:InteractionName");
					}
				}
				/// <summary>
				/// The test uses FindSimToDoHomeworkWith, which skips the home-lot greeting rule
				/// that the picker list applies.
				/// </summary>
				protected override bool Test(Sim a, Homework target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return DoHomework.DoHomeworkGeneralTest(a, target, isAutonomous) && (target.FindSimToDoHomeworkWith(a) != null);
				}
				/// <summary>
				/// Exactly one partner can be picked.
				/// </summary>
				public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
				{
					NumSelectableRows = 1;
					List<Sim> simsToWorkWith = Homework.GetSimsToDoHomeworkWith(parameters.Actor as Sim);
					this.PopulateSimPicker(ref parameters, out listObjs, out headers, simsToWorkWith, false);
				}
			}
			#endregion
			#endregion
			#endregion
			#region GetHomeworkForDoWith variables and overloaded functions
			/// <summary>
			/// Autonomous runs show the plain Do Homework name.
			/// </summary>
			public override string GetInteractionName()
			{
				if (Autonomous == true)
				{
					return Localization.LocalizeString(Actor.IsFemale, "Gameplay/Objects/Miscellaneous/Homework/DoHomework:InteractionName");
				}
				else
				{
					return base.GetInteractionName();
				}
			}
			#endregion
			/// <summary>
			/// An autonomous run first picks the nearest partner. The homework is placed near
			/// SimToRouteNear, or near the actor when none is set. A player-picked partner is then
			/// sent their own GetHomeworkForDoWith on their own homework with SimToRouteNear set to
			/// this actor; because theirs has SimToRouteNear set, it places near the actor and
			/// sends nothing back.
			/// </summary>
			protected override bool Run()
			{
				DefinitionDoHomeworkWith definitionAsHomework = InteractionDefinition as DefinitionDoHomeworkWith;
				if (definitionAsHomework == null)
				{
					return false;
				}
				if (Autonomous == true)
				{
					definitionAsHomework.SimToRouteNear = Target.FindSimToDoHomeworkWith(Actor);
					if (definitionAsHomework.SimToRouteNear == null)
					{
						return false;
					}
				}
				if (Target.GetAndPlaceHomework(this, definitionAsHomework.SimToRouteNear))
				{
					if (definitionAsHomework.SimToRouteNear == null)
					{
						Sim bliss = GetSelectedObject() as Sim;
						if (bliss != null)
						{
							// When the picked Sim's school has no linked homework, nothing is
							// queued for them.
							Homework homeworkOnOtherSim = bliss.School.OwnersHomework;
							if (homeworkOnOtherSim != null)
							{
								DefinitionDoHomeworkWith definition = new DefinitionDoHomeworkWith(DoHomeworkWith.Singleton, null, Actor);
								InteractionInstance doHwForDoWithOnOtherSim = definition.CreateInstance(homeworkOnOtherSim, bliss
									, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
								bliss.InteractionQueue.AddNext(doHwForDoWithOnOtherSim);
							}
						}
					}
					InteractionInstance doHomeworkInstance;
					InteractionDefinition intDef;
					// Autonomous runs create DoHomeworkWith directly and stay autonomous; player
					// runs use IntDef at the Sim's inherited priority. A failed push is handled as
					// in GetHomework.
					if (Autonomous == true)
					{
						doHomeworkInstance = DoHomeworkWith.Singleton.CreateInstance(Target, Actor, mPriority, true, true);
					}
					else
					{
						intDef = (InteractionDefinition as Definition).IntDef;
						doHomeworkInstance = intDef.CreateInstance(Target, Actor, Actor.InheritedPriority(), false, true);
					}
					if (Actor.InteractionQueue.PushAsContinuation(doHomeworkInstance, false == true) == true)
					{
						StandardExit(false, false);
						return true;
					}
					else
					{
						Target.FadeOut(false, GameObject.kGlobalObjectFadeTime, this.AddToInventory);
						StandardExit(true);
						return false;
					}
				}
				else
				{
					CarrySystem.PutInSimInventory(Actor);
					return false;
				}
			}
			protected override bool RunFromInventory() {
				return this.Run();
			}
			private void AddToInventory()
			{
				Actor.Inventory.TryToAdd(Target);
				Target.SetOpacity(1f, 0f);
			}
		}
		#endregion
		#region DoHomeworkWith
		/// <summary>
		/// Working loop for doing homework beside a partner. It works like DoHomework on one's own
		/// homework, but without magic completion, floor events, the cheated flag or completion
		/// rewards, and the homework always returns to the actor's inventory on exit.
		/// </summary>
		sealed class DoHomeworkWith : Interaction<Sim, Homework>, IGroupTalk, ICountsAsDoingHomeworkForDnP
		{
			public static readonly InteractionDefinition Singleton = new Definition();
			sealed class Definition : InteractionDefinition<Sim, Homework, DoHomeworkWith>
			{
				protected override bool Test(Sim a, Homework target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return DoHomework.DoHomeworkGeneralTest(a, target, isAutonomous);
				}
			}
			public override string GetInteractionName()
			{
				return Localization.LocalizeString(Actor.IsFemale, "Gameplay/Objects/Miscellaneous/Homework/DoHomework:InteractionName");
			}
			ISurface mHomeworkSurface;
			Slot mHomeworkSlot;
			protected override bool Run()
			{
				if (!Target.DoHomeworkWhileSittingCheck(Actor))
				{
					return false;
				}
				StandardEntry(false);
				Target.DoHomeworkSMCSetup(this, false, false, false);

				mHomeworkSurface = (Target.Parent as ISurface);

				if (mHomeworkSurface != null)
				{
					SurfaceSlot slotInfo = mHomeworkSurface.Surface.GetSurfaceSlotFromContainedObject(Target);
					mHomeworkSlot = slotInfo.ContainmentSlot;
					mCurrentStateMachine.AddOneShotScriptEventHandler(100u, new SacsEventHandler(this.EventCallbackParentToSurface));
					mCurrentStateMachine.AddOneShotScriptEventHandler(101u, new SacsEventHandler(this.EventCallbackParentToSurface));
				}
				BeginCommodityUpdates();
				if (Actor.TraitManager.HasElement(TraitNames.NightOwlTrait)
					&& Actor.BuffManager.HasElement(BuffNames.PastBedTime))
				{
					AlterMotiveMultiplier(CommodityKind.Fun, TraitTuning.NightOwlFunModifier);
				}
				Actor.SkillManager.StartGainAndAddSkillIfNeeded(SkillNames.Homework, kHomeworkSkillPPM);
				if (Actor.HasTrait(TraitNames.Workaholic))
				{
					AddMotiveDelta(CommodityKind.Fun, TraitTuning.WorkaholicTraitHomeworkFunPerHour);
				}
				Actor.LookAtManager.DisableLookAts();
				AnimateSim("DoHomeworkLoop");
				Actor.RegisterGroupTalk();
				ProgressMeter.ShowProgressMeter(Actor, 0f, ProgressMeter.GlowType.Weak);
				bool exitReason = DoLoop(ExitReason.Default, new InsideLoopFunction(LoopDel), null);
				ProgressMeter.HideProgressMeter(Actor, exitReason);
				Actor.LookAtManager.EnableLookAts();
				Actor.UnregisterGroupTalk();
				Actor.SkillManager.StopSkillGain(SkillNames.Homework);
				EndCommodityUpdates(exitReason);
				SetParameter("inInventory", true);
				AnimateSim("Exit");
				Actor.Inventory.TryToAdd(Target);
				Target.UnParent();
				StandardExit();
				return exitReason;
			}
			protected override bool RunFromInventory()
			{
				return Run();
			}
			public override void Cleanup()
			{
				Target.CommonCleanup(Actor, Target);
				base.Cleanup();
			}
			public override void PostureTransitionFailed(bool transitionExitResult)
			{
				if (Target.IsSimsHomework(Actor))
				{
					InteractionInstance puthomework = PutInInventory.Singleton.CreateInstance(Target, Actor, GetPriority(), false, CancellableByPlayer);
					Actor.InteractionQueue.PushAsContinuation(puthomework, true);
				}
			}
			/// <summary>
			/// Same tick as DoHomework but without the HomeworkEvent, the magic roll, or any reward
			/// beyond the Perfectionist reaction.
			/// </summary>
			void LoopDel(StateMachineClient smc, LoopData loopData)
			{
				Actor.TryGroupTalk();
				Target.GiveCreditForDoingHomeworkTogether(Actor);
				float completionRate = Target.GetCompletionRate(Actor, false, false);
				Target.UpdateProgress(Actor, completionRate, loopData.mDeltaTime);
				if (Target.IsComplete() == true)
				{
					if (Actor.HasTrait(TraitNames.Perfectionist))
					{
						Actor.PlayReaction(ReactionTypes.Mwah, ReactionSpeed.AfterInteraction);
					}
					Actor.AddExitReason(ExitReason.Finished);
				}
			}
			void EventCallbackParentToSurface(StateMachineClient sender, IEvent evt)
			{
				Target.ParentToSlot(mHomeworkSurface, mHomeworkSlot);
				if (evt.EventId == 100)
				{
					Target.SetGeometryState("geoState_open");
				}
				if (evt.EventId == 101)
				{
					Target.SetGeometryState("default");
				}
			}
		}
		#endregion
		#region GetHelpWithHomework
		/// <summary>
		/// Student side of helping. The student brings the homework to a two-person jig, queues
		/// HelpWithHomework on the helper, and works in a loop whose rate rises while HelpingSim is
		/// set. The helper comes from the picker, or from SetHelper when nothing was picked.
		/// </summary>
		public sealed class GetHelpWithHomework : Interaction<Sim, Homework>
		{
			public static readonly InteractionDefinition Singleton = new Definition();
			sealed class Definition : InteractionDefinition<Sim, Homework, GetHelpWithHomework>
			{
				public List<Sim> ValidHelpers;

				public Definition() { }
				public Definition(List<Sim> validHelpers)
				{
					ValidHelpers = validHelpers;
				}
				protected override string GetInteractionName(Sim a, Homework target, InteractionObjectPair interaction)
				{
					return Localization.LocalizeString(a.IsFemale, "Gameplay/Objects/Miscellaneous/Homework/GetHelpFromMultiple:InteractionName");
				}
				protected override bool Test(Sim a, Homework target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Requires the Sim's own workable homework, a lot other than the world lot,
					// and at least one possible helper.
					if (target.BaseTest(a) && target.IsSimsHomework(a) && !a.LotCurrent.IsWorldLot)
					{
						List<Sim> simsToHelp = GetSimsToHelp(a);
						return (simsToHelp.Count > 0);
					}
					return false;
				}

				public override void PopulatePieMenuPicker(ref InteractionInstanceParameters parameters, out List<TabInfo> listObjs, out List<HeaderInfo> headers, out int NumSelectableRows)
				{
					NumSelectableRows = 1;
					List<Sim> simsToHelp = GetSimsToHelp(parameters.Actor as Sim);
					this.PopulateSimPicker(ref parameters, out listObjs, out headers, simsToHelp, false);
				}
			}
			public override void Cleanup()
			{
				Target.CommonCleanup(Actor, Target);
				//Homework Jigs are destroyed within the interaction (Since this should always have SynchronousRun == true, the interaction should always
				//wait until the jigs are gone until it allows the route to the jigs to finish.
				base.Cleanup();
			}

			Sim mHelper;
			/// <summary>
			/// Fallback helper used when no picker selection is present.
			/// </summary>
			public void SetHelper(Sim sim)
			{
				mHelper = sim;
			}

			protected override bool Run()
			{
				if (!Actor.Inventory.Contains(Target))
				{
					if (!CarrySystem.PickUp(Actor, Target))
					{
						return false;
					}
				}
				else
				{
					if (!CarrySystem.PickUpFromSimInventory(Actor, Target))
					{
						return false;
					}
				}
				Sim helper = GetSelectedObject() as Sim;
				if (helper == null)
				{
					helper = mHelper;
					if (helper == null)
					{
						CarrySystem.PutInSimInventory(Actor);
						return false;
					}
				}
				// The jig is placed along the helper's route to the student, and then the student
				// walks to side B. If either step fails, the jig is destroyed and the homework
				// stored.
				Target.HomeworkTwoPersonJig = GlobalFunctions.CreateObjectOutOfWorld("HelpWithHomeworkJig") as SocialJigTwoPerson;
				Route jigRoute = helper.CreateRoute();
				jigRoute.PlanToPoint(Actor.Position);
				if (!Target.HomeworkTwoPersonJig.PlaceJigAlongRoute(helper, Actor, jigRoute))
				{
					Target.HomeworkTwoPersonJig.Destroy();
					Target.HomeworkTwoPersonJig = null;
					CarrySystem.PutInSimInventory(Actor);
					return false;
				}
				jigRoute = Target.HomeworkTwoPersonJig.RouteToJigB(Actor);
				if (!Actor.DoRoute(jigRoute))
				{
					Target.HomeworkTwoPersonJig.Destroy();
					Target.HomeworkTwoPersonJig = null;
					CarrySystem.PutInSimInventory(Actor);
					return false;
				}

				// The homework is stored before animating; event 101 takes it out of inventory
				// again.
				CarrySystem.PutInSimInventory(Actor);

				StandardEntry();
				EnterStateMachine("HomeworkSolo", "Enter", "x");
				SetActor("homework1", Target);
				SetActor("homework2", Target);
				SetParameter("inInventory", true);
				SetParameter("surfaceHeight", SurfaceHeight.Floor);
				SetParameter("startFromInventory", true);
				BeginCommodityUpdates();
				if (Actor.TraitManager.HasElement(TraitNames.NightOwlTrait)
					&& Actor.BuffManager.HasElement(BuffNames.PastBedTime))
				{
					AlterMotiveMultiplier(CommodityKind.Fun, TraitTuning.NightOwlFunModifier);
				}
				Actor.SkillManager.StartGainAndAddSkillIfNeeded(SkillNames.Homework, kHomeworkSkillPPM);
				if (Actor.HasTrait(TraitNames.Workaholic))
				{
					AddMotiveDelta(CommodityKind.Fun, TraitTuning.WorkaholicTraitHomeworkFunPerHour);
				}
				
				AddOneShotScriptEventHandler(101u, new SacsEventHandler(this.RemoveHomeworkFromInventory));
				Actor.LookAtManager.DisableLookAts();
				AnimateSim("DoHomeworkLoop");
				// The helper gets HelpWithHomework next in their queue once the student's loop
				// animation has started.
				InteractionInstance giveHelpWithHomework = HelpWithHomework.Singleton.CreateInstance(Target, helper, new InteractionPriority(InteractionPriorityLevel.UserDirected), false, true);
				helper.InteractionQueue.AddNext(giveHelpWithHomework);
				ProgressMeter.ShowProgressMeter(Actor, 0f, ProgressMeter.GlowType.Weak);
				bool exitReason = DoLoop(ExitReason.Default, new InsideLoopFunction(this.LoopDel), null);
				// If the helper is still helping, they are told to finish and the student waits,
				// yielding with Simulator.Sleep(0), until HelpWithHomework clears HelpingSim. This
				// keeps the jig alive until the helper is done with it.
				if (Target.HelpingSim != null)
				{
					Target.HelpingSim.AddExitReason(ExitReason.Finished);
					while (Target.HelpingSim != null)
					{
						Simulator.Sleep(0u);
					}
				}
				ProgressMeter.HideProgressMeter(Actor, exitReason);
				Actor.SkillManager.StopSkillGain(SkillNames.Homework);
				EndCommodityUpdates(exitReason);
				AnimateSim("Exit");
				Target.HomeworkTwoPersonJig.Destroy();
				Target.HomeworkTwoPersonJig = null;
				StandardExit();
				Actor.Inventory.TryToAdd(Target);
				Target.UnParent();
				return exitReason;
			}
			protected override bool RunFromInventory()
			{
				return Run();
			}
			/// <summary>
			/// isBeingHelped follows HelpingSim on every tick, so the animation changes when the
			/// helper arrives or leaves.
			/// </summary>
			void LoopDel(StateMachineClient smc, LoopData loopData)
			{
				if (Target.HelpingSim == null)
				{
					SetParameter("isBeingHelped", false);
				}
				else
				{
					SetParameter("isBeingHelped", true);
				}
				float completionRate = Target.GetCompletionRate(Actor, false, false);
				EventTracker.SendEvent(new HomeworkEvent(EventTypeId.kDidHomework, Actor, null, Target));
				Target.UpdateProgress(Actor, completionRate, loopData.mDeltaTime);
				if (Target.IsComplete() == true)
				{
					if (Actor.HasTrait(TraitNames.Perfectionist))
					{
						Actor.PlayReaction(ReactionTypes.Mwah, ReactionSpeed.AfterInteraction);
					}
					// Completion credits the helper with the helping absolving action.
					Punishment.ApplyAbsolvingActionToSim(Target.HelpingSim, Punishment.AbsolvingActionType.HelpingOthersWithHomework);
					Actor.AddExitReason(ExitReason.Finished);
				}
			}
			void RemoveHomeworkFromInventory(StateMachineClient sender, IEvent evt)
			{
				Actor.Inventory.TryToRemove(Target);
			}
		}
		#endregion
		#region HelpWithHomework
		/// <summary>
		/// Helper side of helping. The helper walks to side A of the student's jig and, if the
		/// student is still in GetHelpWithHomework and not cancelled, sets HelpingSim for the
		/// length of the loop. While it is set, both Sims get social deltas, a relationship update
		/// runs between them, and GetCompletionRate adds the helper bonuses; clearing it at the end
		/// releases the student's wait.
		/// </summary>
		sealed class HelpWithHomework : Interaction<Sim, Homework>
		{
			public static readonly InteractionDefinition Singleton = new Definition();
			sealed class Definition : InteractionDefinition<Sim, Homework, HelpWithHomework>
			{
				protected override string GetInteractionName(Sim a, Homework target, InteractionObjectPair interaction)
				{
					return Localization.LocalizeString("Gameplay/Careers/Metrics:HelpWithHomework");
				}
				protected override bool Test(Sim a, Homework target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					// Always passes; GetHelpWithHomework is what queues it.
					return true;
				}
			}
			protected override bool Run()
			{
				Route jigRoute = Target.HomeworkTwoPersonJig.RouteToJigA(Actor);
				if (!Actor.DoRoute(jigRoute))
				{
					return false;
				}
				// The student is found through the homework's owner, so this joins that owner's
				// help session.
				Sim simToHelp = Target.OwningSimDescription.CreatedSim;
				if (!(simToHelp.CurrentInteraction is GetHelpWithHomework) || (simToHelp.CurrentInteraction is GetHelpWithHomework && simToHelp.HasExitReason(ExitReason.Default)))
				{
					return false;
				}
				StandardEntry();
				Actor.CheckAndAddDislikesChildrenBuff(simToHelp);
				Target.HelpingSim = Actor;
				EnterStateMachine("HomeworkHelp", "Enter", "x");
				BeginCommodityUpdates();
				Actor.SocialComponent.AddRelationshipUpdate(simToHelp, kBeingHelpedSTC, kBeingHelpedSTCIncrement, kBeingHelpedLTRIncrement);
				AddMotiveDelta(CommodityKind.Social, kSocialDeltaHelper);
				if (simToHelp.CurrentInteraction is GetHelpWithHomework)
				{                    
					simToHelp.CurrentInteraction.AddMotiveDelta(CommodityKind.Social, kSocialDeltaHelpee);
				}
				if (Actor.HasTrait(TraitNames.Workaholic))
				{
					AddMotiveDelta(CommodityKind.Fun, TraitTuning.WorkaholicTraitHomeworkFunPerHour);
				}
				AnimateSim("HelpWithHomeworkLoop");
				EventTracker.SendEvent(EventTypeId.kHelpedWithHomework, Actor, Target.OwningSimDescription.CreatedSim);
				bool exitReason = DoLoop(ExitReason.Default);
				EndCommodityUpdates(exitReason);
				Actor.SocialComponent.RemoveRelationshipUpdate(simToHelp);
				RemoveMotiveDelta(CommodityKind.Social);

				if (simToHelp.CurrentInteraction is GetHelpWithHomework)
				{
					simToHelp.CurrentInteraction.RemoveMotiveDelta(CommodityKind.Social);
				}
				AnimateSim("Exit");
				// The dislikes-children check runs again after helping, as it did before.
				Actor.CheckAndAddDislikesChildrenBuff(simToHelp);
				StandardExit();
				Target.HelpingSim = null;
				ActiveTopic.AddToSim(Actor, "General Thank");
				return exitReason;
			}
			/// <summary>
			/// Clears HelpingSim even when Run exited early, which also ends GetHelpWithHomework's
			/// wait loop; the relationship update is removed only while the helper still exists.
			/// </summary>
			public override void Cleanup()
			{
				if (!Actor.HasBeenDestroyed)
				{
					Actor.SocialComponent.RemoveRelationshipUpdate(Target.OwningSimDescription.CreatedSim);
				}
				if (Target != null)
				{
					Target.HelpingSim = null;
				}
				base.Cleanup();
			}
		}
		#endregion
		#region Pick Up Homework for another Sim
		/// <summary>
		/// Queued by CopyHomeworkReaction so the owner picks the homework up and stores it; only
		/// the owner passes the test.
		/// </summary>
		sealed class PickUpHomework : Interaction<Sim, Homework>
		{
			public static readonly InteractionDefinition Singleton = new Definition();
			sealed class Definition : InteractionDefinition<Sim, Homework, PickUpHomework>
			{
				protected override bool Test(Sim a, Homework target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return target.IsSimsHomework(a);
				}
			}
			protected override bool Run()
			{
				if (!CarrySystem.PickUp(Actor, Target))
				{
					return false;
				}
				else if (!CarrySystem.PutInSimInventory(Actor))
				{
					return false;
				}
				return true;
			}
		}
		#endregion
		#region Debug
		/// <summary>
		/// Debug entry that makes the acting Sim the owner, offered only on homework with no owner.
		/// </summary>
		sealed class Debug_SetOwner : ImmediateInteraction<Sim, Homework>
		{
			public static readonly InteractionDefinition Singleton = new Definition();

			[DoesntRequireTuning]
			sealed class Definition : ImmediateInteractionDefinition<Sim, Homework, Debug_SetOwner>
			{
				protected override string GetInteractionName(Sim a, Homework target, InteractionObjectPair interaction)
				{
					return "Debug: Set Owner";
				}
				protected override bool Test(Sim a, Homework target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					return target.OwningSimDescription == null;
				}
			}
			protected override bool Run()
			{
				Target.OwningSimDescription = Actor.SimDescription;
				return true;
			}
		}
		#endregion
		#endregion
	}
}
