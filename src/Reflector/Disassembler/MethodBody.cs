using System;

namespace Reflector.Disassembler
{
    /// <summary>
    /// Decoded IL of one method, as read by ModuleReader.GetMethodBody.
    /// </summary>
    public class MethodBody
    {
        /// <summary>
        /// In offset order.
        /// </summary>
        private Instruction[] instructions;
        /// <summary>
        /// In metadata order.
        /// </summary>
        private ExceptionHandler[] exceptions;
        /// <summary>
        /// Indexed by slot.
        /// </summary>
        private Type[] locals;
        private int codeSize;

        internal MethodBody(Instruction[] instructions, ExceptionHandler[] exceptions, Type[] locals, int codeSize)
        {
            this.instructions = instructions;
            this.exceptions = exceptions;
            this.locals = locals;
            this.codeSize = codeSize;
        }

        public Instruction[] GetInstructions()
        {
            return this.instructions;
        }
        public ExceptionHandler[] GetExceptions()
        {
            return this.exceptions;
        }
        public Type[] GetLocals()
        {
            return this.locals;
        }
        /// <summary>
        /// Length of the IL in bytes, one past the last instruction.
        /// </summary>
        public int CodeSize
        {
            get
            {
                return this.codeSize;
            }
        }
    }
}
