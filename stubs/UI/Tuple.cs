// Stand-in for the engine UI's tuple: up to four values handed to a callback as one argument.
namespace Sims3.UI
{
    public class Tuple
    {
        public object Param1;
        public object Param2;
        public object Param3;
        public object Param4;

        public Tuple(object param1)
        {
            Param1 = param1;
        }

        public Tuple(object param1, object param2) : this(param1)
        {
            Param2 = param2;
        }

        public Tuple(object param1, object param2, object param3) : this(param1, param2)
        {
            Param3 = param3;
        }

        public Tuple(object param1, object param2, object param3, object param4) : this(param1, param2, param3)
        {
            Param4 = param4;
        }
    }
}
