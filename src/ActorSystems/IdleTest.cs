/*
 * Collects static yes/no predicates over a single Sim, each deciding whether one condition holds.
 * The conditions cover gender, traits, buffs, occult type, current world, weather, inventory items
 * and household or service status. Each method stands alone and can be called in any order. The
 * only shared state is the three tunable flags read by the Asia test. The rain, snow and hail
 * tests all route through TestWeather, which checks the seasons system, the current weather and
 * shelter.
 */
using Sims3.SimIFace;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Tutorial;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Situations;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.PetSystems;
using Sims3.Gameplay.RealEstate;
using Sims3.Gameplay.Seasons;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Socializing;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.ChildAndTeenUpdates;
using Enums = Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.ActorSystems
{
    public class IdleTest
    {
        /// <summary>
        /// These three switches are read only by TestLocationSpecificIdleAsia. Any switch that is
        /// on, with its condition met, makes that test pass.
        /// </summary>
        [Tunable]
        public static bool kUseLocationSpecificAsianIdleForAnyoneInAsia = false;
        [Tunable]
        public static bool kUseLocationSpecificAsianIdleForAnyoneWhoIsAsianInAsia = true;
        [Tunable]
        public static bool kUseLocationSpecificAsianIdleForAnyoneWhoIsAsianAnywhere = true;

        public static bool TestMaleGender(Sim actor)
        {
            return !actor.IsFemale;
        }

        public static bool TestFemaleGender(Sim actor)
        {
            return actor.IsFemale;
        }

        public static bool TestCommitmentIssue(Sim actor)
        {
            return actor.IsMarried || actor.IsEngaged;
        }

        public static bool TestPartyAnimal(Sim actor)
        {
            return Party.PartyAnimalAllowedToCheer(actor);
        }

        public static bool TestMusic(Sim actor)
        {
            return actor.BuffManager.HasElement(BuffNames.EnjoyingMusic);
        }

        public static bool TestIsOutside(Sim actor)
        {
            return actor.IsOutside;
        }

        public static bool TestChildrenPresent(Sim actor)
        {
            bool IsWorldLot = actor.LotCurrent.IsWorldLot;
            float distThreshold = TraitTuning.DislikesChildrenTraitDistanceForGrumpyIdle;
            foreach (Sim sim in actor.LotCurrent.GetSims())
            {
                // Skips the actor itself. Only other sims in the actor's room who are children or
                // younger count.
                if ((sim != actor) && (sim.RoomId == actor.RoomId) && sim.SimDescription.ChildOrBelow)
                {
                    // Only on a world lot does distance matter. Squared lengths are compared to
                    // avoid a square root: with a threshold of 5, a child 6 away gives 36 ≥ 25 and
                    // is skipped, while a nearer child can still match.
                    if ((IsWorldLot) && ((sim.Position - actor.Position).LengthSqr() >= distThreshold * distThreshold))
                    {
                        continue;
                    }
                    return true;
                }
            }
            return false;
        }

        public static bool TestLocationSpecificIdleFrance(Sim actor)
        {
            // Vampires are excluded first. Otherwise the result depends only on the current world,
            // and the Egypt test below follows the same pattern.
            if (actor.SimDescription.IsVampire)
            {
                return false;
            }
            return GameUtils.GetCurrentWorld() == WorldName.France;
        }

        public static bool TestLocationSpecificIdleEgypt(Sim actor)
        {
            if (actor.SimDescription.IsVampire)
            {
                return false;
            }
            return GameUtils.GetCurrentWorld() == WorldName.Egypt;
        }

        public static bool TestLocationSpecificIdleAsia(Sim actor)
        {
            if (actor.SimDescription.IsVampire)
            {
                return false;
            }
            // isChinese comes from the CultureChina trait, and inAsia from the current world being
            // China.
            bool isChinese = actor.TraitManager.HasElement(TraitNames.CultureChina);
            bool inAsia = GameUtils.GetCurrentWorld() == WorldName.China;
            // Passes if any enabled rule matches: anyone in China, any CultureChina sim anywhere,
            // or a CultureChina sim in China. With the default flags (false, true, true), a
            // CultureChina sim passes in every world, while a sim without the trait fails even
            // inside China.
            if ((!kUseLocationSpecificAsianIdleForAnyoneInAsia || !inAsia) && 
                (!kUseLocationSpecificAsianIdleForAnyoneWhoIsAsianAnywhere || !isChinese) && 
                (!kUseLocationSpecificAsianIdleForAnyoneWhoIsAsianInAsia || !inAsia || !isChinese))
            {
                return false;
            }
            return true;
        }

        public static bool TestTombSpecificIdle(Sim actor)
        {
            return TombRoomManager.IsObjectInATombRoom(actor);
        }

        public static bool TestCameraSpecificIdle(Sim actor)
        {
            // Selectable sims never pass, even tourists or camera owners.
            if (actor.IsSelectable)
            {
                return false;
            }
            // Members of a tourist household pass without needing a camera.
            if ((actor.Household != null) && actor.Household.IsTouristHousehold)
            {
                return true;
            }
            ICamera bestCameraFromInventory = Photography.GetBestCameraFromInventory(actor);
            // Only a non-phone camera counts. A sim whose best camera is a phone fails.
            if ((bestCameraFromInventory != null) && !(bestCameraFromInventory is IPhone))
            {
                return true;
            }
            return false;
        }

        public static bool TestFairy(Sim actor)
        {
            return actor.SimDescription.IsFairy;
        }

        public static bool TestMaleFairy(Sim actor)
        {
            return (actor.SimDescription.IsFairy && !actor.SimDescription.IsFemale);
        }

        public static bool TestFemaleFairy(Sim actor)
        {
            return (actor.SimDescription.IsFairy && actor.SimDescription.IsFemale);
        }

        public static bool TestGenie(Sim actor)
        {
            return actor.SimDescription.IsGenie;
        }

        public static bool TestMummy(Sim actor)
        {
            return actor.SimDescription.IsMummy;
        }

        public static bool TestFrankenstein(Sim actor)
        {
            return actor.SimDescription.IsFrankenstein;
        }

        public static bool TestMartialArtsSkillLevel(Sim actor)
        {
            if (actor.SimDescription.IsVampire)
            {
                return false;
            }
            // Vampires are excluded. Otherwise any martial arts level above zero passes.
            return actor.SkillManager.GetSkillLevel(SkillNames.MartialArts) > 0;
        }

        public static bool TestVampire(Sim actor)
        {
            return actor.SimDescription.IsVampire;
        }

        public static bool TestNonBreathingIdle(Sim actor)
        {
            // The exact complement of TestVampire.
            return !actor.SimDescription.IsVampire;
        }

        public static bool TestSnuckIn(Sim actor)
        {
            // Either the Daredevil trait or the Blizzard buff is enough to make this false.
            return (!actor.TraitManager.HasElement(TraitNames.Daredevil) && !actor.BuffManager.HasElement(BuffNames.Blizzard));
        }

        public static bool TestOutside(Sim actor)
        {
            return actor.IsOutside;
        }

        public static bool TestCanThrowTantrums(Sim actor)
        {
            Punishment punishment = actor.Punishment;
            // A sim without a Punishment object fails.
            if ((punishment != null) && punishment.CanThrowTantrums())
            {
                return true;
            }
            return false;
        }

        public static bool TestImaginaryFriend(Sim actor)
        {
            OccultImaginaryFriend friend;
            // Needs both an imaginary-friend occult and its special outfit. If the occult lookup
            // fails, the result is false.
            if (OccultImaginaryFriend.TryGetOccultFromSim(actor, out friend) && friend.IsWearingSpecialOutfit)
            {
                return true;
            }
            return false;
        }

        public static bool TestUnicorn(Sim actor)
        {
            return actor.SimDescription.IsUnicorn;
        }

        public static bool TestCluelessTrait(Sim actor)
        {
            return actor.TraitManager.HasElement(TraitNames.CluelessPet);
        }
        public static bool TestQuietTrait(Sim actor)
        {
            return actor.TraitManager.HasElement(TraitNames.QuietPet);
        }
        public static bool TestNotQuietTrait(Sim actor)
        {
            return !actor.TraitManager.HasElement(TraitNames.QuietPet);
        }

        public static bool TestBeingRidden(Sim actor)
        {
            return actor.IsInBeingRiddenPosture;
        }

        public static bool TestAlien(Sim actor)
        {
            return actor.SimDescription.IsAlienEvolved;
        }

        public static bool TestWeather(Sim actor, Enums.Weather weather)
        {
            // Checks run in order: seasons are enabled, the current weather equals the requested
            // kind, and the sim is not sheltered from precipitation. Any failed step returns
            // false.
            if (!SeasonsManager.Enabled)
            {
                return false;
            }
            if (SeasonsManager.CurrentWeather != weather)
            {
                return false;
            }
            if (SeasonsManager.IsShelteredFromPrecipitation(actor))
            {
                return false;
            }
            return true;
        }

        public static bool TestRain(Sim actor)
        {
            // Only rain also requires that no posture protects the sim from weather. Snow and hail
            // skip that check.
            return (TestWeather(actor, Enums.Weather.Raining) && (SimTemperature.GetAnyPostureThatProtectsFromWeather(actor) == null));
        }

        public static bool TestSnow(Sim actor)
        {
            return TestWeather(actor, Enums.Weather.Snowing);
        }

        public static bool TestHail(Sim actor)
        {
            return TestWeather(actor, Enums.Weather.Hailing);
        }

        public static bool TestRainbow(Sim actor)
        {
            // All three must hold: seasons enabled, the actor outside, and a rainbow currently in
            // the sky.
            if (!SeasonsManager.Enabled)
            {
                return false;
            }
            if (!actor.IsOutside)
            {
                return false;
            }
            if (!SeasonsManager.ThereIsAPrettyPrettyRainbowInTheSky())
            {
                return false;
            }
            return true;
        }

        public static bool TestSugarHighIdle(Sim actor)
        {
            // The cast yields null when the buff is absent or of another instance type, and that
            // fails the test. Otherwise at least the tuned number of pieces must have been eaten,
            // with an exact match counting.
            BuffSugarHigh.BuffInstanceSugarHigh element = actor.BuffManager.GetElement(BuffNames.SugarHigh) as BuffSugarHigh.BuffInstanceSugarHigh;
            return ((element != null) && (element.PiecesConsumed >= BuffSugarHigh.kNumPiecesForSugarHigh));
        }

        public static bool TestLovesHeatIdle(Sim actor)
        {
            // Passes outdoors when the temperature is at or above the unlock value, an exact match
            // included.
            if (!SeasonsManager.Enabled || (SeasonsManager.Temperature < TraitTuning.kLovesTheHeatTempToUnlockIdle) || !actor.IsOutside)
            {
                return false;
            }
            return true;
        }

        public static bool TestLovesColdIdle(Sim actor)
        {
            // Mirrors the heat test: the temperature must be at or below the cold unlock value,
            // outdoors, with seasons enabled.
            if (!SeasonsManager.Enabled || (SeasonsManager.Temperature > TraitTuning.kLovesTheColdTempToUnlockIdle) || !actor.IsOutside)
            {
                return false;
            }
            return true;
        }

        public static bool TestSmartPhone(Sim actor)
        {
            IPhoneSmart iPhoneSmart = actor.Inventory.Find<IPhoneSmart>();
            // Fails when no smart phone is found. It also fails when the phone found is an
            // IPhoneFuture, a case that TestFuturePhone covers instead.
            if ((iPhoneSmart is IPhoneFuture) || (iPhoneSmart == null))
            {
                return false;
            }
            return true;
        }

        public static bool TestFuturePhone(Sim actor)
        {
            bool TestResult = false;

            // Any inventory item found as an IPhoneFuture makes this true.
            IPhoneFuture PhoneSmart = actor.Inventory.Find<IPhoneFuture>();

            if (PhoneSmart != null)
            {
                TestResult = true;
            }

            return TestResult;
        }

        public static bool TestResortMaintenance(Sim actor)
        {
            // Passes only when the sim's Service is the resort maintenance service. A null Service
            // fails the type check.
            if (actor.Service is Sims3.Gameplay.Services.ResortMaintenance)
            {
                return true;
            }
            return false;
        }
    }
}
