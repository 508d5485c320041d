namespace WELNEVEL.SystemEx
{
    /// <summary>
    /// One instance of T for the whole program.
    /// </summary>
    public class Singleton<T> where T : new()
    {
        /// <summary>
        /// Made once per T and never replaced, so every caller shares its state.
        /// </summary>
        private static readonly T instance = new T();

        /// <summary>
        /// The instance of T.
        /// </summary>
        public static T Instance { get { return instance; } }
    }
}
