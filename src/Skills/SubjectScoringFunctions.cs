/*
 * Photo-subject scoring predicates: each public function reads the string arguments Arg0 to Arg3
 * of a SubjectDefinition, filters the entities in the shot that SubjectScoringHelper supplies, and
 * returns a SubjectScoringFunctionResult. That result holds the matching entities as key objects,
 * or a plain score for functions that test world state. Bad arguments go to ReportError, and most
 * of those functions then return an empty result. Private helpers share the per-sim tests between
 * variants that differ only in a predicate or a flag. The Op_ functions and KeyObjectCount
 * re-enter helper.Score on other subjects and merge the results.
 */
using System;
using System.Collections.Generic;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Skills
{
	/// <summary>
	/// Stateless container: nothing is cached between calls, so every call rescans the helper's
	/// entities. Most public methods share the (SubjectDefinition, SubjectScoringHelper) signature.
	/// SharedInteractionNamed and AtLeastOneHelper take extra parameters.
	/// </summary>
	public static class SubjectScoringFunctions
	{
		/// <summary>
		/// Both overloads have empty bodies. The caller's own early return decides what happens on
		/// bad input, and nothing is logged or thrown here.
		/// </summary>
		public static void ReportError(string func, string msg, SubjectDefinition definition)
		{
		}

		public static void ReportError(string func, string msg)
		{
		}

		/// <summary>
		/// Yields a constant score that does not depend on any entity. NegativeInfinity is passed
		/// as the parse default and then checked, so a failed parse produces an empty result. For
		/// example, Arg0 "0.5" gives a result constructed with 0.5.
		/// </summary>
		public static SubjectScoringFunctionResult FixedScore(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			float num = ParserFunctions.ParseFloat(definition.Arg0, float.NegativeInfinity);
			if (num == float.NegativeInfinity)
			{
				ReportError("FixedScore", "Arg0 should be a decimal number.");
				return new SubjectScoringFunctionResult();
			}
			return new SubjectScoringFunctionResult(num);
		}

		/// <summary>
		/// Matches only when the number of human sims in the shot equals Arg0 exactly. It then adds
		/// every one of those sims as a key object. With Arg0 "2" and three humans, the returned
		/// result has no key objects.
		/// </summary>
		public static SubjectScoringFunctionResult ExactSimCount(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			// -1 is the failure sentinel, so any negative or unparsable Arg0 is rejected by the
			// check below.
			int num = ParserFunctions.ParseInt(definition.Arg0, -1);
			if (num < 0)
			{
				ReportError("ExactSimCount", "Arg0 should be a non-negative integer.");
				return new SubjectScoringFunctionResult();
			}
			List<ScreenGrabEntity> entities = helper.GetEntities(delegate (global::Sims3.Gameplay.Actors.Sim s)
			{
				return s.IsHuman;
			});
			// On a mismatch, the result built at the top is returned untouched, with no key
			// objects. Arg0 "0" with no humans present takes the match branch but also adds
			// nothing.
			if (entities.Count == num)
			{
				foreach (ScreenGrabEntity item in entities)
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
				return subjectScoringFunctionResult;
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Keeps sims of any species listed in Arg0 to Arg3. Every listed value must parse and pass
		/// the mask test, otherwise nothing is returned. Pets are included, because the entity
		/// query has no human filter.
		/// </summary>
		public static SubjectScoringFunctionResult SpeciesOr(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			global::Sims3.SimIFace.CAS.CASAgeGenderFlags result = global::Sims3.SimIFace.CAS.CASAgeGenderFlags.None;
			string[] array = new string[4]
			{
				definition.Arg0,
				definition.Arg1,
				definition.Arg2,
				definition.Arg3
			};
			List<global::Sims3.SimIFace.CAS.CASAgeGenderFlags> list = new List<global::Sims3.SimIFace.CAS.CASAgeGenderFlags>();
			for (int i = 0; i < array.Length; i++)
			{
				string text = array[i];
				// The first null or empty argument ends parsing, so arguments after a gap are
				// ignored. Arg0 "X", Arg1 "", Arg2 "Y" only tests X.
				if (string.IsNullOrEmpty(text))
				{
					break;
				}
				if (!ParserFunctions.TryParseEnum(text, out result, global::Sims3.SimIFace.CAS.CASAgeGenderFlags.None))
				{
					ReportError("SpeciesOr", "Arg" + i + " should be an element of the CASAgeGenderFlags enum.");
					return new SubjectScoringFunctionResult();
				}
				// Rejects any parsed value with a bit outside the mask 0xCF00. A value whose set
				// bits all lie inside the mask passes unchanged.
				if ((0xCF00 & (uint)result) != (uint)result)
				{
					ReportError("SpeciesOr", "Arg" + i + " is not a species from the CASAgeGenderFlags enum.");
					return new SubjectScoringFunctionResult();
				}
				list.Add(result);
			}
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.GetEntities<global::Sims3.Gameplay.Actors.Sim>();
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Actors.Sim sim = item.GetObject() as global::Sims3.Gameplay.Actors.Sim;
				// AddKeyObject is called once per matching list entry. Listing the same species
				// twice therefore calls it twice for the same sim.
				foreach (global::Sims3.SimIFace.CAS.CASAgeGenderFlags item2 in list)
				{
					if (sim.SimDescription.Species == item2)
					{
						subjectScoringFunctionResult.AddKeyObject(item);
					}
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Same flag test as SimFlagsOr, but the candidates are restricted to sims whose IsPet is
		/// true.
		/// </summary>
		public static SubjectScoringFunctionResult SimFlagsOrPetsOnly(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			return SimFlagsOrTest(definition, helper, delegate (global::Sims3.Gameplay.Actors.Sim s)
			{
				return s.IsPet;
			});
		}

		/// <summary>
		/// Flag test restricted to human sims.
		/// </summary>
		public static SubjectScoringFunctionResult SimFlagsOr(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			return SimFlagsOrTest(definition, helper, delegate (global::Sims3.Gameplay.Actors.Sim s)
			{
				return s.IsHuman;
			});
		}

		/// <summary>
		/// ORs Arg0 to Arg3 into one flag mask. A sim that passes matchFunction matches when its
		/// SimFlags share at least one bit with that mask. Only Arg0 is mandatory. Arg1 to Arg3
		/// that fail to parse are skipped without an error.
		/// </summary>
		private static SubjectScoringFunctionResult SimFlagsOrTest(SubjectDefinition definition, SubjectScoringHelper helper, Predicate<global::Sims3.Gameplay.Actors.Sim> matchFunction)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			global::Sims3.SimIFace.CAS.CASAgeGenderFlags result;
			if (!ParserFunctions.TryParseEnum(definition.Arg0, out result, global::Sims3.SimIFace.CAS.CASAgeGenderFlags.Adult))
			{
				ReportError("SimFlags", "Arg0 should be an element of the CASAgeGenderFlags enum.");
				return subjectScoringFunctionResult;
			}
			if (ParserFunctions.TryParseEnum(definition.Arg1, out global::Sims3.SimIFace.CAS.CASAgeGenderFlags result2, global::Sims3.SimIFace.CAS.CASAgeGenderFlags.Adult))
			{
				// Accumulating with OR widens the test. Each extra argument adds more sims that
				// can match; it never narrows the set.
				result |= result2;
			}
			if (ParserFunctions.TryParseEnum(definition.Arg2, out result2, global::Sims3.SimIFace.CAS.CASAgeGenderFlags.Adult))
			{
				result |= result2;
			}
			if (ParserFunctions.TryParseEnum(definition.Arg3, out result2, global::Sims3.SimIFace.CAS.CASAgeGenderFlags.Adult))
			{
				result |= result2;
			}
			List<ScreenGrabEntity> entities = helper.GetEntities(matchFunction);
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Actors.Sim sim = item.GetObject() as global::Sims3.Gameplay.Actors.Sim;
				// The mask is cast to uint to match SimFlags. A zero overlap excludes the sim, so
				// a mask of zero bits would match nobody.
				if ((sim.SimDescription.SimFlags & (uint)result) != 0)
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Keeps human sims whose Service is set and whose ServiceType equals the parsed Arg0. Sims
		/// with no Service are skipped before the comparison.
		/// </summary>
		public static SubjectScoringFunctionResult SimOfService(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			if (!ParserFunctions.TryParseEnum(definition.Arg0, out global::Sims3.Gameplay.Services.ServiceType result, global::Sims3.Gameplay.Services.ServiceType.None))
			{
				ReportError("SimOfService", "Arg0 should be an element of the ServiceType enum.", definition);
				return subjectScoringFunctionResult;
			}
			List<ScreenGrabEntity> entities = helper.GetEntities(delegate (global::Sims3.Gameplay.Actors.Sim s)
			{
				return s.IsHuman;
			});
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Actors.Sim sim = item.GetObject() as global::Sims3.Gameplay.Actors.Sim;
				if (sim.Service != null && sim.Service.ServiceType == result)
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Keeps human sims that have the Nectar skill and report IsNectarMaster. The null check
		/// skips sims who never gained the skill.
		/// </summary>
		public static SubjectScoringFunctionResult NectarMaster(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.GetEntities(delegate (global::Sims3.Gameplay.Actors.Sim s)
			{
				return s.IsHuman;
			});
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Actors.Sim sim = item.GetObject() as global::Sims3.Gameplay.Actors.Sim;
				NectarSkill skill = sim.SkillManager.GetSkill<NectarSkill>(SkillNames.Nectar);
				if (skill != null && skill.IsNectarMaster())
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Keeps human sims whose occupation's CareerGuid equals the parsed Arg0, cast to ulong,
		/// and whose CareerLevel lies in the inclusive range Arg1 to Arg2.
		/// </summary>
		public static SubjectScoringFunctionResult HasCareer(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.GetEntities(delegate (global::Sims3.Gameplay.Actors.Sim s)
			{
				return s.IsHuman;
			});
			bool flag = ParserFunctions.TryParseEnum(definition.Arg0, out global::Sims3.Gameplay.Careers.OccupationNames result, global::Sims3.Gameplay.Careers.OccupationNames.Undefined);
			if (!flag)
			{
				ReportError("HasCareer", "Career name not found in enum CareerName", definition);
				return subjectScoringFunctionResult;
			}
			// A missing or negative minimum level is reported and falls back to 0 rather than
			// aborting. So Arg1 "", Arg2 "5" tests levels 0 to 5.
			int num = ParserFunctions.ParseInt(definition.Arg1, -1);
			if (num < 0)
			{
				ReportError("HasCareer", "Could not parse career minlevel as int, setting to 0", definition);
				num = 0;
			}
			// A missing maximum falls back to 10. With Arg1 "3" and no Arg2, levels 3 through 10
			// match.
			int num2 = ParserFunctions.ParseInt(definition.Arg2, -1);
			if (num2 < 0)
			{
				ReportError("HasCareer", "Could not parse career maxlevel as int, setting to 10", definition);
				num2 = 10;
			}
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Actors.Sim sim = item.GetObject() as global::Sims3.Gameplay.Actors.Sim;
				// Both bounds are inclusive. If min ends up greater than max, for example Arg1
				// "8", Arg2 "4", no level can satisfy both tests.
				if (sim.Occupation != null && sim.Occupation.CareerGuid == (ulong)result && sim.Occupation.CareerLevel >= num && sim.Occupation.CareerLevel <= num2)
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Keeps human sims whose SimDescription has IsGhost set.
		/// </summary>
		public static SubjectScoringFunctionResult Ghost(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.GetEntities(delegate (global::Sims3.Gameplay.Actors.Sim s)
			{
				return s.IsHuman;
			});
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Actors.Sim sim = item.GetObject() as global::Sims3.Gameplay.Actors.Sim;
				if (sim.SimDescription.IsGhost)
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Fills up to four occult types from Arg0 to Arg3 and returns false on the first one that
		/// fails to parse. Arg0 is mandatory. Unused slots are preset to None so callers can skip
		/// them.
		/// </summary>
		private static bool ParseOccultTypes(SubjectDefinition definition, out global::Sims3.UI.Hud.OccultTypes type1, out global::Sims3.UI.Hud.OccultTypes type2, out global::Sims3.UI.Hud.OccultTypes type3, out global::Sims3.UI.Hud.OccultTypes type4)
		{
			type2 = global::Sims3.UI.Hud.OccultTypes.None;
			type3 = global::Sims3.UI.Hud.OccultTypes.None;
			type4 = global::Sims3.UI.Hud.OccultTypes.None;
			if (!ParserFunctions.TryParseEnum(definition.Arg0, out type1, global::Sims3.UI.Hud.OccultTypes.None))
			{
				ReportError("Occult", "Arg0 should be an element of the OccultTypes enum.", definition);
				return false;
			}
			// Arg1 to Arg3 are parsed only when they are longer than one character. Null, empty or
			// single-character values are treated as absent and leave the slot at None instead of
			// raising an error.
			if (definition.Arg1 != null && definition.Arg1.Length > 1 && !ParserFunctions.TryParseEnum(definition.Arg1, out type2, global::Sims3.UI.Hud.OccultTypes.None))
			{
				ReportError("Occult", "Arg1 should be an element of the OccultTypes enum.", definition);
				return false;
			}
			if (definition.Arg2 != null && definition.Arg2.Length > 1 && !ParserFunctions.TryParseEnum(definition.Arg2, out type3, global::Sims3.UI.Hud.OccultTypes.None))
			{
				ReportError("Occult", "Arg2 should be an element of the OccultTypes enum.", definition);
				return false;
			}
			if (definition.Arg3 != null && definition.Arg3.Length > 1 && !ParserFunctions.TryParseEnum(definition.Arg3, out type4, global::Sims3.UI.Hud.OccultTypes.None))
			{
				ReportError("Occult", "Arg3 should be an element of the OccultTypes enum.", definition);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Keeps human sims that have at least one of the parsed occult types. A sim is added at
		/// most once per call because of the else-if chain.
		/// </summary>
		public static SubjectScoringFunctionResult OccultAny(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			new SubjectScoringFunctionResult();
			bool flag = ParseOccultTypes(definition, out global::Sims3.UI.Hud.OccultTypes type, out global::Sims3.UI.Hud.OccultTypes type2, out global::Sims3.UI.Hud.OccultTypes type3, out global::Sims3.UI.Hud.OccultTypes type4);
			if (!flag)
			{
				return new SubjectScoringFunctionResult();
			}
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.GetEntities(delegate (global::Sims3.Gameplay.Actors.Sim s)
			{
				return s.IsHuman;
			});
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Actors.Sim sim = item.GetObject() as global::Sims3.Gameplay.Actors.Sim;
				if (sim == null)
				{
					continue;
				}
				// Slots equal to zero are skipped, so an absent argument never becomes a test. The
				// first slot that matches wins and the rest are not checked.
				if (type != 0 && sim.SimDescription.OccultManager.HasOccultType(type))
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
				else if (type2 != 0 && sim.SimDescription.OccultManager.HasOccultType(type2))
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
				else if (type3 != 0 && sim.SimDescription.OccultManager.HasOccultType(type3))
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
				else if (type4 != 0 && sim.SimDescription.OccultManager.HasOccultType(type4))
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Combines every non-zero parsed occult type into one flags value and keeps human sims for
		/// which HasOccultType accepts that combined value in a single call.
		/// </summary>
		public static SubjectScoringFunctionResult OccultAll(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			new SubjectScoringFunctionResult();
			bool flag = ParseOccultTypes(definition, out global::Sims3.UI.Hud.OccultTypes type, out global::Sims3.UI.Hud.OccultTypes type2, out global::Sims3.UI.Hud.OccultTypes type3, out global::Sims3.UI.Hud.OccultTypes type4);
			if (!flag)
			{
				return new SubjectScoringFunctionResult();
			}
			// The zero checks keep absent slots out of the OR. Type1 is always included because
			// Arg0 is mandatory.
			if (type2 != 0)
			{
				type |= type2;
			}
			if (type3 != 0)
			{
				type |= type3;
			}
			if (type4 != 0)
			{
				type |= type4;
			}
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.GetEntities(delegate (global::Sims3.Gameplay.Actors.Sim s)
			{
				return s.IsHuman;
			});
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Actors.Sim sim = item.GetObject() as global::Sims3.Gameplay.Actors.Sim;
				if (sim.SimDescription.OccultManager.HasOccultType(type))
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Keeps human sims whose currently running interaction satisfies the CommodityKind named
		/// in Arg0. Sims with no running interaction are skipped.
		/// </summary>
		public static SubjectScoringFunctionResult InteractionForCommodity(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			if (!ParserFunctions.TryParseEnum(definition.Arg0, out global::Sims3.Gameplay.Autonomy.CommodityKind result, global::Sims3.Gameplay.Autonomy.CommodityKind.None))
			{
				ReportError("InteractionForCommodity", "Arg0 should be an element of the CommodityKind enum.", definition);
				return subjectScoringFunctionResult;
			}
			List<ScreenGrabEntity> entities = helper.GetEntities(delegate (global::Sims3.Gameplay.Actors.Sim s)
			{
				return s.IsHuman;
			});
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Actors.Sim sim = item.GetObject() as global::Sims3.Gameplay.Actors.Sim;
				global::Sims3.Gameplay.Interactions.InteractionInstance runningInteraction = sim.InteractionQueue.RunningInteraction;
				if (runningInteraction != null && runningInteraction.SatisfiesCommodity(result))
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Keeps human sims whose SimWalkStyle equals the WalkStyle parsed from Arg0.
		/// </summary>
		public static SubjectScoringFunctionResult WalkStyle(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			if (!ParserFunctions.TryParseEnum(definition.Arg0, out global::Sims3.Gameplay.Actors.Sim.WalkStyle result, global::Sims3.Gameplay.Actors.Sim.WalkStyle.AutoSelect))
			{
				ReportError("WalkStyle", "Arg0 should be an element of the WalkStyle enum.", definition);
				return subjectScoringFunctionResult;
			}
			List<ScreenGrabEntity> entities = helper.GetEntities(delegate (global::Sims3.Gameplay.Actors.Sim s)
			{
				return s.IsHuman;
			});
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Actors.Sim sim = item.GetObject() as global::Sims3.Gameplay.Actors.Sim;
				if (sim.SimWalkStyle == result)
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Same interaction-name test as InteractionNamed, but the candidate list is every sim in
		/// the shot, pets included.
		/// </summary>
		public static SubjectScoringFunctionResult PetIncludedInteractionNamed(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			List<ScreenGrabEntity> entities = helper.GetEntities<global::Sims3.Gameplay.Actors.Sim>();
			return SharedInteractionNamed(definition, entities, helper);
		}

		/// <summary>
		/// Runs the interaction-name test only on human sims.
		/// </summary>
		public static SubjectScoringFunctionResult InteractionNamed(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			List<ScreenGrabEntity> entities = helper.GetEntities(delegate (global::Sims3.Gameplay.Actors.Sim s)
			{
				return s.IsHuman;
			});
			return SharedInteractionNamed(definition, entities, helper);
		}

		/// <summary>
		/// For each candidate sim, builds a name for its running interaction and matches it against
		/// Arg0 to Arg3 by substring. It adds the sim and/or its interaction target as key objects,
		/// depending on what the target is.
		/// </summary>
		public static SubjectScoringFunctionResult SharedInteractionNamed(SubjectDefinition definition, List<ScreenGrabEntity> sims, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			// Fetched once before the loop, because every matching sim's target is looked up in
			// this same object list.
			List<ScreenGrabEntity> entities = helper.GetEntities<global::Sims3.Gameplay.Abstracts.GameObject>();
			foreach (ScreenGrabEntity sim in sims)
			{
				global::Sims3.Gameplay.Actors.Sim sim2 = sim.GetObject() as global::Sims3.Gameplay.Actors.Sim;
				if (sim2.InteractionQueue == null)
				{
					continue;
				}
				global::Sims3.Gameplay.Interactions.InteractionInstance runningInteraction = sim2.InteractionQueue.RunningInteraction;
				if (runningInteraction == null)
				{
					continue;
				}
				// The text defaults to the definition's full type name. When that name contains
				// SocialInteractionA or SocialInteractionB, it is replaced by the interaction
				// instance's ToString, so social interactions are matched by their own text rather
				// than by a shared class name.
				string text = runningInteraction.InteractionDefinition.GetType().FullName;
				if (text.Contains("SocialInteractionA"))
				{
					global::Sims3.Gameplay.Socializing.SocialInteractionA socialInteractionA = (global::Sims3.Gameplay.Socializing.SocialInteractionA)runningInteraction;
					text = socialInteractionA.ToString();
				}
				if (text.Contains("SocialInteractionB"))
				{
					global::Sims3.Gameplay.Socializing.SocialInteractionB socialInteractionB = (global::Sims3.Gameplay.Socializing.SocialInteractionB)runningInteraction;
					text = socialInteractionB.ToString();
				}
				// Any single argument found as a substring is enough. Arg1 to Arg3 can be left
				// empty alongside Arg0.
				if (!StringUtil.ContainsAny(text, definition.Arg0, definition.Arg1, definition.Arg2, definition.Arg3))
				{
					continue;
				}
				// A sim targeting itself is added alone, and the target search below is skipped.
				if (sim2 == runningInteraction.Target)
				{
					subjectScoringFunctionResult.AddKeyObject(sim);
					continue;
				}
				// When the target is an IStylingStation, the sim itself is not added, only the
				// station is (if it is in the shot). For any other target both the sim and, if
				// present, the target are added.
				global::Sims3.Gameplay.Interfaces.IStylingStation stylingStation = runningInteraction.Target as global::Sims3.Gameplay.Interfaces.IStylingStation;
				if (stylingStation == null)
				{
					subjectScoringFunctionResult.AddKeyObject(sim);
				}
				// The target becomes a key object only when it is one of the GameObject entities
				// in the shot. A target off-frame adds nothing here.
				foreach (ScreenGrabEntity item in entities)
				{
					global::Sims3.Gameplay.Abstracts.GameObject @object = item.GetObject();
					if (@object == runningInteraction.Target)
					{
						subjectScoringFunctionResult.AddKeyObject(item);
					}
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// For each human sim with a posture, tests every CommodityKind listed in Arg0 against
		/// Posture.Satisfies. It adds the sim and/or its posture container depending on the
		/// commodity and on whether that container is in the shot.
		/// </summary>
		public static SubjectScoringFunctionResult PostureSatisfies(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<global::Sims3.Gameplay.Autonomy.CommodityKind> result = new List<global::Sims3.Gameplay.Autonomy.CommodityKind>();
			// Arg0 is a comma-separated list, for example two kinds separated by a comma. A
			// failure reports under the InteractionForCommodity name and returns an empty result.
			if (!ParserFunctions.TryParseCommaSeparatedList(definition.Arg0, out result, global::Sims3.Gameplay.Autonomy.CommodityKind.None))
			{
				ReportError("InteractionForCommodity", "Arg0 should be a list of CommodityKinds: ", definition);
				return subjectScoringFunctionResult;
			}
			List<ScreenGrabEntity> entities = helper.GetEntities(delegate (global::Sims3.Gameplay.Actors.Sim s)
			{
				return s.IsHuman;
			});
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Actors.Sim sim = item.GetObject() as global::Sims3.Gameplay.Actors.Sim;
				if (sim.Posture == null)
				{
					continue;
				}
				foreach (global::Sims3.Gameplay.Autonomy.CommodityKind item2 in result)
				{
					if (!sim.Posture.Satisfies(item2, null))
					{
						continue;
					}
					// CarryingChild only counts when the posture container is itself a human sim.
					// A container that is a pet or a non-sim object skips this commodity.
					if (item2 == global::Sims3.Gameplay.Autonomy.CommodityKind.CarryingChild)
					{
						global::Sims3.Gameplay.Actors.Sim sim2 = sim.Posture.Container as global::Sims3.Gameplay.Actors.Sim;
						if (sim2 == null || !sim2.IsHuman)
						{
							continue;
						}
					}
					// A sim that is its own container, or any SwimmingInPool match, is added
					// without searching for the container object.
					if (sim.Posture.Container == sim || item2 == global::Sims3.Gameplay.Autonomy.CommodityKind.SwimmingInPool)
					{
						subjectScoringFunctionResult.AddKeyObject(item);
						continue;
					}
					// GetEntities is called again for each satisfied commodity. The loop stops at
					// the first entity that is the container, so the container is added once per
					// commodity.
					foreach (ScreenGrabEntity entity in helper.GetEntities<global::Sims3.Gameplay.Abstracts.GameObject>())
					{
						global::Sims3.Gameplay.Abstracts.GameObject object2 = entity.GetObject();
						if (object2 == sim.Posture.Container)
						{
							// For TendingTable only the container object is added, not the sim.
							// For every other commodity both are added.
							if (item2 != global::Sims3.Gameplay.Autonomy.CommodityKind.TendingTable)
							{
								subjectScoringFunctionResult.AddKeyObject(item);
							}
							subjectScoringFunctionResult.AddKeyObject(entity);
							break;
						}
					}
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Pairs a human sim with the human it is targeting, when its running SocialInteractionA
		/// has a target effect whose RHS adds any of the InteractionBits parsed from Arg0. Both
		/// sims become key objects.
		/// </summary>
		public static SubjectScoringFunctionResult SocialRuleAddsBits(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			if (!ParserFunctions.TryParseEnum(definition.Arg0, out global::Sims3.Gameplay.Socializing.LongTermRelationship.InteractionBits result, global::Sims3.Gameplay.Socializing.LongTermRelationship.InteractionBits.None))
			{
				ReportError("SocialRuleAddsBits", "Arg0 should be an element of the LongTermRelationship.InteractionBits enum.", definition);
				return subjectScoringFunctionResult;
			}
			List<ScreenGrabEntity> entities = helper.GetEntities(delegate (global::Sims3.Gameplay.Actors.Sim s)
			{
				return s.IsHuman;
			});
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Actors.Sim sim = item.GetObject() as global::Sims3.Gameplay.Actors.Sim;
				global::Sims3.Gameplay.Socializing.SocialInteractionA socialInteractionA = sim.InteractionQueue.RunningInteraction as global::Sims3.Gameplay.Socializing.SocialInteractionA;
				// The null checks walk TargetEffect then RHS, and the bit test requires a non-zero
				// overlap with the parsed bits. Any missing link skips the sim.
				if (socialInteractionA == null || socialInteractionA.TargetEffect == null || socialInteractionA.TargetEffect.RHS == null || (socialInteractionA.TargetEffect.RHS.InteractionBitsAdded & result) == 0)
				{
					continue;
				}
				// The target must itself be among the human entities. A social aimed at a pet or
				// an off-frame sim adds neither side.
				foreach (ScreenGrabEntity item2 in entities)
				{
					if (socialInteractionA.Target == item2.GetObject())
					{
						subjectScoringFunctionResult.AddKeyObject(item);
						subjectScoringFunctionResult.AddKeyObject(item2);
					}
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Resolves a public static method on Genealogy by name at run time and applies it to every
		/// ordered pair of human sims in the shot, including a sim paired with itself. Both sims of
		/// each true pair are added.
		/// </summary>
		public static SubjectScoringFunctionResult Genealogy(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			// The prefix is prepended to Arg0, so Arg0 "X" looks up "IsX". A name with no matching
			// public static method returns an empty result.
			string name = "Is" + definition.Arg0;
			System.Reflection.MethodInfo method = typeof(global::Sims3.Gameplay.Socializing.Genealogy).GetMethod(name, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
			if (method == null)
			{
				ReportError("Genealogy", "Arg0 should be a method on Genealogy (minus the 'Is'): ", definition);
				return subjectScoringFunctionResult;
			}
			List<ScreenGrabEntity> entities = helper.GetEntities(delegate (global::Sims3.Gameplay.Actors.Sim s)
			{
				return s.IsHuman;
			});
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Actors.Sim sim = item.GetObject() as global::Sims3.Gameplay.Actors.Sim;
				foreach (ScreenGrabEntity item2 in entities)
				{
					global::Sims3.Gameplay.Actors.Sim sim2 = item2.GetObject() as global::Sims3.Gameplay.Actors.Sim;
					// The method is invoked as (first sim's Genealogy, second sim's Genealogy) and
					// its return value is cast to bool. Each pair is tried in both orders, so an
					// asymmetric relation still matches from one side.
					if ((bool)method.Invoke(null, new object[2] { sim.Genealogy, sim2.Genealogy }))
					{
						subjectScoringFunctionResult.AddKeyObject(item);
						subjectScoringFunctionResult.AddKeyObject(item2);
					}
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Same reflection lookup as Genealogy, but each human sim is tested only against the
		/// photographer, as (sim, photographer), and only the sim is added.
		/// </summary>
		public static SubjectScoringFunctionResult GenealogyWithPhotographer(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			string name = "Is" + definition.Arg0;
			System.Reflection.MethodInfo method = typeof(global::Sims3.Gameplay.Socializing.Genealogy).GetMethod(name, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
			if (method == null)
			{
				ReportError("Genealogy", "Arg0 should be a method on Genealogy (minus the 'Is'): ", definition);
				return subjectScoringFunctionResult;
			}
			List<ScreenGrabEntity> entities = helper.GetEntities(delegate (global::Sims3.Gameplay.Actors.Sim s)
			{
				return s.IsHuman;
			});
			global::Sims3.Gameplay.Actors.Sim photographer = helper.Photographer;
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Actors.Sim sim = item.GetObject() as global::Sims3.Gameplay.Actors.Sim;
				if ((bool)method.Invoke(null, new object[2] { sim.Genealogy, photographer.Genealogy }))
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Keeps human sims that carry at least one buff whose BuffName contains any of Arg0 to
		/// Arg3. The inner loop stops at the first hit, so a sim is added at most once.
		/// </summary>
		public static SubjectScoringFunctionResult HasMoodlet(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.GetEntities(delegate (global::Sims3.Gameplay.Actors.Sim s)
			{
				return s.IsHuman;
			});
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Actors.Sim sim = item.GetObject() as global::Sims3.Gameplay.Actors.Sim;
				bool flag = false;
				foreach (global::Sims3.Gameplay.ActorSystems.BuffInstance buff in sim.BuffManager.Buffs)
				{
					if (StringUtil.ContainsAny(buff.BuffName, definition.Arg0, definition.Arg1, definition.Arg2, definition.Arg3))
					{
						flag = true;
						break;
					}
				}
				if (flag)
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Pairs human sims whose relationship's current LTR name appears in Arg0. Every ordered
		/// pair is checked, and GetRelationship is called with false.
		/// </summary>
		public static SubjectScoringFunctionResult LTR(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			// Spaces are stripped from Arg0 before matching, so a multi-word entry such as "A B"
			// matches an LTR value printed as "AB".
			string text = definition.Arg0.Replace(" ", "");
			List<ScreenGrabEntity> entities = helper.GetEntities(delegate (global::Sims3.Gameplay.Actors.Sim s)
			{
				return s.IsHuman;
			});
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Actors.Sim sim = item.GetObject() as global::Sims3.Gameplay.Actors.Sim;
				foreach (ScreenGrabEntity item2 in entities)
				{
					global::Sims3.Gameplay.Actors.Sim sim2 = item2.GetObject() as global::Sims3.Gameplay.Actors.Sim;
					global::Sims3.Gameplay.Socializing.Relationship relationship = sim.GetRelationship(sim2, false);
					// The test is Arg0.Contains(LTR name), so Arg0 can list several names in one
					// string. A short LTR name that occurs inside a longer listed name also
					// matches.
					if (relationship != null && text.Contains(relationship.LTR.CurrentLTR.ToString()))
					{
						subjectScoringFunctionResult.AddKeyObject(item);
						subjectScoringFunctionResult.AddKeyObject(item2);
					}
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Same LTR name test as LTR, but only relationships from the photographer to each human
		/// sim are checked, and only that sim is added.
		/// </summary>
		public static SubjectScoringFunctionResult LTRWithPhotographer(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			string text = definition.Arg0.Replace(" ", "");
			List<ScreenGrabEntity> entities = helper.GetEntities(delegate (global::Sims3.Gameplay.Actors.Sim s)
			{
				return s.IsHuman;
			});
			global::Sims3.Gameplay.Actors.Sim photographer = helper.Photographer;
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Actors.Sim sim = item.GetObject() as global::Sims3.Gameplay.Actors.Sim;
				global::Sims3.Gameplay.Socializing.Relationship relationship = photographer.GetRelationship(sim, false);
				if (relationship != null && text.Contains(relationship.LTR.CurrentLTR.ToString()))
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Keeps MinorPet objects whose SpeciesType is Bird and whose IsDead is false. IsDeadBird
		/// is the same test with the dead flag inverted.
		/// </summary>
		public static SubjectScoringFunctionResult IsLiveBird(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.GetEntities<global::Sims3.Gameplay.Abstracts.MinorPet>();
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Abstracts.MinorPet minorPet = item.GetObject() as global::Sims3.Gameplay.Abstracts.MinorPet;
				if (minorPet != null && !minorPet.IsDead && minorPet.SpeciesType == global::Sims3.Gameplay.Abstracts.PetSpeciesType.Bird)
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Keeps any sim, human or pet, whose running interaction is a RunTrickBase instance.
		/// </summary>
		public static SubjectScoringFunctionResult IsDogTrick(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.GetEntities<global::Sims3.Gameplay.Actors.Sim>();
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Actors.Sim sim = item.GetObject() as global::Sims3.Gameplay.Actors.Sim;
				if (sim != null && sim.InteractionQueue.RunningInteraction is global::Sims3.Gameplay.Actors.Sim.RunTrickBase)
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
			}
			return subjectScoringFunctionResult;
		}

		public static SubjectScoringFunctionResult IsDeadBird(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.GetEntities<global::Sims3.Gameplay.Abstracts.MinorPet>();
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Abstracts.MinorPet minorPet = item.GetObject() as global::Sims3.Gameplay.Abstracts.MinorPet;
				if (minorPet != null && minorPet.IsDead && minorPet.SpeciesType == global::Sims3.Gameplay.Abstracts.PetSpeciesType.Bird)
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Adds a human sim in a RidingPosture whose posture container, the sim being ridden, is
		/// also among the sims in the shot. Only the rider is added, once for each entity that
		/// equals that container.
		/// </summary>
		public static SubjectScoringFunctionResult IsHorseAndRider(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.GetEntities<global::Sims3.Gameplay.Actors.Sim>();
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Actors.Sim sim = item.GetObject() as global::Sims3.Gameplay.Actors.Sim;
				if (sim != null && sim.IsHuman && sim.Posture is global::Sims3.Gameplay.ActorSystems.RidingPosture)
				{
					global::Sims3.Gameplay.Actors.Sim horse = sim.Posture.Container as global::Sims3.Gameplay.Actors.Sim;
					foreach (ScreenGrabEntity item2 in entities)
					{
						global::Sims3.Gameplay.Actors.Sim sim2 = item2.GetObject() as global::Sims3.Gameplay.Actors.Sim;
						if (sim2 == horse)
						{
							subjectScoringFunctionResult.AddKeyObject(item);
						}
					}
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Keeps human sims whose Service is a GrimReaper and whose running interaction's
		/// definition type name contains ReapPetSoul with a horse as its target.
		/// </summary>
		public static SubjectScoringFunctionResult IsDeathRiding(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.GetEntities<global::Sims3.Gameplay.Actors.Sim>();
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Actors.Sim sim = item.GetObject() as global::Sims3.Gameplay.Actors.Sim;
				if (sim == null || !sim.IsHuman || !(sim.Service is global::Sims3.Gameplay.Services.GrimReaper))
				{
					continue;
				}
				global::Sims3.Gameplay.Interactions.InteractionInstance runningInteraction = sim.InteractionQueue.RunningInteraction;
				if (runningInteraction != null && runningInteraction.InteractionDefinition.GetType().FullName.Contains("ReapPetSoul"))
				{
					global::Sims3.Gameplay.Actors.Sim sim2 = runningInteraction.Target as global::Sims3.Gameplay.Actors.Sim;
					if (sim2 != null && sim2.IsHorse)
					{
						subjectScoringFunctionResult.AddKeyObject(item);
					}
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Keeps sims that are in a Party situation and whose running interaction text contains
		/// "Dance". The text is resolved the same way as in SharedInteractionNamed, with social
		/// interactions using ToString.
		/// </summary>
		public static SubjectScoringFunctionResult DancingAtParty(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.GetEntities<global::Sims3.Gameplay.Actors.Sim>();
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Actors.Sim sim = item.GetObject() as global::Sims3.Gameplay.Actors.Sim;
				if (sim == null)
				{
					continue;
				}
				global::Sims3.Gameplay.Situations.Party situationOfType = sim.GetSituationOfType<global::Sims3.Gameplay.Situations.Party>();
				if (situationOfType == null)
				{
					continue;
				}
				global::Sims3.Gameplay.Interactions.InteractionInstance runningInteraction = sim.InteractionQueue.RunningInteraction;
				if (runningInteraction == null)
				{
					continue;
				}
				// The definition's type name is the starting text. It is swapped for the instance
				// text only for SocialInteractionA or SocialInteractionB, so a non-social dance is
				// matched by its class name.
				string text = runningInteraction.InteractionDefinition.GetType().FullName;
				if (text.Contains("SocialInteractionA"))
				{
					global::Sims3.Gameplay.Socializing.SocialInteractionA socialInteractionA = (global::Sims3.Gameplay.Socializing.SocialInteractionA)runningInteraction;
					text = socialInteractionA.ToString();
				}
				if (text.Contains("SocialInteractionB"))
				{
					global::Sims3.Gameplay.Socializing.SocialInteractionB socialInteractionB = (global::Sims3.Gameplay.Socializing.SocialInteractionB)runningInteraction;
					text = socialInteractionB.ToString();
				}
				if (StringUtil.ContainsAny(text, "Dance"))
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Keeps any sim for which GetSituationOfType&lt;Party&gt; returns a situation.
		/// </summary>
		public static SubjectScoringFunctionResult AtParty(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.GetEntities<global::Sims3.Gameplay.Actors.Sim>();
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Actors.Sim sim = item.GetObject() as global::Sims3.Gameplay.Actors.Sim;
				if (sim != null && sim.GetSituationOfType<global::Sims3.Gameplay.Situations.Party>() != null)
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Keeps sims whose current outfit key equals their GraduationOutfitKey.
		/// </summary>
		public static SubjectScoringFunctionResult InGraduationGown(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.GetEntities<global::Sims3.Gameplay.Actors.Sim>();
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Actors.Sim sim = item.GetObject() as global::Sims3.Gameplay.Actors.Sim;
				if (sim != null && sim.GraduationOutfitKey == sim.CurrentOutfit.Key)
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Keeps sims whose running interaction targets an object whose full type name contains any
		/// of Arg0 to Arg3, provided that target is one of the helper's entities.
		/// </summary>
		public static SubjectScoringFunctionResult SimUsingAnyObject(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.GetEntities<global::Sims3.Gameplay.Actors.Sim>();
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Actors.Sim sim = item.GetObject() as global::Sims3.Gameplay.Actors.Sim;
				if (sim == null)
				{
					continue;
				}
				global::Sims3.Gameplay.Interactions.InteractionInstance runningInteraction = sim.InteractionQueue.RunningInteraction;
				if (runningInteraction == null)
				{
					continue;
				}
				global::Sims3.Gameplay.Interfaces.IGameObject target = runningInteraction.Target;
				if (target == null)
				{
					continue;
				}
				string fullName = target.GetType().FullName;
				if (!StringUtil.ContainsAny(fullName, definition.Arg0, definition.Arg1, definition.Arg2, definition.Arg3))
				{
					continue;
				}
				// The scan is over helper.Entities, not a filtered list. The sim is added once for
				// each entity that equals the target.
				foreach (ScreenGrabEntity entity in helper.Entities)
				{
					if (entity.GetObject() == target)
					{
						subjectScoringFunctionResult.AddKeyObject(item);
					}
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Household test limited to sims whose IsPet is true.
		/// </summary>
		public static SubjectScoringFunctionResult PetOfPhotographer(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			return HouseholdOrRelatedCheck(definition, helper, delegate (global::Sims3.Gameplay.Actors.Sim s)
			{
				return s.IsPet;
			});
		}

		/// <summary>
		/// Household test limited to human sims.
		/// </summary>
		public static SubjectScoringFunctionResult HousemateOfPhotographer(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			return HouseholdOrRelatedCheck(definition, helper, delegate (global::Sims3.Gameplay.Actors.Sim s)
			{
				return s.IsHuman;
			});
		}

		/// <summary>
		/// Keeps sims, filtered by matchFunction, for which the photographer's
		/// IsRelatedOrSameHousehold is true while IsRelated is false. Any sim accepted by the first
		/// test but also related is excluded.
		/// </summary>
		private static SubjectScoringFunctionResult HouseholdOrRelatedCheck(SubjectDefinition definition, SubjectScoringHelper helper, Predicate<global::Sims3.Gameplay.Actors.Sim> matchFunction)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			global::Sims3.Gameplay.Actors.Sim photographer = helper.Photographer;
			List<ScreenGrabEntity> entities = helper.GetEntities(matchFunction);
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Actors.Sim sim = item.GetObject() as global::Sims3.Gameplay.Actors.Sim;
				if (sim != null && photographer.IsRelatedOrSameHousehold(sim) && !photographer.IsRelated(sim))
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Keeps IMinorPetTerrarium objects whose HasLivingPet is true.
		/// </summary>
		public static SubjectScoringFunctionResult PetInCage(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.GetEntities<global::Sims3.Gameplay.Interfaces.IMinorPetTerrarium>();
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Interfaces.IMinorPetTerrarium minorPetTerrarium = item.GetObject() as global::Sims3.Gameplay.Interfaces.IMinorPetTerrarium;
				if (minorPetTerrarium != null && minorPetTerrarium.HasLivingPet)
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Keeps sims that carry an OccultImaginaryFriend. The friend must either be owned by the
		/// photographer, matched by SimDescriptionId, or have IsReal set.
		/// </summary>
		public static SubjectScoringFunctionResult ImaginaryFriend(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			_ = helper.Photographer;
			List<ScreenGrabEntity> entities = helper.GetEntities<global::Sims3.Gameplay.Actors.Sim>();
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Actors.Sim sim = item.GetObject() as global::Sims3.Gameplay.Actors.Sim;
				// TryGetOccultFromSim runs first, so oif is assigned only for sims that carry the
				// occult before its fields are read.
				if (sim != null && global::Sims3.Gameplay.ActorSystems.OccultImaginaryFriend.TryGetOccultFromSim(sim, out global::Sims3.Gameplay.ActorSystems.OccultImaginaryFriend oif) && (oif.OwnerSimDescriptionId == helper.Photographer.SimDescription.SimDescriptionId || oif.IsReal))
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Keeps sims whose IsSkinnyDipping returns true.
		/// </summary>
		public static SubjectScoringFunctionResult IsSkinnyDipping(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.GetEntities<global::Sims3.Gameplay.Actors.Sim>();
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Actors.Sim sim = item.GetObject() as global::Sims3.Gameplay.Actors.Sim;
				if (sim != null && sim.IsSkinnyDipping())
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Keeps sims whose IsMixologist returns true.
		/// </summary>
		public static SubjectScoringFunctionResult IsMixologist(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.GetEntities<global::Sims3.Gameplay.Actors.Sim>();
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Actors.Sim sim = item.GetObject() as global::Sims3.Gameplay.Actors.Sim;
				if (sim != null && sim.IsMixologist())
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Keeps sims that are in a SlumberParty situation and also report IsWearingSpecialOutfit
		/// for the "Slumber Party Outfit" key. Both must hold.
		/// </summary>
		public static SubjectScoringFunctionResult InPajamasAtSlumberParty(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.GetEntities<global::Sims3.Gameplay.Actors.Sim>();
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Actors.Sim sim = item.GetObject() as global::Sims3.Gameplay.Actors.Sim;
				if (sim != null)
				{
					global::Sims3.Gameplay.Situations.SlumberParty situationOfType = sim.GetSituationOfType<global::Sims3.Gameplay.Situations.SlumberParty>();
					if (situationOfType != null && sim.IsWearingSpecialOutfit("Slumber Party Outfit"))
					{
						subjectScoringFunctionResult.AddKeyObject(item);
					}
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Keeps objects standing on a lot whose GetHotSpotStatus is HotSpot. Objects with no
		/// current lot are skipped.
		/// </summary>
		public static SubjectScoringFunctionResult IsHotSpot(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.GetEntities<global::Sims3.Gameplay.Abstracts.GameObject>();
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Abstracts.GameObject @object = item.GetObject();
				if (@object.LotCurrent != null && @object.LotCurrent.GetHotSpotStatus() == global::Sims3.Gameplay.Autonomy.HotSpotStatus.HotSpot)
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Keeps objects with a SculptureComponent whose quality is at least the level parsed from
		/// Arg0.
		/// </summary>
		public static SubjectScoringFunctionResult HasSculptureQuality(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.GetEntities<global::Sims3.Gameplay.Abstracts.GameObject>();
			bool flag = ParserFunctions.TryParseEnum(definition.Arg0, out SculptingSkill.SculptureQuality result, SculptingSkill.SculptureQuality.Failure);
			if (!flag)
			{
				ReportError("HasSculptureQuality", "Sculpture quality value not found in enum SculptureQuality", definition);
				return subjectScoringFunctionResult;
			}
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Abstracts.GameObject gameObject = item.GetObject();
				// The comparison uses the enum's numeric order, so naming a lower quality admits
				// that level and every higher one.
				if (gameObject.SculptureComponent != null && gameObject.SculptureComponent.SculptureQuality >= result)
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Collects the targets of detonation interactions run by the active household, then keeps
		/// GameObject entities that are one of those targets or for which
		/// InventingSkill.IsBeingDetonated is true.
		/// </summary>
		public static SubjectScoringFunctionResult ObjectBeingDetonated(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			List<global::Sims3.Gameplay.Abstracts.GameObject> list = new List<global::Sims3.Gameplay.Abstracts.GameObject>();
			// Only active-household sims are inspected for the three Detonate interaction types.
			// Targets of other sims' detonations are caught by the IsBeingDetonated test instead.
			global::Sims3.Gameplay.CAS.Household activeHousehold = global::Sims3.Gameplay.CAS.Household.ActiveHousehold;
			if (activeHousehold != null)
			{
				foreach (global::Sims3.Gameplay.Actors.Sim sim in activeHousehold.Sims)
				{
					global::Sims3.Gameplay.Interactions.InteractionInstance currentInteraction = sim.CurrentInteraction;
					if (currentInteraction == null)
					{
						continue;
					}
					if (currentInteraction is InventingSkill.Detonate_Setup || currentInteraction is InventingSkill.Detonate_Wait || currentInteraction is InventingSkill.Detonate_Failure)
					{
						if (currentInteraction.Target is global::Sims3.Gameplay.Abstracts.GameObject item)
						{
							list.Add(item);
						}
					}
				}
			}
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.GetEntities<global::Sims3.Gameplay.Abstracts.GameObject>();
			foreach (ScreenGrabEntity item2 in entities)
			{
				global::Sims3.Gameplay.Abstracts.GameObject @object = item2.GetObject();
				// The list test is a linear search per entity, so cost grows with the number of
				// household detonations times the number of entities in the shot.
				if (list.Contains(@object) || InventingSkill.IsBeingDetonated(@object))
				{
					subjectScoringFunctionResult.AddKeyObject(item2);
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Keeps sims whose CelebrityManager.Level is at least Arg0. An unparsable Arg0 leaves the
		/// threshold at the -1 default and no error is reported.
		/// </summary>
		public static SubjectScoringFunctionResult HasCelebrityLevel(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			int num = ParserFunctions.ParseInt(definition.Arg0, -1);
			List<ScreenGrabEntity> entities = helper.GetEntities<global::Sims3.Gameplay.Actors.Sim>();
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Actors.Sim sim = item.GetObject() as global::Sims3.Gameplay.Actors.Sim;
				if (sim != null && sim.CelebrityManager.Level >= num)
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
			}
			return subjectScoringFunctionResult;
		}

		public static SubjectScoringFunctionResult IsSpringDanceKing(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			return GetIsSpringDanceKingQueenResult(helper, kingCheck: true);
		}

		public static SubjectScoringFunctionResult IsSpringDanceQueen(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			return GetIsSpringDanceKingQueenResult(helper);
		}

		/// <summary>
		/// Keeps sims whose Dancing skill reports IsSpringDanceKingQueen. The kingCheck flag
		/// decides whether female sims are excluded.
		/// </summary>
		private static SubjectScoringFunctionResult GetIsSpringDanceKingQueenResult(SubjectScoringHelper helper, bool kingCheck = false)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.GetEntities<global::Sims3.Gameplay.Actors.Sim>();
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Actors.Sim sim = item.GetObject() as global::Sims3.Gameplay.Actors.Sim;
				// With kingCheck true, female sims are excluded. With the default false, the
				// condition holds for everyone, so the queen variant accepts sims of either
				// gender.
				if (sim != null && (!sim.IsFemale || !kingCheck))
				{
					DancingSkill skill = sim.SkillManager.GetSkill<DancingSkill>(SkillNames.Dancing);
					if (skill != null && skill.IsSpringDanceKingQueen)
					{
						subjectScoringFunctionResult.AddKeyObject(item);
					}
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Keeps CarUFO objects and sims whose SimDescription has IsAlien set. The else-if adds
		/// each entity at most once.
		/// </summary>
		public static SubjectScoringFunctionResult IsAlienOrUFO(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.GetEntities<global::Sims3.Gameplay.Abstracts.GameObject>();
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Abstracts.GameObject @object = item.GetObject();
				if (@object is global::Sims3.Gameplay.Objects.Vehicles.CarUFO)
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
				else if (@object is global::Sims3.Gameplay.Actors.Sim sim && sim.SimDescription.IsAlien)
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Only when Seasons is enabled and the snow level is Deep, keeps every GameObject entity
		/// whose IsOutside is true. Otherwise it returns an empty result without scanning.
		/// </summary>
		public static SubjectScoringFunctionResult HaveDeepSnow(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			if (global::Sims3.Gameplay.Seasons.SeasonsManager.Enabled && global::Sims3.Gameplay.Seasons.SeasonsManager.CurrentSnowLevel == global::Sims3.Gameplay.Seasons.SnowLevel.Deep)
			{
				List<ScreenGrabEntity> entities = helper.GetEntities<global::Sims3.Gameplay.Abstracts.GameObject>();
				foreach (ScreenGrabEntity item in entities)
				{
					if (item.GetObject().IsOutside)
					{
						subjectScoringFunctionResult.AddKeyObject(item);
					}
				}
			}
			return subjectScoringFunctionResult;
		}

		public static SubjectScoringFunctionResult HavingSnowballFight(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			return HavingSnowWaterFight(helper, global::Sims3.Gameplay.Objects.SnowWaterFight.BallFightType.Snowball);
		}

		public static SubjectScoringFunctionResult HavingWaterBaloonFight(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			return HavingSnowWaterFight(helper, global::Sims3.Gameplay.Objects.SnowWaterFight.BallFightType.Waterballoon);
		}

		public static SubjectScoringFunctionResult HavingDewFight(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			return HavingSnowWaterFight(helper, global::Sims3.Gameplay.Objects.SnowWaterFight.BallFightType.Dew);
		}

		/// <summary>
		/// Keeps sims whose running interaction targets a SnowWaterFight object whose current fight
		/// type equals fightType. The three public variants differ only in the type they pass.
		/// </summary>
		private static SubjectScoringFunctionResult HavingSnowWaterFight(SubjectScoringHelper helper, global::Sims3.Gameplay.Objects.SnowWaterFight.BallFightType fightType)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.GetEntities<global::Sims3.Gameplay.Actors.Sim>();
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Actors.Sim sim = item.GetObject() as global::Sims3.Gameplay.Actors.Sim;
				if (sim == null || sim.InteractionQueue == null)
				{
					continue;
				}
				global::Sims3.Gameplay.Interactions.InteractionInstance runningInteraction = sim.InteractionQueue.RunningInteraction;
				if (runningInteraction != null)
				{
					global::Sims3.Gameplay.Objects.SnowWaterFight snowWaterFight = runningInteraction.Target as global::Sims3.Gameplay.Objects.SnowWaterFight;
					if (snowWaterFight != null && snowWaterFight.CurrBallFightType == fightType)
					{
						subjectScoringFunctionResult.AddKeyObject(item);
					}
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Only in Sunny weather with Seasons enabled. Keeps sims in a SwimmingInPool posture plus
		/// any PoolLounger or DivingBoard object.
		/// </summary>
		public static SubjectScoringFunctionResult HavingFunInSun(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			if (global::Sims3.Gameplay.Seasons.SeasonsManager.Enabled && global::Sims3.Gameplay.Seasons.SeasonsManager.CurrentWeather == global::Sims3.SimIFace.Enums.Weather.Sunny)
			{
				List<ScreenGrabEntity> entities = helper.GetEntities<global::Sims3.Gameplay.Abstracts.GameObject>();
				foreach (ScreenGrabEntity item in entities)
				{
					global::Sims3.Gameplay.Abstracts.GameObject @object = item.GetObject();
					global::Sims3.Gameplay.Actors.Sim sim = @object as global::Sims3.Gameplay.Actors.Sim;
					if ((sim != null && sim.Posture is global::Sims3.Gameplay.Pools.SwimmingInPool) || @object is global::Sims3.Gameplay.Pools.PoolLounger || @object is global::Sims3.Gameplay.Pools.DivingBoard)
					{
						subjectScoringFunctionResult.AddKeyObject(item);
					}
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Only in Rainy weather with Seasons enabled. Keeps sims whose posture satisfies
		/// HoldingUmbrella. Posture is dereferenced without a null check here.
		/// </summary>
		public static SubjectScoringFunctionResult IsRainyDay(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			if (global::Sims3.Gameplay.Seasons.SeasonsManager.Enabled && global::Sims3.Gameplay.Seasons.SeasonsManager.CurrentWeather == global::Sims3.SimIFace.Enums.Weather.Rainy)
			{
				List<ScreenGrabEntity> entities = helper.GetEntities<global::Sims3.Gameplay.Abstracts.GameObject>();
				foreach (ScreenGrabEntity item in entities)
				{
					global::Sims3.Gameplay.Abstracts.GameObject @object = item.GetObject();
					if (@object is global::Sims3.Gameplay.Actors.Sim sim && sim.Posture.Satisfies(global::Sims3.Gameplay.Autonomy.CommodityKind.HoldingUmbrella, null))
					{
						subjectScoringFunctionResult.AddKeyObject(item);
					}
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Keeps sims whose autonomy SituationComponent lists a GiftGivingParty, PoolParty,
		/// CostumeParty or FeastParty. The break after the first hit adds a sim once.
		/// </summary>
		public static SubjectScoringFunctionResult AtHolidayParty(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.GetEntities<global::Sims3.Gameplay.Actors.Sim>();
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Actors.Sim sim = item.GetObject() as global::Sims3.Gameplay.Actors.Sim;
				if (sim == null)
				{
					continue;
				}
				global::Sims3.Gameplay.Autonomy.Autonomy autonomy = sim.Autonomy;
				if (autonomy == null)
				{
					continue;
				}
				foreach (global::Sims3.Gameplay.Autonomy.Situation situation in autonomy.SituationComponent.Situations)
				{
					if (situation is global::Sims3.Gameplay.Situations.GiftGivingParty || situation is global::Sims3.Gameplay.Situations.PoolParty || situation is global::Sims3.Gameplay.Situations.CostumeParty || situation is global::Sims3.Gameplay.Situations.FeastParty)
					{
						subjectScoringFunctionResult.AddKeyObject(item);
						break;
					}
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Keeps objects on a lot whose meta-autonomy type is FestivalLot. The ConstructionFestival
		/// venue is excluded.
		/// </summary>
		public static SubjectScoringFunctionResult IsFestivalLot(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.GetEntities<global::Sims3.Gameplay.Abstracts.GameObject>();
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Abstracts.GameObject @object = item.GetObject();
				global::Sims3.Gameplay.Core.Lot lotCurrent = @object.LotCurrent;
				if (lotCurrent != null && lotCurrent.GetMetaAutonomyType == global::Sims3.Gameplay.Core.Lot.MetaAutonomyType.FestivalLot && lotCurrent.GetMetaAutonomyVenueType() != global::Sims3.Gameplay.Autonomy.MetaAutonomyVenueType.ConstructionFestival)
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// When Seasons is enabled and the season is Fall, every GameObject entity becomes a key
		/// object. Otherwise the result is empty.
		/// </summary>
		public static SubjectScoringFunctionResult IsAutumn(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			if (global::Sims3.Gameplay.Seasons.SeasonsManager.Enabled && global::Sims3.Gameplay.Seasons.SeasonsManager.CurrentSeason == global::Sims3.SimIFace.Enums.Season.Fall)
			{
				List<ScreenGrabEntity> entities = helper.GetEntities<global::Sims3.Gameplay.Abstracts.GameObject>();
				foreach (ScreenGrabEntity item in entities)
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Friendship test shared by AreFriends and AreFriendsWithPhotographer. A null sim, a
		/// missing relationship or a romantic relationship returns false. A friendship returns true
		/// unless the sims are related, with one bit able to override that family exclusion.
		/// </summary>
		private static bool BFFOrFriendButNotFamily(global::Sims3.Gameplay.Actors.Sim sim, global::Sims3.Gameplay.Actors.Sim sim2)
		{
			if (sim == null)
			{
				return false;
			}
			if (sim2 == null)
			{
				return false;
			}
			global::Sims3.Gameplay.Socializing.Relationship relationship = sim.GetRelationship(sim2, false);
			if (relationship == null)
			{
				return false;
			}
			// Romance is checked before friendship, so a pair that is both friends and romantic is
			// rejected.
			if (relationship.AreRomantic())
			{
				return false;
			}
			if (relationship != null && relationship.AreFriends())
			{
				// If LTRInteractionBits has the bit under mask 0x100000 set, the friendship counts
				// even for related sims. The IsRelated check below is then skipped.
				int num = (int)relationship.LTR.LTRInteractionBits & 0x100000;
				if (num != 0)
				{
					return true;
				}
				// Without that bit, related friends are excluded. Unrelated friends return true.
				bool num2 = sim.IsRelated(sim2);
				if (num2)
				{
					return false;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Tests every ordered pair of human sims, including a sim with itself, with
		/// BFFOrFriendButNotFamily. Both sims of each passing pair are added.
		/// </summary>
		public static SubjectScoringFunctionResult AreFriends(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.GetEntities(delegate (global::Sims3.Gameplay.Actors.Sim s)
			{
				return s.IsHuman;
			});
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Actors.Sim sim = item.GetObject() as global::Sims3.Gameplay.Actors.Sim;
				foreach (ScreenGrabEntity item2 in entities)
				{
					global::Sims3.Gameplay.Actors.Sim sim2 = item2.GetObject() as global::Sims3.Gameplay.Actors.Sim;
					if (BFFOrFriendButNotFamily(sim, sim2))
					{
						subjectScoringFunctionResult.AddKeyObject(item);
						subjectScoringFunctionResult.AddKeyObject(item2);
					}
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Tests only the photographer against each human sim, in the order (photographer, sim),
		/// and adds the sim when the friendship test passes.
		/// </summary>
		public static SubjectScoringFunctionResult AreFriendsWithPhotographer(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.GetEntities(delegate (global::Sims3.Gameplay.Actors.Sim s)
			{
				return s.IsHuman;
			});
			global::Sims3.Gameplay.Actors.Sim photographer = helper.Photographer;
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Actors.Sim sim = item.GetObject() as global::Sims3.Gameplay.Actors.Sim;
				if (BFFOrFriendButNotFamily(photographer, sim))
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Pairs human sims whose relationship reports AreFriendsOrRomantic. No family exclusion is
		/// applied here, unlike AreFriends.
		/// </summary>
		public static SubjectScoringFunctionResult AreFriendsOrRomantic(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.GetEntities(delegate (global::Sims3.Gameplay.Actors.Sim s)
			{
				return s.IsHuman;
			});
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Actors.Sim sim = item.GetObject() as global::Sims3.Gameplay.Actors.Sim;
				foreach (ScreenGrabEntity item2 in entities)
				{
					global::Sims3.Gameplay.Actors.Sim sim2 = item2.GetObject() as global::Sims3.Gameplay.Actors.Sim;
					global::Sims3.Gameplay.Socializing.Relationship relationship = sim.GetRelationship(sim2, false);
					if (relationship != null && relationship.AreFriendsOrRomantic())
					{
						subjectScoringFunctionResult.AddKeyObject(item);
						subjectScoringFunctionResult.AddKeyObject(item2);
					}
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Pairs human sims whose relationship reports AreRomantic, checking every ordered pair.
		/// </summary>
		public static SubjectScoringFunctionResult AreRomantic(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.GetEntities(delegate (global::Sims3.Gameplay.Actors.Sim s)
			{
				return s.IsHuman;
			});
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Actors.Sim sim = item.GetObject() as global::Sims3.Gameplay.Actors.Sim;
				foreach (ScreenGrabEntity item2 in entities)
				{
					global::Sims3.Gameplay.Actors.Sim sim2 = item2.GetObject() as global::Sims3.Gameplay.Actors.Sim;
					global::Sims3.Gameplay.Socializing.Relationship relationship = sim.GetRelationship(sim2, false);
					if (relationship != null && relationship.AreRomantic())
					{
						subjectScoringFunctionResult.AddKeyObject(item);
						subjectScoringFunctionResult.AddKeyObject(item2);
					}
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Adds each human sim that the photographer's relationship marks as romantic.
		/// </summary>
		public static SubjectScoringFunctionResult AreRomanticWithPhotographer(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.GetEntities(delegate (global::Sims3.Gameplay.Actors.Sim s)
			{
				return s.IsHuman;
			});
			global::Sims3.Gameplay.Actors.Sim photographer = helper.Photographer;
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Actors.Sim sim = item.GetObject() as global::Sims3.Gameplay.Actors.Sim;
				global::Sims3.Gameplay.Socializing.Relationship relationship = photographer.GetRelationship(sim, false);
				if (relationship != null && relationship.AreRomantic())
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Pairs human sims whose relationship reports AreEnemies, checking every ordered pair.
		/// </summary>
		public static SubjectScoringFunctionResult AreEnemies(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.GetEntities(delegate (global::Sims3.Gameplay.Actors.Sim s)
			{
				return s.IsHuman;
			});
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Actors.Sim sim = item.GetObject() as global::Sims3.Gameplay.Actors.Sim;
				foreach (ScreenGrabEntity item2 in entities)
				{
					global::Sims3.Gameplay.Actors.Sim sim2 = item2.GetObject() as global::Sims3.Gameplay.Actors.Sim;
					global::Sims3.Gameplay.Socializing.Relationship relationship = sim.GetRelationship(sim2, false);
					if (relationship != null && relationship.AreEnemies())
					{
						subjectScoringFunctionResult.AddKeyObject(item);
						subjectScoringFunctionResult.AddKeyObject(item2);
					}
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Mirror of SocialRuleAddsBits that tests InteractionBitsRemoved instead of
		/// InteractionBitsAdded. It pairs the social's initiator with its human target when any
		/// parsed bit is removed.
		/// </summary>
		public static SubjectScoringFunctionResult SocialRuleRemovesBits(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			if (!ParserFunctions.TryParseEnum(definition.Arg0, out global::Sims3.Gameplay.Socializing.LongTermRelationship.InteractionBits result, global::Sims3.Gameplay.Socializing.LongTermRelationship.InteractionBits.None))
			{
				ReportError("SocialRuleRemovesBits", "Arg0 should be an element of the LongTermRelationship.InteractionBits enum.", definition);
				return subjectScoringFunctionResult;
			}
			List<ScreenGrabEntity> entities = helper.GetEntities(delegate (global::Sims3.Gameplay.Actors.Sim s)
			{
				return s.IsHuman;
			});
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Actors.Sim sim = item.GetObject() as global::Sims3.Gameplay.Actors.Sim;
				global::Sims3.Gameplay.Socializing.SocialInteractionA socialInteractionA = sim.InteractionQueue.RunningInteraction as global::Sims3.Gameplay.Socializing.SocialInteractionA;
				if (socialInteractionA == null || socialInteractionA.TargetEffect == null || socialInteractionA.TargetEffect.RHS == null || (socialInteractionA.TargetEffect.RHS.InteractionBitsRemoved & result) == 0)
				{
					continue;
				}
				foreach (ScreenGrabEntity item2 in entities)
				{
					if (socialInteractionA.Target == item2.GetObject())
					{
						subjectScoringFunctionResult.AddKeyObject(item);
						subjectScoringFunctionResult.AddKeyObject(item2);
					}
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Keeps every entity, of any type, whose type name contains none of Arg0 to Arg3. Arg0 is
		/// required, so an empty filter cannot turn this into "keep everything".
		/// </summary>
		public static SubjectScoringFunctionResult NoneOfTheseClassStrings(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			if (string.IsNullOrEmpty(definition.Arg0))
			{
				ReportError("NoneOfTheseClassStrings", "Arg0 must be a search string and cannot be null", definition);
				return subjectScoringFunctionResult;
			}
			List<ScreenGrabEntity> entities = helper.Entities;
			foreach (ScreenGrabEntity item in entities)
			{
				string typeName = item.GetTypeName();
				if (!StringUtil.ContainsAny(typeName, definition.Arg0, definition.Arg1, definition.Arg2, definition.Arg3))
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Instance-name counterpart of NoneOfTheseClassStrings: keeps entities whose
		/// GetInstanceName contains none of Arg0 to Arg3.
		/// </summary>
		public static SubjectScoringFunctionResult NoneOfTheseInstanceStrings(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			if (string.IsNullOrEmpty(definition.Arg0))
			{
				ReportError("NoneOfTheseInstanceStrings", "Arg0 must be a search string and cannot be null", definition);
				return subjectScoringFunctionResult;
			}
			List<ScreenGrabEntity> entities = helper.Entities;
			foreach (ScreenGrabEntity item in entities)
			{
				string instanceName = item.GetInstanceName();
				if (!StringUtil.ContainsAny(instanceName, definition.Arg0, definition.Arg1, definition.Arg2, definition.Arg3))
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Keeps entities whose type name contains any of Arg0 to Arg3. Each one is weighted by its
		/// screen coverage, and rabbit holes are further scaled by how they face the photographer.
		/// </summary>
		public static SubjectScoringFunctionResult AnyOfTheseObjects(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.Entities;
			foreach (ScreenGrabEntity item in entities)
			{
				string typeName = item.GetTypeName();
				if (StringUtil.ContainsAny(typeName, definition.Arg0, definition.Arg1, definition.Arg2, definition.Arg3))
				{
					float num = 1f;
					if (item.GetObject() is global::Sims3.Gameplay.Abstracts.RabbitHole)
					{
						// The facing factor is (dot + 1.01) / 4. A dot of 1 gives 0.5025, 0 gives
						// 0.2525, and -1 gives 0.0025, so a rabbit hole gets at most about half
						// the weight of an ordinary object with the same coverage.
						num = (item.GetObject().GetDotProductToObject(helper.Photographer) + 1.01f) / 4f;
					}
					subjectScoringFunctionResult.AddKeyObject(item, item.mCoverage * num);
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Requires one entity per non-empty argument, chosen as the highest-coverage entity whose
		/// type name contains that argument. It returns those entities only if every non-empty
		/// argument found a match.
		/// </summary>
		public static SubjectScoringFunctionResult AllOfTheseObjects(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.Entities;
			// Bit i of num marks Arg i as present. For example, Arg0 and Arg2 set give num = 1 | 4
			// = 5.
			int num = 0;
			string[] array = new string[4];
			if (!string.IsNullOrEmpty(definition.Arg0))
			{
				num |= 1;
				array[0] = definition.Arg0;
			}
			if (!string.IsNullOrEmpty(definition.Arg1))
			{
				num |= 2;
				array[1] = definition.Arg1;
			}
			if (!string.IsNullOrEmpty(definition.Arg2))
			{
				num |= 4;
				array[2] = definition.Arg2;
			}
			if (!string.IsNullOrEmpty(definition.Arg3))
			{
				num |= 8;
				array[3] = definition.Arg3;
			}
			ScreenGrabEntity[] array2 = new ScreenGrabEntity[4];
			// Best coverage per slot starts at 0. Because the test below is strictly greater, an
			// entity with zero coverage can never fill a slot.
			float[] array3 = new float[4]
			{
				0f,
				0f,
				0f,
				0f
			};
			if (num == 0)
			{
				ReportError("AllObjects", "There must be at least one argument to check for object name", definition);
				return subjectScoringFunctionResult;
			}
			int num2 = 0;
			foreach (ScreenGrabEntity item in entities)
			{
				if (item.GetObject() == null)
				{
					continue;
				}
				string typeName = item.GetTypeName();
				for (int i = 0; i < 4; i++)
				{
					// An entity can fill several slots if its name contains several arguments. A
					// later entity replaces the slot only with strictly larger coverage, so ties
					// keep the first one found.
					if ((num & (1 << i)) != 0 && StringUtil.ContainsAny(typeName, array[i]) && !(item.mCoverage <= array3[i]))
					{
						array3[i] = item.mCoverage;
						num2 |= 1 << i;
						array2[i] = item;
					}
				}
			}
			// num2 collects the slots that found an entity. Any present argument left unmatched
			// makes num2 differ from num, and the result stays empty.
			if (num2 == num)
			{
				for (int j = 0; j < 4; j++)
				{
					if ((num & (1 << j)) != 0)
					{
						subjectScoringFunctionResult.AddKeyObject(array2[j]);
					}
				}
				return subjectScoringFunctionResult;
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Keeps non-null entity objects whose IsHaunted is true.
		/// </summary>
		public static SubjectScoringFunctionResult HauntedObjects(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.Entities;
			foreach (ScreenGrabEntity item in entities)
			{
				if (item.GetObject() != null)
				{
					global::Sims3.Gameplay.Abstracts.GameObject @object = item.GetObject();
					if (@object != null && @object.IsHaunted)
					{
						subjectScoringFunctionResult.AddKeyObject(item);
					}
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Keeps entities whose instance name contains any of Arg0 to Arg3. Arg0 must be non-empty.
		/// </summary>
		public static SubjectScoringFunctionResult ObjectInstanceName(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.Entities;
			if (string.IsNullOrEmpty(definition.Arg0))
			{
				ReportError("ObjectInstanceName", "Arg0 must be a search string and cannot be null", definition);
				return subjectScoringFunctionResult;
			}
			foreach (ScreenGrabEntity item in entities)
			{
				string instanceName = item.GetInstanceName();
				if (StringUtil.ContainsAny(instanceName, definition.Arg0, definition.Arg1, definition.Arg2, definition.Arg3))
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Keeps GameObjects that FireManager reports as burning. Objects whose short type name is
		/// exactly "Fire" or "FireSource" are excluded.
		/// </summary>
		public static SubjectScoringFunctionResult BurningObjects(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.GetEntities<global::Sims3.Gameplay.Abstracts.GameObject>();
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Abstracts.GameObject @object = item.GetObject();
				string name = @object.GetType().Name;
				if (name != "Fire" && name != "FireSource" && global::Sims3.Gameplay.Controllers.FireManager.IsObjectBurning(@object))
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Returns a plain score of 1 when the current world equals the WorldName parsed from Arg0,
		/// and 0 otherwise. No key objects are produced. A failed parse is reported, but the
		/// comparison still runs with whatever value the parse left.
		/// </summary>
		public static SubjectScoringFunctionResult OnlyInWorldName(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			if (!ParserFunctions.TryParseEnum(definition.Arg0, out global::Sims3.SimIFace.WorldName result, global::Sims3.SimIFace.WorldName.Unknown))
			{
				ReportError("OnlyInWorld", "Arg0 should be an element of the WorldName enum: ", definition);
			}
			if (global::Sims3.SimIFace.GameUtils.GetCurrentWorld() == result)
			{
				return new SubjectScoringFunctionResult(1f);
			}
			return new SubjectScoringFunctionResult(0f);
		}

		/// <summary>
		/// Returns a bool-based result from the WorldType parsed from Arg0, comparing it with the
		/// vacation state. The parse default is Neighborhood.
		/// </summary>
		public static SubjectScoringFunctionResult OnlyInWorldType(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			if (!ParserFunctions.TryParseEnum(definition.Arg0, out global::Sims3.SimIFace.WorldType result, global::Sims3.SimIFace.WorldType.Neighborhood))
			{
				ReportError("OnlyInWorld", "Arg0 should be an element of the GameUtils.WorldType enum: ", definition);
			}
			bool flag = false;
			// Neighborhood is true when not on vacation, and Vacation is true when on vacation.
			// Any other WorldType leaves flag false.
			switch (result)
			{
				case global::Sims3.SimIFace.WorldType.Neighborhood:
					flag = !global::Sims3.SimIFace.GameUtils.IsOnVacation();
					break;
				case global::Sims3.SimIFace.WorldType.Vacation:
					flag = global::Sims3.SimIFace.GameUtils.IsOnVacation();
					break;
			}
			return new SubjectScoringFunctionResult(flag);
		}

		/// <summary>
		/// Keeps GameObjects whose current lot is not the photographer's LotHome. Objects with no
		/// current lot also pass when LotHome is set.
		/// </summary>
		public static SubjectScoringFunctionResult NotHomeLot(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.GetEntities<global::Sims3.Gameplay.Abstracts.GameObject>();
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Abstracts.GameObject @object = item.GetObject();
				if (@object.LotCurrent != helper.Photographer.LotHome)
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Keeps GameObjects whose Level is negative.
		/// </summary>
		public static SubjectScoringFunctionResult BasementObjects(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.GetEntities<global::Sims3.Gameplay.Abstracts.GameObject>();
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Abstracts.GameObject @object = item.GetObject();
				if (@object.Level < 0)
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Tests the current hour against Arg0 and Arg1 with strict bounds. When start is not below
		/// end, the window wraps past midnight. Missing arguments default to 0.
		/// </summary>
		public static SubjectScoringFunctionResult TimeOfDay(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			float num = ParserFunctions.ParseFloat(definition.Arg0, 0f);
			float num2 = ParserFunctions.ParseFloat(definition.Arg1, 0f);
			// Arg0 9, Arg1 17: 12 passes, 9 fails. Arg0 20, Arg1 6: 22 and 3 pass, 12 fails. With
			// both at 0, any hour other than exactly 0 passes.
			return new SubjectScoringFunctionResult((!(num < num2)) ? (global::Sims3.Gameplay.Utilities.SimClock.Hours24 > num || global::Sims3.Gameplay.Utilities.SimClock.Hours24 < num2) : (global::Sims3.Gameplay.Utilities.SimClock.Hours24 > num && global::Sims3.Gameplay.Utilities.SimClock.Hours24 < num2));
		}

		/// <summary>
		/// Arg0 "Any" keeps every Plant. Otherwise a plant is kept when its PlantDef.PlantName
		/// contains Arg0.
		/// </summary>
		public static SubjectScoringFunctionResult Plant(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.GetEntities<global::Sims3.Gameplay.Objects.Gardening.Plant>();
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Objects.Gardening.Plant plant = item.GetObject() as global::Sims3.Gameplay.Objects.Gardening.Plant;
				if (definition.Arg0 == "Any")
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
				else if (StringUtil.ContainsAny(plant.PlantDef.PlantName, definition.Arg0))
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Keeps Ingredient objects. The test direction is reversed from Plant: Arg0 is searched
		/// for the ingredient's key, so one Arg0 string can list several keys.
		/// </summary>
		public static SubjectScoringFunctionResult Ingredient(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.GetEntities<global::Sims3.Gameplay.Objects.FoodObjects.Ingredient>();
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Objects.FoodObjects.Ingredient ingredient = item.GetObject() as global::Sims3.Gameplay.Objects.FoodObjects.Ingredient;
				// An empty Arg0 or exactly "Any" accepts every ingredient. Otherwise the
				// ingredient passes when its Data.Key is a substring of Arg0.
				if (string.IsNullOrEmpty(definition.Arg0) || !(definition.Arg0 != "Any") || definition.Arg0.Contains(ingredient.Data.Key))
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Keeps every GameObject that has a SculptureComponent, whatever its quality.
		/// </summary>
		public static SubjectScoringFunctionResult SimSculpture(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.GetEntities<global::Sims3.Gameplay.Abstracts.GameObject>();
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Abstracts.GameObject @object = item.GetObject();
				if (@object.SculptureComponent != null)
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Scores the subject named in Arg0 through the helper and passes its result through only
		/// when the number of key objects lies in the inclusive range Arg1 to Arg2. Otherwise it
		/// returns an empty result.
		/// </summary>
		public static SubjectScoringFunctionResult KeyObjectCount(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			string definitionName = definition.Arg0;
			SubjectDefinition definition2 = PhotographySubjects.GetDefinition(definitionName);
			if (definition2 == null)
			{
				ReportError("KeyObjectCount", "Arg0 must be a valid photo subject: ", definition);
				return new SubjectScoringFunctionResult();
			}
			// int.MinValue and int.MaxValue are the failure sentinels, so an argument equal to
			// either limit is rejected just like an unparsable one.
			int num = ParserFunctions.ParseInt(definition.Arg1, int.MinValue);
			int num2 = ParserFunctions.ParseInt(definition.Arg2, int.MaxValue);
			if (num == int.MinValue || num2 == int.MaxValue || num > num2)
			{
				ReportError("KeyObjectCount", "Arg1 and Arg2 should be ints, and Arg1 must be less than or equal to Arg2: ", definition);
				return new SubjectScoringFunctionResult();
			}
			// The nested subject is scored with the same helper, so it sees the same shot. For
			// example, with Arg1 "2" and Arg2 "4", 3 key objects return the nested result and 5
			// return an empty one.
			SubjectScoringFunctionResult subjectScoringFunctionResult = helper.Score(definition2);
			int keyObjectCount = subjectScoringFunctionResult.GetKeyObjectCount();
			if (keyObjectCount < num || keyObjectCount > num2)
			{
				return new SubjectScoringFunctionResult();
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Keeps GameObjects whose RoomId is not an outside room. Outdoors is the same test
		/// inverted.
		/// </summary>
		public static SubjectScoringFunctionResult Indoors(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.GetEntities<global::Sims3.Gameplay.Abstracts.GameObject>();
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Abstracts.GameObject @object = item.GetObject();
				if (!global::Sims3.Gameplay.Core.LotManager.RoomIdIsOutside(@object.RoomId))
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
			}
			return subjectScoringFunctionResult;
		}

		public static SubjectScoringFunctionResult Outdoors(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.GetEntities<global::Sims3.Gameplay.Abstracts.GameObject>();
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Abstracts.GameObject @object = item.GetObject();
				if (global::Sims3.Gameplay.Core.LotManager.RoomIdIsOutside(@object.RoomId))
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Keeps objects on a lot whose IsResidentialLot is true. Objects with no current lot are
		/// skipped.
		/// </summary>
		public static SubjectScoringFunctionResult Residential(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.GetEntities<global::Sims3.Gameplay.Abstracts.GameObject>();
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Abstracts.GameObject @object = item.GetObject();
				global::Sims3.Gameplay.Core.Lot lotCurrent = @object.LotCurrent;
				if (lotCurrent != null && lotCurrent.IsResidentialLot)
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Keeps objects on a lot whose meta-autonomy type equals Arg0. A failed parse is reported,
		/// but filtering still runs with the parsed value.
		/// </summary>
		public static SubjectScoringFunctionResult Venue(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			if (!ParserFunctions.TryParseEnum(definition.Arg0, out global::Sims3.Gameplay.Core.Lot.MetaAutonomyType result, global::Sims3.Gameplay.Core.Lot.MetaAutonomyType.None))
			{
				ReportError("Venue", "Arg0 should be an element of the Lot.MetaAutonomyType enum: ", definition);
			}
			SubjectScoringFunctionResult subjectScoringFunctionResult = new SubjectScoringFunctionResult();
			List<ScreenGrabEntity> entities = helper.GetEntities<global::Sims3.Gameplay.Abstracts.GameObject>();
			foreach (ScreenGrabEntity item in entities)
			{
				global::Sims3.Gameplay.Abstracts.GameObject @object = item.GetObject();
				global::Sims3.Gameplay.Core.Lot lotCurrent = @object.LotCurrent;
				if (lotCurrent != null && lotCurrent.GetMetaAutonomyType == result)
				{
					subjectScoringFunctionResult.AddKeyObject(item);
				}
			}
			return subjectScoringFunctionResult;
		}

		/// <summary>
		/// Scores each named subject in Arg0 to Arg3, sums the positive scores, and merges their
		/// key objects without duplicates. If no subject scored above zero, it returns an empty
		/// result.
		/// </summary>
		public static SubjectScoringFunctionResult Op_AtLeastOne(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			new SubjectScoringFunctionResult();
			float num = 0f;
			List<ScreenGrabEntity> entities = new List<ScreenGrabEntity>();
			// Scores add up. For example, subjects scoring 0.5, 0 and 2 give 2.5, and the subject
			// scoring 0 contributes no key objects.
			num = AtLeastOneHelper(definition.Arg0, helper, entities);
			num += AtLeastOneHelper(definition.Arg1, helper, entities);
			num += AtLeastOneHelper(definition.Arg2, helper, entities);
			num += AtLeastOneHelper(definition.Arg3, helper, entities);
			if (num > 0f)
			{
				return new SubjectScoringFunctionResult(num, entities);
			}
			return new SubjectScoringFunctionResult();
		}

		/// <summary>
		/// Scores one subject by name and returns its score if positive, else 0. It appends that
		/// subject's key objects to the shared entities list.
		/// </summary>
		public static float AtLeastOneHelper(string subject, SubjectScoringHelper helper, List<ScreenGrabEntity> entities)
		{
			float num = 0f;
			if (!string.IsNullOrEmpty(subject))
			{
				SubjectScoringFunctionResult subjectScoringFunctionResult = helper.Score(subject);
				if (subjectScoringFunctionResult.Score > 0f)
				{
					num = subjectScoringFunctionResult.Score;
					// The first subject's key objects are added in bulk. Later subjects add only
					// objects not already in the list, giving a union across subjects.
					if (entities.Count == 0)
					{
						entities.AddRange(subjectScoringFunctionResult.KeyObjects);
					}
					else
					{
						foreach (ScreenGrabEntity keyObject in subjectScoringFunctionResult.KeyObjects)
						{
							if (!entities.Contains(keyObject))
							{
								entities.Add(keyObject);
							}
						}
					}
				}
			}
			return num;
		}

		/// <summary>
		/// Requires every named subject to score above zero. The score starts at 1 and accumulates
		/// each subject's score, and key objects are unioned. For example, subjects scoring 0.5 and
		/// 2 give 1 + 0.5 + 2 = 3.5.
		/// </summary>
		public static SubjectScoringFunctionResult Op_All(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			new SubjectScoringFunctionResult();
			float score = 1f;
			bool hadEntities = false;
			List<ScreenGrabEntity> entities = new List<ScreenGrabEntity>();
			Op_All(definition.Arg0, helper, ref score, entities, ref hadEntities);
			Op_All(definition.Arg1, helper, ref score, entities, ref hadEntities);
			Op_All(definition.Arg2, helper, ref score, entities, ref hadEntities);
			Op_All(definition.Arg3, helper, ref score, entities, ref hadEntities);
			// If any subject contributed key objects but a later zero score cleared them, the
			// result is empty. When no subject ever produced key objects, a result with the
			// current score and an empty list is returned instead.
			if (hadEntities && entities.Count == 0)
			{
				return new SubjectScoringFunctionResult();
			}
			return new SubjectScoringFunctionResult(score, entities);
		}

		/// <summary>
		/// Processes one subject for Op_All, updating the shared score, entity list and hadEntities
		/// flag in place.
		/// </summary>
		private static void Op_All(string subject, SubjectScoringHelper helper, ref float score, List<ScreenGrabEntity> entities, ref bool hadEntities)
		{
			// Once score is 0, later subjects are not scored at all, so a failing subject stops
			// the remaining calls to helper.Score.
			if (score != 0f && !string.IsNullOrEmpty(subject))
			{
				SubjectScoringFunctionResult subjectScoringFunctionResult = helper.Score(subject);
				score += subjectScoringFunctionResult.Score;
				// A zero score fails the whole operation: score is reset to 0 and the collected
				// entities are discarded.
				if (subjectScoringFunctionResult.Score == 0f)
				{
					score = 0f;
					entities.Clear();
				}
				else if (entities.Count == 0)
				{
					entities.AddRange(subjectScoringFunctionResult.KeyObjects);
				}
				else
				{
					foreach (ScreenGrabEntity keyObject in subjectScoringFunctionResult.KeyObjects)
					{
						if (!entities.Contains(keyObject))
						{
							entities.Add(keyObject);
						}
					}
				}
				// hadEntities latches true once the list has ever been non-empty. Op_All uses it
				// to tell "emptied by a failure" from "never had any".
				hadEntities = hadEntities || entities.Count > 0;
			}
		}

		/// <summary>
		/// Like Op_All, but the key objects are intersected across subjects instead of unioned. A
		/// later subject that introduces a new key object fails the whole operation.
		/// </summary>
		public static SubjectScoringFunctionResult Op_And(SubjectDefinition definition, SubjectScoringHelper helper)
		{
			new SubjectScoringFunctionResult();
			float score = 1f;
			bool hadEntities = false;
			List<ScreenGrabEntity> entities = new List<ScreenGrabEntity>();
			Op_And(definition.Arg0, helper, ref score, entities, ref hadEntities);
			Op_And(definition.Arg1, helper, ref score, entities, ref hadEntities);
			Op_And(definition.Arg2, helper, ref score, entities, ref hadEntities);
			Op_And(definition.Arg3, helper, ref score, entities, ref hadEntities);
			if (hadEntities && entities.Count == 0)
			{
				return new SubjectScoringFunctionResult();
			}
			return new SubjectScoringFunctionResult(score, entities);
		}

		/// <summary>
		/// Processes one subject for Op_And, updating the shared score, entity list and hadEntities
		/// flag in place.
		/// </summary>
		private static void Op_And(string subject, SubjectScoringHelper helper, ref float score, List<ScreenGrabEntity> entities, ref bool hadEntities)
		{
			if (score != 0f && !string.IsNullOrEmpty(subject))
			{
				SubjectScoringFunctionResult subjectScoringFunctionResult = helper.Score(subject);
				score += subjectScoringFunctionResult.Score;
				if (subjectScoringFunctionResult.Score == 0f)
				{
					score = 0f;
					entities.Clear();
				}
				else if (entities.Count == 0)
				{
					entities.AddRange(subjectScoringFunctionResult.KeyObjects);
				}
				else
				{
					// Collects this subject's key objects that were already in the list. These
					// become the narrowed list below.
					List<ScreenGrabEntity> list = new List<ScreenGrabEntity>();
					bool flag = false;
					foreach (ScreenGrabEntity keyObject in subjectScoringFunctionResult.KeyObjects)
					{
						flag = true;
						if (entities.Contains(keyObject))
						{
							list.Add(keyObject);
							continue;
						}
						// A non-empty list means an earlier call already set hadEntities. So any
						// key object not in the list zeroes the score, clears the list and stops.
						// For example, {A, B} followed by {A, C} fails.
						if (hadEntities)
						{
							score = 0f;
							entities.Clear();
							return;
						}
					}
					// The list is replaced only when this subject had key objects. For example,
					// {A, B} followed by {A} narrows to {A}, while a subject with no key objects
					// leaves the list as it was.
					if (flag)
					{
						entities.Clear();
						entities.AddRange(list);
					}
				}
				hadEntities = hadEntities || entities.Count > 0;
			}
		}
	}
}
