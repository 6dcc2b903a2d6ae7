using System;
using System.Xml;

namespace telneno
{
    public static class XmlHelper
    {
        /// <summary>
        /// The node at sXPath under oParent; throws an exception naming sName when it is missing.
        /// </summary>
        public static XmlNode GetNode(XmlNode oParent, string sXPath, string sName)
        {
            XmlNode oNode = oParent.SelectSingleNode(sXPath);
            if (oNode == null)
            {
                throw new XmlException(string.Format("Node {0} not found ({1})", sName, sXPath));
            }
            return oNode;
        }
    }
}
