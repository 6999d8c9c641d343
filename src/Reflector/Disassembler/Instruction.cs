/*
 * Represents one decoded IL instruction: its offset, its opcode, its raw operand bytes and its
 * operand value. Token-typed operands are stored as the raw int, and each read of Operand turns
 * them into a reflection object using the ModuleReader and the method the instruction came from.
 */
using System.Reflection;
using System.Reflection.Emit;

namespace Reflector.Disassembler
{
    public sealed class Instruction
    {
        /// <summary>
        /// Kept only so that Operand can resolve metadata tokens in the context of the declaring
        /// type and method.
        /// </summary>
        private ModuleReader moduleReader;
        private MethodBase methodBase;
        private int offset;
        private OpCode code;
        private object operand;
        private byte[] operandData;

        internal Instruction(ModuleReader moduleReader, MethodBase methodBase, int offset, OpCode code, object operand, byte[] operandData)
        {
            this.moduleReader = moduleReader;
            this.methodBase = methodBase;
            this.offset = offset;
            this.code = code;
            this.operand = operand;
            this.operandData = operandData;
        }
        public int Offset
        {
            get
            {
                return this.offset;
            }
        }
        public OpCode Code
        {
            get
            {
                return this.code;
            }
        }
        public object Operand
        {
            get
            {
                switch (this.code.OperandType)
                {
                    case OperandType.InlineField:
                    case OperandType.InlineMethod:
                    case OperandType.InlineSig:
                    case OperandType.InlineTok:
                    case OperandType.InlineType:
                        // Resolution runs on every read and is not cached; when the method is a
                        // constructor, the as-cast passes null as the method argument.
                        return this.moduleReader.ResolveToken((int) this.operand, this.methodBase.DeclaringType, this.methodBase as MethodInfo);
                }
                return this.operand;
            }
        }
        public byte[] GetOperandData()
        {
            // Returns the held array itself, so a caller that writes to it changes this
            // instruction's data.
            return this.operandData;
        }
    }
}
