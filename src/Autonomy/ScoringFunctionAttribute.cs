/*
 * Declares a data-free marker attribute that a method may carry only once.
 */
using System;

namespace Sims3.Gameplay.Autonomy
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class ScoringFunctionAttribute : Attribute
    {
        public ScoringFunctionAttribute ( ) { }
    }
}
