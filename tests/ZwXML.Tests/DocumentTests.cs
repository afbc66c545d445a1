/*
 * Exercises Document through xUnit: loading from a path, a string, a TextReader and a Stream;
 * saving to the same kinds of target; the declaration's version and encoding; path queries; node
 * creation and import; and editing the list of top-level nodes. Each test builds its own Document,
 * so the tests share no state. Every load and save outcome is checked as a DocState value rather
 * than as an exception.
 */
using System.IO;
using System.Text;
using System.Xml;
using Xunit;

namespace ZwXML.Tests
{
    public class DocumentTests
    {
        /// <summary>
        /// Declares gb2312 and holds two "a" elements, one with text "x" and one empty, plus an
        /// empty "b", so the query tests can tell first, last and all matches apart.
        /// </summary>
        const string Xml = "<?xml version='1.0' encoding='gb2312'?><root><a id='1'>x</a><b/><a id='2'/></root>";

        [Fact]
        public void LoadsFromEachSourceAndReportsBadInput()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<r/>");
            Assert.Equal(DocState.Good, new Document().loadXmlFile(file));
            // load(string) takes XML text, not a path, whereas loadXmlFile takes a path.
            Assert.Equal(DocState.Good, new Document().load("<r/>"));
            Assert.Equal(DocState.Good, new Document().load(new StringReader("<r/>")));
            Assert.Equal(DocState.Good, new Document().load(new MemoryStream(Encoding.UTF8.GetBytes("<r/>"))));
            // A missing file maps to FileNotFound, an unclosed element maps to WrongFormat, and an
            // empty path maps to InvalidArgument.
            Assert.Equal(DocState.FileNotFound, new Document().loadXmlFile(file + ".missing"));
            Assert.Equal(DocState.WrongFormat, new Document().load("<r>"));
            Assert.Equal(DocState.InvalidArgument, new Document().loadXmlFile(""));
        }

        [Fact]
        public void SavesToFileWriterStreamAndText()
        {
            var doc = new Document();
            doc.load("<r><c>t</c></r>");
            string file = Path.GetTempFileName();
            Assert.Equal(DocState.Good, doc.saveXmlFile(file));
            Assert.Contains("<c>t</c>", File.ReadAllText(file));
            var writer = new StringWriter();
            Assert.Equal(DocState.Good, doc.save(writer));
            Assert.Contains("<c>t</c>", writer.ToString());
            var stream = new MemoryStream();
            Assert.Equal(DocState.Good, doc.save(stream));
            Assert.Contains("<c>t</c>", Encoding.UTF8.GetString(stream.ToArray()));
            string text;
            Assert.Equal(DocState.Good, doc.save(out text));
            // The loaded text had no declaration, so save(out string) gives back exactly the
            // loaded markup with none added.
            Assert.Equal("<r><c>t</c></r>", text);
        }

        [Fact]
        public void DeclarationOfNewAndLoadedDocuments()
        {
            var made = new Document("1.0", "utf-16");
            Assert.Equal("1.0", made.Version);
            Assert.Equal("utf-16", made.EncodingName);

            var doc = new Document();
            Assert.Equal(DocState.Good, doc.load(Xml));
            Assert.Equal("1.0", doc.Version);
            Assert.Equal("gb2312", doc.EncodingName);
            // Changing EncodingName changes the declaration that save writes, as the StartsWith
            // check shows.
            doc.EncodingName = "utf-8";
            string text;
            doc.save(out text);
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>", text);

            // Loading text without a declaration replaces the constructor's gb2312 with utf-8
            // instead of keeping it.
            var bare = new Document("1.0", "gb2312");
            bare.load("<r/>");
            Assert.Equal("utf-8", bare.EncodingName);

            var commented = new Document();
            // A leading comment with no declaration still leaves Version at "1.0".
            commented.load("<!--c--><r/>");
            Assert.Equal("1.0", commented.Version);
            doc.load(Xml);
            // After a gb2312 document is reloaded, removeAll resets EncodingName to utf-8.
            doc.removeAll();
            Assert.Equal("utf-8", doc.EncodingName);
        }

        [Fact]
        public void QueriesFindNodesOrNull()
        {
            var doc = new Document();
            doc.load(Xml);
            // On a document, selectFirstNode and selectLastNode match only top-level nodes, so
            // "root" is found but the nested "a" gives null.
            Assert.Equal("root", doc.selectFirstNode("root").Name);
            Assert.Equal("root", doc.selectLastNode("root").Name);
            Assert.Null(doc.selectFirstNode("a"));
            // A null namespace manager is accepted, and "/root/a" returns the first "a", whose
            // content is "x".
            Assert.Equal("x", doc.selectOneNode("/root/a", null).Content);
            var nsmgr = new XmlNamespaceManager(new NameTable());
            Assert.Equal("b", doc.selectOneNode("//b", nsmgr).Name);
            Assert.Equal(2, doc.selectNodes("//a").Count);
            // No match gives null rather than an empty list, and so does the malformed expression
            // "//[" below.
            Assert.Null(doc.selectNodes("//none"));
            Assert.Null(doc.selectOneNode("//none", null));
            Assert.Null(doc.selectOneNode("//[", null));
        }

        [Fact]
        public void CreatesNodes()
        {
            var doc = new Document();
            // Empty elements are written as "<e />" with a space. The attribute string "a=1 b=2"
            // is split on spaces into name=value pairs, and the values are written in double
            // quotes.
            Assert.Equal("<e />", doc.createElementNode("e").XmlText);
            Assert.Equal("<e a=\"1\" b=\"2\" />", doc.createElementNode("e", "a=1 b=2").XmlText);
            Assert.Equal("<e a=\"1\">hi</e>", doc.createElementNodeWithText("e", "a=1", "hi").XmlText);
            Assert.Equal("<!--c-->", doc.createCommentNode("c").XmlText);
            Assert.Equal(XmlNodeType.DocumentType, doc.createDocumentType("html", null, null, null).NodeType);
            // An empty element name or empty comment text gives null instead of a node.
            Assert.Null(doc.createElementNode(""));
            Assert.Null(doc.createElementNode("", "a=1"));
            Assert.Null(doc.createCommentNode(""));

            var other = new Document();
            other.load("<o><p>q</p></o>");
            // With deep set to true, importNode copies the whole subtree from the other document
            // into this one.
            Node imported = doc.importNode(other.RootElement, true);
            Assert.Equal("<o><p>q</p></o>", imported.XmlText);
        }

        [Fact]
        public void BuildsElementFromXmlTextAndStream()
        {
            var doc = new Document();
            Node node = doc.createElementNodeFromXmlText("<item id='3'><?pi data?><c k='v'/>txt<!--n--><![CDATA[d]]></item>");
            // Processing instructions, child elements, text, comments and CDATA inside the element
            // are all kept, and single quotes come back as double quotes.
            Assert.Equal("<item id=\"3\"><?pi data?><c k=\"v\" />txt<!--n--><![CDATA[d]]></item>", node.XmlText);
            Assert.Null(doc.createElementNodeFromXmlText("plain"));
            // The declaration and any comments or processing instructions around the single
            // element are dropped, and only the element is returned. Text that is no element, as
            // well as unclosed markup, gives null.
            Assert.Equal("<i><c /></i>", doc.createElementNodeFromXmlText("<?xml version='1.0'?><!--n--><?p?><i><c/></i><!--n-->").XmlText);
            Assert.Null(doc.createElementNodeFromXmlText("<i><c/>"));

            Node fromStream = doc.createElementNodeFromXmlStream(new MemoryStream(Encoding.UTF8.GetBytes("<s a='b'><t/></s>")));
            Assert.Equal("<s a=\"b\"><t /></s>", fromStream.XmlText);
        }

        [Fact]
        public void EditsTheDocumentTree()
        {
            var doc = new Document();
            // appendNode returns the node it appended, so it serves here as the root reference.
            Node root = doc.appendNode(doc.createElementNode("root"));
            Node comment = doc.insertFront(doc.createCommentNode("front"));
            doc.insertAfter(doc.createCommentNode("after"), root);
            doc.insertBefore(doc.createCommentNode("before"), root);
            string text;
            doc.save(out text);
            Assert.Equal("<!--front--><!--before--><root /><!--after-->", text);
            // A second top-level element is refused, and the call returns null.
            Assert.Null(doc.appendNode(doc.createElementNode("second")));
            doc.removeNode(comment);
            // The path is evaluated from the document. "front" was removed just above, so
            // "/comment()" now hits "before", and the removed node is returned.
            Assert.Equal("before", doc.removeNode("/comment()").Value);
            Assert.Null(doc.removeNode("//none"));
            doc.save(out text);
            Assert.Equal("<root /><!--after-->", text);
            doc.removeAll();
            doc.save(out text);
            // After removeAll, save produces an empty string with no declaration.
            Assert.Equal("", text);
        }
    }
}
