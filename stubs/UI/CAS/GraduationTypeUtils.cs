// Stand-in for the engine UI's helper on graduation kinds: which of them count as graduated.
using System;
using System.Collections.Generic;

namespace Sims3.UI.CAS
{
    public static class GraduationTypeUtils
    {
        public static bool IsTypeGraduated(GraduationType type)
        {
            return type == GraduationType.Graduated || type == GraduationType.Valedictorian || type == GraduationType.Graduate || type == GraduationType.College;
        }
    }
}
