/*
 * A Dominoes skill that also keeps the owner's win and loss counts. The counts are saved and
 * loaded alongside the base skill data through a property stream. They are copied from another
 * Dominoes skill when travel data is merged. Adding the skill to a Genius sim raises its gain
 * rate.
 */
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.ObjectComponents;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects;
using Sims3.Gameplay.Objects.Miscellaneous;
using Sims3.Gameplay.UI;
using Sims3.Gameplay.Skills;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.TuningValues;
using Sims3.Gameplay.Passport;
using Sims3.UI;
using Sims3.Gameplay.ActiveCareer.ActiveCareers;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;

namespace Sims3.Gameplay.Skills
{
  public class Dominoes : Skill
  {
    /// <summary>
    /// GetSkillHash returns kHashDominoesSkill. The other two constants match the keys written as
    /// literals when the counts are saved and loaded.
    /// </summary>
    private const uint kHashDominoesSkill = 212509881u;
    private const uint kHashNumberOfWins = 212509900u;
    private const uint kHashNumberOfLosses = 212509908u;
    public int NumberOfWins;
    public int NumberOfLosses;

    public override uint GetSkillHash()
    {
      return Dominoes.kHashDominoesSkill;
    }

    public Dominoes(SkillNames guid) : base(guid)
    {
    }

    private Dominoes()
    {
    }

    public override void OnSkillAddition(bool suppressTNS)
    {
      bool num = this.SkillOwner.TraitManager.HasElement(ActorSystems.TraitNames.Genius);
      if (num)
        this.SkillOwner.SkillManager.AddToSkillGainModifier(SkillNames.Dominoes, TraitTuning.GeniusTraitSimSkillMultiplier - 1);
      base.OnSkillAddition(suppressTNS);
    }

    public override bool ExportContent(IPropertyStreamWriter writer)
    {
      base.ExportContent(writer);
      writer.WriteInt32(212509900u, NumberOfWins);
      writer.WriteInt32(212509908u, NumberOfLosses);
      return true;
    }

    public override bool ImportContent(IPropertyStreamReader reader)
    {
      base.ImportContent(reader);
      // Missing keys default to 0, so data saved without the counts loads with zero wins and
      // losses.
      reader.ReadInt32(212509900u, out NumberOfWins, 0);
      reader.ReadInt32(212509908u, out NumberOfLosses, 0);
      return true;
    }

    public override void MergeTravelData(Skill skill)
    {
      base.MergeTravelData(skill);
      Dominoes dominoes = skill as Dominoes;
      // The incoming counts replace the local ones rather than being added to them.
      this.NumberOfWins = dominoes.NumberOfWins;
      this.NumberOfLosses = dominoes.NumberOfLosses;
    }
  }
}
