/*
 * Gathers in-game events into a daily newspaper that is paged one article at a time. During live
 * mode, ReportNews turns a named event into an Article through tuned factories and queues it. The
 * first edition request or report after the sim day advances, or when no edition exists, turns
 * that queue into an Edition. Building an Edition groups articles by category and tops each
 * category up with random auto articles to a randomly drawn minimum. It then fills the front page
 * by taking the highest-priority articles from the other sections and flattens everything in the
 * tuned category order. StaticInitialize must run first, because every path relies on the static
 * tuning and the News object it sets up.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Sims3.Gameplay.Autonomy;
using Sims3.Gameplay.CAS;
using Sims3.Gameplay.Controllers;
using Sims3.Gameplay.Core;
using Sims3.Gameplay.EventSystem;
using Sims3.Gameplay.Interfaces;
using Sims3.Gameplay.Utilities;
using Sims3.SimIFace;

namespace Sims3.Gameplay.StoryProgression
{
    /// <summary>
    /// Holds the queue of reported articles and the most recent edition; one instance lives in
    /// sNews and is saved with the game.
    /// </summary>
    [Persistable(true)]
    public class News
    {
        /// <summary>
        /// One day's paper: a flat list of articles in which the index of each article is its page
        /// number.
        /// </summary>
        [Persistable(true)]
        public class Edition
        {
            private const string kFrontPage = "FrontPage";

            /// <summary>
            /// Ordered by the tuned category list, with any articles from AddMoreArticles appended
            /// at the end.
            /// </summary>
            private List<Article> mArticles;

            /// <summary>
            /// Kept equal to mArticles.Count by the constructor and AddMoreArticles; the page
            /// methods use it as their upper bound.
            /// </summary>
            public int PageCount;

            private Edition()
            {
            }

            public Edition(List<Article> sourceArticles)
            {
                // Maps category name to the articles filed under it for this edition.
                Dictionary<string, List<Article>> sections = new Dictionary<string, List<Article>>();
                List<Article> articles;
                if (sourceArticles != null)
                {
                    foreach (Article article in sourceArticles)
                    {
                        // Articles with no category are left out of the edition entirely.
                        if (article.Category != null)
                        {
                            if (!sections.TryGetValue(article.Category, out articles))
                            {
                                articles = new List<Article>();
                                sections.Add(article.Category, articles);
                            }
                            articles.Add(article);
                        }
                    }
                }

                // Relies on sNewsTuning and its Categories list having been loaded. Every tuned
                // category gets a list here, even an empty one, so the front-page lookup and the
                // final flatten always find it.
                foreach (News.NewsTuning.CategoryTuning category in News.sNewsTuning.Categories)
                {
                    if (!sections.TryGetValue(category.Name, out articles))
                    {
                        articles = new List<Article>();
                        sections.Add(category.Name, articles);
                    }

                    // The front page is filled further below.
                    if (category.Name != kFrontPage)
                    {
                        // The minimum is drawn fresh for each edition. For example, a MinArticles
                        // cell of "2:1,4:3" yields 2 or 4, weighted 1 against 3.
                        int minArticles = category.GetRandomMinArticles();
                        if (articles.Count < minArticles)
                        {
                            // Stops the same tuning row from being chosen twice while filling this
                            // one category. Reported articles are not counted here, so a filler
                            // may repeat a reported one.
                            List<NewsTuning.ArticleTuning> exclude = new List<NewsTuning.ArticleTuning>();
                            int countMissing = minArticles - articles.Count;
                            while (countMissing > 0)
                            {
                                // The slot is used up before the draw, so a factory that returns
                                // null still counts. If 3 are missing and one instantiation fails,
                                // the section ends with 2 new articles.
                                countMissing--;
                                NewsTuning.ArticleTuning tuning = News.sNewsTuning.RandomArticle(category.Name, exclude);
                                if (tuning == null)
                                {
                                    // The category's pool of unused auto rows is empty, so no more
                                    // can be added.
                                    break;
                                }

                                exclude.Add(tuning);
                                // Filler articles get no event data, so only factories that ignore
                                // their data argument, or rows with no factory, produce something
                                // here.
                                Article article = tuning.Instantiate(null);
                                if (article != null)
                                {
                                    articles.Add(article);
                                }
                            }
                        }
                    }
                }

                // Now build the front page.
                List<Article> frontPage;
                // If no category is named FrontPage in the tuning, GetCategory returns null and
                // the front page is not filled.
                NewsTuning.CategoryTuning frontPageTuning = News.sNewsTuning.GetCategory(kFrontPage);
                if (frontPageTuning != null && sections.TryGetValue(kFrontPage, out frontPage))
                {
                    int minArticles = frontPageTuning.GetRandomMinArticles();
                    if (frontPage.Count < minArticles)
                    {
                        // For example, with 1 reported front-page article and a drawn minimum of
                        // 3, two articles are pulled from other sections, each the highest
                        // priority left at the time it is pulled.
                        int countMissing = minArticles - frontPage.Count;
                        while (countMissing > 0)
                        {
                            countMissing--;
                            // The article is removed from its own section, so it prints once, on
                            // the front page.
                            Article article = PopHighestPriority(sections);
                            if (article == null)
                            {
                                break;
                            }

                            frontPage.Add(article);
                        }
                    }
                }

                // Only tuned category names are flattened, in the order of the Categories list, so
                // sections whose names are not tuned are dropped. The front page appears wherever
                // FrontPage sits in that list.
                mArticles = new List<Article>();
                foreach (News.NewsTuning.CategoryTuning category in News.sNewsTuning.Categories)
                {
                    List<Article> entries;
                    if (sections.TryGetValue(category.Name, out entries))
                    {
                        mArticles.AddRange(entries);
                    }
                }

                PageCount = mArticles.Count;
            }

            /// <summary>
            /// Scans every section except the front page and collects all articles tied at the top
            /// priority. It picks one tie at random, removes it from its section and returns it.
            /// Returns null when the other sections are empty.
            /// </summary>
            private static Article PopHighestPriority(Dictionary<string, List<Article>> sections)
            {
                List<Article> bestOption = new List<Article>();
                // Starting at the lowest float means the first article seen always becomes the
                // current best.
                float best = float.MinValue;
                foreach (KeyValuePair<string, List<Article>> entry in sections)
                {
                    if (entry.Key == kFrontPage)
                    {
                        continue;
                    }

                    if (entry.Value == null)
                    {
                        continue;
                    }

                    foreach (Article article in entry.Value)
                    {
                        float priority = article.Priority;
                        if (priority > best)
                        {
                            best = priority;
                            // A strictly higher priority discards the earlier ties, and the
                            // equality check below then adds this article. For priorities 2, 5, 5
                            // the list goes [2], then [5a], then [5a, 5b].
                            bestOption.Clear();
                        }

                        if (priority == best)
                        {
                            bestOption.Add(article);
                        }
                    }
                }

                if (bestOption.Count > 0)
                {
                    Article takeMe = RandomUtil.GetRandomObjectFromList(bestOption);
                    // Each article was filed under the key equal to its own Category, so this
                    // lookup finds the list that holds it.
                    sections[takeMe.Category].Remove(takeMe);
                    return takeMe;
                }
                else
                {
                    return null;
                }
            }

            /// <summary>
            /// Extra articles go after every section regardless of their category, and the page
            /// count is refreshed to include them.
            /// </summary>
            public void AddMoreArticles(List<Article> articles)
            {
                if (articles != null)
                {
                    mArticles.AddRange(articles);
                }

                PageCount = mArticles.Count;
            }

            /// <summary>
            /// Returns the localized name of the category of the article on the given page, or an
            /// empty string when the page is out of range.
            /// </summary>
            public string SectionName(int pageNumber)
            {
                if (pageNumber < 0)
                {
                    return "";
                }

                if (pageNumber >= PageCount)
                {
                    return "";
                }

                Article takeMe = mArticles[pageNumber];
                // The article's own Category is used, so a front-page article pulled from another
                // section shows that section's name.
                return LocalizeCategory(takeMe.Category);
            }

            /// <summary>
            /// Returns an empty string for out-of-range pages. Otherwise it lets the article react
            /// to being shown, then inserts its headline and body into the ArticleLayout template.
            /// </summary>
            public string RenderPage(int pageNumber)
            {
                if (pageNumber < 0)
                {
                    return "";
                }

                if (pageNumber >= PageCount)
                {
                    return "";
                }

                Article takeMe = mArticles[pageNumber];
                // Runs each time the page is rendered, not just the first time.
                takeMe.OnRenderPage();
                string layout = LocalizeArticle("ArticleLayout", takeMe.GetHeadline(), takeMe.GetBody());
                return layout;
            }
        }

        /// <summary>
        /// The base article, whose headline and body are localized from keys with no parameters.
        /// Subclasses override the text methods to pass event details.
        /// </summary>
        [Persistable(true)]
        public class Article
        {
            /// <summary>
            /// Category and Priority are copied from the tuning row when the article is created, so
            /// a saved article keeps them whatever the tuning holds later.
            /// </summary>
            public readonly string Category;
            public readonly float Priority;

            protected readonly string mHeadlineKey;
            protected readonly string mBodyKey;

            protected Article()
            {
            }

            public Article(NewsTuning.ArticleTuning articleTuning)
            {
                Category = articleTuning.Category;
                Priority = articleTuning.Priority;
                mHeadlineKey = articleTuning.HeadlineKey;
                mBodyKey = articleTuning.BodyKey;
            }

            public virtual string GetHeadline()
            {
                return LocalizeArticle(mHeadlineKey);
            }

            public virtual string GetBody()
            {
                return LocalizeArticle(mBodyKey);
            }

            public override string ToString()
            {
                return GetHeadline() + ": " + GetBody();
            }

            /// <summary>
            /// Hook called by Edition.RenderPage before the text is built; the base version does
            /// nothing.
            /// </summary>
            public virtual void OnRenderPage()
            {
            }
        }

        /// <summary>
        /// Tuning read from the News XML data. Its Articles sheet feeds the named and random
        /// article maps, and its Categories sheet feeds the category list and map. If the data or a
        /// sheet is missing, the matching fields stay null.
        /// </summary>
        public class NewsTuning
        {
            private const string kArticleWorksheet = "Articles";
            private const string kCategoryWorksheet = "Categories";

            /// <summary>
            /// Only rows marked Auto and that have a category, keyed by category; this is the pool
            /// Edition draws filler articles from.
            /// </summary>
            private Dictionary<string, List<ArticleTuning>> mRandomArticles;
            /// <summary>
            /// Rows keyed by Name. Several rows may share a name, and GetArticle picks one of them
            /// at random.
            /// </summary>
            private Dictionary<string, List<ArticleTuning>> mNamedArticles;
            /// <summary>
            /// When names repeat, the map keeps the last row while Categories keeps every row.
            /// </summary>
            private Dictionary<string, CategoryTuning> mCategoryMap;
            public List<CategoryTuning> Categories;

            public NewsTuning()
            {
                XmlDbData data = XmlDbData.ReadData("News");
                if (data == null)
                {
                    return;
                }

                XmlDbTable articleTuningData = data.Tables[kArticleWorksheet];
                if (articleTuningData != null)
                {
                    LoadArticleData(articleTuningData);
                }

                XmlDbTable categoryTuningData = data.Tables[kCategoryWorksheet];
                if (categoryTuningData != null)
                {
                    LoadCategoryData(categoryTuningData);
                }
            }

            /// <summary>
            /// One row can go into both maps if it has a name and is also an Auto row with a
            /// category.
            /// </summary>
            private void LoadArticleData(XmlDbTable articleTuningData)
            {
                mNamedArticles = new Dictionary<string, List<ArticleTuning>>();
                mRandomArticles = new Dictionary<string, List<ArticleTuning>>();
                foreach (XmlDbRow row in articleTuningData.Rows)
                {
                    ArticleTuning tuning = new ArticleTuning(row);
                    if (!string.IsNullOrEmpty(tuning.Name))
                    {
                        List<ArticleTuning> tunings;
                        if (!mNamedArticles.TryGetValue(tuning.Name, out tunings))
                        {
                            tunings = new List<ArticleTuning>();
                            mNamedArticles.Add(tuning.Name, tunings);
                        }

                        tunings.Add(tuning);
                    }

                    if (tuning.Auto && !string.IsNullOrEmpty(tuning.Category))
                    {
                        List<ArticleTuning> tunings;
                        if (!mRandomArticles.TryGetValue(tuning.Category, out tunings))
                        {
                            tunings = new List<ArticleTuning>();
                            mRandomArticles.Add(tuning.Category, tunings);
                        }

                        tunings.Add(tuning);
                    }
                }
            }

            private void LoadCategoryData(XmlDbTable categoryTuningData)
            {
                Categories = new List<CategoryTuning>();
                mCategoryMap = new Dictionary<string, CategoryTuning>();
                foreach (XmlDbRow row in categoryTuningData.Rows)
                {
                    CategoryTuning category = new CategoryTuning(row);
                    // Rows without a name are skipped, so they are neither looked up nor looped
                    // over.
                    if (category.Name != null && category.Name != string.Empty)
                    {
                        mCategoryMap[category.Name] = category;
                        Categories.Add(category);
                    }
                }
            }

            /// <summary>
            /// Picks a random row among those sharing the name, or returns null when the name is
            /// unknown.
            /// </summary>
            public ArticleTuning GetArticle(string name)
            {
                List<ArticleTuning> articles;
                if (mNamedArticles.TryGetValue(name, out articles))
                {
                    if (articles != null && articles.Count > 0)
                    {
                        return RandomUtil.GetRandomObjectFromList(articles);
                    }
                }

                return null;
            }

            /// <summary>
            /// Returns a random auto row of the category that is not in the exclude list, or null
            /// when none is left. A null exclude list allows every row.
            /// </summary>
            public ArticleTuning RandomArticle(string category, List<ArticleTuning> exclude)
            {
                List<ArticleTuning> articles;
                if (mRandomArticles.TryGetValue(category, out articles))
                {
                    List<ArticleTuning> available = new List<ArticleTuning>();
                    foreach (ArticleTuning tuning in articles)
                    {
                        // ArticleTuning does not override Equals in this code, so Contains
                        // compares by reference.
                        if (exclude == null || !exclude.Contains(tuning))
                        {
                            available.Add(tuning);
                        }
                    }

                    if (available.Count > 0)
                    {
                        return RandomUtil.GetRandomObjectFromList(available);
                    }
                }

                return null;
            }

            public CategoryTuning GetCategory(string name)
            {
                CategoryTuning retval;
                if (mCategoryMap.TryGetValue(name, out retval))
                {
                    return retval;
                }
                else
                {
                    return null;
                }
            }

            /// <summary>
            /// One row of the Articles sheet, with an optional factory method that builds a
            /// specialised Article.
            /// </summary>
            public class ArticleTuning
            {
                private const string kCategory = "Category";
                private const string kName = "Name";
                private const string kHeadline = "Headline";
                private const string kBody = "Body";
                private const string kGenerator = "Generator";
                private const string kGeneratorClass = "GeneratorClass";
                private const string kPriority = "Priority";
                private const string kAuto = "Auto";

                public readonly string Category;
                public readonly string Name;
                public readonly string HeadlineKey;
                public readonly string BodyKey;
                private readonly ArticleFactory Factory;
                public readonly float Priority;
                public readonly bool Auto;

                public ArticleTuning(XmlDbRow row)
                {
                    Category = row.GetString(kCategory);
                    Name = row.GetString(kName);
                    HeadlineKey = row.GetString(kHeadline);
                    BodyKey = row.GetString(kBody);
                    Priority = row.GetFloat(kPriority);
                    Auto = row.GetBool(kAuto);

                    // A factory is bound only when both Generator and GeneratorClass are set, the
                    // class resolves through Type.GetType without throwing, and a static method
                    // with that name takes (ArticleTuning, object). Otherwise Factory stays null.
                    string generatorName = row.GetString(kGenerator);
                    string generatorClass = row.GetString(kGeneratorClass);
                    Factory = null;
                    if (!string.IsNullOrEmpty(generatorName))
                    {
                        if (!string.IsNullOrEmpty(generatorClass))
                        {
                            Type factoryType = Type.GetType(generatorClass, false);
                            if (factoryType != null)
                            {
                                MethodInfo method = factoryType.GetMethod(
                                    generatorName,
                                    BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic,
                                    null,
                                    new Type[] { typeof(ArticleTuning), typeof(object) },
                                    null);
                                if (method != null)
                                {
                                    // CreateDelegate also requires the method's return type to fit
                                    // ArticleFactory.
                                    Factory = (ArticleFactory)Delegate.CreateDelegate(typeof(ArticleFactory), method);
                                }
                            }
                        }
                    }
                }

                /// <summary>
                /// With a factory, the result may be null when the factory rejects the data, and
                /// callers drop such results. Without a factory, a plain Article is always
                /// returned.
                /// </summary>
                public Article Instantiate(object data)
                {
                    if (Factory != null)
                    {
                        return Factory(this, data);
                    }
                    else
                    {
                        return new Article(this);
                    }
                }
            }

            /// <summary>
            /// One row of the Categories sheet: the section name, its localization key and the
            /// weighted choices for its minimum article count.
            /// </summary>
            public class CategoryTuning
            {
                private const string kCategoryName = "Name";
                private const string kLocalizationKey = "Text";
                private const string kMinimumArticleCount = "MinArticles";

                public readonly string Name;
                public readonly string LocalizationKey;
                /// <summary>
                /// Weighted candidates for the minimum number of articles in this category per
                /// edition.
                /// </summary>
                public readonly List<ArticleRecord> ArticleTuning;

                public CategoryTuning(XmlDbRow row)
                {
                    Name = row.GetString(kCategoryName);
                    LocalizationKey = row.GetString(kLocalizationKey);
                    this.ArticleTuning = new List<ArticleRecord>();
                    // The cell is a comma-separated list whose entries are either "count", with
                    // weight 1, or "count:weight". For example "1,3:2" gives (1, 1) and (3, 2).
                    // Entries that fail to parse are silently dropped.
                    List<string> articleTunings = row.GetStringList(kMinimumArticleCount, ',');
                    foreach (string tuning in articleTunings)
                    {
                        if (tuning.Contains(":"))
                        {
                            // The split is limited to two parts, so "2:1:5" leaves "1:5" as the
                            // weight, which fails to parse and drops the entry.
                            string[] split = tuning.Split(new char[] { ':' }, 2);
                            if (split.Length == 2)
                            {
                                int count;
                                float weight;
                                if (int.TryParse(split[0], out count))
                                {
                                    if (float.TryParse(split[1], out weight))
                                    {
                                        this.ArticleTuning.Add(new ArticleRecord(count, weight));
                                    }
                                }
                            }
                        }
                        else
                        {
                            int count;
                            if (int.TryParse(tuning, out count))
                            {
                                this.ArticleTuning.Add(new ArticleRecord(count, 1f));
                            }
                        }
                    }
                }

                /// <summary>
                /// Returns 0 when nothing parsed, which means the category gets no filler articles.
                /// </summary>
                public int GetRandomMinArticles()
                {
                    if (this.ArticleTuning == null || this.ArticleTuning.Count == 0)
                    {
                        return 0;
                    }

                    ArticleRecord record = (ArticleRecord)RandomUtil.GetWeightedRandomObjectFromList(this.ArticleTuning.ToArray());
                    return record.Count;
                }

                /// <summary>
                /// One count with its weight, exposed to RandomUtil's weighted pick through
                /// IWeightable.
                /// </summary>
                public class ArticleRecord : IWeightable
                {
                    public readonly int Count;
                    public readonly float Weight;

                    public ArticleRecord(int count, float weight)
                    {
                        Count = count;
                        Weight = weight;
                    }

                    float IWeightable.Weight
                    {
                        get { return Weight; }
                    }
                }
            }
        }

        /// <summary>
        /// The signature a factory method named in the tuning must have for the reflection lookup
        /// to bind it.
        /// </summary>
        private delegate Article ArticleFactory(NewsTuning.ArticleTuning tuning, object data);

        [Tunable, TunableComment("Range: [1, IntMax] The maximum score a sports team can score")]
        private static int kMaximumSportsScore = 12;

        /// <summary>
        /// Prefixes joined to tuning keys to form full localization keys for article text and
        /// section names.
        /// </summary>
        private const string kArticleRoot = "Gameplay/Excel/News/Articles:";
        private const string kCategoryRoot = "Gameplay/Excel/News/Categories:";

        /// <summary>
        /// Saved with the game, so after a load StaticInitialize reuses it instead of creating a
        /// new one.
        /// </summary>
        [PersistableStatic]
        private static News sNews;

        /// <summary>
        /// Not saved, and rebuilt from the XML data on every StaticInitialize.
        /// </summary>
        private static News.NewsTuning sNewsTuning;

        /// <summary>
        /// The whole sim day on which mLatestEdition was built. It is set to -1 by Shutdown.
        /// </summary>
        private int mCurrentDay;
        private Edition mLatestEdition;
        /// <summary>
        /// Articles reported since the last edition was built; null when none are queued.
        /// </summary>
        private List<Article> mCurrentEvents;

        private static string LocalizeArticle(string key, params object[] parameters)
        {
            return Localization.LocalizeString(kArticleRoot + key, parameters);
        }

        /// <summary>
        /// Passes the gender flags along with the parameters, so the localizer can pick gendered
        /// forms.
        /// </summary>
        private static string LocalizeArticle(bool[] isFemale, string key, params object[] parameters)
        {
            return Localization.LocalizeString(isFemale, kArticleRoot + key, parameters);
        }

        /// <summary>
        /// Uses the proxied sim's gender for the gender-dependent parts of the text.
        /// </summary>
        private static string LocalizeArticle(SimDescription.NameProxy sim, string key, params object[] parameters)
        {
            return Localization.LocalizeString(sim.IsFemale, kArticleRoot + key, parameters);
        }

        private static string LocalizeCategory(string key)
        {
            return Localization.LocalizeString(kCategoryRoot + key);
        }

        /// <summary>
        /// Reloads tuning every time and creates the News object only when none was loaded. When
        /// the game starts from a world file, any queued or published articles are discarded.
        /// </summary>
        public static void StaticInitialize()
        {
            sNewsTuning = new NewsTuning();
            if (sNews == null)
            {
                sNews = new News();
                sNews.Initialize();
            }

            if (Gameflow.sGameLoadedFromWorldFile)
            {
                sNews.ClearAllArticles();
            }
        }

        public static void StaticShutdown()
        {
            sNewsTuning = null;
            if (sNews != null)
            {
                sNews.Shutdown();
            }

            sNews = null;
        }

        /// <summary>
        /// True only when both statics exist and the game is in the live-mode sub-state. Reports
        /// made at any other time are dropped, not queued.
        /// </summary>
        private static bool IsStateLiveMode()
        {
            if (sNews != null)
            {
                if (sNewsTuning != null)
                {
                    InWorldSubState state = GameStates.GetInWorldSubState();
                    if (state != null)
                    {
                        if (state.StateId == (int)InWorldState.SubState.LiveMode)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Queues an article built from the named tuning and the event data for the next edition.
        /// </summary>
        public static void ReportNews(string name, object data)
        {
            if (IsStateLiveMode())
            {
                sNews.ReportNewsInternal(name, data);
            }
        }

        /// <summary>
        /// Skips the daily queue and adds the article to the current edition right away, building
        /// that edition first if the day has changed or there is none yet.
        /// </summary>
        public static void ForcePublishNews(string name, object data)
        {
            if (IsStateLiveMode())
            {
                // sNewsTuning is known to be set here because IsStateLiveMode checked it.
                Article article = GetArticle(name, data);
                if (article == null)
                {
                    return;
                }

                if (sNews != null)
                {
                    sNews.ForceAddArticleToLatestEdition(article);
                }
            }
        }

        public static Edition GetLatestEdition()
        {
            if (sNews != null)
            {
                return sNews.GetLatestEditionInternal();
            }
            else
            {
                return null;
            }
        }

        #region Article Factories

        /// <summary>
        /// Methods named by the Generator column. Each matches ArticleFactory and returns null when
        /// the data is not the event type it expects.
        /// </summary>
        private static class Factories
        {
            /// <summary>
            /// Puts two team scores into its text, passed after the key in the order A, then B.
            /// </summary>
            private class SportsArticle : Article
            {
                private int mScoreA;
                private int mScoreB;

                private SportsArticle()
                {
                }

                public SportsArticle(NewsTuning.ArticleTuning articleTuning, int scoreA, int scoreB)
                    : base(articleTuning)
                {
                    mScoreA = scoreA;
                    mScoreB = scoreB;
                }

                public override string GetHeadline()
                {
                    return LocalizeArticle(mHeadlineKey, mScoreA, mScoreB);
                }

                public override string GetBody()
                {
                    return LocalizeArticle(mBodyKey, mScoreA, mScoreB);
                }
            }

            /// <summary>
            /// Its text carries rider, horse and competition names, plus the rider's and horse's
            /// genders for the localizer.
            /// </summary>
            private class EquestrianArticle : Article
            {
                private string mCompetitionName;
                private string mRiderName;
                private string mHorseName;
                private bool mRiderIsFemale;
                private bool mHorseIsFemale;

                private EquestrianArticle()
                {
                }

                public EquestrianArticle(NewsTuning.ArticleTuning articleTuning, string riderName, bool riderIsFemale, string horseName,
                    bool horseIsFemale, string competitionName)
                    : base(articleTuning)
                {
                    mRiderName = riderName;
                    mHorseName = horseName;
                    mRiderIsFemale = riderIsFemale;
                    mHorseIsFemale = horseIsFemale;
                    mCompetitionName = competitionName;
                }

                public override string GetHeadline()
                {
                    bool[] isFemale = new bool[] { mRiderIsFemale, mHorseIsFemale };
                    return LocalizeArticle(isFemale, mHeadlineKey, mRiderName, mHorseName, mCompetitionName);
                }

                public override string GetBody()
                {
                    bool[] isFemale = new bool[] { mRiderIsFemale, mHorseIsFemale };
                    return LocalizeArticle(isFemale, mBodyKey, mRiderName, mHorseName, mCompetitionName);
                }
            }

            /// <summary>
            /// Ignores its data, so it also works as an Auto filler instantiated with null. The
            /// second score is bounded by scoreA - 1, which keeps it below the first.
            /// </summary>
            private static Article SportsScore(NewsTuning.ArticleTuning articleTuning, object data)
            {
                int scoreA = RandomUtil.GetInt(1, News.kMaximumSportsScore);
                int scoreB = RandomUtil.GetInt(scoreA - 1);
                return new SportsArticle(articleTuning, scoreA, scoreB);
            }

            /// <summary>
            /// Needs the event's sim to have a partner. Otherwise no article is made.
            /// </summary>
            private static Article Marriage(NewsTuning.ArticleTuning articleTuning, object data)
            {
                SimDescriptionEvent evt = data as SimDescriptionEvent;
                if (evt != null)
                {
                    if (evt.SimDescription != null)
                    {
                        SimDescription primary = evt.SimDescription;
                        SimDescription secondary = primary.Partner;
                        if (secondary != null)
                        {
                            return new SimDescriptionPairArticle(articleTuning, primary, secondary);
                        }
                    }
                }

                return null;
            }

            private static Article NewBaby(NewsTuning.ArticleTuning articleTuning, object data)
            {
                SimDescriptionEvent evt = data as SimDescriptionEvent;
                if (evt != null)
                {
                    if (evt.SimDescription != null)
                    {
                        SimDescription sd = evt.SimDescription;
                        // The household name is read once and stored as text in the article.
                        return new SimDescriptionStringArticle(articleTuning, sd, sd.Household.Name);
                    }
                }

                return null;
            }

            private static Article HouseholdNews(NewsTuning.ArticleTuning articleTuning, object data)
            {
                HouseholdUpdateEvent evt = data as HouseholdUpdateEvent;
                if (evt != null)
                {
                    if (evt.Household != null)
                    {
                        return new StringArticle(articleTuning, evt.Household.Name);
                    }
                }

                return null;
            }

            private static Article SimNews(NewsTuning.ArticleTuning articleTuning, object data)
            {
                SimDescriptionEvent evt = data as SimDescriptionEvent;
                if (evt != null)
                {
                    if (evt.SimDescription != null)
                    {
                        SimDescription sd = evt.SimDescription;
                        return new SimDescriptionArticle(articleTuning, sd);
                    }
                }

                return null;
            }

            private static Article Promotion(NewsTuning.ArticleTuning articleTuning, object data)
            {
                CareerEvent promotion = data as CareerEvent;
                if (promotion != null)
                {
                    if (promotion.SimDescription != null)
                    {
                        SimDescription sd = promotion.SimDescription;
                        // The job title at the time of the promotion is stored as a string, so
                        // later career changes do not alter the article.
                        string title = sd.CareerManager.Occupation.CurLevelJobTitle;
                        return new SimDescriptionStringArticle(articleTuning, sd, title);
                    }
                }

                return null;
            }

            private static Article HotSpotNews(NewsTuning.ArticleTuning articleTuning, object data)
            {
                // Only a kHotSpotSelected event whose target is a Lot produces an article.
                Event evt = data as Event;
                if (evt != null)
                {
                    if (evt.Id == EventTypeId.kHotSpotSelected)
                    {
                        Lot lot = evt.TargetObject as Lot;
                        if (lot != null)
                        {
                            return new HotSpotArticle(articleTuning, lot);
                        }
                    }
                }

                return null;
            }

            private static Article EquestrianNews(NewsTuning.ArticleTuning articleTuning, object data)
            {
                EquestrianCompetitionEvent evt = data as EquestrianCompetitionEvent;
                if (evt != null)
                {
                    // Copies the event's fields into the article, so the article keeps them after
                    // the event object is gone.
                    return new EquestrianArticle(articleTuning, evt.mRiderName, evt.mRiderIsFemale, evt.mHorseName,
                        evt.mHorseIsFemale, evt.mCompetitionName);
                }

                return null;
            }
        }
        #endregion

        #region Articles

        /// <summary>
        /// Article about one sim. Its name proxy supplies the gender for localization and is also
        /// the text parameter.
        /// </summary>
        private class SimDescriptionArticle : Article
        {
            private SimDescription.NameProxy mSimDescription;

            private SimDescriptionArticle()
            {
            }

            public SimDescriptionArticle(NewsTuning.ArticleTuning articleTuning, SimDescription simDescription)
                : base(articleTuning)
            {
                mSimDescription = simDescription.GetNameProxy();
            }

            public override string GetHeadline()
            {
                return LocalizeArticle(mSimDescription, mHeadlineKey, mSimDescription);
            }

            public override string GetBody()
            {
                return LocalizeArticle(mSimDescription, mBodyKey, mSimDescription);
            }
        }

        /// <summary>
        /// Article about two sims, with both name proxies passed as parameters in order.
        /// </summary>
        private class SimDescriptionPairArticle : Article
        {
            private SimDescription.NameProxy mSimDescriptionA;
            private SimDescription.NameProxy mSimDescriptionB;

            private SimDescriptionPairArticle()
            {
            }

            public SimDescriptionPairArticle(NewsTuning.ArticleTuning articleTuning, SimDescription simDescriptionA,
                SimDescription simDescriptionB)
                : base(articleTuning)
            {
                mSimDescriptionA = simDescriptionA.GetNameProxy();
                mSimDescriptionB = simDescriptionB.GetNameProxy();
            }

            public override string GetHeadline()
            {
                return LocalizeArticle(mHeadlineKey, mSimDescriptionA, mSimDescriptionB);
            }

            public override string GetBody()
            {
                return LocalizeArticle(mBodyKey, mSimDescriptionA, mSimDescriptionB);
            }
        }

        /// <summary>
        /// Article about one sim plus a line of text, such as a household name or job title.
        /// </summary>
        private class SimDescriptionStringArticle : Article
        {
            private SimDescription.NameProxy mSimDescription;
            private string mText;

            private SimDescriptionStringArticle()
            {
            }

            public SimDescriptionStringArticle(NewsTuning.ArticleTuning articleTuning, SimDescription simDescription, string text)
                : base(articleTuning)
            {
                mSimDescription = simDescription.GetNameProxy();
                mText = text;
            }

            public override string GetHeadline()
            {
                return LocalizeArticle(mSimDescription, mHeadlineKey, mSimDescription, mText);
            }

            public override string GetBody()
            {
                return LocalizeArticle(mSimDescription, mBodyKey, mSimDescription, mText);
            }
        }

        /// <summary>
        /// Article whose only parameter is a line of text fixed at creation.
        /// </summary>
        private class StringArticle : Article
        {
            private string mText;

            private StringArticle()
            {
            }

            public StringArticle(NewsTuning.ArticleTuning articleTuning, string text)
                : base(articleTuning)
            {
                mText = text;
            }

            public override string GetHeadline()
            {
                return LocalizeArticle(mHeadlineKey, mText);
            }

            public override string GetBody()
            {
                return LocalizeArticle(mBodyKey, mText);
            }
        }

        /// <summary>
        /// Keeps a reference to the Lot rather than its name, so the name is read each time the
        /// text is built.
        /// </summary>
        private class HotSpotArticle : Article
        {
            private Lot mLot;

            private HotSpotArticle()
            {
            }

            public HotSpotArticle(NewsTuning.ArticleTuning articleTuning, Lot lot)
                : base(articleTuning)
            {
                mLot = lot;
            }

            public override string GetHeadline()
            {
                return LocalizeArticle(mHeadlineKey, mLot.Name);
            }

            public override string GetBody()
            {
                return LocalizeArticle(mBodyKey, mLot.Name);
            }

            /// <summary>
            /// Each render tells meta autonomy that a player sim read about this hot spot.
            /// </summary>
            public override void OnRenderPage()
            {
                base.OnRenderPage();
                MetaAutonomyManager.AddNotificationForHotSpot(mLot, HotSpotNotification.PlayerSimReadNewspaperArticle);
            }
        }
        #endregion

        /// <summary>
        /// Private, so within this class the only creation is in StaticInitialize.
        /// </summary>
        private News()
        {
        }

        private void Initialize()
        {
        }

        /// <summary>
        /// Setting the day to -1 and the edition to null makes the next publish check build a new
        /// edition.
        /// </summary>
        private void Shutdown()
        {
            mLatestEdition = null;
            mCurrentEvents = null;
            mCurrentDay = -1;
        }

        /// <summary>
        /// Returns null when no row has this name or when the chosen row's factory rejects the
        /// data.
        /// </summary>
        private static Article GetArticle(string name, object data)
        {
            NewsTuning.ArticleTuning tuning = sNewsTuning.GetArticle(name);
            if (tuning == null)
            {
                return null;
            }

            Article article = tuning.Instantiate(data);
            if (article == null)
            {
                return null;
            }

            return article;
        }

        /// <summary>
        /// Publishing first turns the events queued on earlier days into their edition before this
        /// one is added, so this event waits for the following edition.
        /// </summary>
        private void ReportNewsInternal(string name, object data)
        {
            PublishNewsIfAppropriate();
            Article article = GetArticle(name, data);
            if (article == null)
            {
                return;
            }

            if (mCurrentEvents == null)
            {
                mCurrentEvents = new List<Article>();
            }

            mCurrentEvents.Add(article);
        }

        private Edition GetLatestEditionInternal()
        {
            PublishNewsIfAppropriate();
            return mLatestEdition;
        }

        private void PublishNewsIfAppropriate()
        {
            // The sim time is truncated to whole days: 2.7 days counts as day 2. Only a later day,
            // or a missing edition, triggers a rebuild.
            int currentDay = (int)SimClock.ConvertFromTicks(SimClock.CurrentTime().Ticks, TimeUnit.Days);
            if (currentDay > mCurrentDay || mLatestEdition == null)
            {
                PublishNewsInternal(currentDay);
            }
        }

        /// <summary>
        /// Consumes the queue; the Edition constructor accepts a null list and then builds from
        /// filler alone.
        /// </summary>
        private void PublishNewsInternal(int currentDay)
        {
            mLatestEdition = new Edition(mCurrentEvents);
            mCurrentEvents = null;
            mCurrentDay = currentDay;
        }

        private void ForceAddArticleToLatestEdition(Article article)
        {
            int currentDay = (int)SimClock.ConvertFromTicks(SimClock.CurrentTime().Ticks, TimeUnit.Days);
            // Unlike PublishNewsIfAppropriate, any change of day, including to an earlier one,
            // rebuilds the edition before the article is appended.
            if (currentDay != mCurrentDay || mLatestEdition == null)
            {
                PublishNewsInternal(currentDay);
            }

            List<Article> articles = new List<Article>();
            articles.Add(article);
            // The forced article lands after all sections of the edition, not inside its own
            // category.
            mLatestEdition.AddMoreArticles(articles);
        }

        /// <summary>
        /// Drops the queue and the edition but keeps mCurrentDay. Because the edition is now null,
        /// the next request or report builds a fresh one.
        /// </summary>
        private void ClearAllArticles()
        {
            if (mCurrentEvents != null)
            {
                mCurrentEvents.Clear();
                mCurrentEvents = null;
            }

            mLatestEdition = null;
        }
    }
}
