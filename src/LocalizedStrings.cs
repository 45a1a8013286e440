namespace Symmetry_You
{
    /// <summary>
    /// Provides access to string resources.
    /// </summary>

    public class LocalizedStrings
    {
        /// <summary>
        /// One shared AppResources instance serves every binding made through the LocalizedStrings
        /// resource.
        /// </summary>
        private static AppResources localizedResources = new AppResources();

        public LocalizedStrings()
        {
        }

        public AppResources LocalizedResources { get { return localizedResources; } }
    }
}
