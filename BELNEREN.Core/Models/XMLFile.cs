using System;
using System.Linq;
using System.Xml;
using BELNEREN.Core.Extensions;

namespace BELNEREN.Core.Models
{
    public class XMLFile
    {
        private XmlDocument xmlDocument = null;
        private string filename = "";

        //Initialising XML file. you can either pass XML contents to it or file path. 
        public XMLFile(string filePath = null, string fileContent = null)
        {
            // A file path wins over content. Setting FileName loads the file right away, so a
            // missing or malformed file throws here.
            if (!filePath.IsEmpty())
            {
                FileName = filePath;
            }
            else if (!fileContent.IsEmpty())
            {
                xmlDocument = new XmlDocument();
                // A null resolver stops the loaded XML from pulling in external entities or DTDs.
                xmlDocument.XmlResolver = null;
                xmlDocument.LoadXml(fileContent);
            }
            else
            {
                // With neither a path nor content, the document stays null and every read or write
                // will throw.
                xmlDocument = null;
            }
        }


        /// <summary>
        /// Give the name of the Item you wish to read
        /// method will go through the XMLDocument searching for your given node name 
        /// will return string value of the node
        /// </summary>
        /// <param name="itemName"> </param>
        public string GetValue(string itemName)
        {
            // Only the first match is returned, searching depth-first under the root. A key whose
            // value is empty is skipped, so the search goes on past it.
            var nodeList = xmlDocument.DocumentElement.ChildNodes;
            foreach (XmlNode node in nodeList)
            {
                string retv = TryGetValue(node, itemName);
                if (!string.IsNullOrEmpty(retv)) return retv;
            }
            return string.Empty;
        }

        string TryGetValue(XmlNode node, string keyName)
        {
            if (node == null) return String.Empty;
            // Keys are compared without regard to case or surrounding whitespace. A node whose key
            // matches but has no value attribute throws.
            if (node.Attributes?["key"]?.Value?.Trim()?.ToLower() == keyName.Trim().ToLower())
            {
                return node.Attributes["value"].Value.Trim();
            }
            else
            {
                if (node.HasChildNodes)
                {
                    foreach (XmlNode cnode in node.ChildNodes)
                    {
                        string retv = TryGetValue(cnode, keyName);
                        if (!string.IsNullOrEmpty(retv)) return retv;
                    }
                }
                return String.Empty;
            }

        }

        /// <summary>
        /// for setting values of the nodes you can use this.
        /// This method will check for the nodes with the itemName with the passed value.
        /// writes back the setting to the file and does not return anything.
        /// </summary>
        /// <param name="itemName">itemName : name of the node</param>
        /// <param name="value">value : value of the node</param>
        public void SetValue(string itemName, string value)
        {
            // Only direct children of the root are searched, and only the first match is changed.
            // Nodes without a key or value attribute are skipped by the empty catch.
            var nodeList = xmlDocument.DocumentElement.ChildNodes;
            foreach (XmlNode node in nodeList)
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
            // Writes to disk even when no key matched; an instance made from content has no file.
            if (!FileName.IsEmpty()) xmlDocument.Save(FileName);
        }

        /// <summary>
        /// Walks nested nodes, starting at the root's children when nodes is null. It does not
        /// save; call Save afterwards.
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
                    if (node.Attributes["key"] != null)
                    {
                        if (node.Attributes["key"].Value.Trim().ToLower() == itemName.Trim().ToLower())

                        {
                            node.Attributes["value"].Value = value.Trim();
                            // This break stops only the current level; a match does not stop the
                            // recursion already started in sibling subtrees.
                            break;
                        }
                    }
                    if (node.ChildNodes.Count > 0)
                    {
                        SetValue2(node.ChildNodes, itemName, value);
                    }
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Used to save the XMLDocument. update the values of Nodes if you are using GetValue/ SetValue Methods.
        /// </summary>
        public void Save()
        {
            xmlDocument.Save(FileName);
            // Reloads from disk after saving, so the in-memory document always matches what was
            // written.
            xmlDocument = GetXMLDoc();
        }

        /// <summary>
        /// This method will reload the XMLdocoment with the updated values from the given file. 
        /// </summary>
        /// <returns></returns>
        public XmlDocument GetXMLDoc()
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try
            {
                doc.Load(FileName);
            }
            catch (Exception exp)
            {
                throw exp;
            }
            return doc;
        }

        /// <summary>
        /// Property of the object. used to read XML document from a given file
        /// This is initial step to read the file. 
        /// </summary>
        public string FileName
        {
            get { return filename; }
            set
            {
                filename = value;
                // Assigning a name loads that file at once and replaces any document already in
                // memory.
                xmlDocument = GetXMLDoc();
            }
        }

    }
}
