/*
 * Holds a looping sound attached to a game object. StartSound creates the sound on its first call
 * and reuses it on later calls. StopSound halts it and keeps it for reuse. Dispose releases it and
 * clears the reference, so a later StartSound builds a fresh sound.
 */
using Sims3.SimIFace;
using Sims3.Gameplay.Actors;

namespace Sims3.Gameplay.Abstracts
{
    [Persistable]
    public class AmbientSoundObject
    {

        private ObjectSound mSound;
        private string mSoundName;
        private GameObject mTargetOfSound;

        private AmbientSoundObject()
        {
        }

        public AmbientSoundObject(string soundName, GameObject target)
        {
             mSoundName = soundName;
             mTargetOfSound = target;
        }

        public void StartSound()
        {
            if (mSound == null)
            {
                // The sound is bound to the target's ObjectId, so mTargetOfSound must be non-null
                // by the first StartSound call.
                mSound = new ObjectSound(mTargetOfSound.ObjectId, mSoundName);
            }

            // Checking IsPlaying first means a repeated StartSound does not restart a loop that is
            // already running.
            if (!mSound.IsPlaying())
            {
                mSound.StartLoop();
            }
        }

        public void StopSound()
        {
            if (mSound != null)
            {
                mSound.Stop();
            }
        }

        public void Dispose()
        {
            if (mSound != null)
            {
                mSound.Dispose();
                // Clearing the field makes a second Dispose a no-op, and makes the next StartSound
                // create a new sound.
                mSound = null;
            }
        }
    }
}
