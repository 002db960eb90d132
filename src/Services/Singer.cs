/*
 * The singer performer service, a single instance kept in a static field with its own service and
 * performer tunings. Create builds it only when the current world supports singers and none exists
 * yet. In an unsupported world, Create destroys it instead. Each trick in a show is a
 * DoSongSituation, and the singer routes to the SimA slot of the named stage jig.
 */
#region Using Directives

using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;

#endregion

namespace Sims3.Gameplay.Services
{
  public class Singer : PerformerBase
  {
    [Sims3.SimIFace.Tunable]
    private static Service.ServiceTuning kServiceTuning = new Service.ServiceTuning();
    [Sims3.SimIFace.Tunable]
    private static PerformerBase.PerformerServiceTuning kPerformerServiceTuning = new PerformerBase.PerformerServiceTuning();
    private static Singer sSingerService;
    /// <summary>
    /// Public song-performance state: the state machine, sounds, last segment, current song and
    /// microphone object.
    /// </summary>
    public StateMachineClient mSongStateMachine;
    public SoundArray mSoundArray;
    public PerformanceTricks mLastPerformedSegment;
    internal Sims3.Gameplay.ActiveCareer.ActiveCareers.SingerSongType mCurrentSong;
    public ObjectGuid mMicrophone;
    /// <summary>
    /// Starts as an empty array and holds no per-song counts until it is replaced with a larger
    /// one.
    /// </summary>
    public int[] mNPCNumberOfTimesSongPerformed = new int[0];

    protected override Service.ServiceTuning Tuning
    {
      get
      {
        return Singer.kServiceTuning;
      }
    }

    public override PerformerBase.PerformerServiceTuning PerformerTuning
    {
      get
      {
        return Singer.kPerformerServiceTuning;
      }
    }

    public Singer()
    {
      Singer.sSingerService = this;
    }

    public static Singer Instance
    {
      get
      {
        return Singer.sSingerService;
      }
    }

    public static void Create()
    {
      if (ServiceNPCSpecifications.ValidForCurrentWorld(ServiceType.Singer))
      {
        // Unlike PizzaDelivery.Create, this leaves an existing instance unchanged and runs no
        // post-load fixup.
        if (Singer.sSingerService != null)
          return;
        new Singer();
      }
      else
        Singer.Destroy();
    }

    public static void Destroy()
    {
      // Clearing the static lets a later Create build a new instance.
      Service.Destroy((Service) Singer.sSingerService);
      Singer.sSingerService = (Singer) null;
    }

    public override ServiceType ServiceType
    {
      get
      {
        return ServiceType.Singer;
      }
    }

    public override string GetServiceTopic(Sim serviceSim)
    {
      return "Singer Service";
    }

    public override Situation GetTrickSituation(Situation parent)
    {
      // The parent is cast with as, so a parent that is not a ShowSituation reaches
      // DoSongSituation as null.
      return (Situation) new DoSongSituation(parent as PerformerSituation.ShowSituation);
    }

    public override string JigName
    {
      get
      {
        return "kitFrontStage_Sing_Jig";
      }
    }

    public override Slot TargetRoutingSlot
    {
      get
      {
        return Sims3.Gameplay.Core.SocialJigOnePerson.RoutingSlots.SimA;
      }
    }
  }
}
