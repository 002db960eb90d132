// Stand-in for the engine UI's step callback: one step of a UI sequence, given the sequence's argument; false stops the sequence.
namespace Sims3.UI
{
    public delegate bool BoolFuncWithParam(object param);
}
