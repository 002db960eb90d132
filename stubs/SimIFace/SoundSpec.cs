// Stand-in for the engine's SoundSpec and SoundArray: a list of named sounds bound to objects that play as one group.
using System;
using System.Collections.Generic;

namespace Sims3.SimIFace
{
    public struct SoundSpec
    {
        public ulong ObjectId;
        public string Name;
    }

    public class SoundArray : IDisposable
    {
        private readonly string mName;
        private SoundSpec[] mSounds;
        private readonly List<uint> mHandles = new List<uint>();

        public SoundArray(string name, SoundSpec[] sounds)
        {
            mName = name;
            mSounds = sounds ?? new SoundSpec[0];
        }

        public string Name
        {
            get { return mName; }
        }

        public bool IsPlaying
        {
            get { return mHandles.Count > 0; }
        }

        public bool Start()
        {
            Stop();
            foreach (SoundSpec sound in mSounds)
            {
                mHandles.Add(Audio.StartObjectSound(new ObjectGuid(sound.ObjectId), sound.Name, false));
            }
            return mHandles.Count > 0;
        }

        // New sounds take the place of the old; if the array was playing, the new ones play.
        public void Update(SoundSpec[] sounds)
        {
            bool playing = IsPlaying;
            Stop();
            mSounds = sounds ?? new SoundSpec[0];
            if (playing)
            {
                Start();
            }
        }

        public void Stop()
        {
            foreach (uint handle in mHandles)
            {
                Audio.StopSound(handle);
            }
            mHandles.Clear();
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
