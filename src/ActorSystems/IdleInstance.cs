/*
 * Tracks one playing idle as a sequence of animation names: a start animation, a randomly chosen
 * loop animation repeated a set number of times, and a stop animation. The first constructor
 * splits a comma-separated name through ParseAnimNames and keeps the loop count only when loop
 * animations exist; the second only stores a custom jazz graph name. Callers then call
 * GetNextAnimationName repeatedly, and its result depends on mbStartAnimationReturned and
 * mLoopCount, which each call changes.
 */
using Sims3.Gameplay;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.ActorSystems
{
    /// <summary>
    /// This class is used to track the state of a specific playing instance
    /// of an idle. 
    /// </summary>
    [Persistable]
    public class IdleInstance
    {
        private string mStartAnimName;
        private string[] mLoopAnimNames;
        private string mStopAnimName;
        private string mCustomJazzGraph;
      
     
        private ProductVersion mProductVersion;
        public ProductVersion ProductVersion
        {
            get { return mProductVersion; }
        }
        /// <summary>
        /// Counts loop animations still to return; it is set to -1 once the stop name has been
        /// handed out.
        /// </summary>
        private int mLoopCount;
        private bool mbStartAnimationReturned;

        private IdleInstance()
        {
        }

        public IdleInstance(
            string animationName,
            ProductVersion productVersion,
            int nLoopCount)
        {
            ParseAnimNames(animationName, out mStartAnimName, out mLoopAnimNames, out mStopAnimName);

            mProductVersion = productVersion;
            // Without loop animations the count is forced to 0, so the sequence goes straight from
            // start to stop whatever nLoopCount was.
            if (HasValidLoopAnims())
            {
                mLoopCount = nLoopCount;
            }
            else
            {
                mLoopCount = 0;
            }
        }

        public IdleInstance(
            string customJazzGraph,
            ProductVersion productVersion)
        {
            mCustomJazzGraph = customJazzGraph;
            mProductVersion = productVersion;
        }

        public static void ParseAnimNames(string animationName, out string startAnimName, out string[] loopAnimNames, out string stopAnimName)
        {
            startAnimName = null;
            loopAnimNames = null;
            stopAnimName = null;

            string[] animNames;
            if (ParserFunctions.ParseCommaSeparatedString(animationName, out animNames))
            {
                // The format for the animationName is start,loop,end or start
                // Wheres loop can have multiple animations seperated by commas. 
                int numAnimNames = animNames.Length;
                // Names are split by position: for "a,b,c,d" the start is a, the stop is d and the
                // loops are b and c; for "a,b" there is a start and a stop but no loops.
                if (numAnimNames > 0)
                {
                    startAnimName = animNames[0];
                }

                if (numAnimNames > 1)
                {
                    stopAnimName = animNames[numAnimNames - 1];
                }

                if (numAnimNames > 2)
                {
                    // At minimum, the loop animation name consists of 1 animation.
                    int numLoopAnimNames = numAnimNames - 2;
                    loopAnimNames = new string[numLoopAnimNames];
                    for (int i = 0; i < numLoopAnimNames; i++)
                    {
                        loopAnimNames[i] = animNames[i + 1];
                    }
                }
            }
            else
            {
                // Treat the animation as just the start animation (standard-idles only need start animation specified)
                // Anything that specifies multiple animations is assumed to still be valid, and not just start.
                startAnimName = animationName;
            }
        }

        /// <summary>
        /// Each call moves one step along the sequence. For "start,x,y,stop" with a loop count of 2
        /// the calls return start, two random picks from x and y, stop, and then null on every
        /// later call; with no loops the second call returns the stop name, which is null for a
        /// single-name idle.
        /// </summary>
        public string GetNextAnimationName()
        {
            if (!mbStartAnimationReturned)
            {
                mbStartAnimationReturned = true;
                return mStartAnimName;
            }
            else if (mLoopCount > 0 && HasValidLoopAnims())
            {
                mLoopCount--;
                return GetRandomLoopAnimName();
            }
            else if (mLoopCount > -1)
            {
                mLoopCount = -1; //Guard against repeated parsing
                return mStopAnimName;
            }

            return null;
        }

        private string GetRandomLoopAnimName()
        {
            if (HasValidLoopAnims())
            {
                return RandomUtil.GetRandomStringFromList(mLoopAnimNames);
            }

            return null;
        }

        private bool HasValidLoopAnims()
        {
            return (mLoopAnimNames != null && mLoopAnimNames.Length > 0);
        }

        public string GetCustomJazzGraphName()
        {
            return mCustomJazzGraph;
        }


        public static int GetLoopCount( int[] loopCounts )
        {

            // Null input gives 1 loop; one value is used as is; two values are passed to
            // RandomUtil.GetInt as a range; longer arrays supply one of their own entries, chosen
            // by a random index.
            int loopCount = 1;
            if (loopCounts != null)
            {
                if (loopCounts.Length == 1)
                {
                    loopCount = loopCounts[0];
                }
                else if (loopCounts.Length == 2)
                {
                    loopCount = RandomUtil.GetInt(loopCounts[0], loopCounts[1]);
                }
                else
                {
                    loopCount = loopCounts[RandomUtil.GetInt(loopCounts.Length - 1)];
                }
            }
            return loopCount;
        }
    
    }
}
