/*
 * Builds indented JSON text in one StringBuilder, appending each member as its method is called
 * rather than assembling a tree first. A stack of scopes records each open object or array, its
 * closing bracket, and whether anything has been written inside it yet. Separate uses that flag to
 * choose between a bare line break and a comma plus line break, and Indent writes two spaces per
 * open level. The constructor opens the root object, members are written in call order, and Finish
 * closes whatever is still open.
 */
using System;
using System.Globalization;
using System.Text;

namespace BWICCompliance.Core.Services
{
    /// <summary>
    /// Well-formed JSON text, built as it is written.
    ///
    /// Every name and string value is escaped, so a value containing a double quote, a backslash or a
    /// control character still produces a file that parses.
    /// </summary>
    public sealed class JsonText
    {
        private readonly StringBuilder _text = new StringBuilder(4096);
        /// <summary>
        /// One entry per open object or array, innermost on top; _depth goes up and down with every
        /// push and pop, so it always matches this stack's count.
        /// </summary>
        private readonly System.Collections.Generic.Stack<Scope> _open = new System.Collections.Generic.Stack<Scope>();

        private int _depth;

        public JsonText()
        {
            StartObject();
        }

        public JsonText StartObject(string name = null)
        {
            Separate();
            Indent();
            if (name != null) _text.Append(Quote(name)).Append(": ");
            _text.Append('{');
            _open.Push(new Scope('}'));
            _depth++;
            return this;
        }

        public JsonText EndObject() => Close();

        public JsonText StartArray(string name)
        {
            Separate();
            Indent();
            // The name is always written, so an array can only be a named member; Quote reads the
            // name's length, so a null name throws.
            _text.Append(Quote(name)).Append(": [");
            _open.Push(new Scope(']'));
            _depth++;
            return this;
        }

        public JsonText EndArray() => Close();

        public JsonText Property(string name, string value)
        {
            Separate();
            Indent();
            _text.Append(Quote(name)).Append(": ").Append(value == null ? "null" : Quote(value));
            return this;
        }

        public JsonText Property(string name, int value)
        {
            Separate();
            Indent();
            _text.Append(Quote(name)).Append(": ").Append(value.ToString(CultureInfo.InvariantCulture));
            return this;
        }

        public JsonText Property(string name, bool value)
        {
            Separate();
            Indent();
            _text.Append(Quote(name)).Append(": ").Append(value ? "true" : "false");
            return this;
        }

        public JsonText Number(string name, double? value)
        {
            Separate();
            Indent();
            _text.Append(Quote(name)).Append(": ");
            // A missing, NaN or infinite value becomes null, since JSON has no literal for those;
            // others are rounded to at most three decimals without trailing zeros, so 12.34567
            // becomes 12.346 and 2.5 stays 2.5.
            _text.Append(value.HasValue && !double.IsNaN(value.Value) && !double.IsInfinity(value.Value)
                ? value.Value.ToString("0.###", CultureInfo.InvariantCulture) : "null");
            return this;
        }

        /// <summary>An element of an array of strings.</summary>
        public JsonText Value(string value)
        {
            Separate();
            Indent();
            _text.Append(value == null ? "null" : Quote(value));
            return this;
        }

        public string Finish()
        {
            while (_open.Count > 0) Close();
            return _text.ToString();
        }

        public static string Quote(string value)
        {
            var quoted = new StringBuilder(value.Length + 16);
            quoted.Append('"');
            foreach (char c in value)
            {
                switch (c)
                {
                    case '"': quoted.Append("\\\""); break;
                    case '\\': quoted.Append("\\\\"); break;
                    case '\n': quoted.Append("\\n"); break;
                    case '\r': quoted.Append("\\r"); break;
                    case '\t': quoted.Append("\\t"); break;
                    case '\b': quoted.Append("\\b"); break;
                    case '\f': quoted.Append("\\f"); break;
                    default:
                        if (c < 0x20) quoted.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        else quoted.Append(c);
                        break;
                }
            }
            return quoted.Append('"').ToString();
        }

        private JsonText Close()
        {
            if (_open.Count == 0) return this;
            Scope scope = _open.Pop();
            _depth--;
            // A scope with members closes on its own line, indented to the parent's level now that
            // _depth has dropped; an empty one closes straight after its opening bracket, giving
            // {} or []. A root holding only Property("a", 1) finishes as {, a line "  "a": 1",
            // then } on its own line.
            if (!scope.IsEmpty)
            {
                _text.Append(Environment.NewLine);
                _text.Append(' ', 2 * _depth);
            }
            _text.Append(scope.Closing);
            return this;
        }

        /// <summary>A comma before every member after the first in the enclosing object or array.</summary>
        private void Separate()
        {
            if (_open.Count == 0) return;
            // Stack<T> hands out copies of the struct, so the flag is changed on the popped copy
            // and pushed back; editing a peeked copy would leave the stored scope marked empty.
            Scope scope = _open.Pop();
            if (scope.IsEmpty)
            {
                _text.Append(Environment.NewLine);
                scope.IsEmpty = false;
            }
            else _text.Append(',').Append(Environment.NewLine);
            _open.Push(scope);
        }

        private void Indent()
        {
            if (_open.Count > 0) _text.Append(' ', 2 * _depth);
        }

        private struct Scope
        {
            public Scope(char closing) { Closing = closing; IsEmpty = true; }
            public char Closing { get; }
            public bool IsEmpty { get; set; }
        }
    }
}
