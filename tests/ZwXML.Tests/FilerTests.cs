/*
 * Exercises Filer, an XML writer built over a Stream, a file path or a StringBuilder. Each call
 * reports its outcome as a FilerStatus, and the Status property reports a WriteState. The tests
 * check the settings given to the constructor, the exact output of a long sequence of writes, and
 * the statuses for misuse, overflowing output and targets that cannot be written.
 */
using System.IO;
using System.Text;
using System.Xml;
using Xunit;

namespace ZwXML.Tests
{
    public class FilerTests
    {
        [Fact]
        public void WritesToAStreamAndReportsMisuse()
        {
            var stream = new MemoryStream();
            var f = new Filer(stream, new UTF8Encoding(false), 1024, true, true, "\n", "  ");
            Assert.True(f.Indent);
            Assert.Equal("\n", f.NewLineChars);
            Assert.Equal("utf-8", f.Encoding.WebName);
            // Ending an element when none is open returns InvalidFormat instead of throwing.
            Assert.Equal(FilerStatus.InvalidFormat, f.writeElementEnd());

            // A second Filer writes to the same stream; the expected text starts with the
            // declaration, which shows that the first Filer put nothing into the stream.
            f = new Filer(stream, new UTF8Encoding(false), 1024, false, true, null, null);
            Assert.Equal(WriteState.Start, f.Status);
            f.writeDocumentBegin();
            f.writeDocType("r", null, null, null);
            f.writeElementBegin("r");
            // When an attribute is written in pieces, the text between begin and end becomes its
            // value, giving a="1".
            f.writeAttributeBegin("a");
            f.writeText("1");
            f.writeAttributeEnd();
            // The two-argument begin writes element "v" with text "t", so the values that follow
            // are appended to make "t5true", with the boolean in lowercase.
            f.writeElementBegin("v", "t");
            f.writeValue(5);
            f.writeValue(true);
            f.writeElementEnd();
            f.writeElementBegin("x");
            // writeElementFullEnd writes "<x></x>" even with no content, while writeElementEnd
            // closes "b" after its content.
            f.writeElementFullEnd();
            f.writeRawText("<raw/>");
            f.writeCData("c");
            f.writeComment("k");
            f.writeElementBegin("b");
            // Bytes are written as uppercase hex, two digits each, so {1, 255} becomes "01FF".
            f.writeBin(new byte[] { 1, 255 }, 0, 2);
            f.writeElementEnd();
            Assert.Equal(FilerStatus.InvalidArgument, f.writeElementBegin(""));
            Assert.Equal(FilerStatus.Ok, f.flush());
            Assert.Equal(FilerStatus.Ok, f.close());
            // writeDocType with null ids writes "<!DOCTYPE r >", and writeRawText's "<raw/>"
            // appears unescaped.
            Assert.Equal("<?xml version=\"1.0\" encoding=\"utf-8\"?><!DOCTYPE r ><r a=\"1\"><v>t5true</v><x></x><raw/><![CDATA[c]]><!--k--><b>01FF</b>",
                Encoding.UTF8.GetString(stream.ToArray()));
        }

        [Fact]
        public void WritesToAFile()
        {
            string file = Path.GetTempFileName();
            var f = new Filer(file, Encoding.UTF8, 1024, false, true, null, null);
            f.writeElementBegin("r");
            f.writeAttribute("a", "1");
            f.writeElementEnd();
            Assert.Equal(FilerStatus.Ok, f.close());
            Assert.EndsWith("<r a=\"1\" />", File.ReadAllText(file));
        }

        [Fact]
        public void WritesToAStringBuilder()
        {
            var text = new StringBuilder();
            var f = new Filer(text, false, true, null, null);
            f.writeElementBegin("r");
            f.writeAttribute("a", "1");
            // The double 2.5 is written as "2.5".
            f.writeValue(2.5);
            f.writeElementEnd();
            Assert.Equal(FilerStatus.Ok, f.close());
            Assert.EndsWith("<r a=\"1\">2.5</r>", text.ToString());
        }

        [Fact]
        public void ReportsFailedWrites()
        {
            var f = new Filer(new StringBuilder(), false, true, null, null);
            // A control character in element text is rejected with InvalidArgument.
            Assert.Equal(FilerStatus.InvalidArgument, f.writeElementBegin("e", "\u0001"));
            // The output will not fit the fixed 4-byte stream, so flush reports UnknownError.
            f = new Filer(new MemoryStream(new byte[4]), Encoding.UTF8, 16, false, true, null, null);
            f.writeElementBegin("r");
            Assert.Equal(FilerStatus.UnknownError, f.flush());

            // The random directory does not exist, so this file cannot be created.
            string missing = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "x.xml");
            // Neither target can be written, one being a missing directory and the other a
            // read-only stream. Each Filer starts in WriteState.Error, and every write then
            // returns UnknownError.
            foreach (Filer none in new[] { new Filer(missing, Encoding.UTF8, 1024, false, true, null, null),
                new Filer(new MemoryStream(new byte[4], false), Encoding.UTF8, 1024, false, true, null, null) })
            {
                Assert.Equal(WriteState.Error, none.Status);
                Assert.Equal(FilerStatus.UnknownError, none.writeElementBegin("r"));
            }
        }
    }
}
