/*
 * Keeps one XmlDocument and an open mode in static fields that every call shares, so openDocument
 * must run first and sets which later calls work. In READ mode only getElement succeeds; in WRITE
 * or WRITE_NEW mode writeElement edits the in-memory tree and saveDocument writes it out. Every
 * method reports success as 0 and failure as -1.
 */
using System;

using System.Xml;

namespace XMLHelper
{
    public static class XMLHelper
    {
        /// <summary>
        /// READ loads an existing file, WRITE loads one if it can and otherwise starts empty, and
        /// WRITE_NEW always starts with an empty document.
        /// </summary>
        public enum OpenMethod
        {
            READ,
            WRITE,
            WRITE_NEW
        };

        private static XmlDocument _doc;
        private static OpenMethod _method = OpenMethod.READ;

        /// <summary>
        /// The mode and a fresh empty document are set before loading, so they stay in place even
        /// when a READ load fails and -1 is returned.
        /// </summary>
        public static int openDocument(string filename, OpenMethod method)
        {
            _method = method;

            _doc = new XmlDocument();
            if (_method == OpenMethod.READ)
            {
                try
                {
                    _doc.Load(filename);
                }
                catch (Exception)
                {
                    return -1;
                }
            }
            else
            {
                // In WRITE mode a missing or unreadable file is ignored and editing starts from
                // the empty document, so the result is still 0.
                try
                {
                    if (_method == OpenMethod.WRITE)
                    {
                        _doc.Load(filename);
                    }
                }
                catch (Exception)
                {
                }
            }

            return 0;
        }

        /// <summary>
        /// root is an XPath run against the document and element an XPath run against the first
        /// node it matches. On any failure -1 is returned and value keeps what the caller passed
        /// in.
        /// </summary>
        public static int getElement(string root, string element, ref string value)
        {
            if (_method != OpenMethod.READ)
            {
                return -1;
            }

            XmlNode rootNode = _doc.SelectSingleNode(root);

            if (rootNode == null)
            {
                return -1;
            }

            XmlNode node = rootNode.SelectSingleNode(element);

            if (node == null)
            {
                return -1;
            }

            value = node.InnerText;

            return 0;
        }

        /// <summary>
        /// Same lookup as the two-level overload with one more XPath step: root, then child within
        /// it, then element within child.
        /// </summary>
        public static int getElement(string root, string child, string element, ref string value)
        {
            if (_method != OpenMethod.READ)
            {
                return -1;
            }

            XmlNode rootNode = _doc.SelectSingleNode(root);
            if (rootNode == null)
            {
                return -1;
            }

            XmlNode childNode = rootNode.SelectSingleNode(child);
            if (childNode == null)
            {
                return -1;
            }

            XmlNode node = childNode.SelectSingleNode(element);
            if (node == null)
            {
                return -1;
            }

            value = node.InnerText;

            return 0;
        }

        /// <summary>
        /// Unlike getElement, names here are compared exactly with each node's Name rather than run
        /// as XPath. A missing root or element is created, so writing &lt;cfg&gt;/&lt;port&gt; into
        /// an empty document gives &lt;cfg&gt;&lt;port&gt;value&lt;/port&gt;&lt;/cfg&gt;.
        /// </summary>
        public static int writeElement(string root, string element, string value)
        {
            if (_method == OpenMethod.READ)
            {
                return -1;
            }

            XmlNode tempNode = null;
            XmlNode newNode = null;
            bool okRoot = false;

            int i;
            for (i = 0; i < _doc.ChildNodes.Count; i++)
            {
                if (_doc.ChildNodes.Item(i).Name == root)
                {
                    tempNode = _doc.ChildNodes.Item(i);
                    okRoot = true;
                    break;
                }
            }

            if (!okRoot)
            {
                tempNode = _doc.CreateElement(root);
                _doc.AppendChild(tempNode);
            }


            bool okElement = false;
            // The loop has no break, so if the root holds several children with the same name, the
            // last one gets the value.
            for (int j = 0; j < tempNode.ChildNodes.Count; j++)
            {
                if (tempNode.ChildNodes.Item(j).Name == element)
                {
                    okElement = true;
                    newNode = tempNode.ChildNodes.Item(j);
                }
            }

            if (!okElement)
            {
                newNode = _doc.CreateElement(element);
                newNode.InnerText = value;
                tempNode.AppendChild(newNode);
            }
            else
            {
                newNode.InnerText = value;
            }

            return 0;
        }

        public static int writeElement(string root, string child, string element, string value)
        {
            if (_method == OpenMethod.READ)
            {
                return -1;
            }

            XmlNode tempNode = null;
            XmlNode newNode = null;
            bool okRoot = false;
            bool okChild = false;

            int i, j;
            // The child search stops at the first match, and tempNode moves from the root down to
            // that child.
            for (i = 0; i < _doc.ChildNodes.Count; i++)
            {
                if (_doc.ChildNodes.Item(i).Name == root)
                {
                    tempNode = _doc.ChildNodes.Item(i);
                    okRoot = true;

                    for (j = 0; j < _doc.ChildNodes.Item(i).ChildNodes.Count; j++)
                    {
                        if (_doc.ChildNodes.Item(i).ChildNodes.Item(j).Name == child)
                        {
                            tempNode = _doc.ChildNodes.Item(i).ChildNodes.Item(j);
                            okChild = true;
                            break;
                        }
                    }
                }
            }

            if (!okRoot)
            {
                tempNode = _doc.CreateElement(root);
                newNode = _doc.CreateElement(child);
                // AppendChild returns the appended node, so tempNode ends on the new child, where
                // element is then written.
                tempNode = _doc.AppendChild(tempNode);
                tempNode = tempNode.AppendChild(newNode);
            }
            else
            {
                // When the root exists but has no such child, tempNode still points at the root,
                // and the new child is appended there.
                if (!okChild)
                {
                    newNode = _doc.CreateElement(child);
                    tempNode = tempNode.AppendChild(newNode);
                }
            }

            bool okElement = false;
            // As in the two-level overload, the last matching element under the child is the one
            // updated.
            for (int k = 0; k < tempNode.ChildNodes.Count; k++)
            {
                if (tempNode.ChildNodes.Item(k).Name == element)
                {
                    newNode = tempNode.ChildNodes.Item(k);
                    okElement = true;
                }
            }

            if (!okElement)
            {
                newNode = _doc.CreateElement(element);
                newNode.InnerText = value;
                tempNode.AppendChild(newNode);
            }
            else
            {
                newNode.InnerText = value;
            }

            return 0;
        }

        public static int saveDocument(string filename)
        {
            try
            {
                // Throwing here reuses the catch below, so a document opened for READ and a failed
                // save both return -1.
                if (_method == OpenMethod.READ)
                {
                    throw new Exception();
                }

                _doc.Save(filename);
                return 0;
            }
            catch (Exception)
            {
                return -1;
            }
        }
    } /* End of class XMLHelper */
} /* End of namespace */
