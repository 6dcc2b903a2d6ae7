namespace telneno.SystemConfigApp.Properties
{
    /// <summary>
    /// The application's images (Resources.resx), looked up by name.
    /// </summary>
    internal static class Resources
    {
        private static System.Resources.ResourceManager s_oResourceManager;

        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (s_oResourceManager == null)
                {
                    s_oResourceManager = new System.Resources.ResourceManager("telneno.SystemConfigApp.Properties.Resources", typeof(Resources).Assembly);
                }
                return s_oResourceManager;
            }
        }
    }
}
