/*
 * Pretty-prints a JSON string in one pass, tracking only the nesting depth and whether it is
 * inside a string literal. Outside strings it breaks the line after each opening bracket and comma
 * and before each closing bracket, and it adds a space after each colon. Whitespace already in the
 * input is kept. For example, {"a":1} becomes three lines: {, then four spaces and "a": 1, then }.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Events;

namespace Branevia.Serialization {
    public class JsonHelper {
        #region Inner Methods

        private const string IndentString = "    ";

        public static string FormatJson(string str) {
            var sb = new StringBuilder();
            var indent = 0;
            var quoted = false;
            for (var i = 0; i < str.Length; i++) {
                var ch = str[i];
                switch (ch) {
                    case '{':
                    case '[':
                        sb.Append(ch);
                        if (!quoted) {
                            sb.AppendLine();
                            // The depth goes up before indenting, while a closing bracket lowers
                            // it first; an unmatched closing bracket therefore drives it negative
                            // and Enumerable.Range throws ArgumentOutOfRangeException.
                            ForEach(Enumerable.Range(0, ++indent), item => sb.Append(IndentString));
                        }

                        break;
                    case '}':
                    case ']':
                        if (!quoted) {
                            sb.AppendLine();
                            ForEach(Enumerable.Range(0, --indent), item => sb.Append(IndentString));
                        }

                        sb.Append(ch);
                        break;
                    case '"':
                        sb.Append(ch);
                        bool escaped = false;
                        var index = i;
                        // Counts the backslashes just before the quote, and an odd run means the
                        // quote is escaped. So "a\"b" stays one string, while "a\\" closes after
                        // the second backslash.
                        while (index > 0 && str[--index] == '\\')
                            escaped = !escaped;
                        if (!escaped)
                            quoted = !quoted;
                        break;
                    case ',':
                        sb.Append(ch);
                        if (!quoted) {
                            sb.AppendLine();
                            ForEach(Enumerable.Range(0, indent), item => sb.Append(IndentString));
                        }

                        break;
                    case ':':
                        sb.Append(ch);
                        if (!quoted)
                            sb.Append(" ");
                        break;
                    default:
                        sb.Append(ch);
                        break;
                }
            }

            return sb.ToString();
        }

        static void ForEach<T>(IEnumerable<T> ie, Action<T> action) {
            foreach (var i in ie) {
                action(i);
            }
        }

        #endregion
    }
}
