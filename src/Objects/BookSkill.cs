/*
 * Represents a skill book whose data names a skill, page counts and skill bounds; reading it feeds
 * skill points to the reader and, optionally, to a second Sim. ReadPreLoop starts the skill gain
 * and registers SkillLevelUpCallback. LoopDel sends the kReadBook event after enough reading time.
 * ReadPostLoop stops the gain, sends the event if it has not been sent yet, and unregisters the
 * callback. mSimReading links these steps, and TestReadBook decides who may read and when.
 */
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI.Hud;

namespace Sims3.Gameplay.Objects
{
	public class BookSkill : Book, IOmniPlantFeedable, ISkillCallbackUser
	{
        /// <summary>
        /// Reading time, compared against LoopDel's lifeTime, after which the kReadBook event is
        /// sent from inside the loop.
        /// </summary>
        [Tunable, TunableComment("Description:  Minutes before sending kFinishdBoookEvent")]
		static float kMinutesBeforeFinished = 20;

		/// <summary>
		/// Implemented by an interaction that lets a second Sim gain the book's skill, at a rate
		/// the interaction supplies.
		/// </summary>
		public interface ISecondarySkillGainInteraction : Sims3.UI.Hud.IInteractionInstance
		{
			Sim GetSecondarySkillGainTarget();
			float GetSecondarySkillGainRate();
		}

		/// <summary>
		/// The Sim currently reading, set in ReadPreLoop and cleared in ReadPostLoop;
		/// SkillLevelUpCallback reads it to end the session once MaxSkill is reached.
		/// </summary>
		Sim mSimReading;

		public BookSkill()
		{
		}

        public override void OnLoad()
        {
            // Set data from loaded mBookId
            BookSkillData data;
            if (BookData.BookSkillDataList.TryGetValue(mBookId, out data))
            {
			    Data = data;
            }
            base.OnLoad();
        }

        public static BookSkill CreateOutOfWorld(BookSkillData data)
        {
            BookSkill book = GlobalFunctions.CreateObjectOutOfWorld("BookSkill") as BookSkill;
            book.InitBookCommon(data);
            return book;
        }

        public static ObjectGuid CreateOutOfWorldID(BookSkillData data, ref Simulator.ObjectInitParameters initData)
        {
            IGameObject obj = GlobalFunctions.CreateObjectOutOfWorld("BookSkill", null, initData);
            if (obj == null)
            {
                return ObjectGuid.InvalidObjectGuid;
            }
            return obj.ObjectId;
        }

        public static void ProcessCallback(BookSkillData data, BookSkill book)
        {
		    book.InitBookCommon(data);
            book.RemoveFromWorld();
        }

		public override IGameObject Copy(bool movingOut)
		{
			BookSkill copy = null;
			BookSkillData data = Data as BookSkillData;
			if (data != null)
			{
				copy = BookSkill.CreateOutOfWorld(data);
			}
			return copy;
		}

		public bool IsFeedable()
		{
			return true;
		}

		public IGameObject CloneForOmniPlant()
		{
			return Clone();
		}

		public override void FirstTimeFinished(Sim actor)
		{
			BookSkillData data = Data as BookSkillData;
			if (data != null)
			{
				// Unlocking the skill and one-use deletion are independent flags, so a book may do
				// both, either or neither.
				if (data.UnlockSkill)
				{
					FinishUnlockSkill(actor, data);
				}
				if (data.OneUse)
				{
					FinishOneUse();
				}
			}
		}

		public void FinishOneUse()
		{
			mOneShotDelete = true;
		}

		public void FinishUnlockSkill(Sim Actor, BookSkillData sData)
		{
			Actor.SkillManager.AddElement(sData.SkillGuid);
			BookDialog(Localization.LocalizeString(Actor.IsFemale, "Gameplay/Objects/BookSkill:SkillUnlockDialogText", new object[] { Actor, sData.Skill }), Actor);
		}

		public override bool ReadPreLoop(Sim Actor, InteractionInstance inst)
		{
			mSimReading = Actor;
			BookSkillData data = Data as BookSkillData;
			Skill skill = Actor.SkillManager.AddElement(data.SkillGuid);
			ReadBook b = inst as ReadBook;
			// The callback is registered and RegisteredSkillEvent is set before the gating check,
			// so both are already in place when the method returns false just below.
			skill.RegisterForSkillLevelUpEvent(new Skill.SkillLevelUpCallback(SkillLevelUpCallback), this);
			b.RegisteredSkillEvent = true;
			if (skill.GatedFromLevelingUp)
			{
				BookDialog(Localization.LocalizeString("Gameplay/Objects/BookSkill:LackRequirementsDialogText", new object[] { Actor, data.Skill }), Actor);
				return false;
			}
			// Session skill points are a page count times SkillPointsPerPage. Bookworms use
			// PagesMinBW instead of PagesMinNorm, and a library lot adds BookLibraryReadPPMBonus
			// to the pages. For example, 10 pages at 2 points per page gives 20.
			float pages = data.PagesMinNorm;
			if (Actor.TraitManager.HasElement(TraitNames.BookWorm))
			{
				pages = data.PagesMinBW;
			}
			if (Actor.LotCurrent.GetMetaAutonomyVenueType() == MetaAutonomyVenueType.Library)
			{
				pages += BookLibraryReadPPMBonus;
			}
			float skillPointsGained = pages * data.SkillPointsPerPage;
			data = null;
			Actor.SkillManager.StartSkillGain(skill.Guid, skillPointsGained);
			// When the current interaction names a secondary target, that Sim is given the same
			// skill and gains it at the interaction's own rate rather than the book's.
			BookSkill.ISecondarySkillGainInteraction r = Actor.CurrentInteraction as BookSkill.ISecondarySkillGainInteraction;
			if (r != null)
			{
				Sim target = r.GetSecondarySkillGainTarget();
				if (target != null)
				{
					target.SkillManager.AddElement(skill.Guid);
					target.SkillManager.StartSkillGain(skill.Guid, r.GetSecondarySkillGainRate());
				}
			}
			return true;
		}

		public override void ReadPostLoop(bool succeeded, Sim Actor, InteractionInstance interaction)
		{
			BookSkillData data = Data as BookSkillData;
			Skill skill = Actor.SkillManager.GetElement(data.SkillGuid);
			// Stops the reader's gain and any secondary target's gain that ReadPreLoop started.
			Actor.SkillManager.StopSkillGain(skill.Guid);
			BookSkill.ISecondarySkillGainInteraction r = Actor.CurrentInteraction as BookSkill.ISecondarySkillGainInteraction;
			if (r != null)
			{
				Sim target = r.GetSecondarySkillGainTarget();
				if (target != null)
				{
					target.SkillManager.StopSkillGain(skill.Guid);
				}
			}
			ReadBook b = interaction as ReadBook;
			// kReadBook is sent at most once per interaction, because LoopDel and this method
			// share mHasSentEventThisInteraction; here it is sent only for a successful read.
			if (succeeded && !b.mHasSentEventThisInteraction)
			{
				EventTracker.SendEvent(EventTypeId.kReadBook, Actor, this);
				b.mHasSentEventThisInteraction = true;
			}
			skill.UnRegisterForSkillLevelUpEvent(new Skill.SkillLevelUpCallback(SkillLevelUpCallback), this);
			b.RegisteredSkillEvent = false;
			mSimReading = null;
		}

		public void SkillLevelUpCallback(int skillLevel)
		{
			BookSkillData data = Data as BookSkillData;
			// A level at or above MaxSkill means the book can teach no more, so the reading Sim
			// gets Finished as an exit reason.
			if (skillLevel >= data.MaxSkill)
			{
				mSimReading.AddExitReason(ExitReason.Finished);
			}
		}

		public override bool TestReadBook(Sim Actor, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			BookSkillData sData = Data as BookSkillData;
			if (sData == null)
			{
				return false;
			}
			// The checks run in this order: age, minimum skill, maximum skill, stress, then the
			// checks that apply only to autonomous reads. Each of the first four failures sets its
			// own tooltip.
			if (!sData.ChildCanRead &&
				Actor.SimDescription.Age == CASAgeGenderFlags.Child)
			{
				greyedOutTooltipCallback = delegate
				{
					return Localization.LocalizeString(Actor.IsFemale, "Gameplay/Actors/Sim:ChildSkillBookFailure", new object[] { Actor });
				};
				return false;
			}
			if (sData.MinSkill > 0 &&
				sData.MinSkill > (Actor.SkillManager.GetSkillLevel(sData.SkillGuid)) ||
				((!sData.ChildCanRead) && (Actor.SimDescription.Age == CASAgeGenderFlags.Child)))
			{
				greyedOutTooltipCallback = delegate
				{
					return Localization.LocalizeString(Actor.IsFemale, "Gameplay/Objects/BookSkill:CannotReadDialogText", new object[] { Actor, sData.Skill });
				};
				return false;
			}
			// A Sim whose level equals or exceeds MaxSkill is refused; with MaxSkill 5, a level-5
			// reader cannot read.
			if (sData.MaxSkill <= (Actor.SkillManager.GetSkillLevel(sData.SkillGuid)))
			{
				greyedOutTooltipCallback = delegate
				{
					return Localization.LocalizeString(Actor.IsFemale, "Gameplay/Objects/BookSkill:SimTooAdvancedText", new object[] { Actor, sData.Skill });
				};
				return false;
			}
			if (Actor.MoodManager.StressInteractionTest())
			{
				greyedOutTooltipCallback = delegate
				{
					return Localization.LocalizeString("Gameplay/Actors/Sim:StressFailure", new object[] { Actor });
				};
				return false;
			}
			// For autonomous reads, a Sim without the skill may read only when the book unlocks
			// it, and a gated skill or a level below MinSkill blocks the read.
			if (isAutonomous)
			{
				Skill s = Actor.SkillManager.GetElement(sData.SkillGuid);
				if (s == null)
				{
					return sData.UnlockSkill;
				}
				if (s.GatedFromLevelingUp ||
					sData.MinSkill > (Actor.SkillManager.GetSkillLevel(sData.SkillGuid)))
				{
					return false;
				}
			}
			return true;
		}

		public override void LoopDel(StateMachineClient smc, Sim Actor, bool isBookWorm, float deltaTime, float lifeTime, bool exitInteractionOnFirstTimeFinished)
		{
			ReadBook interaction = Actor.CurrentInteraction as ReadBook;
			// Once the read has lasted longer than kMinutesBeforeFinished (20 by default), the
			// event is sent and flagged, so neither this loop nor ReadPostLoop sends it again.
			if (interaction != null &&
				(!interaction.mHasSentEventThisInteraction &&
				lifeTime > kMinutesBeforeFinished))
			{
				EventTracker.SendEvent(EventTypeId.kReadBook, Actor, this);
				interaction.mHasSentEventThisInteraction = true;
			}
			base.LoopDel(smc, Actor, isBookWorm, deltaTime, lifeTime, exitInteractionOnFirstTimeFinished);
		}

		public Skill.SkillLevelUpCallback GetSkillCallback()
		{
			return new Skill.SkillLevelUpCallback(SkillLevelUpCallback);
		}
	}
}
