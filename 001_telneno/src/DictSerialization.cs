/*
 * Converts string-keyed dictionaries to and from a small XML format under a fixed root element, in
 * one of three layouts: one child element per entry, one data element with an attribute per entry,
 * or several collection elements each tagged with an id attribute. Values are written with
 * ToString, so every value comes back as a string and a null value comes back as an empty string.
 * A round trip needs the same layout flag on both sides. The readers ignore DTDs and resolve no
 * external resources.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace telneno
{
    public static class DictSerialization
    {
        private const string XML_ROOT_TAG = "xmlroot";
        private const string COLLECTION_TAG = "collection";
        private const string DATA_TAG = "data";

        /// <summary>
        /// Holds each outer dictionary key as text; on reading it is converted back to the key
        /// type.
        /// </summary>
        private const string COLLECTION_ID_ATTR = "id";

        //Multiple Collections
        public static string SerializeCollection<T>(IDictionary<T, IDictionary<string, object>> cData)
        {
            //Write
            using (StringWriter oStringW = new StringWriter())
            {
                using (XmlTextWriter oXmlW = new XmlTextWriter(oStringW))
                {
                    //Start
                    oXmlW.WriteStartDocument();
                    oXmlW.WriteStartElement(XML_ROOT_TAG);

                    //Values
                    foreach (KeyValuePair<T, IDictionary<string, object>> collection in cData)
                    {
                        oXmlW.WriteStartElement(COLLECTION_TAG);
                        // The outer key is written with ToString, so the key type must convert
                        // back from that text for DeserializeCollection; for example, an int key 7
                        // becomes id="7".
                        oXmlW.WriteAttributeString(COLLECTION_ID_ATTR, collection.Key.ToString());
                        foreach (KeyValuePair<string, object> val in collection.Value)
                        {
                            // Each entry key becomes an element name, so keys must be usable as
                            // XML names; a null value yields an empty element.
                            oXmlW.WriteElementString(val.Key, val.Value?.ToString());
                        }
                        oXmlW.WriteEndElement();
                    }                    

                    //End
                    oXmlW.WriteEndElement();
                    oXmlW.WriteEndDocument();
                    oXmlW.Flush();
                    // Both writers are flushed before the StringWriter is read, so the returned
                    // text includes everything written.
                    oStringW.Flush();

                    return oStringW.ToString();
                }
            }
        }

        public static string Serialize(IDictionary<string, object> cData, bool bUseAttributes = false)
        {
            //Write
            using (StringWriter oStringW = new StringWriter())
            {
                using (XmlTextWriter oXmlW = new XmlTextWriter(oStringW))
                {
                    //Start
                    oXmlW.WriteStartDocument();
                    oXmlW.WriteStartElement(XML_ROOT_TAG);

                    //Values
                    if (bUseAttributes)
                    {
                        // In attribute layout all entries sit on one data element, each key
                        // becoming an attribute name.
                        oXmlW.WriteStartElement(DATA_TAG);
                        foreach (KeyValuePair<string, object> val in cData)
                        {
                            oXmlW.WriteAttributeString(val.Key, val.Value?.ToString());
                        }
                        oXmlW.WriteEndElement();
                    }
                    else
                    {
                        foreach (KeyValuePair<string, object> val in cData)
                        {
                            oXmlW.WriteElementString(val.Key, val.Value?.ToString());
                        }
                    }

                    //End
                    oXmlW.WriteEndElement();
                    oXmlW.WriteEndDocument();
                    oXmlW.Flush();
                    oStringW.Flush();

                    return oStringW.ToString();
                }
            }
        }

        public static IDictionary<T, IDictionary<string, object>> DeserializeCollection<T>(string sData)
        {
            using (StringReader oStringR = new StringReader(sData))
            {
                using (XmlTextReader oXmlR = new XmlTextReader(oStringR))
                {
                    // Document type declarations are skipped rather than processed, and with no
                    // resolver no external resource is fetched.
                    oXmlR.DtdProcessing = DtdProcessing.Ignore;
                    oXmlR.XmlResolver = null;

                    var cValues = new Dictionary<T, IDictionary<string, object>>();

                    //Read 
                    while (oXmlR.Read())
                    {
                        // Only collection start elements are handled; every other node, including
                        // the root, is passed over.
                        if (oXmlR.Name == COLLECTION_TAG && oXmlR.NodeType == XmlNodeType.Element)
                        {
                            //Get id
                            if(!oXmlR.MoveToAttribute(COLLECTION_ID_ATTR))
                            {
                                throw new Exception("Collection does not contain id attribute.");
                            }
                            // The id is read as text and converted to T. A string key is used
                            // directly; any other type goes through Convert.ChangeType, so "7"
                            // becomes int 7, and text that cannot convert raises an exception.
                            object oId = oXmlR.ReadContentAsObject();
                            T key = oId is T ? (T)oId : (T)Convert.ChangeType(oId, typeof(T));

                            //Create inner collection
                            if (!cValues.TryGetValue(key, out IDictionary<string, object> oInnerDictionary))
                            {
                                oInnerDictionary = new Dictionary<string, object>();
                                cValues.Add(key, oInnerDictionary);
                            }

                            //Get values
                            while (oXmlR.Read() && (oXmlR.Name != COLLECTION_TAG || oXmlR.NodeType != XmlNodeType.EndElement))
                            {
                                if (oXmlR.NodeType == XmlNodeType.Element)
                                {
                                    oInnerDictionary[oXmlR.Name] = oXmlR.ReadString();
                                }
                            }
                        }
                    }

                    return cValues;
                }
            }
        }

        /// <summary>
        /// bUseAttributes must match the flag used when serializing. True reads every attribute of
        /// each element under the root; false reads each element's text.
        /// </summary>
        public static IDictionary<string, object> Deserialize(string sData, bool bUseAttributes = false)
        {
            using (StringReader oStringR = new StringReader(sData))
            {
                using (XmlTextReader oXmlR = new XmlTextReader(oStringR))
                {
                    oXmlR.DtdProcessing = DtdProcessing.Ignore;
                    oXmlR.XmlResolver = null;

                    // If no root element is found, the skip loop reaches the end of input, the
                    // read loop never runs and the result is empty.
                    var cValues = new Dictionary<string, object>();

                    //Advance reader until xml root
                    while (oXmlR.Read() && (oXmlR.Name != XML_ROOT_TAG || oXmlR.NodeType != XmlNodeType.Element)) { }

                    //Read Data
                    while (oXmlR.Read() && (oXmlR.Name != XML_ROOT_TAG || oXmlR.NodeType != XmlNodeType.EndElement))
                    {
                        if (oXmlR.NodeType == XmlNodeType.Element)
                        {
                            // When an attribute or element name repeats, the last occurrence wins.
                            if (bUseAttributes) { while (oXmlR.MoveToNextAttribute()) { cValues[oXmlR.Name] = oXmlR.Value; } }
                            else { cValues[oXmlR.Name] = oXmlR.ReadString(); }
                        }
                    }

                    return cValues;
                }
            }
        }
    }    
}
