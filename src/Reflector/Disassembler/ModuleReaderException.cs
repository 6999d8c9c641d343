/*
 * An Exception subclass that adds only the standard constructors, so callers can catch it apart
 * from other exceptions and wrap an inner cause.
 */
using System;
using System.Runtime.Serialization;

namespace Reflector.Disassembler
{
    [Serializable]
    public class ModuleReaderException : Exception
    {
        public ModuleReaderException() : base() { }
        public ModuleReaderException(string message) : base(message) { }
        public ModuleReaderException(string message, Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// Together with the Serializable attribute, this constructor lets a serializer rebuild the
        /// exception from SerializationInfo.
        /// </summary>
        protected ModuleReaderException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
