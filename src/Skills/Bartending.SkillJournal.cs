/*
 * Nested types of the Bartending skill, which sit around the drink object and the skill's own
 * counters. Drink names are built from drink data, a custom name or the mood, and then wrapped by
 * localized ingredient modifiers. Glass creation parameters, the drink tooltip and the mixed-drink
 * event each carry or show a Drink. Tracked stats and lifetime opportunities hold a back-reference
 * to the owning skill and read or write its fields on every access, so they store no state of
 * their own. The name-after interaction lets the actor pick an unnamed custom drink in a tabbed
 * picker, records the naming on the skill, then forces a social.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Gardening;
using Sims3.Gameplay.Objects.Seating;
using Sims3.Gameplay.Roles;
using Sims3.Gameplay.Services;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.UI.ObjectPicker;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;

namespace Sims3.Gameplay.Skills
{
	public partial class Bartending : Skill
	{
		/// <summary>
		/// Exposes a pair of switch calls with no arguments or results; nothing in this file
		/// implements or calls them.
		/// </summary>
		public interface ITurnOnOffOnVenues
		{
			void TurnOn();

			void TurnOff();
		}

		public partial class Drink
		{
			/// <summary>
			/// The base name comes from the first source that applies, checked in order: drink data
			/// looked up by mDataKey, then the custom drink's own name, then the singular mood
			/// name. Ingredient modifiers are then applied on top of that base name.
			/// </summary>
			public string GetLocalizedName()
			{
				string text;
				if (IsDataDrink)
				{
					text = GetDrinkData(mDataKey).GetLocalizedName();
				}
				else if (IsUniqueDrink)
				{
					text = mCustomData.Name;
				}
				else
				{
					text = GetLocalizedMoodNameSingular(mMood);
				}
				// With no ingredient list, the base name is returned unchanged.
				if (mIngredients != null)
				{
					List<string> list = new List<string>();
					foreach (Ingredient mIngredient in mIngredients)
					{
						IngredientData value;
						// Ingredients whose key is missing from sIngredients, or that have no
						// modifier, are skipped. The list makes sure each distinct modifier is
						// applied once, even when several ingredients share it.
						if (sIngredients.TryGetValue(mIngredient.Key, out value) && !string.IsNullOrEmpty(value.NameModifier) && !list.Contains(value.NameModifier))
						{
							list.Add(value.NameModifier);
							// Each modifier string is a localized template that takes the current
							// text as its argument, so modifiers nest. With base B and modifiers X
							// then Y, the result is Y(X(B)).
							text = Sims3.Gameplay.Utilities.Localization.LocalizeString("Gameplay/Excel/Bars/Ingredients:" + value.NameModifier, text);
						}
					}
				}
				return text;
			}

			/// <summary>
			/// Only drinks with custom data can be named after someone. For all other drinks the
			/// result is null without any lookup.
			/// </summary>
			public SimDescription GetSimNamedAfter()
			{
				if (mCustomData != null)
				{
					return SimDescription.Find(mCustomData.NamedAfterId);
				}
				return null;
			}
		}

		/// <summary>
		/// Builds its Drink once, in the constructor, from one of three sources: drink data, custom
		/// drink data or a bare mood. Only the mood form passes the skill-journal flag through to
		/// Drink.Create.
		/// </summary>
		public class GlassInitParameters : Simulator.ObjectInitParameters
		{
			private Drink mDrink;

			public Drink Drink => mDrink;

			private GlassInitParameters()
			{
			}

			public GlassInitParameters(Sim creator, DrinkData data, List<Ingredient> ingredients)
			{
				mDrink = Drink.Create(creator, data, ingredients);
			}

			public GlassInitParameters(Sim creator, CustomDrinkData data, List<Ingredient> ingredients)
			{
				mDrink = Drink.Create(creator, data, ingredients);
			}

			public GlassInitParameters(Sim creator, DrinkMood mood, List<Ingredient> ingredients, bool countForSkillJournal)
			{
				mDrink = Drink.Create(creator, mood, ingredients, countForSkillJournal);
			}
		}

		public class DrinkTooltip : Tooltip
		{
			/// <summary>
			/// kQualityID, kMoodId and kIconID take the next values after kNameID (98642433 to
			/// 98642435).
			/// </summary>
			private enum ControlID
			{
				kNameID = 98642432,
				kQualityID,
				kMoodId,
				kIconID,
				kPreparedByID = 124394398,
				kAutoSizeController = 98642442
			}

			private const string kLayoutName = "DrinkTooltip";

			private const int kTooltipWinExportID = 1;

			/// <summary>
			/// If the layout produced no window, the constructor returns and leaves the tooltip
			/// empty. Each control is then found by a recursive ID search and filled only when it
			/// exists and has the expected type, so a layout lacking a control just skips that
			/// field.
			/// </summary>
			public DrinkTooltip(ThumbnailKey thumbKey, string localizedName, Quality quality, string preparedByName, IEnumerable<Ingredient> ingredients)
				: base(kLayoutName, kTooltipWinExportID)
			{
				if (mTooltipWindow == null)
				{
					return;
				}
				if (mTooltipWindow.GetChildByID((uint)ControlID.kIconID, true) is Window window)
				{
					(window.Drawable as ImageDrawable).Image = UIManager.GetThumbnailImage(thumbKey);
					window.Invalidate();
				}
				if (mTooltipWindow.GetChildByID((uint)ControlID.kNameID, true) is Text nameText)
				{
					nameText.Caption = localizedName;
				}
				// The control under kMoodId is used for the ingredient list, not for the mood.
				if (mTooltipWindow.GetChildByID((uint)ControlID.kMoodId, true) is Text ingredientsText)
				{
					string ingredientNames = null;
					// Names are joined pairwise through the separator template, so A, B, C gives
					// Sep(Sep(A, B), C). While the accumulated text is still empty, the next name
					// replaces it, so leading empty names drop out.
					if (ingredients != null)
					{
						foreach (Ingredient ingredient in ingredients)
						{
							if (string.IsNullOrEmpty(ingredientNames))
							{
								ingredientNames = ingredient.GetLocalizedName();
							}
							else
							{
								ingredientNames = LocalizeString("IngredientsSeparator", ingredientNames, ingredient.GetLocalizedName());
							}
						}
					}
					// A null or empty ingredient set shows the "regular" caption. Otherwise the
					// joined names go into the "custom" template.
					ingredientsText.Caption = (string.IsNullOrEmpty(ingredientNames) ? LocalizeString("IngredientsRegular") : LocalizeString("IngredientsCustom", ingredientNames));
				}
				if (mTooltipWindow.GetChildByID((uint)ControlID.kPreparedByID, true) is Text preparedByText)
				{
					preparedByText.Caption = preparedByName;
				}
				if (mTooltipWindow.GetChildByID((uint)ControlID.kQualityID, true) is Text qualityText)
				{
					// The quality must be a key in the color table, because the dictionary indexer
					// throws for a missing key.
					qualityText.TextColor = QualityHelper.sQualityToTooltipColorHash[quality];
					qualityText.Caption = Plant.GetQualityTooltipText(quality);
				}
				// Autosizing runs after every caption is set, so the layout is measured against
				// the final text.
				if (mTooltipWindow.GetChildByID((uint)ControlID.kAutoSizeController, true) is AutosizeBaseController autosizeBaseController)
				{
					autosizeBaseController.AutosizeFields();
				}
			}
		}

		/// <summary>
		/// Carries the drink that was mixed, for listeners of kMixedDrink, alongside the actor
		/// passed to the base event.
		/// </summary>
		public class MixedDrinkEvent : Event
		{
			private Drink mDrink;

			public Drink Drink => mDrink;

			private MixedDrinkEvent()
			{
			}

			public MixedDrinkEvent(Sim actor, Drink target)
				: base(EventTypeId.kMixedDrink, actor)
			{
				mDrink = target;
			}
		}

		/// <summary>
		/// Bound to one CustomDrinkData. The button callback finds the caption to update, and the
		/// rename dialog runs later in its own task, writing the new name back to both the data and
		/// that caption.
		/// </summary>
		public class CustomDrinkUiRenameHelper
		{
			private CustomDrinkData mData;

			private Text mTextController;

			public CustomDrinkUiRenameHelper(CustomDrinkData data)
			{
				mData = data;
			}

			/// <summary>
			/// Scans the clicked button's siblings by index and keeps the first Text control found.
			/// The scan stops at the first null child. If no Text is found, mTextController keeps
			/// whatever it held before.
			/// </summary>
			public void Callback(WindowBase sender, UIButtonClickEventArgs eventArgs)
			{
				WindowBase parent = sender.Parent;
				uint num = 0u;
				while (true)
				{
					WindowBase childByIndex = parent.GetChildByIndex(num);
					if (childByIndex == null)
					{
						break;
					}
					if (childByIndex is Text text)
					{
						mTextController = text;
						break;
					}
					num++;
				}
				// The dialog is not shown inside the click handler itself; it is queued as a
				// one-shot simulator task that calls Rename.
				Simulator.AddObject(new OneShotFunctionTask(Rename));
			}

			private void Rename()
			{
				// The current name is the default text, and input is capped at
				// kCustomDrinkTitleMaximumLength characters.
				string text = StringInputDialog.Show(LocalizeString("RenameDrinkDialogTitle"), LocalizeString("RenameDrinkDialogPrompt"), mData.Name, false, kCustomDrinkTitleMaximumLength);
				// A null or empty result leaves the name and the caption untouched.
				if (!string.IsNullOrEmpty(text))
				{
					mData.Name = text;
					if (mTextController != null)
					{
						mTextController.Caption = mData.Name;
					}
				}
			}
		}

		/// <summary>
		/// Subclasses format one skill counter each time Description is read, so the text always
		/// reflects the skill's current values.
		/// </summary>
		public abstract class TrackedStat : ITrackedStat
		{
			protected Bartending mSkill;

			public abstract string Description { get; }

			public TrackedStat(Bartending skill)
			{
				mSkill = skill;
			}
		}

		public class TrackedStatTotalDrinksMade : TrackedStat
		{
			public override string Description
			{
				get
				{
					return LocalizeString("TrackedStatTotalDrinksMade", mSkill.mNumberOfDrinksMade);
				}
			}

			public TrackedStatTotalDrinksMade(Bartending skill)
				: base(skill)
			{
			}
		}

		public class TrackedStatTotalDrinksServed : TrackedStat
		{
			public override string Description
			{
				get
				{
					return LocalizeString("TrackedStatTotalDrinksServed", mSkill.mNumberOfDrinksServed);
				}
			}

			public TrackedStatTotalDrinksServed(Bartending skill)
				: base(skill)
			{
			}
		}

		public class TrackedStatTotalDrinksTerrible : TrackedStat
		{
			public override string Description
			{
				get
				{
					return LocalizeString("TrackedStatTotalDrinksTerrible", mSkill.mNumberOfTerribleDrinksMade);
				}
			}

			public TrackedStatTotalDrinksTerrible(Bartending skill)
				: base(skill)
			{
			}
		}

		public class TrackedStatTotalDrinksGreat : TrackedStat
		{
			public override string Description
			{
				get
				{
					return LocalizeString("TrackedStatTotalDrinksGreat", mSkill.mNumberOfGreatDrinksMade);
				}
			}

			public TrackedStatTotalDrinksGreat(Bartending skill)
				: base(skill)
			{
			}
		}

		public class TrackedStatTotalDrinksUnique : TrackedStat
		{
			public override string Description
			{
				get
				{
					// Reports how many entries mUniqueDrinks holds, not a separate counter.
					return LocalizeString("TrackedStatTotalDrinksUnique", mSkill.mUniqueDrinks.Count);
				}
			}

			public TrackedStatTotalDrinksUnique(Bartending skill)
				: base(skill)
			{
			}
		}

		public class TrackedStatTotalMoneyEarned : TrackedStat
		{
			public override string Description
			{
				get
				{
					return LocalizeString("TrackedStatTotalMoneyEarned", mSkill.mAmountOfMoneyMadeBartending);
				}
			}

			public TrackedStatTotalMoneyEarned(Bartending skill)
				: base(skill)
			{
			}
		}

		/// <summary>
		/// Both the IsNew flag and completion live on the skill, so this wrapper can be recreated
		/// at any time without losing state. The other lifetime opportunities below follow the same
		/// pattern, each with its own flag and completion property.
		/// </summary>
		private class LifetimeOpportunityMoodDrinks : ILifetimeOpportunity
		{
			private Bartending mSkill;

			public string Title => LocalizeString("LifetimeOpportunityMoodDrinksTitle");

			public string RewardDescription => LocalizeString("LifetimeOpportunityMoodDrinksDescription", kLifetimeOpportunityMoodTarget);

			/// <summary>
			/// Uses the gendered overload, keyed on the skill owner's sex. The other opportunities
			/// use the plain overload.
			/// </summary>
			public string AchievedDescription => LocalizeString(mSkill.mSkillOwner.IsFemale, "LifetimeOpportunityMoodDrinksAchieved", mSkill.mSkillOwner);

			public bool IsNew
			{
				get
				{
					return mSkill.mLifetimeOpportunityMoodDrinksIsNew;
				}
				set
				{
					mSkill.mLifetimeOpportunityMoodDrinksIsNew = value;
				}
			}

			public bool Completed => mSkill.LifetimeOpportunityMoodDrinksCompleted;

			public LifetimeOpportunityMoodDrinks(Bartending skill)
			{
				mSkill = skill;
			}
		}

		private class LifetimeOpportunityTotalDrinks : ILifetimeOpportunity
		{
			private Bartending mSkill;

			public string Title => LocalizeString("LifetimeOpportunityTotalDrinksTitle");

			public string RewardDescription => LocalizeString("LifetimeOpportunityTotalDrinksDescription", kLifetimeOpportunityTotalTarget);

			public string AchievedDescription => LocalizeString("LifetimeOpportunityTotalDrinksAchieved", mSkill.mSkillOwner);

			public bool IsNew
			{
				get
				{
					return mSkill.mLifetimeOpportunityTotalDrinksIsNew;
				}
				set
				{
					mSkill.mLifetimeOpportunityTotalDrinksIsNew = value;
				}
			}

			public bool Completed => mSkill.LifetimeOpportunityTotalDrinksCompleted;

			public LifetimeOpportunityTotalDrinks(Bartending skill)
			{
				mSkill = skill;
			}
		}

		private class LifetimeOpportunityUniqueDrinks : ILifetimeOpportunity
		{
			private Bartending mSkill;

			public string Title => LocalizeString("LifetimeOpportunityUniqueDrinksTitle");

			public string RewardDescription => LocalizeString("LifetimeOpportunityUniqueDrinksDescription", kLifetimeOpportunityUniqueTarget);

			public string AchievedDescription => LocalizeString("LifetimeOpportunityUniqueDrinksAchieved", mSkill.mSkillOwner);

			public bool IsNew
			{
				get
				{
					return mSkill.mLifetimeOpportunityUniqueDrinksIsNew;
				}
				set
				{
					mSkill.mLifetimeOpportunityUniqueDrinksIsNew = value;
				}
			}

			public bool Completed => mSkill.LifetimeOpportunityUniqueDrinksCompleted;

			public LifetimeOpportunityUniqueDrinks(Bartending skill)
			{
				mSkill = skill;
			}
		}

		private class LifetimeOpportunityServedDrinks : ILifetimeOpportunity
		{
			private Bartending mSkill;

			public string Title => LocalizeString("LifetimeOpportunityServedDrinksTitle");

			public string RewardDescription => LocalizeString("LifetimeOpportunityServedDrinksDescription", kLifetimeOpportunityServedTarget);

			public string AchievedDescription => LocalizeString("LifetimeOpportunityServedDrinksAchieved", mSkill.mSkillOwner);

			public bool IsNew
			{
				get
				{
					return mSkill.mLifetimeOpportunityServedDrinksIsNew;
				}
				set
				{
					mSkill.mLifetimeOpportunityServedDrinksIsNew = value;
				}
			}

			public bool Completed => mSkill.LifetimeOpportunityServedDrinksCompleted;

			public LifetimeOpportunityServedDrinks(Bartending skill)
			{
				mSkill = skill;
			}
		}

		private class LifetimeOpportunityLearnedDrinks : ILifetimeOpportunity
		{
			private Bartending mSkill;

			public string Title => LocalizeString("LifetimeOpportunityLearnedDrinksTitle");

			public string RewardDescription => LocalizeString("LifetimeOpportunityLearnedDrinksDescription", kLifetimeOpportunityLearnedTarget);

			/// <summary>
			/// Also passes the number of reward drinks, taken from the length of
			/// kLifetimeOpportunityLearnedRewardDrinks.
			/// </summary>
			public string AchievedDescription => LocalizeString("LifetimeOpportunityLearnedDrinksAchieved", mSkill.mSkillOwner, kLifetimeOpportunityLearnedRewardDrinks.Length);

			public bool IsNew
			{
				get
				{
					return mSkill.mLifetimeOpportunityLearnedDrinksIsNew;
				}
				set
				{
					mSkill.mLifetimeOpportunityLearnedDrinksIsNew = value;
				}
			}

			public bool Completed => mSkill.LifetimeOpportunityLearnedDrinksCompleted;

			public LifetimeOpportunityLearnedDrinks(Bartending skill)
			{
				mSkill = skill;
			}
		}

		public class NameDrinkAfterSim : Interaction<Sim, Sim>
		{
			[DoesntRequireTuning]
			private sealed class Definition : InteractionDefinition<Sim, Sim, NameDrinkAfterSim>
			{
				protected override string GetInteractionName(Sim actor, Sim target, InteractionObjectPair iop)
				{
					return LocalizeString(actor.IsFemale, "NameDrinkAfter", target);
				}

				/// <summary>
				/// Fails if the actor lacks the Bartending skill or the skill refuses naming. It
				/// also fails if either sim's posture blocks normal socials, or if the general
				/// socialize check does not pass; that check may set the greyed-out tooltip
				/// callback.
				/// </summary>
				protected override bool Test(Sim a, Sim target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
				{
					if (a.SkillManager.GetSkill<Bartending>(SkillNames.Bartending) is Bartending bartending)
					{
						if (!bartending.CanNameDrinkAfterSim())
						{
							return false;
						}
						if (!a.Posture.AllowsNormalSocials() || !target.Posture.AllowsNormalSocials())
						{
							return false;
						}
						if (!InteractionDefinitionUtilities.IsPass(SocialInteractionA.Definition.CanSocializeWith("Name Drink After", a, target, isAutonomous, ref greyedOutTooltipCallback)))
						{
							return false;
						}
						return true;
					}
					return false;
				}
			}

			public static readonly InteractionDefinition Singleton = new Definition();

			/// <summary>
			/// Returns false when the actor has no Bartending skill or the player makes no
			/// selection. Otherwise it returns the result of forcing the "Name Drink After" social.
			/// </summary>
			protected override bool Run()
			{
				if (Actor.SkillManager.GetSkill<Bartending>(SkillNames.Bartending) is Bartending bartending)
				{
					List<HeaderInfo> headers = new List<HeaderInfo>();
					headers.Add(new HeaderInfo("Gameplay/Skills/Bartending:RecipeListName", "Gameplay/Skills/Bartending:RecipeListNameTooltip", 256));
					headers.Add(new HeaderInfo("Gameplay/Skills/Bartending:RecipeListQuality", "Gameplay/Skills/Bartending:RecipeListQualityTooltip", 92));
					List<TabInfo> tabs = new List<TabInfo>();
					TabInfo allTab = new TabInfo("shop_all_r2", LocalizeString("RecipeListTabAll"), new List<RowInfo>());
					List<TabInfo> moodTabs = new List<TabInfo>();
					Array values = Enum.GetValues(typeof(DrinkMood));
					// Builds one empty tab for each value that IsMood accepts, in enum order; the
					// tab indexing below relies on that order.
					foreach (DrinkMood mood in values)
					{
						if (IsMood(mood))
						{
							moodTabs.Add(new TabInfo(GetIconNameForMood(mood), ProductVersion.EP3, GetLocalizedMoodNamePlural(mood), new List<RowInfo>()));
						}
					}
					tabs.Add(allTab);
					foreach (CustomDrinkData uniqueDrink in bartending.UniqueDrinks)
					{
						// Only custom drinks not yet named after a sim (NamedAfterId of 0) are
						// offered. Each goes into the All tab and, when its mood qualifies, into
						// that mood's tab as the same row.
						if (uniqueDrink.NamedAfterId == 0)
						{
							RowInfo rowInfo = CreateCustomDrinkUi(uniqueDrink, true);
							allTab.RowInfo.Add(rowInfo);
							if (IsMood(uniqueDrink.Mood))
							{
								// Maps a mood to its tab by value minus one. This assumes the
								// accepted moods start at 1 and have no gaps, starting with
								// WashWorry, so moodTabs[0] is WashWorry.
								moodTabs[(int)(uniqueDrink.Mood - 1)].RowInfo.Add(rowInfo);
							}
						}
					}
					foreach (TabInfo item in moodTabs)
					{
						// Mood tabs with no rows are left out, so the picker never shows an empty
						// tab. The All tab is always present, even when it is empty.
						if (item.RowInfo.Count > 0)
						{
							tabs.Add(item);
						}
					}
					// At most one row can be selected.
					List<RowInfo> selection = ObjectPickerDialog.Show(lockMenuWhileShowing: true, ModalDialog.PauseMode.PauseTask, LocalizeString("NameDrinkAfterHeader"), Sims3.Gameplay.Utilities.Localization.LocalizeString("Ui/Caption/ObjectPicker:OK"), Sims3.Gameplay.Utilities.Localization.LocalizeString("Ui/Caption/ObjectPicker:Cancel"), tabs, headers, 1, new Vector2(-1f, -1f), true);
					if (selection != null && selection.Count > 0)
					{
						// The cast requires each row's Item to be the CustomDrinkData it was
						// created from.
						CustomDrinkData customDrinkData = (CustomDrinkData)selection[0].Item;
						// The naming is recorded on the skill before the social is forced, so it
						// stands even if the social cannot start.
						bartending.NameDrinkAfter(Target, customDrinkData);
						return Sim.ForceSocial(Actor, Target, "Name Drink After", GetPriority().Level, primaryActorOnly: true);
					}
				}
				return false;
			}
		}

		public class BarSocialInteraction : SocialInteractionA
		{
			[DoesntRequireTuning]
			public class Definition : SocialInteractionA.Definition
			{
				/// <summary>
				/// The bar and drink description are fixed per definition, so each bar and drink
				/// pairing needs its own definition object.
				/// </summary>
				private IBarAdvanced mBar;

				private DrinkDescription mDescription;

				public IBarAdvanced Bar => mBar;

				public DrinkDescription Description => mDescription;

				private Definition()
				{
				}

				/// <summary>
				/// Bar socials are built at runtime per bar and drink description, with no
				/// animation-table entries and initialGreet set to false.
				/// </summary>
				public Definition(string name, IBarAdvanced bar, DrinkDescription description)
					: base(name, new string[0], null, false)
				{
					mBar = bar;
					mDescription = description;
				}

				/// <summary>
				/// Every definition creates a plain BarSocialInteraction. The bar and description
				/// stay on the definition, where the instance can reach them through Bar and
				/// Description.
				/// </summary>
				protected override InteractionInstance CreateInstance(ref InteractionInstanceParameters parameters)
				{
					InteractionInstance interactionInstance = new BarSocialInteraction();
					interactionInstance.Init(ref parameters);
					return interactionInstance;
				}
			}

			public BarSocialInteraction()
			{
			}
		}

		public enum DrinkGlass
		{
			Bar,
			Party,
			Round
		}

		public enum DrinkColor
		{
			None,
			Orange,
			Red,
			Purple,
			Yellow,
			Rainbow,
			Green
		}

		public enum DrinkPick
		{
			None,
			Black,
			Blue,
			Heart,
			Lightning,
			Meter,
			Plumbob,
			Question,
			Red,
			Star
		}

		/// <summary>
		/// The numeric order of these members matters: the name-after picker maps each mood to its
		/// tab by value minus one, so inserting or moving members shifts that mapping. None is 0.
		/// </summary>
		public enum DrinkMood
		{
			None,
			WashWorry,
			Party,
			Romantic,
			SkillGain,
			Crazy,
			Energy,
			Regular
		}

		public enum BarUniform
		{
			Bartender,
			Pianist
		}
	}
}
