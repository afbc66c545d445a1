/*
 * Exercises Node: moving among siblings, parents and children; reading names, content and markup;
 * queries by relative path and by name with a namespace; editing children and text; and
 * attributes. The Root helper loads markup into a fresh Document and returns its root element.
 * That element keeps its OwnerDocument, which later tests use to create further nodes.
 */
using System.Collections.Generic;
using System.Xml;
using Xunit;

namespace ZwXML.Tests
{
    public class NodeTests
    {
        /// <summary>
        /// Does not check load's DocState, so callers pass only well-formed markup.
        /// </summary>
        static Node Root(string xml)
        {
            var doc = new Document();
            doc.load(xml);
            return doc.RootElement;
        }

        [Fact]
        public void NavigatesAndReads()
        {
            var doc = new Document();
            doc.load("<!--c--><root><a>x</a><b><i/></b></root>");
            Node root = doc.RootElement;
            // Only the two direct children are counted; the comment before root belongs to the
            // document.
            Assert.Equal(2, root.ChildCount);
            Node a = root.FirstChild;
            Assert.Equal("a", a.Name);
            Assert.Equal("x", a.Content);
            // Content is null for root, whose children are elements, but is "x" for a text-only
            // element.
            Assert.Null(root.Content);
            Assert.Equal("b", a.NextNode.Name);
            Assert.Null(root.LastChild.NextNode);
            Assert.Equal("a", root.LastChild.PrevNode.Name);
            Assert.Equal(root, a.OwnerNode);
            Assert.Equal(doc, a.OwnerDocument);
            Assert.Equal("<b><i /></b>", root.LastChild.XmlText);
            // Children can be reached by indexer or getAt; index 2 is out of range and gives null
            // instead of throwing.
            Assert.Equal("b", root.ChildNodes[1].Name);
            Assert.Equal("a", root.ChildNodes.getAt(0).Name);
            Assert.Null(root.ChildNodes[2]);
            Assert.Null(a.PrevNode);
            Assert.Null(root.LastChild.LastChild.FirstChild);
            Assert.Null(root.LastChild.LastChild.LastChild);
            // A newly created node has no OwnerNode until it is inserted.
            Assert.Null(doc.createElementNode("d").OwnerNode);
            Assert.Null(new Document().RootElement);

            var names = new List<string>();
            // Enumerating the Document yields its top-level nodes, including "#comment".
            // Enumerating a Node or its ChildNodes yields the same direct children, "a" then "b".
            foreach (Node n in doc) names.Add(n.Name);
            foreach (Node n in root) names.Add(n.Name);
            foreach (Node n in root.ChildNodes) names.Add(n.Name);
            Assert.Equal(new[] { "#comment", "root", "a", "b", "a", "b" }, names);
        }

        [Fact]
        public void QueriesFromANode()
        {
            Node root = Root("<root xmlns:p='urn:p'><a>1</a><a>2</a><p:q/></root>");
            Assert.Equal("1", root.selectFirstNode("a").Content);
            Assert.Equal("2", root.selectLastNode("a").Content);
            var nsmgr = new XmlNamespaceManager(new NameTable());
            nsmgr.AddNamespace("x", "urn:p");
            // The query prefix "x" is resolved through the manager to urn:p, while Name keeps the
            // document's own prefix "p:q".
            Assert.Equal("p:q", root.selectOneNode("x:q", nsmgr).Name);
            Assert.Equal("1", root.selectOneNode("a", null).Content);
            Assert.Equal(2, root.selectNodes("a").Count);
            Assert.Equal("1", root["a"].Content);
            // The two-argument indexer takes a local name and a namespace URI, so a wrong URI
            // gives null.
            Assert.Equal("p:q", root["q", "urn:p"].Name);
            Assert.Null(root["none"]);
            Assert.Null(root["q", "urn:other"]);
            Assert.Null(root.selectFirstNode("none"));
            Assert.Null(root.selectLastNode("none"));
            Assert.Null(root.selectOneNode("none", null));
            Assert.Null(root.selectNodes("none"));
        }

        [Fact]
        public void EditsChildrenAndValues()
        {
            Node root = Root("<root><m/></root>");
            Document doc = root.OwnerDocument;
            Node m = root.FirstChild;
            root.appendNode(doc.createElementNode("z"));
            root.insertFront(doc.createElementNode("a"));
            root.insertAfter(doc.createElementNode("n"), m);
            root.insertBefore(doc.createElementNode("l"), m);
            // insertFront, insertBefore and insertAfter place nodes relative to the list start or
            // to m, giving the order a, l, m, n, z.
            Assert.Equal("<root><a /><l /><m /><n /><z /></root>", root.XmlText);
            Assert.Null(root.appendNode(null));
            // A null node to insert, or a null reference node, makes the call return null.
            Assert.Null(root.insertAfter(doc.createElementNode("x"), null));

            // removeNode accepts a node or a relative path and returns the removed node. A path
            // with no match, or a null node, gives null.
            Assert.Equal("l", root.removeNode(root["l"]).Name);
            Assert.Equal("n", root.removeNode("n").Name);
            Assert.Null(root.removeNode("none"));
            Assert.Null(root.removeNode((Node)null));
            Assert.Equal("<root><a /><m /><z /></root>", root.XmlText);
            Node deep = Root("<r><a><b/></a></r>");
            // A deeper relative path removes a grandchild and leaves "a" written as "<a></a>"
            // rather than self-closing.
            Assert.Equal("b", deep.removeNode("a/b").Name);
            Assert.Equal("<r><a></a></r>", deep.XmlText);

            // Setting Content gives m a text child, and changing that child's Value shows up in
            // m.Content.
            m.Content = "text";
            m.FirstChild.Value = "new";
            Assert.Equal("new", m.Content);
            root.removeAll();
            Assert.Equal("<root></root>", root.XmlText);
        }

        [Fact]
        public void GetsAndSetsAttributes()
        {
            Node root = Root("<root id='1'/>");
            Assert.Equal("1", root.getAttribute("id"));
            // The second argument is returned when the attribute is absent, and an empty name
            // gives null.
            Assert.Equal("d", root.getAttribute("none", "d"));
            Assert.Null(root.getAttribute(""));
            // An existing attribute is overwritten and a new one is added, each returning true,
            // while an empty name returns false.
            Assert.True(root.setAttribute("id", "", "2"));
            Assert.True(root.setAttribute("name", "", "n"));
            Assert.False(root.setAttribute("", "", "v"));
            Assert.Equal("<root id=\"2\" name=\"n\" />", root.XmlText);
            // A comment node cannot take attributes, so setAttribute returns false.
            Assert.False(root.OwnerDocument.createCommentNode("c").setAttribute("id", "", "3"));
        }
    }
}
