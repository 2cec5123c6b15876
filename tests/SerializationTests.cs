/*
 * Tests of the Serialization jobs: CSVReader records and escaping, TableReader by position, by
 * line key and by line and column keys with its reading rules, JsonHelper.FormatJson and
 * DeepCopy.Copy.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Branevia.Serialization;
using UnityEngine;
using Xunit;

namespace Branevia.Tests {
    public class SerializationTests {
        /// <summary>
        /// Used as line keys; Bow is never given a row, so looking it up must throw.
        /// </summary>
        public enum Item {
            Sword,
            Shield,
            Bow
        }

        /// <summary>
        /// Used as column keys; Earth is left out of the header to test a missing column.
        /// </summary>
        public enum Element {
            Fire,
            Ice,
            Wind,
            Earth
        }

        /// <summary>
        /// Reads until CanRead is false. Each record is copied to an array so that whole records
        /// can be compared.
        /// </summary>
        private static List<string[]> ReadAll(CSVReader reader) {
            var records = new List<string[]>();
            while (reader.CanRead) {
                records.Add(reader.ReadLine().ToArray());
            }

            return records;
        }

        [Fact]
        public void CSVReaderReadsRecordsFromAStringAndATextAsset() {
            // With ';' as the separator, quotes keep "b;c" whole, a doubled quote reads as one, a
            // quoted newline stays inside its field, and the ';' before the final CRLF gives an
            // empty last field.
            const string csv = "a;\"b;c\";\"say \"\"hi\"\"\"\r\n\"line1\nline2\";x;\r\n";
            var expected = new List<string[]> {
                new[] { "a", "b;c", "say \"hi\"" },
                new[] { "line1\nline2", "x", "" }
            };

            Assert.Equal(expected, ReadAll(new CSVReader(csv, ';')));
            Assert.Equal(expected, ReadAll(new CSVReader(new TextAsset(csv), ';')));
            Assert.Equal(new List<string[]> { new[] { "é", "ü" } }, ReadAll(new CSVReader("é,ü", Encoding.Latin1)));
        }

        [Fact]
        public void CSVReaderCannotReadNullOrEmptyInput() {
            // Null text, empty text and a null TextAsset must all behave the same: CanRead is
            // false and ReadLine gives null.
            foreach (var reader in new[] { new CSVReader((string) null), new CSVReader(""), new CSVReader((TextAsset) null) }) {
                Assert.False(reader.CanRead);
                Assert.Null(reader.ReadLine());
            }
        }

        [Fact]
        public void EscapedTextReadsBackAsTheOriginal() {
            // The text holds a quote, a comma and a newline, each of which must be escaped to
            // survive the round trip.
            const string text = "say \"hi\", then\nleave";

            Assert.Equal(new[] { text }, new CSVReader(CSVReader.Escape(text)).ReadLine());
        }

        [Fact]
        public void TableReaderReadsByPositionAndUnparsableFieldsAreZero() {
            // The header row and key column are skipped, so (0, 1) is Sword's second value, 2.5.
            // Shield's "abc" reads as 0.
            var table = TableReader.ReadFromCSV("Item,Fire,Ice\nSword,1,2.5\nShield,abc,-4");

            Assert.Equal(2.5f, table.GetValue(0, 1));
            Assert.Equal(0f, table.GetValue(1, 0));
            Assert.Equal(-4f, table.GetValue(1, 1));
        }

        [Fact]
        public void TableReaderReadsByLineKeyMatchedCaseInsensitively() {
            TableReader<Item> table = null;
            // "sword" matches Sword regardless of case. The duplicate Shield warns, and the
            // expected 2 shows that the first occurrence is kept.
            var console = ConsoleCapture.Run(() => table = TableReader.ReadFromCSV<Item>("Item,Fire\nsword,1\nSHIELD,2\nShield,3"));

            Assert.Equal(1f, table.GetValue(Item.Sword, 0));
            Assert.Equal(2f, table.GetValue(Item.Shield, 0));
            Assert.Contains("Line key Shield present more than once", console);
            Assert.Throws<ArgumentException>(() => table.GetValue(Item.Bow, 0));
        }

        [Fact]
        public void TableReaderReadsByLineAndColumnKeys() {
            // Column keys come from the header cells after the first. The last assert shows that
            // string keys work the same way.
            var table = TableReader.ReadFromCSV<Item, Element>("Item,Fire,Ice,Wind\nSword,1,2,3");

            Assert.Equal(1f, table.GetValue(Item.Sword, Element.Fire));
            Assert.Equal(2f, table.GetValue(Item.Sword, Element.Ice));
            Assert.Equal(3f, table.GetValue(Item.Sword, Element.Wind));
            Assert.Throws<ArgumentException>(() => table.GetValue(Item.Sword, Element.Earth));
            Assert.Equal(2f, TableReader.ReadFromCSV<string, string>("Item,Fire,Ice\nSword,1,2").GetValue("Sword", "Ice"));
        }

        [Fact]
        public void TableReaderRejectsBadShapesAndParsesWithTheGivenCulture() {
            // Empty input and a row with too few fields both throw FormatException. In de-DE the
            // comma is the decimal mark, so ';' separates the fields and "1,5" reads as 1.5.
            Assert.Throws<FormatException>(() => TableReader.ReadFromCSV(""));
            Assert.Throws<FormatException>(() => TableReader.ReadFromCSV("Item,Fire\nSword,1\nShield"));

            var german = TableReader.ReadFromCSV("Item;Fire\nSword;1,5", ';', new CultureInfo("de-DE"));
            Assert.Equal(1.5f, german.GetValue(0, 0));
        }

        [Fact]
        public void FormatJsonIndentsOutsideStringsAndThrowsOnAnUnmatchedBracket() {
            // The brackets, braces, commas, colons and escaped quotes inside the string value must
            // not start new lines or change the indentation. Outside strings each level indents
            // four spaces and a colon gets a following space.
            var formatted = JsonHelper.FormatJson("{\"a\":[1,{\"b\":\"x,[y]:{z} \\\"q\\\"\"}]}");

            var expected = string.Join(Environment.NewLine,
                "{",
                "    \"a\": [",
                "        1,",
                "        {",
                "            \"b\": \"x,[y]:{z} \\\"q\\\"\"",
                "        }",
                "    ]",
                "}");
            Assert.Equal(expected, formatted);
            Assert.Throws<ArgumentOutOfRangeException>(() => JsonHelper.FormatJson("}"));
        }

        /// <summary>
        /// Scores is a reference type, so the test can check that the copy has its own list.
        /// </summary>
        public class Stats {
            public int Level;
            public string Name;
            public List<int> Scores;
        }

        [Fact]
        public void DeepCopyCarriesFieldsIntoADistinctObject() {
            var original = new Stats { Level = 3, Name = "hero", Scores = new List<int> { 1, 2 } };

            var copy = DeepCopy.Copy(original);

            // A separate Scores list with equal contents shows that the list is copied, not
            // shared.
            Assert.NotSame(original, copy);
            Assert.NotSame(original.Scores, copy.Scores);
            Assert.Equal((3, "hero"), (copy.Level, copy.Name));
            Assert.Equal(original.Scores, copy.Scores);
        }
    }
}
