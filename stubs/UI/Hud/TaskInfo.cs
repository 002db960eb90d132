// Stand-in for the engine UI's task tracker line: a task of an active career and whether it is done.
namespace Sims3.UI.Hud
{
    public class TaskInfo
    {
        public readonly string TaskDescription;
        public readonly bool TaskAccomplished;

        public TaskInfo(string taskDescription, bool taskAccomplished)
        {
            TaskDescription = taskDescription;
            TaskAccomplished = taskAccomplished;
        }
    }
}
