// Stand-in for the engine UI's CAS-side contracts that gameplay objects fulfil (afterschool activities, life events, genetic colours).
using System;
using System.Collections.Generic;

namespace Sims3.UI.CAS
{
    public interface IAfterschoolActivity
    {
        uint DayForActivityAsInt { get; }
        string ActivityTypeAsString { get; }
        string GetActivityDaysAsString(ISimDescription simDesc);
        string GetWorkHoursText(ISimDescription simDesc);
        List<string> GetActivityNamesByDay(ISimDescription simDesc);
    }

    public interface ILifeEventManager
    {
    }

    public interface IGeneticColor
    {
    }
}
