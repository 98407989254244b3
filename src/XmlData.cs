/*
 * Wraps one XmlDocument, addressed with slash-separated element paths evaluated from the document
 * node, so a path starts with the root element's name. The building side starts from an empty
 * root, creates any missing elements along a path, then sets attributes or child text. The reading
 * side parses a response string and turns an element's attributes into a ServiceMsgHead, its
 * children into a name-to-text dictionary, repeated child records into a DataTable with nested
 * tables for nested lists, or its text into a page total. The readers catch and log their own
 * exceptions and return a default, partial or null result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Data;
using ToolsLibrary;

namespace BizComm
{
    class XmlData
    {
        private XmlDocument m_oDocumentData = null;

        private XmlDocument XmlDocumentData
        {
            get { return m_oDocumentData; }
        }

        public XmlData(Encoding encode, string root)
        {
            m_oDocumentData = new XmlDocument();
            // The declaration names encode.BodyName, so UTF-8 writes encoding="utf-8". The
            // document starts as just an empty root element.
            m_oDocumentData.LoadXml(string.Format(@"<?xml version=""1.0"" encoding=""{0}"" ?><{1}></{1}>", encode.BodyName, root));
        }

        public XmlData(string xml)
        {
            m_oDocumentData = new XmlDocument();
            m_oDocumentData.LoadXml(xml);
        }

        public string GetXmlString()
        {
            // The document's InnerXml includes the declaration, so the returned text carries the
            // encoding name set above.
            return m_oDocumentData.InnerXml;
        }

        public void InserNode_Attribute(string path, Dictionary<string, string> attribute)
        {
            // Leading and trailing slashes are dropped, so "/a/b/" and "a/b" address the same
            // element.
            path = path.Trim(new char[] { '/' });
            if (path != null && path.Length > 0)
            {
                string[] nodes = path.Split(new char[] { '/' });
                if (nodes.Length > 0)
                {
                    string newpath = "";
                    foreach (string tmp in nodes)
                    {
                        // newpath holds the segments already walked, each ending in a slash. For
                        // "tpme/req", "tpme" is found as the root, then "tpme/req" is looked up
                        // and created under "tpme" if missing.
                        XmlNode xmlnode = m_oDocumentData.SelectSingleNode(newpath + tmp);
                        if (xmlnode == null)
                        {
                            XmlElement element = m_oDocumentData.CreateElement(tmp);
                            if (!string.IsNullOrEmpty(newpath) && newpath.Trim(new char[] { '/' }).Length > 0)
                            {
                                m_oDocumentData.SelectSingleNode(newpath.Trim(new char[] { '/' })).AppendChild(element);
                            }
                            else
                            {
                                // Only a missing first segment reaches this branch, and it is
                                // appended directly beneath the document element.
                                m_oDocumentData.DocumentElement.AppendChild(element);
                            }
                        }

                        newpath += tmp;
                        newpath += "/";
                    }
                }

                XmlNode node = m_oDocumentData.SelectSingleNode(path);
                if (node != null)
                {
                    XmlElement ele = (XmlElement)node;
                    if (attribute != null)
                    {
                        foreach (string name in attribute.Keys)
                        {
                            string val = ele.GetAttribute(name);
                            // GetAttribute returns an empty string for an absent attribute, so
                            // both absent and empty attributes go through SetAttribute; either
                            // branch ends with the new value.
                            if (val != null && val.Length > 0)
                            {
                                ele.Attributes[name].Value = attribute[name];
                            }
                            else
                            {
                                ele.SetAttribute(name, attribute[name]);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the path like InserNode_Attribute, then adds or overwrites one child element per
        /// dictionary entry, with text from the value's ToString. A null or empty dictionary does
        /// nothing, and a null value throws.
        /// </summary>
        public void InserNodes_InnerText(string path, Dictionary<string, object> newnodes)
        {
            if (newnodes != null && newnodes.Count > 0)
            {
                path = path.Trim(new char[] { '/' });
                if (path != null && path.Length > 0)
                {
                    string[] nodes = path.Split(new char[] { '/' });
                    if (nodes.Length > 0)
                    {
                        string newpath = "";
                        foreach (string tmp in nodes)
                        {
                            XmlNode xmlnode = m_oDocumentData.SelectSingleNode(newpath + tmp);
                            if (xmlnode == null)
                            {
                                XmlElement element = m_oDocumentData.CreateElement(tmp);
                                // Unlike InserNode_Attribute there is no fallback to the document
                                // element, so the first segment must already exist (callers pass
                                // the root name first).
                                m_oDocumentData.SelectSingleNode(newpath.Trim(new char[] { '/' })).AppendChild(element);
                            }

                            newpath += tmp;
                            newpath += "/";
                        }
                    }

                    foreach (string name in newnodes.Keys)
                    {
                        string newxmlpath = string.Format("{0}/{1}", path, name);

                        XmlNode xmlnode = m_oDocumentData.SelectSingleNode(newxmlpath);
                        if (xmlnode == null)
                        {
                            XmlElement element = m_oDocumentData.CreateElement(name);
                            element.InnerText = newnodes[name].ToString();
                            m_oDocumentData.SelectSingleNode(path).AppendChild(element);
                        }
                        else
                        {
                            xmlnode.InnerText = newnodes[name].ToString();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads three attributes of the element at path. RetCode is -1 when the code is missing or
        /// not a long, and RetMessage is then left unset; MsgName is read in both cases. A missing
        /// element returns a ServiceMsgHead with its defaults.
        /// </summary>
        public ServiceMsgHead GetRespHeadInfo(string path, string retcodekey, string errmessagekey, string name)
        {
            ServiceMsgHead t = new ServiceMsgHead();

            try
            {
                XmlNode node = m_oDocumentData.SelectSingleNode(path);
                if (node != null)
                {
                    XmlElement dtNode = (XmlElement)node;

                    string ErrCodeString = dtNode.GetAttribute(retcodekey);

                    long ErrorCode = -1;
                    if (!long.TryParse(ErrCodeString, out ErrorCode))
                    {
                        t.RetCode = -1;
                    }
                    else
                    {
                        t.RetCode = ErrorCode;
                        t.RetMessage = dtNode.GetAttribute(errmessagekey);
                    }

                    t.MsgName = dtNode.GetAttribute(name);
                }
            }
            catch (Exception x)
            {
                Logger.wirte(MsgType.Error, x.Message);
            }

            return t;
        }

        /// <summary>
        /// Returns each direct child of the element as name-to-InnerText, so an element with nested
        /// children gives the concatenated text of all of them. A missing element gives an empty
        /// dictionary.
        /// </summary>
        public MyDictionary<string, object> GetNodes_Dir(string path)
        {
            MyDictionary<string, object> t = new MyDictionary<string, object>();

            try
            {
                XmlNode node = m_oDocumentData.SelectSingleNode(path);
                if (node != null && node.ChildNodes != null)
                {
                    foreach (XmlNode nodechild in node.ChildNodes)
                    {
                        t.Add(nodechild.Name, nodechild.InnerText);
                    }
                }
            }
            catch (Exception x)
            {
                Logger.wirte(MsgType.Error, x.Message);
            }

            return t;
        }

        /// <summary>
        /// Each child of the element at path that has children becomes one row. Columns are named
        /// after the children of the first such record and typed object. A field with one text
        /// child stores its text, while a field holding element children becomes a nested table
        /// read from that row's own path. A missing element gives an empty table, and any exception
        /// makes the result null.
        /// </summary>
        public DataTable GetNodes_Table(string path)
        {
            DataTable retTable = null;

            try
            {
                retTable = new DataTable();

                XmlNode node = m_oDocumentData.SelectSingleNode(path);
                if (node != null && node.ChildNodes != null)
                {
                    foreach (XmlNode nodesecond in node.ChildNodes)
                    {
                        if (nodesecond.ChildNodes != null && nodesecond.ChildNodes.Count > 0)
                        {
                            // Columns come from the first record only; records are expected to
                            // share its field order.
                            if (retTable.Columns.Count <= 0)
                            {
                                foreach (XmlNode nodechild in nodesecond.ChildNodes)
                                {
                                    retTable.Columns.Add(nodechild.Name, typeof(object));
                                }
                            }

                            // Nested lists are looked up under this row's own position among its namesakes.
                            int iRow = nodesecond.SelectNodes("preceding-sibling::" + nodesecond.Name).Count + 1;
                            List<object> items = new List<object>();
                            foreach (XmlNode nodechild in nodesecond.ChildNodes)
                            {
                                if (nodechild.HasChildNodes)
                                {
                                    if (nodechild.ChildNodes.Count == 1)
                                    {
                                        if (nodechild.ChildNodes[0].HasChildNodes)
                                        {
                                            // Example: path "r/rep/list", the second "item" record
                                            // and field "sub" give "r/rep/list/item[2]/sub". The
                                            // format places the row number after the record name,
                                            // so each record reads its own nested list.
                                            DataTable tmpChild = this.GetNodes_Table(string.Format("{0}/{1}[{3}]/{2}", path, nodesecond.Name, nodechild.Name, iRow));
                                            items.Add(tmpChild);
                                        }
                                        else
                                        {
                                            // A field whose single child has no children of its
                                            // own, normally a text node, stores its text instead
                                            // of a table.
                                            items.Add(nodechild.InnerText);
                                        }
                                    }
                                    else if (nodechild.ChildNodes.Count > 1)
                                    {
                                        DataTable tmpChild = this.GetNodes_Table(string.Format("{0}/{1}[{3}]/{2}", path, nodesecond.Name, nodechild.Name, iRow));
                                        items.Add(tmpChild);
                                    }
                                }
                                else
                                {
                                    items.Add(nodechild.InnerText);
                                }
                            }

                            // Values are placed by position. A record with fewer fields leaves the
                            // remaining columns empty, and one with more fields throws, which
                            // makes the whole table null.
                            retTable.Rows.Add(items.ToArray());
                        }
                    }
                }
            }
            catch (Exception x)
            {
                retTable = null;
                Logger.wirte(MsgType.Error, x.Message);
            }

            return retTable;
        }

        /// <summary>
        /// Parses the element's text as the total record count: unparsable text gives 0, a missing
        /// element leaves the DataPageInfo default, and an exception returns null.
        /// </summary>
        public DataPageInfo GetPageInfo(string path)
        {
            DataPageInfo info = new DataPageInfo();

            try
            {
                XmlNode node = m_oDocumentData.SelectSingleNode(path);
                if (node != null)
                {
                    long TotalNums = 0;
                    if (!long.TryParse(node.InnerText, out TotalNums))
                    {
                        TotalNums = 0;
                    }

                    info.m_lTotalNum = TotalNums;
                }
            }
            catch (Exception x)
            {
                info = null;
                Logger.wirte(MsgType.Error, x.Message);
            }

            return info;
        }

    }
}
