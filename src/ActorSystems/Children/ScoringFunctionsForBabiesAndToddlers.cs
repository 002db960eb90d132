/*
 * Computes score multipliers that autonomy uses to weigh interactions aimed at babies and
 * toddlers, so care interactions score by how much the child currently needs them. Each scoring
 * function resolves the target child, picks a motive (Social, Fun, Hunger, Hygiene or Energy) and
 * routes it through ConvertValueToMultiplier, which turns the motive's desire into a fraction of a
 * maximum intensity. Targets that are not a baby or toddler get a neutral 1. The hunger curve's
 * maximum is cached in a static field on first successful read and scales every call made through
 * the two-argument overload.
 */
using System;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Socializing;
using Sims3.SimIFace.CAS;
namespace Sims3.Gameplay.ActorSystems.Children
{
public static class ScoringFunctionsForBabiesAndToddlers
{
    /// <summary>
    /// Every motive, not only hunger, is divided by the hunger curve's maximum here, so results for
    /// different motives share one scale.
    /// </summary>
    public static float ConvertValueToMultiplier(Sim sim, CommodityKind motive) {
		return ConvertValueToMultiplier(sim, motive, HungerIntensity);
	}
	public static float ConvertValueToMultiplier(Sim sim, CommodityKind motive, float maxIntensity) {
		// Sleeping sims and motives already at their maximum score 0, so autonomy is not drawn to
		// tend them.
		if (sim.IsSleeping) {
			return 0f;
		}
		if (sim.Motives.IsMax(motive)) {
			return 0f;
		}
		float currentIntensity = sim.Motives.GetValue(motive);
		float num = sim.Autonomy.InteractionScorer.GetDesireYFromX(motive, currentIntensity);
		Desire desire = sim.Autonomy.InteractionScorer.GetDesire(motive);
		// With no desire curve the maximum counts as 0.
		float maxIntensity2 = (desire == null) ? 0f : desire.MaxY;
		// Result is the motive's desire scaled by maxIntensity. With desire 40 and
		// maxIntensity 100, this gives 0.4; a fully satisfied motive scores near 0. A zero
		// maxIntensity divides to infinity or NaN.
		float num3 = num / maxIntensity;
		// Energy fallback: when the desire is zero but autonomy still wants sleep considered, the
		// sleep desire constant is divided by the motive's own curve maximum (maxIntensity2), not
		// by maxIntensity.
		if ((num3 == 0f) && ((motive == CommodityKind.Energy) && sim.Autonomy.ConsiderSleepingEvenWhenNotSleepy())) {
			return Autonomy.Autonomy.kDesireToGoToSleepWhenSleepy / maxIntensity2;
		}
		return num3;
	}
    /// <summary>
    /// Lazily filled cache of the hunger curve's MaxY; 0 means it has not been loaded yet.
    /// </summary>
    private static float sMaxHunger;
	public static float HungerIntensity {
		get {
			// If the tuning is missing, the field stays 0, the getter returns 0, and the lookup is
			// retried on the next call.
			if (sMaxHunger == 0f) {
				MotiveTuning tuning = MotiveTuning.GetTuning(CommodityKind.Hunger);
				if (tuning != null) {
					sMaxHunger = tuning.Curve.MaxY;
				}
			}
			return sMaxHunger;
		}
	}
	/// <summary>
	/// The target is checked first; if it is not a baby or toddler Sim, a targeted object is
	/// scanned and the first baby or toddler among its users supplies the score.
	/// </summary>
	[ScoringFunction]
	public static float PlayWithMultiplier(Sim Actor, InteractionObjectPair interactionObjectPair) {
		Sim sim = interactionObjectPair.Target as Sim;
		float result;
		if ((sim != null) && TryGetMultiplierForBabyOrToddler(sim, out result)) {
			return result;
		}
		GameObject gameObject = interactionObjectPair.Target as GameObject;
		if (gameObject != null) {
			foreach (Sim sim2 in gameObject.ActorsUsingMe) {
				if ((sim2 != null) && TryGetMultiplierForBabyOrToddler(sim2, out result)) {
					return result;
				}
			}
		}
		return 1f;
	}

	/// <summary>
	/// Age is compared for an exact Baby or Toddler value. A toddler takes the larger need: Social
	/// 0.2 and Fun 0.7 give 0.7. Other ages report false with multiplier 0, which callers replace
	/// with 1.
	/// </summary>
	private static bool TryGetMultiplierForBabyOrToddler(Sim sim, out float multiplier) {
		switch (sim.SimDescription.Age) {
		case CASAgeGenderFlags.Baby:
			multiplier = ConvertValueToMultiplier(sim, CommodityKind.Social);
			return true;
		case CASAgeGenderFlags.Toddler:
			multiplier = Math.Max(ConvertValueToMultiplier(sim, CommodityKind.Social), ConvertValueToMultiplier(sim, CommodityKind.Fun));
			return true;
		default:
			multiplier = 0f;
			return false;
		}
	}

	[ScoringFunction]
	public static float SnuggleMultiplier(Sim Actor, InteractionObjectPair interactionObjectPair) {
		Sim sim = interactionObjectPair.Target as Sim;
		// A neutral 1 leaves the interaction's score unchanged when the target is not a Sim or is
		// older than a toddler.
		if ((sim != null) && sim.SimDescription.ToddlerOrBelow) {
			return ConvertValueToMultiplier(sim, CommodityKind.Social);
		}
		return 1f;
	}

	/// <summary>
	/// The feeding functions (bottle, floor, baby food, serve) all key on Hunger with this same
	/// shape.
	/// </summary>
	[ScoringFunction]
	public static float GiveBottleSimMultiplier(Sim Actor, InteractionObjectPair interactionObjectPair) {
		Sim sim = interactionObjectPair.Target as Sim;
		if ((sim != null) && sim.SimDescription.ToddlerOrBelow) {
			return ConvertValueToMultiplier(sim, CommodityKind.Hunger);
		}
		return 1f;
	}

	/// <summary>
	/// Diaper changes key on Hygiene.
	/// </summary>
	[ScoringFunction]
	public static float ChangeDiaperMultiplier(Sim Actor, InteractionObjectPair interactionObjectPair) {
		Sim sim = interactionObjectPair.Target as Sim;
		if ((sim != null) && sim.SimDescription.ToddlerOrBelow) {
			return ConvertValueToMultiplier(sim, CommodityKind.Hygiene);
		}
		return 1f;
	}

	[ScoringFunction]
	public static float ChatMultiplier(Sim Actor, InteractionObjectPair interactionObjectPair) {
		Sim sim = interactionObjectPair.Target as Sim;
		if ((sim != null) && sim.SimDescription.ToddlerOrBelow) {
			return ConvertValueToMultiplier(sim, CommodityKind.Social);
		}
		return 1f;
	}

	/// <summary>
	/// Same baby and toddler rule as PlayWithMultiplier, but only a Sim target is considered.
	/// </summary>
	[ScoringFunction]
	public static float TossInAirMultiplier(Sim Actor, InteractionObjectPair interactionObjectPair) {
		Sim sim = interactionObjectPair.Target as Sim;
		float result;
		if ((sim != null) && TryGetMultiplierForBabyOrToddler(sim, out result)) {
			return result;
		}
		return 1f;
	}

	[ScoringFunction]
	public static float TickleMultiplier(Sim Actor, InteractionObjectPair interactionObjectPair) {
		Sim sim = interactionObjectPair.Target as Sim;
		float result;
		if ((sim != null) && TryGetMultiplierForBabyOrToddler(sim, out result)) {
			return result;
		}
		return 1f;
	}

	[ScoringFunction]
	public static float AttackWithClawMultiplier(Sim Actor, InteractionObjectPair interactionObjectPair) {
		Sim sim = interactionObjectPair.Target as Sim;
		if ((sim != null) && sim.SimDescription.ToddlerOrBelow) {
			return ConvertValueToMultiplier(sim, CommodityKind.Social);
		}
		return 1f;
	}

	[ScoringFunction]
	public static float FeedOnFloorMultiplier(Sim Actor, InteractionObjectPair interactionObjectPair) {
		Sim sim = interactionObjectPair.Target as Sim;
		if ((sim != null) && sim.SimDescription.ToddlerOrBelow) {
			return ConvertValueToMultiplier(sim, CommodityKind.Hunger);
		}
		return 1f;
	}

	[ScoringFunction]
	public static float GiveBabyFoodMultiplier(Sim Actor, InteractionObjectPair interactionObjectPair) {
		Sim sim = interactionObjectPair.Target as Sim;
		if ((sim != null) && sim.SimDescription.ToddlerOrBelow) {
			return ConvertValueToMultiplier(sim, CommodityKind.Hunger);
		}
		return 1f;
	}

	[ScoringFunction]
	public static float ServeFoodMultiplier(Sim Actor, InteractionObjectPair interactionObjectPair) {
		Sim sim = interactionObjectPair.Target as Sim;
		if ((sim != null) && sim.SimDescription.ToddlerOrBelow) {
			return ConvertValueToMultiplier(sim, CommodityKind.Hunger);
		}
		return 1f;
	}

	/// <summary>
	/// The carrying variant passes true, so a baby scores 1 whether or not it has a Parent.
	/// </summary>
	[ScoringFunction]
	public static float PutCarriedBabyOrToddlerInCribMultiplier(Sim Actor, InteractionObjectPair interactionObjectPair) {
		return GetScoreForPuttingKidsInCrib(Actor, interactionObjectPair, true);
	}

	[ScoringFunction]
	public static float PutBabyOrToddlerInCrib(Sim Actor, InteractionObjectPair interactionObjectPair) {
		return GetScoreForPuttingKidsInCrib(Actor, interactionObjectPair, false);
	}

	/// <summary>
	/// Sum of both sims' energy multipliers, so a tired reader and a tired child each add: 0.3 plus
	/// 0.5 gives 0.8, and the result can exceed 1.
	/// </summary>
	[ScoringFunction]
	public static float ReadToSleepMultiplier(Sim Actor, InteractionObjectPair interactionObjectPair) {
		Sim sim = interactionObjectPair.Target as Sim;
		float num = ConvertValueToMultiplier(Actor, CommodityKind.Energy);
		float num2 = ConvertValueToMultiplier(sim, CommodityKind.Energy);
		return num2 + num;
	}

	private static float GetScoreForPuttingKidsInCrib(Sim Actor, InteractionObjectPair interactionObjectPair, bool forceBabiesInCrib) {
		Sim sim = interactionObjectPair.Target as Sim;
		// With no Sim target, the child held in the actor's carrying posture is used instead.
		if ((sim == null) && (Actor.CarryingChildPosture != null)) {
			sim = Actor.CarryingChildPosture.Child;
		}
		if (sim != null) {
			if (sim.SimDescription.Baby) {
				// A baby with a Parent scores 0 unless forced; with no Parent, or when forced, it
				// scores 1.
				if (forceBabiesInCrib || sim.Parent == null) {
					return 1f;
				}
				return 0f;
			}
			// Toddlers use the same energy sum as ReadToSleepMultiplier. Any other age, or no
			// child found, falls through to 1.
			if (sim.SimDescription.Toddler) {
				float num = ConvertValueToMultiplier(Actor, CommodityKind.Energy);
				float num2 = ConvertValueToMultiplier(sim, CommodityKind.Energy);
				return num2 + num;
			}
		}
		return 1f;
	}

	/// <summary>
	/// A constant 0 multiplier zeroes the score of any interaction it is attached to.
	/// </summary>
	[ScoringFunction]
	public static float ForceScoreToZero(Sim Actor, InteractionObjectPair interactionObjectPair) {
		return 0f;
	}
}
}
