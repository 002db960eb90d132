// Stand-in for the engine's ObjectSound: a named sound attached to one object, started, looped and stopped through Audio.
using System;

namespace Sims3.SimIFace
{
    public class ObjectSound : IDisposable
    {
        private ObjectGuid mObject;
        private string mName;
        private uint mHandle;

        public ObjectSound(ObjectGuid obj, string name)
        {
            mObject = obj;
            mName = name;
        }

        public void Start()
        {
            Start(false);
        }

        public void Start(bool loop)
        {
            Stop();
            mHandle = Audio.StartObjectSound(mObject, mName, loop);
        }

        public void StartLoop()
        {
            Start(true);
        }

        public void Stop()
        {
            if (mHandle != 0u)
            {
                Audio.StopObjectSound(mObject, mHandle);
                mHandle = 0u;
            }
        }

        public bool IsPlaying()
        {
            foreach (Audio.PlayingSound sound in Audio.Playing)
            {
                if (sound.Handle == mHandle)
                {
                    return true;
                }
            }
            return false;
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
