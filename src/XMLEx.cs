/*
 * Wraps System.Xml nodes in a lighter Node API. Each Node holds one XmlNode and hands out fresh
 * Node or NodeList wrappers for neighbours, children and XPath results, so callers rarely touch
 * XmlNode directly. The enumerator base turns an underlying node enumeration into one that yields
 * Node wrappers, and both Node and NodeList use it through NodeEnumerator. Lookups and edits
 * report failure by returning null or false, and XPath errors are swallowed. Edit methods rebind
 * the passed-in wrapper to the node the library returns, so the caller's Node stays usable after
 * an insertion or removal.
 */
using System;
using System.IO;
using System.Xml;

namespace ZwXML
{
    /// <summary>
    /// Adapts an enumerator over XmlNode items so each step yields a Node. MoveNext and Reset pass
    /// straight through, so the position is kept by the wrapped enumerator.
    /// </summary>
    public class XmlEnumeratorBase : System.Collections.IEnumerator
    {
        private System.Collections.IEnumerator mItr;

        internal XmlEnumeratorBase(System.Collections.IEnumerator theItr)
        {
            mItr = theItr;
        }

        public object Current
        {
            get
            {
                // A new Node is built on every read of Current, so two reads give distinct
                // wrappers that still compare equal through Node.Equals. Items that are not
                // XmlNode come back as null.
                XmlNode node = mItr.Current as XmlNode;
                return node == null ? null : new Node(node);
            }
        }
        public bool MoveNext()
        {
            return mItr.MoveNext();
        }
        public void Reset()
        {
            mItr.Reset();
        }
    }

    public class NodeEnumerator : XmlEnumeratorBase
    {
        internal NodeEnumerator(System.Collections.IEnumerator et) : 
            base(et) { }
    }

    public class Node : System.Collections.IEnumerable
    {
        /// <summary>
        /// The single wrapped node. Every property reads through it, and the internal setter lets
        /// the edit methods rebind it.
        /// </summary>
        private XmlNode xmlNode;

        internal Node(XmlNode nd)
        {
            xmlNode = nd;
        }
        internal XmlNode XmlNode
        {
            set { xmlNode = value; }
        }

        //
        // Properties
        //
        public XmlNode InnerNode
        {
            get { return xmlNode; }
        }
        public XmlNodeType NodeType
        {
            get { return xmlNode.NodeType; }
        }
        public NodeList ChildNodes
        {
            get { return new NodeList(xmlNode.ChildNodes); }
        }
        public int ChildCount
        {
            get { return xmlNode.ChildNodes.Count; }
        }
        public Node FirstChild
        {
            get { return xmlNode.FirstChild == null ? null : new Node(xmlNode.FirstChild); }
        }
        public Node LastChild
        {
            get { return xmlNode.LastChild == null ? null : new Node(xmlNode.LastChild); }
        }
        public bool HasAttributes
        {
            get { return xmlNode.Attributes != null && xmlNode.Attributes.Count > 0; }
        }
        public Node OwnerNode
        {
            get 
            {
                // The document node and detached nodes have no parent to wrap, so both give null.
                if (XmlNodeType.Document == xmlNode.NodeType || xmlNode.ParentNode == null)
                {
                    return null;
                }
                return new Node(xmlNode.ParentNode); 
            }
        }
        public Document OwnerDocument
        {
            get 
            {
                // in the case of DocumentNode
                if (XmlNodeType.Document == xmlNode.NodeType)
                {
                    return null;
                }
                return new Document(xmlNode.OwnerDocument);
            } 
        }
        public string Name
        {
            get { return xmlNode.Name; }
        }
        public string LocalName
        {
            get { return xmlNode.LocalName; }
        }
        public string NamespaceURI
        {
            get { return xmlNode.NamespaceURI; }
        }
        public string Value
        {
            get { return xmlNode.Value; }
            set { xmlNode.Value = value; }
        }
        public string Content
        {
            get
            {
                // Returns a value only when the node's sole child is a text node. An element
                // holding "abc" gives "abc", while one with no children, or with text plus a child
                // element, gives null. The setter goes through InnerText, which replaces all
                // existing children with one text node.
                XmlNodeList nodelist = xmlNode.ChildNodes;
                // only if this node has only one value
                if (nodelist != null && nodelist.Count == 1 && nodelist[0].Name == "#text")
                    return nodelist[0].Value;
                else
                    return null;
            }
            set { xmlNode.InnerText = value;  }
        }
        public Node NextNode
        {
            get
            {
                if (xmlNode.NextSibling == null)
                    return null;
                else
                    return new Node(xmlNode.NextSibling);
            }
        }
        public Node PrevNode
        {
            get { return xmlNode.PreviousSibling == null ? null : new Node(xmlNode.PreviousSibling); }
        }
        public string XmlText
        {
            get { return xmlNode.OuterXml; }
        }
        public Node this[string name]
        {
            get
            {
                // The string indexer returns the first child element with that name, or null when
                // there is none.
                XmlElement child = xmlNode[name];
                return (child == null ? null : new Node(child));
            }
        }
        public Node this[string name, string ns]
        {
            get
            {
                XmlElement child = xmlNode[name, ns];
                return (child == null ? null : new Node(child));
            }
        }
        public XmlAttributeCollection Attributes
        {
            get { return xmlNode.Attributes; }
        }

        /// <summary>
        /// Equality is identity of the wrapped XmlNode, so separate wrappers over the same node are
        /// equal. GetHashCode uses the same node to stay consistent with this.
        /// </summary>
        public override bool Equals(object obj)
        {
            Node rObj = obj as Node;
            if (rObj == null)
                return false;
            else
                return this.xmlNode == rObj.xmlNode;
        }
        public override int GetHashCode()
        {
            return xmlNode.GetHashCode();
        }
        public override string ToString()
        {
            return xmlNode.ToString();
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return new NodeEnumerator(xmlNode.GetEnumerator());
        }

        /// <summary>
        /// Any XPath exception, such as one from a malformed expression, is swallowed and reported
        /// as null, the same as no match.
        /// </summary>
        public Node selectFirstNode(string xpath)
        {
            try
            {
                XmlNode node = xmlNode.SelectSingleNode(xpath);
                if (node != null) return new Node(node);
            }
            catch (Exception) { }
            return null;
        }
        public Node selectLastNode(string xpath)
        {
            try
            {
                // Picks the last match in document order by indexing Count - 1; with three matches
                // that is Item(2).
                XmlNodeList nodeList = xmlNode.SelectNodes(xpath);
                if (nodeList != null && nodeList.Count > 0) return new Node(nodeList.Item(nodeList.Count - 1));
            }
            catch (Exception) { }
            return null;
        }
        public Node selectOneNode(string xpath, XmlNamespaceManager nsmgr)
        {
            try
            {
                XmlNode node = xmlNode.SelectSingleNode(xpath, nsmgr);
                if (node != null) return new Node(node);
            }
            catch (Exception) { }
            return null;
        }
        public NodeList selectNodes(string xpath)
        {
            try
            {
                XmlNodeList nodeList = xmlNode.SelectNodes(xpath);
                // An empty result is returned as null rather than as an empty NodeList, so callers
                // must check for null before enumerating.
                if (nodeList != null && nodeList.Count > 0) return new NodeList(nodeList);
            }
            catch (Exception) { }
            return null;
        }
        /// <summary>
        /// Null or empty names, nodes without an attribute collection such as text nodes, and
        /// missing attributes all return strDefaultVal.
        /// </summary>
        public string getAttribute(string attName, string strDefaultVal = null)
        {
            if (attName == null || attName.Length <= 0 || xmlNode.Attributes == null)
                return strDefaultVal;
            else
            {
                XmlAttribute att = xmlNode.Attributes[attName];
                return (att != null ? att.Value : strDefaultVal);
            }
        }
        public Node appendNode(Node newNode)
        {
            if (newNode == null || newNode.InnerNode == null)
            {
                return null;
            }
            // The library moves a node that already has a parent, so appending a node taken from
            // elsewhere in the tree detaches it from its old place.
            XmlNode nd = xmlNode.AppendChild(newNode.InnerNode);
            if (nd == null) return null;
            // Rebinds the caller's wrapper to the returned node so the same Node object can be
            // used afterwards.
            newNode.XmlNode = nd;
            return newNode;
        }
        public Node insertAfter(Node newNode, Node refNode)
        {
            if (newNode == null || newNode.InnerNode == null || refNode == null || refNode.InnerNode == null)
                return null;
            // The library rejects a refNode that is not a child of this node.
            XmlNode nd = xmlNode.InsertAfter(newNode.InnerNode, refNode.InnerNode);
            if (nd == null) return null;
            newNode.XmlNode = nd;
            return newNode;
        }
        public Node insertBefore(Node newNode, Node refNode)
        {
            if (newNode == null || newNode.InnerNode == null || refNode == null || refNode.InnerNode == null)
                return null;
            XmlNode nd = xmlNode.InsertBefore(newNode.InnerNode, refNode.InnerNode);
            if (nd == null) return null;
            newNode.XmlNode = nd;
            return newNode;
        }
        public Node insertFront(Node newNode)
        {
            if (newNode == null || newNode.InnerNode == null)
            {
                return null;
            }
            XmlNode nd = xmlNode.PrependChild(newNode.InnerNode);
            if (nd == null) return null; 
            newNode.XmlNode = nd;
            return newNode;
        }
        public Node removeNode(Node rmvNode)
        {
            if (rmvNode == null || rmvNode.InnerNode == null)
                return null;
            // Removal works only on a direct child. The returned wrapper still holds the now
            // detached node, which can be appended elsewhere.
            XmlNode nd = xmlNode.RemoveChild(rmvNode.InnerNode);
            if (nd == null) return null;
            rmvNode.XmlNode = nd;
            return rmvNode;
        }
        public Node removeNode(string xpath)
        {
            // Finds the first match wherever the XPath reaches and removes it through its own
            // parent, so the match need not be a direct child of this node.
            Node node = this.selectFirstNode(xpath);
            if (node != null)
                return node.OwnerNode.removeNode(node);
            else
                return null;
        }
        public void removeAll()
        {
            xmlNode.RemoveAll();
        }
        public bool setAttribute(string attName, string ns, string attValue)
        {
            // Attributes exist only on elements, so for any other node type nothing changes and
            // false is returned.
            if (this.NodeType == XmlNodeType.Element)
            {
                // Looks up the attribute by local name and namespace URI. When it is absent, a new
                // attribute is made through the owning document and appended before its value is
                // set.
                XmlNode nd = this.Attributes.GetNamedItem(attName, ns);
                if (nd == null)
                {
                    nd = this.OwnerDocument.createAttribute(attName, ns);
                    if (nd != null) this.Attributes.Append((XmlAttribute)nd);
                }
                if (nd == null)
                    return false;
                else
                {
                    nd.Value = attValue;
                    return true;
                }
            }
            else
                return false;
        }
    }

    public class NodeList : System.Collections.IEnumerable
    {
        private XmlNodeList mNodeList;

        public System.Collections.IEnumerator GetEnumerator()
        {
            return new NodeEnumerator(mNodeList.GetEnumerator());
        }

        public int Count
        {
            get { return mNodeList.Count; }
        }
        public Node this[int idx]
        {
            get
            {
                // Out-of-range indices, including negative ones, give null instead of an
                // exception.
                if (idx >= 0 && idx < this.Count)
                {
                    return new Node(mNodeList.Item(idx));
                }
                return null;
            }
        }
        public Node getAt(int idx)
        {
            return this[idx];
        }

        internal NodeList(XmlNodeList nlist)
        {
            mNodeList = nlist;
        }
    }

    /// <summary>
    /// Each helper loads into a fresh Document and saves only when loading returns DocState.Good.
    /// </summary>
    public static class Test
    {
        public static void LoadAndSaveFile(string inFile, string outFile)
        {
            Document doc = new Document();
            if (doc.loadXmlFile(inFile) != DocState.Good) return;
            doc.saveXmlFile(outFile);
        }
        public static void LoadAndSaveStream(Stream inStream, Stream outStream)
        {
            Document doc = new Document();
            if (doc.load(inStream) != DocState.Good) return;
            doc.save(outStream);
        }
        public static void LoadFileAndSaveStream(string inFile, Stream outStream)
        {
            Document doc = new Document();
            if (doc.loadXmlFile(inFile) != DocState.Good) return;
            doc.save(outStream);
        }
        public static void LoadStreamAndSaveFile(Stream inStream, string outFile)
        {
            Document doc = new Document();
            if (doc.load(inStream) != DocState.Good) return;
            doc.saveXmlFile(outFile);
        }
    }
}
