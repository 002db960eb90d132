// Stand-in for the engine's ResetException: thrown out of a script task's sleep when the task is reset or destroyed.
using System;

namespace Sims3.SimIFace
{
    public class ResetException : Exception
    {
        public ResetException()
            : base("The script task was reset.")
        {
        }

        public ResetException(string message)
            : base(message)
        {
        }
    }
}
