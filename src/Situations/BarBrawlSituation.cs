/*
 * Runs a fight among Sims on one lot. Create places a jig object midway between two Sims and links
 * two paired StartBrawl interactions, and the situation object holds the participant list, the
 * sound counter and the police state that every nested piece reads. The situation moves through
 * child states: a loop state whose end alarm grows with each joiner, then a camaraderie or a
 * winners-and-losers state chosen by average liking, and finally a police lecture state set by the
 * master StartBrawl. Bystanders are reached through the jig's reaction broadcaster, and JoinBrawl
 * hangs a child jig off the jig tree for each joiner. Once enough Sims take part, a reacting
 * bystander summons a cop who drives in and joins.
 */
namespace Sims3.Gameplay.Situations
{
  using Sims3.Gameplay.Actors;
  using Sims3.Gameplay.ActorSystems;
  using Sims3.Gameplay.Autonomy;
  using Sims3.Gameplay.CAS;
  using Sims3.Gameplay.Core;
  using Sims3.Gameplay.EventSystem;
  using Sims3.Gameplay.Interactions;
  using Sims3.Gameplay.Interfaces;
  using Sims3.Gameplay.Objects.Vehicles;
  using Sims3.Gameplay.Services;
  using Sims3.Gameplay.Skills;
  using Sims3.Gameplay.Socializing;
  using Sims3.Gameplay.Utilities;
  using Sims3.SimIFace;
  using Sims3.SimIFace.CAS;
  using System;
  using System.Collections.Generic;
  using Sims3.Gameplay.Abstracts;

  /// <summary>
  /// Parent situation for a single brawl. The child state decides the outcome, while this object
  /// keeps the shared data that the jigs and interactions query through the jig's Situation
  /// property.
  /// </summary>
  public class BarBrawlSituation : RootSituation
  {
    // Fields
    private static readonly ThumbnailKey kThumbnail = new ThumbnailKey(new ResourceKey(ResourceUtils.HashString64("moodlet_greatbrawl"), 0x2F7D0004, ResourceUtils.ProductVersionToGroupId(ProductVersion.EP3)), ThumbnailSize.Medium);
    /// <summary>
    /// This bound and the next are passed to RandomUtil.RandomFloatGaussianDistribution when the
    /// loop state is initialised, and the draw sets the first end time of the brawl alarm.
    /// </summary>
    [Tunable, TunableComment("Range:  0+  Description:  The initial minimum duration, in Sim minutes")]
    private static float kDurationInitialMinimum = 15f;
    [Tunable, TunableComment("Range:  0+  Description:  The initial maximum duration, in Sim minutes")]
    private static float kDurationInitialMaximum = 25f;
    /// <summary>
    /// This bound and the next are drawn from each time a Sim is added while the loop state is
    /// active. The draw is added to the time left, so 12 minutes left plus a draw of 8 gives 20.
    /// </summary>
    [Tunable, TunableComment("Range:  0+  Description:  The minimum additional duration per participant, in Sim minutes")]
    private static float kDurationAdditionalMinimum = 7f;
    [Tunable, TunableComment("Range:  0+  Description:  The maximum additional duration per participant, in Sim minutes")]
    private static float kDurationAdditionalMaximum = 10f;
    /// <summary>
    /// These three limits are read only in JoinBrawl's test for autonomous joins. Ultra and Max
    /// processor levels use the max-spec value, Med uses the med-spec value, and any other level
    /// keeps the min-spec value. A join is refused once Count reaches the limit.
    /// </summary>
    [Tunable, TunableComment("Range:  0+  Description:  On min-spec machines, the number of Sims that will prevent other Sims from autonomously joining brawls")]
    private static int kAutonomousLimitMinSpec = 4;
    [Tunable, TunableComment("Range:  0+  Description:  On med-spec machines, the number of Sims that will prevent other Sims from autonomously joining brawls")]
    private static int kAutonomousLimitMedSpec = 10;
    [Tunable, TunableComment("Range:  0+  Description:  On max-spec and uber-spec machines, the number of Sims that will prevent other Sims from autonomously joining brawls")]
    private static int kAutonomousLimitMaxSpec = 20;
    /// <summary>
    /// Multiplied by Count and raised to at least 1, then truncated to an int. That many of the
    /// lowest-scoring Sims are marked false in the outcome table. With 5 participants, 0.5 times 5
    /// gives 2.5, which becomes 2.
    /// </summary>
    [Tunable, TunableComment("Range:  0+  Description:  The ratio of winners to losers")]
    private static float kWinnersAndLosersRatio = 0.5f;
    [Tunable, TunableComment("Range:  SkillNames[]  Description:  The skills that count in your favor when brawling")]
    private static SkillNames[] kWinnersAndLosersSkills = new SkillNames[] { SkillNames.Athletic, SkillNames.MartialArts };
    /// <summary>
    /// Each listed skill a Sim has is mapped by MathHelpers.LinearInterpolate from the 0 to
    /// MaxSkillLevel range onto this minimum-to-maximum range. With the defaults, a Sim halfway to
    /// the top level adds about 5.
    /// </summary>
    [Tunable, TunableComment("Range:  0+  Description:  The minimum score contribution per skill")]
    private static float kWinnersAndLosersSkillContributionMinimum = 0f;
    [Tunable, TunableComment("Range:  0+  Description:  The maximum score contribution per skill")]
    private static float kWinnersAndLosersSkillContributionMaximum = 10f;
    [Tunable, TunableComment("Range:  TraitNames[]  Description:  Traits that count in your favor when brawling")]
    private static TraitNames[] kWinnersAndLosersWinnerTraits = new TraitNames[] { TraitNames.Athletic, TraitNames.HotHeaded, TraitNames.Lucky };
    [Tunable, TunableComment("Range:  0+  Description:  The score contribution per winning trait")]
    private static float kWinnersAndLosersWinnerTraitContribution = 2f;
    [Tunable, TunableComment("Range:  TraitNames[]  Description:  Traits that count against you when brawling")]
    private static TraitNames[] kWinnersAndLosersLoserTraits = new TraitNames[] { TraitNames.Loser, TraitNames.Unlucky };
    [Tunable, TunableComment("Range:  0-  Description:  The score contribution per losing trait")]
    private static float kWinnersAndLosersLoserTraitContribution = -2f;
    [Tunable, TunableComment("Range:  BuffNames[]  Description:  Buffs that count in your favor when brawling")]
    private static BuffNames[] kWinnersAndLosersWinnerBuffs = new BuffNames[] { BuffNames.OddlyPowerful, BuffNames.BoostedCourage, BuffNames.VampiricVigor };
    [Tunable, TunableComment("Range:  0+  Description:  The score contribution per winning buff")]
    private static float kWinnersAndLosersWinnerBuffContribution = 4f;
    [Tunable, TunableComment("Range:  BuffNames[]  Description:  Buffs that count againts you when brawling")]
    private static BuffNames[] kWinnersAndLosersLoserBuffs = new BuffNames[] { BuffNames.Sore, BuffNames.Exhausted, BuffNames.Starving };
    [Tunable, TunableComment("Range:  0-  Description: The score contribution per losing buff")]
    private static float kWinnersAndLosersLoserBuffContribution = -4f;
    [Tunable, TunableComment("Range:  0+  Description:  The score contribution for occult Sims")]
    private static float kWinnersAndLosersOccultContribution = 15f;
    /// <summary>
    /// Each other participant contributes the scoring Sim's Liking toward them times this ratio.
    /// Liking of 40 toward two others adds 40 × 0.25 × 2 = 20.
    /// </summary>
    [Tunable, TunableComment("Range:  0+  Description:  The ratio of LTR points to score contribution")]
    private static float kWinnersAndLosersLtrContribution = 0.25f;
    /// <summary>
    /// Applied only when a Sim exits as a winner, to the liking each other participant has toward
    /// that Sim. The gain is this value if the other participant is also a winner, and the next
    /// value otherwise.
    /// </summary>
    [Tunable, TunableComment("Range:  -100 - 100  Description:  LTR gain among winners")]
    private static int kWinnersAndLosersWinnerLtrGain = 15;
    [Tunable, TunableComment("Range:  -100 - 100  Description:  LTR gain between winners and losers")]
    private static int kWinnersAndLosersLoserLtrGain = -20;
    /// <summary>
    /// Compared with the mean Liking over every ordered pair of participants, as computed in
    /// IsAverageLtrEnoughForCamaraderie.
    /// </summary>
    [Tunable, TunableComment("Range:  -100 - 100  Description:  The average LTR among brawlers required for camaraderie to occur")]
    private static float kCamaraderieAverageLtrMinimum = 70f;
    [Tunable, TunableComment("Range:  -100 - 100  Description:  The LTR gain among brawlers when camaraderie occurs")]
    private static float kCamaraderieLtrGain = 5f;
    /// <summary>
    /// Rolled only in JoinBrawl for a joiner whose exit behavior reports a loss. The paired
    /// starters never roll it.
    /// </summary>
    [Tunable, TunableComment("Range:  0+  Description:  The chance that a losing Sim will be badly hurt")]
    private static float kHurtChance = 0.25f;
    [Tunable, TunableComment("Range:  0+  Description:  The minimum time, in Sim minutes, a Sim will be badly hurt for")]
    private static float kHurtDurationMinimum = 7f;
    [Tunable, TunableComment("Range:  0+  Description:  The maximum time, in Sim minutes, a Sim will be badly hurt for")]
    private static float kHurtDurationMaximum = 10f;
    [Tunable, TunableComment("Range:  BuffNames[]  Description:  A list of possible buffs the Sim can receive when badly hurt")]
    private static BuffNames[] kHurtBuffs = new BuffNames[] { BuffNames.Backache, BuffNames.HurtHand, BuffNames.Sore };
    [Tunable, TunableComment("Range:  ReactionTypes[]  Description:  A list of reactions that winning Sims will play")]
    private static ReactionTypes[] kVictoryReactions = new ReactionTypes[] { ReactionTypes.PumpFist, ReactionTypes.Cheer, ReactionTypes.TraitPartyAnimal };
    /// <summary>
    /// Time limit handed to DriveToLotInServiceCarWithinTime when the cop drives in. If the drive
    /// does not succeed, the cop never joins.
    /// </summary>
    [Tunable, TunableComment("Range:  0+  Description:  The time it should take, in Sim minutes, for the police to reach the scene")]
    private static float kPoliceInterventionTime = 10f;
    /// <summary>
    /// ReactToBrawl tests Count &gt;= this value, so a brawl with exactly 9 participants already
    /// summons the police.
    /// </summary>
    [Tunable, TunableComment("Range:  0+  Description:  If there are more than this many Sims, other Sims might autonmously call the cops")]
    private static int kPoliceInterventionRequiredAmount = 9;
    [Tunable, TunableComment("Range:  ReactionTypes[]  Description:  Reactions Sims will play when reacting to the ")]
    private static ReactionTypes[] kReactionReactions = new ReactionTypes[] { ReactionTypes.PumpFist, ReactionTypes.FreakOut };
    /// <summary>
    /// This distance and the next form the radial range that a reacting Sim routes into around the
    /// jig position.
    /// </summary>
    [Tunable, TunableComment("Range:  0+  Description:  The minimum distance to react from")]
    private static float kReactionRouteDistanceMinimum = 3f;
    [Tunable, TunableComment("Range:  0+  Description:  The maximum distance to react from")]
    private static float kReactionRouteDistanceMaximum = 7f;
    /// <summary>
    /// Used by the root jig's broadcaster, which the master StartBrawl starts once the paired
    /// animation begins.
    /// </summary>
    [Tunable, TunableComment("Description:  Broadcaster reaction params for the bar brawl")]
    private static ReactionBroadcasterParams kReactionBroadcasterParams = new ReactionBroadcasterParams();
    /// <summary>
    /// Rolled once per CreateDebris call, which happens for the root jig when the pair stops and
    /// for each joiner's child jig.
    /// </summary>
    [Tunable, TunableComment("Range:  0+  Description:  The chance that a jig will leave debris when the fight ends")]
    private static float kDebrisChance = 0.3f;
    /// <summary>
    /// UpdateSound picks the medium loop at this count and the large loop at the next threshold.
    /// For example, 4 active fights give the medium loop and 6 give the large one.
    /// </summary>
    [Tunable, TunableComment("Range:  0+  Description:  The number of brawls necessary to trigger medium-sized sound")]
    private static int kSoundThresholdMedium = 3;
    [Tunable, TunableComment("Range:  0+  Description:  The number of brawls necessary to trigger large-sized sound")]
    private static int kSoundThresholdLarge = 6;
    /// <summary>
    /// Includes the starting pair and every Sim who joined, the cop among them once he runs
    /// JoinBrawl. Count, the scoring and the relationship updates all iterate over this list.
    /// </summary>
    protected List<Sim> mParticipants = new List<Sim>();
    /// <summary>
    /// Holds SimDescriptionIds of Sims who finished a reaction. ReactToBrawl's test refuses anyone
    /// already listed, so each bystander reacts once per brawl.
    /// </summary>
    private List<ulong> mSimsWhoReacted = new List<ulong>();
    /// <summary>
    /// Created by CallPoliceAndJoinBrawl. It is destroyed in Dispose and is used by the cop both to
    /// arrive and to drive away.
    /// </summary>
    private Sims3.Gameplay.Objects.Vehicles.CarService mCopCar;
    /// <summary>
    /// Set only when the service car was created. A null value makes the police lecture state exit
    /// at once.
    /// </summary>
    private Sim mCop;
    private Sim mInitiator;
    /// <summary>
    /// Set as soon as a cop description is obtained, before the car is made. From then on, every
    /// later call to CallPoliceAndJoinBrawl does nothing.
    /// </summary>
    private bool mIsPoliceCalled;
    /// <summary>
    /// True between the master StartBrawl's OnStart and OnStop calls. JoinBrawl's test refuses
    /// joins while it is false.
    /// </summary>
    private bool mIsJoinable;
    private BarBrawlJig mJig;
    /// <summary>
    /// Counts the running fight loops. Each StartBrawl master and each JoinBrawl adds 1 when its
    /// animation starts and subtracts 1 after its outcome is applied.
    /// </summary>
    private int mSoundCounts;
    private ObjectSound mSound;

    // Methods
    private BarBrawlSituation()
    {
    }

    /// <summary>
    /// The situation is registered on the initiator's current lot, and that lot is also the target
    /// the cop later drives away from.
    /// </summary>
    public BarBrawlSituation(Sim initiator, BarBrawlJig jig)
      : base(initiator.LotCurrent)
    {
      this.mInitiator = initiator;
      this.mJig = jig;
    }

    /// <summary>
    /// Leftover outcome buffs from an earlier brawl are removed so that the new result is applied
    /// fresh. The call is forwarded to the current child state, so a state must be set before any
    /// Sim is added, which is why Create sets the loop state first.
    /// </summary>
    public override void AddPerson(Sim s)
    {
      s.BuffManager.RemoveElement(BuffNames.GreatBrawl);
      s.BuffManager.RemoveElement(BuffNames.LostTheBrawl);
      s.BuffManager.RemoveElement(BuffNames.WonTheBrawl);
      EventTracker.SendEvent(EventTypeId.kGotInABarBrawl, s);
      this.mParticipants.Add(s);
      base.Child.AddPerson(s);
    }

    /// <summary>
    /// Summons at most one cop per brawl. It needs at least one police station object and a cop
    /// description from the arrest pool. The cop gets AttemptToSedateBrawl aimed at the given jig,
    /// which brings him to the lot and then into the fight.
    /// </summary>
    public void CallPoliceAndJoinBrawl(BarBrawlJig target)
    {
      if (!this.mIsPoliceCalled)
      {
        IPoliceStation[] objects = Sims3.Gameplay.Queries.GetObjects<IPoliceStation>();
        if (objects.Length > 0)
        {
          RandomUtil.GetRandomObjectFromList<IPoliceStation>(objects);
          SimDescription sd = SimArrestSituation.CreateNewCopFromPool();
          if (sd != null)
          {
            this.mIsPoliceCalled = true;
            // A cop description that has no Sim in the world is instantiated on its home lot. The
            // task then yields once before the car is created and CreatedSim is read.
            if (sd.CreatedSim == null)
            {
              sd.Instantiate(sd.LotHome);
              Simulator.Sleep(0);
            }
            this.mCopCar = CarNpcManager.Singleton.CreateServiceCar(ServiceType.Police);
            if (this.mCopCar != null)
            {
              this.mCop = sd.CreatedSim;
              // Runs as a situation-specific interaction, so the cop's drive and join belong to
              // this situation.
              base.ForceSituationSpecificInteraction(target, this.mCop, AttemptToSedateBrawl.Singleton, null, null, null);
            }
          }
        }
      }
    }

    /// <summary>
    /// Starts a brawl between two Sims. The jig is placed at the midpoint of the two positions, so
    /// Sims at (0,0,0) and (2,0,4) fight around (1,0,2), and it faces the actor's forward
    /// direction. If the jig cannot be created, nothing is queued.
    /// </summary>
    public static void Create(Sim actor, Sim target, InteractionPriority priority, bool autonomous, bool cancellableByPlayer)
    {
      Vector3 position = (actor.Position + target.Position) * 0.5f;
      Vector3 forwardVector = actor.ForwardVector;
      BarBrawlJig jig = BarBrawlJig.Create(position, actor.Level, forwardVector);
      if (jig != null)
      {
        // Definition A is the master, which routes to RoutingSlot_2 and drives the shared
        // animation. Definition B routes to RoutingSlot_3.
        StartBrawl actorInteraction = (StartBrawl)StartBrawl.SingletonA.CreateInstance(jig, actor, priority, autonomous, cancellableByPlayer);
        StartBrawl targetInteraction = (StartBrawl)StartBrawl.SingletonB.CreateInstance(jig, target, priority, autonomous, cancellableByPlayer);
        BarBrawlSituation situation = new BarBrawlSituation(actor, jig);
        actorInteraction.Situation = situation;
        targetInteraction.Situation = situation;
        jig.Situation = situation;
        // The state has to exist before AddPerson runs, because AddPerson forwards to the child
        // state, and the loop state uses the call to extend its end alarm.
        situation.SetState(new BarBrawlStateLoop(situation));
        situation.AddPerson(actor);
        situation.AddPerson(target);
        // Only the master holds the link. It reaches the partner through
        // LinkedInteractionInstance.InstanceActor to cast the "y" actor and to force the partner's
        // outcome.
        actorInteraction.LinkedInteractionInstance = targetInteraction;
        actor.InteractionQueue.PushAsContinuation(actorInteraction, true);
        target.InteractionQueue.PushAsContinuation(targetInteraction, true);
      }
    }

    /// <summary>
    /// Clearing the list means any later outcome loop over participants finds no Sims.
    /// </summary>
    protected override void CleanUp()
    {
      this.mParticipants.Clear();
      base.CleanUp();
    }

    /// <summary>
    /// The cop car belongs to this situation, so it is destroyed here together with any looping
    /// fight sound.
    /// </summary>
    public override void Dispose()
    {
      if (this.mCopCar != null)
      {
        this.mCopCar.Destroy();
        this.mCopCar = null;
      }
      this.StopSound();
      base.Dispose();
    }

    public bool HasReacted(Sim actor)
    {
      return this.mSimsWhoReacted.Contains(actor.SimDescription.SimDescriptionId);
    }

    /// <summary>
    /// Adds up Liking over every ordered pair of distinct participants, so each pair is visited
    /// twice and a missing relationship adds nothing. The sum is divided by n(n−1). With 3 Sims
    /// there are 6 ordered pairs, and a sum of 450 gives 75, which passes the default minimum of
    /// 70.
    /// </summary>
    protected bool IsAverageLtrEnoughForCamaraderie()
    {
      // Calculate the in-situation LTR average.
      float overallOppositeLike = 0f;

      foreach (Sim participant1 in this.mParticipants)
      {
        foreach (Sim participant2 in this.mParticipants)
        {
          if (participant2 != participant1)
          {
            Relationship relationship = Relationship.Get(participant1, participant2, false);

            if (relationship != null)
            {
              overallOppositeLike += relationship.LTR.Liking;
            }
          }
        }
      }

      // The divisor is integer math, and the division is done in floating point. With fewer than 2
      // participants the sum is 0 and the divisor 0, which gives NaN, so the comparison is false
      // and the winners-and-losers state is chosen.
      if ((overallOppositeLike / (this.Count * (this.Count - 1))) >= BarBrawlSituation.kCamaraderieAverageLtrMinimum)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// The cop counts as involved even before he joins, which keeps him out of the bystander
    /// reactions.
    /// </summary>
    public bool IsInvolved(Sim sim)
    {
      return (this.mParticipants.Contains(sim) || (sim == this.Cop));
    }

    /// <summary>
    /// Invoked when the lecture ends. The same exit callback is given for both callback slots, so
    /// the situation exits after the drive-away either way.
    /// </summary>
    protected void OnCopShouldLeave(Sim sim, float x)
    {
      base.ForceSituationSpecificInteraction(base.Lot, sim, new Sims3.Gameplay.Core.DriveAwayInServiceCar.Definition(this.mCopCar), null, new Callback(this.OnExitSituation), new Callback(this.OnExitSituation));
    }

    public void OnStart()
    {
      this.mIsJoinable = true;
    }

    public void OnStop()
    {
      this.mIsJoinable = false;
    }

    public void OnReacted(Sim actor)
    {
      this.mSimsWhoReacted.Add(actor.SimDescription.SimDescriptionId);
    }

    private void OnExitSituation(Sim sim, float x)
    {
      base.Exit();
    }

    /// <summary>
    /// Deleted Sims are dropped so that Count and the outcome loops only see live participants.
    /// </summary>
    protected override void OnParticipantDeleted(Sim participant)
    {
      this.mParticipants.Remove(participant);
    }

    public bool RunExitBehavior(Sim sim)
    {
      return this.RunExitBehavior(sim, null);
    }

    /// <summary>
    /// Only the camaraderie and winners-and-losers states implement IBarBrawlEndState. In the loop
    /// or lecture state this returns false, which JoinBrawl treats as a loss. A null forceOutcome
    /// lets the state decide.
    /// </summary>
    public bool RunExitBehavior(Sim sim, bool? forceOutcome)
    {
      return ((this.Child as IBarBrawlEndState) != null) && (this.Child as IBarBrawlEndState).RunExitBehavior(sim, forceOutcome);
    }

    public void StopSound()
    {
      if (this.mSound != null)
      {
        this.mSound.Stop();
        this.mSound.Dispose();
        this.mSound = null;
      }
    }

    /// <summary>
    /// Restarts the loop sound after every change in active fights. The count goes 0 to 1 on the
    /// first fight and plays the small cloud, reaches the medium threshold at 3 and the large one
    /// at 6, and falls silent at 0. The sound is attached to the root jig.
    /// </summary>
    public void UpdateSound(int delta)
    {
      this.StopSound();
      this.mSoundCounts += delta;
      if (this.mSoundCounts > 0)
      {
        String agentState = "barbrawl_fightcloud_small";
        if (this.mSoundCounts >= BarBrawlSituation.kSoundThresholdLarge)
        {
          agentState = "barbrawl_fightcloud_large";
        }
        else if (this.mSoundCounts >= BarBrawlSituation.kSoundThresholdMedium)
        {
          agentState = "barbrawl_fightcloud_med";
        }
        this.mSound = new ObjectSound(this.mJig.ObjectId, agentState);
        this.mSound.StartLoop();
      }
    }

    public int Count
    {
      get
      {
        return this.mParticipants.Count;
      }
    }

    public Sims3.Gameplay.Objects.Vehicles.CarService CopCar
    {
      get
      {
        return this.mCopCar;
      }
    }

    public Sim Cop
    {
      get
      {
        return this.mCop;
      }
    }

    public Sim Initiator
    {
      get
      {
        return this.mInitiator;
      }
    }

    public bool IsJoinable
    {
      get
      {
        return this.mIsJoinable;
      }
    }

    public BarBrawlJig Jig
    {
      get
      {
        return this.mJig;
      }
    }

    /// <summary>
    /// Active-fight state. It owns the persisted alarm that ends the brawl and pushes that end back
    /// each time a Sim joins.
    /// </summary>
    private class BarBrawlStateLoop : ChildSituation<BarBrawlSituation>
    {
      // Fields
      private AlarmHandle mDurationAlarmHandle;

      // Methods
      private BarBrawlStateLoop()
      {
      }

      public BarBrawlStateLoop(BarBrawlSituation parent)
        : base(parent)
      {
      }

      /// <summary>
      /// The alarm is tied to the parent situation and persisted, so it can still end the brawl
      /// after a save and load.
      /// </summary>
      public override void Init(BarBrawlSituation parent)
      {
        float num = RandomUtil.RandomFloatGaussianDistribution(BarBrawlSituation.kDurationInitialMinimum, BarBrawlSituation.kDurationInitialMaximum);
        this.mDurationAlarmHandle = AlarmManager.AddAlarm(num, TimeUnit.Minutes, new AlarmTimerCallback(this.OnBrawlShouldEnd), "Bar Brawl Situation - End Brawl", AlarmType.AlwaysPersisted, base.Parent);
      }

      /// <summary>
      /// Replaces the base behavior and only extends the timer. With 12 minutes left and a draw of
      /// 8, the alarm is moved to 20 minutes.
      /// </summary>
      public override void AddPerson(Sim s)
      {
        float num = AlarmManager.GetTimeLeft(this.mDurationAlarmHandle, TimeUnit.Minutes) + RandomUtil.RandomFloatGaussianDistribution(BarBrawlSituation.kDurationAdditionalMinimum, BarBrawlSituation.kDurationAdditionalMaximum);
        AlarmManager.SetNewAlarmTime(this.mDurationAlarmHandle, num, TimeUnit.Minutes);
      }

      /// <summary>
      /// The alarm is removed so it cannot fire after the situation has moved to an end state.
      /// </summary>
      protected override void CleanUp()
      {
        AlarmManager.RemoveAlarm(this.mDurationAlarmHandle);
        base.CleanUp();
      }

      /// <summary>
      /// The Finished exit reason ends the DoLoop(ExitReason.Finished) calls in StartBrawl and
      /// JoinBrawl. The end state is then picked once, from the liking of the participants at this
      /// moment.
      /// </summary>
      private void OnBrawlShouldEnd()
      {
        foreach (Sim sim in base.Parent.mParticipants)
        {
          sim.AddExitReason(ExitReason.Finished);
        }
        if (base.Parent.IsAverageLtrEnoughForCamaraderie())
        {
          base.Parent.SetState(new BarBrawlStateCamaraderie(base.Parent));
        }
        else
        {
          base.Parent.SetState(new BarBrawlStateWinnersAndLosers(base.Parent));
        }
      }
    }

    /// <summary>
    /// Outcome state that ranks all participants once, when it is built, and afterwards answers
    /// each Sim's exit from that fixed table.
    /// </summary>
    private class BarBrawlStateWinnersAndLosers : ChildSituation<BarBrawlSituation>, IBarBrawlEndState
    {
      // Fields
      private PairedListDictionary<Sim, bool> mOutcomes = new PairedListDictionary<Sim, bool>();

      // Methods
      private BarBrawlStateWinnersAndLosers()
      {
      }

      public BarBrawlStateWinnersAndLosers(BarBrawlSituation parent)
        : base(parent)
      {
        this.DetermineWinnersAndLosers();
      }

      protected override void CleanUp()
      {
        this.mOutcomes.Clear();
        base.CleanUp();
      }

      /// <summary>
      /// Builds a score for each participant from skills, winning and losing traits, winning and
      /// losing buffs, an occult bonus and weighted liking toward the others. For example, Athletic
      /// skill at half its max (+5), HotHeaded (+2), Sore (−4) and Liking of 40 toward one other
      /// Sim (+10) give 13.
      /// </summary>
      private void DetermineWinnersAndLosers()
      {
        List<Pair<Sim, float>> scores = new List<Pair<Sim, float>>();
        foreach (Sim sim in base.Parent.mParticipants)
        {
          float second = 0f;
          foreach (SkillNames name in BarBrawlSituation.kWinnersAndLosersSkills)
          {
            Skill element = sim.SkillManager.GetElement(name);
            if (element != null)
            {
              second += MathHelpers.LinearInterpolate(0f, element.MaxSkillLevel, BarBrawlSituation.kWinnersAndLosersSkillContributionMinimum, BarBrawlSituation.kWinnersAndLosersSkillContributionMaximum, element.SkillLevel);
            }
          }
          foreach (TraitNames names2 in BarBrawlSituation.kWinnersAndLosersWinnerTraits)
          {
            if (sim.HasTrait(names2))
            {
              second += BarBrawlSituation.kWinnersAndLosersWinnerTraitContribution;
            }
          }
          foreach (TraitNames names3 in BarBrawlSituation.kWinnersAndLosersLoserTraits)
          {
            if (sim.HasTrait(names3))
            {
              second += BarBrawlSituation.kWinnersAndLosersLoserTraitContribution;
            }
          }
          foreach (BuffNames names4 in BarBrawlSituation.kWinnersAndLosersWinnerBuffs)
          {
            if (sim.BuffManager.HasElement(names4))
            {
              second += BarBrawlSituation.kWinnersAndLosersWinnerBuffContribution;
            }
          }
          foreach (BuffNames names5 in BarBrawlSituation.kWinnersAndLosersLoserBuffs)
          {
            if (sim.BuffManager.HasElement(names5))
            {
              second += BarBrawlSituation.kWinnersAndLosersLoserBuffContribution;
            }
          }
          // A Sim with any occult type gets the single flat bonus, however many occult types it
          // has.
          if (sim.OccultManager.HasAnyOccultType())
          {
            second += BarBrawlSituation.kWinnersAndLosersOccultContribution;
          }
          // Uses this Sim's own Liking toward each other participant, so the score depends on how
          // the Sim feels about the others and not the other way round.
          foreach (Sim sim2 in base.Parent.mParticipants)
          {
            if (sim2 != sim)
            {
              Relationship relationship = Relationship.Get(sim, sim2, false);
              if (relationship != null)
              {
                second += relationship.LTR.Liking * BarBrawlSituation.kWinnersAndLosersLtrContribution;
              }
            }
          }
          scores.Add(new Pair<Sim, float>(sim, second));
        }
        // Sorts ascending, so the lowest scores come first. List.Sort does not keep the order of
        // equal scores, so ties fall arbitrarily.
        this.SortScores(scores);
        // With 2 participants this gives 1, with 4 it gives 2 and with 1 it gives 1. A lone
        // participant therefore ends up marked false.
        int num = (int)Math.Max(1f, BarBrawlSituation.kWinnersAndLosersRatio * base.Parent.Count);
        for (int i = 0; i < scores.Count; i++)
        {
          // The first num entries in ascending order are stored as false and the rest as true.
          // With scores 3, 8, 10 and 15, the Sims scoring 3 and 8 are false.
          this.mOutcomes[scores[i].First] = i >= num;
        }
      }

      private bool IsWinner(Sim sim)
      {
        return this.mOutcomes[sim];
      }

      /// <summary>
      /// A forced value overrides the table. A winner then changes how every other participant
      /// feels about it: +15 from a fellow winner and −20 from a loser, judged by the table even
      /// when the win itself was forced. A werewolf winner also gets TopDog. Returns true for a
      /// win.
      /// </summary>
      public bool RunExitBehavior(Sim sim, bool? forceOutcome)
      {
        bool flag;
        if (forceOutcome.HasValue)
        {
          flag = forceOutcome.Value;
        }
        else
        {
          flag = this.IsWinner(sim);
        }
        if (flag)
        {
          if (sim.OccultManager.HasOccultType(Sims3.UI.Hud.OccultTypes.Werewolf))
          {
            sim.BuffManager.AddElement(BuffNames.TopDog, Origin.FromFight);
          }
          foreach (Sim sim2 in base.Parent.mParticipants)
          {
            if (sim2 != sim)
            {
              Relationship relationship = Relationship.Get(sim2, sim, false);
              if (relationship != null)
              {
                relationship.LTR.UpdateLiking(this.IsWinner(sim2) ? ((float)BarBrawlSituation.kWinnersAndLosersWinnerLtrGain) : ((float)BarBrawlSituation.kWinnersAndLosersLoserLtrGain));
              }
            }
          }
          sim.BuffManager.AddElement(BuffNames.WonTheBrawl, Origin.None);
          EventTracker.SendEvent(EventTypeId.kWonABarBrawl, sim);
          return true;
        }
        // A loss adds only the buff. Relationship changes happen solely in the winners' calls.
        sim.BuffManager.AddElement(BuffNames.LostTheBrawl, Origin.None);
        return false;
      }

      /// <summary>
      /// Compares the scores in each pair and leaves the Sims out of the comparison.
      /// </summary>
      private void SortScores(List<Pair<Sim, float>> scores)
      {
        scores.Sort((Pair<Sim, float> x, Pair<Sim, float> y) =>
        {
          return x.Second.CompareTo(y.Second);
        });
      }
    }

    /// <summary>
    /// Outcome state used when the brawlers like each other enough on average. Unless forced to
    /// lose, each exiting Sim counts as a winner and bonds with the rest.
    /// </summary>
    private class BarBrawlStateCamaraderie : ChildSituation<BarBrawlSituation>, IBarBrawlEndState
    {
      // Methods
      private BarBrawlStateCamaraderie()
      {
      }

      public BarBrawlStateCamaraderie(BarBrawlSituation parent)
        : base(parent)
      {
      }

      public bool RunExitBehavior(Sim sim, bool? forceOutcome)
      {
        // A null or true value applies the bond. In StartBrawl the master's unforced call returns
        // true, so its partner's call is forced false and lands on the plain false return with no
        // buff.
        if (!forceOutcome.HasValue || forceOutcome.Value)
        {
          foreach (Sim sim2 in base.Parent.mParticipants)
          {
            if (sim2 != sim)
            {
              Relationship relationship = Relationship.Get(sim2, sim, false);
              if (relationship != null)
              {
                // Raises each other participant's liking toward this Sim. As every winner exits,
                // each pair ends up adjusted in both directions.
                relationship.LTR.UpdateLiking(BarBrawlSituation.kCamaraderieLtrGain);
              }
            }
          }
          sim.BuffManager.AddElement(BuffNames.GreatBrawl, Origin.None);
          return true;
        }
        return false;
      }
    }

    /// <summary>
    /// Final state, set by the master StartBrawl after the pair finishes. If a cop arrived, he
    /// lectures the initiator and then drives away, and the situation exits when the drive-away
    /// interaction finishes. Without a cop the situation exits at once.
    /// </summary>
    private class BarBrawlStatePoliceLecture : ChildSituation<BarBrawlSituation>
    {
      // Methods
      private BarBrawlStatePoliceLecture()
      {
      }

      public BarBrawlStatePoliceLecture(BarBrawlSituation parent)
        : base(parent)
      {
        if (base.Parent.Cop != null)
        {
          // A social definition built from the action name with an empty argument list and no
          // further options.
          Sims3.Gameplay.Socializing.SocialInteractionA.Definition interaction = new Sims3.Gameplay.Socializing.SocialInteractionA.Definition("Policeman Lecture Sim", new string[0], null, false);
          base.ForceSituationSpecificInteraction(base.Parent.Initiator, base.Parent.Cop, interaction, null, new Callback(base.Parent.OnCopShouldLeave), new Callback(base.Parent.OnCopShouldLeave));
        }
        else
        {
          base.Parent.Exit();
        }
      }
    }

    /// <summary>
    /// World object that marks a fight spot. Joiners get child jigs placed in containment slots of
    /// existing jigs, which forms a tree up to five levels deep. mBlockers records which slots are
    /// taken or obstructed, and every jig in the tree shares one situation.
    /// </summary>
    public class BarBrawlJig : GameObject
    {
      // Fields
      private static readonly Slot[] kRoutingSlots = new Slot[] { Slot.RoutingSlot_0, Slot.RoutingSlot_1, Slot.RoutingSlot_2, Slot.RoutingSlot_3 };
      /// <summary>
      /// Maps a containment slot to the jigs that block it. The presence of a key alone makes a
      /// slot unavailable, and a key is removed only by TryToExit once all its blockers are
      /// destroyed.
      /// </summary>
      private PairedListDictionary<Slot, List<BarBrawlJig>> mBlockers = new PairedListDictionary<Slot, List<BarBrawlJig>>();
      private const int kMaxDepth = 5;
      private const float kRadiusForSlotChecks = 0.7f;
      /// <summary>
      /// Copied from the parent jig when a child is created, so every jig reaches the same
      /// situation.
      /// </summary>
      private BarBrawlSituation mSituation;
      private VisualEffect mVisualEffect;
      private ReactionBroadcaster mReactionBroadcaster;

      // Properties
      public BarBrawlSituation Situation
      {
        get
        {
          return this.mSituation;
        }
        set
        {
          this.mSituation = value;
        }
      }

      // Methods
      public void CreateDebris()
      {
        if (RandomUtil.RandomChance01(BarBrawlSituation.kDebrisChance))
        {
          GlobalFunctions.CreateObject("debris", ProductVersion.EP3, this.Position, this.Level, this.ForwardVector, null, null);
        }
      }

      /// <summary>
      /// Effects are cut with a hard transition because the object is going away, and the
      /// broadcaster is released with it.
      /// </summary>
      public override void Dispose()
      {
        this.StopVisualEffects(true);
        this.StopReactionBroadcaster();
        base.Dispose();
      }

      public override ThumbnailKey GetThumbnailKey()
      {
        return BarBrawlSituation.kThumbnail;
      }

      /// <summary>
      /// The list for a slot is created on first use. The same blocker may be added more than once.
      /// </summary>
      private void AddBlocker(Slot slot, BarBrawlJig blocker)
      {
        if (!this.mBlockers.ContainsKey(slot))
        {
          this.mBlockers.Add(slot, new List<BarBrawlJig>());
        }
        this.mBlockers[slot].Add(blocker);
      }

      public static BarBrawlJig Create(Vector3 position, int level, Vector3 forward)
      {
        return GlobalFunctions.CreateObject("barBrawlJig", ProductVersion.EP3, position, level, forward, null, null) as BarBrawlJig;
      }

      /// <summary>
      /// Makes a joiner's jig out of the world, finds it a slot somewhere in the parent's tree and
      /// only then adds it to the world. If no slot is found within the depth limit, the jig is
      /// destroyed and null is returned.
      /// </summary>
      public static BarBrawlJig Create(BarBrawlJig parent)
      {
        BarBrawlJig jig = (BarBrawlJig)GlobalFunctions.CreateObjectOutOfWorld("barBrawlJig", ProductVersion.EP3);
        if (!parent.TryToParent(jig))
        {
          jig.Destroy();
          return null;
        }
        jig.mSituation = parent.mSituation;
        jig.AddToWorld();
        return jig;
      }

      /// <summary>
      /// Returns the containment slot that lies in front of a routing slot, so RoutingSlot_2 maps
      /// to ContainmentSlot_3. Any other slot gives Slot.None.
      /// </summary>
      private static Slot GetContainmentSlotFromRoutingSlot(Slot routingSlot)
      {
        switch (routingSlot)
        {
          case Slot.RoutingSlot_0:
            return Slot.ContainmentSlot_1;

          case Slot.RoutingSlot_1:
            return Slot.ContainmentSlot_5;

          case Slot.RoutingSlot_2:
            return Slot.ContainmentSlot_3;

          case Slot.RoutingSlot_3:
            return Slot.ContainmentSlot_7;
        }
        return Slot.None;
      }

      /// <summary>
      /// Treats the eight containment slots as a ring in the order 6, 7, 4, 5, 2, 3, 0, 1 and then
      /// back to 6. This method steps forward one place, and GetSlotLeft steps back one, so each
      /// undoes the other.
      /// </summary>
      private static Slot GetSlotRight(Slot slot)
      {
        switch (slot)
        {
          case Slot.ContainmentSlot_6:
            return Slot.ContainmentSlot_7;

          case Slot.ContainmentSlot_7:
            return Slot.ContainmentSlot_4;

          case Slot.ContainmentSlot_4:
            return Slot.ContainmentSlot_5;

          case Slot.ContainmentSlot_5:
            return Slot.ContainmentSlot_2;

          case Slot.ContainmentSlot_2:
            return Slot.ContainmentSlot_3;

          case Slot.ContainmentSlot_3:
            return Slot.ContainmentSlot_0;

          case Slot.ContainmentSlot_0:
            return Slot.ContainmentSlot_1;

          case Slot.ContainmentSlot_1:
            return Slot.ContainmentSlot_6;
        }
        return Slot.None;
      }

      private static Slot GetSlotLeft(Slot slot)
      {
        switch (slot)
        {
          case Slot.ContainmentSlot_6:
            return Slot.ContainmentSlot_1;

          case Slot.ContainmentSlot_7:
            return Slot.ContainmentSlot_6;

          case Slot.ContainmentSlot_4:
            return Slot.ContainmentSlot_7;

          case Slot.ContainmentSlot_5:
            return Slot.ContainmentSlot_4;

          case Slot.ContainmentSlot_2:
            return Slot.ContainmentSlot_5;

          case Slot.ContainmentSlot_3:
            return Slot.ContainmentSlot_2;

          case Slot.ContainmentSlot_0:
            return Slot.ContainmentSlot_3;

          case Slot.ContainmentSlot_1:
            return Slot.ContainmentSlot_0;
        }
        return Slot.None;
      }

      /// <summary>
      /// Lets one jig be placed into another jig's slot without the normal slot placement flags,
      /// which ParentToSlot in TryToParent relies on.
      /// </summary>
      public override bool HandToolAllowPlacementInSlot(IGameObject objectToPlaceInSlot, Slot slot, AdditionalSlotPlacementCheckResults checks)
      {
        if (objectToPlaceInSlot is BarBrawlJig)
        {
          checks.IgnoreSlotPlacementFlags = true;
          return true;
        }
        return base.HandToolAllowPlacementInSlot(objectToPlaceInSlot, slot, checks);
      }

      private bool IsSlotAvailable(Slot slot)
      {
        return !this.mBlockers.ContainsKey(slot);
      }

      /// <summary>
      /// Records the crowding caused by a new child. The child marks its slots 6, 7 and 4 as
      /// blocked by the parent. The parent marks the used slot and both its ring neighbours, so
      /// slot 5 blocks 5, 4 and 2. Any jig that the 0.7 radius query returns, which may include the
      /// child itself, gets each slot lying within 0.7 of the child blocked.
      /// </summary>
      private void OnParented(BarBrawlJig child, Slot parentContainmentSlot)
      {
        child.AddBlocker(Slot.ContainmentSlot_6, this);
        child.AddBlocker(Slot.ContainmentSlot_7, this);
        child.AddBlocker(Slot.ContainmentSlot_4, this);
        this.AddBlocker(parentContainmentSlot, child);
        this.AddBlocker(GetSlotLeft(parentContainmentSlot), child);
        this.AddBlocker(GetSlotRight(parentContainmentSlot), child);
        Vector3 position = child.Position;
        foreach (BarBrawlJig jig in Sims3.Gameplay.Queries.GetObjects<BarBrawlJig>(child.Position, 0.7f))
        {
          foreach (Slot slot in jig.GetContainmentSlots())
          {
            Vector3 vector2 = jig.GetPositionOfSlot(slot) - position;
            if (vector2.LengthSqr() <= (0.7f * 0.7f))
            {
              jig.AddBlocker(slot, child);
            }
          }
        }
      }

      /// <summary>
      /// Called when a Sim wants to leave from a routing slot. The Sim waits until every jig
      /// parented in front of that slot is destroyed, and in the meantime tells the Sims using
      /// those jigs to finish. Returns at once if nothing blocks the slot.
      /// </summary>
      public void TryToExit(Slot routingSlot)
      {
        List<BarBrawlJig> list;
        Slot containmentSlotFromRoutingSlot = GetContainmentSlotFromRoutingSlot(routingSlot);
        if (this.mBlockers.TryGetValue(containmentSlotFromRoutingSlot, out list))
        {
          while (true)
          {
            // The loop goes over a copy because destroyed blockers are removed from the live list
            // during the pass.
            foreach (BarBrawlJig jig in new List<BarBrawlJig>(list))
            {
              if (jig.HasBeenDestroyed)
              {
                this.mBlockers[containmentSlotFromRoutingSlot].Remove(jig);
              }
              else
              {
                foreach (Sim sim in jig.ActorsUsingMe)
                {
                  sim.AddExitReason(ExitReason.Finished);
                }
              }
              if (list.Count <= 0)
              {
                this.mBlockers.Remove(containmentSlotFromRoutingSlot);
                return;
              }
            }

            // Yields between passes so the blockers' interactions can run their exits and destroy
            // their jigs.
            Simulator.Sleep(0);
          }
        }
      }

      private bool TryToParent(BarBrawlJig child)
      {
        return this.TryToParent(child, 0);
      }

      /// <summary>
      /// Depth-first search for a free slot. It first tries this jig's own containment slots that
      /// are unblocked and empty, then recurses into contained jigs. The root runs at depth 1, and
      /// a call at depth 6 fails, so five levels are searched.
      /// </summary>
      private bool TryToParent(BarBrawlJig child, int depth)
      {
        if (++depth > 5)
        {
          return false;
        }
        foreach (Slot slot in this.GetContainmentSlots())
        {
          if ((this.IsSlotAvailable(slot) && (this.GetContainedObject(slot) == null)) && child.ParentToSlot(this, slot))
          {
            this.OnParented(child, slot);
            return true;
          }
        }
        foreach (BarBrawlJig jig in this.GetContainedObjectList<BarBrawlJig>(this.GetContainmentSlots()))
        {
          if (jig.TryToParent(child, depth))
          {
            return true;
          }
        }
        return false;
      }

      protected override void AddDebugInteractions(List<InteractionDefinition> debugInteractions)
      {
        debugInteractions.Add(CallPolice.Singleton);
        base.AddDebugInteractions(debugInteractions);
      }

      /// <summary>
      /// Every jig, root or child, offers JoinBrawl, so bystanders can join through any jig in the
      /// tree.
      /// </summary>
      public override void OnStartup()
      {
        this.AddInteraction(JoinBrawl.Singleton);
      }

      /// <summary>
      /// The jig itself is excluded from the route so that Sims can reach its slots.
      /// </summary>
      private Route CreateRoute(Sim actor)
      {
        Route route = actor.CreateRoute();
        route.AddObjectToIgnoreForRoute(this.ObjectId);
        return route;
      }

      public bool RouteToSlotA(Sim actor)
      {
        Route route = this.CreateRoute(actor);
        route.PlanToSlot(this, Slot.RoutingSlot_2);
        return actor.DoRoute(route);
      }

      public bool RouteToSlotB(Sim actor)
      {
        Route route = this.CreateRoute(actor);
        route.PlanToSlot(this, Slot.RoutingSlot_3);
        return actor.DoRoute(route);
      }

      /// <summary>
      /// Plans a route to whichever of the four routing slots works and reports the chosen slot
      /// from the plan result. The slot is set even if the route then fails.
      /// </summary>
      public bool RouteToFreeSlot(Sim actor, out Slot routingSlot)
      {
        Route route = this.CreateRoute(actor);
        route.PlanToSlot(this, kRoutingSlots);
        routingSlot = (Slot)route.PlanResult.mDestSlotNameHash;
        return actor.DoRoute(route);
      }

      /// <summary>
      /// Any running effect is stopped first so that repeated calls keep only one effect.
      /// </summary>
      public void StartVisualEffects()
      {
        this.StopVisualEffects();
        this.mVisualEffect = VisualEffect.Create("ep3BarBrawl");
        this.mVisualEffect.ParentTo(this, Slot.VFX_Finger_L);
        this.mVisualEffect.Start();
      }

      public void StopVisualEffects()
      {
        this.StopVisualEffects(false);
      }

      private void StopVisualEffects(bool fromDispose)
      {
        if (this.mVisualEffect != null)
        {
          this.mVisualEffect.Stop(fromDispose ? VisualEffect.TransitionType.HardTransition : VisualEffect.TransitionType.SoftTransition);
          this.mVisualEffect.Dispose();
          this.mVisualEffect = null;
        }
      }

      /// <summary>
      /// Restarts the broadcaster, whose callback queues reactions from nearby Sims.
      /// </summary>
      public void StartReactionBroadcaster()
      {
        this.StopReactionBroadcaster();
        this.mReactionBroadcaster = new ReactionBroadcaster(this, kReactionBroadcasterParams, new ReactionBroadcaster.BroadcastCallback(this.OnReact));
      }

      public void StopReactionBroadcaster()
      {
        if (this.mReactionBroadcaster != null)
        {
          this.mReactionBroadcaster.Dispose();
          this.mReactionBroadcaster = null;
        }
      }

      /// <summary>
      /// Queues a reaction only for Sims that are not already joining, not involved and not already
      /// reacting. ReactToBrawl's own test then rules out Sims who have already reacted once.
      /// </summary>
      private void OnReact(Sim actor, ReactionBroadcaster broadcaster)
      {
        if (!actor.InteractionQueue.HasInteractionOfType(JoinBrawl.Singleton) && !this.mSituation.IsInvolved(actor) && !actor.InteractionQueue.HasInteractionOfType(ReactToBrawl.Singleton))
        {
          InteractionInstance interactionInstance = ReactToBrawl.Singleton.CreateInstance(this, actor, new InteractionPriority(InteractionPriorityLevel.High), false, true);
          actor.InteractionQueue.Add(interactionInstance);
        }
      }
    }

    /// <summary>
    /// The cop's way in. He changes into his career outfit, drives to the jig's lot within the
    /// tunable time and gets out of the car, then joins the fight as a continuation. If the drive
    /// fails, he does not join.
    /// </summary>
    private sealed class AttemptToSedateBrawl : Interaction<Sim, BarBrawlJig>
    {
      [DoesntRequireTuning]
      private sealed class Definition : InteractionDefinition<Sim, BarBrawlJig, AttemptToSedateBrawl>
      {
        protected override string GetInteractionName(Sim actor, BarBrawlJig target, InteractionObjectPair iop)
        {
          return string.Empty;
        }

        protected override bool Test(Sim a, BarBrawlJig target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
          return true;
        }
      }

      // Methods
      protected override bool Run()
      {
        Actor.SwitchToOutfitWithoutSpin(OutfitCategories.Career);
        if (CarNpcManager.Singleton.DriveToLotInServiceCarWithinTime(Target.Situation.CopCar, Actor, Target.LotCurrent, kPoliceInterventionTime, true))
        {
          Target.Situation.CopCar.GetOut(Actor);
          Actor.InteractionQueue.PushAsContinuation(JoinBrawl.Singleton, Target, true);
          return true;
        }
        return false;
      }

      public static readonly InteractionDefinition Singleton = new Definition();
    }

    /// <summary>
    /// Lets a bystander or the cop enter a brawl already under way. Each joiner gets a child jig
    /// and a solo fight loop, and the result is applied from whatever end state is current when the
    /// loop stops.
    /// </summary>
    private sealed class JoinBrawl : Interaction<Sim, BarBrawlJig>
    {
      // Fields
      private BarBrawlJig mJig;
      /// <summary>
      /// Remembers which routing slot was reached, because TryToExit needs it to find the blocking
      /// jigs.
      /// </summary>
      private Slot mRoutingSlot;

      // Methods
      public override void Cleanup()
      {
        if (this.mJig != null)
        {
          this.mJig.Destroy();
          this.mJig = null;
        }
        base.Cleanup();
      }

      public override ThumbnailKey GetIconKey()
      {
        return BarBrawlSituation.kThumbnail;
      }

      protected override bool Run()
      {
        this.mJig = BarBrawlSituation.BarBrawlJig.Create(base.Target);
        if (this.mJig == null)
        {
          return false;
        }
        base.RequestWalkStyle(Sim.WalkStyle.Run);
        // The interaction's test is run again after routing, since the brawl may have stopped
        // being joinable or hit the autonomous limit during the run.
        if ((!this.mJig.RouteToFreeSlot(base.Actor, out this.mRoutingSlot) || !base.Test()))
        {
          return false;
        }
        // Adding the Sim while the loop state is active pushes the brawl's end time back.
        this.mJig.Situation.AddPerson(base.Actor);
        // The player can no longer cancel once the Sim is counted as a participant.
        base.CancellableByPlayer = false;
        base.StandardEntry();
        base.BeginCommodityUpdates();
        base.Actor.BuffManager.AddElement(BuffNames.FightThePower, Origin.FromBarBrawl);
        base.EnterStateMachine("barBrawl", "Enter", "x");
        base.AnimateSim("Start - Solo");
        this.mJig.StartVisualEffects();
        this.mJig.Situation.UpdateSound(1);
        base.AnimateSim("Brawl - Solo - Loop");
        // Runs until the Finished exit reason arrives, either from the end alarm or from another
        // Sim's TryToExit.
        bool success = base.DoLoop(ExitReason.Finished);
        this.mJig.CreateDebris();
        this.mJig.StopVisualEffects();
        // The Sim stays here until every jig parented in front of its slot has gone.
        this.mJig.TryToExit(this.mRoutingSlot);
        // Returns false if the situation is not in an end state, and that result plays out as a
        // loss below.
        bool flag2 = this.mJig.Situation.RunExitBehavior(base.Actor);
        this.mJig.Situation.UpdateSound(-1);
        // The jig is cleared here so that Cleanup does not destroy it a second time.
        this.mJig.Destroy();
        this.mJig = null;
        base.DetachFromTarget();
        if (flag2)
        {
          base.AnimateSim("Exit - Solo - Win");
          base.Actor.PlayReaction(RandomUtil.GetRandomObjectFromList<ReactionTypes>(BarBrawlSituation.kVictoryReactions), ReactionSpeed.ImmediateWithoutOverlay);
        }
        else
        {
          // With the default 0.25 chance, about one loser in four gets a random hurt buff and a
          // timed hurt loop.
          if (RandomUtil.RandomChance01(BarBrawlSituation.kHurtChance))
          {
            base.Actor.BuffManager.AddElement(RandomUtil.GetRandomObjectFromList<BuffNames>(BarBrawlSituation.kHurtBuffs), Origin.FromBarBrawl);
            float num = RandomUtil.RandomFloatGaussianDistribution(BarBrawlSituation.kHurtDurationMinimum, BarBrawlSituation.kHurtDurationMaximum);
            base.AnimateSim("Hurt - Solo - Loop");
            base.DoTimedLoop(num, ExitReason.None);
          }
          base.AnimateSim("Exit - Solo - Lose");
        }
        base.EndCommodityUpdates(success);
        base.StandardExit();
        // Reports how the fight loop ended, whether the Sim won or lost.
        return success;
      }

      public static readonly InteractionDefinition Singleton = new Definition();

      // Nested Types
      private sealed class Definition : InteractionDefinition<Sim, BarBrawlJig, JoinBrawl>
      {
        // Methods
        protected override bool Test(Sim a, BarBrawlJig target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
          if (!target.Situation.IsJoinable)
          {
            return false;
          }
          // The cop is exempt from the involved check, so he can still join after being summoned.
          if (target.Situation.IsInvolved(a) && (a != target.Situation.Cop))
          {
            return false;
          }
          if (isAutonomous)
          {
            int num = BarBrawlSituation.kAutonomousLimitMinSpec;
            switch (DeviceConfig.GetProcessorLevel())
            {
              case DeviceConfig.ProcessorLevel.Ultra:
              case DeviceConfig.ProcessorLevel.Max:
                num = BarBrawlSituation.kAutonomousLimitMaxSpec;
                break;

              case DeviceConfig.ProcessorLevel.Med:
                num = BarBrawlSituation.kAutonomousLimitMedSpec;
                break;
            }
            if (target.Situation.Count >= num)
            {
              return false;
            }
          }
          return true;
        }
      }
    }

    /// <summary>
    /// Bystander reaction. The Sim runs to a spot 3 to 7 units from the jig, faces it and plays a
    /// random reaction, and may then summon the police.
    /// </summary>
    private sealed class ReactToBrawl : Interaction<Sim, BarBrawlJig>
    {
      private sealed class Definition : InteractionDefinition<Sim, BarBrawlJig, ReactToBrawl>
      {
        // Methods
        protected override bool Test(Sim a, BarBrawlJig target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
          return !target.Situation.HasReacted(a);
        }
      }

      // Methods
      protected override bool Run()
      {
        base.RequestWalkStyle(Sim.WalkStyle.Run);
        if (!base.Actor.RouteToPointRadialRange(base.Target.Position, BarBrawlSituation.kReactionRouteDistanceMinimum, BarBrawlSituation.kReactionRouteDistanceMaximum))
        {
          return false;
        }
        base.Actor.RouteTurnToFace(base.Target.Position);
        base.Actor.PlayReaction(RandomUtil.GetRandomObjectFromList<ReactionTypes>(BarBrawlSituation.kReactionReactions), ReactionSpeed.NowOrLater);
        // A Sim is marked as having reacted only after a successful route, so a Sim whose route
        // failed can be asked again.
        base.Target.Situation.OnReacted(base.Actor);
        // Each reaction checks the participant count, but CallPoliceAndJoinBrawl summons a cop
        // only once.
        if (base.Target.Situation.Count >= BarBrawlSituation.kPoliceInterventionRequiredAmount)
        {
          base.Target.Situation.CallPoliceAndJoinBrawl(base.Target);
        }
        return true;
      }

      public static readonly InteractionDefinition Singleton = new Definition();
    }

    /// <summary>
    /// Paired interaction for the two Sims who start the brawl. Both run the fight loop, while only
    /// the master animates the pair, sets the outcomes for both and moves the situation to the
    /// police lecture.
    /// </summary>
    private sealed class StartBrawl : Interaction<Sim, BarBrawlJig>
    {
      // Fields
      private BarBrawlSituation mSituation;
      public static readonly InteractionDefinition SingletonA = new Definition(true);
      public static readonly InteractionDefinition SingletonB = new Definition(false);

      // Nested Types
      public class Definition : InteractionDefinition<Sim, BarBrawlJig, StartBrawl>, Sims3.Gameplay.Interactions.IOverrideStartInteractionBehavior
      {
        private bool mIsMaster;
        protected override bool Test(Sim a, BarBrawlJig target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
          return true;
        }

        // Methods
        private Definition()
        {
        }

        public Definition(bool isMaster)
        {
          this.mIsMaster = isMaster;
        }

        public void StartInteraction(Sim actor, IGameObject target)
        {
        }

        // Properties
        public bool IsMaster
        {
          get
          {
            return this.mIsMaster;
          }
        }
      }
      /// <summary>
      /// Read from the definition, so SingletonA instances are masters and SingletonB instances are
      /// not.
      /// </summary>
      private bool IsMaster
      {
        get
        {
          return ((Definition)this.InteractionDefinition).IsMaster;
        }
      }
      public BarBrawlSituation Situation
      {
        set
        {
          this.mSituation = value;
        }
      }

      /// <summary>
      /// The master owns the root jig and destroys it when its interaction ends.
      /// </summary>
      public override void Cleanup()
      {
        if (this.IsMaster)
        {
          base.DestroyObject(base.Target);
        }
        base.Cleanup();
      }

      private bool RouteToJig()
      {
        if (this.IsMaster)
        {
          return base.Target.RouteToSlotA(base.Actor);
        }
        return base.Target.RouteToSlotB(base.Actor);
      }

      protected override bool Run()
      {
        base.CancellableByPlayer = false;
        // The route goes to the fixed slot of the Sim's role, and StartSync then pairs the two
        // interactions. If either step fails, the run stops.
        if (!this.RouteToJig() || !this.StartSync(this.IsMaster))
        {
          return false;
        }
        // Both Sims call this, and setting the flag twice has no further effect.
        base.Target.Situation.OnStart();
        base.StandardEntry();
        base.BeginCommodityUpdates();
        base.Actor.BuffManager.AddElement(BuffNames.FightThePower, Origin.FromBarBrawl);
        if (this.IsMaster)
        {
          base.EnterStateMachine("barBrawl", "Enter", "x");
          // A one-shot handler for animation event 101 starts the jig's visual effects during the
          // paired start animation.
          base.AddOneShotScriptEventHandler(101, new SacsEventHandler(this.OnStartVisualEffects));
          base.SetActor("y", base.LinkedInteractionInstance.InstanceActor);
          base.AnimateSim("Start - Paired");
          base.Target.Situation.UpdateSound(1);
          base.Target.StartReactionBroadcaster();
          base.AnimateSim("Brawl - Paired - Loop");
        }
        // Both Sims wait here until the Finished exit reason arrives.
        bool success = base.DoLoop(ExitReason.Finished);
        if (this.IsMaster)
        {
          // Joining stops as soon as the master's loop ends. Debris and the broadcaster are
          // handled once, by the master.
          base.Target.Situation.OnStop();
          base.Target.CreateDebris();
          base.Target.StopReactionBroadcaster();
        }
        if (base.Actor.Conversation != null)
        {
          base.Actor.SocialComponent.LeaveConversation();
        }
        // Each Sim leaves through its own slot and waits for joiners blocking that slot.
        this.TryToExit();
        if (this.IsMaster)
        {
          // The master's result decides the partner's, which is forced to the opposite. If the
          // master is marked a winner, the partner loses even if the table says otherwise. The
          // winner is then cast as "x" for the exit animation.
          bool flag2 = base.Target.Situation.RunExitBehavior(base.Actor);
          base.Target.Situation.RunExitBehavior(base.LinkedInteractionInstance.InstanceActor, new bool?(!flag2));
          base.SetActor("x", flag2 ? base.Actor : base.LinkedInteractionInstance.InstanceActor);
          base.SetActor("y", flag2 ? base.LinkedInteractionInstance.InstanceActor : base.Actor);
          base.Target.Situation.UpdateSound(-1);
          base.AnimateSim("Exit - Paired");
          base.Target.StopVisualEffects();
        }
        base.FinishLinkedInteraction(this.IsMaster);
        base.EndCommodityUpdates(success);
        base.StandardExit();
        // Runs after both Sims have finished, and only then does the master hand the situation to
        // the police lecture.
        base.WaitForSyncComplete();
        if (this.IsMaster)
        {
          // Set after the pair is done. If a cop arrived, this starts his lecture of the
          // initiator. Otherwise the situation exits.
          base.Target.Situation.SetState(new BarBrawlStatePoliceLecture(base.Target.Situation));
        }
        return success;
      }

      private void OnStartVisualEffects(StateMachineClient smc, IEvent evt)
      {
        base.Target.StartVisualEffects();
      }

      private void TryToExit()
      {
        if (this.IsMaster)
        {
          base.Target.TryToExit(Slot.RoutingSlot_2);
        }
        else
        {
          base.Target.TryToExit(Slot.RoutingSlot_3);
        }
      }
    }

    /// <summary>
    /// Debug action offered on jigs that summons the police at once, whatever the number of
    /// participants.
    /// </summary>
    private sealed class CallPolice : ImmediateInteraction<Sim, BarBrawlJig>
    {
      [DoesntRequireTuning]
      private sealed class Definition : ActorlessInteractionDefinition<Sim, BarBrawlJig, CallPolice>
      {
        // Methods
        protected override string GetInteractionName(Sim a, BarBrawlJig target, InteractionObjectPair interaction)
        {
          return "Debug: Call Police";
        }

        protected override bool Test(Sim actor, BarBrawlJig target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
        {
          return true;
        }
      }

      // Methods
      protected override bool Run()
      {
        base.Target.Situation.CallPoliceAndJoinBrawl(base.Target);
        return true;
      }

      public static readonly InteractionDefinition Singleton = new Definition();
    }

    /// <summary>
    /// Implemented by the two outcome states. RunExitBehavior on the situation uses it to tell an
    /// end state from the loop or lecture state.
    /// </summary>
    private interface IBarBrawlEndState
    {
      bool RunExitBehavior(Sim sim, bool? forceOutcome);
    }
  }

}
