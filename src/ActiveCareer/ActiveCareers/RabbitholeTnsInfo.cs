/*
 * Immutable notification data, set by the constructor: a start notification string, an update
 * notification key and a count of update notifications.
 */
namespace Sims3.Gameplay.ActiveCareer.ActiveCareers
{
    public class RabbitholeTnsInfo
    {
        public readonly string StartTns;

        public readonly string UpdateTnsKey;

        public readonly int NumUpdateTns;

        public RabbitholeTnsInfo(string startTns, string updateTnsKey, int numUpdateTns)
        {
            StartTns = startTns;
            UpdateTnsKey = updateTnsKey;
            NumUpdateTns = numUpdateTns;
        }
    }
}
