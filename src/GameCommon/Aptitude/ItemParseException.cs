/*
 * Signals that an aptitude item or answer could not be parsed; ItemBuffer catches it and logs it.
 */
using System;

namespace GameCommon.Aptitude {
    public class ItemParseException : Exception {
        public ItemParseException() : base() {}
        public ItemParseException(string message) : base(message) {}
        public ItemParseException(string message, Exception inner) : base(message, inner) {}
    }
}
