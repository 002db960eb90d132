/*
 * A sim runs this interaction on itself only to hand off to the singer career's song performance.
 * Run builds a PerformSong interaction aimed at the actor and pushes it into the actor's queue as
 * a continuation. The definition always passes its test and gives a fixed internal name.
 */
#region Using Directives

using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Interactions;
using Sims3.SimIFace;

#endregion

namespace Sims3.Gameplay.Services
{
  public class DoSong : Sims3.Gameplay.Interactions.Interaction<Sim, IGameObject>
  {
    public static readonly InteractionDefinition Singleton = (InteractionDefinition) new DoSong.Definition();

    protected override bool Run()
    {
      // The target is the actor itself, so the song is performed on the singer sim and not on the
      // object this interaction was queued against.
      InteractionObjectPair pair = new InteractionObjectPair((InteractionDefinition) new Sims3.Gameplay.ActiveCareer.ActiveCareers.SingerCareer.PerformSong.Definition(), (IGameObject) this.Actor);
      // The song keeps the performer priority that the rest of the show also uses.
      InteractionInstanceParameters parameters = new InteractionInstanceParameters(pair, (IActor) this.Actor, PerformerBase.InteractionPriority, false, false);
      InteractionInstance instance = Sims3.Gameplay.ActiveCareer.ActiveCareers.SingerCareer.PerformSong.Singleton.CreateInstanceFromParameters(ref parameters);
      // Run succeeds only if the queue accepts the song instance as a continuation.
      return ((Sim) this.Actor).InteractionQueue.PushAsContinuation(instance, true);
    }

    [DoesntRequireTuning]
    private class Definition : InteractionDefinition<Sim, IGameObject, DoSong>
    {
      protected override string GetInteractionName(Sim a, IGameObject target, InteractionObjectPair interaction)
      {
        return "NeverShown: DoSong";
      }

      protected override bool Test(Sim a, IGameObject target, bool isAutonomous, ref GreyedOutTooltipCallback greyedOutTooltipCallback)
      {
        return true;
      }
    }
  }
}
