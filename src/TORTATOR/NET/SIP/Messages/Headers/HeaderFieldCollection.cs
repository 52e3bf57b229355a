using System;
using System.Collections;
using System.Collections.Generic;

namespace TORTATOR.NET.SIP.Messages.Headers
{
    /// <summary>
    /// The header fields of a message in the order they are written. Names are matched without
    /// regard to case, and the indexer yields the first field of a name, or null.
    /// </summary>
    public class HeaderFieldCollection : IEnumerable
    {
        private List<HeaderField> fields = new List<HeaderField>();

        public HeaderField this[string name]
        {
            get { return this.fields.Find(delegate(HeaderField field) { return IsNamed(field, name); }); }
        }

        public HeaderField Add(string name)
        {
            return Add(name, "");
        }

        public HeaderField Add(string name, string value)
        {
            return Add(new HeaderField(name, value));
        }

        public HeaderField Add(HeaderField headerField)
        {
            this.fields.Add(headerField);
            return headerField;
        }

        public void AddRange(HeaderField[] headerFields)
        {
            this.fields.AddRange(headerFields);
        }

        public bool Contains(string name)
        {
            return this[name] != null;
        }

        /// <summary>
        /// Removes every field of that name.
        /// </summary>
        public void Remove(string name)
        {
            this.fields.RemoveAll(delegate(HeaderField field) { return IsNamed(field, name); });
        }

        public HeaderField InsertAfter(string existingName, string newName, string value)
        {
            return InsertAfter(existingName, new HeaderField(newName, value));
        }

        /// <summary>
        /// Inserts after the first field named existingName, or at the end when there is none.
        /// </summary>
        public HeaderField InsertAfter(string existingName, HeaderField headerField)
        {
            int index = this.fields.FindIndex(delegate(HeaderField field) { return IsNamed(field, existingName); });
            this.fields.Insert((index < 0) ? this.fields.Count : index + 1, headerField);
            return headerField;
        }

        /// <summary>
        /// Every field of that name in order, as for Via and Record-Route.
        /// </summary>
        public HeaderField[] GetMultiHeaderFields(string name)
        {
            return this.fields.FindAll(delegate(HeaderField field) { return IsNamed(field, name); }).ToArray();
        }

        public IEnumerator GetEnumerator()
        {
            return this.fields.GetEnumerator();
        }

        private static bool IsNamed(HeaderField field, string name)
        {
            return String.Compare(field.Name, name, StringComparison.OrdinalIgnoreCase) == 0;
        }
    }
}
