// Stand-in for the engine's Sound: one named sound an object holds, started and stopped through Audio.
using System;

namespace Sims3.SimIFace
{
    public class Sound : IDisposable
    {
        public delegate void SoundFinished(uint soundHandle, ulong objectId, uint stopReason);

        private readonly string mName;
        private uint mHandle;

        public Sound(string name)
        {
            mName = name;
        }

        public string Name
        {
            get { return mName; }
        }

        public void Start(Vector3 position)
        {
            Stop();
            mHandle = Audio.StartSound(mName, position);
        }

        public void StartLoop()
        {
            Stop();
            mHandle = Audio.StartObjectSound(ObjectGuid.InvalidObjectGuid, mName, true);
        }

        public bool IsPlaying()
        {
            if (mHandle == 0u)
            {
                return false;
            }
            foreach (Audio.PlayingSound sound in Audio.Playing)
            {
                if (sound.Handle == mHandle)
                {
                    return true;
                }
            }
            return false;
        }

        public void Stop()
        {
            if (mHandle != 0u)
            {
                Audio.StopSound(mHandle);
                mHandle = 0u;
            }
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
