/*
 * A fishing book that teaches its listed fish types to a Sim on first finish and reports them in
 * one notification. Creation follows two paths. CreateOutOfWorld binds data at once, while
 * CreateOutOfWorldID makes only the object, and ProcessCallback later binds the data and removes
 * the book from the world. OnLoad restores the data from BookData by mBookId. Reading needs the
 * Fishing skill at the book's level. The book can also be fed to an omni plant, which receives a
 * clone.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.UI;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sim = Sims3.Gameplay.Actors.Sim;
using Sims3.Gameplay.Objects.Gardening;

namespace Sims3.Gameplay.Objects
{
	public class BookFish : Book, IOmniPlantFeedable
	{
		#region Greyed Out Tooltip Helper Classes
		/// <summary>
		/// Holds the actor so its methods can be handed over as tooltip callbacks. The text is
		/// localized only when a callback is invoked.
		/// </summary>
		private class GreyedOutTip
		{
			private Sim mActor;

			public GreyedOutTip(Sim actor)
			{
				mActor = actor;
			}

			public string LowSkillText()
			{
				return Localization.LocalizeString(mActor.IsFemale, "Gameplay/Objects/Book/BookFishing:LowSkill", mActor);
			}

			public string NoSkillText()
			{
				return Localization.LocalizeString(mActor.IsFemale, "Gameplay/Objects/Book/BookFishing:NoSkill", mActor);
			}
		}
		#endregion

		public override void OnLoad()
		{
			BookFishData value;
			// If no fish entry matches mBookId, Data is left unchanged before base.OnLoad.
			if (BookData.FishBookDataList.TryGetValue(mBookId, out value))
			{
				Data = value;
			}
			base.OnLoad();
		}

		#region Initilize Book
		public static BookFish CreateOutOfWorld(BookFishData data)
		{
			// Uses the "BookFishing" object without a product version or type name, unlike the
			// alchemy book.
			BookFish BookFishing = GlobalFunctions.CreateObjectOutOfWorld("BookFishing") as BookFish;
			BookFishing.InitBookCommon(data);
			return BookFishing;
		}

		public static ObjectGuid CreateOutOfWorldID(BookFishData data, ref Simulator.ObjectInitParameters initData)
		{
			IGameObject gameObject = GlobalFunctions.CreateObjectOutOfWorld("BookFishing", null, initData);
			if (gameObject == null)
			{
				return ObjectGuid.InvalidObjectGuid;
			}
			return gameObject.ObjectId;
		}
		#endregion

		public static void ProcessCallback(BookFishData data, BookFish book)
		{
			book.InitBookCommon(data);
			book.RemoveFromWorld();
		}

		public override IGameObject Copy(bool movingOut)
		{
			BookFish BookFishing = null;
			BookFishData bookData = base.Data as BookFishData;
			if (bookData != null)
			{
				BookFishing = CreateOutOfWorld(bookData);
			}
			return BookFishing;
		}

		#region Feedable
		/// <summary>
		/// Always reports the book as feedable.
		/// </summary>
		public bool IsFeedable()
		{
			return true;
		}

		public IGameObject CloneForOmniPlant()
		{
			// The omni plant gets a clone, not this book.
			return Clone();
		}
		#endregion

		/// <summary>
		/// A Sim without the skill gets NoSkill. A skill level below the book's gets LowSkill; for
		/// example, level 2 against a book level 4. Data of another type fails with no tooltip.
		/// </summary>
		public override bool TestReadBook(Sim Actor, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
		{
			Sims3.Gameplay.Skills.Fishing skill = Actor.SkillManager.GetSkill<Sims3.Gameplay.Skills.Fishing>(SkillNames.Fishing);
			if (skill != null)
			{
				BookFishData bookFishData = base.Data as BookFishData;
				if (bookFishData != null)
				{
					if (skill.SkillLevel < bookFishData.SkillLevel)
					{
						GreyedOutTip greyedOutTip = new GreyedOutTip(Actor);
						greyedOutTooltipCallback = greyedOutTip.LowSkillText;
						return false;
					}
					return true;
				}
			}
			else
			{
				GreyedOutTip greyedOutTip2 = new GreyedOutTip(Actor);
				greyedOutTooltipCallback = greyedOutTip2.NoSkillText;
				return false;
			}
			// Reached only when the skill exists but Data is not fish data.
			return false;
		}

		public override void FirstTimeFinished(Sim actor)
		{
			Sims3.Gameplay.Skills.Fishing skill = actor.SkillManager.GetSkill<Sims3.Gameplay.Skills.Fishing>(SkillNames.Fishing);
			if (skill != null)
			{
				BookFishData bookFishData = base.Data as BookFishData;
				if (bookFishData != null)
				{
					// Builds a comma list by appending each name plus ", " and then cutting the
					// last two characters. For example, two fish give "A, B, ", which becomes "A,
					// B".
					string text = "";
					foreach (FishType fishType in bookFishData.FishTypes)
					{
						text = text + Localization.LocalizeString(Fish.sFishData[fishType].StringKeyName) + ", ";
						// Each listed fish type is recorded in the skill as well as named in the
						// text.
						skill.LearnedAbout(fishType);
					}
					// FishTypes must hold at least one entry, because Remove on an empty string
					// with index -2 throws ArgumentOutOfRangeException.
					text = text.Remove(text.Length - 2);
					actor.ShowTNSIfSelectable(Localization.LocalizeString(actor.IsFemale, "Gameplay/Objects/Book/BookFishing:LearnedFish", new object[2] { actor, text }), StyledNotification.NotificationStyle.kSimTalking, ObjectGuid.InvalidObjectGuid, actor.ObjectId);
				}
			}
		}
	}
}
