using System.Drawing;

namespace telneno.MUpdater.OnDemand
{
    /// <summary>
    /// What the updater's windows show: the application's icon and name. A quiet check shows none.
    /// </summary>
    public class OnDemandUIFactory
    {
        public readonly Icon? m_oIcon;
        public readonly string m_sAppName;

        public OnDemandUIFactory(Icon? oIcon, string sAppName)
        {
            m_oIcon = oIcon;
            m_sAppName = sAppName;
        }
    }
}
