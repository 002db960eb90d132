// Stand-in for the engine's fast save streams: binary readers and writers over the save data of one object.
using System.IO;
using System.Text;

namespace Sims3.SimIFace
{
    public class FastStreamReader : BinaryReader
    {
        public FastStreamReader(Stream stream)
            : base(stream, Encoding.UTF8, true)
        {
        }

        public int Position
        {
            get { return (int)BaseStream.Position; }
            set { BaseStream.Position = value; }
        }
    }

    public class FastStreamWriter : BinaryWriter
    {
        public FastStreamWriter(Stream stream)
            : base(stream, Encoding.UTF8, true)
        {
        }

        public int Position
        {
            get { return (int)BaseStream.Position; }
            set { BaseStream.Position = value; }
        }
    }
}
