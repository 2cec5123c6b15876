/*
 * Builds a table of floats from CSV text, using the first row as the header and the first field of
 * each later row as that row's key. ReadFromCsvInner fills the shared static buffers with the
 * header and keys and returns the parsed numbers. The generic subclasses then turn those strings
 * into dictionaries that map keys to row and column positions. Every read reuses the same buffers
 * and overwrites whatever the previous read left in them, so each reader's constructor indexes
 * them immediately.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Branevia.DataStructures;
using Branevia.Debugging;
using UnityEngine;

namespace Branevia.Serialization {
    public class TableReader {
        private static readonly List<string> HeaderBuffer = new List<string>();
        private static readonly List<string> KeysBuffer = new List<string>();
        private static readonly List<string> LineBuffer = new List<string>();

        /// <summary>
        /// Holds one inner list per data row with the numbers after the key column; the key itself
        /// is not stored here.
        /// </summary>
        private readonly List<List<float>> _values;

        protected TableReader(List<List<float>> values) {
            _values = values;
        }

        public static TableReader ReadFromCSV(string input, char separator = ',', CultureInfo cultureInfo = null) {
            return ReadFromCSV(new CSVReader(input, separator), cultureInfo);
        }

        public static TableReader<TLine> ReadFromCSV<TLine>(string input, char separator = ',', CultureInfo cultureInfo = null) {
            return ReadFromCSV<TLine>(new CSVReader(input, separator), cultureInfo);
        }

        public static TableReader<TLine, TColumn> ReadFromCSV<TLine, TColumn>(string input, char separator = ',',
            CultureInfo cultureInfo = null) {
            return ReadFromCSV<TLine, TColumn>(new CSVReader(input, separator), cultureInfo);
        }

        public static TableReader ReadFromCSV(TextAsset input, char separator = ',', CultureInfo cultureInfo = null) {
            return ReadFromCSV(new CSVReader(input, separator), cultureInfo);
        }

        public static TableReader<TLine> ReadFromCSV<TLine>(TextAsset input, char separator = ',', CultureInfo cultureInfo = null) {
            return ReadFromCSV<TLine>(new CSVReader(input, separator), cultureInfo);
        }

        public static TableReader<TLine, TColumn> ReadFromCSV<TLine, TColumn>(TextAsset input, char separator = ',',
            CultureInfo cultureInfo = null) {
            return ReadFromCSV<TLine, TColumn>(new CSVReader(input, separator), cultureInfo);
        }

        /// <summary>
        /// This form keeps only the numbers, so rows and columns are addressed by position.
        /// </summary>
        public static TableReader ReadFromCSV(CSVReader reader, CultureInfo cultureInfo = null) {
            var values = ReadFromCsvInner(reader, cultureInfo);
            return new TableReader(values);
        }

        public static TableReader<TLine> ReadFromCSV<TLine>(CSVReader reader, CultureInfo cultureInfo = null) {
            var values = ReadFromCsvInner(reader, cultureInfo);
            return new TableReader<TLine>(KeysBuffer, values);
        }

        public static TableReader<TLine, TColumn> ReadFromCSV<TLine, TColumn>(CSVReader reader, CultureInfo cultureInfo = null) {
            var values = ReadFromCsvInner(reader, cultureInfo);
            return new TableReader<TLine, TColumn>(HeaderBuffer, KeysBuffer, values);
        }

        private static List<List<float>> ReadFromCsvInner(CSVReader reader, CultureInfo cultureInfo = null) {
            if (cultureInfo == null) {
                cultureInfo = CultureInfo.InvariantCulture;
            }

            // Null or empty input gives a reader that cannot read, so ReadLine returns null and
            // this throws.
            var header = reader.ReadLine();
            if (header == null) {
                throw new FormatException("No header found! check your input");
            }

            header.ToList(HeaderBuffer);

            KeysBuffer.Clear();
            var values = new List<List<float>>();
            // Every row, the last one included, must have exactly as many fields as the header or
            // a FormatException is thrown.
            while (reader.CanRead) {
                var line = reader.ReadLine().ToList(LineBuffer);
                if (line.Count != HeaderBuffer.Count) {
                    throw new FormatException(
                        $"Invalid line length. Expected: {HeaderBuffer.Count} Found: {line.Count}");
                }

                KeysBuffer.Add(line[0]);

                var list = new List<float>();
                for (int i = 1; i < line.Count; i++) {
                    float parsed;
                    // The TryParse result is ignored, so a field that fails to parse, such as abc
                    // or an empty cell, is stored as 0. NumberStyles.Any accepts signs, thousands
                    // separators, currency symbols and exponents, and a German culture reads 1,5
                    // as one and a half.
                    float.TryParse(line[i],
                        NumberStyles.Any,
                        cultureInfo,
                        out parsed);
                    list.Add(parsed);
                }

                values.Add(list);
            }

            return values;
        }

        /// <summary>
        /// A string T keeps the text as it is; enum types are converted by case-insensitive name
        /// match, so fire finds a member named Fire; any other T, and any unmatched name, yields
        /// default(T).
        /// </summary>
        protected static T ParseValue<T>(string val) {
            if (typeof(T) == typeof(string)) {
                return (T) (object) ParseValue(val);
            }

            if (!typeof(T).IsEnum) {
                return default(T);
            }

            foreach (T enumValue in Enum.GetValues(typeof(T))) {
                if (string.Equals(val, enumValue.ToString(), StringComparison.InvariantCultureIgnoreCase)) {
                    return enumValue;
                }
            }

            return default(T);
        }

        protected static string ParseValue(string val) {
            return val;
        }

        public float GetValue(int lineIndex, int columnIndex) {
            return _values[lineIndex][columnIndex];
        }
    }

    public class TableReader<TLine> : TableReader {
        private readonly Dictionary<TLine, int> _lineIndexConverter = new Dictionary<TLine, int>();

        /// <summary>
        /// Each key maps to its row position. Because every unmatched name becomes default(T), two
        /// unknown keys collide: the first keeps its row and the rest only log a warning.
        /// </summary>
        internal TableReader(IList<string> keys, List<List<float>> values) : base(values) {
            for (int i = 0; i < keys.Count; i++) {
                var key = ParseValue<TLine>(keys[i]);
                if (!_lineIndexConverter.ContainsKey(key)) {
                    _lineIndexConverter.Add(key, i);
                } else {
                    DebugMessenger.LogWarningFormat<TableReader<TLine>>("Line key {0} present more than once", keys[i]);
                }
            }
        }

        /// <summary>
        /// Throws ArgumentException for a key not in the table; columnIndex counts among the value
        /// columns after the key column.
        /// </summary>
        public float GetValue(TLine line, int columnIndex) {
            int index;
            if (!_lineIndexConverter.TryGetValue(line, out index)) {
                throw new ArgumentException($"Invalid line: {line}");
            }

            return base.GetValue(index, columnIndex);
        }
    }

    public class TableReader<TLine, TColumn> : TableReader<TLine> {
        private readonly Dictionary<TColumn, int> _columnIndexConverter = new Dictionary<TColumn, int>();

        internal TableReader(IList<string> header, IList<string> keys, List<List<float>> values)
            : base(keys, values) {
            // The key column's header names no value column, so each later header field maps to
            // its position among the value columns.
            for (int i = 1; i < header.Count; i++) {
                var key = ParseValue<TColumn>(header[i]);
                if (!_columnIndexConverter.ContainsKey(key)) {
                    _columnIndexConverter.Add(key, i - 1);
                } else {
                    DebugMessenger.LogWarningFormat<TableReader<TLine, TColumn>>("Column key {0} present more than once", header[i]);
                }
            }
        }

        /// <summary>
        /// Resolves the column through the header map first, then the row through the line map.
        /// </summary>
        public float GetValue(TLine line, TColumn column) {
            int index;
            if (!_columnIndexConverter.TryGetValue(column, out index)) {
                throw new ArgumentException($"Invalid column: {column}");
            }

            return GetValue(line, index);
        }
    }
}
