/*
 * Turns delimited text into records of string fields. The constructors wrap a string or TextAsset
 * in a StreamReader over an in-memory copy of its bytes. ReadLine passes that reader to
 * SplitCSVFields, which consumes exactly one record per call. Null or empty input leaves the
 * reader null, so CanRead is false and ReadLine returns null.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace Branevia.Serialization {
    /// <summary>
    ///     Reads CSV content line by line, splitting each line into fields.
    /// </summary>
    public class CSVReader {
        private readonly StreamReader _reader;
        private readonly char _separator;

        public CSVReader(string input, char separator = ',') : this(GetReaderFromString(input, Encoding.UTF8),
            separator) {
        }

        public CSVReader(string input, Encoding encoding, char separator = ',') : this(
            GetReaderFromString(input, encoding), separator) {
        }

        public CSVReader(TextAsset input, char separator = ',') : this(GetReaderFromTextAsset(input),
            separator) {
        }

        public CSVReader(TextAsset input, Encoding encoding, char separator = ',') : this(
            GetReaderFromTextAsset(input, encoding), separator) {
        }

        public CSVReader(StreamReader reader, char separator = ',') {
            _reader = reader;
            _separator = separator;
        }

        private static StreamReader GetReaderFromString(string input, Encoding encoding) {
            if (string.IsNullOrEmpty(input)) {
                return null;
            }

            return new StreamReader(new MemoryStream(encoding.GetBytes(input)), encoding);
        }

        private static StreamReader GetReaderFromTextAsset(TextAsset input) {
            if (input == null) {
                return null;
            }

            // No encoding is passed, so StreamReader uses its default UTF-8 decoding with
            // byte-order-mark detection.
            return new StreamReader(new MemoryStream(input.bytes));
        }

        private static StreamReader GetReaderFromTextAsset(TextAsset input, Encoding p_encoding) {
            if (input == null) {
                return null;
            }

            return new StreamReader(new MemoryStream(input.bytes), p_encoding);
        }

        public static IEnumerable<string> SplitCSVFields(StreamReader sr, bool trim = false) {
            return SplitCSVFields(sr, ',', trim);
        }

        /// <summary>
        /// Reads one record. For example, the line a,"b,""c""" yields a and b,"c": the opening
        /// quote is dropped, the comma inside quotes is kept, each doubled quote becomes one, and
        /// the lone quote before the newline closes the field.
        /// </summary>
        public static IEnumerable<string> SplitCSVFields(StreamReader sr, char separator, bool trim = false) {
            var retval = new List<string>();
            bool eol = false;
            while (eol == false) {
                bool quoted = false;
                // Only a quote as the field's first character makes the field quoted; a quote
                // later in an unquoted field is kept as text.
                if (sr.Peek() == '"') {
                    quoted = true;
                    sr.Read();                    
                }

                var sb = new StringBuilder();

                while (eol == false) {
                    // Checked before Read because at end of stream Read returns -1, and the eof
                    // branch below then ends the record without appending that char.
                    bool eof = sr.EndOfStream;
                    char next = (char) sr.Read();
                    if (next == separator && quoted == false) {
                        // Separator that is not quoted, value is finished.
                        break;
                    }

                    // Line breaks inside a quoted field are kept as text. Consecutive CR and LF
                    // characters are all consumed, so CRLF endings and blank lines do not produce
                    // empty records.
                    if ((next == '\r' || next == '\n') && quoted == false || eof) {
                        // Escape to complete line, value is finished.
                        while (sr.Peek() == '\r' || sr.Peek() == '\n') {
                            sr.Read();
                        }

                        eol = true;
                    }
                    /* If character is a quote mark in a quoted field, only stop if the next char is a delimiter or
                     eol marker (i.e. a single quote char) */
                    else if (next == '"' && quoted && (sr.Peek() != '"')) {
                        // This is the closing quote; any characters after it, up to the next
                        // separator, are still appended.
                        quoted = false;
                    }
                    /* If character is a quote mark in a quoted field, and the next character is also
                     a quote mark, add single quote to current stinrg and skip quote mark */
                    else if (next == '"' && quoted && (sr.Peek() == '"')) {
                        sb.Append(next);
                        sr.Read();
                    } else {
                        sb.Append(next);
                    }
                }

                // A trailing separator still adds a field, so a, gives a and an empty string.
                retval.Add(trim ? sb.ToString().Trim() : sb.ToString());
            }

            return retval;
        }

        /// <summary>
        /// For example, say "hi" becomes "say ""hi""", which SplitCSVFields reads back as the
        /// original text.
        /// </summary>
        public static string Escape(string str) {
            // Replace single quotes with double quotes and then wrap the result string.
            return "\"" + str.Replace("\"", "\"\"") + "\"";
        }

        public bool CanRead {
            get {
                if (_reader == null) {
                    return false;
                }

                return !_reader.EndOfStream;
            }
        }

        public IEnumerable<string> ReadLine() {
            return CanRead ? SplitCSVFields(_reader, _separator) : null;
        }
    }
}
