/*
 * Wraps an XmlDocument loaded either from a file, whose path is kept for saving, or from an XML
 * string. Values live in elements carrying key and value attributes. GetValue and SetValue look
 * only at the root's direct children, while SetValue2 walks the whole tree. Setting FileName
 * reloads the document from disk, and Save writes it out and then reloads it.
 */
using System;
using System.Xml;

namespace Updater.Busineslogic
{
    public class XMLHelper
    {
        private XmlDocument xmlDocument;
        private string filename = "";

        #region Constructors, Save, and GetXMLDoc

        /// <summary>XMLHelper Constructor</summary>
        public XMLHelper()
        {
            // With no document loaded, any lookup or save throws until FileName is set.
            this.xmlDocument = null;
        }
        public XMLHelper(string fileNameOrContent, bool isContent) // File Settings/Config XML
        {
            if(!isContent)
            {
                this.FileName = fileNameOrContent;
            }
            else
            {
                this.xmlDocument = new XmlDocument();
                // A null resolver stops the parser from fetching external DTDs or entities
                // referenced by the string.
                this.xmlDocument.XmlResolver = null;
                this.xmlDocument.LoadXml(fileNameOrContent);
            }
        }

        /// <summary>Opens Settings/Config XML and returns XMLDoc</summary>
        public XmlDocument GetXMLDoc()
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(this.FileName);
            }
            catch (Exception er) { throw er; }
            return doc;
        }

        #endregion

        #region Getting and Setting Singular Values

        /// <summary>
        /// Keys are compared trimmed and case-insensitively, and the first match wins. Children
        /// with no key or value attribute, such as comments, throw inside the loop and are skipped.
        /// A missing key yields an empty string.
        /// </summary>
        public string GetValue(string itemName)
        {
            string value = string.Empty;

            foreach (XmlNode node in xmlDocument.DocumentElement.ChildNodes)
            {

                try
                {
                    if (node.Attributes["key"].Value.Trim().ToLower() == itemName.Trim().ToLower())
                    {
                        value = node.Attributes["value"].Value.Trim();
                        break;
                    }
                }
                catch
                {
                }
            }
            return value;
        }

        /// <summary>
        /// Uses the same matching as GetValue, then saves straight to FileName, even when no key
        /// matched.
        /// </summary>
        public void SetValue(string itemName, string value)
        {
            foreach (XmlNode node in xmlDocument.DocumentElement.ChildNodes)
            {
                try
                {
                    if (node.Attributes["key"].Value.Trim().ToLower() == itemName.Trim().ToLower())
                    {
                        node.Attributes["value"].Value = value.Trim();
                        break;
                    }
                }
                catch
                {
                }
            }
            xmlDocument.Save(this.FileName);
        }

        /// <summary>
        /// Searches recursively; a null list means starting at the root's children. Returning after
        /// a match only ends the current sibling list, so outer levels keep scanning and a key
        /// repeated elsewhere is also set. Changes stay in memory until Save.
        /// </summary>
        public void SetValue2(XmlNodeList nodes, string itemName, string value)
        {
            if (nodes == null)
            {
                nodes = xmlDocument.DocumentElement.ChildNodes;
            }
            foreach (XmlNode node in nodes)
            {
                try
                {
                    if (node.Attributes["key"] != null && node.Attributes["key"].Value.Trim().ToLower() == itemName.Trim().ToLower())
                    {
                        node.Attributes["value"].Value = value.Trim();
                        return;
                    }
                    else
                    {
                        if (node.ChildNodes.Count > 0)
                        {
                            SetValue2(node.ChildNodes, itemName, value);
                        }
                    }
                }
                catch
                {
                }
            }
        }
        public void Save()
        {
            this.xmlDocument.Save(this.FileName);
            this.xmlDocument = GetXMLDoc();
        }
        #endregion

        #region Directly Editable Fields

        public string FileName
        {
            get { return filename; }
            set
            {
                this.filename = value; this.xmlDocument = GetXMLDoc();
            }
        }

        #endregion
    }
}
