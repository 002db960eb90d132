/*
 * Builds social action definitions from XML lookup tables, keeps them in static registries, and
 * decides whether an actor and target may use one. The constructor resolves the parent-menu test,
 * procedural test and procedural graph as reflected methods, and builds a left-hand and right-hand
 * social rule for each matching element. Add then stores the instance by key and in a
 * per-commodity list. Test runs ordered checks and returns the first failing result code;
 * ChecksToSkip flags switch groups of checks off. ActionDataKey marshals an instance by key and
 * resolves it back through Get, so that key must already have gone through Add.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Opportunities;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using System.Reflection;
using Sims3.SimIFace.CAS;
using SocialJigMedatorNames = Sims3.Gameplay.Core.SocialJig.SocialJigMedatorNames;

namespace Sims3.Gameplay.Socializing
{
    public class ActionData : ActionDataBase, IStackMarshalable
    {
        /// <summary>
        /// Combined with bitwise OR. SkipAll is -1, so every bit is set and each flag test in Test
        /// sees a skip. SkipTraits is -2, which sets every bit except ProceduralTests (0x1): trait
        /// checks are skipped, but the procedural test still runs.
        /// </summary>
        [Flags]
        public enum ChecksToSkip
        {
            None = 0,
            ProceduralTests = 0x00000001,
            ActorTraits = 0x00000002,
            ActorKnowTargetTrait = 0x00000004,
            LTRLevels = 0x00000008,
            HiddenTest = 0x00000010,
            SkipAll = -1,
            SkipTraits = -2
        }

        /// <summary>
        /// Holds only the action key while an instance is marshaled. On resolve it looks the key up
        /// again through Get, which yields null if nothing is registered under it.
        /// </summary>
        [Persistable]
        private class ActionDataKey : IStackReference
        {
            private string Key;

            public ActionDataKey()
            {
            }

            public ActionDataKey(string key)
            {
                Key = key;
            }

            public object ResolveStackReference()
            {
                return Get(Key);
            }
        }

        /// <summary>
        /// ANDed with both the actor and target age/species flags in the constructor; any overlap,
        /// together with isEp5Installed, turns on hasMoodGate for the RHS rules.
        /// </summary>
        private const long kMoodGateAgeSpeciesMask = 0x7000;

        /// <summary>
        /// One localization key array per parent menu type; AddParentMenu keeps the first array
        /// registered for a type and ignores later ones.
        /// </summary>
        private static Dictionary<ParentMenuType, string[]> sParentMenuData = new Dictionary<ParentMenuType, string[]>();
        /// <summary>
        /// Action key to definition; Add overwrites any earlier entry with the same key.
        /// </summary>
        private static Dictionary<string, ActionData> sData = new Dictionary<string, ActionData>();

        /// <summary>
        /// Add appends without checking for duplicates, so adding the same key twice leaves both
        /// instances in that commodity's list.
        /// </summary>
        public static Dictionary<CommodityTypes, List<ActionData>> AllActionsWhichTryToGiveCommodity = new Dictionary<CommodityTypes, List<ActionData>>();

        public readonly bool IsRomantic;
        public readonly bool IsFunny;

        public readonly MethodInfo ParentTopicTestFunction;
        public readonly MethodInfo ProceduralTest;
        public readonly MethodInfo JazzGraphFunction;

        public readonly SocialJigMedatorNames SocialJig;

        /// <summary>
        /// Starts at float.MinValue and is not assigned anywhere in this class.
        /// </summary>
        public float MoodGate = float.MinValue;

        private ActionData()
        {
        }

        /// <summary>
        /// Reads the ParMen, ProcTest, Graph, RHS and LHS element lists from the table. Graph is
        /// indexed at [0] with no count check, so a table without a Graph element throws
        /// ArgumentOutOfRangeException. An empty ParMen or ProcTest attribute leaves the matching
        /// method field null.
        /// </summary>
        public ActionData(string actionKey, CommodityTypes intendedCom, ProductVersion ver, XmlElementLookup table, bool isEp5Installed) : base(actionKey, intendedCom, table)
        {
            string actionText = ActionText;
            IsRomantic = (IntendedCommodityString == CommodityTypes.Amorous);
            IsFunny = (IntendedCommodityString == CommodityTypes.Funny);
            List<XmlElement> elements = table["ParMen"];
            XmlElement ele = null;
            if (elements.Count > 0)
            {
                ele = elements[0];
                // ParMen takes the method name from its "val" attribute, while ProcTest below
                // reads "key".
                string topicLockMethodName = ele.GetAttribute("val");
                if (!string.IsNullOrEmpty(topicLockMethodName))
                {
                    MethodInfo parentTopicMethod = SocialManager.FindMethod(topicLockMethodName);
                    ParentTopicTestFunction = parentTopicMethod;
                }
            }
            else
            {
                ParentTopicTestFunction = null;
            }

            elements = table["ProcTest"];
            if (elements.Count > 0)
            {
                ele = elements[0];
                string procTestMethodName = ele.GetAttribute("key");
                if (!string.IsNullOrEmpty(procTestMethodName))
                {
                    MethodInfo procTestMethod = SocialManager.FindMethod(procTestMethodName);
                    ProceduralTest = procTestMethod;
                }
            }
            else
            {
                ProceduralTest = null;
            }

            elements = table["Graph"];
            ele = elements[0];
            // If the "jig" attribute does not parse, SocialJigOnePerson is used. Test treats any
            // other jig as a paired social.
            ParserFunctions.TryParseEnum(ele.GetAttribute("jig"), out SocialJig, SocialJigMedatorNames.SocialJigOnePerson);
            // A graph name containing "Procedural" is looked up as a public method of
            // SocialCallback, for GetJazzGraph to call later. mJazzGraph is then cleared.
            // Type.GetMethod returns null for an unknown name, and that leaves JazzGraphFunction
            // null.
            if (JazzGraph.Contains("Procedural"))
            {
                Type callbackType = typeof(SocialCallback);
                MethodInfo graphMethod = callbackType.GetMethod(JazzGraph);
                mJazzGraph = string.Empty;
                JazzGraphFunction = graphMethod;
            }

            elements = table["RHS"];
            if (elements.Count > 0)
            {
                ele = elements[0];
                // Computed once and shared by every RHS element. Example: isEp5Installed true and
                // actor flags with no bit in 0x7000, but target flags overlapping it, gives true.
                bool hasMoodGate = isEp5Installed && ((((long)ActorAgeSpeciesAllowed & kMoodGateAgeSpeciesMask) != 0L) || (((long)TargetAgeSpeciesAllowed & kMoodGateAgeSpeciesMask) != 0L));
                for (int i = 0; i < elements.Count; i++)
                {
                    ele = elements[i];
                    // The new rule is built from this action's key, graph, start stances and
                    // animation suite plus one element. ActionData keeps no reference to it.
                    new SocialRuleRHS(Key, JazzGraph, StartStanceX, StartStanceY, AnimationSuite, ele, hasMoodGate);
                }
            }

            elements = table["LHS"];
            if (elements.Count > 0)
            {
                for (int j = 0; j < elements.Count; j++)
                {
                    ele = elements[j];
                    // One left-hand rule per LHS element, tied to this action's key and intended
                    // commodity; it is not stored here either.
                    new SocialRuleLHS(Key, IntendedCommodityString, ele);
                }
            }
        }

        /// <summary>
        /// Registers the action in both registries. Get, IntendedCommodity and ActionDataKey
        /// resolution see the action only after this has run.
        /// </summary>
        public static void Add(ActionData data)
        {
            sData[data.Key] = data;
            CommodityTypes commodityType = data.IntendedCommodityString;
            if (!AllActionsWhichTryToGiveCommodity.ContainsKey(commodityType))
            {
                AllActionsWhichTryToGiveCommodity[commodityType] = new List<ActionData>();
            }

            AllActionsWhichTryToGiveCommodity[commodityType].Add(data);
        }

        public static void AddParentMenu(ParentMenuType parentType, string[] localizationKey)
        {
            if (!sParentMenuData.ContainsKey(parentType))
            {
                sParentMenuData.Add(parentType, localizationKey);
            }
        }

        /// <summary>
        /// Returns only the first key of the stored array, or an empty string when the type was
        /// never registered.
        /// </summary>
        public static string GetParentMenuLocKey(ParentMenuType parentType)
        {
            string[] arr;
            if (sParentMenuData.TryGetValue(parentType, out arr))
            {
                return arr[0];
            }

            return "";
        }

        public static IEnumerable<string> AllActions => sData.Keys;

        /// <summary>
        /// Returns null for an unregistered name instead of throwing.
        /// </summary>
        public static ActionData Get(string name)
        {
            ActionData result;
            if (sData.TryGetValue(name, out result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// The name must be registered: Get returns null otherwise, and reading the commodity from
        /// that result throws NullReferenceException.
        /// </summary>
        public static CommodityTypes IntendedCommodity(string name)
        {
                    ActionData data = Get(name);
            
            return data.IntendedCommodityString;
        }

        /// <summary>
        /// Refuses self-targeting, any active-Sim target, and autonomous attempts where the actor
        /// is already in a conversation that does not contain the other Sim.
        /// </summary>
        public static bool CanSocializeWith(Sim actor, Sim other, bool isAutonomous)
        {
            if (actor == other)
            {
                return false;
            }

            if (isAutonomous && actor.SocialComponent.Conversation != null && !actor.SocialComponent.Conversation.ContainsSim(other))
            {
                return false;
            }

            if (other.IsActiveSim)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Runs every check, including the procedural test.
        /// </summary>
        public InteractionTestResult Test(Sim actor, Sim other, bool isAutonomous, ActiveTopic topic, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
            return Test(actor, other, isAutonomous, topic, ref greyedOutTooltipCallback, ChecksToSkip.None, true);
        }

        public InteractionTestResult Test(Sim actor, Sim other, bool isAutonomous, ActiveTopic topic, ref GreyedOutTooltipCallback greyedOutTooltipCallback, ChecksToSkip checksToSkip)
        {
            return Test(actor, other, isAutonomous, topic, ref greyedOutTooltipCallback, checksToSkip, true);
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure is returned, so a Sim failing both age
        /// and trait checks reports the age code. Either Sim may be null, but not both; the actor
        /// and target blocks below run only for a non-null Sim.
        /// </summary>
        public InteractionTestResult Test(Sim actor, Sim other, bool isAutonomous, ActiveTopic topic, ref GreyedOutTooltipCallback greyedOutTooltipCallback, ChecksToSkip checksToSkip, bool needsCustomTest)
        {
            if (actor == null && other == null)
            {
                return InteractionTestResult.Social_AD_BothNull;
            }

            // Age/species gate: the Sim's availability flags must share at least one bit with the
            // allowed flags, otherwise the AND is zero and the check fails.
            if (actor != null && (actor.SimDescription.GetCASAGSAvailabilityFlags() & ActorAgeSpeciesAllowed) == (CASAGSAvailabilityFlags)0L)
            {
                return InteractionTestResult.Social_AD_ActorAge;
            }

            if (other != null && (other.SimDescription.GetCASAGSAvailabilityFlags() & TargetAgeSpeciesAllowed) == (CASAGSAvailabilityFlags)0L)
            {
                return InteractionTestResult.Social_AD_TargetAge;
            }

            
            if (isAutonomous)
            {
                // Example: an autonomous paired social between two Sims in the same three-member
                // conversation fails with PairedInGroup. With exactly two members, it passes this
                // check.
                bool isPairedSocial = (SocialJig != SocialJigMedatorNames.SocialJigOnePerson);
                if (isPairedSocial && actor.Conversation != null)
                {
                    if (other.Conversation == actor.Conversation)
                    {
                        if (actor.Conversation.NumMembers > 2)
                        {
                            return InteractionTestResult.Social_AD_PairedInGroup;
                        }
                    }
                }
            }

            if (isAutonomous)
            {
                // Actions not marked autonomous can still run autonomously when neither Sim is
                // selectable.
                if (!this.Autonomous)
                {
                    if (actor.IsSelectable || other.IsSelectable)
                    {
                        return InteractionTestResult.Social_AD_Autonomous;
                    }
                }
            }

            if (isAutonomous && UserDirectedOnly)
            {
                return InteractionTestResult.Social_AD_UserDirectedOnly;
            }

            if (actor != null)
            {
                // Required traits are split into bot-specific and organic ones. A robot actor
                // (RobotHiddenTrait) needs at least one required bot trait. A non-robot needs one
                // required organic trait, but only if the list has any. Example: a list holding
                // only HoverBot lets a non-robot pass, because needsOrganicTraits stays false.
                bool doActorTraitCheck = (checksToSkip & ChecksToSkip.ActorTraits) == 0;
                if (doActorTraitCheck && ActorTraitsRequired != null)
                {
                    bool needsOrganicTraits = false;
                    bool hasOrganicTrait = false;
                    bool hasBotTrait = false;
                    foreach (TraitNames trait in ActorTraitsRequired)
                    {
                        if (IsBotSpecificTrait(trait))
                        {
                            hasBotTrait |= actor.TraitManager.HasElement(trait);
                        }
                        else
                        {
                            needsOrganicTraits = true;
                            hasOrganicTrait |= actor.TraitManager.HasElement(trait);
                        }
                    }

                    if (actor.HasTrait(TraitNames.RobotHiddenTrait) && !hasBotTrait)
                    {
                        return InteractionTestResult.Social_AD_MissingTrait;
                    }
                    else if (!actor.HasTrait(TraitNames.RobotHiddenTrait) && !hasOrganicTrait && needsOrganicTraits)
                    {
                        return InteractionTestResult.Social_AD_MissingTrait;
                    }
                }
                else if (actor.HasTrait(TraitNames.RobotHiddenTrait))
                {
                    return InteractionTestResult.Social_AD_MissingTrait;
                }

                // Restriction lists apply only to actors without a service and only when
                // ActorTraits is not skipped. One matching trait is enough to fail, and Unknown
                // entries are ignored.
                if (doActorTraitCheck && actor.Service == null)
                {
                    // Service Sims are special; not affected by any of these up/down trait limitations...
                    if (ActorTraitsRestrict != null)
                    {
                        foreach (TraitNames restrictedTrait in ActorTraitsRestrict)
                        {
                            if (restrictedTrait != TraitNames.Unknown)
                            {
                                if (actor.TraitManager.HasElement(restrictedTrait))
                                {
                                    return InteractionTestResult.Social_AD_HasTrait;
                                }
                            }
                        }
                    }

                    if (isAutonomous && ActorTraitsRestrictWhenAutonomous != null)
                    {
                        foreach (TraitNames autonomousRestrictedTrait in ActorTraitsRestrictWhenAutonomous)
                        {
                            if (autonomousRestrictedTrait != TraitNames.Unknown)
                            {
                                if (actor.TraitManager.HasElement(autonomousRestrictedTrait))
                                {
                                    return InteractionTestResult.Social_AD_HasTrait;
                                }
                            }
                        }
                    }
                }
            }

            if (other != null)
            {
                if (actor != null)
                {
                    if (IsRomantic)
                    {
                        if (!actor.CanHaveRomanceWith(other))
                        {
                            return InteractionTestResult.Social_AD_IsRomantic;
                        }

                        if (!OccultImaginaryFriend.CanSimGetRomanticWithSim(actor, other))
                        {
                            return InteractionTestResult.Social_AD_IsRomantic_ImaginaryFriendInToyForm;
                        }
                    }

                    if ((checksToSkip & ChecksToSkip.ActorKnowTargetTrait) == 0 && ActorKnowsTargetHasTraitList != null)
                    {
                        // If the actor has the listed trait itself, that entry passes. Otherwise
                        // the target must have the trait, and the actor's relationship information
                        // about the target must record knowing it. With no relationship, the check
                        // fails.
                        foreach (TraitNames knownTrait in ActorKnowsTargetHasTraitList)
                        {
                            if (knownTrait != TraitNames.Unknown)
                            {
                                if (!actor.TraitManager.HasElement(knownTrait))
                                {
                                    if (!other.TraitManager.HasElement(knownTrait))
                                    {
                                        return InteractionTestResult.Social_AD_TargetMissingTrait;
                                    }

                                    Relationship relation = Relationship.Get(actor, other, false);
                                    if (relation == null || !relation.InformationAbout(other).KnowsTrait(knownTrait))
                                    {
                                        return InteractionTestResult.Social_AD_ActorDoesNotKnowTargetHasTrait;
                                    }
                                }
                            }
                        }
                    }

                    if ((checksToSkip & ChecksToSkip.ProceduralTests) == 0)
                    {
                        if (needsCustomTest && ProceduralTest != null)
                        {
                            // A delegate is created from the reflected method on every call. The
                            // method must match SocialTestDelegate's signature, or CreateDelegate
                            // throws. It may set greyedOutTooltipCallback through the ref
                            // parameter.
                            SocialTest.SocialTestDelegate sDelegate = (SocialTest.SocialTestDelegate)Delegate.CreateDelegate(typeof(SocialTest.SocialTestDelegate), ProceduralTest);
                            if (sDelegate != null && !sDelegate(actor, other, topic, isAutonomous, ref greyedOutTooltipCallback))
                            {
                                return InteractionTestResult.Social_AD_ProceduralTestFailed;
                            }
                        }
                    }
                }

                // Runs even when actor is null. A target in an active role that reports
                // user-directed-only refuses actions that are themselves user-directed-only.
                if (other.SimDescription.HasActiveRole && other.SimDescription.AssignedRole.TestForUserDirectedOnly() && UserDirectedOnly)
                {
                    return InteractionTestResult.Social_AD_TargetHasActiveRole;
                }
            }

            // Reports that the custom test was left out on purpose, so callers can tell this apart
            // from a full pass.
            if (!needsCustomTest && ProceduralTest != null)
            {
                return InteractionTestResult.PassWithoutCustomTest;
            }

            return InteractionTestResult.Pass;
        }

        public string GetName(Sim actor, Sim target, SimDescription parameter, ref string passiveName, ref bool passiveNameLocalized)
        {
            // ActionText takes precedence. It is localized with the actor's gender and the
            // arguments in the order target, actor, parameter, and passiveName is cleared.
            // Otherwise naming goes through ActionNameData with the same argument order.
            if (!string.IsNullOrEmpty(ActionText))
            {
                passiveName = null;
                return Localization.LocalizeString(actor.IsFemale, ActionText, new object[]
				{
					target,
					actor,
					parameter
				});
            }

            return ActionNameData.SpecificName(actor.IsFemale, Key, ref passiveName, ref passiveNameLocalized, target, actor, parameter);
        }

        public string GetPassiveText(Sim actor, Sim target)
        {
            // Localized with the target's gender; actor is not used.
            return Localization.LocalizeString(target.IsFemale, mPassiveText, new object[0]);
        }

        public string[] GetParentMenu(Sim actor, Sim target)
        {
            // The test method is invoked statically (null instance) with actor and target and must
            // return bool. False hides the whole parent menu by returning an empty array.
            if (ParentTopicTestFunction != null)
            {
                object[] args = new object[]
				{
					actor,
					target
				};
                if (!((bool)ParentTopicTestFunction.Invoke(null, args)))
                {
                    return new string[0];
                }
            }

            string[] rawEntry;
            // BaseSocial, or an unregistered type, yields an empty path, meaning the social has no
            // submenu. Each path segment is localized with actor and target as gender arguments.
            if (mParentMenu != ParentMenuType.ParentMenu_BaseSocial && sParentMenuData.TryGetValue(mParentMenu, out rawEntry))
            {
                string[] localizedEntry = new string[rawEntry.Length];
                for (int i = 0; i < rawEntry.Length; i++)
                {
                    localizedEntry[i] = Localization.LocalizeGenderString(rawEntry[i], new object[]
					{
						actor,
						target
					});
                }

                return localizedEntry;
            }

            return new string[0];
        }

        /// <summary>
        /// Same lookup as the Sim-based overload, but with no gating test and only a gender flag
        /// for localization.
        /// </summary>
        public string[] GetParentMenu(bool isFemale)
        {
            string[] rawEntry;
            if (mParentMenu != ParentMenuType.ParentMenu_BaseSocial && sParentMenuData.TryGetValue(mParentMenu, out rawEntry))
            {
                string[] localizedEntry = new string[rawEntry.Length];
                for (int i = 0; i < rawEntry.Length; i++)
                {
                    localizedEntry[i] = Localization.LocalizeString(isFemale, rawEntry[i], new object[0]);
                }

                return localizedEntry;
            }

            return new string[0];
        }

        public bool IsDisallowedWhileCarryingChild(Sim actor, Sim target)
        {
            // A greet is always allowed while either Sim is carrying a child. Without a carry
            // posture it falls through to the flags, so the result can differ from
            // AllowCarryChild.
            if (JazzGraph == "social_greet")
            {
                if (actor.Posture is Sims3.Gameplay.ActorSystems.Children.CarryingChildPosture || target.Posture is Sims3.Gameplay.ActorSystems.Children.CarryingChildPosture)
                {
                    return false;
                }
            }

            return (DisallowWhileCarryingChild || ForceCreateJig);
        }


        /// <summary>
        /// For a non-romantic action, or Sims not in a romantic relationship, the stored list
        /// itself is returned. Romantic actions between romantic partners get a copy without
        /// Inappropriate, so the stored list is not altered. A target that is not a Sim has no
        /// relationship, and the stored list is returned.
        /// </summary>
        public List<TraitNames> GetActorTraitsEncourage(SimDescription actor, GameObject target)
        {
            if (ActorTraitsEncourage == null)
            {
                return null;
            }

            SimDescription targetAsSim = null;
            Sim sim = target as Sim;
            Relationship relationship = null;
            if (sim != null)
            {
                targetAsSim = sim.SimDescription;
                // The relationship is looked up with the target's description first and the actor
                // second.
                relationship = Relationship.Get(targetAsSim, actor, false);
            }

            if (IsRomantic)
            {
                if (relationship != null && relationship.AreRomantic())
                {
                    List<TraitNames> list = new List<TraitNames>();
                    list.AddRange(ActorTraitsEncourage);
                    list.Remove(TraitNames.Inappropriate);
                    return list;
                }
            }

            return ActorTraitsEncourage;
        }

        public string GetJazzGraph(Sim actor, Sim target)
        {
            // The procedural graph method is invoked statically with actor and target, and its
            // return value is cast to string as the graph name.
            if (JazzGraphFunction != null)
            {
                object[] args = new object[]
				{
					actor,
					target
				};
                string graph = (string)JazzGraphFunction.Invoke(null, args);
                return graph;
            }

            return JazzGraph;
        }

        public static bool IsBotSpecificTrait(TraitNames trait)
        {
            // Every listed robot frame and chip trait counts as bot-specific for the
            // required-trait split in Test. All other traits count as organic.
            switch (trait)
            {
                case TraitNames.BipedBot:
                case TraitNames.HoverBot:
                case TraitNames.RobotHiddenTrait:
                case TraitNames.MusicianChip:
                case TraitNames.GardenerChip:
                case TraitNames.FisherBotChip:
                case TraitNames.AbilityToLearnChip:
                case TraitNames.HandiBotChip:
                case TraitNames.CleanerChip:
                case TraitNames.RoboNannyChip:
                case TraitNames.ChefChip:
                case TraitNames.ArtisticAlgorithmsChip:
                case TraitNames.FriendlyChip:
                case TraitNames.YoungChip:
                case TraitNames.MiddleAgedChip:
                case TraitNames.OldChip:
                case TraitNames.EvilChip:
                case TraitNames.FlirtyChip:
                case TraitNames.SimpleChip:
                case TraitNames.HouseSittingChip:
                case TraitNames.BuddyChip:
                case TraitNames.AgentChip:
                case TraitNames.FourthAllegianceChip:
                    return true;
            }
            return false;
        }

        public bool HasLoopState => !string.IsNullOrEmpty(LoopState);

        /// <summary>
        /// Greet is allowed regardless of posture. Any other action is refused if either the
        /// carry-child bit or the force-jig bit is set.
        /// </summary>
        public bool AllowCarryChild
        {
            get
            {
                if (JazzGraph == "social_greet")
                {
                    return true;
                }

                if (DisallowWhileCarryingChild)
                {
                    return false;
                }
                if (ForceCreateJig)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Each of these properties tests a single bit of DataBits.
        /// </summary>
        public bool DisallowedIfPregnant => ((DataBits & ActionDataBits.DisallowedIfPregnant) != ActionDataBits.None);

        public bool ReverseAfterLoop => ((DataBits & ActionDataBits.ReverseAfterLoop) != ActionDataBits.None);

        public bool DoCelebrityImpressCheck => ((DataBits & ActionDataBits.CelebrityImpressCheck) != ActionDataBits.None);

        public bool IsGroupSocial => ((DataBits & ActionDataBits.IsGroupSocial) != ActionDataBits.None);

        public bool IsTerminating => ((DataBits & ActionDataBits.IsTerminating) != ActionDataBits.None);

        public bool IsADominantSTCSocial => ((DataBits & ActionDataBits.IsADominantSTCSocial) != ActionDataBits.None);

        public bool DoesSocialOnlyAppearWhenSTCIsCurrent => ((DataBits & ActionDataBits.DoesSocialOnlyAppearWhenSTCIsCurrent) != ActionDataBits.None);

        public bool TurnOffLookAtsDuringSocial => ((DataBits & ActionDataBits.TurnOffLookAtsDuringSocial) != ActionDataBits.None);

        public bool CanUngreetedSimsReceiveThisSocial => ((DataBits & ActionDataBits.CanUngreetedSimsReceiveThisSocial) != ActionDataBits.None);

        public bool IsAllowedWhileHoldingADrink => ((DataBits & ActionDataBits.IsAllowedWhileHoldingADrink) != ActionDataBits.None);

        public bool AppearsOnTopLevel => ((DataBits & ActionDataBits.AppearsOnTopLevel) != ActionDataBits.None);

        /// <summary>
        /// Has no access modifier, so it is private; only the two carry-child checks read it.
        /// </summary>
        bool DisallowWhileCarryingChild => ((DataBits & ActionDataBits.DisallowWhileCarryingChild) != ActionDataBits.None);

        public bool ForceCreateJig => ((DataBits & ActionDataBits.ForceCreateJig) != ActionDataBits.None);

        public bool FunMotiveExit => ((DataBits & ActionDataBits.FunMotiveExit) != ActionDataBits.None);

        public bool SocialCanBeDoneToMounedHorse => ((DataBits & ActionDataBits.SocialCanBeDoneToMounedHorse) != ActionDataBits.None);

        public bool DisallowAutonomousWhileSunburnt => ((DataBits & ActionDataBits.DisallowAutonomousWhileSunburnt) != ActionDataBits.None);

        public bool AllowPetToInitiate => ((DataBits & ActionDataBits.AllowPetToInitiate) != ActionDataBits.None);

        public bool AllowInteractionWithSimOnHorse => ((DataBits & ActionDataBits.AllowInteractionWithSimOnHorse) != ActionDataBits.None);

        public bool DisallowWhileCarryingMinorPet => ((DataBits & ActionDataBits.DisallowWhileCarryingMinorPet) != ActionDataBits.None);

        public bool IsAllowedWhileCarryingUmbrella => ((DataBits & ActionDataBits.IsAllowedWhileCarryingUmbrella) != ActionDataBits.None);

        public bool IsAllowedWhileScubaDiving => ((DataBits & ActionDataBits.IsAllowedWhileScubaDiving) != ActionDataBits.None);

        /// <summary>
        /// Pairs with ActionDataKey: only the key is marshaled, and resolution goes back through
        /// the static registry.
        /// </summary>
        public IStackReference ConvertToStackReference()
        {
            return new ActionDataKey(Key);
        }

    }
}
