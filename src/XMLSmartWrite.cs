/*
 * Wraps a forward-only XmlWriter aimed at a stream, a StringBuilder or a new file, and exposes
 * each write step as a method that returns a FilerStatus instead of throwing. Callers issue writes
 * in XML order: start the document, open elements, add attributes, values and text, then close
 * elements and the document, and finish with flush or close. Formatting choices from each
 * constructor go through one shared settings builder. When an IO error occurs on a file target,
 * the free space on the target drive is checked to tell a full disk from other failures.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;

namespace ZwXML
{
    public class Filer
    {
        /// <summary>
        /// Null when construction failed or the stream was not writable. Status then reports
        /// WriteState.Error, and each write method returns the status mapped from the resulting
        /// exception.
        /// </summary>
        private XmlWriter xmlWriter;
        /// <summary>
        /// Set only by the file constructor, and read only by TranslateException for the free space
        /// check.
        /// </summary>
        private string   optionalPath;

        public Filer(
            Stream   s,
            Encoding ed,
            int      bufSize,
            bool     bIndent,
            bool     bCheckChars,
            string   chsNewline,
            string   chsIndent
        )
        {
            // A read-only stream leaves xmlWriter null instead of throwing here.
            if (s.CanWrite)
            {
                StreamWriter writer = new StreamWriter(s, ed, bufSize);
                // CloseOutput is false, so closing the Filer leaves the caller's stream open.
                xmlWriter = XmlWriter.Create(writer, InitializeSettings(bIndent, bCheckChars, false, chsNewline, chsIndent));
            }
        }
        public Filer(
            StringBuilder xmltext,
            bool   bIndent,
            bool   bCheckChars,
            string chsNewline,
            string chsIndent
        )
        {
            xmlWriter = XmlWriter.Create(xmltext, InitializeSettings(bIndent, bCheckChars, false, chsNewline, chsIndent));
        }
        public Filer(
            string   fn,
            Encoding ed,
            int      bufSize,
            bool     bIndent,
            bool     bCheckChars,
            string   chsNewline,
            string   chsIndent
        )
        {
            try
            {
                // FileMode.Create truncates an existing file, and optionalPath is set only after
                // the file has opened.
                FileStream stream = new FileStream(fn, FileMode.Create);
                optionalPath = fn;
                StreamWriter writer = new StreamWriter(stream, ed, bufSize);
                // CloseOutput is true because the Filer opened the file itself, so close() also
                // closes the file.
                xmlWriter = XmlWriter.Create(writer, InitializeSettings(bIndent, bCheckChars, true, chsNewline, chsIndent));
            }
            catch (Exception)
            {
                // Any failure opening the file or creating the writer puts the Filer in the error
                // state instead of throwing from the constructor.
                xmlWriter = null;
            }
        }

        //
        // Properties
        //
        public WriteState Status
        {
            get { return xmlWriter == null ? WriteState.Error : xmlWriter.WriteState; }
        }
        public Encoding Encoding
        {
            get { return xmlWriter == null ? null : xmlWriter.Settings.Encoding; }
        }
        public bool Indent
        {
            get { return xmlWriter != null && xmlWriter.Settings.Indent; }
        }
        public string NewLineChars
        {
            get { return xmlWriter == null ? null : xmlWriter.Settings.NewLineChars; }
        }

        public FilerStatus writeDocumentBegin()
        {
            try { xmlWriter.WriteStartDocument(); }
            catch (Exception excp) { return TranslateException(excp); }
            return FilerStatus.Ok;
        }
        public FilerStatus writeDocumentEnd()
        {
            try { xmlWriter.WriteEndDocument(); }
            catch (Exception excp) { return TranslateException(excp); }
            return FilerStatus.Ok;
        }
        public FilerStatus writeElementBegin(string name)
        {
            try { xmlWriter.WriteStartElement(name); }
            catch (Exception excp) { return TranslateException(excp); }
            return FilerStatus.Ok;
        }
        /// <summary>
        /// The element is opened first and value is written as its text, so attributes can no
        /// longer be added to it afterwards. writeText reports its own failures.
        /// </summary>
        public FilerStatus writeElementBegin(string name, string value)
        {
            try
            {
                xmlWriter.WriteStartElement(name);

                if (value != null && value.Length > 0)
                    return this.writeText(value);
            }
            catch (Exception excp) { return TranslateException(excp); }
            return FilerStatus.Ok;
        }
        public FilerStatus writeElementEnd()
        {
            try { xmlWriter.WriteEndElement(); }
            catch (Exception excp) { return TranslateException(excp); }
            return FilerStatus.Ok;
        }
        /// <summary>
        /// Unlike writeElementEnd, which may emit a self-closing tag for an empty element, this
        /// always writes a separate end tag.
        /// </summary>
        public FilerStatus writeElementFullEnd()
        {
            try { xmlWriter.WriteFullEndElement(); }
            catch (Exception excp) { return TranslateException(excp); }
            return FilerStatus.Ok;
        }
        public FilerStatus writeAttributeBegin(string attName)
        {
            try { xmlWriter.WriteStartAttribute(attName); }
            catch (Exception excp) { return TranslateException(excp); }
            return FilerStatus.Ok;
        }
        public FilerStatus writeAttributeEnd()
        {
            try { xmlWriter.WriteEndAttribute(); }
            catch (Exception excp) { return TranslateException(excp); }
            return FilerStatus.Ok;
        }
        public FilerStatus writeAttribute(string attName, string attValue)
        {
            try { xmlWriter.WriteAttributeString(attName, attValue); }
            catch (Exception excp) { return TranslateException(excp); }
            return FilerStatus.Ok;
        }
        /// <summary>
        /// WriteString escapes markup characters, while writeRawText passes text through unescaped.
        /// </summary>
        public FilerStatus writeText(string text)
        {
            try { xmlWriter.WriteString(text); }
            catch (Exception excp) { return TranslateException(excp); }
            return FilerStatus.Ok;
        }
        public FilerStatus writeRawText(string text)
        {
            try { xmlWriter.WriteRaw(text); }
            catch (Exception excp) { return TranslateException(excp); }
            return FilerStatus.Ok;
        }
        public FilerStatus writeValue(bool b)
        {
            try { xmlWriter.WriteValue(b); }
            catch (Exception excp) { return TranslateException(excp); }
            return FilerStatus.Ok;
        }
        public FilerStatus writeValue(DateTime dt)
        {
            try { xmlWriter.WriteValue(dt); }
            catch (Exception excp) { return TranslateException(excp); }
            return FilerStatus.Ok;
        }
        public FilerStatus writeValue(decimal d)
        {
            try { xmlWriter.WriteValue(d); }
            catch (Exception excp) { return TranslateException(excp); }
            return FilerStatus.Ok;
        }
        public FilerStatus writeValue(double d)
        {
            try { xmlWriter.WriteValue(d); }
            catch (Exception excp) { return TranslateException(excp); }
            return FilerStatus.Ok;
        }
        public FilerStatus writeValue(int i)
        {
            try { xmlWriter.WriteValue(i); }
            catch (Exception excp) { return TranslateException(excp); }
            return FilerStatus.Ok;
        }
        public FilerStatus writeValue(long i)
        {
            try { xmlWriter.WriteValue(i); }
            catch (Exception excp) { return TranslateException(excp); }
            return FilerStatus.Ok;
        }
        public FilerStatus writeValue(object obj)
        {
            try { xmlWriter.WriteValue(obj); }
            catch (Exception excp) { return TranslateException(excp); }
            return FilerStatus.Ok;
        }
        public FilerStatus writeValue(float s)
        {
            try { xmlWriter.WriteValue(s); }
            catch (Exception excp) { return TranslateException(excp); }
            return FilerStatus.Ok;
        }
        public FilerStatus writeValue(string str)
        {
            try { xmlWriter.WriteValue(str); }
            catch (Exception excp) { return TranslateException(excp); }
            return FilerStatus.Ok;
        }

        public FilerStatus writeDocType(string name, string pubid, string sysid, string subset)
        {
            try { xmlWriter.WriteDocType(name, pubid, sysid, subset); }
            catch (Exception excp) { return TranslateException(excp); }
            return FilerStatus.Ok;
        }
        public FilerStatus writeCData(string text)
        {
            try { xmlWriter.WriteCData(text); }
            catch (Exception excp) { return TranslateException(excp); }
            return FilerStatus.Ok;
        }
        public FilerStatus writeComment(string cmmt)
        {
            try { xmlWriter.WriteComment(cmmt); }
            catch (Exception excp) { return TranslateException(excp); }
            return FilerStatus.Ok;
        }
        /// <summary>
        /// Writes count bytes starting at index as BinHex text, two hex digits per byte.
        /// </summary>
        public FilerStatus writeBin(byte[] buf, int index, int count)
        {
            try { xmlWriter.WriteBinHex(buf, index, count); }
            catch (Exception excp) { return TranslateException(excp); }
            return FilerStatus.Ok;
        }

        /// <summary>
        /// For a stream or StringBuilder target this finishes the writer without closing the
        /// caller's stream. For the file target it also closes the file.
        /// </summary>
        public FilerStatus close()
        {
            try { xmlWriter.Close(); }
            catch (Exception excp) { return TranslateException(excp); }
            return FilerStatus.Ok;
        }
        public FilerStatus flush()
        {
            try { xmlWriter.Flush(); }
            catch (Exception excp) { return TranslateException(excp); }
            return FilerStatus.Ok;
        }

        //-- The following are internal functions
        internal FilerStatus TranslateException(Exception ex)
        {
            // A writer call made in the wrong state, such as an attribute after element content,
            // throws InvalidOperationException and becomes InvalidFormat.
            if (ex is InvalidOperationException)
            {
                return FilerStatus.InvalidFormat;
            }
            else if (ex is ArgumentException)
            {
                return FilerStatus.InvalidArgument;
            }
            else if (ex is System.Text.EncoderFallbackException)
            {
                return FilerStatus.EncodingError;
            }
            else if (ex is IOException && optionalPath != null)
            {
                // On a file target, an IO error while the drive holding the path has under 1048576
                // bytes (1 MB) free is treated as a full disk; with 512 KB free the result is
                // OutOfDiskSpace. If the check itself fails, the same status is returned.
                // Otherwise, and for targets without a path, the result is UnknownError.
                try
                {
                    string driveName = Directory.GetDirectoryRoot(optionalPath);
                    if (driveName == null)
                        return FilerStatus.InvalidArgument;
                    DriveInfo dr = new DriveInfo(driveName);
                    if (dr.AvailableFreeSpace < 1048576)  // less than 1MB
                    {
                        return FilerStatus.OutOfDiskSpace;
                    }
                }
                catch (Exception)
                {
                    return FilerStatus.OutOfDiskSpace;
                }
            }
            return FilerStatus.UnknownError;
        }
        internal XmlWriterSettings InitializeSettings(
            bool bIndent,
            bool bCheckChar,
            bool bCloseOutput,
            string chsNewline,
            string chsIndent
        )
        {
            // Null newline or indent strings keep the XmlWriterSettings defaults, and IndentChars
            // takes effect only when Indent is true.
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = bIndent;
            settings.CheckCharacters = bCheckChar;
            settings.CloseOutput = bCloseOutput;
            if (chsNewline != null) settings.NewLineChars = chsNewline;
            if (chsIndent != null) settings.IndentChars = chsIndent;
            return settings;
        }
    }
}
