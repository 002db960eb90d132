/*
 * Supplies the drum-specific settings that the BandSkill base class asks for: which composition
 * lists to use, how to spot the opportunity track, the composition prefix, the object name and
 * product version used for NPCs, and the instrument interface type. Skill text is looked up under
 * the drums localization section and gendered by the skill owner. It also starts the two ambient
 * class sounds for a rabbit-hole skill class.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.Gameplay;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Objects.Decorations;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.ActiveCareer;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.Rewards;
using Sims3.Gameplay.Tutorial;
using Sims3.UI;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Interactions;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;

namespace Sims3.Gameplay.Skills
{
  public class DrumSkill : BandSkill
  {
    public const string sLocalizationKey = "Gameplay/Skills/Drums";
    public const string kOpportunityAudioClip = "drums_masterd";

    /// <summary>
    /// Both overloads build the key as the section name, a colon and the entry name, so callers
    /// pass only the entry name; the bool overload picks gendered text.
    /// </summary>
    static string LocalizeString(string name, params object[] parameters)
    {
      return Localization.LocalizeString("Gameplay/Skills/Drums:" + name, parameters);
    }

    static string LocalizeString(bool isFemale, string name, params object[] parameters)
    {
      return Localization.LocalizeString(isFemale, "Gameplay/Skills/Drums:" + name, parameters);
    }

    public DrumSkill(SkillNames guid)
      : base(guid)
    { }
    private DrumSkill() { }

    /// <summary>
    /// These static lists are shared by every DrumSkill instance, and Tracks and MasterTracks
    /// return these same lists, so whatever is added here is what the base class sees.
    /// </summary>
    public static List<Guitar.Composition> DrumsCompositions = new List<Guitar.Composition>();

    public static List<Guitar.Composition> DrumsMasterCompositions = new List<Guitar.Composition>();

    protected override List<Guitar.Composition> MasterTracks
    {
      get { return DrumsMasterCompositions; }
    }

    protected override List<Guitar.Composition> Tracks
    {
      get { return DrumsCompositions; }
    }

    /// <summary>
    /// A composition counts as the opportunity track only when its audio clip equals
    /// kOpportunityAudioClip exactly.
    /// </summary>
    protected override bool IsOpportunityTrack(Guitar.Composition comp)
    {
      return (comp.AudioClip == kOpportunityAudioClip);
    }

    protected override string CompositionPrefix
    {
      get { return "drums"; }
    }

    protected override string MedatorInstanceNameForNpcObject
    {
      get { return "drumKitBasic"; }
    }

    protected override ProductVersion MedatorInstanceProductVersionForNpcObject
    {
      get { return ProductVersion.EP3; }
    }

    /// <summary>
    /// Reads SkillOwner.IsFemale, so the skill needs an owner before any text is localized.
    /// </summary>
    protected override string LocalizeSkillString(string name, params object[] parameters)
    {
      return LocalizeString(SkillOwner.IsFemale, name, parameters);
    }

    public override Type TypeOfInstrument
    {
      get
      {
        return typeof(IDrums);
      }
    }

    /// <summary>
    /// Both ref slots are overwritten with new sounds that start looping at once; any sound already
    /// held in them is replaced without being stopped here.
    /// </summary>
    public override void SetupAmbientRabbitholeSkillClassSounds(ObjectGuid targetGuid, ref ObjectSound classSound1, ref ObjectSound classSound2)
    {
      classSound1 = new ObjectSound(targetGuid, "rhole_school_artclass_loop");
      classSound1.StartLoop();
      classSound2 = new ObjectSound(targetGuid, "rhole_school_drum_class_oneshot");
      classSound2.StartLoop();
    }
  }
}
