// Stand-in for the engine UI's holder of one shared instance of a UI model.
namespace Sims3.UI
{
    // One shared instance of a UI model, made when first asked for.
    public static class AQASingleton<T> where T : class, new()
    {
        private static T sInstance;

        public static T Instance
        {
            get
            {
                if (sInstance == null)
                {
                    sInstance = new T();
                }
                return sInstance;
            }
        }
    }
}
