// Stand-in for the engine UI's callback delegates: a function with no argument, or with one argument.
namespace Sims3.UI
{
    public delegate void Function();

    public delegate void FunctionWithParam(object param);
}
