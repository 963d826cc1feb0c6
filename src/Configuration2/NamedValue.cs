/*
 * Carries one entry produced by ResourceTableReader: its name, the value read (null when none was
 * read) and, for a value whose type the reader does not handle, an exception set in place of the
 * value.
 */
using System;

namespace Configuration2
{
    sealed class NamedValue
    {
        private string name;
        private object value;
        private Exception exception;

        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        public object Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        /// <summary>
        /// The error met while the value was read, or null.
        /// </summary>
        public Exception GetException()
        {
            return this.exception;
        }

        public void SetException(Exception value)
        {
            this.exception = value;
        }
    }
}
