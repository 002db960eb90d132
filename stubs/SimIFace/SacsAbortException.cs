// Stand-in for the engine's SacsAbortException: thrown out of an animation request that was aborted.
using System;

namespace Sims3.SimIFace
{
    public class SacsAbortException : Exception
    {
        public SacsAbortException()
            : base("The animation request was aborted.")
        {
        }
    }
}
