/*
 * Runs a simulated stock market for households. Startup creates the singleton script object, seeds
 * sStockList with ten stocks (one discovered, the rest hidden) and schedules a repeating alarm
 * that calls TickStocks every StockUpdateTime Sim minutes. TickStocks moves each price with a
 * momentum term pulled toward its average plus random noise, and demotes discovered stocks that
 * fall below 1 or stay unowned too long. The buy, sell and report methods read and update each
 * stock's shares and moneySpent per household and report through StockDialog notifications.
 * Shutdown clears the list and removes the alarm, so a later Startup reseeds from scratch.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Abstracts;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.Utilities;
using Sims3.UI;

namespace Sims3.Gameplay.Controllers
{
     [Persistable(false)]
     public class StocksManager : ScriptObject
    {
        /// <summary>
        /// Prefix for every entry; LocalizeString joins it to the entry name with a colon.
        /// </summary>
        const string sLocalizationKey = "Gameplay/Objects/StocksManager";
        /// <summary>
        /// Set by the private constructor and cleared by Dispose and Shutdown; Startup only creates
        /// a new manager while this is null.
        /// </summary>
        public static StocksManager Singleton;
       
        #region Constants
        
        
        /// <summary>
        /// Compared with each stock's notImportant, which rises once per tick. At the defaults, 100
        /// ticks of 10 minutes is about 1000 Sim minutes.
        /// </summary>
        [Tunable]
        [TunableComment("Range: 100-1000  Description: How long until a stock goes private as a result of non-use (SimMinute x StockUpdateTime)")]
        static int kStockPrivateTimeout = 100;        
        /// <summary>
        /// Counted in ticks, not minutes: mCounter must exceed this value. At 12 the counter runs 0
        /// to 13, so the momentum step fires on every 14th tick.
        /// </summary>
        [TunableComment("Range: 1-15  Description: How quickly (in Sim minutes) the larger stock moves happen")]
        [Tunable]
        static int kMovementDuration = 12;
        /// <summary>
        /// Same scheme for noise: at 1, mCounter2 goes 0, 1, 2 and fires on every 3rd tick.
        /// </summary>
        [Tunable]
        [TunableComment("Range: 1-5  Description: How quickly (in Sim minutes) the smaller stock noise moves happen")]
        static int kNoiseDuration = 1;
        /// <summary>
        /// Repeat interval of the alarm added in Startup.
        /// </summary>
        [TunableComment("Range: 1-20  Description: Number of sim minutes between each stock movement tick")]
        [Tunable]
        static int kStockUpdateTime = 10;       
        /// <summary>
        /// Upper bound of the single roll in ResearchNewStock. Only a roll of exactly 2 can
        /// discover a stock.
        /// </summary>
        [Tunable]
        [TunableComment("Range: 5-500  Description: The odds each loop tick that a new stock will be found when they select to research")]
        static int kOddsOfNewStock = 50;
                   
        /// <summary>
        /// Kept so Shutdown can remove the alarm.
        /// </summary>
        static AlarmHandle StockHandle = AlarmHandle.kInvalidHandle;
        /// <summary>
        /// Collects bankruptcy and going-private notices between reports. CheckStocks appends it to
        /// its message and then empties it.
        /// </summary>
        public static string news = "";
        /// <summary>
        /// Every Stock constructor adds itself here. Order matters, because demoted stocks are
        /// moved to the end and ResearchNewStock scans from the front.
        /// </summary>
        public static List<Stock> sStockList = new List<Stock>();
        /// <summary>
        /// Names for the hidden stocks; StockName0 is used separately for the one stock that starts
        /// discovered.
        /// </summary>
        public static readonly List<string> sStockNames = new List<string>(new string[] { LocalizeString("StockName1"), LocalizeString("StockName2")
                , LocalizeString("StockName3"), LocalizeString("StockName4"), LocalizeString("StockName5"), LocalizeString("StockName6")
                , LocalizeString("StockName7"), LocalizeString("StockName8"), LocalizeString("StockName9") });
       
        #endregion

        #region Methods
        
        private static string LocalizeString(string name, params object[] parameters)
        {
            return Localization.LocalizeString(sLocalizationKey + ":" + name, parameters);
        }

        /// <summary>
        /// Set at the start of each tick and read for every stock in that tick.
        /// </summary>
        bool mMovementChange;
        bool mNoiseChange;
        int mCounter;
        int mCounter2;

        public int StockPrivateTimeout
        {
            get
            {
                return kStockPrivateTimeout;
            }
        }

        public int MovementDuration
        {
            get
            {
                return kMovementDuration;
            }
        }

        public int NoiseDuration
        {
            get
            {
                return kNoiseDuration;
            }
        }

        public int StockUpdateTime
        {
            get
            {
                return kStockUpdateTime;
            }
        }

        public int OddsOfNewStock
        {
            get
            {
                return kOddsOfNewStock;
            }
        }

        /// <summary>
        /// Private, so only Startup creates the manager through Simulator.AddObject.
        /// </summary>
        private StocksManager()
        {
            Singleton = this;
        }

        public override ScriptExecuteType Init(bool postLoad)
        {
            return ScriptExecuteType.Priority;
        }      

        /// <summary>
        /// Clears Singleton on either path. The finalizer is suppressed only on an explicit
        /// Dispose, since it would otherwise run this again.
        /// </summary>
        void Dispose(bool fromDtor)
        {                      
            Singleton = null;          

            if (fromDtor == false)
            {
                GC.SuppressFinalize(this);
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            Dispose(false);
        }

        ~StocksManager()
        {
            Dispose(true);
        }
                      
        /// <summary>
        /// The alarm first fires one Sim minute after Startup and then repeats. It is
        /// NeverPersisted, so each Startup must add it again.
        /// </summary>
        public  static void Startup()
        {
            if (Singleton == null)
            {
                Simulator.AddObject(new StocksManager());
            }           

            // Seeding only an empty list keeps a second Startup from adding the ten stocks twice.
            if (sStockList.Count == 0)
            {
                SetupInitialStocks();
            }

            StockHandle = AlarmManager.Global.AddAlarmRepeating(1f, TimeUnit.Minutes, Singleton.TickStocks, Singleton.StockUpdateTime, TimeUnit.Minutes,
                "changestocks", AlarmType.NeverPersisted, null);                       
        }

        /// <summary>
        /// Clearing the list first means the next Startup calls SetupInitialStocks again.
        /// </summary>
        public static void Shutdown()
        {           
            sStockList.Clear();

            AlarmManager.Global.RemoveAlarm(StockHandle);
            

            if (Singleton != null)
            {
                Singleton.Destroy();
                Singleton = null;
            }
        }

        /// <summary>
        /// Each stock's Random is seeded from its name's hash code, so a name always gets the same
        /// traits for that hash. Random.Next excludes its upper bound, so volatility and
        /// speculative fall in 1 to 4 and the average in 15 to 59.
        /// </summary>
        public static void SetupInitialStocks()
        {
            string name;
            int vol; int avg; int interest;
           

            name =LocalizeString("StockName0");
            Random rndm = new Random(name.GetHashCode());
            vol = rndm.Next(1, 5);
            avg = rndm.Next(15, 60);
            interest = rndm.Next(1, 5);
            Stock stock1 = new Stock(name, vol, avg, interest, true);         
            
           
            // Working copy: each pick is removed, so the loop, run once per name, uses every name
            // exactly once in random order.
            List<string> tmpNames = new List<string>(sStockNames);



            for (int i = 0; i < sStockNames.Count; i++)
            {
                // The bounds 0 to Count-1 index only the names still left in the copy.
                name = (string)tmpNames[RandomUtil.GetInt(0, tmpNames.Count - 1)];
                tmpNames.Remove(name);

                rndm = new Random(name.GetHashCode());
                vol = rndm.Next(1, 5);
                avg = rndm.Next(15, 60);
                interest = rndm.Next(1, 5);
                Stock stock2 = new Stock(name, vol, avg, interest, false);
             
            }
        }

        /// <summary>
        /// Runs once per alarm tick. It updates the phase counters, moves and checks every stock,
        /// then reorders demoted stocks.
        /// </summary>
        public void TickStocks()
        {            
            if (mCounter > MovementDuration)
            {
                mCounter = 0;
                mMovementChange = true;
            }
            else
            {
                mCounter++;
                mMovementChange = false;
            }
            if (mCounter2 > NoiseDuration)
            {
                mCounter2 = 0;
                mNoiseChange = true;
            }
            else
            {
                mCounter2++;
                mNoiseChange = false;
            }

            List<Stock> bankruptList = new List<Stock>();

            foreach (Stock theStock in sStockList)
            {
                // Snapshot taken before this tick's moves, so priceInt holds the price as the
                // previous tick left it. Trades and reports use this value.
                theStock.priceInt = (int)theStock.price;

                //set dynamic richter aspects of stocks
                if (theStock.price > theStock.high)
                {
                    theStock.high = theStock.price;
                }
                if (theStock.price < theStock.low)
                {
                    theStock.low = theStock.price;
                }

                if (mMovementChange == true)
                {                   
                    // Momentum accumulates, so prices swing around the average instead of
                    // settling. Example with average 30, speculative 3, price 35, momentum 0:
                    // momentum becomes -3 and price 32. Next step (32 > 30) gives momentum -6,
                    // price 26. Then (26 <= 30) gives momentum -3, price 23, then 0, then +3.
                    if (theStock.price <= theStock.average)
                    {
                        theStock.gravity = 1.0f;
                    }
                    else
                    {
                        theStock.gravity = -1.0f;
                    }
                    theStock.momentum = theStock.momentum + (theStock.gravity * theStock.speculative);
                    theStock.price = theStock.price + theStock.momentum;
                }
                if (mNoiseChange == true)
                {
                    mCounter2 = 0;
                    // The difference of two uniform draws scaled by volatility, so each noise step
                    // lies between -volitility and +volitility and centres on zero.
                    theStock.price = theStock.price + (RandomUtil.GetFloat(0, 1) * theStock.volitility) - (RandomUtil.GetFloat(0, 1) * theStock.volitility);
                }
                // A discovered stock below 1 goes bankrupt: it resets to its average, loses its
                // flags and all shares, is queued for the end of the list and adds a notice. A
                // hidden stock is just held at 1.
                if (theStock.price < 1)
                {
                    if (theStock.isDiscovered == true)
                    {
                        theStock.isDiscovered = false;
                        theStock.isResearched = false;
                        theStock.paused = false;
                        theStock.price = theStock.average;
                        theStock.shares.Clear();
                        bankruptList.Add(theStock);

                        news = news + LocalizeString("StockBankrupt", theStock.name);
                    }
                    else
                    {
                        theStock.price = 1;
                    }
                }
                // Going private uses the same reset but leaves shares here. The isDiscovered check
                // further down, now false, clears them in the same tick.
                if (theStock.notImportant >= StockPrivateTimeout && theStock.isDiscovered == true)
                {
                    theStock.isDiscovered = false;
                    theStock.isResearched = false;
                    theStock.paused = false;
                    theStock.price = theStock.average;
                    bankruptList.Add(theStock);
                    news = news + LocalizeString("PrivateCompany", theStock.name);
                }
               
                // ownStock is one flag shared by all households. The idle count rises only while
                // no purchase has set it, and resets once one has.
                if (theStock.isDiscovered == true)
                {                 
                    if (theStock.ownStock == false)
                    {
                        theStock.notImportant++;
                    }
                    else
                    {
                        theStock.notImportant = 0;
                    }
                }

                // Hidden stocks hold no shares, so any left are dropped every tick.
                if (theStock.isDiscovered == false)
                {
                    theStock.shares.Clear();
                }
            }//End of foreach

            //Move private companies to the end of the list
            foreach (Stock theStock in bankruptList)
            {
                // Reordering happens after the loop because changing sStockList inside its own
                // foreach would throw.
                sStockList.Remove(theStock);
                sStockList.Add(theStock);
            }



        }

        /// <summary>
        /// Builds one line per discovered stock and then shows the result as one dialog. Example:
        /// 10 shares with moneySpent 300 give an entry price n of 30; at priceInt 35 the gain l is
        /// 10 × 5 = 50.
        /// </summary>
        public void CheckStocks(Household theHouse)
        {
            
            string messages = "";
            foreach (Stock theStock in StocksManager.sStockList)
            {
                if (theStock.isDiscovered == true)
                {
                    int i = 0;
                    if (theStock.shares.TryGetValue(theHouse, out i))
                    {
                        if (i != 0)
                        {
                            // Integer division truncates the average entry price.
                            int n = (theStock.moneySpent[theHouse] / i);
                            int l = i * (theStock.priceInt - n);

                            if (l >= 0)
                            {
                                messages = messages + LocalizeString("SharesGainReport", theStock.name, i, l);
                            }

                            else
                            {
                                messages = messages + LocalizeString("SharesLossReport", theStock.name, i, l);
                            }

                        }
                        else
                        {
                            messages = messages + LocalizeString("NoSharesReport", theStock.name, theStock.priceInt);
                        }
                    }
                    else
                    {
                        messages = messages + LocalizeString("NoSharesReport", theStock.name, theStock.priceInt);
                    }
                }
            }

            // Pending news is shown once and then cleared.
            if (news != "")
            {
                
                messages = messages + "\n" + news;
                news = "";
            }

            // An empty message means no discovered stocks and no news, so a fixed text is shown
            // instead.
            if (messages == "")
            {
                StockDialog(LocalizeString("CheckStockWithoutResearchText"));
                return;
            }
            
            StockDialog(messages);
            return;
        }

        /// <summary>
        /// Only discovered stocks can be bought. Affordability is checked against priceInt ×
        /// numShares, and the purchase is added to the household's shares and moneySpent.
        /// </summary>
        public void BuyStocks(Household theHouse, Stock theStock, int numShares)
        {           
            int moneySpentTotal;

            if (theStock.isDiscovered == true)
            {
                if (theHouse.FamilyFunds >= theStock.priceInt * numShares)
                {
                    int i = 0;
                    if (theStock.shares.TryGetValue(theHouse, out i))
                    {                       
                        theStock.shares[theHouse] += numShares;
                        StockDialog(LocalizeString("TradedStocksDialogText", (theStock.priceInt * numShares), numShares, theStock.name, theStock.priceInt, i + numShares));
                        moneySpentTotal = 0;               
                        // For an existing holder, cost is added to moneySpent only if an entry
                        // already exists for that household.
                        if (theStock.moneySpent.TryGetValue(theHouse, out moneySpentTotal))
                        {
                            theStock.moneySpent[theHouse] += (numShares * theStock.priceInt);
                        }
                    }
                    else
                    {
                        theStock.shares.Add(theHouse, numShares);
                        StockDialog( LocalizeString("TradedStocksDialogText", (theStock.priceInt * numShares), numShares, theStock.name, theStock.priceInt, numShares));                       
                        // A first purchase sets moneySpent to its cost.
                        theStock.moneySpent[theHouse] = (numShares * theStock.priceInt);
                    }
                    // Marks the stock as owned, which resets its idle count on the next tick.
                    theStock.ownStock = true;
                    theHouse.ModifyFamilyFunds(-(numShares * (int)theStock.price));
                }

                else
                {
                    StockDialog(LocalizeString("TransactionFailedDialogText"));                
                }
            }
        }

        /// <summary>
        /// Sells part of a holding at the average entry price. Example: 10 shares with moneySpent
        /// 300 give an entry of 30. Selling 4 at priceInt 35 leaves moneySpent 180 and 6 shares,
        /// and reports a profit of 4 × 5 = 20. Asking for more than is held changes nothing and
        /// shows TrySellDialogText.
        /// </summary>
        public void SellStocks(Household theHouse, Stock theStock, int numShares)
        {
            int i;
            int moneySpentTotal;
            int entryPrice;

            if (theStock.isDiscovered == true)
            {
                i = 0;
                if (theStock.shares.TryGetValue(theHouse, out i))
                {
                    if (i > 0)
                    {
                        // Truncated: with moneySpent 100 and 3 shares the entry is 33, so selling
                        // all 3 leaves 1 in moneySpent.
                        entryPrice = (theStock.moneySpent[theHouse] / i);

                        if ((i - numShares) >= 0)
                        {
                            theStock.moneySpent[theHouse] -= (numShares * entryPrice);
                            moneySpentTotal = (numShares * (theStock.priceInt - entryPrice));

                            theStock.shares[theHouse] -= numShares;
                            theHouse.ModifyFamilyFunds(numShares * (int)theStock.price);

                            if (moneySpentTotal >= 0)                          
                                {
                                    StockDialog( LocalizeString("SoldProfitDialogText", numShares , theStock.name,  moneySpentTotal )); 
                                }
                            else
                            {
                                StockDialog(LocalizeString("SoldLossDialogText", numShares, theStock.name, moneySpentTotal));                 

                            }

                        }

                        if ((i - numShares) < 0)
                        {
                            StockDialog( LocalizeString("TrySellDialogText" , theStock.name, numShares) );                           
                        }
                        // ownStock becomes false only when the request equals the holding, leaving
                        // exactly zero.
                        if ((i - numShares) != 0)
                        {                            

                            theStock.ownStock = true;
                        }
                        else
                        {                            
                            theStock.ownStock = false;
                        }
                    }
                    else
                    {
                        StockDialog(LocalizeString("NoSharesDialogText"));
                    }
                   
                }
                else
                {
                    StockDialog(LocalizeString("NoSharesDialogText"));
                }
              
            }
        }

        /// <summary>
        /// Same as SellStocks with the whole holding. The remainder lost to truncation (100 − 3 ×
        /// 33 = 1) stays in moneySpent.
        /// </summary>
        public void SellAll(Household theHouse, Stock theStock)
        {
            int i;
            int moneySpentTotal;
            int entryPrice;

            if (theStock.isDiscovered == true)
            {
                i = 0;
                if (theStock.shares.TryGetValue(theHouse, out i))
                {
                    if (i > 0)
                    {
                        entryPrice = theStock.moneySpent[theHouse] / i;
                        theStock.moneySpent[theHouse] -= (i * entryPrice);
                        moneySpentTotal = (i * (theStock.priceInt - entryPrice));
                        theStock.shares[theHouse] -= i;
                        theHouse.ModifyFamilyFunds(i * (int)theStock.price);

                        if (moneySpentTotal >= 0)
                        {
                            StockDialog( LocalizeString("SoldProfitDialogText", i , theStock.name, moneySpentTotal));                            
                        }
                        else
                        {
                            StockDialog( LocalizeString("SoldLossDialogText", i , theStock.name, moneySpentTotal));
                        }

                        theStock.ownStock = false;
                       
                    }
                    
                    else
                    {
                        StockDialog(LocalizeString("NoSharesDialogText"));
                    }
                }
                else
                {
                    StockDialog(LocalizeString("NoSharesDialogText"));
                }
            }

            return;
        }

        /// <summary>
        /// Maps volatility and speculative values 1 to 5 to descriptions, and any other value
        /// leaves an empty line. Marks the stock researched and shows its truncated low and high.
        /// </summary>
        public void ResearchSingleStock(Stock theStock)
        {
            int spec = theStock.speculative;
            int vol = theStock.volitility;
            int high = (int)theStock.high;
            int low = (int)theStock.low;
            string dcptSpecLine = "";
            string dcptVolLine = "";

            switch (vol)
            {
                case 1:
                    dcptVolLine = LocalizeString("LargeCapStock");
                    break;
                case 2:
                    dcptVolLine = LocalizeString("MidCapStock");
                    break;
                case 3:
                    dcptVolLine = LocalizeString("AverageCapStock");
                    break;
                case 4:
                     dcptVolLine =  LocalizeString("SmallCapStock");
                    break;
                case 5:
                    dcptVolLine = LocalizeString("VolativeSmallCapStock");
                    break;
            }
            switch (spec)
            {
                case 1:
                    dcptSpecLine = LocalizeString("QuiteStableSpeculation");
                    break;
                case 2:
                    dcptSpecLine = LocalizeString("UsuallyStableSpeculation");
                    break;
                case 3:
                    dcptSpecLine = LocalizeString("SlightlySensitiveSpeculation");
                    break;
                case 4:
                    dcptSpecLine = LocalizeString("SensitiveSpeculation");
                    break;
                case 5:
                    dcptSpecLine = LocalizeString("HighlySensitiveSpeculation");
                    break;
            }

             theStock.isResearched = true;      
  

            StockDialog(LocalizeString("ResearchCompleteDialogText", theStock.name , dcptVolLine, dcptSpecLine, low, high));
           
        }

        /// <summary>
        /// Counts discovered stocks, rolls once, then looks only at the first hidden stock in list
        /// order. That stock is discovered only if the roll is 2 and fewer than 4 are already
        /// discovered; every other case returns false.
        /// </summary>
        public bool ResearchNewStock()
        {
            int numDisc = 0;

            foreach (Stock theStock in sStockList)
            {
                if (theStock.isDiscovered == true)
                {
                    numDisc++;
                }
            }

            int rndm = RandomUtil.GetInt(1, OddsOfNewStock);

            foreach (Stock theStock in sStockList)
            {
                if (theStock.isDiscovered == false)
                {
                    if (rndm == 2)
                    {
                        if (numDisc < 4)
                        {

                            theStock.isDiscovered = true;
                            StockDialog(LocalizeString("DiscoverStockDialogText", theStock.name));
                            return (true);
                        }
                        else
                        {
                            return (false);
                        }
                    }
                    else
                    {
                        return (false);
                    }
                }
            }

            return (false);
           

        }

        /// <summary>
        /// Every message, losses and failures included, uses the positive game message style.
        /// </summary>
        public void StockDialog( string message)
        {            
            StyledNotification.Format newMessage = new StyledNotification.Format(message, StyledNotification.NotificationStyle.kGameMessagePositive);
            StyledNotification.Show(newMessage);
        }
     

        
        #endregion

            
    }
      
}
