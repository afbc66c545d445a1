/*
 * Provides a document object over XmlDocument that loads and saves text, files, readers and
 * streams, and reports results as DocState codes instead of exceptions. It keeps the XML
 * declaration in a side field that is found after each load and created on demand, so version and
 * encoding can be read and changed. Node factories build detached nodes owned by this document,
 * including one that rebuilds an element tree from an XML fragment with a reader. The caller then
 * attaches those nodes with the append and insert methods. Top-level queries and edits act on the
 * document node itself, and enumeration yields Node wrappers for its top-level children.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;

namespace ZwXML
{
    /// <summary>
    /// Result codes for loads and saves. TranslateException maps caught exceptions onto a subset of
    /// these, and Good means the call completed.
    /// </summary>
    public enum DocState : int
    {
        Good = 0,                // no error
        FileNotFound = 1,
        WrongFormat = 2,
        WrongEncoding = 3,
        CanNotRead = 4,
        CanNotWrite = 5,
        FileIOError = 6,
        InvalidOperation = 7,
        InvalidArgument = 8,
        AuthorizationError = 9,
        UnkownError = 10,
    }

    public class DocumentEnumerator : XmlEnumeratorBase
    {
        internal DocumentEnumerator(IEnumerator et) : base(et) { }
    }

    public class Document : IEnumerable
    {
        private XmlDocument xmlDoc;
        /// <summary>
        /// Cached declaration node, null when the document has none. Loads and removeAll reset it,
        /// and createDeclaration fills it.
        /// </summary>
        private XmlDeclaration xmlDecl;

        public string Version
        {
            // Reading Version goes through Declaration, which inserts a 1.0 utf-8 declaration when
            // the document has none, so this getter can change the document.
            get { return Declaration.Version; }
        }
        public string EncodingName
        {
            get { return Declaration.Encoding; }
            set
            {
                // The setter changes only an existing declaration. On a document without one, the
                // new encoding is ignored and no declaration is created.
                if (xmlDecl != null && Declaration.Encoding != value)
                    Declaration.Encoding = value;
            }
        }
        public Node RootElement
        {
            get { return xmlDoc.DocumentElement == null ? null : new Node(xmlDoc.DocumentElement); }
        }

        public Document()
        {
            xmlDoc = new XmlDocument();
        }
        public Document(string ver, string encd)
        {
            xmlDoc = new XmlDocument();
            // An empty ver becomes 1.0 in createDeclaration, and the declaration becomes the first
            // child of the still empty document.
            xmlDecl = createDeclaration(ver, encd);
        }
        internal Document(XmlDocument doc)
        {
            if (doc == null)
            {
                xmlDoc = new XmlDocument();
            }
            else
            {
                xmlDoc = doc;
                // find the declaration, if any
                foreach (XmlNode nd in xmlDoc)
                {
                    xmlDecl = nd as XmlDeclaration;
                    if (xmlDecl != null) break;
                }
            }
        }
        public override bool Equals(object obj)
        {
            Document rObj = obj as Document;
            if (rObj == null)
                return false;
            else
                return this.xmlDoc == rObj.xmlDoc;
        }
        public override int GetHashCode()
        {
            return xmlDoc.GetHashCode();
        }
        public override string ToString()
        {
            return xmlDoc.ToString();
        }

        public DocState loadXmlFile(string xmlFile)
        {
            // After a load only the first child is checked for a declaration, since a well-formed
            // document can hold it only there.
            try { xmlDoc.Load(xmlFile); xmlDecl = xmlDoc.FirstChild as XmlDeclaration; }
            catch (Exception e) { return TranslateException(e); }
            return DocState.Good;
        }
        public DocState load(string xmlText)
        {
            try { xmlDoc.LoadXml(xmlText); xmlDecl = xmlDoc.FirstChild as XmlDeclaration; }
            catch (Exception e) { return TranslateException(e); }
            return DocState.Good;
        }
        public DocState load(TextReader xmlReader)
        {
            try { xmlDoc.Load(xmlReader); xmlDecl = xmlDoc.FirstChild as XmlDeclaration; }
            catch (Exception e) { return TranslateException(e); }
            return DocState.Good;
        }
        public DocState load(Stream xmlStream)
        {
            try { xmlDoc.Load(xmlStream); xmlDecl = xmlDoc.FirstChild as XmlDeclaration; }
            catch (Exception e) { return TranslateException(e); }
            return DocState.Good;
        }

        public DocState saveXmlFile(string xmlFile)
        {
            try { xmlDoc.Save(xmlFile); }
            catch (Exception e) { return TranslateException(e); }
            return DocState.Good;
        }
        /// <summary>
        /// xmlText starts as null so it stays null when writing fails. The document is written
        /// through an XmlTextWriter into an in-memory StringWriter.
        /// </summary>
        public DocState save(out string xmlText)
        {
            xmlText = null;
            try
            {
                StringWriter strWriter = new StringWriter();
                XmlWriter xmlWriter = new XmlTextWriter(strWriter);
                xmlDoc.WriteTo(xmlWriter);
                xmlText = strWriter.ToString();
            }
            catch (Exception e) { return TranslateException(e); }
            return DocState.Good;
        }
        public DocState save(TextWriter xmlWriter)
        {
            try { xmlDoc.Save(xmlWriter); }
            catch (Exception e) { return TranslateException(e); }
            return DocState.Good;
        }
        public DocState save(Stream xmlStream)
        {
            try { xmlDoc.Save(xmlStream); }
            catch (Exception e) { return TranslateException(e); }
            return DocState.Good;
        }

        public Node selectFirstNode(string nodeName)
        {
            try
            {
                // Builds a path relative to the document node, so only top-level elements match.
                // For "config" the expression is child::config[position()=1]. A name that makes
                // the XPath invalid throws inside the try, and the method returns null.
                string xpath = "child::" + nodeName + "[position()=1]";
                XmlNode node = xmlDoc.SelectSingleNode(xpath);
                if (node != null) return new Node(node);
            }
            catch (Exception) { }
            return null;
        }
        public Node selectLastNode(string nodeName)
        {
            try
            {
                // position()=last() selects the last top-level child with that name.
                string xpath = "child::" + nodeName + "[position()=last()]";
                XmlNode node = xmlDoc.SelectSingleNode(xpath);
                if (node != null) return new Node(node);
            }
            catch (Exception) { }
            return null;
        }
        public Node selectOneNode(string xpath, XmlNamespaceManager nsmgr)
        {
            try
            {
                // A null manager falls back to the overload without namespace resolution, so
                // prefixed names resolve only when nsmgr is given.
                XmlNode node = (nsmgr == null ? xmlDoc.SelectSingleNode(xpath)
                    : xmlDoc.SelectSingleNode(xpath, nsmgr));
                if (node != null) return new Node(node);
            }
            catch (Exception) { }
            return null;
        }
        public NodeList selectNodes(string xpath)
        {
            try
            {
                XmlNodeList nodeList = xmlDoc.SelectNodes(xpath);
                if (nodeList != null && nodeList.Count > 0) return new NodeList(nodeList);
            }
            catch (Exception) { }
            return null;
        }

        public Node appendNode(Node newNode)
        {
            // Unlike the Node versions there are no null checks here. A null argument throws
            // inside the try and is reported as null, along with any library rejection such as
            // appending a second root element.
            try { newNode.XmlNode = xmlDoc.AppendChild(newNode.InnerNode); }
            catch (Exception) { return null; }
            return newNode;
        }
        public Node insertAfter(Node newNode, Node refNode)
        {
            try { newNode.XmlNode = xmlDoc.InsertAfter(newNode.InnerNode, refNode.InnerNode); }
            catch (Exception) { return null; }
            return newNode;
        }
        public Node insertBefore(Node newNode, Node refNode)
        {
            try { newNode.XmlNode = xmlDoc.InsertBefore(newNode.InnerNode, refNode.InnerNode); }
            catch (Exception) { return null; }
            return newNode;
        }
        public Node insertFront(Node newNode)
        {
            try { newNode.XmlNode = xmlDoc.PrependChild(newNode.InnerNode); }
            catch (Exception) { return null; }
            return newNode;
        }
        public Node removeNode(Node rmvNode)
        {
            try { rmvNode.XmlNode = xmlDoc.RemoveChild(rmvNode.InnerNode); }
            catch (Exception) { return null; }
            return rmvNode;
        }
        public Node removeNode(string xpath)
        {
            // Removal goes through the document node, so only a top-level match such as a comment
            // or the root element can be removed. A deeper match makes RemoveChild throw, and the
            // call returns null.
            Node node = this.selectOneNode(xpath, null);
            if (node != null)
                return this.removeNode(node);
            else
                return null;
        }
        public void removeAll()
        {
            // Clearing the cached declaration keeps it from pointing at a node no longer in the
            // document, so the next Declaration read builds a new one.
            try { xmlDoc.RemoveAll(); xmlDecl = null; }
            catch (Exception) { }
        }

        public Node importNode(Node nodeOfOtherDoc, bool deep)
        {
            try
            {
                // ImportNode copies the node into this document's ownership without inserting it,
                // and deep also copies its descendants. The result must still be attached with an
                // append or insert call.
                XmlNode node = xmlDoc.ImportNode(nodeOfOtherDoc.InnerNode, deep);
                if (node != null) return new Node(node);
            }
            catch (Exception) { }
            return null;
        }
        /// <summary>
        /// Rebuilds a detached element tree from a fragment by walking reader events, with node
        /// tracking the element currently open. For "&lt;a x='1'&gt;&lt;b/&gt;t&lt;/a&gt;", the
        /// start of a makes it both root and current, b is appended but never becomes current
        /// because it is empty, the text goes under a, and the end tag moves node to a's null
        /// parent. Events not listed, such as whitespace, are skipped.
        /// </summary>
        public Node createElementNodeFromXmlText(string xmlText)
        {
            XmlNode root = null;
            try
            {
                XmlNode node = null;
                XmlReader reader = XmlReader.Create(new StringReader(xmlText));
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            XmlElement elem = xmlDoc.CreateElement(reader.Name);
                            // When no element is open yet, including after a declaration or
                            // document type was recorded, the new element becomes the root and
                            // replaces that earlier root.
                            if (!(node is XmlElement))
                            {
                                root = node = elem;
                            }
                            else
                            {
                                XmlNode child = node.AppendChild(elem);
                                // Self-closing elements produce no end event, so they must not
                                // become the current node, or the next EndElement would climb from
                                // the wrong place.
                                if (!reader.IsEmptyElement) node = child;
                            }
                            while (reader.MoveToNextAttribute())
                                elem.SetAttribute(reader.Name, reader.Value);
                            break;
                        case XmlNodeType.Text:
                            // Text before any element has nowhere to go, so the whole fragment is
                            // rejected.
                            if (node == null) return null;
                            node.AppendChild(xmlDoc.CreateTextNode(reader.Value));
                            break;
                        case XmlNodeType.CDATA:
                            node.AppendChild(xmlDoc.CreateCDataSection(reader.Value));
                            break;
                        case XmlNodeType.ProcessingInstruction:
                            if (node is XmlElement)
                                node.AppendChild(xmlDoc.CreateProcessingInstruction(reader.Name, reader.Value));
                            break;
                        case XmlNodeType.Comment:
                            if (node is XmlElement)
                                node.AppendChild(xmlDoc.CreateComment(reader.Value));
                            break;
                        case XmlNodeType.XmlDeclaration:
                            // The declaration is rebuilt with fixed values rather than the ones in
                            // the text.
                            if (root == null)
                            {
                                root = node = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
                            }
                            break;
                        case XmlNodeType.DocumentType:
                            if (root == null)
                            {
                                root = node = xmlDoc.CreateDocumentType(reader.Name, null, null, reader.Value);
                            }
                            break;
                        case XmlNodeType.EntityReference:
                            if (root == null)
                            {
                                root = node = xmlDoc.CreateEntityReference(reader.Name);
                            }
                            else
                            {
                                node.AppendChild(xmlDoc.CreateEntityReference(reader.Name));
                            }
                            break;
                        case XmlNodeType.EndElement:
                            node = node.ParentNode;
                            break;
                    }
                }
            }
            catch (Exception) { return null; }
            // Input that produced no node at all yields null.
            if (root == null) return null;
            return new Node(root);
        }
        public Node createElementNodeFromXmlStream(Stream xmlStream)
        {
            try
            {
                // The whole stream is read as text, using StreamReader's default UTF-8 decoding
                // with byte order mark detection, and is parsed by the text overload.
                StreamReader streamRead = new StreamReader(xmlStream);
                return createElementNodeFromXmlText(streamRead.ReadToEnd());
            }
            catch (Exception) { }
            return null;
        }
        public Node createElementNode(string name)
        {
            if (name == null || name.Length <= 0) return null;
            return new Node(xmlDoc.CreateElement(name));
        }
        public Node createElementNode(string name, string attributes)
        {
            if (name == null || name.Length <= 0) return null;

            XmlElement xmlnode = xmlDoc.CreateElement(name);

            // Attributes are parsed from a space-separated list of name=value pairs, so "id=7
            // type=box" gives id="7" and type="box". A piece without exactly one '=' or with an
            // empty side is skipped, quotes stay part of the value, and a repeated name keeps its
            // last value. The attributes argument must be non-null, since Split is called on it
            // directly.
            string[] arrAtts = attributes.Split(' ');
            foreach (string att in arrAtts)
            {
                string[] attpair = att.Split('=');
                if (2 == attpair.Length)
                {
                    attpair[0] = attpair[0].Trim();
                    attpair[1] = attpair[1].Trim();
                    if (attpair[0].Length > 0 && attpair[1].Length > 0)
                    {
                        XmlAttribute xmlAt = xmlnode.Attributes[attpair[0]];
                        if (xmlAt == null)
                        {
                            xmlAt = xmlDoc.CreateAttribute(attpair[0]);
                            xmlAt.Value = attpair[1];
                            xmlnode.Attributes.Append(xmlAt);
                        }
                        else
                        {
                            xmlAt.Value = attpair[1];
                        }
                    }
                }
            }

            return new Node(xmlnode);
        }
        public Node createElementNodeWithText(string name, string attributes, string text)
        {
            Node node = this.createElementNode(name, attributes);
            if (node == null) return null;

            // Text is added only when it is non-empty, so null or empty text leaves the element
            // without children.
            if (text != null && text.Length > 0)
            {
                XmlText txnode = xmlDoc.CreateTextNode(text);
                node.appendNode(new Node(txnode));
            }
            return node;
        }
        public Node createCommentNode(string comment)
        {
            if (comment == null || comment.Length <= 0) return null;
            return new Node(xmlDoc.CreateComment(comment));
        }
        public Node createDocumentType(string name, string publicId, string systemId, string internalSubset)
        {
            if (name == null || name.Length <= 0) return null;
            return new Node(xmlDoc.CreateDocumentType(name, publicId, systemId, internalSubset));
        }
        internal XmlAttribute createAttribute(string name, string ns)
        {
            if (name == null || name.Length <= 0) return null;
            return xmlDoc.CreateAttribute(name, ns);
        }
        internal XmlDeclaration createDeclaration(string ver, string encd)
        {
            // An existing declaration is returned unchanged, and ver and encd are ignored.
            if (xmlDecl == null)
            {
                if (ver.Length == 0) ver = "1.0";
                try
                {
                    xmlDecl = xmlDoc.CreateXmlDeclaration(ver, encd, null);
                    // The declaration must come before any other node
                    XmlNode root = xmlDoc.FirstChild;
                    if (root == null)
                        xmlDecl = xmlDoc.AppendChild(xmlDecl) as XmlDeclaration;
                    else
                        xmlDecl = xmlDoc.InsertBefore(xmlDecl, root) as XmlDeclaration;
                }
                catch (Exception) { return null; }
            }
            return xmlDecl;
        }

        public IEnumerator GetEnumerator()
        {
            return new DocumentEnumerator(xmlDoc.GetEnumerator());
        }

        /// <summary>
        /// Every read creates and inserts a 1.0 utf-8 declaration when none exists yet.
        /// </summary>
        protected XmlDeclaration Declaration
        {
            get { return this.createDeclaration("1.0", "utf-8"); }
        }
        internal DocState TranslateException(Exception excp)
        {
            // Order matters: FileNotFoundException, DirectoryNotFoundException and
            // PathTooLongException derive from IOException. They must be tested before it, or they
            // would be reported as FileIOError.
            if (excp == null)
                return DocState.UnkownError;
            else if (excp is XmlException)
                return DocState.WrongFormat;
            else if (excp is FileNotFoundException)
                return DocState.FileNotFound;
            else if (excp is ArgumentException ||
                excp is PathTooLongException ||
                excp is DirectoryNotFoundException ||
                excp is System.NotSupportedException)
                return DocState.InvalidArgument;
            else if (excp is IOException)
                return DocState.FileIOError;
            else if (excp is UnauthorizedAccessException || excp is System.Security.SecurityException)
                return DocState.AuthorizationError;
            else
                return DocState.UnkownError;
        }
    }
}
