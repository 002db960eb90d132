// Stand-in for the engine's texture compositor: the ordered texture steps of a complate destination, exported as data.
using System.Collections.Generic;
using System.Text;

namespace Sims3.Metadata
{
    public class TextureCompositor
    {
        private readonly string mName;
        private readonly uint mPartType;
        private readonly List<Complate.TextureStep> mSteps = new List<Complate.TextureStep>();

        public TextureCompositor(string name, uint partType)
        {
            mName = name;
            mPartType = partType;
        }

        public string Name
        {
            get { return mName; }
        }

        public uint PartType
        {
            get { return mPartType; }
        }

        internal void AddSteps(IEnumerable<Complate.TextureStep> steps)
        {
            mSteps.AddRange(steps);
        }

        public byte[] ExportData(object target, object source, object options)
        {
            StringBuilder data = new StringBuilder();
            foreach (Complate.TextureStep step in mSteps)
            {
                foreach (KeyValuePair<string, string> pair in step.All)
                {
                    data.Append(pair.Key).Append('=').Append(pair.Value).Append(';');
                }
                data.Append('\n');
            }
            return Encoding.UTF8.GetBytes(data.ToString());
        }
    }
}
