/*
 * Holds the data for one idle animation: its per-posture animation names or a custom jazz graph,
 * loop counts, a probability used as its weight, and many flags and restrictions for testing
 * whether the idle may play. The full constructor copies these in and turns the procedural test
 * name into a method of IdleTest by reflection. Posture lookups give the animation name to play,
 * HasValidAnimationForPosture says whether a posture can be served, and the Pick methods choose a
 * loop count and a thought balloon at random.
 */
using System;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Routing;
using Sims3.SimIFace.Enums;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Roles;

namespace Sims3.Gameplay.ActorSystems
{
    public class IdleInfo : IWeightable
    {
        public ProductVersion ProductVersion;
      
        /// <summary>
        /// Maps each posture to its animation name; GetAnimationNameForPosture reads it, so it must
        /// be set before any name is asked for, as the full constructor does.
        /// </summary>
        Dictionary<ScriptPosture,string> PostureAnimationNames;
        public string CustomJazzGraph;
        public int[] LoopCounts;
        public int Probability;

        //Idle Test State
        public List<TraitNames> TraitsExcluded;    // optional
        public bool GoodMoodOnly;
        public bool CasOnly;
        public bool GameplayOnly;
        public bool DistressIdle;
        public TraitNames TraitRequired;
        public System.Reflection.MethodInfo ProceduralTest;
        public bool IsAllowedWhileHoldingDrink;
        public bool IsAllowedWhileHoldingUmbrella;
        public string[] ThoughtBalloons;  // one of these will be selected at random
        public ThoughtBalloonAxis ThoughtBalloonAxis;
        public AwarenessLevel AwarenessLevel;
        public CASAGSAvailabilityFlags AgeSpeciesRestrictions;
        public List<ReactionTypes> FacialOverlay;
        public bool Hidden;
        public bool HasAudio;
        public bool DisallowedForOwnChild;
        public Role.RoleType RoleRequirement;
        public bool DisallowOverlay;
        public bool DisallowedOnSlopes;

        /// <summary>
        /// Leaves every field at its default, including null PostureAnimationNames and
        /// TraitsExcluded.
        /// </summary>
        public IdleInfo()
        {
        }

        public IdleInfo(
            Dictionary<ScriptPosture, string> postureAnimationNames,
            string customJazzGraph, 
            int[] loopCounts, 
            int probability, 
            List<TraitNames> traitsExcluded, 
            bool goodMoodOnly, 
            bool casOnly, 
            bool gameplayOnly, 
            bool distressIdle, 
            TraitNames traitRequired, 
            string proceduralTest, 
            bool isAllowedWhileHoldingDrink,
            bool isAllowedWhileHoldingUmbrella,
            string[] thoughtBalloons,
            ThoughtBalloonAxis axis,
            AwarenessLevel awarenessLevel,
            CASAGSAvailabilityFlags ageSpeciesRestrictions,
            bool disallowedForOwnChild,
            List<ReactionTypes> facialOverlay,
            bool hasAudio,
            bool hidden,
            Role.RoleType roleRequirement,
            ProductVersion productVersion,
            bool disallowOverlay,
            bool disallowedOnSlopes
            )
        {
            PostureAnimationNames = postureAnimationNames;
            CustomJazzGraph = customJazzGraph;
            LoopCounts = loopCounts;
            Probability = probability;

            // A fresh list is always built and filled from the argument, so after this constructor
            // TraitsExcluded is never null, and later changes to the caller's list do not reach
            // it.
            TraitsExcluded = new List<TraitNames>();
            if (traitsExcluded != null)
            {
                TraitsExcluded.AddRange(traitsExcluded);
            }

            GoodMoodOnly = goodMoodOnly;
            CasOnly = casOnly;
            GameplayOnly = gameplayOnly;
            DistressIdle = distressIdle;
            TraitRequired = traitRequired;
            IsAllowedWhileHoldingDrink = isAllowedWhileHoldingDrink;
            IsAllowedWhileHoldingUmbrella = isAllowedWhileHoldingUmbrella;
            if (proceduralTest != String.Empty && proceduralTest != null)
            {
                Type type = typeof(IdleTest);
                // Type.GetMethod looks up a public method of IdleTest by this name and returns
                // null when none matches, so ProceduralTest can still be null even when a name was
                // given.
                System.Reflection.MethodInfo ptestInfo = type.GetMethod(proceduralTest);
                ProceduralTest = ptestInfo;
            }
            else
            {
                ProceduralTest = null;
            }
            this.ThoughtBalloons = thoughtBalloons;
            ThoughtBalloonAxis = axis;
            AwarenessLevel = awarenessLevel;
            AgeSpeciesRestrictions = ageSpeciesRestrictions;
            DisallowedForOwnChild = disallowedForOwnChild;
            FacialOverlay = facialOverlay;
            HasAudio = hasAudio;
            RoleRequirement = roleRequirement;
            Hidden = hidden;
            ProductVersion = productVersion;
            DisallowOverlay = disallowOverlay;
            DisallowedOnSlopes = disallowedOnSlopes;
        }

        #region IWeightable Members

        public float Weight
        {
            // Probability serves as the IWeightable weight; a Probability of 3 reads as 3.0.
            get { return Probability; }
        }

        #endregion

        public string AnimationName
        {
            get
            {
                return GetAnimationNameForPosture (ScriptPosture.Standing);
            }
        }

        // used by idles judgemental and reaction
        public string SeatedAnimationName
        {
            get
            {
                return GetAnimationNameForPosture (ScriptPosture.Seated);
            }
        }

        public string GetAnimationNameForPosture( ScriptPosture scriptPosture )
        {
            string animName = string.Empty;
            // On a miss TryGetValue writes the default value into animName, so an unmapped posture
            // yields null rather than the empty string set above.
            PostureAnimationNames.TryGetValue(scriptPosture, out animName);
            return animName;
        }

        public bool HasValidAnimationForPosture( ScriptPosture scriptPosture )
        {
            bool validAnimExists = false;
            // Any non-empty CustomJazzGraph makes every posture count as valid, before the name
            // map is looked at.
            if (!string.IsNullOrEmpty( CustomJazzGraph ))
            {
                // not validating custom jazz graphs. Current jazz graphs used by the base game are for all postures.
                validAnimExists = true;
            }
            else
            {
                string animName = GetAnimationNameForPosture( scriptPosture );

                if (!string.IsNullOrEmpty(animName))
                {
                    validAnimExists = true;
                }
            }

            return validAnimExists;
        }

        internal int PickCustomJazzGraphLoopCount()
        {
            // Otherwise the count comes from IdleInstance.GetLoopCount, which gives 1 when
            // LoopCounts is null.
            if (CasOnly)
            {
                return 1; //CAS only idles only play once
            }
            else
            {
                // get a random loop count from the range of values that we have in the XML
                return IdleInstance.GetLoopCount(LoopCounts);
            }
        }

        internal string PickThoughtBalloon()
        {
            // Null or empty ThoughtBalloons yields null instead of a balloon name.
            if (this.ThoughtBalloons == null || this.ThoughtBalloons.Length == 0)
                return null;

            // pick a random thought balloon
            return this.ThoughtBalloons[RandomUtil.GetInt(this.ThoughtBalloons.Length - 1)];
        }
    }
}
