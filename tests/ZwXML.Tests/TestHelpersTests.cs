/*
 * Exercises Test's four helpers, which load XML from a file or a stream and save it to a file or a
 * stream, covering every combination. The checks look for the re-serialized form, such as "<c />",
 * rather than the input's spelling. Input that fails to load, whether a missing file or unclosed
 * markup, must create no output file and write nothing to an output stream.
 */
using System.IO;
using System.Text;
using Xunit;

namespace ZwXML.Tests
{
    public class TestHelpersTests
    {
        [Fact]
        public void CopiesBetweenFilesAndStreams()
        {
            string inFile = Path.GetTempFileName();
            string outFile = Path.GetTempFileName();
            File.WriteAllText(inFile, "<r><c/></r>");
            Test.LoadAndSaveFile(inFile, outFile);
            Assert.Contains("<c />", File.ReadAllText(outFile));

            var outStream = new MemoryStream();
            Test.LoadAndSaveStream(new MemoryStream(Encoding.UTF8.GetBytes("<s/>")), outStream);
            Assert.Contains("<s />", Encoding.UTF8.GetString(outStream.ToArray()));

            outStream = new MemoryStream();
            Test.LoadFileAndSaveStream(inFile, outStream);
            Assert.Contains("<c />", Encoding.UTF8.GetString(outStream.ToArray()));

            // The file is deleted first, so the check below proves that LoadStreamAndSaveFile
            // created it.
            File.Delete(outFile);
            Test.LoadStreamAndSaveFile(new MemoryStream(Encoding.UTF8.GetBytes("<t/>")), outFile);
            Assert.Contains("<t />", File.ReadAllText(outFile));
        }

        [Fact]
        public void InputThatDoesNotLoadWritesNothing()
        {
            // The ".out" suffix gives a path that does not exist yet, because GetTempFileName
            // itself creates its file.
            string outFile = Path.GetTempFileName() + ".out";
            Test.LoadAndSaveFile(outFile + ".missing", outFile);
            Test.LoadStreamAndSaveFile(new MemoryStream(Encoding.UTF8.GetBytes("<t>")), outFile);
            Assert.False(File.Exists(outFile));
            var outStream = new MemoryStream();
            Test.LoadAndSaveStream(new MemoryStream(Encoding.UTF8.GetBytes("<t>")), outStream);
            Test.LoadFileAndSaveStream(outFile + ".missing", outStream);
            Assert.Equal(0, outStream.Length);
        }
    }
}
