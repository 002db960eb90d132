// Stand-in for the engine's ITask: a unit of work the simulator runs, known by its ObjectGuid.
namespace Sims3.SimIFace
{
    public interface ITask
    {
        ObjectGuid ObjectId { get; set; }

        string ClassName { get; }

        ScriptExecuteType ExecuteType { get; }

        void Simulate();

        void Stop();
    }
}
