namespace telneno.KineChain
{
    public static class KineChainDeviceManager
    {
        /// <summary>
        /// Indexes of the device images in the main form's image list.
        /// </summary>
        public enum MenuImageKey
        {
            Main = 4,   // KCU
            Sub = 6     // ACM
        }
    }
}
