namespace telneno.MUpdater
{
    /// <summary>
    /// Tells the updater that update checks are always allowed.
    /// </summary>
    public class AlwaysOnUpdaterEnabler
    {
        public bool IsEnabled
        {
            get { return true; }
        }
    }
}
