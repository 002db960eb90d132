// Stand-in for the engine's Audio: the sound mixer's table of playing sounds (by handle), their objects, groups and properties; nothing is heard, but what was asked stays readable until it is stopped.
using System.Collections.Generic;

namespace Sims3.SimIFace
{
    public delegate void AudioEventSimModifier(ulong objectId, ref string name, out float age, out float voicePitchModifier, out uint flags);

    public delegate void AudioEventSkillModifier(ulong objectId, ref string name, out int skillLevel);

    public delegate void AudioEventQualityModifier(ulong objectId, ref string name, out int quality);

    public delegate bool AudioEventMaterialModifier(ulong objectId, ref string name);

    public static class Audio
    {
        public sealed class PlayingSound
        {
            public uint Handle;
            public string Name;
            public ObjectGuid Object;
            public Vector3 Position;
            public bool Looping;
            public bool Muted;
            public Sound.SoundFinished FinishedCallback;
            public Dictionary<uint, float> Properties = new Dictionary<uint, float>();
        }

        private static readonly Dictionary<uint, PlayingSound> sSounds = new Dictionary<uint, PlayingSound>();
        private static readonly Dictionary<uint, bool> sPausedGroups = new Dictionary<uint, bool>();
        private static uint sNextHandle = 1u;
        private static bool sWorldInitialized;
        private static AudioEventSimModifier sSimModifier;
        private static AudioEventSkillModifier sSkillModifier;
        private static AudioEventQualityModifier sQualityModifier;
        private static AudioEventMaterialModifier sMaterialModifier;

        public static ICollection<PlayingSound> Playing
        {
            get { return sSounds.Values; }
        }

        public static uint StartSound(string name)
        {
            return Add(name, ObjectGuid.InvalidObjectGuid, Vector3.Invalid, false, null);
        }

        public static uint StartSound(string name, Vector3 position)
        {
            return Add(name, ObjectGuid.InvalidObjectGuid, position, false, null);
        }

        public static uint StartSound(string name, Sound.SoundFinished finished)
        {
            return Add(name, ObjectGuid.InvalidObjectGuid, Vector3.Invalid, false, finished);
        }

        public static uint StartObjectSound(ObjectGuid obj, string name, bool loop)
        {
            return Add(name, obj, Vector3.Invalid, loop, null);
        }

        public static void StopSound(uint handle)
        {
            sSounds.Remove(handle);
        }

        public static void StopObjectSound(ObjectGuid obj, uint handle)
        {
            PlayingSound sound;
            if (sSounds.TryGetValue(handle, out sound) && sound.Object == obj)
            {
                sSounds.Remove(handle);
            }
        }

        public static void StopAllObjectSound(ObjectGuid obj)
        {
            foreach (PlayingSound sound in new List<PlayingSound>(sSounds.Values))
            {
                if (sound.Object == obj)
                {
                    sSounds.Remove(sound.Handle);
                }
            }
        }

        public static void MuteAllSounds(ObjectGuid obj, bool mute)
        {
            foreach (PlayingSound sound in sSounds.Values)
            {
                if (sound.Object == obj)
                {
                    sound.Muted = mute;
                }
            }
        }

        public static void SetSoundProperty(uint handle, uint property, float value)
        {
            PlayingSound sound;
            if (sSounds.TryGetValue(handle, out sound))
            {
                sound.Properties[property] = value;
            }
        }

        public static void PauseGroup(uint group, bool pause)
        {
            sPausedGroups[group] = pause;
        }

        public static bool IsGroupPaused(uint group)
        {
            bool paused;
            return sPausedGroups.TryGetValue(group, out paused) && paused;
        }

        // Sounds are not sorted into groups by the stand-in, so stopping a group ends its pause state only.
        public static void StopGroup(uint group, bool immediate)
        {
            sPausedGroups.Remove(group);
        }

        public static void SetEventModifiers(AudioEventSimModifier sim, AudioEventSkillModifier skill, AudioEventQualityModifier quality, AudioEventMaterialModifier material)
        {
            sSimModifier = sim;
            sSkillModifier = skill;
            sQualityModifier = quality;
            sMaterialModifier = material;
        }

        public static void InitWorld()
        {
            sWorldInitialized = true;
        }

        public static void ShutdownWorld()
        {
            sWorldInitialized = false;
            foreach (PlayingSound sound in new List<PlayingSound>(sSounds.Values))
            {
                if (sound.Object.IsValid)
                {
                    sSounds.Remove(sound.Handle);
                }
            }
        }

        // An object's sound event name is run through the modifiers the gameplay registered, as the mixer would.
        private static uint Add(string name, ObjectGuid obj, Vector3 position, bool loop, Sound.SoundFinished finished)
        {
            if (obj.IsValid && sMaterialModifier != null)
            {
                sMaterialModifier(obj.Value, ref name);
            }
            PlayingSound sound = new PlayingSound();
            sound.Handle = sNextHandle++;
            sound.Name = name;
            sound.Object = obj;
            sound.Position = position;
            sound.Looping = loop;
            sound.FinishedCallback = finished;
            sSounds[sound.Handle] = sound;
            return sound.Handle;
        }
    }
}
