using PicturePassword.Resources;

namespace PicturePassword
{
    /// <summary>
    /// Provides access to string resources.
    /// </summary>
    public class LocalizedStrings
    {
        /// <summary>
        /// A single static instance is shared by every LocalizedStrings object, so all bindings
        /// read the same resources.
        /// </summary>
        private static AppResources _localizedResources = new AppResources();

        public AppResources LocalizedResources { get { return _localizedResources; } }
    }
}
