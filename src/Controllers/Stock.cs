/*
 * Holds one tradable stock's price, trend settings, discovery and research flags, and
 * per-household holdings. Both constructors add the new instance to StocksManager.sStockList, so
 * creating a Stock puts it in the market that StocksManager ticks and trades.
 */
using System.Collections.Generic;
using Sims3.Gameplay.CAS;

namespace Sims3.Gameplay.Controllers
{
    public class Stock
    {
        #region Fields

        public string name;
        public bool paused;
        public int average;
        public bool isDiscovered;
        public bool isResearched;
        public bool ownStock;
        public float momentum;
        public float price;
        public int priceInt;
        public float high;
        public float notImportant;
        /// <summary>
        /// Sign of the pull toward average: TickStocks sets it to +1 when price is at or below
        /// average and -1 above.
        /// </summary>
        public float gravity = -1.0f;
        public Dictionary<Household, int> shares = new Dictionary<Household, int>();
        /// <summary>
        /// Total cost per household, divided by the share count in sells and reports to get an
        /// average entry price.
        /// </summary>
        public Dictionary<Household, int> moneySpent = new Dictionary<Household, int>();
        public int speculative = 1;
        public int volitility = 1;
        /// <summary>
        /// Starts high so that, with the parameterless constructor, the first tick's price becomes
        /// the low.
        /// </summary>
        public float low = 1000.0f;

        #endregion

        #region Methods

        public Stock()
        {
            StocksManager.sStockList.Add(this);
        }

        /// <summary>
        /// High and low both start at avg, so the recorded range begins as a single point.
        /// </summary>
        public Stock(string myname, int vol, int avg, int spec, bool discovered)
        {
            name = myname;
            price = avg;
            priceInt = (int)price;
            volitility = vol;
            average = avg;
            speculative = spec;
            high = avg;
            low = avg;
            isDiscovered = discovered;
            StocksManager.sStockList.Add(this);
        }

        /// <summary>
        /// Resets the same fields as the constructor except high and low, and does not add the
        /// stock to the list again.
        /// </summary>
        public void SetValues(string myname, int vol, int avg, int spec, bool discovered)
        {
            name = myname;
            price = avg;
            priceInt = (int)price;
            volitility = vol;
            average = avg;
            speculative = spec;
            isDiscovered = discovered;
        }

        public override string ToString()
        {
            return name;
        }

        #endregion
    }
}
