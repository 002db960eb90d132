/*
 * Builds an XML snapshot of every household returned by the game's object query, with the sims in
 * each, and renders it as indented text. ExportHouseholdInfoAsXml makes one XmlDocument and root
 * element and passes both down to ExportHouseholdInfoToXml. That method appends a Household
 * element and calls ExportSimInfoToXml for each of the household's actors, which appends a Sim
 * element with character, trait, skill and career children. The same document is passed through
 * every call because elements must be created by the document that will hold them.
 * ExportXmlToString turns the finished document into a string, and any exception during the export
 * yields an empty string.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections.Generic;

using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Careers;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace;

namespace Sims3.Gameplay.SimDebug
{
    /*
     * For exporting game world info (Households and their Sims) 
     * to an XML string so that we can serialize 
     * the game info to other external applications (mainly for debugging/testing purpose).
     */
    public static class WorldInfoExportUtil
    {
        private static string ExportHouseholdInfoAsXml()
        {
            // Stays empty unless the whole export and serialization finish, because the catch
            // below resets it to empty on any exception, including ones thrown in the nested
            // export calls.
            String strHouseholdInfoXml = string.Empty;
            try
            {
                Household[] collHousehold = Sims3.Gameplay.Queries.GetObjects<Household>();
                XmlDocument xmlDoc = new XmlDocument();

                // The root is filled with household children first and only attached to the
                // document afterwards, so the document has a single child when it is serialized.
                XmlElement rootElement = xmlDoc.CreateElement("HouseHoldInfo");

                // With zero households the root gets no count attribute and no children, and the
                // result is just an empty HouseHoldInfo element.
                if (collHousehold.Length > 0)
                {
                    rootElement.SetAttribute("count", collHousehold.Length.ToString());

                    foreach (Household h in collHousehold)
                    {
                        ExportHouseholdInfoToXml(h, rootElement, xmlDoc);
                    }
                }

                xmlDoc.AppendChild(rootElement);
                // Passing true makes ExportXmlToString write the document with WriteContentTo
                // instead of WriteTo.
                strHouseholdInfoXml = ExportXmlToString(xmlDoc, true);
            }
            catch (Exception)
            {
                strHouseholdInfoXml = string.Empty;
            }

            return strHouseholdInfoXml;
        }

        /// <summary>
        /// Appends one Sim element to the given parent, with CharacterInfo, TraitsInfo, SkillsInfo
        /// and CareerInfo children in that order. Each of the four children is appended even when
        /// it has no data, so a sim always produces all four elements. A null sim, parent or
        /// document appends nothing.
        /// </summary>
        private static void ExportSimInfoToXml(Sim sim, XmlElement rootElement, XmlDocument xmlDoc)
        {
            if (sim == null || rootElement == null || xmlDoc == null)
                return;

            XmlElement simElement = xmlDoc.CreateElement("Sim");
            XmlElement simInfoElement = xmlDoc.CreateElement("CharacterInfo");

            SimDescription simInfo = sim.SimDescription;
            TraitManager simTraits = simInfo.TraitManager;
            // These stay null unless the sim block below assigns them, and then the skill and
            // career elements are left empty.
            SkillManager simSkills = null;
            CareerManager simCareer = null;

            if (simInfo != null)
            {
                simInfoElement.SetAttribute("firstName", simInfo.FirstName);
                simInfoElement.SetAttribute("lastName", simInfo.LastName);
                simInfoElement.SetAttribute("age", simInfo.Age.ToString());
                simInfoElement.SetAttribute("gender", simInfo.Gender.ToString());
                simInfoElement.SetAttribute("isFemale", simInfo.IsFemale.ToString());
                simInfoElement.SetAttribute("isPregnant", simInfo.IsPregnant.ToString());
                simInfoElement.SetAttribute("geneticFitness", simInfo.Fitness.ToString());
                simInfoElement.SetAttribute("deathType", simInfo.DeathStyle.ToString());
                simInfoElement.SetAttribute("skinToneKey", simInfo.SkinToneKey.ToString());
                simInfoElement.SetAttribute("skinToneIndex", simInfo.SkinToneIndex.ToString());
            }

            if (sim != null)
            {
                Household simHouse = sim.Household;
                simInfoElement.SetAttribute("simId", sim.ObjectId.ToString());
                simInfoElement.SetAttribute("isNPC", sim.IsNPC.ToString());
                simInfoElement.SetAttribute("isGhost", sim.SimDescription.IsGhost.ToString());
                simInfoElement.SetAttribute("isActive", sim.IsActiveSim.ToString());
                // The household name comes from the sim's own Household property, not from the
                // household that is iterating over it.
                simInfoElement.SetAttribute("household", simHouse.Name);
                simInfoElement.SetAttribute("isInActiveHousehold", sim.IsInActiveHousehold.ToString());

                simSkills = sim.SkillManager;
                simCareer = sim.CareerManager;
            }

            simElement.AppendChild(simInfoElement);

            // [( SimTraits )]
            XmlElement simTraitsElement = xmlDoc.CreateElement("TraitsInfo");

            if (simTraits != null)
            {
                foreach (Trait t in simTraits.List)
                {
                    XmlElement traitElement = xmlDoc.CreateElement("Trait");

                    // The trait name is resolved with the current sim passed in.
                    traitElement.SetAttribute("name", t.TraitName(sim));
                    traitElement.SetAttribute("activeTopic", t.ActiveTopic);
                    traitElement.SetAttribute("canbeLearnedRandomly", t.CanBeLearnedRandomly.ToString());
                    traitElement.SetAttribute("casGroup", t.CasGroup.ToString());
                    traitElement.SetAttribute("commodityKind", t.Commodity.ToString());
                    traitElement.SetAttribute("intimacyLevel", t.IntimacyLevel.ToString());
                    traitElement.SetAttribute("score", t.Score.ToString());
                    traitElement.SetAttribute("preferredBookGenre", t.PreferredBookGenre);

                    simTraitsElement.AppendChild(traitElement);
                }
            }

            simElement.AppendChild(simTraitsElement);

            // [( SimSkills )]
            XmlElement simSkillsElement = xmlDoc.CreateElement("SkillsInfo");

            if (simSkills != null)
            {
                foreach (Skill skill in simSkills.List)
                {
                    XmlElement skillElement = xmlDoc.CreateElement("Skill");

                    skillElement.SetAttribute("name", skill.Name);
                    skillElement.SetAttribute("description", skill.Description);
                    // IsHiddenSkill is a method call and its boolean result is written as text,
                    // like the other flags.
                    skillElement.SetAttribute("isHidden", skill.IsHiddenSkill().ToString());
                    skillElement.SetAttribute("level", skill.SkillLevel.ToString());

                    simSkillsElement.AppendChild(skillElement);
                }
            }

            simElement.AppendChild(simSkillsElement);

            // [( SimCareer )]
            XmlElement simCareerElement = xmlDoc.CreateElement("CareerInfo");

            // CareerInfo gets name and level attributes only when both the career manager and its
            // Occupation are present; otherwise the element is appended without attributes.
            if (simCareer != null)
            {
                Occupation simCareerOccupation = simCareer.Occupation;

                if (simCareerOccupation != null)
                {
                    simCareerElement.SetAttribute("name", simCareerOccupation.CareerName);
                    simCareerElement.SetAttribute("level", simCareerOccupation.CurLevelJobTitle);
                }
            }

            simElement.AppendChild(simCareerElement);

            // The finished sim element goes under whatever element the caller passed, which in
            // this class is a Household element.
            rootElement.AppendChild(simElement);
        }

        /// <summary>
        /// Writes one Household element with name, member count, funds, lot id and lot name, fills
        /// it with a Sim element per actor, then appends it to the root.
        /// </summary>
        private static void ExportHouseholdInfoToXml(Household house, XmlElement rootElement, XmlDocument xmlDoc)
        {
            if (house == null || rootElement == null || xmlDoc == null)
                return;

            XmlElement houseHoldElement = xmlDoc.CreateElement("Household");

            houseHoldElement.SetAttribute("name", house.Name);
            houseHoldElement.SetAttribute("noOfSims", house.NumMembers.ToString());
            houseHoldElement.SetAttribute("funds", house.FamilyFunds.ToString());
            houseHoldElement.SetAttribute("lotId", house.LotId.ToString());

            Lot householdLot = house.LotHome;
            // Defaults to empty so the lotName attribute is always written, even for a household
            // with no home lot.
            string strHouseholdLot = string.Empty;
            if (householdLot != null)
            {
                strHouseholdLot = householdLot.Name;
            }

            houseHoldElement.SetAttribute("lotName", strHouseholdLot);

            // Sim elements come from the AllActors collection, while noOfSims above comes from
            // NumMembers.
            foreach (Sim s in house.AllActors)
            {
                ExportSimInfoToXml(s, houseHoldElement, xmlDoc);
            }

            rootElement.AppendChild(houseHoldElement);
        }

        /// <summary>
        /// Serializes the document into a StringBuilder as indented text without an XML
        /// declaration. When bWriteChildrenOnly is true, WriteContentTo is used; otherwise WriteTo.
        /// </summary>
        private static string ExportXmlToString(XmlDocument xmlDoc, bool bWriteChildrenOnly)
        {
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.OmitXmlDeclaration = true;

            // The using block disposes the writer before the builder is read at the end, so
            // everything the writer buffered has reached the builder.
            using (XmlWriter xmlWriter = XmlWriter.Create(sb, settings))
            {
                if (xmlWriter != null)
                {
                    if (bWriteChildrenOnly)
                        xmlDoc.WriteContentTo(xmlWriter);
                    else
                        xmlDoc.WriteTo(xmlWriter);

                    // Pushes buffered output into the StringBuilder before the writer is disposed.
                    xmlWriter.Flush();
                }
            }

            return sb.ToString();
        }
    }
}
