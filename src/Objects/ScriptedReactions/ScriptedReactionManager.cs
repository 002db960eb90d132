/*
 * Loads scripted reaction rules from the "ScriptedReaction" XML data into four static dictionaries
 * keyed by reaction name, then plays those rules out around an event. CreateScriptedReactionTable
 * runs first; it resets the dictionaries and parses the ReactionList, PreReactionWitness,
 * PostReactionActor and PostReactionWitness tables. StartScriptedReaction picks Sims in the
 * actor's room within the reaction's witness distance and gives each a thought balloon and a
 * look-at, plus a witness reaction at higher levels. The list it returns is the witness list
 * EndScriptedReaction takes, which plays the actor's closing reaction and pushes capped socials or
 * a single interaction onto witnesses.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Text;

using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.ThoughtBalloons;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Services;

namespace Sims3.Gameplay.Objects.ScriptedReactions
{
    public class ScriptedReactionManager
    {
        /// <summary>
        /// Reaction level and witness radius per reaction name, filled from the ReactionList table;
        /// a reaction cannot start without an entry here.
        /// </summary>
        public static Dictionary<ScriptedReactionNames, ReactionListData> sReactionList = new Dictionary<ScriptedReactionNames, ReactionListData>();
        /// <summary>
        /// Candidate rows for witnesses at the start of a reaction; rows are kept in table order,
        /// and only the first row a witness matches is used.
        /// </summary>
        public static Dictionary<ScriptedReactionNames, List<GenericReactionData>> sPreReactionWitnessList = new Dictionary<ScriptedReactionNames, List<GenericReactionData>>();
        /// <summary>
        /// Candidate rows for the actor's closing reaction in EndActorReaction, matched the same
        /// first-match way.
        /// </summary>
        public static Dictionary<ScriptedReactionNames, List<GenericReactionData>> sPostReactionActorList = new Dictionary<ScriptedReactionNames, List<GenericReactionData>>();
        /// <summary>
        /// Candidate rows for witnesses when a reaction ends, each carrying an optional social and
        /// interaction instead of a reaction type.
        /// </summary>
        public static Dictionary<ScriptedReactionNames, List<PostReactionData>> sPostReactionWitnessList = new Dictionary<ScriptedReactionNames, List<PostReactionData>>();

        /// <summary>
        /// Shared across all witnesses of one EndScriptedReaction call: with the value 2 and three
        /// matching witnesses whose rows name a social, only the first two get the social.
        /// </summary>
        [Tunable]
        [TunableComment("Range:  Positive integers.  Description:  Maximum number of socials that can be pushed onto an Actor as a response to a reaction.")]
        static int kSocialsToPushOnActor = 2;

        /// <summary>
        /// Private constructor, since every member is static.
        /// </summary>
        private ScriptedReactionManager() 
        {         
        }

        /// <summary>
        /// Make sure all tables are created.
        /// </summary>
        public static void CreateScriptedReactionTable()
        {
            // The dictionaries are replaced rather than reused, so parsing starts from empty
            // tables; the parsers skip names already present, so without this a reload would keep
            // the old rows.
            sReactionList = new Dictionary<ScriptedReactionNames, ReactionListData>();
            sPreReactionWitnessList = new Dictionary<ScriptedReactionNames, List<GenericReactionData>>();
            sPostReactionActorList = new Dictionary<ScriptedReactionNames, List<GenericReactionData>>();
            sPostReactionWitnessList = new Dictionary<ScriptedReactionNames, List<PostReactionData>>();

            ParseReactionData(XmlDbData.ReadData("ScriptedReaction"));
        }

        /// <summary>
        /// Parse the XmlDbData for all tags and values
        /// </summary>
        /// <param name="data">The loaded XML database that needs to be parsed</param>
        public static void ParseReactionData(XmlDbData data)
        {
            // Each call fills a separate dictionary, so the four tables do not depend on each
            // other's contents.
            ParseReactionList(data);
            ParsePreReactionWitness(data);
            ParsePostReactionActor(data);
            ParsePostReactionWitness(data);
        }

        /// <summary>
        /// Parse the ReactionList table in the XmlDbData
        /// </summary>
        /// <param name="data">The loaded XML database that needs to be parsed</param>
        public static void ParseReactionList(XmlDbData data)
        {
            XmlDbTable table = null;

            data.Tables.TryGetValue("ReactionList", out table);

            foreach (XmlDbRow row in table.Rows)
            {
                ScriptedReactionNames reactionName;
                ScriptedReactionLevel reactionLevel;
                
                // Rows whose name or level does not parse to the enums are skipped.
                if (ParserFunctions.TryParseEnum<ScriptedReactionNames>(row.GetString("ScriptedReaction"), out reactionName, ScriptedReactionNames.Undefined) &&
                    ParserFunctions.TryParseEnum<ScriptedReactionLevel>(row.GetString("Level"), out reactionLevel, ScriptedReactionLevel.Low))
                {
                    // float.MinValue is passed as the fallback for a WitnessDistance that does not
                    // parse.
                    float witnessDistance = ParserFunctions.ParseFloat(row.GetString("WitnessDistance"), float.MinValue);

                    // When a reaction name appears on more than one row, the first row wins and
                    // later ones are ignored.
                    if (!sReactionList.ContainsKey(reactionName))
                    {
                        sReactionList.Add(reactionName, new ReactionListData(reactionLevel, witnessDistance));
                    }
                }
            }
        }

        /// <summary>
        /// Parse the PreReactionWitness table in the XmlDbData
        /// </summary>
        /// <param name="data">The loaded XML database that needs to be parsed</param>
        public static void ParsePreReactionWitness(XmlDbData data)
        {
            XmlDbTable table = null;

            data.Tables.TryGetValue("PreReactionWitness", out table);

            // The PreReactionWitness and PostReactionActor tables share one layout, so both go
            // through ParseGenericReaction and differ only in the dictionary they fill.
            ParseGenericReaction(table, sPreReactionWitnessList);
        }

        /// <summary>
        /// Parse the PostReactionActor table in the XmlDbData
        /// </summary>
        /// <param name="data">The loaded XML database that needs to be parsed</param>
        public static void ParsePostReactionActor(XmlDbData data)
        {
            XmlDbTable table = null;

            data.Tables.TryGetValue("PostReactionActor", out table);

            ParseGenericReaction(table, sPostReactionActorList);
        }        

        /// <summary>
        /// Parse the PostReactionWitness table in the XmlDbData
        /// </summary>
        /// <param name="data">The loaded XML database that needs to be parsed</param>
        public static void ParsePostReactionWitness(XmlDbData data)
        {
            XmlDbTable table = null;

            data.Tables.TryGetValue("PostReactionWitness", out table);

            // Tracks which reaction the following blank-named rows belong to; Undefined means
            // those rows are dropped.
            ScriptedReactionNames currentReactionName = ScriptedReactionNames.Undefined;

            foreach (XmlDbRow row in table.Rows)
            {
                string reactionNameString = row.GetString("ScriptedReaction");

                // Check if this is the start of a new ScriptedReaction
                if (!string.IsNullOrEmpty(reactionNameString))
                {
                    ScriptedReactionNames reactionName;
                    // A name already in the table, or one that fails to parse, is skipped, and so
                    // are its continuation rows.
                    if (ParserFunctions.TryParseEnum<ScriptedReactionNames>(row.GetString("ScriptedReaction"), out reactionName, ScriptedReactionNames.Undefined) &&
                        !sPostReactionWitnessList.ContainsKey(reactionName))
                    {
                       ParsePostReactionData(reactionName, row);

                       currentReactionName = reactionName;
                    }
                    else
                    {
                        currentReactionName = ScriptedReactionNames.Undefined;
                    }
                }
                else if (currentReactionName != ScriptedReactionNames.Undefined)
                {
                    // A row with an empty ScriptedReaction cell continues the last accepted
                    // reaction. A named row followed by two blank-named rows therefore gives that
                    // reaction three entries, in table order.
                    ParsePostReactionData(currentReactionName, row);
                }
            }
        }
        /// <summary>
        /// Builds one PostReactionData from a row and appends it to the reaction's list, creating
        /// the list on first use.
        /// </summary>
        private static void ParsePostReactionData(ScriptedReactionNames reactionName, XmlDbRow dr)
        {
            List<TraitNames> traitList;
            // The Trait column is a comma-separated list with TraitNames.Unknown as the default;
            // an Unknown entry later matches every Sim.
            ParserFunctions.TryParseCommaSeparatedList<TraitNames>(dr.GetString("Trait"), out traitList, TraitNames.Unknown);

            // Zero means no age restriction: the matching code treats Age == 0 as applying to all
            // ages.
            CASAgeGenderFlags Age = (CASAgeGenderFlags)0;
            string AgeString = dr.GetString("Age");
            if (!string.IsNullOrEmpty(AgeString))
            {
                // Each letter adds one age flag, and letter order does not matter, so "YAE" yields
                // YoungAdult | Adult | Elder. Contains is case-sensitive, and any letter other
                // than B, P, C, T, Y, A or E adds nothing.
                if (AgeString.Contains("B"))
                {
                    Age |= CASAgeGenderFlags.Baby;
                }
                if (AgeString.Contains("P"))
                {
                    Age |= CASAgeGenderFlags.LittleKid;
                }
                if (AgeString.Contains("C"))
                {
                    Age |= CASAgeGenderFlags.Child;
                }
                if (AgeString.Contains("T"))
                {
                    Age |= CASAgeGenderFlags.Teen;
                }
                if (AgeString.Contains("Y"))
                {
                    Age |= CASAgeGenderFlags.YoungAdult;
                }
                if (AgeString.Contains("A"))
                {
                    Age |= CASAgeGenderFlags.Adult;
                }
                if (AgeString.Contains("E"))
                {
                    Age |= CASAgeGenderFlags.Elder;
                }
            }

            // Name of a social the witness is forced to run with the actor in EndWitnessReaction;
            // an empty value means no social.
            string Social = dr.GetString("SocialWithActor");

            string InteractionName = dr.GetString("InteractionOnTarget");
            InteractionDefinition InteractionToTriggerOnTarget = null;

            // The column holds a type name that is resolved with Type.GetType and built through
            // its parameterless constructor. A name that resolves to no type leaves the definition
            // null, and the as cast also gives null for a type that is not an
            // InteractionDefinition.
            if (InteractionName.Length > 0)
            {
                Type classType = Type.GetType(InteractionName);
                if (classType != null)
                {
                    Type[] types = new Type[] { };
                    ConstructorInfo ctorInfo = classType.GetConstructor(types);

                    InteractionToTriggerOnTarget = ctorInfo.Invoke(new object[] { }) as InteractionDefinition;
                }
            }

            // Appends to the existing list, so continuation rows accumulate under the same
            // reaction.
            List<PostReactionData> reactionDataList;
            if (sPostReactionWitnessList.ContainsKey(reactionName))
            {
                sPostReactionWitnessList.TryGetValue(reactionName, out reactionDataList);
            }
            else
            {
                reactionDataList = new List<PostReactionData>();
                sPostReactionWitnessList.Add(reactionName, reactionDataList);
            }

            // Rows are appended in table order, which is the order EndWitnessReaction tries them.
            reactionDataList.Add(new PostReactionData(traitList, Age, Social, InteractionToTriggerOnTarget));
        }

        /// <summary>
        /// Uses the same row grouping as ParsePostReactionWitness: a named row starts a reaction
        /// and blank-named rows continue it. A duplicate or unparsable name drops that row and its
        /// continuation rows.
        /// </summary>
        private static void ParseGenericReaction(XmlDbTable table, Dictionary<ScriptedReactionNames, List<GenericReactionData>> reactionDictionary)
        {
            ScriptedReactionNames currentReactionName = ScriptedReactionNames.Undefined;
            foreach (XmlDbRow row in table.Rows)
            {
                string reactionNameString = row.GetString("ScriptedReaction");

                // Check if this is the start of a new ScriptedReaction
                if (!string.IsNullOrEmpty(reactionNameString))
                {
                    ScriptedReactionNames reactionName;
                    if (ParserFunctions.TryParseEnum<ScriptedReactionNames>(row.GetString("ScriptedReaction"), out reactionName, ScriptedReactionNames.Undefined) &&
                        !reactionDictionary.ContainsKey(reactionName))
                    {
                        ParseGenericReactionData(reactionName, row, reactionDictionary);

                        currentReactionName = reactionName;
                    }
                    else
                    {
                        currentReactionName = ScriptedReactionNames.Undefined;
                    }
                }
                else if (currentReactionName != ScriptedReactionNames.Undefined)
                {
                    ParseGenericReactionData(currentReactionName, row, reactionDictionary);
                }
            }
        }

        /// <summary>
        /// Builds one GenericReactionData from a row using the same Trait and Age rules as
        /// ParsePostReactionData, plus a reaction type and a thought balloon list.
        /// </summary>
        private static void ParseGenericReactionData(ScriptedReactionNames reactionName, XmlDbRow dr, Dictionary<ScriptedReactionNames, List<GenericReactionData>> reactionDictionary)
        {
            List<TraitNames> traitList;
            ParserFunctions.TryParseCommaSeparatedList<TraitNames>(dr.GetString("Trait"), out traitList, TraitNames.Unknown);

            CASAgeGenderFlags Age = (CASAgeGenderFlags)0;
            string AgeString = dr.GetString("Age");
            if (!string.IsNullOrEmpty(AgeString))
            {
                if (AgeString.Contains("B"))
                {
                    Age |= CASAgeGenderFlags.Baby;
                }
                if (AgeString.Contains("P"))
                {
                    Age |= CASAgeGenderFlags.LittleKid;
                }
                if (AgeString.Contains("C"))
                {
                    Age |= CASAgeGenderFlags.Child;
                }
                if (AgeString.Contains("T"))
                {
                    Age |= CASAgeGenderFlags.Teen;
                }
                if (AgeString.Contains("Y"))
                {
                    Age |= CASAgeGenderFlags.YoungAdult;
                }
                if (AgeString.Contains("A"))
                {
                    Age |= CASAgeGenderFlags.Adult;
                }
                if (AgeString.Contains("E"))
                {
                    Age |= CASAgeGenderFlags.Elder;
                }
            }

            ReactionTypes Reaction;
            // ReactionTypes.None is passed as the default for an unparsable ReactionTypes value.
            ParserFunctions.TryParseEnum<ReactionTypes>(dr.GetString("ReactionTypes"), out Reaction, ReactionTypes.None);

            string[] Balloons;
            // The balloon list may name "Actor" or "Target", which
            // StartWitnessThoughtBalloonAndLookAt handles specially; any other entry is looked up
            // as a balloon id.
            ParserFunctions.ParseCommaSeparatedString(dr.GetString("ThoughtBalloon"), out Balloons);

            List<GenericReactionData> reactionDataList;
            if (reactionDictionary.ContainsKey(reactionName))
            {

                reactionDictionary.TryGetValue(reactionName, out reactionDataList);
            }
            else
            {
                reactionDataList = new List<GenericReactionData>();
                reactionDictionary.Add(reactionName, reactionDataList);
            }

            reactionDataList.Add(new GenericReactionData(traitList, Age, Reaction, Balloons));
        }

        /// <summary>
        /// This will start the specific reaction type
        /// </summary>
        public static List<Sim> StartScriptedReaction(ScriptedReactionNames reactionName, Sim Actor, GameObject Target)
        {
            // A reaction needs both a ReactionList entry and PreReactionWitness rows; otherwise
            // null is returned and nothing plays.
            if (!(sPreReactionWitnessList.ContainsKey(reactionName) && sReactionList.ContainsKey(reactionName)))
            {
                return null;
            }

            ReactionListData data;
            if (!sReactionList.TryGetValue(reactionName, out data))
            {
                return null;
            }

            // Candidates are the Sims within the reaction's WitnessDistance of the actor's
            // position.
            Sim[] witnesses = Queries.GetObjects<Sim>(Actor.Position, data.WitnessDistance);

            // Null rather than an empty list means no candidates; EndScriptedReaction handles
            // both.
            if (witnesses.Length == 0)
            {
                return null;
            }

            List<Sim> sims = new List<Sim>();
            foreach (Sim witness in witnesses)
            {
                // The actor, the target and anyone in another room are excluded. Every other
                // candidate is added to the result, whether or not a data row matches them.
                if ((witness == Actor) ||
                    (witness == Target) ||
                    (witness.RoomId != Actor.RoomId))
                {
                    continue;
                }
                sims.Add(witness);
                StartWitnessReaction(reactionName, witness, Actor, Target, data.Level);
            }

            // This list is what EndScriptedReaction takes as its witnesses, so the same Sims get
            // the post-reaction.
            return sims;
        }

        /// <summary>
        /// This will start the reaction for specific witness as long as the Trait criteria has been met
        /// </summary>
        private static void StartWitnessReaction(ScriptedReactionNames Reaction, Sim Witness, Sim Actor, GameObject Target, ScriptedReactionLevel Level)
        {
            // StartScriptedReaction only calls this after checking that the reaction has
            // PreReactionWitness rows, so the list is found here.
            List<GenericReactionData> dataList;
            sPreReactionWitnessList.TryGetValue(Reaction, out dataList);

            foreach (GenericReactionData data in dataList)
            {
                bool doReaction = false;

                // If data.Age == 0 then this data is meant for all
                if ((data.Age == 0) || ((Witness.SimDescription.Age & data.Age) != 0))
                {
                    // Any one listed trait is enough; an Unknown entry matches every witness in
                    // the age range.
                    foreach (TraitNames trait in data.Traits)
                    {
                        if ((trait == TraitNames.Unknown) || (Witness.HasTrait(trait)))
                        {
                            doReaction = true;
                            break;
                        }
                    }
                }

                if (doReaction)
                {
                    // Low shows only the balloon and look-at, and High always adds a witness
                    // reaction. Medium adds the reaction only when the witness is not running an
                    // interaction of High priority or above.
                    switch (Level)
                    {
                        case ScriptedReactionLevel.Low:
                            {
                                StartWitnessThoughtBalloonAndLookAt(Witness, Actor, Target, data);
                                break;
                            }
                        case ScriptedReactionLevel.Medium:
                            {
                                if ((Witness.CurrentInteraction != null) &&
                                    (Witness.CurrentInteraction.GetPriority().Level >= InteractionPriorityLevel.High))
                                {
                                    StartWitnessThoughtBalloonAndLookAt(Witness, Actor, Target, data);
                                }
                                else
                                {
                                    StartWitnessThoughtBalloonAndLookAt(Witness, Actor, Target, data);

                                    InteractionPriority nPriority = Witness.InheritedPriority();

                                    // The reaction is queued at the witness's inherited priority
                                    // level, with its value raised by one.
                                    Witness.PlayWitnessReaction(data.Reaction, new InteractionPriority(nPriority.Level, nPriority.Value + 1), Actor, ReactionSpeed.AfterInteraction);
                                }
                                break;
                            }
                        case ScriptedReactionLevel.High:
                            {
                                StartWitnessThoughtBalloonAndLookAt(Witness, Actor, Target, data);

                                InteractionPriority nPriority = Witness.InheritedPriority();

                                Witness.PlayWitnessReaction(data.Reaction, new InteractionPriority(nPriority.Level, nPriority.Value + 1), Actor, ReactionSpeed.AfterInteraction);
                                break;
                            }
                    }
                
                    // We only allow the first reaction meeting the criteria to go off
                    break;
                }
            }

            return;
        }

        private static void StartWitnessThoughtBalloonAndLookAt(Sim Witness, Sim Actor, GameObject Target, GenericReactionData Data)
        {
            // One entry is picked at random from the row's ThoughtBalloons.
            string randomBalloonId = RandomUtil.GetRandomStringFromList(Data.ThoughtBalloons);
            ThoughtBalloonManager.BalloonData balloonType = null;

            // "Actor" shows the actor's own thumbnail and makes the witness look at the actor.
            // This happens only while the actor has a valid id, is in the world and has not been
            // destroyed; "Target" below follows the same rule.
            if ((randomBalloonId == "Actor") && ((Actor.ObjectId != ObjectGuid.InvalidObjectGuid) && Actor.InWorld && !Actor.HasBeenDestroyed))
            {
                balloonType = new ThoughtBalloonManager.BalloonData(Actor.GetThoughtBalloonThumbnailKey());

                Witness.ThoughtBalloonManager.ShowBalloon(balloonType);

                Witness.LookAtManager.ConsiderReactionLookAt(Actor, 50, LookAtJointFilter.Default);
            }
            else if ((randomBalloonId == "Target") && ((Target.ObjectId != ObjectGuid.InvalidObjectGuid) && Target.InWorld && !Target.HasBeenDestroyed))
            {
                balloonType = new ThoughtBalloonManager.BalloonData(Target.GetThoughtBalloonThumbnailKey());

                Witness.ThoughtBalloonManager.ShowBalloon(balloonType);

                Witness.LookAtManager.ConsiderReactionLookAt(Target, 50, LookAtJointFilter.Default);
            }
            else
            {                
                // Also reached when "Actor" or "Target" was picked but that object fails its
                // checks; the string itself is then passed as the balloon id.
                balloonType = ThoughtBalloonManager.GetBalloonData(randomBalloonId, Witness);

                Witness.ThoughtBalloonManager.ShowBalloon(balloonType);

                // With a generic balloon, the witness looks at the actor or the target with equal
                // chance.
                if (RandomUtil.CoinFlip())
                {
                    Witness.LookAtManager.ConsiderReactionLookAt(Actor, 50, LookAtJointFilter.Default);
                }
                else
                {
                    Witness.LookAtManager.ConsiderReactionLookAt(Target, 50, LookAtJointFilter.Default);
                }
            }
        }

        public static void EndScriptedReaction(ScriptedReactionNames reactionName, List<Sim> witnesses, Sim Actor, GameObject Target)
        {
            ReactionListData data;
            // An unknown reaction ends with no effect at all, not even the actor's closing
            // reaction.
            if (!sReactionList.TryGetValue(reactionName, out data))
            {
                return;
            }

            // The actor's closing reaction runs whether or not there were witnesses.
            EndActorReaction(reactionName, Actor, Target);

            if (witnesses != null && witnesses.Count > 0)
            {
                // These counters are shared by ref across all witnesses, so the social cap and the
                // single-interaction rule apply to the whole reaction, not to each witness.
                int socialsPerformed = 0;
                bool interactionPerformed = false;

                foreach (Sim witness in witnesses)
                {
                    EndWitnessReaction(reactionName, witness, Actor, Target, data.Level, ref socialsPerformed, ref interactionPerformed);
                }
            }
            
        }

        /// <summary>
        /// Plays the first PostReactionActor row that matches the actor's age and traits as a
        /// reaction toward the target; later rows are not tried.
        /// </summary>
        private static void EndActorReaction(ScriptedReactionNames reactionName, Sim Actor, GameObject Target)
        {
            if (!sPostReactionActorList.ContainsKey(reactionName))
            {
                return;
            }
            List<GenericReactionData> dataList;
            sPostReactionActorList.TryGetValue(reactionName, out dataList);

            foreach (GenericReactionData data in dataList)
            {
                bool doSocial = false;

                // If data.Age == 0 then this data is meant for all
                if ((data.Age == 0) || ((Actor.SimDescription.Age & data.Age) != 0))
                {
                    foreach (TraitNames trait in data.Traits)
                    {
                        if ((trait == TraitNames.Unknown) || (Actor.HasTrait(trait)))
                        {
                            doSocial = true;
                            break;
                        }
                    }
                }

                if (doSocial)
                {
                    Actor.PlayReaction(data.Reaction, Target, ReactionSpeed.AfterInteraction);

                    // We only allow the first reaction meeting the criteria to go off
                    break;
                }
            }
        }

        private static void EndWitnessReaction(ScriptedReactionNames reactionName, Sim Witness, Sim Actor, GameObject Target, ScriptedReactionLevel Level, ref int SocialsPerformed, ref bool InteractionPerformed)
        {
            #region stop reaction thought
            // Any watching ReactionInteraction the witness is still running is ended first, even
            // for reactions with no PostReactionWitness rows.
            if (Witness.CurrentInteraction != null)
            {
                ReactionInteraction interaction = Witness.CurrentInteraction as ReactionInteraction;

                if ((interaction != null) && interaction.ShouldWatch)
                {
                    Witness.AddExitReason(ExitReason.Finished);
                }
            }
            #endregion
            if (!sPostReactionWitnessList.ContainsKey(reactionName))
            {
                return;
            }
            List<PostReactionData> dataList;
            sPostReactionWitnessList.TryGetValue(reactionName, out dataList);

            foreach (PostReactionData data in dataList)
            {
                bool doReaction = false;

                // Uses the same age and trait matching as the start of the reaction; an Age of 0
                // matches every witness.
                if ((data.Age == 0) || ((Witness.SimDescription.Age & data.Age) != 0))
                {
                    foreach (TraitNames trait in data.Traits)
                    {
                        if ((trait == TraitNames.Unknown) || (Witness.HasTrait(trait)))
                        {
                            doReaction = true;
                            break;
                        }
                    }
                }

                // A matching row ends the search even when the cap and the interaction rule leave
                // it nothing to do, so later rows are never tried for this witness.
                if(doReaction)
                {
                    // Post-reaction actions happen only at Medium or High level; at Low, a witness
                    // can match a row but nothing is pushed.
                    if (ScriptedReactionLevel.Medium <= Level)
                    {
                        // A social comes first; when the row has none or the cap is reached, the
                        // row's interaction is tried instead. With a cap of 2, a third matching
                        // witness whose row has both falls through to the interaction, provided no
                        // witness has taken it yet.
                        if (!string.IsNullOrEmpty(data.Social) && SocialsPerformed < kSocialsToPushOnActor)
                        {
                            Sim.ForceSocial(Witness, Actor, data.Social, InteractionPriorityLevel.CriticalNPCBehavior, true);
                            SocialsPerformed++;
                        }
                        else if (data.Definition != null && !InteractionPerformed)
                        {
                            // Set before queuing, so only one witness per EndScriptedReaction call
                            // gets an interaction.
                            InteractionPerformed = true;

                            // The witness runs the interaction on the target at
                            // NonCriticalNPCBehavior priority, and it is placed next in the
                            // witness's interaction queue.
                            InteractionInstance instance = data.Definition.CreateInstance(Target, Witness, new InteractionPriority(InteractionPriorityLevel.NonCriticalNPCBehavior),true,true);
                            Witness.InteractionQueue.AddNext(instance);
                        }
                    }

                    // We only allow the first reaction meeting the criteria to go off
                    break;
                }
            }
        }
    }
}
