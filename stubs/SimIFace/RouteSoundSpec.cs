// Stand-in for the engine's RouteSoundSpec: the looping and stopping sounds a routing object plays.
namespace Sims3.SimIFace
{
    public class RouteSoundSpec
    {
        public string LoopSound;
        public string StopSound;

        public RouteSoundSpec(string loopSound, string stopSound)
        {
            LoopSound = loopSound;
            StopSound = stopSound;
        }
    }
}
