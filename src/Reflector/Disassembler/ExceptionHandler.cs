/*
 * Describes one exception-handling clause of a method body: a try range, the handler range that
 * runs for it, and the clause's kind. The three internal constructors all chain to the
 * five-argument one, and each sets at most one extra field. As a result, FilterOffset stays 0 and
 * CatchType stays null for clauses built without them. Instances cannot be changed after
 * construction, and every property returns its field unchanged.
 */
using System;

namespace Reflector.Disassembler
{
    public class ExceptionHandler
    {
        private ExceptionHandlerType type;
        private int tryOffset;
        private int tryLength;
        private int handlerOffset;
        private int handlerLength;
        private int filterOffset;
        /// <summary>
        /// Only the constructor that takes a Type sets this field, so a null CatchType does not by
        /// itself tell the clause kind; read Type for that.
        /// </summary>
        private Type catchType;

        internal ExceptionHandler(ExceptionHandlerType type, int tryOffset, int tryLength, int handlerOffset, int handlerLength)
        {
            this.type = type;
            this.tryOffset = tryOffset;
            this.tryLength = tryLength;
            this.handlerOffset = handlerOffset;
            this.handlerLength = handlerLength;
        }

        internal ExceptionHandler(ExceptionHandlerType type, int tryOffset, int tryLength, int handlerOffset, int handlerLength, int filterOffset) : this(type, tryOffset, tryLength, handlerOffset, handlerLength)
        {
            this.filterOffset = filterOffset;
        }

        internal ExceptionHandler(ExceptionHandlerType type, int tryOffset, int tryLength, int handlerOffset, int handlerLength, Type catchType) : this(type, tryOffset, tryLength, handlerOffset, handlerLength)
        {
            this.catchType = catchType;
        }

        public ExceptionHandlerType Type
        {
            get
            {
                return this.type;
            }
        }
        public int TryOffset
        {
            get
            {
                return this.tryOffset;
            }
        }
        /// <summary>
        /// An offset and a length give a half-open range: with TryOffset 4 and TryLength 10, the
        /// try block covers offsets 4 through 13.
        /// </summary>
        public int TryLength
        {
            get
            {
                return this.tryLength;
            }
        }
        public int HandlerOffset
        {
            get
            {
                return this.handlerOffset;
            }
        }
        public int HandlerLength
        {
            get
            {
                return this.handlerLength;
            }
        }
        public int FilterOffset
        {
            get
            {
                return this.filterOffset;
            }
        }
        public Type CatchType
        {
            get
            {
                return this.catchType;
            }
        }
    }
}
