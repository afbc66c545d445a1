/*
 * Loads the XML file named by the first argument and prints the root element's name and the name
 * and content of each element child. It then appends an "added" element and saves the result to
 * the second argument. The exit code is 2 for a wrong argument count, 1 when loading or saving
 * returns any state other than Good, and 0 otherwise.
 */
using System;
using System.Xml;
using ZwXML;

namespace ZwXML.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("usage: ZwXML.Example IN.xml OUT.xml");
                return 2;
            }
            Document doc = new Document();
            DocState state = doc.loadXmlFile(args[0]);
            Console.WriteLine("load: " + state);
            if (state != DocState.Good) return 1;

            Node root = doc.RootElement;
            Console.WriteLine("root: " + root.Name);
            foreach (Node child in root)
            {
                // Only element children are printed, so text, comments and other child nodes are
                // skipped.
                if (child.NodeType == XmlNodeType.Element)
                    Console.WriteLine("  " + child.Name + ": " + child.Content);
            }
            root.appendNode(doc.createElementNodeWithText("added", "by=ZwXML.Example", "hello"));

            state = doc.saveXmlFile(args[1]);
            Console.WriteLine("save: " + state);
            return state == DocState.Good ? 0 : 1;
        }
    }
}
