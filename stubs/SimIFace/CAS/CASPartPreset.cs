// Stand-in for the engine's CASPartPreset: a part together with the preset (pattern and colours) it is worn with.
namespace Sims3.SimIFace.CAS
{
    public class CASPartPreset
    {
        public CASPart mPart;
        public string mPresetString;

        public CASPartPreset()
        {
        }

        public CASPartPreset(CASPart part, string presetString)
        {
            mPart = part;
            mPresetString = presetString;
        }
    }
}
