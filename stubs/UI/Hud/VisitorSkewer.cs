// Stand-in for the engine UI's visitor skewer: the portraits of the sims visiting the active lot.
using System.Collections.Generic;

namespace Sims3.UI.Hud
{
    public class VisitorSkewer
    {
        private static readonly VisitorSkewer sInstance = new VisitorSkewer();
        private readonly List<IVisitor> mVisitors = new List<IVisitor>();

        public static VisitorSkewer Instance
        {
            get { return sInstance; }
        }

        public IList<IVisitor> Visitors
        {
            get { return mVisitors; }
        }

        public void SetVisitors(IEnumerable<IVisitor> visitors)
        {
            mVisitors.Clear();
            mVisitors.AddRange(visitors);
        }

        public void ClearAllVisitors()
        {
            mVisitors.Clear();
        }
    }
}
