/*
 * Turns string-table keys into display text, choosing a key variant by the species and gender of
 * the Sims involved and then expanding escapes and brace-delimited tokens. Each public
 * LocalizeString overload first tries a species-suffixed key through GetLocalizeSpeciesString,
 * then falls back to the plain key or to the gender-suffixed lookup in FindString. Every path
 * except the ulong lookup then hands the raw text, the key that was finally used and the caller's
 * parameters to FillInTokens. FillInTokens resolves each token against those same parameters,
 * delegating opportunity and dream tokens to two helpers. The parameter array therefore serves
 * three purposes: its first element selects the species, gender overloads may read its first two
 * elements, and tokens index into it.
 */
using System;
using System.Text;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.DreamsAndPromises;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.FoodObjects;
using Sims3.Gameplay.Objects.Fishing;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.UI;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;
using Responder = Sims3.Gameplay.UI.Responder;
using Math = System.Math;

namespace Sims3.Gameplay.Utilities
{
	/// <summary>
	/// Holds static helpers only; it inherits the raw lookups HasLocalizedString and
	/// GetLocalizedString from StringTable and calls them unqualified.
	/// </summary>
	public class Localization : StringTable
	{
		/// <summary>
		/// Gender suffixes are appended to a base key by FindString, so a table can hold Key,
		/// Key_Female, Key_MaleFemale and Key_FemaleFemale side by side.
		/// </summary>
		private static readonly string kFemaleStringPostfix = "_Female";

		private static readonly string kMaleFemaleStringPostfix = "_MaleFemale";

		private static readonly string kFemaleFemaleStringPostfix = "_FemaleFemale";

		/// <summary>
		/// Species suffixes are appended by GetLocalizeSpeciesString according to the species read
		/// from the first parameter.
		/// </summary>
		private static readonly string kHorseStringPostfix = "_Horse";

		private static readonly string kDogStringPostfix = "_Dog";

		private static readonly string kCatStringPostfix = "_Cat";

		private static readonly string kDeerStringPostfix = "_Deer";

		private static readonly string kRaccoonStringPostfix = "_Raccoon";

		/// <summary>
		/// Fallback suffix tried after the specific species suffix, so a single Key_Pet entry can
		/// cover every non-human species that lacks its own entry.
		/// </summary>
		public static readonly string kGenericPetStringPostfix = "_Pet";

		/// <summary>
		/// Looked up on every access rather than cached, with no parameters, so the species step is
		/// skipped and only escapes are processed.
		/// </summary>
		public static string Ellipsis
		{
			get
			{
				return LocalizeString(false, "Ui/Caption/Global:Ellipsis", new object[0]);
			}
		}

		public static string Comma
		{
			get
			{
				return LocalizeString(false, "Ui/Caption/Global:Comma", new object[0]);
			}
		}

		/// <summary>
		/// Lets a caller ask the RecipeName token for the vegetarian name of a recipe; the token
		/// falls back to GenericName when the vegetarian name is empty.
		/// </summary>
		public struct VegitarianRecipieStruct
		{
			public Recipe recipe;

			public bool useVegitarianString;
		}

		public static bool HasLocalizationString(string entryKey)
		{
			return HasLocalizedString(entryKey);
		}

		public static bool HasLocalizationString(ulong entryKey)
		{
			return HasLocalizedString(entryKey);
		}

		/// <summary>
		/// Hash-key lookup; the text comes straight from the table, with no species or gender
		/// variant and no escape or token expansion.
		/// </summary>
		public static string LocalizeString(ulong stringKey)
		{
			return GetLocalizedString(stringKey);
		}

		/// <summary>
		/// Has no gender input, so no _Female style variant is tried; only a species variant or the
		/// plain key is used.
		/// </summary>
		public static string LocalizeString(string entryKey, params object[] parameters)
		{
			string localizedString;
			// When a species variant exists, entryKey is rewritten to that suffixed key, and that
			// rewritten key is what FillInTokens receives.
			if (!GetLocalizeSpeciesString(ref entryKey, out localizedString, parameters))
			{
				GetLocalizedString(entryKey, out localizedString);
			}
			// Male is passed, so {FA.x} style tokens never print and {MA.x} tokens always print.
			return FillInTokens(LocGenderType.Male, entryKey, localizedString, parameters);
		}

		/// <summary>
		/// Single-gender form: only the actor's gender is known, so FindString is never asked for
		/// the _MaleFemale or _FemaleFemale variants.
		/// </summary>
		public static string LocalizeString(bool isFemale, string entryKey, params object[] parameters)
		{
			string localizedString;
			if (!GetLocalizeSpeciesString(ref entryKey, out localizedString, parameters))
			{
				localizedString = FindString(isFemale, false, entryKey, parameters);
			}
			// The cast maps true to 1 and false to 0, the same bit layout that the array overload
			// below builds.
			var locGenderType = (LocGenderType)(isFemale ? 1 : 0);
			return FillInTokens(locGenderType, entryKey, localizedString, parameters);
		}

		/// <summary>
		/// Builds a bitmask with bit i set when isFemale[i] is true: {true,false} gives 1,
		/// {false,true} gives 2 and {true,true} gives 3. An empty array throws at isFemale[0]
		/// below.
		/// </summary>
		public static string LocalizeString(bool[] isFemale, string entryKey, params object[] parameters)
		{
			int locGenderTypeValue = 0;
			for (int i = 0; i < isFemale.Length; i++)
			{
				if (isFemale[i])
				{
					locGenderTypeValue += 1 << i;
				}
			}
			string localizedString;
			if (!GetLocalizeSpeciesString(ref entryKey, out localizedString, parameters))
			{
				// Only the first two flags pick the key variant; a third flag affects only the C
				// gender tokens through the mask.
				localizedString = FindString(
					isFemale[0],
					isFemale.Length > 1 ? isFemale[1] : false,
					entryKey,
					parameters);
			}

			return FillInTokens((LocGenderType)locGenderTypeValue, entryKey, localizedString, parameters);
		}

		/// <summary>
		/// Picks the most specific gender variant that exists and returns the text of the plain key
		/// when no variant matches.
		/// </summary>
		private static string FindString(bool actorIsFemale, bool targetIsFemale, string entryKey, params object[] parameters)
		{
			string localizedString;

			if (GetLocalizeSpeciesString(ref entryKey, out localizedString, parameters))
			{
				return localizedString;
			}
			// Lookup order for a female actor is _FemaleFemale (only when the target is female as
			// well), then _Female, then the target check below. For example, a female actor and a
			// female target with only Key and Key_MaleFemale defined yield Key_MaleFemale.
			if (actorIsFemale)
			{
				if (targetIsFemale)
				{
					if (GetLocalizedString(entryKey + kFemaleFemaleStringPostfix, out localizedString))
					{
						return localizedString;
					}
				}
				if (GetLocalizedString(entryKey + kFemaleStringPostfix, out localizedString))
				{
					return localizedString;
				}
			}
			// Reached for a male actor, or for a female actor whose variants were missing; a male
			// actor with a male target skips straight to the plain key.
			if (targetIsFemale && GetLocalizedString(entryKey + kMaleFemaleStringPostfix, out localizedString))
			{ // if the target IsFemale return the string with MaleFemale appended at the end of the key
				return localizedString;
			}
			// Any failure result of this final lookup is not checked; whatever GetLocalizedString
			// writes to localizedString is returned.
			GetLocalizedString(entryKey, out localizedString); // return the regular string
			return localizedString;
		}

		/// <summary>
		/// This method allows two genders to be passed in and compared with localized strings to that the correct string
		/// based on two (2) genders is selected from the string table. It can be passed either a sim or a bool representing
		/// gender.
		/// </summary>
		/// <param name="entryKey">The string table key</param>
		/// <param name="parameters">A sim or sims representing two genders.</param>
		public static string LocalizeGenderString(string entryKey, params object[] parameters)
		{
			// Requires at least two parameters, because elements 0 and 1 supply the two genders
			// that select the key variant.
			if (parameters.Length < 2)
			{
				throw new ArgumentException(
					"You must pass at least two parameters to this function.  The first being the sim or bool representing gender A.  The second be the sim or bool representing gender B. -Jane Roe");
			}
			// The whole parameter array is passed on unchanged, so the same Sims can also be used
			// by tokens such as {0.SimName}, and element 0 also drives the species lookup.
			return LocalizeString(
				new [] { ExtractGender(parameters[0]), ExtractGender(parameters[1]) }, entryKey, parameters);
		}

		/// <summary>
		/// Accepts an INameProxy, which reports its own gender, or a boxed bool; anything else,
		/// null included, throws ArgumentException.
		/// </summary>
		private static bool ExtractGender(object obj)
		{
			INameProxy nameProxy = obj as INameProxy;
			if (nameProxy != null)
			{
				return nameProxy.IsFemale;
			}

			if (obj is bool)
			{
				return (bool)obj;
			}

			throw new ArgumentException(
				"Gender parameter was not a INameProxy or a bool.  This is not supported. -Jane Roe");
		}

		/// <summary>
		/// Tests whether genderType shares any bit with the requested type, so a mask of 3
		/// satisfies both Female and MaleFemale. Any other type throws, which limits callers to the
		/// female-bit checks used by the gender tokens.
		/// </summary>
		private static bool CheckGenderType(LocGenderType gender, LocGenderType type)
		{
			switch (type)
			{
				case LocGenderType.Female:
				case LocGenderType.MaleFemale:
				case LocGenderType.MaleMaleFemale:
					return ((gender & type) != 0);
				default:
					throw new ArgumentException("This API only supports IsFemale Gender Types.-Jane Roe");
			}
		}

		/// <summary>
		/// Returns true and rewrites entryKey only when a species-specific or generic pet entry
		/// exists; humans, an empty parameter list and unrecognised first parameters leave the key
		/// untouched and return false.
		/// </summary>
		public static bool GetLocalizeSpeciesString(ref string entryKey, out string localizedString, params object[] parameters)
		{
			localizedString = string.Empty;
			if (parameters != null && parameters.Length > 0)
			{
				// Only parameters[0] is inspected, so a species carrier in any other position is
				// ignored.
				CASAgeGenderFlags speciesType = ExtractSpecies(parameters[0]);
				if (speciesType != CASAgeGenderFlags.Human && speciesType != CASAgeGenderFlags.None)
				{
					string tmpString = entryKey;
					// A non-human species that no case lists leaves tmpString equal to entryKey,
					// so the plain key itself is tried first and, if it exists, is returned as a
					// species match.
					switch (speciesType)
					{
						case CASAgeGenderFlags.Horse:
							tmpString += kHorseStringPostfix;
							break;
						case CASAgeGenderFlags.Dog:
						case CASAgeGenderFlags.LittleDog:
							tmpString += kDogStringPostfix;
							break;
						case CASAgeGenderFlags.Cat:
							tmpString += kCatStringPostfix;
							break;
						case CASAgeGenderFlags.Deer:
							tmpString += kDeerStringPostfix;
							break;
						case CASAgeGenderFlags.Raccoon:
							tmpString += kRaccoonStringPostfix;
							break;
					}
					// For a dog and the key K, this tries K_Dog first and then K_Pet; LittleDog
					// shares the _Dog suffix.
					if (GetLocalizedString(tmpString, out localizedString))
					{
						// Rewriting the caller's key matters because FillInTokens uses it as the
						// base for Variation keys and for the final HasLocalizedString check.
						entryKey = tmpString;
						return true;
					}

					tmpString = entryKey + kGenericPetStringPostfix;

					if (GetLocalizedString(tmpString, out localizedString))
					{
						entryKey = tmpString;
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Reads the species from a Sim through its SimDescription, from a SimDescription directly,
		/// or from a boxed CASAgeGenderFlags; anything else counts as None, which turns the species
		/// step off.
		/// </summary>
		private static CASAgeGenderFlags ExtractSpecies(object obj)
		{
			Sim sim = obj as Sim;
			if (sim != null)
			{
				return sim.SimDescription.Species;
			}
			
			SimDescription desc = obj as SimDescription;
			if (desc != null)
			{
				return desc.Species;
			}

			if (obj is CASAgeGenderFlags)
			{
				return (CASAgeGenderFlags)obj;
			}

			return CASAgeGenderFlags.None;
		}

		/// <summary>
		/// Resolves the species key from sim even when parameters does not carry that Sim; the text
		/// found here is discarded and only the rewritten key is kept.
		/// </summary>
		public static string LocalizeSpeciesString(object sim, bool isFemale, string entryKey, params object[] parameters)
		{
			string localizedString = string.Empty;
			GetLocalizeSpeciesString(ref entryKey, out localizedString, new [] { sim });

			// The species-suffixed key then becomes the base for the gender variants: K_Dog leads
			// to lookups of K_Dog_Female and so on. The species step also runs again on
			// parameters[0].
			return LocalizeString(isFemale, entryKey, parameters);
		}

		public static string LocalizeSpeciesString(object sim, bool[] isFemale, string entryKey, params object[] parameters)
		{
			string localizedString = string.Empty;
			GetLocalizeSpeciesString(ref entryKey, out localizedString, new [] { sim });

			return LocalizeString(isFemale, entryKey, parameters);
		}

		private static void LogLocalizationResult(string entryKey, string text, bool success)
		{
		}

		/// <summary>
		/// Works in two modes: text with no '{' gets escape processing only, while any other text
		/// goes through the token scanner. Unknown or malformed tokens produce no text and are
		/// passed to LogLocalizationResult with success false.
		/// </summary>
		internal static string FillInTokens(LocGenderType genderType, string entryKey, string localizeString, params object[] parameters)
		{
			StringBuilder finalString = new StringBuilder();
			// In the fast path, a backslash followed by n becomes a newline, a backslash followed
			// by ^ becomes a non-breaking space, and before any other character the backslash is
			// dropped and that character is kept: "a\qb" becomes "aqb".
			if (localizeString.IndexOf('{') < 0)
			{
				int i = 0;
				int newlineIndex = localizeString.IndexOf('\\', 0);
				while (newlineIndex >= 0 && newlineIndex < (localizeString.Length - 1))
				{
					// Copies the run between the previous escape and this backslash, leaving the
					// backslash itself out.
					finalString.Append(localizeString, i, newlineIndex - i);
					if (localizeString[newlineIndex + 1] == 'n')
					{
						finalString.Append('\n');
						// Skips over the n or ^ as well, so i resumes after the two-character
						// escape.
						newlineIndex++;
					}
					else if (localizeString[newlineIndex + 1] == '^')
					{
						finalString.Append('\u00A0');
						newlineIndex++;
					}
					i = newlineIndex + 1;
					newlineIndex = localizeString.IndexOf('\\', i);
				}
				// A backslash in the last position never enters the loop, so it is copied through
				// with this tail: "ab\" stays "ab\".
				if (i < localizeString.Length)
				{
					finalString.Append(localizeString, i, localizeString.Length - i);
				}
				string newString = (finalString.ToString());
				// Reports success according to whether the resolved key exists, not whether any
				// text was produced.
				LogLocalizationResult(entryKey, newString, HasLocalizedString(entryKey));

				return newString;
			}
			// The scanner walks one character at a time. Text outside braces is copied, text
			// inside is collected into token, and each closing brace resolves the collected token
			// and resets the state.
			bool inToken = false;
			StringBuilder token = new StringBuilder();
			for (int i = 0; i < localizeString.Length; i++)
			{
				if (localizeString[i] == '{')
				{
					// A second '{' inside an open token is dropped, and the token keeps
					// collecting; "{a{b}" resolves as the token "ab".
					if (inToken)
					{
						LogLocalizationResult(entryKey, localizeString, false);
					}
					else
					{
						inToken = true;
					}
				}
				else if (localizeString[i] == '}')
				{
					// A stray '}' outside a token is dropped from the output.
					if (!inToken)
					{
						LogLocalizationResult(entryKey, localizeString, false);
					}
					else
					{
						// Tokens with no period are named tokens that scan the parameters by type.
						// Tokens with periods are Variation.N, gender choices such as FA.text, or
						// index.action forms such as 0.SimName.
						string[] tokenItems = token.ToString().Split('.');
						if (tokenItems.Length == 1)
						{
							string controllingToken = tokenItems[0];
							switch (controllingToken)
							{
								// Each named lookup token expects exactly one parameter of its
								// type. A second match stops the scan after the first value has
								// already been appended.
								case "RecipeName":
									bool foundRecipe = false;
									foreach (object param in parameters)
									{
										// A plain Recipe prints its GenericName; the struct prints
										// GenericVegetarianName when flagged and falls back to
										// GenericName when that is empty.
										if ((param is Recipe) || (param is VegitarianRecipieStruct))
										{
											if (foundRecipe)
											{
												LogLocalizationResult(entryKey, localizeString, false);
												break;
											}
											foundRecipe = true;
											string name = string.Empty;
											var recipe = param as Recipe;
											if (recipe != null)
											{
												name = (param as Recipe).GenericName;
											}
											else
											{
												var strtRecipie = (VegitarianRecipieStruct)param;

												if (strtRecipie.useVegitarianString)
												{
													name = strtRecipie.recipe.GenericVegetarianName;
												}
												if (string.IsNullOrEmpty(name))
												{
													name = strtRecipie.recipe.GenericName;
												}
											}
											finalString.Append(name);
										}
									}
									if (!foundRecipe)
									{
										LogLocalizationResult(entryKey, localizeString, false);
									}
									break;
								// Ingredient objects provide their own localized name, while
								// IngredientData provides its Name property; both count toward the
								// single allowed match.
								case "IngredientName":
									bool foundIngredient = false;
									foreach (object param in parameters)
									{
										if ((param is Ingredient) || (param is IngredientData))
										{
											if (foundIngredient)
											{
												LogLocalizationResult(entryKey, localizeString, false);
												break;
											}
											if (param is Ingredient)
											{
												foundIngredient = true;
												finalString.Append((param as Ingredient).GetLocalizedName());
											}
											else if (param is IngredientData)
											{
												foundIngredient = true;
												finalString.Append((param as IngredientData).Name);
											}
										}
									}
									if (!foundIngredient)
									{
										LogLocalizationResult(entryKey, localizeString, false);
									}
									break;
								// FishData holds a string key that is localized here through the
								// single-argument overload, so that key may itself select a
								// species variant or contain tokens.
								case "FishName":
									bool foundFish = false;
									foreach (object param in parameters)
									{
										if ((param is Fish) || (param is FishData))
										{
											if (foundFish)
											{
												LogLocalizationResult(entryKey, localizeString, false);
												break;
											}
											if (param is Fish)
											{
												foundFish = true;
												finalString.Append((param as Fish).GetLocalizedName());
											}
											else if (param is FishData)
											{
												foundFish = true;
												finalString.Append(LocalizeString((param as FishData).StringKeyName));
											}
										}
									}
									if (!foundFish)
									{
										LogLocalizationResult(entryKey, localizeString, false);
									}
									break;
								// Unlike the recipe, ingredient and fish tokens, this token and
								// the time tokens below do not report anything when no matching
								// parameter is found; they just produce no text.
								case "RabbitHoleName":
									bool foundRabbithole = false;
									foreach (object param in parameters)
									{
										if (param is RabbitHole)
										{
											if (foundRabbithole)
											{
												LogLocalizationResult(entryKey, localizeString, false);
												break;
											}
											foundRabbithole = true;
											finalString.Append((param as RabbitHole).CatalogName);
										}
									}
									break;
								case "AbsoluteTime":
									bool foundAbsoluteTime = false;
									foreach (object param in parameters)
									{
										if (param is AbsoluteTime)
										{
											if (foundAbsoluteTime)
											{
												LogLocalizationResult(entryKey, localizeString, false);
												break;
											}
											foundAbsoluteTime = true;
											finalString.Append(SimClockUtils.GetText((param as AbsoluteTime).TimeValue));
										}
									}
									break;
								case "AbsoluteTimeEnd":
									bool foundAbsoluteTimeEnd = false;
									foreach (object param in parameters)
									{
										if (param is AbsoluteTimeEnd)
										{
											if (foundAbsoluteTimeEnd)
											{
												LogLocalizationResult(entryKey, localizeString, false);
												break;
											}
											foundAbsoluteTimeEnd = true;
											finalString.Append(SimClockUtils.GetText((param as AbsoluteTimeEnd).TimeValue));
										}
									}
									break;
								case "RelativeTime":
									bool foundTimeSpanOffset = false;
									foreach (object param in parameters)
									{
										if (param is RelativeTime)
										{
											if (foundTimeSpanOffset)
											{
												LogLocalizationResult(entryKey, localizeString, false);
												break;
											}
											foundTimeSpanOffset = true;
											finalString.Append(SimClockUtils.GetTextRelative((param as RelativeTime).TimeValue, false));
										}
									}
									break;
								case "RelativeTimeShort":
									bool foundTimeSpanOffsetShort = false;
									foreach (object param in parameters)
									{
										if (param is RelativeTimeShort)
										{
											if (foundTimeSpanOffsetShort)
											{
												LogLocalizationResult(entryKey, localizeString, false);
												break;
											}
											foundTimeSpanOffsetShort = true;
											finalString.Append(SimClockUtils.GetTextRelative((param as RelativeTimeShort).TimeValue, true));
										}
									}
									break;
								// Builds the relationship key from the LTR table: "Female" is
								// inserted before LTRName when the target is female, and the
								// actor's gender then picks the variant through FindString.
								case "RelationshipLevel":
									bool foundLTR = false;
									foreach (object param in parameters)
									{
										if (param is LTRType)
										{
											var ltr = param as LTRType;
											if (!foundLTR)
											{
												foundLTR = true;
												if (ltr.TargetIsFemale)
												{
													finalString.Append(LocalizeString(ltr.ActorIsFemale,
																					  "Gameplay/Excel/Socializing/LTR:Female" +
																					  (param as LTRType).LTRName));
												}
												else
												{
													finalString.Append(LocalizeString(ltr.ActorIsFemale,
																					  "Gameplay/Excel/Socializing/LTR:" +
																					  (param as LTRType).LTRName));
												}
											}
											else
											{
												LogLocalizationResult(entryKey, localizeString, false);
												break;
											}
										}
									}
									break;
								case "DateAndTime":
									bool foundDate = false;
									foreach (object param in parameters)
									{
										if (param is DateAndTime)
										{
											if (foundDate)
											{
												LogLocalizationResult(entryKey, localizeString, false);
												break;
											}
											foundDate = true;
											var time = (DateAndTime)param;
											string time2 = SimClockUtils.GetTimeAsText(time.Ticks);
											finalString.Append(time2);
										}
									}
									break;
								// Fallback chain: the world's name key, then the save name, then a
								// fixed caption when GameUtils.IsFutureWorld is true, and finally
								// a fixed default world name key.
								case "TownName":
									if (!string.IsNullOrEmpty(World.GetWorldNameKey()))
									{
										string location = LocalizeString(World.GetWorldNameKey());
										finalString.Append(location);
									}
									else if (!string.IsNullOrEmpty(Responder.Instance.OptionsModel.SaveName))
									{
										string name = Responder.Instance.OptionsModel.SaveName;
										// Removes the last extension: "MyTown.sav" becomes
										// "MyTown". A period at index 0 is left alone, so ".sav"
										// stays whole.
										int index = name.LastIndexOf('.');
										if (index > 0)
										{
											name = name.Substring(0, index);
										}
										finalString.Append(name);
									}
									else if (GameUtils.IsFutureWorld())
									{
										finalString.Append(LocalizeString("Ui/Caption/Global/WorldName/EP11:FutureWorld"));
									}
									else
									{
										finalString.Append(LocalizeString("World/Pleasant_Valley/WorldDescription:Name"));
									}
									break;
								case "Username":
									finalString.Append(OnlineFeatures.GetPersonaName());
									break;
								case "OpOwner":
								case "OpTarget":
								case "OpTargetFirstName":
								case "OpSource":
								case "OpSourceFirstName":
								case "OpSourceVenue":
								case "OpSetupObject":
								case "OpNumItemsGoal":
								case "OpNumItemsCurrent":
								case "OpItemQuality":
								case "OpItemWorth":
								case "OpNumEventsGoal":
								case "OpNumEventsCurrent":
								case "OpEventTimeGoal":
								case "OpEventTimeCurrent":
								case "OpRequiredObject":
								case "OpTimeStart":
								case "OpTimeEnd":
								case "OpBandName":
								case "OpTargetInteractionLengthInHours":
									// Opportunity tokens need exactly one Opportunity among the
									// parameters; a false result covers a missing opportunity, a
									// second opportunity and data the token cannot be resolved
									// from.
									if (!LocalizeOpportunityToken(entryKey, tokenItems[0], finalString, parameters))
									{
										LogLocalizationResult(entryKey, localizeString, false);
									}
									break;
								case "DnPInputNumber":
								case "DnPOwner":
								case "DnPOwnerFullName":
								case "DnPSubject":
								case "DnPSubjectFullName":
									// Dream tokens follow the same single-parameter rule, with
									// ActiveDreamNode in place of Opportunity.
									if (!LocalizeDnPToken(entryKey, tokenItems[0], finalString, parameters))
									{
										LogLocalizationResult(entryKey, localizeString, false);
									}
									break;
								default:
									// Unlisted names are split on underscores. BPrint_... tokens
									// are looked up whole in the blueprint table, and
									// BPrintDimensions_2_3 yields dim1 = 2 and dim2 = 3, which
									// become parameters of the dimensions string.
									string[] parsed = tokenItems[0].Split('_');
									switch (parsed[0])
									{
										case "BPrint":
											finalString.Append(LocalizeString("Gameplay/Objects/Blueprints:" + tokenItems[0]));
											break;
										case "BPrintDimensions":
											int dim1;
											int dim2;
											// When either dimension fails to parse, the token
											// produces no text and no failure is reported.
											if (int.TryParse(parsed[1], out dim1) && int.TryParse(parsed[2], out dim2))
											{
												finalString.Append(LocalizeString("Gameplay/Objects/Blueprints:BPrintDimensions", dim1, dim2));
											}
											break;
										default:
											LogLocalizationResult(entryKey, localizeString, false);
											break;
									}
									break;
							}
						}
						else if (tokenItems.Length >= 2)
						{
							// Variation.N picks a numbered sibling key: with the key Foo and
							// {Variation.3}, RandomUtil.GetInt(1, 3) might return 2, giving Foo_2.
							// The gender bits choose that key's gender variant.
							if (tokenItems[0] == "Variation")
							{
								int randomInt = int.Parse(tokenItems[1]);
								string newEntryKey = entryKey + "_" + RandomUtil.GetInt(1, randomInt);
								string result = FindString(((genderType & LocGenderType.Female) != LocGenderType.None),
														   ((genderType & LocGenderType.MaleFemale) != LocGenderType.None),
														   newEntryKey,
														   parameters);
								// Returns the expansion of the chosen sibling instead of this
								// string, so any text already built here and everything after the
								// token is discarded.
								return FillInTokens(genderType, newEntryKey, result, parameters);
							}
							if (tokenItems[0].Length > 0)
							{
								// Gender choice tokens start with M or F; an index token such as
								// 0.SimName begins with a digit, so it never reaches this branch.
								if (tokenItems[0][0] == 'M' || tokenItems[0][0] == 'F')
								{
									if (tokenItems.Length > 2)
									{
										// Rejoins the pieces that the split on periods separated,
										// so "{FA.a.b}" prints "a.b" and the chosen text may
										// contain periods.
										for (int tokenIndex = 2; tokenIndex < tokenItems.Length; tokenIndex++)
										{
											tokenItems[1] = tokenItems[1] + "." + tokenItems[tokenIndex];
										}
									}
									switch (tokenItems[0])
									{
										// M tokens print when the tested bit is clear and F tokens
										// print when it is set. A tests the actor bit (Female), B
										// tests the target bit (MaleFemale) and C tests the
										// MaleMaleFemale bit.
										case "MA":
											if (CheckGenderType(genderType, LocGenderType.Female))
											{
												break;
											}
											finalString.Append(tokenItems[1]);
											break;
										case "FA":
											if (!CheckGenderType(genderType, LocGenderType.Female))
											{
												break;
											}
											finalString.Append(tokenItems[1]);
											break;
										case "MB":
											if (CheckGenderType(genderType, LocGenderType.MaleFemale))
											{
												break;
											}
											finalString.Append(tokenItems[1]);
											break;
										case "FB":
											if (!CheckGenderType(genderType, LocGenderType.MaleFemale))
											{
												break;
											}
											finalString.Append(tokenItems[1]);
											break;
										case "MC":
											if (CheckGenderType(genderType, LocGenderType.MaleMaleFemale))
											{
												break;
											}
											finalString.Append(tokenItems[1]);
											break;
										case "FC":
											if (!CheckGenderType(genderType, LocGenderType.MaleMaleFemale))
											{
												break;
											}
											finalString.Append(tokenItems[1]);
											break;
										default:
											LogLocalizationResult(entryKey, localizeString, false);
											break;
									}
									// Resets the token state here because continue skips the
									// shared reset at the end of the '}' handling.
									inToken = false;
									token.Length = 0;
									continue;
								}
							}
							if (tokenItems.Length > 2)
							{
								LogLocalizationResult(entryKey, localizeString, false);
							}
							// Every remaining dotted token is an index into parameters: {1.Money}
							// reads parameters[1]. A non-number or an out-of-range index drops the
							// token.
							int parameterIndex = ParserFunctions.ParseInt(tokenItems[0], -1);
							if ((parameterIndex < 0) || (parameterIndex >= parameters.Length))
							{
								LogLocalizationResult(entryKey, localizeString, false);
								inToken = false;
								token.Length = 0;
								continue;
							}
							// With more than two pieces the failure is reported above but the
							// token is still resolved using only the first two pieces.
							object parameter = parameters[parameterIndex];
							string action = tokenItems[1];
							switch (action)
							{
								case "SimName":

										// Any INameProxy prints its full name, and a plain string
										// parameter is printed as given.
										var simNameHolder = parameter as INameProxy;
										if (simNameHolder != null)
										{
											finalString.Append(simNameHolder.FullName);
										}
										else if (parameter is string)
										{
											finalString.Append(parameter as string);
										}
										else
										{
											LogLocalizationResult(entryKey, localizeString, false);
										}

										break;
								case "SimFirstName":
									var simFirstNameHolder = parameter as INameProxy;
									if (simFirstNameHolder != null)
									{
										finalString.Append(simFirstNameHolder.FirstName);
									}
									else
									{
										LogLocalizationResult(entryKey, localizeString, false);
									}
									break;
								case "SimLastName":
									var simLastNameHolder = parameter as INameProxy;
									if (simLastNameHolder != null)
									{
										// A Sim whose description has IsEP11Bot set prints its
										// first name where the last name is requested; other name
										// holders print LastName.
										var sim = parameter as Sim;
										if (sim != null && sim.SimDescription.IsEP11Bot)
										{
											finalString.Append(simLastNameHolder.FirstName);
										}
										else
										{
											finalString.Append(simLastNameHolder.LastName);
										}
									}
									else
									{
										LogLocalizationResult(entryKey, localizeString, false);
									}
									break;
								// A Sim supplies its Occupation directly, while a SimDescription
								// goes through its CareerManager; without an occupation the token
								// produces no text.
								case "SimCareerLevel":
									if (parameter is Sim)
									{
										var sim = parameter as Sim;
										Occupation career = sim.Occupation;
										if (career != null)
										{
											finalString.Append(career.CurLevelJobTitle);
										}
										else
										{
											LogLocalizationResult(entryKey, localizeString, false);
										}
									}
									else if (parameter is SimDescription)
									{
										var sim = parameter as SimDescription;
										Occupation career = sim.CareerManager.Occupation;
										if (career != null)
										{
											finalString.Append(career.CurLevelJobTitle);
										}
										else
										{
											LogLocalizationResult(entryKey, localizeString, false);
										}
									}
									else
									{
										LogLocalizationResult(entryKey, localizeString, false);
									}
									break;
								case "ObjectName":
									if (parameter is GameObject)
									{
										finalString.Append((parameter as GameObject).CatalogName);
									}
									else
									{
										LogLocalizationResult(entryKey, localizeString, false);
									}
									break;
								case "Number":
									// Any built-in numeric type is accepted and rounded to two
									// decimals before formatting: 3.14159 is printed from 3.14.
									if ((parameter is int) || (parameter is uint) || (parameter is long) || (parameter is ulong) ||
										(parameter is short) || (parameter is ushort) || (parameter is float) || (parameter is double) ||
										(parameter is decimal) || (parameter is byte) || (parameter is sbyte))
									{
										double result = Convert.ToDouble(parameter);
										result = Math.Round(result, 2);
										finalString.Append(EAText.GetNumberString(result));
									}
									else
									{
										LogLocalizationResult(entryKey, localizeString, false);
									}
									break;
								case "Money":
									// Only int, uint and float are accepted, and the amount is
									// passed to EAText.GetMoneyString as an int.
									if ((parameter is int) || (parameter is uint) || (parameter is float))
									{
										int intResult = Convert.ToInt32(parameter);
										if (parameter is float)
										{
											// A float with a fractional part is rejected after
											// conversion, so 12.5f prints nothing while 12f prints
											// as 12.
											if (Math.Ceiling((float)parameter) != Math.Floor((float)parameter))
											{
												LogLocalizationResult(entryKey, localizeString, false);
												break;
											}
										}
										finalString.Append(EAText.GetMoneyString(intResult));
									}
									else
									{
										LogLocalizationResult(entryKey, localizeString, false);
									}
									break;
								case "String":
									// A null parameter is accepted silently and prints nothing;
									// any non-string value is reported as a failure.
									if ((parameter != null) && !(parameter is string))
									{
										LogLocalizationResult(entryKey, localizeString, false);
									}
									else
									{
										if (parameter == null)
										{
											break;
										}
										finalString.Append(parameter as string);
									}
									break;
								case "DateAndTime":
									// System.DateTime prints with ToShortDateString, which follows
									// the current culture, while the game's DateAndTime prints
									// through SimClockUtils from its Ticks.
									if ((parameter is System.DateTime) || (parameter is DateAndTime))
									{
										bool useDateTime = parameter is System.DateTime;
										if (useDateTime)
										{
											var dateAndTime2 = (System.DateTime)parameter;
											finalString.Append(dateAndTime2.ToShortDateString());
										}
										else
										{
											var dateAndTime = (DateAndTime)parameter;
											string time = (SimClockUtils.GetTimeAsText(dateAndTime.Ticks));
											finalString.Append(time);
										}
									}
									else
									{
										LogLocalizationResult(entryKey, localizeString, false);
									}
									break;
								case "Days":
									if ((parameter is uint) || (parameter is int))
									{
										int days = Convert.ToInt32(parameter);
										if (days < 0)
										{
											LogLocalizationResult(entryKey, localizeString, false);
										}
										else
										{
											// Day counts are converted at 1440 per day before
											// formatting, so 2 days passes 2880 to
											// GetTextRelative. Hours below use 60 per hour, and
											// minutes pass through unchanged.
											finalString.Append(SimClockUtils.GetTextRelative((days * 1440f), false));
										}
									}
									else
									{
										LogLocalizationResult(entryKey, localizeString, false);
									}
									break;
								case "Hours":
									if ((parameter is uint) || (parameter is int))
									{
										int hours = Convert.ToInt32(parameter);
										if (hours < 0)
										{
											LogLocalizationResult(entryKey, localizeString, false);
										}
										else
										{
											finalString.Append(SimClockUtils.GetTextRelative((hours * 60f), false));
										}
									}
									else
									{
										LogLocalizationResult(entryKey, localizeString, false);
									}
									break;
								case "Minutes":
									if ((parameter is uint) || (parameter is int))
									{
										int minutes = Convert.ToInt32(parameter);
										if (minutes < 0)
										{
											LogLocalizationResult(entryKey, localizeString, false);
										}
										else
										{
											finalString.Append(SimClockUtils.GetTextRelative(minutes, false));
										}
									}
									else
									{
										LogLocalizationResult(entryKey, localizeString, false);
									}
									break;
								case "HourOfDay":
									// Accepts int or float and formats the value as a clock time
									// through SimClockUtils.GetText.
									if ((parameter is int) || (parameter is float))
									{
										finalString.Append(SimClockUtils.GetText(Convert.ToSingle(parameter)));
									}
									else
									{
										LogLocalizationResult(entryKey, localizeString, false);
									}
									break;
								default:
									LogLocalizationResult(entryKey, localizeString, false);
									break;
							}
						}
						else
						{
							LogLocalizationResult(entryKey, localizeString, false);
						}
						// Shared reset after every token that did not already continue, so the
						// next '{' starts a new, empty token.
						inToken = false;
						token.Length = 0;
					}
				}
				else if (inToken)
				{
					token.Append(localizeString[i]);
				}
				else if ((i != (localizeString.Length - 1)) && (localizeString[i] == '\\'))
				{
					// Same escape rules as the fast path: a backslash before a character other
					// than n or ^ is dropped and that character is copied on the next iteration,
					// and a trailing backslash falls through to be copied.
					if (localizeString[i + 1] == 'n')
					{
						finalString.Append('\n');
						i++;
					}
					else if (localizeString[i + 1] == '^')
					{
						finalString.Append('\u00A0');
						i++;
					}
				}
				else
				{
					finalString.Append(localizeString[i]);
				}
			}

			// A token left open at the end of the text is discarded along with its collected
			// characters.
			if (inToken)
			{
				LogLocalizationResult(entryKey, localizeString, false);
			}

			string ret = (finalString.ToString());
			// As in the fast path, success depends on whether the possibly species-suffixed key
			// exists.
			LogLocalizationResult(entryKey, ret, HasLocalizedString(entryKey));

			return ret;
		}

		/// <summary>
		/// Finds the single Opportunity among the parameters and appends the value for tokenString.
		/// Returns false when none is present or when the token cannot be resolved from it.
		/// </summary>
		private static bool LocalizeOpportunityToken(string entryKey, string tokenString, StringBuilder finalString, object[] parameters)
		{
			bool result = false;
			foreach (object param in parameters)
			{
				var opportunity = param as Opportunity;
				if (opportunity != null)
				{
					// A second Opportunity returns false, although the first one's text has
					// already been appended to finalString.
					if (result)
					{
						return false;
					}
					result = true;
					switch (tokenString)
					{
						case "OpOwner":
							if (opportunity.Actor == null)
							{
								return false;
							}
							finalString.Append(opportunity.Actor.SimDescription.FirstName);
							break;
						case "OpTarget":
							finalString.Append(opportunity.GetTargetName());
							break;
						case "OpTargetFirstName":
							string firstName = opportunity.GetTargetFirstName();
							if (string.IsNullOrEmpty(firstName))
							{
								return false;
							}
							finalString.Append(firstName);
							break;
						case "OpSource":
							if (opportunity.SourceObject == null)
							{
								return false;
							}
							finalString.Append(opportunity.SourceObject.GetLocalizedName());
							break;
						case "OpSourceFirstName":
							var simSourceObject = opportunity.SourceObject as Sim;
							if (simSourceObject == null)
							{
								return false;
							}
							finalString.Append(simSourceObject.SimDescription.FirstName);
							break;
						case "OpSourceVenue":
							var alotObject = opportunity.SourceObject as Lot;
							if (alotObject == null)
							{
								return false;
							}
							finalString.Append(alotObject.Name);
							break;
						case "OpSetupObject":
							if (opportunity.SetupObject == null)
							{
								return false;
							}
							finalString.Append(opportunity.SetupObject.GetLocalizedName());
							break;
						case "OpNumItemsGoal":
							// The required item tokens only work when the opportunity lists
							// exactly one required item; zero items, several items or a null list
							// all return false.
							if ((opportunity.SharedData.mRequiredItems == null) || (opportunity.SharedData.mRequiredItems.Count != 1))
							{
								return false;
							}
							finalString.Append(LocalizationHelper.Number(opportunity.SharedData.mRequiredItems[0].mTargetInteractionNumberItemsRequired));
							break;
						case "OpNumItemsCurrent":
							if ((opportunity.SharedData.mRequiredItems == null) || (opportunity.SharedData.mRequiredItems.Count != 1))
							{
								return false;
							}
							finalString.Append(LocalizationHelper.Number(opportunity.NumValidTurnInItemsInInventory(0)));
							break;
						case "OpItemQuality":
							if ((opportunity.SharedData.mRequiredItems == null) || (opportunity.SharedData.mRequiredItems.Count != 1))
							{
								return false;
							}
							finalString.Append(QualityHelper.GetQualityLocalizedString(opportunity.SharedData.mRequiredItems[0].mTargetInteractionItemRequiredQuality));
							break;
						case "OpItemWorth":
							if ((opportunity.SharedData.mRequiredItems == null) || (opportunity.SharedData.mRequiredItems.Count != 1))
							{
								return false;
							}
							finalString.Append(LocalizationHelper.Money(opportunity.SharedData.mRequiredItems[0].mTargetInteractionItemRequiredValue));
							break;
						// Goal and current values come from Total and CurrentTotal on a
						// TotaledOpportunity, or from TotalCount and CurrentCount on a
						// CountedOpportunity, whichever type the opportunity is.
						case "OpEventTimeGoal":
						case "OpNumEventsGoal":
							var timedevent = opportunity as TotaledOpportunity;
							if (timedevent != null)
							{
								finalString.Append(LocalizationHelper.Number(timedevent.Total));
								break;
							}
							var totalevent = opportunity as CountedOpportunity;
							if (totalevent != null)
							{
								finalString.Append(LocalizationHelper.Number(totalevent.TotalCount));
								break;
							}
							return false;
						case "OpNumEventsCurrent":
						case "OpEventTimeCurrent":
							var currentTimedevent = opportunity as TotaledOpportunity;
							if (currentTimedevent != null)
							{
								finalString.Append(LocalizationHelper.Number(currentTimedevent.CurrentTotal));
								break;
							}
							var currentTotalevent = opportunity as CountedOpportunity;
							if (currentTotalevent != null)
							{
								finalString.Append(LocalizationHelper.Number(currentTotalevent.CurrentCount));
								break;
							}
							return false;
						case "OpRequiredObject":
							if ((opportunity.SharedData.mRequiredItems == null) || (opportunity.SharedData.mRequiredItems.Count != 1))
							{
								return false;
							}
							finalString.Append(opportunity.SharedData.mRequiredItems[0].mCollectibleName);
							break;
						case "OpTimeStart":
							finalString.Append(SimClockUtils.GetText(opportunity.TargetInteractionStartTime));
							break;
						case "OpTimeEnd":
							finalString.Append(SimClockUtils.GetText(opportunity.TargetInteractionEndTime));
							break;
						case "OpBandName":
							RockBand skill = opportunity.Actor.SkillManager.GetSkill<RockBand>(SkillNames.RockBand);
							if (skill != null && skill.HasBandInfo())
							{
								finalString.Append(skill.BandName());
								break;
							}
							return false;
						case "OpTargetInteractionLengthInHours":
							// The stored length is divided by 60 before formatting, so 90 prints
							// as 1.5.
							finalString.Append(LocalizationHelper.Number(opportunity.TargetInteractionLength / 60f));
							break;
						default:
							return false;
					}
				}
			}

			// Reached only after a full scan, so true means exactly one Opportunity was present
			// and its token was appended.
			if (!result)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Mirrors LocalizeOpportunityToken for a single ActiveDreamNode; owner tokens print the
		/// owner's first or full name, and subject tokens ask the node for a short or full subject
		/// name.
		/// </summary>
		private static bool LocalizeDnPToken(string entryKey, string tokenString, StringBuilder finalString, object[] parameters)
		{
			bool result = false;
			foreach (object param in parameters)
			{
				var active = param as ActiveDreamNode;
				if (active != null)
				{
					if (result)
					{
						return false;
					}
					result = true;
					switch (tokenString)
					{
						case "DnPInputNumber":
							finalString.Append(LocalizationHelper.Number(active.InputNumber));
							break;
						case "DnPOwner":
							finalString.Append(active.Owner.FirstName);
							break;
						case "DnPOwnerFullName":
							finalString.Append(active.Owner.FullName);
							break;
						case "DnPSubject":
							finalString.Append(active.GetLocalizedSubjectName(false));
							break;
						case "DnPSubjectFullName":
							finalString.Append(active.GetLocalizedSubjectName(true));
							break;
						// An unrecognised token still counts as success when a node is present, so
						// it prints nothing and no failure is reported for it.
						default:
							break;
					}
				}
			}

			if (!result)
			{
				return false;
			}

			return true;
		}
	}
}
