namespace JALVONEX.Misc
{
    /// <summary>
    /// One lazily created instance per type, reached through Get().
    /// </summary>
    public class Singleton<T> where T : class, new()
    {
        private static T s_Instance;

        public static T Get()
        {
            if (s_Instance == null)
            {
                s_Instance = new T();
            }
            return s_Instance;
        }
    }
}
