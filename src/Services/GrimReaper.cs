/*
 * A service that sends a reaper NPC to lots that request one. Create builds the static instance on
 * the first call and otherwise runs PostLoadFixup on the existing one. Destroy removes it and
 * clears the static, so a later Create builds a new instance. When a requested lot has no assigned
 * sim, FindSimForAssignment returns the first pooled NPC, creating it with traits and service
 * properties if the pool is empty. InternalCreateSituation then starts a GrimReaperSituation for
 * the visit. The timing and hang-out tunables are exposed as read-only static properties.
 */
using System.Collections.Generic;
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.ActorSystems;
using Sims3.Gameplay.Skills;
using Sims3.SimIFace;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.ObjectComponents;
using Sims3.SimIFace.CAS;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Objects.HobbiesSkills;
using Sims3.Gameplay.Utilities;
using Sims3.Gameplay.Rewards;
using Sims3.Gameplay.Objects.Electronics;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.UI;
using Sims3.UI;

namespace Sims3.Gameplay.Services
{
  public class GrimReaper : Service
  {
    /// <summary>
    /// These are the bounds passed to RandomUtil.GetInt when UpdateCreatedSim sets the Logic level;
    /// the Chess pair below works the same way.
    /// </summary>
    [Tunable, TunableComment("Min Logic Skil")]
    private static int kMinLogicSkill = 1;
    [Tunable, TunableComment("Max Logic Skil")]
    private static int kMaxLogicSkill = 5;
    [Tunable, TunableComment("Min Chess Skil")]
    private static int kMinChessSkill = 1;
    [Tunable, TunableComment("Max Chess Skil")]
    private static int kMaxChessSkill = 5;
    [Tunable, TunableComment("The Grim Reapers favorite food will randobly be chosen from these options.")]
    public static FavoriteFoodType[] kFavoriteFoods = new FavoriteFoodType[] { FavoriteFoodType.Chocolate, FavoriteFoodType.SweetSpicy, FavoriteFoodType.Vegetable };
    [Tunable, TunableComment("The Grim Reapers favorite music will randobly be chosen from these options.")]
    public static FavoriteMusicType[] kFavoriteMusic = new FavoriteMusicType[] { FavoriteMusicType.Classical, FavoriteMusicType.Pop };
    [Tunable]
    private static Service.ServiceTuning kServiceTuning = new Service.ServiceTuning();
    [Tunable, TunableComment("Length of time (in hours) that GrimReaper waits before routing to lot")]
    private static float kDelayBeforeArriving = 0.1f;
    [Tunable, TunableComment("Length of time (in hours) that GrimReaper waits before leaving the lot, after his work is done")]
    private static float kDelayBeforeLeaving = 0.3f;
    /// <summary>
    /// Per their tuning comments, the hang-out chance starts at the base, grows per death on the
    /// lot and is capped at the max. For example, 20 + 5 × 11 deaths reaches the cap of 75.
    /// </summary>
    [Tunable, TunableComment("The base percent chance the Reaper will hang out on the lot when his work is done.")]
    private static float kHangOutBaseChance = 20f;
    [Tunable, TunableComment("The max percent chance the Reaper will hang out on the lot when his work is done.")]
    private static float kHangOutMaxChance = 75f;
    [Tunable, TunableComment("The percent chance increase per a death on the lot that the Reaper will hang out.")]
    private static float kHangOutIncreasePerDeath = 5f;
    [Tunable, TunableComment("Length of time (in minutes) between checks that the Reaper should leave while hanging out.")]
    private static float kCheckTime = 10f;
    private static GrimReaper sGrimReaper;

    /// <summary>
    /// The constructor registers itself as the static instance, so Create can call new GrimReaper()
    /// without assigning the result; any later construction replaces it.
    /// </summary>
    public GrimReaper()
    {
      sGrimReaper = this;
    }

    public static void Create()
    {
      if (sGrimReaper == null)
      {
        new GrimReaper();
      }
      else
      {
        // On a repeat Create, the existing instance is kept and fixed up rather than replaced.
        sGrimReaper.PostLoadFixup();
      }
    }

    public static void Destroy()
    {
      Service.Destroy(sGrimReaper);
      sGrimReaper = null;
    }

    public static GrimReaper Instance
    {
      get { return sGrimReaper; }
    }

    public override ServiceType ServiceType
    {
      get { return ServiceType.GrimReaper; }
    }

    protected override bool NeedsAssignment(Lot lot)
    {
      // A lot needs a reaper only when the service is requested there and no sim is already
      // assigned, so a repeat request for that lot does not send a second one.
      return (IsServiceRequested(lot) && (!IsAnySimAssignedToLot(lot)));
    }

    protected override ServiceSituation InternalCreateSituation(Lot assignedLot, Sim createdSim, int cost, ObjectGuid requestingSim)
    {
      return new GrimReaperSituation(this, assignedLot, createdSim, cost);
    }

    protected override SimDescription CreateNewNPCForPool(Lot lot)
    {
      string firstName = StringTable.GetLocalizedString("Gameplay/SimNames/Custom:GrimReaperFirstName");
      string lastName = StringTable.GetLocalizedString("Gameplay/SimNames/Custom:GrimReaperLastName");
      // The names come from fixed string table entries, so every reaper created here has the same
      // localized first and last name.
      SimDescription simDescription = CreateSimDescription(this, "YmDeath", firstName, lastName);
      SetTraits(simDescription);
      SetRandomTraits(simDescription);
      SetServiceNPCProperties(simDescription);
      return simDescription;
    }

    protected override void SetServiceNPCProperties(SimDescription simDescription)
    {
      // These flags stop the NPC's motives from decaying and stop it from being killed on the job,
      // aging, marrying, being contacted or showing socials.
      simDescription.MotivesDontDecay = true;
      simDescription.CanBeKilledOnJob = false;
      simDescription.Marryable = false;
      simDescription.Contactable = false;
      simDescription.ShowSocialsOnSim = false;
      simDescription.AgingEnabled = false;
    }

    protected override void SetTraits(SimDescription simDescription)
    {
      List<TraitNames> availableTraits = new List<TraitNames>(
        new TraitNames[] { TraitNames.AbsentMinded, TraitNames.BookWorm, TraitNames.Brave, TraitNames.Childish, 
            TraitNames.CouchPotato, TraitNames.EasilyImpressed, TraitNames.GoodSenseOfHumor, TraitNames.Grumpy, TraitNames.Insane, 
            TraitNames.Inappropriate, TraitNames.Kleptomaniac, TraitNames.Neat, TraitNames.NoSenseOfHumor, TraitNames.Neurotic, 
            TraitNames.Evil, TraitNames.MeanSpirited });
      // Five distinct traits are drawn from the sixteen candidates; each pick is removed from the
      // list so it cannot repeat.
      for (int i = 0; i < 5; i++)
      {
        TraitNames trait = RandomUtil.GetRandomObjectFromList<TraitNames>(availableTraits);
        simDescription.TraitManager.AddElement(trait);
        availableTraits.Remove(trait);
      }
    }

    public override void UpdateCreatedSim(Sim sim)
    {
      // Each created reaper sim is given Logic and Chess and forced to a random level within the
      // tunable bounds; for example, a roll of 3 levels Logic up to 3.
      Skill skill = sim.SkillManager.AddElement(SkillNames.Logic);
      int num = RandomUtil.GetInt(kMinLogicSkill, kMaxLogicSkill);
      skill.ForceSkillLevelUp(num);

      skill = sim.SkillManager.AddElement(SkillNames.Chess);
      num = RandomUtil.GetInt(kMinChessSkill, kMaxChessSkill);
      skill.ForceSkillLevelUp(num);
    }

    public override string GetServiceTopic(Sim serviceSim)
    {
      return "GrimReaper Service";
    }

    protected override bool ShouldSimBeRemovedFromService(SimDescription sim)
    {
      // Never removing the sim from service, and allowing it on any lot, keeps the same pooled NPC
      // available for every assignment.
      return false;
    }

    protected override bool CanSimBeAssignedToLot(SimDescription simDescription, Lot lot)
    {
      return true;
    }

    protected override SimDescription FindSimForAssignment(Lot lot)
    {
      // An empty pool creates the NPC on demand and adds it to the pool before returning it. If
      // creation gives null, null is returned and the pool stays empty.
      if (mPool.Count == 0)
      {
        SimDescription simDescription = CreateNewNPCForPool(lot);
        if (simDescription != null)
        {
          AddSimToPool(simDescription);
        }
        return simDescription;
      }
      // Only the first pooled sim is considered. It is returned only when it has no task and no
      // instantiated sim; otherwise null means no reaper is available for now.
      SimDescription reaper = mPool[0];
      if (!IsSimAssignedTask(reaper) && (reaper.CreatedSim == null))
      {
        return reaper;
      }

      return null;
    }

    protected override Service.ServiceTuning Tuning
    {
      get { return kServiceTuning; }
    }

    public static float DelayBeforeArriving
    {
      get { return kDelayBeforeArriving; }
    }

    public static float DelayBeforeLeaving
    {
      get { return kDelayBeforeLeaving; }
    }

    public static float HangOutBaseChance
    {
      get { return kHangOutBaseChance; }
    }

    public static float HangOutMaxChance
    {
      get { return kHangOutMaxChance; }
    }

    public static float HangOutIncreasePerDeath
    {
      get { return kHangOutIncreasePerDeath; }
    }

    public static float CheckTime
    {
      get { return kCheckTime; }
    }
  }
}
