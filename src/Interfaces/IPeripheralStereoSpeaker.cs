/*
 * Declares a peripheral-speaker contract linked to a master IStereo through a settable property,
 * with its own settable sound broadcaster. It reports separate mood scores for standalone use and
 * for use with a stereo, starts music by audio file name or stops it, and keeps a set of dancers
 * that can be added, removed or dismissed.
 */
using Sims3.Gameplay.Actors;
using Sims3.Gameplay.Autonomy;
using Sims3.SimIFace;

namespace Sims3.Gameplay.Interfaces
{
    [Persistable]
    public interface IPeripheralStereoSpeaker : IGameObject, IScriptObject
    {
        ReactionBroadcaster SoundBroadcaster
        {
            get;
            set;
        }

        IStereo StereoMaster
        {
            get;
            set;
        }

        int StandaloneMoodScore
        {
            get;
        }

        int MoodScoreWithStereo
        {
            get;
        }

        bool IsOn
        {
            get;
        }

        bool IsBroken
        {
            get;
        }

        void SetupEffects(string speakerVfxName);

        void StartMusic(string audioFilename);

        void StopMusic();

        bool IsSimDancingSolo(Sim sim);

        void CheckIfSpeakerShouldBlowOut(Sim actor);

        IDanceable GetIDanceable();

        void AddDancer(Sim sim);

        void RemoveDancer(Sim sim);

        void DismissDancers();
    }
}
