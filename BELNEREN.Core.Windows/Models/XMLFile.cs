/*
 * Reads and edits key/value settings in an XML document whose entries are elements with "key" and
 * "value" attributes. The document comes either from a file path, loaded through the FileName
 * setter, or from a content string, in which case there is no file to save to. GetValue searches
 * the whole tree. SetValue changes only direct children of the root and writes the file at once.
 * SetValue2 also descends into child nodes but writes nothing, so Save must follow it.
 */
using BELNEREN.Core.Extensions;
using System;
using System.Xml;

namespace BELNEREN.Core.Windows.Models
{
    public class XMLFile
    {
        private XmlDocument xmlDocument;
        private string filename = "";

        /// <summary>
        /// A path takes precedence over content. If both are empty, xmlDocument stays null and must
        /// be given through FileName before values are read or set.
        /// </summary>
        public XMLFile(string filePath = null, string fileContent = null)
        {
            if (!filePath.IsEmpty())
            {
                FileName = filePath;
                return;
            }

            if (!fileContent.IsEmpty())
            {
                xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(fileContent);
                return;
            }

            xmlDocument = null;
        }

        public string GetValue(string itemName)
        {
            foreach (XmlNode node in xmlDocument.DocumentElement.ChildNodes)
            {
                string val = TryGetValue(node, itemName);
                if (!string.IsNullOrEmpty(val))
                    return val;
            }            

            return string.Empty;
        }

        /// <summary>
        /// Searches depth-first. A node whose key matches, ignoring case and surrounding spaces,
        /// returns its trimmed value; otherwise children are searched in order, and the first
        /// non-empty result wins. For example, key=" Port " matches itemName "port". A match with
        /// an empty value counts as not found, so the search goes on.
        /// </summary>
        private string TryGetValue(XmlNode node, string keyName)
        {
            if (node == null)
                return string.Empty;

            var val = node.Attributes?["key"]?.Value?.Trim()?.ToLower();
            if (val == keyName.Trim().ToLower())
                return node.Attributes["value"].Value.Trim();

            if (node.HasChildNodes)
            {
                foreach (XmlNode child in node.ChildNodes)
                {
                    string childVal = TryGetValue(child, keyName);
                    if (!string.IsNullOrEmpty(childVal))
                        return childVal;
                }
            }

            return string.Empty;
        }

        public void SetValue(string itemName, string value)
        {
            foreach (XmlNode node in xmlDocument.DocumentElement.ChildNodes)
            {
                try
                {
                    // A node lacking a key or value attribute throws here, and the empty catch
                    // skips it.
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
            // The file is written even when no key matched; an instance made from content has no
            // file.
            if (!FileName.IsEmpty()) xmlDocument.Save(FileName);
        }
        public void SetValue2(XmlNodeList nodes, string itemName, string value)
        {
            if (nodes == null)
                nodes = xmlDocument.DocumentElement.ChildNodes;
            foreach (XmlNode node in nodes)
            {
                try
                {
                    // The return ends only the current level's loop; after a recursive call, the
                    // caller keeps checking its remaining nodes.
                    if (node.Attributes["key"] != null && node.Attributes["key"].Value.Trim().ToLower() == itemName.Trim().ToLower())
                    {
                        node.Attributes["value"].Value = value.Trim();
                        return;
                    }
                    else
                        if (node.ChildNodes.Count > 0)
                        SetValue2(node.ChildNodes, itemName, value);
                }
                catch
                {
                }
            }
        }
        public void Save()
        {
            // After saving, the document is reloaded from the file so the one in memory matches
            // what was written.
            xmlDocument.Save(FileName);
            xmlDocument = GetXMLDoc();
        }
        public XmlDocument GetXMLDoc()
        {
            XmlDocument xmldoc = new XmlDocument();
            try
            {
                // Load failures are not handled here; they reach the caller.
                xmldoc.Load(FileName);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return xmldoc;
        }
        public string FileName
        {
            get
            {
                return filename;
            }
            set
            {
                // Assigning a path loads that file immediately, replacing any document held
                // before.
                filename = value;
                xmlDocument = GetXMLDoc();
            }
        }
    }
}
