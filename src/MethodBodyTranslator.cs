/*
 * Rebuilds a statement tree for one method body from its IL instructions, using the Reflector code
 * model. The constructor does all the work. TranslateStatements walks byte offsets and asks
 * TranslateTrySection for protected regions, or TranslateStatement for anything else.
 * TranslateStatement turns instructions into expressions through TranslateExpression and keeps
 * them on a shared ExpressionStack until an instruction that forms a statement pops its operands.
 * Every method shares the m_offset cursor, which FetchNextInstruction advances; look-ahead helpers
 * save and restore it. Branches become gotos from the BranchTargetMap, and ?: patterns are folded
 * by TranslateConditionEnd with a ControlFlowRestructurer.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Reflection.Emit;
using Reflector.CodeModel;
using Reflector.Disassembler;
using ExceptionHandler = Reflector.Disassembler.ExceptionHandler;
using MethodBody = Reflector.Disassembler.MethodBody;

/// <summary>
/// Translation runs entirely inside the constructor, so an instance covers exactly one method body
/// and callers only read Statements and Labels afterwards.
/// </summary>
internal class MethodBodyTranslator {
    private MethodBase m_method;
    private MethodBody m_body;
    /// <summary>
    /// Instructions in code order; FetchNextInstruction finds the current one by scanning this
    /// array for an exact offset match.
    /// </summary>
    private Instruction[] m_instructions;
    /// <summary>
    /// Exception clauses of the body; try-section selection and the catch, filter and finally
    /// lookups all scan this array.
    /// </summary>
    private ExceptionHandler[] m_handlers;
    private StatementCollection m_statements;
    /// <summary>
    /// Built once from the instructions and handlers before translation starts; every goto in the
    /// output comes from it, and it attaches labels to statements by their start offset.
    /// </summary>
    private BranchTargetMap m_labels;
    /// <summary>
    /// Maps an IL local index to its declaration and also holds the variables declared for catch
    /// clauses.
    /// </summary>
    private MethodBodyTranslator.LocalVariables m_vars;
    /// <summary>
    /// Mirrors the IL evaluation stack with partially built expressions; it must be empty again
    /// when the whole body has been translated.
    /// </summary>
    private MethodBodyTranslator.ExpressionStack m_stack = new MethodBodyTranslator.ExpressionStack();
    /// <summary>
    /// Byte offset of the next instruction to read. FetchNextInstruction moves it forward,
    /// TranslateStatements resets it, and look-ahead code saves and restores it around peeks.
    /// </summary>
    private int m_offset = 0;
    
    /// <summary>
    /// Holds the variable declarations first, followed by the translated body.
    /// </summary>
    public StatementCollection Statements {
        get {
            return this.m_statements;
        }
    }
    
    public BranchTargetMap Labels {
        get {
            return this.m_labels;
        }
    }
    
    public MethodBodyTranslator(MethodBase methodBase, MethodBody methodBody) {
        this.m_method = methodBase;
        this.m_body = methodBody;
        this.m_instructions = this.m_body.GetInstructions();
        this.m_handlers = this.m_body.GetExceptions();
        this.m_statements = new StatementCollection();
        this.m_labels = new BranchTargetMap(this.m_instructions, this.m_handlers);
        // The IL locals are declared first and in order, so m_vars[i] matches IL local i. The
        // parameter list is passed so that generated names never equal a parameter name.
        this.m_vars = new MethodBodyTranslator.LocalVariables(this.m_body.GetLocals(), this.m_method.GetParameters(), this);
        // Covers the whole body, from offset 0 to CodeSize; nested try, catch and finally bodies
        // recurse through the same method.
        StatementCollection statements = this.TranslateStatements(0, this.m_body.CodeSize);
        this.m_statements.AddRange(statements);
        // Temporaries returns the declarations reversed, and inserting each one at index 0
        // reverses them again. Example: num1, text1, obj1 come back as obj1, text1, num1, and the
        // three insertions leave num1, text1, obj1 at the top of the result.
        foreach (Statement variable in this.m_vars.Temporaries) {
            this.m_statements.Insert(0, variable);
        }
        // A leftover entry means some value was pushed that no statement ever consumed.
        if (this.m_stack.Count > 0) {
            throw new InvalidOperationException("Expression stack is corrupted.");
        }
        return;
    }
    
    /// <summary>
    /// Reads the instruction at m_offset and returns the expression it yields, popping its operands
    /// from m_stack. The result is not pushed here; callers push it when it is non-null. Null comes
    /// back for instructions that add no new value, such as nop, pop, box, the volatile prefix and
    /// the array-initialization form of ldtoken.
    /// </summary>
    private Expression TranslateExpression() {
        Instruction instruction = this.FetchNextInstruction();
        OpCode code = instruction.Code;
        switch (((ushort)(code.Value))) {
            case 0:
            {
                // 
                // nop
                // 
                return null;
            }
            // For instance methods, TranslateArgument(int) turns slot 0 into a this reference and
            // shifts the other slots down by one.
            case 2:
            {
                // 
                // ldarg.0
                // 
                return this.TranslateArgument(0);
            }
            case 3:
            {
                // 
                // ldarg.1
                // 
                return this.TranslateArgument(1);
            }
            case 4:
            {
                // 
                // ldarg.2
                // 
                return this.TranslateArgument(2);
            }
            case 5:
            {
                // 
                // ldarg.3
                // 
                return this.TranslateArgument(3);
            }
            // The index here is the IL local index. It is valid because the constructor of
            // LocalVariables declares the IL locals before any catch variable is added.
            case 6:
            {
                // 
                // ldloc.0
                // 
                return new VariableReferenceExpression(this.m_vars[0]);
            }
            case 7:
            {
                // 
                // ldloc.1
                // 
                return new VariableReferenceExpression(this.m_vars[1]);
            }
            case 8:
            {
                // 
                // ldloc.2
                // 
                return new VariableReferenceExpression(this.m_vars[2]);
            }
            case 9:
            {
                // 
                // ldloc.3
                // 
                return new VariableReferenceExpression(this.m_vars[3]);
            }
            // The short and long argument forms carry a ParameterInfo operand, so the parameter's
            // name is used directly without slot arithmetic.
            case 14:
            {
                // 
                // ldarg.s
                // 
                return this.TranslateArgument(((ParameterInfo)(instruction.Operand)));
            }
            case 15:
            {
                // 
                // ldarga.s
                // 
                return this.TranslateAddressOf(this.TranslateArgument(((ParameterInfo)(instruction.Operand))));
            }
            case 17:
            {
                // 
                // ldloc.s
                // 
                return new VariableReferenceExpression(this.m_vars[((int)(instruction.Operand))]);
            }
            case 18:
            {
                // 
                // ldloca.s
                // 
                return this.TranslateAddressOf(new VariableReferenceExpression(this.m_vars[((int)(instruction.Operand))]));
            }
            case 20:
            {
                // 
                // ldnull
                // 
                return new PrimitiveExpression(null);
            }
            case 21:
            {
                // 
                // ldc.i4.m1
                // 
                return new PrimitiveExpression(-1);
            }
            case 22:
            {
                // 
                // ldc.i4.0
                // 
                return new PrimitiveExpression(0);
            }
            case 23:
            {
                // 
                // ldc.i4.1
                // 
                return new PrimitiveExpression(1);
            }
            case 24:
            {
                // 
                // ldc.i4.2
                // 
                return new PrimitiveExpression(2);
            }
            case 25:
            {
                // 
                // ldc.i4.3
                // 
                return new PrimitiveExpression(3);
            }
            case 26:
            {
                // 
                // ldc.i4.4
                // 
                return new PrimitiveExpression(4);
            }
            case 27:
            {
                // 
                // ldc.i4.5
                // 
                return new PrimitiveExpression(5);
            }
            case 28:
            {
                // 
                // ldc.i4.6
                // 
                return new PrimitiveExpression(6);
            }
            case 29:
            {
                // 
                // ldc.i4.7
                // 
                return new PrimitiveExpression(7);
            }
            case 30:
            {
                // 
                // ldc.i4.8
                // 
                return new PrimitiveExpression(8);
            }
            // The operand is read as a signed byte and widened to int, so its sign is kept; an
            // operand of -5 stays -5.
            case 31:
            {
                // 
                // ldc.i4.s
                // 
                return new PrimitiveExpression(((int)(((sbyte)(instruction.Operand)))));
            }
            case 32:
            {
                // 
                // ldc.i4
                // 
                return new PrimitiveExpression(((int)(instruction.Operand)));
            }
            case 33:
            {
                // 
                // ldc.i8
                // 
                return new PrimitiveExpression(((long)(instruction.Operand)));
            }
            case 34:
            {
                // 
                // ldc.r4
                // 
                return new PrimitiveExpression(((float)(instruction.Operand)));
            }
            case 35:
            {
                // 
                // ldc.r8
                // 
                return new PrimitiveExpression(((double)(instruction.Operand)));
            }
            // Returns the node that is already on top, and the caller pushes it again, so both
            // stack slots refer to one object. A later change through either slot, such as the
            // initializer that the ldtoken case adds to an array creation, is visible through
            // both.
            case 37:
            {
                // 
                // dup
                // 
                return this.m_stack.Peek();
            }
            // Only an ordinary discard reaches this case. A discarded method result is caught
            // earlier in TranslateStatement's default branch and becomes a statement.
            case 38:
            {
                // 
                // pop
                // 
                this.m_stack.Pop();
                return null;
            }
            // All ldind widths produce the same dereference expression; the element size is not
            // recorded.
            case 70:
            {
                // 
                // ldind.i1
                // 
                return this.TranslateAddressDereference(this.m_stack.Pop());
            }
            case 71:
            {
                // 
                // ldind.u1
                // 
                return this.TranslateAddressDereference(this.m_stack.Pop());
            }
            case 72:
            {
                // 
                // ldind.i2
                // 
                return this.TranslateAddressDereference(this.m_stack.Pop());
            }
            case 73:
            {
                // 
                // ldind.u2
                // 
                return this.TranslateAddressDereference(this.m_stack.Pop());
            }
            case 74:
            {
                // 
                // ldind.i4
                // 
                return this.TranslateAddressDereference(this.m_stack.Pop());
            }
            case 75:
            {
                // 
                // ldind.u4
                // 
                return this.TranslateAddressDereference(this.m_stack.Pop());
            }
            case 76:
            {
                // 
                // ldind.i8
                // 
                return this.TranslateAddressDereference(this.m_stack.Pop());
            }
            case 77:
            {
                // 
                // ldind.i
                // 
                return this.TranslateAddressDereference(this.m_stack.Pop());
            }
            case 78:
            {
                // 
                // ldind.r4
                // 
                return this.TranslateAddressDereference(this.m_stack.Pop());
            }
            case 79:
            {
                // 
                // ldind.r8
                // 
                return this.TranslateAddressDereference(this.m_stack.Pop());
            }
            case 80:
            {
                // 
                // ldind.ref
                // 
                return this.TranslateAddressDereference(this.m_stack.Pop());
            }
            case 88:
            {
                // 
                // add
                // 
                return this.TranslateBinaryOperator(BinaryOperatorType.Add);
            }
            case 89:
            {
                // 
                // sub
                // 
                return this.TranslateBinaryOperator(BinaryOperatorType.Subtract);
            }
            case 90:
            {
                // 
                // mul
                // 
                return this.TranslateBinaryOperator(BinaryOperatorType.Multiply);
            }
            case 91:
            {
                // 
                // div
                // 
                return this.TranslateBinaryOperator(BinaryOperatorType.Divide);
            }
            // The unsigned variants here and below map to the same operator as the signed ones,
            // because signedness has no place in the expression tree.
            case 92:
            {
                // 
                // div.un
                // 
                return this.TranslateBinaryOperator(BinaryOperatorType.Divide);
            }
            case 93:
            {
                // 
                // rem
                // 
                return this.TranslateBinaryOperator(BinaryOperatorType.Modulus);
            }
            case 94:
            {
                // 
                // rem.un
                // 
                return this.TranslateBinaryOperator(BinaryOperatorType.Modulus);
            }
            case 95:
            {
                // 
                // and
                // 
                return this.TranslateBinaryOperator(BinaryOperatorType.BitwiseAnd);
            }
            case 96:
            {
                // 
                // or
                // 
                return this.TranslateBinaryOperator(BinaryOperatorType.BitwiseOr);
            }
            case 97:
            {
                // 
                // xor
                // 
                return this.TranslateBinaryOperator(BinaryOperatorType.BitwiseExclusiveOr);
            }
            case 98:
            {
                // 
                // shl
                // 
                return this.TranslateBinaryOperator(BinaryOperatorType.ShiftLeft);
            }
            case 99:
            {
                // 
                // shr
                // 
                return this.TranslateBinaryOperator(BinaryOperatorType.ShiftRight);
            }
            case 100:
            {
                // 
                // shr.un
                // 
                return this.TranslateBinaryOperator(BinaryOperatorType.ShiftRight);
            }
            case 101:
            {
                // 
                // neg
                // 
                return this.TranslateUnaryOperator(UnaryOperatorType.Negate);
            }
            case 102:
            {
                // 
                // not
                // 
                return this.TranslateUnaryOperator(UnaryOperatorType.Not);
            }
            // TranslateTypeConversion adds a cast only when the operand's static type differs from
            // the target type. Example: conv.i4 applied to an Int32 local returns the local
            // unchanged, while conv.i4 applied to an Int64 local wraps it in a CastExpression to
            // Int32.
            case 103:
            {
                // 
                // conv.i1
                // 
                return this.TranslateTypeConversion(this.GetDotNetType("System.SByte"), this.m_stack.Pop());
            }
            case 104:
            {
                // 
                // conv.i2
                // 
                return this.TranslateTypeConversion(this.GetDotNetType("System.Int16"), this.m_stack.Pop());
            }
            case 105:
            {
                // 
                // conv.i4
                // 
                return this.TranslateTypeConversion(this.GetDotNetType("System.Int32"), this.m_stack.Pop());
            }
            case 106:
            {
                // 
                // conv.i8
                // 
                return this.TranslateTypeConversion(this.GetDotNetType("System.Int64"), this.m_stack.Pop());
            }
            case 107:
            {
                // 
                // conv.r4
                // 
                return this.TranslateTypeConversion(this.GetDotNetType("System.Single"), this.m_stack.Pop());
            }
            case 108:
            {
                // 
                // conv.r8
                // 
                return this.TranslateTypeConversion(this.GetDotNetType("System.Double"), this.m_stack.Pop());
            }
            case 109:
            {
                // 
                // conv.u4
                // 
                return this.TranslateTypeConversion(this.GetDotNetType("System.UInt32"), this.m_stack.Pop());
            }
            case 110:
            {
                // 
                // conv.u8
                // 
                return this.TranslateTypeConversion(this.GetDotNetType("System.UInt64"), this.m_stack.Pop());
            }
            case 113:
            {
                // 
                // ldobj
                // 
                return this.TranslateAddressDereference(this.m_stack.Pop());
            }
            case 114:
            {
                // 
                // ldstr
                // 
                return new PrimitiveExpression(((string)(instruction.Operand)));
            }
            case 115:
            {
                // 
                // newobj
                // 
                return this.TranslateObjectCreate(((MethodBase)(instruction.Operand)));
            }
            case 116:
            {
                // 
                // castclass
                // 
                return this.TranslateTypeConversion(((Type)(instruction.Operand)), this.m_stack.Pop());
            }
            // Becomes an 'as' expression on the popped value, not a cast.
            case 117:
            {
                // 
                // isinst
                // 
                return new AsTypeExpression(this.TranslateType(((Type)(instruction.Operand))), this.m_stack.Pop());
            }
            case 118:
            {
                // 
                // conv.r.un
                // 
                return this.TranslateTypeConversion(this.GetDotNetType("System.Double"), this.m_stack.Pop());
            }
            // Treated as a cast of the popped object to the operand type.
            case 121:
            {
                // 
                // unbox
                // 
                return this.TranslateTypeConversion(((Type)(instruction.Operand)), this.m_stack.Pop());
            }
            // For an instance field, TranslateMember pops the object reference; static fields use
            // a type reference and pop nothing.
            case 123:
            {
                // 
                // ldfld
                // 
                return this.TranslateMember(((MemberInfo)(instruction.Operand)));
            }
            case 124:
            {
                // 
                // ldflda
                // 
                return this.TranslateAddressOf(this.TranslateMember(((MemberInfo)(instruction.Operand))));
            }
            case 126:
            {
                // 
                // ldsfld
                // 
                return this.TranslateMember(((MemberInfo)(instruction.Operand)));
            }
            case 127:
            {
                // 
                // ldsflda
                // 
                return this.TranslateAddressOf(this.TranslateMember(((MemberInfo)(instruction.Operand))));
            }
            case 130:
            {
                // 
                // conv.ovf.i1.un
                // 
                return this.TranslateTypeConversion(this.GetDotNetType("System.SByte"), this.m_stack.Pop());
            }
            case 131:
            {
                // 
                // conv.ovf.i2.un
                // 
                return this.TranslateTypeConversion(this.GetDotNetType("System.Int16"), this.m_stack.Pop());
            }
            case 132:
            {
                // 
                // conv.ovf.i4.un
                // 
                return this.TranslateTypeConversion(this.GetDotNetType("System.Int32"), this.m_stack.Pop());
            }
            case 133:
            {
                // 
                // conv.ovf.i8.un
                // 
                return this.TranslateTypeConversion(this.GetDotNetType("System.Int64"), this.m_stack.Pop());
            }
            case 134:
            {
                // 
                // conv.ovf.u1.un
                // 
                return this.TranslateTypeConversion(this.GetDotNetType("System.Byte"), this.m_stack.Pop());
            }
            case 135:
            {
                // 
                // conv.ovf.u2.un
                // 
                return this.TranslateTypeConversion(this.GetDotNetType("System.UInt16"), this.m_stack.Pop());
            }
            case 136:
            {
                // 
                // conv.ovf.u4.un
                // 
                return this.TranslateTypeConversion(this.GetDotNetType("System.UInt32"), this.m_stack.Pop());
            }
            case 137:
            {
                // 
                // conv.ovf.u8.un
                // 
                return this.TranslateTypeConversion(this.GetDotNetType("System.UInt64"), this.m_stack.Pop());
            }
            case 138:
            {
                // 
                // conv.ovf.i.un
                // 
                return this.TranslateTypeConversion(this.GetDotNetType("System.IntPtr"), this.m_stack.Pop());
            }
            case 139:
            {
                // 
                // conv.ovf.u.un
                // 
                return this.TranslateTypeConversion(this.GetDotNetType("System.UIntPtr"), this.m_stack.Pop());
            }
            // Returns null, so TranslateStatement pushes nothing and the value being boxed stays
            // on the stack unchanged.
            case 140:
            {
                // 
                // box
                // 
                return null;
            }
            // The element count is on top of the stack; the element type comes from the operand.
            case 141:
            {
                // 
                // newarr
                // 
                ArrayCreateExpression array = new ArrayCreateExpression();
                array.CreateType = this.TranslateType(((Type)(instruction.Operand)));
                array.SizeExpression = this.m_stack.Pop();
                return array;
            }
            // Array.get_Length is a special-name getter, so TranslateMethodCall turns it into a
            // Length property reference whose target is the array popped from the stack.
            case 142:
            {
                // 
                // ldlen
                // 
                return this.TranslateMethodCall(this.GetDotNetType("System.Array").GetMethod("get_Length"));
            }
            // TranslateArrayIndexer pops the index and then the array, and the indexer is wrapped
            // in an address-of.
            case 143:
            {
                // 
                // ldelema
                // 
                return this.TranslateAddressOf(this.TranslateArrayIndexer());
            }
            case 144:
            case 145:
            case 146:
            case 147:
            case 148:
            case 149:
            case 150:
            case 151:
            case 152:
            case 153:
            case 154:
            {
                // 
                // ldelem.*
                // 
                return this.TranslateArrayIndexer();
            }
            case 179:
            {
                // 
                // conv.ovf.i1
                // 
                return this.TranslateTypeConversion(this.GetDotNetType("System.SByte"), this.m_stack.Pop());
            }
            case 180:
            {
                // 
                // conv.ovf.u1
                // 
                return this.TranslateTypeConversion(this.GetDotNetType("System.Byte"), this.m_stack.Pop());
            }
            case 181:
            {
                // 
                // conv.ovf.i2
                // 
                return this.TranslateTypeConversion(this.GetDotNetType("System.Int16"), this.m_stack.Pop());
            }
            case 182:
            {
                // 
                // conv.ovf.u2
                // 
                return this.TranslateTypeConversion(this.GetDotNetType("System.UInt16"), this.m_stack.Pop());
            }
            case 183:
            {
                // 
                // conv.ovf.i4
                // 
                return this.TranslateTypeConversion(this.GetDotNetType("System.Int32"), this.m_stack.Pop());
            }
            case 184:
            {
                // 
                // conv.ovf.u4
                // 
                return this.TranslateTypeConversion(this.GetDotNetType("System.UInt32"), this.m_stack.Pop());
            }
            case 185:
            {
                // 
                // conv.ovf.i8
                // 
                return this.TranslateTypeConversion(this.GetDotNetType("System.Int64"), this.m_stack.Pop());
            }
            case 186:
            {
                // 
                // conv.ovf.u8
                // 
                return this.TranslateTypeConversion(this.GetDotNetType("System.UInt64"), this.m_stack.Pop());
            }
            // Also consumes the instruction that follows, which must be a call whose MethodInfo
            // operand decides the meaning, so m_offset ends up past both instructions.
            case 208:
            {
                // 
                // ldtoken
                // 
                // Used by typeof and by array initializers.
                // 
                Instruction next = this.FetchNextInstruction();
                MethodInfo helper = ((MethodInfo)(next.Operand));
                // A token passed to Type.GetTypeFromHandle becomes typeof(T) for the token's type.
                if ((helper.DeclaringType.FullName == "System.Type") && (helper.Name == "GetTypeFromHandle")) {
                    return new TypeOfExpression(this.TranslateType(((Type)(instruction.Operand))));
                }
                else {
                    // Pops the top entry, casts the entry below it to ArrayCreateExpression, adds
                    // one string initializer and pushes the array back. The cast throws if that
                    // entry is not an array creation.
                    if ((helper.DeclaringType.FullName == "System.Runtime.CompilerServices.RuntimeHelpers") && (helper.Name == "InitializeArray")) {
                        this.m_stack.Pop();
                        ArrayCreateExpression array = ((ArrayCreateExpression)(this.m_stack.Pop()));
                        array.Initializers.Add(new PrimitiveExpression("ERROR"));
                        this.m_stack.Push(array);
                        return null;
                    }
                    else {
                        // Any other helper after ldtoken is rejected, and the message gives the
                        // offset as four hex digits.
                        throw new NotSupportedException("\'ldtoken\' at offset " + instruction.Offset.ToString("X4", CultureInfo.InvariantCulture));
                    }
                }
            }
            case 209:
            {
                // 
                // conv.u2
                // 
                return this.TranslateTypeConversion(this.GetDotNetType("System.UInt16"), this.m_stack.Pop());
            }
            case 210:
            {
                // 
                // conv.u1
                // 
                return this.TranslateTypeConversion(this.GetDotNetType("System.Byte"), this.m_stack.Pop());
            }
            // Returns the operand itself with no cast; conv.u below does the same.
            case 211:
            {
                // 
                // conv.i
                // 
                return this.m_stack.Pop();
            }
            case 212:
            {
                // 
                // conv.ovf.i
                // 
                return this.TranslateTypeConversion(this.GetDotNetType("System.IntPtr"), this.m_stack.Pop());
            }
            case 213:
            {
                // 
                // conv.ovf.u
                // 
                return this.TranslateTypeConversion(this.GetDotNetType("System.UIntPtr"), this.m_stack.Pop());
            }
            case 214:
            {
                // 
                // add.ovf
                // 
                return this.TranslateBinaryOperator(BinaryOperatorType.Add);
            }
            case 215:
            {
                // 
                // add.ovf.un
                // 
                return this.TranslateBinaryOperator(BinaryOperatorType.Add);
            }
            case 216:
            {
                // 
                // mul.ovf
                // 
                return this.TranslateBinaryOperator(BinaryOperatorType.Multiply);
            }
            case 217:
            {
                // 
                // mul.ovf.un
                // 
                return this.TranslateBinaryOperator(BinaryOperatorType.Multiply);
            }
            case 218:
            {
                // 
                // sub.ovf
                // 
                return this.TranslateBinaryOperator(BinaryOperatorType.Subtract);
            }
            case 219:
            {
                // 
                // sub.ovf.un
                // 
                return this.TranslateBinaryOperator(BinaryOperatorType.Subtract);
            }
            case 224:
            {
                // 
                // conv.u
                // 
                return this.m_stack.Pop();
            }
            // Yields a string literal expression, not a reference to an argument list.
            case 65024:
            {
                // 
                // arglist
                // 
                return new PrimitiveExpression("ERROR: __arglist");
            }
            // Comparison instructions become boolean-valued binary expressions; ceq uses identity
            // equality.
            case 65025:
            {
                // 
                // ceq
                // 
                return this.TranslateBinaryOperator(BinaryOperatorType.IdentityEquality);
            }
            case 65026:
            {
                // 
                // cgt
                // 
                return this.TranslateBinaryOperator(BinaryOperatorType.GreaterThan);
            }
            case 65027:
            {
                // 
                // cgt.un
                // 
                return this.TranslateBinaryOperator(BinaryOperatorType.GreaterThan);
            }
            case 65028:
            {
                // 
                // clt
                // 
                return this.TranslateBinaryOperator(BinaryOperatorType.LessThan);
            }
            case 65029:
            {
                // 
                // clt.un
                // 
                return this.TranslateBinaryOperator(BinaryOperatorType.LessThan);
            }
            // For an instance method, TranslateTarget pops the object pushed before ldftn, and
            // TranslateObjectCreate later copies it into the delegate's Target.
            case 65030:
            {
                // 
                // ldftn
                // 
                return this.TranslateMember(((MemberInfo)(instruction.Operand)));
            }
            // Pops one entry before TranslateMember runs, and TranslateMember pops another as the
            // target when the method is an instance method.
            case 65031:
            {
                // 
                // ldvirtftn
                // 
                this.m_stack.Pop();
                return this.TranslateMember(((MemberInfo)(instruction.Operand)));
            }
            case 65034:
            {
                // 
                // ldarga
                // 
                return this.TranslateAddressOf(this.TranslateArgument(((ParameterInfo)(instruction.Operand))));
            }
            case 65037:
            {
                // 
                // ldloca
                // 
                return this.TranslateAddressOf(new VariableReferenceExpression(this.m_vars[((int)(instruction.Operand))]));
            }
            case 65043:
            {
                // 
                // volatile.
                // 
                return null;
            }
            case 65052:
            {
                // 
                // sizeof
                // 
                return new SizeOfExpression(this.TranslateType(((Type)(instruction.Operand))));
            }
            // Reached when TranslateStatement rewinds over a call to a method that returns a
            // value, so the call becomes an operand for a later instruction.
            case 40:
            case 111:
            {
                // 
                // call
                // 
                // callvirt
                // 
                Expression call = this.TranslateMethodCall(((MethodBase)(instruction.Operand)));
                if (call == null) {
                    throw new NotSupportedException("Call at offset " + instruction.Offset.ToString("X4", CultureInfo.InvariantCulture) + " is not an expression.");
                }
                else {
                    return call;
                }
            }
        }
        // The message joins the opcode name, its value as four hex digits and the offset as four
        // hex digits.
        string[] message = new string[6];
        message[0] = code.Name;
        message[1] = " (OpCode ";
        message[2] = code.Value.ToString("X4", CultureInfo.InvariantCulture);
        message[3] = ") at offset ";
        message[4] = instruction.Offset.ToString("X4", CultureInfo.InvariantCulture);
        message[5] = " not handled.";
        throw new NotSupportedException(string.Concat(message));
    }
    
    /// <summary>
    /// Loops over instructions until one of them forms a statement. Every instruction that does not
    /// form a statement is rewound and re-read by TranslateExpression, and its non-null result is
    /// pushed, so operands pile up on m_stack for the instruction that finally consumes them.
    /// Returns null for endfinally.
    /// </summary>
    private Statement TranslateStatement() {
        while (true) {
            // Saving the start offset lets a case rewind so that TranslateExpression can re-read
            // the same instruction from the beginning.
            int start = this.m_offset;
            Instruction instruction = this.FetchNextInstruction();
            OpCode code = instruction.Code;
            switch (((ushort)(code.Value))) {
                case 10:
                {
                    // 
                    // stloc.0
                    // 
                    return new AssignStatement(new VariableReferenceExpression(this.m_vars[0]), this.m_stack.Pop());
                }
                case 11:
                {
                    // 
                    // stloc.1
                    // 
                    return new AssignStatement(new VariableReferenceExpression(this.m_vars[1]), this.m_stack.Pop());
                }
                case 12:
                {
                    // 
                    // stloc.2
                    // 
                    return new AssignStatement(new VariableReferenceExpression(this.m_vars[2]), this.m_stack.Pop());
                }
                case 13:
                {
                    // 
                    // stloc.3
                    // 
                    return new AssignStatement(new VariableReferenceExpression(this.m_vars[3]), this.m_stack.Pop());
                }
                case 16:
                {
                    // 
                    // starg.s
                    // 
                    return new AssignStatement(this.TranslateArgument(((ParameterInfo)(instruction.Operand))), this.m_stack.Pop());
                }
                case 19:
                {
                    // 
                    // stloc.s
                    // 
                    return new AssignStatement(new VariableReferenceExpression(this.m_vars[((int)(instruction.Operand))]), this.m_stack.Pop());
                }
                // A value is popped only when the method is a MethodInfo with a non-void return
                // type; constructors and void methods return with no expression.
                case 42:
                {
                    // 
                    // ret
                    // 
                    MethodReturnStatement returnStatement = new MethodReturnStatement();
                    MethodInfo method = (this.m_method as MethodInfo);
                    if (((method != null) && (method.ReturnType != this.GetDotNetType("System.Void")))) {
                        returnStatement.Expression = this.m_stack.Pop();
                    }
                    return returnStatement;
                }
                // TranslateBranch emits a plain goto, or builds a ?: expression when values are
                // still pending on the stack.
                case 43:
                case 56:
                {
                    // 
                    // br.s
                    // 
                    // br
                    // 
                    return this.TranslateBranch(((int)(instruction.Operand)));
                }
                // The Peek leaves the tested value in place and a constant of its type's default
                // goes above it. The two-operand comparison then pops the constant as right and
                // the value as left. Examples: a bool becomes 'flag == false', an int becomes 'x
                // == 0' and a reference becomes 'obj == null'.
                case 44:
                {
                    // 
                    // brfalse.s
                    // 
                    this.m_stack.Push(new PrimitiveExpression(this.DefaultValue(this.m_stack.Peek())));
                    // The fourth and fifth arguments record the short form and the unsigned form
                    // of the branch. TranslateBinaryOperator takes them but does not use them, so
                    // all branch variants produce the same statement shape.
                    return this.TranslateBinaryOperator(BinaryOperatorType.IdentityEquality, 2, ((int)(instruction.Operand)), true, false);
                }
                // Same scheme with inequality, giving forms such as 'obj != null' or 'count != 0'.
                case 45:
                {
                    // 
                    // brtrue.s
                    // 
                    this.m_stack.Push(new PrimitiveExpression(this.DefaultValue(this.m_stack.Peek())));
                    return this.TranslateBinaryOperator(BinaryOperatorType.IdentityInequality, 2, ((int)(instruction.Operand)), true, false);
                }
                // Both operands are already on the stack; the right one is on top.
                case 46:
                {
                    // 
                    // beq.s
                    // 
                    return this.TranslateBinaryOperator(BinaryOperatorType.IdentityEquality, 2, ((int)(instruction.Operand)), true, false);
                }
                case 47:
                {
                    // 
                    // bge.s
                    // 
                    return this.TranslateBinaryOperator(BinaryOperatorType.GreaterThanOrEqual, 2, ((int)(instruction.Operand)), true, false);
                }
                case 48:
                {
                    // 
                    // bgt.s
                    // 
                    return this.TranslateBinaryOperator(BinaryOperatorType.GreaterThan, 2, ((int)(instruction.Operand)), true, false);
                }
                case 49:
                {
                    // 
                    // ble.s
                    // 
                    return this.TranslateBinaryOperator(BinaryOperatorType.LessThanOrEqual, 2, ((int)(instruction.Operand)), true, false);
                }
                case 50:
                {
                    // 
                    // blt.s
                    // 
                    return this.TranslateBinaryOperator(BinaryOperatorType.LessThan, 2, ((int)(instruction.Operand)), true, false);
                }
                case 51:
                {
                    // 
                    // bne.un.s
                    // 
                    return this.TranslateBinaryOperator(BinaryOperatorType.IdentityInequality, 2, ((int)(instruction.Operand)), true, true);
                }
                case 52:
                {
                    // 
                    // bge.un.s
                    // 
                    return this.TranslateBinaryOperator(BinaryOperatorType.GreaterThanOrEqual, 2, ((int)(instruction.Operand)), true, true);
                }
                case 53:
                {
                    // 
                    // bgt.un.s
                    // 
                    return this.TranslateBinaryOperator(BinaryOperatorType.GreaterThan, 2, ((int)(instruction.Operand)), true, true);
                }
                case 54:
                {
                    // 
                    // ble.un.s
                    // 
                    return this.TranslateBinaryOperator(BinaryOperatorType.LessThanOrEqual, 2, ((int)(instruction.Operand)), true, true);
                }
                case 55:
                {
                    // 
                    // blt.un.s
                    // 
                    return this.TranslateBinaryOperator(BinaryOperatorType.LessThan, 2, ((int)(instruction.Operand)), true, true);
                }
                case 57:
                {
                    // 
                    // brfalse
                    // 
                    this.m_stack.Push(new PrimitiveExpression(this.DefaultValue(this.m_stack.Peek())));
                    return this.TranslateBinaryOperator(BinaryOperatorType.IdentityEquality, 2, ((int)(instruction.Operand)), false, false);
                }
                case 58:
                {
                    // 
                    // brtrue
                    // 
                    this.m_stack.Push(new PrimitiveExpression(this.DefaultValue(this.m_stack.Peek())));
                    return this.TranslateBinaryOperator(BinaryOperatorType.IdentityInequality, 2, ((int)(instruction.Operand)), false, false);
                }
                case 59:
                {
                    // 
                    // beq
                    // 
                    return this.TranslateBinaryOperator(BinaryOperatorType.IdentityEquality, 2, ((int)(instruction.Operand)), false, false);
                }
                case 60:
                {
                    // 
                    // bge
                    // 
                    return this.TranslateBinaryOperator(BinaryOperatorType.GreaterThanOrEqual, 2, ((int)(instruction.Operand)), false, false);
                }
                case 61:
                {
                    // 
                    // bgt
                    // 
                    return this.TranslateBinaryOperator(BinaryOperatorType.GreaterThan, 2, ((int)(instruction.Operand)), false, false);
                }
                case 62:
                {
                    // 
                    // ble
                    // 
                    return this.TranslateBinaryOperator(BinaryOperatorType.LessThanOrEqual, 2, ((int)(instruction.Operand)), false, false);
                }
                case 63:
                {
                    // 
                    // blt
                    // 
                    return this.TranslateBinaryOperator(BinaryOperatorType.LessThan, 2, ((int)(instruction.Operand)), false, false);
                }
                case 64:
                {
                    // 
                    // bne.un
                    // 
                    return this.TranslateBinaryOperator(BinaryOperatorType.IdentityInequality, 2, ((int)(instruction.Operand)), false, true);
                }
                case 65:
                {
                    // 
                    // bge.un
                    // 
                    return this.TranslateBinaryOperator(BinaryOperatorType.GreaterThanOrEqual, 2, ((int)(instruction.Operand)), false, true);
                }
                case 66:
                {
                    // 
                    // bgt.un
                    // 
                    return this.TranslateBinaryOperator(BinaryOperatorType.GreaterThan, 2, ((int)(instruction.Operand)), false, true);
                }
                case 67:
                {
                    // 
                    // ble.un
                    // 
                    return this.TranslateBinaryOperator(BinaryOperatorType.LessThanOrEqual, 2, ((int)(instruction.Operand)), false, true);
                }
                case 68:
                {
                    // 
                    // blt.un
                    // 
                    return this.TranslateBinaryOperator(BinaryOperatorType.LessThan, 2, ((int)(instruction.Operand)), false, true);
                }
                // The operand lists one branch target per case value, starting at 0.
                case 69:
                {
                    // 
                    // switch
                    // 
                    return this.TranslateSwitchStatement(((int[])(instruction.Operand)));
                }
                // Every stind width shares TranslateIndirectAssign, which pops the value and then
                // the address.
                case 81:
                case 82:
                case 83:
                case 84:
                case 85:
                case 86:
                case 87:
                {
                    // 
                    // stind.*
                    // 
                    return this.TranslateIndirectAssign();
                }
                // TranslateCopyObjectStatement pops the source address before the destination
                // address.
                case 112:
                {
                    // 
                    // cpobj
                    // 
                    return this.TranslateCopyObjectStatement();
                }
                // The statement form is tried first. If it returns null (a call that returns a
                // value), nothing has been popped yet, so the instruction is rewound, re-read as
                // an expression and pushed, and the loop continues. A later stloc, pop or other
                // consumer then uses the result.
                case 40:
                case 111:
                {
                    // 
                    // call
                    // 
                    // callvirt
                    // 
                    Statement callStatement = this.TranslateMethodCallStatement(((MethodBase)(instruction.Operand)));
                    if (callStatement != null) {
                        return callStatement;
                    }
                    else {
                        this.m_offset = start;
                        Expression call = this.TranslateExpression();
                        this.m_stack.Push(call);
                        continue;
                    }
                }
                case 122:
                {
                    // 
                    // throw
                    // 
                    return new ThrowExceptionStatement(this.m_stack.Pop());
                }
                // The value sits on top, so it is popped before TranslateMember pops the object
                // that owns the field.
                case 125:
                {
                    // 
                    // stfld
                    // 
                    Expression value = this.m_stack.Pop();
                    return new AssignStatement(this.TranslateMember(((FieldInfo)(instruction.Operand))), value);
                }
                case 128:
                {
                    // 
                    // stsfld
                    // 
                    return new AssignStatement(this.TranslateMember(((FieldInfo)(instruction.Operand))), this.m_stack.Pop());
                }
                case 129:
                {
                    // 
                    // stobj
                    // 
                    return this.TranslateIndirectAssign();
                }
                // The value is popped first; TranslateArrayIndexer then pops the index and the
                // array beneath it.
                case 155:
                case 156:
                case 157:
                case 158:
                case 159:
                case 160:
                case 161:
                case 162:
                {
                    // 
                    // stelem.i
                    // 
                    // stelem.i1
                    // 
                    // stelem.i2
                    // 
                    // stelem.i4
                    // 
                    // stelem.i8
                    // 
                    // stelem.r4
                    // 
                    // stelem.r8
                    // 
                    // stelem.ref
                    // 
                    Expression value = this.m_stack.Pop();
                    return new AssignStatement(this.TranslateArrayIndexer(), value);
                }
                // Returns null; TranslateStatements passes it to AttachStatement and adds only a
                // non-null result.
                case 220:
                {
                    // 
                    // endfinally
                    // 
                    return null;
                }
                // TranslateJump discards whatever is on the stack and may follow a chained leave
                // to its final target.
                case 221:
                case 222:
                {
                    // 
                    // leave
                    // 
                    // leave.s
                    // 
                    return this.TranslateJump(((int)(instruction.Operand)));
                }
                case 223:
                {
                    // 
                    // stind.i
                    // 
                    return this.TranslateIndirectAssign();
                }
                // Pushes the dereferenced target and then the default constant for its type, and
                // TranslateAssign pops them in reverse, giving '*address = default'. Example: for
                // a value-type target the right-hand side is the constant 0.
                case 65045:
                {
                    // 
                    // initobj
                    // 
                    Expression target = this.TranslateAddressDereference(this.m_stack.Pop());
                    this.m_stack.Push(target);
                    this.m_stack.Push(new PrimitiveExpression(this.DefaultValue(target)));
                    return this.TranslateAssign();
                }
                // A ThrowExceptionStatement without an expression stands for rethrowing the
                // current exception.
                case 65050:
                {
                    // 
                    // rethrow
                    // 
                    return new ThrowExceptionStatement();
                }
                default:
                {
                    // 
                    // A discarded method result becomes a statement of its own.
                    // 
                    if (code.Value == 38) {
                        // Only a method invocation on top becomes its own statement. Any other
                        // value reaches TranslateExpression's pop case and is discarded silently.
                        MethodInvokeExpression invoke = (this.m_stack.Peek() as MethodInvokeExpression);
                        if (invoke != null) {
                            return new ExpressionStatement(this.m_stack.Pop());
                        }
                    }
                    // Rewinds so the instruction is read again as an expression. The break below
                    // leaves only the switch, so the while loop goes on with the next instruction.
                    this.m_offset = start;
                    Expression expression = this.TranslateExpression();
                    if (expression != null) {
                        this.m_stack.Push(expression);
                    }
                    break;
                }
            }
        }
    }
    
    /// <summary>
    /// Picks the constant used by brfalse, brtrue and initobj from the expression's static type:
    /// false for Boolean, the int 0 for any other value type, and null for reference types.
    /// Example: a long operand gets the int 0, and a string operand gets null.
    /// </summary>
    private object DefaultValue(Expression expression) {
        System.Type type = expression.GetExpressionType(this.m_method);
        if ((type == this.GetDotNetType("System.Boolean"))) {
            return false;
        }
        if (type.IsValueType) {
            return 0;
        }
        else {
            if (type.IsEnum) {
                return 0;
            }
        }
        return null;
    }
    
    /// <summary>
    /// Resolves a type by its full name with Type.GetType; here it is used only for core-library
    /// names such as System.Int32.
    /// </summary>
    private Type GetDotNetType(string typeName) {
        return Type.GetType(typeName);
    }
    
    /// <summary>
    /// Searches declared members of the type, then of each base type in turn, until a property with
    /// the name and index parameter types is found. An empty types array selects a plain property,
    /// and a non-empty one selects an indexer overload.
    /// </summary>
    private PropertyInfo GetProperty(Type type, string name, Type[] types) {
        PropertyInfo property = null;
        System.Type current = type;
        while ((property == null)) {
            property = current.GetProperty(name, BindingFlags.DeclaredOnly | BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, null, types, null);
            current = current.BaseType;
        }
        return property;
    }
    
    private TypeReference TranslateType(Type type) {
        return new TypeReference(type);
    }
    
    /// <summary>
    /// The index is on top of the stack and the array is beneath it, so the pop order matters; only
    /// a single index is produced.
    /// </summary>
    private Expression TranslateArrayIndexer() {
        ArrayIndexerExpression indexer = new ArrayIndexerExpression();
        indexer.Indices.Add(this.m_stack.Pop());
        indexer.Target = this.m_stack.Pop();
        return indexer;
    }
    
    /// <summary>
    /// Compares the wanted type with the expression's static type for the current method and adds a
    /// CastExpression only when they differ.
    /// </summary>
    private Expression TranslateTypeConversion(Type type, Expression expression) {
        if ((type != expression.GetExpressionType(this.m_method))) {
            return new CastExpression(this.TranslateType(type), expression);
        }
        else {
            return expression;
        }
    }
    
    /// <summary>
    /// The value sits above the target, as initobj pushes them.
    /// </summary>
    private Statement TranslateAssign() {
        Expression value = this.m_stack.Pop();
        Expression target = this.m_stack.Pop();
        return new AssignStatement(target, value);
    }
    
    /// <summary>
    /// The source address is on top and the destination address is beneath it; both are
    /// dereferenced, giving '*destination = *source'.
    /// </summary>
    private Statement TranslateCopyObjectStatement() {
        Expression source = this.TranslateAddressDereference(this.m_stack.Pop());
        Expression destination = this.TranslateAddressDereference(this.m_stack.Pop());
        return new AssignStatement(destination, source);
    }
    
    /// <summary>
    /// With an empty stack, a branch is a plain goto. With pending values, the code after the
    /// branch is read as the two arms of a ?: expression.
    /// </summary>
    private Statement TranslateBranch(int offset) {
        if ((this.m_stack.Count > 0)) {
            // 
            // Values left on the stack at a branch form a ?: expression.
            // 
            int target = offset;
            // Translates instructions onto the stack until m_offset reaches the branch target.
            // After each one it peeks at the next instruction and restores m_offset. An
            // unconditional br or br.s next sets the target to 0, which ends the loop once this
            // pass is done, because m_offset is then past 0.
            while ((this.m_offset < target)) {
                Expression value = this.TranslateExpression();
                if ((value != null)) {
                    this.m_stack.Push(value);
                }
                int current = this.m_offset;
                Instruction next = this.FetchNextInstruction();
                OpCode code = next.Code;
                if (((code.Value == 43) || (code.Value == 56))) {
                    target = 0;
                }
                this.m_offset = current;
            }
            // The top entry becomes the true arm and the one beneath it the false arm. Condition
            // is left unset here; TranslateConditionEnd fills it in from the ConditionStatement
            // that precedes this statement.
            ConditionExpression condition = new ConditionExpression();
            condition.TrueExpression = this.m_stack.Pop();
            condition.FalseExpression = this.m_stack.Pop();
            return new ExpressionStatement(condition);
        }
        return this.m_labels.CreateGoto(offset);
    }
    
    /// <summary>
    /// The value is popped first, then the address. Example: an address 'p + i' with value v
    /// becomes 'p[i] = v', while any non-binary address a becomes '*a = v'. Binary addresses with
    /// an operator other than Add are rejected.
    /// </summary>
    private Statement TranslateIndirectAssign() {
        AssignStatement assign = new AssignStatement();
        assign.Right = this.m_stack.Pop();
        Expression address = this.m_stack.Pop();
        if ((address is BinaryOperatorExpression)) {
            BinaryOperatorExpression binary = ((BinaryOperatorExpression)(address));
            switch (binary.Operator) {
                case BinaryOperatorType.Add: {
                    // 
                    // Pointer plus offset becomes an indexer.
                    // 
                    ArrayIndexerExpression indexer = new ArrayIndexerExpression();
                    indexer.Target = binary.Left;
                    indexer.Indices.Add(binary.Right);
                    assign.Left = indexer;
                    break;
                }
                default: {
                    throw new NotSupportedException();
                }
            }
        }
        else {
            assign.Left = this.TranslateAddressDereference(address);
        }
        return assign;
    }
    
    /// <summary>
    /// A newobj either creates a delegate from the method reference below it on the stack, or calls
    /// a constructor with arguments popped from the stack.
    /// </summary>
    private Expression TranslateObjectCreate(MethodBase target) {
        System.Type declaringType = target.DeclaringType;
        // Only types derived from Delegate count, and MulticastDelegate itself is excluded from
        // this path.
        if ((declaringType.IsSubclassOf(this.GetDotNetType("System.Delegate")) && (declaringType != this.GetDotNetType("System.MulticastDelegate")))) {
            // The top entry must be the MethodReferenceExpression produced by ldftn or ldvirtftn;
            // the cast throws otherwise.
            MethodReferenceExpression reference = ((MethodReferenceExpression)(this.m_stack.Pop()));
            // 
            // This is a delegate creation.
            // 
            DelegateCreateExpression creation = new DelegateCreateExpression();
            creation.DelegateType = this.TranslateType(target.DeclaringType);
            creation.Target = reference.Target;
            creation.Method = reference.Method;
            // For a static method, TranslateTarget produced a type reference without popping, so
            // the object slot pushed before ldftn is still on the stack and is discarded here.
            if (reference.Method.IsStatic) {
                // 
                // Remove unused null.
                // 
                this.m_stack.Pop();
            }
            return creation;
        }
        // 
        // This is a constructor invocation.
        // 
        ObjectCreateExpression objectCreate = new ObjectCreateExpression();
        objectCreate.CreateType = this.TranslateType(target.DeclaringType);
        // Arguments are popped last first and inserted at index 0, which restores their order.
        // Example: for new Point(1, 2) the stack holds 1 then 2; 2 is popped and inserted, then 1
        // is inserted before it, giving (1, 2).
        for (int index = 0; (index < target.GetParameters().Length); index++) {
            objectCreate.Parameters.Insert(0, this.m_stack.Pop());
        }
        return objectCreate;
    }
    
    /// <summary>
    /// Turns a call into an expression. Special-name getters become property or indexer references,
    /// op_Equality, op_Inequality and op_Explicit become operators or casts, and everything else
    /// becomes a method invocation. Arguments lie above the instance on the stack, so they are
    /// always popped before the target.
    /// </summary>
    private Expression TranslateMethodCall(MethodBase target) {
        if ((target.IsSpecialName && target.Name.StartsWith("get_"))) {
            // Strips the four-character 'get_' prefix, so get_Count gives Count.
            string propertyName = target.Name.Substring(4);
            // 
            // This is a property/indexer.
            // 
            IndexerExpression indexer = new IndexerExpression();
            ParameterInfo[] parameters = target.GetParameters();
            Type[] types = new Type[parameters.Length];
            // Index arguments are popped in reverse and inserted at the front, while the types
            // array is filled in declaration order for the GetProperty lookup.
            if ((parameters.Length > 0)) {
                for (int index = 0; (index < parameters.Length); index++) {
                    indexer.Indices.Insert(0, this.m_stack.Pop());
                    types[index] = parameters[index].ParameterType;
                }
            }
            PropertyInfo property = this.GetProperty(target.DeclaringType, propertyName, types);
            PropertyReferenceExpression reference = new PropertyReferenceExpression(property);
            // Popped only after the index arguments, because an instance target lies beneath them.
            reference.Target = this.TranslateTarget(target);
            if ((parameters.Length > 0)) {
                // An indexer named Item is shown on the object itself, as obj[i]; an indexer with
                // any other name keeps the property, as obj.Name[i].
                indexer.Target = (((propertyName == "Item")) ? reference.Target : reference);
                return indexer;
            }
            else {
                return reference;
            }
        }
        // The two operands are popped as a binary expression; nothing else is popped for the
        // operator method.
        if ((target.IsSpecialName && (target.Name == "op_Equality"))) {
            return this.TranslateBinaryOperator(BinaryOperatorType.IdentityEquality);
        }
        if ((target.IsSpecialName && (target.Name == "op_Inequality"))) {
            return this.TranslateBinaryOperator(BinaryOperatorType.IdentityInequality);
        }
        // The operand is popped and cast to the operator's return type only when its static type
        // differs from that type.
        if ((target.IsSpecialName && (target.Name == "op_Explicit"))) {
            // Conversion operators become a cast to the operator's return type.
            return this.TranslateTypeConversion(((MethodInfo)(target)).ReturnType, this.m_stack.Pop());
        }
        // 
        // This is a method invocation.
        // 
        MethodInvokeExpression invoke = new MethodInvokeExpression();
        // After the arguments, TranslateMember pops the instance for non-static methods.
        for (int index = 0; (index < target.GetParameters().Length); index++) {
            invoke.Parameters.Insert(0, this.m_stack.Pop());
        }
        // The cast holds because a MethodBase always takes the method branch of TranslateMember.
        invoke.Method = ((MethodReferenceExpression)(this.TranslateMember(target)));
        return invoke;
    }
    
    /// <summary>
    /// Builds a statement for event add and remove calls, property setters, constructor calls and
    /// calls to void methods. For a call that returns a value it returns null without touching the
    /// stack, so TranslateStatement can rewind and re-read the call as an expression.
    /// </summary>
    private Statement TranslateMethodCallStatement(MethodBase target) {
        // An add_ accessor becomes an event attach; the event is looked up by the name after the
        // four-character prefix, on the declaring type only.
        if ((target.IsSpecialName && target.Name.StartsWith("add_"))) {
            string eventName = target.Name.Substring(4);
            EventInfo eventInfo = target.DeclaringType.GetEvent(eventName, BindingFlags.DeclaredOnly | BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            AttachEventStatement attach = new AttachEventStatement();
            // The listener is on top and is popped before TranslateTarget pops the event's owner.
            attach.Listener = this.m_stack.Pop();
            attach.Event = new EventReferenceExpression(eventInfo);
            attach.Event.Target = this.TranslateTarget(target);
            return attach;
        }
        else {
            if ((target.IsSpecialName && target.Name.StartsWith("remove_"))) {
                // 'remove_' is seven characters long, so remove_Click gives Click.
                string eventName = target.Name.Substring(7);
                EventInfo eventInfo = target.DeclaringType.GetEvent(eventName, BindingFlags.DeclaredOnly | BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                RemoveEventStatement remove = new RemoveEventStatement();
                remove.Listener = this.m_stack.Pop();
                remove.Event = new EventReferenceExpression(eventInfo);
                remove.Event.Target = this.TranslateTarget(target);
                return remove;
            }
            else {
                // For a setter, the value is the last parameter and sits on top; the remaining
                // Length - 1 parameters are index arguments. Example: set_Item(int, string) pops
                // the string value, then one int index, and looks up the property with types
                // [Int32].
                if ((target.IsSpecialName && target.Name.StartsWith("set_"))) {
                    string propertyName = target.Name.Substring(4);
                    AssignStatement assign = new AssignStatement();
                    assign.Right = this.m_stack.Pop();
                    IndexerExpression indexer = new IndexerExpression();
                    ParameterInfo[] parameters = target.GetParameters();
                    Type[] types = new Type[parameters.Length - 1];
                    if ((parameters.Length > 1)) {
                        for (int index = 0; (index < (parameters.Length - 1)); index++) {
                            indexer.Indices.Insert(0, this.m_stack.Pop());
                            types[index] = parameters[index].ParameterType;
                        }
                    }
                    PropertyInfo property = this.GetProperty(target.DeclaringType, propertyName, types);
                    PropertyReferenceExpression reference = new PropertyReferenceExpression(property);
                    reference.Target = this.TranslateTarget(target);
                    if ((parameters.Length > 1)) {
                        indexer.Target = (((propertyName == "Item")) ? reference.Target : reference);
                        assign.Left = indexer;
                    }
                    else {
                        assign.Left = reference;
                    }
                    return assign;
                }
                else {
                    ConstructorInfo constructor = (target as ConstructorInfo);
                    MethodInfo method = (target as MethodInfo);
                    // Constructor calls, such as one to a base constructor, and calls to void
                    // methods stand as expression statements.
                    if (((constructor != null) || ((method != null) && (method.ReturnType == this.GetDotNetType("System.Void"))))) {
                        Expression call = this.TranslateMethodCall(target);
                        if ((call != null)) {
                            return new ExpressionStatement(call);
                        }
                    }
                }
            }
        }
        return null;
    }
    
    /// <summary>
    /// Argument references carry only the parameter's name.
    /// </summary>
    private Expression TranslateArgument(ParameterInfo parameter) {
        return new ArgumentReferenceExpression(parameter.Name);
    }
    
    /// <summary>
    /// For instance methods, slot 0 is this and every other slot is shifted down by one. Example:
    /// ldarg.2 in an instance method gives parameters[1], while in a static method it gives
    /// parameters[2].
    /// </summary>
    private Expression TranslateArgument(int index) {
        if ((m_method.IsStatic == false)) {
            if ((index == 0)) {
                return new ThisReferenceExpression();
            }
            index--;
        }
        ParameterInfo[] parameters = this.m_method.GetParameters();
        return this.TranslateArgument(parameters[index]);
    }
    
    /// <summary>
    /// Pops the right operand and then the left, and builds 'if (left op right) goto target'. Only
    /// the two-operand length is supported.
    /// </summary>
    private Statement TranslateBinaryOperator(BinaryOperatorType type, int length, int offset, bool shortForm, bool unordered) {
        if ((length == 2)) {
            Expression right = this.m_stack.Pop();
            Expression left = this.m_stack.Pop();
            ConditionStatement condition = new ConditionStatement();
            condition.Condition = new BinaryOperatorExpression(left, type, right);
            condition.TrueStatements.Add(this.m_labels.CreateGoto(offset));
            return condition;
        }
        throw new NotSupportedException();
    }
    
    /// <summary>
    /// Case i jumps to offsets[i]. Example: targets at 0x10 and 0x20 give case 0 going to the first
    /// label and case 1 to the second. No default case is produced, so an out-of-range value
    /// continues with the following statements.
    /// </summary>
    private Statement TranslateSwitchStatement(int[] offsets) {
        SwitchStatement switchStatement = new SwitchStatement();
        switchStatement.Expression = this.m_stack.Pop();
        for (int index = 0; (index < offsets.Length); index++) {
            SwitchCase switchCase = new SwitchCase();
            switchCase.TestExpression = new PrimitiveExpression(index);
            switchCase.Statements.Add(this.m_labels.CreateGoto(offsets[index]));
            switchStatement.Cases.Add(switchCase);
        }
        return switchStatement;
    }
    
    private Expression TranslateUnaryOperator(UnaryOperatorType type) {
        return new UnaryOperatorExpression(type, this.m_stack.Pop());
    }
    
    /// <summary>
    /// The right operand is on top. Example: ldloc a, ldloc b, sub gives 'a - b', not 'b - a'.
    /// </summary>
    private Expression TranslateBinaryOperator(BinaryOperatorType type) {
        Expression right = this.m_stack.Pop();
        Expression left = this.m_stack.Pop();
        return new BinaryOperatorExpression(left, type, right);
    }
    
    /// <summary>
    /// Fields and methods become references with a resolved target; any other member kind is
    /// rejected.
    /// </summary>
    private Expression TranslateMember(MemberInfo info) {
        FieldInfo field = (info as FieldInfo);
        if ((field != null)) {
            FieldReferenceExpression fieldReference = new FieldReferenceExpression(field);
            fieldReference.Target = this.TranslateTarget(field);
            return fieldReference;
        }
        MethodBase method = (info as MethodBase);
        if ((method != null)) {
            MethodReferenceExpression methodReference = new MethodReferenceExpression(method);
            methodReference.Target = this.TranslateTarget(method);
            return methodReference;
        }
        throw new NotSupportedException();
    }
    
    /// <summary>
    /// A static member gets a type reference and nothing is popped. An instance member pops its
    /// object from the stack. A this reference used for a member declared on another type becomes a
    /// base reference; for example, calling an inherited method through this becomes base.Method.
    /// </summary>
    private Expression TranslateTarget(MemberInfo info) {
        MethodBase method = (info as MethodBase);
        FieldInfo field = (info as FieldInfo);
        if ((((method != null) && method.IsStatic) || ((field != null) && field.IsStatic))) {
            return new TypeReferenceExpression(this.TranslateType(info.DeclaringType));
        }
        else {
            // 
            // This is a simple method/field call.
            // 
            Expression target = this.m_stack.Pop();
            ThisReferenceExpression thisReference = (target as ThisReferenceExpression);
            if (((thisReference != null) && (info.DeclaringType != this.m_method.DeclaringType))) {
                return new BaseReferenceExpression();
            }
            else {
                return target;
            }
        }
    }
    
    private Expression TranslateAddressOf(Expression expression) {
        return new AddressOfExpression(expression);
    }
    
    /// <summary>
    /// Used for ldind, ldobj, stind, cpobj and initobj, so every indirect load or store shows up as
    /// an explicit dereference.
    /// </summary>
    private Expression TranslateAddressDereference(Expression expression) {
        return new AddressDereferenceExpression(expression);
    }
    
    /// <summary>
    /// Finds the instruction that starts exactly at m_offset by a linear scan, then moves m_offset
    /// to the next instruction's offset, or to CodeSize after the last one. Returns null when no
    /// instruction starts at m_offset, for example once m_offset equals CodeSize.
    /// </summary>
    private Instruction FetchNextInstruction() {
        for (int index = 0; (index < this.m_instructions.Length); index++) {
            Instruction instruction = this.m_instructions[index];
            if ((instruction.Offset == this.m_offset)) {
                this.m_offset = (((index == (this.m_instructions.Length - 1))) ? (this.m_body.CodeSize) : this.m_instructions[index + 1].Offset);
                return instruction;
            }
        }
        return null;
    }
    
    /// <summary>
    /// Sets m_offset to begin and loops until begin reaches end. After each statement, begin
    /// normally follows m_offset, unless TranslateConditionEnd supplies a different start.
    /// </summary>
    private StatementCollection TranslateStatements(int begin, int end) {
        StatementCollection statements = new StatementCollection();
        this.m_offset = begin;
        while ((begin < end)) {
            // A try block starting at this offset wraps everything it covers into one statement;
            // otherwise a single statement is read.
            Statement statement = this.TranslateTrySection(begin, end);
            if ((statement == null)) {
                statement = this.TranslateStatement();
            }
            // The label is chosen by the offset where the statement began, so jumps to that offset
            // land on this statement.
            Statement labeled = this.m_labels.AttachStatement(begin, statement);
            if ((labeled != null)) {
                statements.Add(labeled);
            }
            int next = this.TranslateConditionEnd(statements, begin);
            if ((next != -1)) {
                begin = next;
            }
            else {
                // After a try section, m_offset is wherever the last nested catch or finally
                // translation stopped.
                begin = this.m_offset;
            }
        }
        return statements;
    }
    
    /// <summary>
    /// When the last statement is a ?: expression statement, it merges conditions, takes the
    /// simplified condition of the ConditionStatement just before it, pushes the completed ?: back
    /// onto the stack and removes both statements. Returns the offset to continue from, or -1 when
    /// nothing was folded.
    /// </summary>
    private int TranslateConditionEnd(StatementCollection statements, int begin) {
        if ((statements.Count > 0)) {
            // 
            // Try to get the last statement.
            // 
            ExpressionStatement last = (this.GetStatement(statements, (statements.Count - 1)) as ExpressionStatement);
            if ((last != null)) {
                ConditionExpression conditionExpression = (last.Expression as ConditionExpression);
                if ((conditionExpression != null)) {
                    // 
                    // Merge conditions until nothing changes.
                    // 
                    int count = 0;
                    // Merging runs again as long as a pass shortens the list, so nested conditions
                    // collapse step by step.
                    do {
                        count = statements.Count;
                        ControlFlowRestructurer restructurer = new ControlFlowRestructurer(this.m_method, this.m_statements, this.m_labels);
                        restructurer.MergeConditions(statements);
                    } while ((count != statements.Count));
                    if ((statements.Count > 1)) {
                        // 
                        // Get the statement before the last one.
                        // 
                        ConditionStatement conditionStatement = (this.GetStatement(statements, (statements.Count - 2)) as ConditionStatement);
                        if ((conditionStatement != null)) {
                            ControlFlowRestructurer simplifier = new ControlFlowRestructurer(this.m_method, this.m_statements, this.m_labels);
                            conditionExpression.Condition = simplifier.SimplifyCondition(conditionStatement.Condition);
                            // 
                            // Push the condition expression.
                            // 
                            this.m_stack.Push(conditionExpression);
                            // When the condition statement carried a label, the text after its
                            // first two characters is parsed as a hex offset. Example: a tail of
                            // 1A gives 26. TranslateStatements then uses that offset for the next
                            // label attachment and try check, while m_offset stays where
                            // translation stopped.
                            if ((statements[(statements.Count - 2)] is LabeledStatement)) {
                                // 
                                // Continue at the offset of the label.
                                // 
                                LabeledStatement labeled = ((LabeledStatement)(statements[(statements.Count - 2)]));
                                begin = int.Parse(labeled.Label.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                            }
                            // Removes the ?: statement and the condition statement before it; the
                            // finished expression now waits on the stack for the next statement to
                            // consume.
                            statements.RemoveAt((statements.Count - 1));
                            statements.RemoveAt((statements.Count - 1));
                            return begin;
                        }
                    }
                    // A ?: expression that is not preceded by a ConditionStatement cannot be
                    // folded.
                    throw new NotSupportedException();
                }
            }
        }
        return -1;
    }
    
    /// <summary>
    /// Chooses the exception clause whose try block starts at begin and ends inside the current
    /// range, translates its try body, and collects catch clauses and a matching finally. Returns
    /// null when no try block starts here.
    /// </summary>
    private Statement TranslateTrySection(int begin, int end) {
        ExceptionHandler selected = null;
        foreach (ExceptionHandler handler in this.m_handlers) {
            // 
            // Only try blocks that start here and end inside the range.
            // 
            if (((handler.TryOffset == begin) && ((handler.TryOffset + handler.TryLength) < end))) {
                if ((handler.Type == ExceptionHandlerType.Finally)) {
                    // A finally clause is skipped when its try end lies past GetTryEnd for its own
                    // length.
                    if (((handler.TryOffset + handler.TryLength) > this.GetTryEnd(begin, handler.TryLength))) {
                        continue;
                    }
                }
                // Prefers a clause whose try end reaches beyond the extent of the selected one,
                // measured through its catch handlers and a trailing leave.
                if (((selected == null) || ((handler.TryOffset + handler.TryLength) > this.GetTryEnd(begin, selected.TryLength)))) {
                    selected = handler;
                }
            }
        }
        if ((selected == null)) {
            return null;
        }
        else {
            TryCatchFinallyStatement tryStatement = new TryCatchFinallyStatement();
            // This recursive call leaves m_offset at the end of the try body, which is where
            // TranslateCatchHandler starts reading.
            StatementCollection tryStatements = this.TranslateStatements(selected.TryOffset, (selected.TryOffset + selected.TryLength));
            if ((tryStatements.Count > 0)) {
                // The caller attaches the label for this offset to the whole try statement, so the
                // first inner statement is unwrapped from its own label.
                tryStatements[0] = this.GetStatement(tryStatements, 0);
            }
            tryStatement.TryStatements.AddRange(tryStatements);
            // Catch clauses must match the try range exactly and are added in the order they
            // appear in m_handlers.
            foreach (ExceptionHandler catchHandler in this.GetCatchHandlers(selected.TryOffset, selected.TryLength)) {
                tryStatement.CatchClauses.Add(this.TranslateCatchHandler(catchHandler));
            }
            foreach (ExceptionHandler filterHandler in this.GetFilterHandlers(selected.TryOffset, selected.TryLength)) {
                if ((filterHandler != null)) {
                    throw new NotSupportedException("TryFilter not supported.");
                }
            }
            // A finally clause whose try ends where the catch handlers (and a trailing leave) end
            // is merged into this same statement, so a try/catch nested inside a try/finally
            // becomes one try/catch/finally.
            ExceptionHandler finallyHandler = this.GetFinallyHandler(selected.TryOffset, selected.TryLength);
            if ((finallyHandler != null)) {
                tryStatement.FinallyStatements.AddRange(this.TranslateFinallyHandler(finallyHandler));
            }
            return tryStatement;
        }
    }
    
    /// <summary>
    /// Declares a fresh variable of the caught type, excludes it from Temporaries because the
    /// clause itself declares it, and pushes a reference to it. An instruction in the handler that
    /// stores or pops the exception then consumes that reference. The body is read from the current
    /// m_offset to the handler's end.
    /// </summary>
    private CatchClause TranslateCatchHandler(ExceptionHandler handler) {
        CatchClause clause = new CatchClause();
        clause.CatchExceptionType = this.TranslateType(handler.CatchType);
        // 
        // The caught exception is on the evaluation stack when the handler starts.
        // 
        VariableDeclarationStatement variable = this.m_vars.DeclareVariable(handler.CatchType);
        this.m_vars.ExcludeVariable(variable);
        this.m_stack.Push(new VariableReferenceExpression(variable));
        clause.LocalName = variable.Name;
        StatementCollection statements = this.TranslateStatements(this.m_offset, (handler.HandlerOffset + handler.HandlerLength));
        clause.Statements.AddRange(statements);
        return clause;
    }
    
    private StatementCollection TranslateFinallyHandler(ExceptionHandler handler) {
        return this.TranslateStatements(handler.HandlerOffset, (handler.HandlerOffset + handler.HandlerLength));
    }
    
    /// <summary>
    /// Clears the whole stack, since leave empties the evaluation stack. If the target instruction
    /// is itself a leave, the goto points at that leave's target, following one hop only. m_offset
    /// is restored after the peek.
    /// </summary>
    private Statement TranslateJump(int begin) {
        while ((this.m_stack.Count != 0)) {
            this.m_stack.Pop();
        }
        int current = this.m_offset;
        this.m_offset = begin;
        Instruction target = this.FetchNextInstruction();
        // 
        // If this jump goes to a 'leave', follow it.
        // 
        if (((target.Code.Value == 221) || (target.Code.Value == 222))) {
            begin = ((int)(target.Operand));
        }
        this.m_offset = current;
        return this.m_labels.CreateGoto(begin);
    }
    
    /// <summary>
    /// Only filter clauses with exactly this try offset and length are returned.
    /// </summary>
    private ExceptionHandler[] GetFilterHandlers(int offset, int length) {
        System.Collections.ArrayList list = new System.Collections.ArrayList();
        foreach (ExceptionHandler handler in this.m_handlers) {
            if (((handler.Type == ExceptionHandlerType.Filter) && ((handler.TryOffset == offset) && (handler.TryLength == length)))) {
                list.Add(handler);
            }
        }
        ExceptionHandler[] handlers = new ExceptionHandler[list.Count];
        list.CopyTo(handlers, 0);
        return handlers;
    }
    
    private ExceptionHandler[] GetCatchHandlers(int offset, int length) {
        System.Collections.ArrayList list = new System.Collections.ArrayList();
        foreach (ExceptionHandler handler in this.m_handlers) {
            if (((handler.Type == ExceptionHandlerType.Catch) && ((handler.TryOffset == offset) && (handler.TryLength == length)))) {
                list.Add(handler);
            }
        }
        ExceptionHandler[] handlers = new ExceptionHandler[list.Count];
        list.CopyTo(handlers, 0);
        return handlers;
    }
    
    /// <summary>
    /// Looks for a finally whose try starts at the same offset and ends where GetTryEnd says the
    /// try/catch region ends.
    /// </summary>
    private ExceptionHandler GetFinallyHandler(int offset, int length) {
        int tryEnd = this.GetTryEnd(offset, length);
        foreach (ExceptionHandler handler in this.m_handlers) {
            if ((((handler.Type == ExceptionHandlerType.Finally) && (handler.TryOffset == offset)) && ((handler.TryOffset + handler.TryLength) == tryEnd))) {
                return handler;
            }
        }
        return null;
    }
    
    /// <summary>
    /// Extends the try end to the furthest end of a catch handler for the same range, then skips
    /// one leave found right there. Example: a try at 0x00 of length 0x10 with a catch handler
    /// ending at 0x18, where a 2-byte leave.s sits at 0x18, gives 0x1A. m_offset is saved and
    /// restored, because the look-ahead moves it.
    /// </summary>
    private int GetTryEnd(int offset, int length) {
        int current = this.m_offset;
        int end = (offset + length);
        foreach (ExceptionHandler handler in this.m_handlers) {
            if ((((handler.Type == ExceptionHandlerType.Catch) && (handler.TryOffset == offset)) && ((handler.TryLength == length) && (end < (handler.HandlerOffset + handler.HandlerLength))))) {
                end = (handler.HandlerOffset + handler.HandlerLength);
            }
        }
        // 
        // Skip a 'leave' that follows the catch handlers.
        // 
        if ((end > (offset + length))) {
            this.m_offset = end;
            Instruction instruction = this.FetchNextInstruction();
            if (((instruction.Code.Value == 221) || (instruction.Code.Value == 222))) {
                end = this.FetchNextInstruction().Offset;
            }
        }
        this.m_offset = current;
        return end;
    }
    
    /// <summary>
    /// Unwraps a labeled statement so callers can test the statement's real kind.
    /// </summary>
    private Statement GetStatement(StatementCollection statements, int line) {
        LabeledStatement labeled = (statements[line] as LabeledStatement);
        if ((labeled != null)) {
            return labeled.Statement;
        }
        else {
            return statements[line];
        }
    }
    
    /// <summary>
    /// Generates readable, numbered names for IL locals and catch variables and keeps their
    /// declarations. Names are never equal to a parameter name, and per-prefix counters keep them
    /// unique among themselves.
    /// </summary>
    private class LocalVariables {
        private MethodBodyTranslator m_translator;
        private System.Reflection.ParameterInfo[] m_parameters;
        /// <summary>
        /// Next number to use for each name prefix.
        /// </summary>
        private System.Collections.Hashtable m_types = new System.Collections.Hashtable();
        /// <summary>
        /// Every declaration in creation order; the first entries are the IL locals, and catch
        /// variables follow.
        /// </summary>
        private System.Collections.ArrayList m_locals = new System.Collections.ArrayList();
        /// <summary>
        /// Declarations that are left out of Temporaries because a catch clause declares them.
        /// </summary>
        private System.Collections.ArrayList m_excluded = new System.Collections.ArrayList();
        
        public LocalVariables(Type[] locals, System.Reflection.ParameterInfo[] parameters, MethodBodyTranslator translator) {
            this.m_translator = translator;
            this.m_parameters = parameters;
            // 
            // translate locals
            // 
            for (int index = 0; (index < locals.Length); index++) {
                this.DeclareVariable(locals[index]);
            }
            return;
        }
        
        /// <summary>
        /// Repeats name generation while the name equals a parameter name. Each attempt advances
        /// the prefix counter, so the loop ends after the clashing names are passed. Example: with
        /// a parameter named num1, the first Int32 local becomes num2.
        /// </summary>
        public VariableDeclarationStatement DeclareVariable(Type type) {
            VariableDeclarationStatement variable = new VariableDeclarationStatement();
            variable.Type = this.m_translator.TranslateType(type);
            do {
                variable.Name = this.CreateVariableName(type);
            }
            while (this.IsNameAvailable(variable.Name, this.m_parameters) == false);
            this.m_locals.Add(variable);
            return variable;
        }
        
        /// <summary>
        /// Only parameter names are compared; generated names cannot clash with each other because
        /// of the counters.
        /// </summary>
        private bool IsNameAvailable(string name, System.Reflection.ParameterInfo[] parameters) {
            foreach (System.Reflection.ParameterInfo parameter in parameters) {
                if ((name == parameter.Name)) {
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// Builds a prefix from the type and appends a per-prefix counter. Arrays get 'array',
        /// by-ref types 'objRef', pointers 'ptr', and other types the lowercased tail of their type
        /// name. Common names map to short prefixes. Example: Int32 gives the tail 'int', which
        /// maps to 'num', so the first name is num1 and the next num2.
        /// </summary>
        private string CreateVariableName(Type type) {
            // The mapping table is built once on first use and stored in
            // LookupTables.VariablePrefixKinds, where all instances share it.
            if ((LookupTables.VariablePrefixKinds == null)) {
                System.Collections.Hashtable lookup = new System.Collections.Hashtable(20, 0.5f);
                lookup.Add("int", 0);
                lookup.Add("uint", 1);
                lookup.Add("byte", 2);
                lookup.Add("float", 3);
                lookup.Add("double", 4);
                lookup.Add("decimal", 5);
                lookup.Add("boolean", 6);
                lookup.Add("char", 7);
                lookup.Add("string", 8);
                lookup.Add("object", 9);
                LookupTables.VariablePrefixKinds = lookup;
            }
            string typeName = type.Name;
            string prefix = string.Empty;
            if (type.IsArray) {
                prefix = "array";
            }
            else {
                if (type.IsByRef) {
                    prefix = "objRef";
                }
                else {
                    if (type.IsPointer) {
                        prefix = "ptr";
                    }
                    else {
                        // Walks the type name from its end, skipping digits and prepending
                        // lowercased letters. Example: Int32 skips '2' and '3', then collects 't',
                        // 'n' and 'I' into 'int'.
                        for (int index = (typeName.Length - 1); (index >= 0); index--) {
                            char character = typeName[index];
                            if (char.IsDigit(character) == false) {
                                prefix = (char.ToLower(character, CultureInfo.InvariantCulture) + prefix);
                                // Stops where a letter's case differs from the letter after it.
                                // Example: StringBuilder collects 'uilder', adds 'B', and stops
                                // because 'B' is upper case and 'u' is not, giving 'builder'.
                                // String runs to its first letter and gives 'string'.
                                if ((((typeName.Length > 1) && ((index + 1) < typeName.Length)) && ((char.IsDigit(typeName[(index + 1)]) == false) && (char.IsLower(typeName[index]) != char.IsLower(typeName[(index + 1)]))))) {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            // 
            // Convert common dotnet type names.
            // 
            object kind = LookupTables.VariablePrefixKinds[prefix];
            if ((kind != null)) {
                switch (((int)(kind))) {
                    case 0:
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 5: {
                        prefix = "num";
                        break;
                    }
                    case 6: {
                        prefix = "flag";
                        break;
                    }
                    case 7: {
                        prefix = "ch";
                        break;
                    }
                    case 8: {
                        prefix = "text";
                        break;
                    }
                    case 9: {
                        prefix = "obj";
                        break;
                    }
                }
            }
            // Counters start at 1 per prefix, so the first string is text1 and the second text2,
            // independent of the num counter.
            int number = 1;
            if (this.m_types.Contains(prefix)) {
                number = ((int)(this.m_types[prefix]));
            }
            this.m_types[prefix] = (number + 1);
            return (prefix + number.ToString(CultureInfo.InvariantCulture));
        }
        
        /// <summary>
        /// Adding the same declaration twice has no effect.
        /// </summary>
        public void ExcludeVariable(VariableDeclarationStatement variable) {
            if ((this.m_excluded.Contains(variable) == false)) {
                this.m_excluded.Add(variable);
            }
        }
        
        /// <summary>
        /// Index i is IL local i for the first entries, because the constructor declares the locals
        /// before any catch variable.
        /// </summary>
        public VariableDeclarationStatement this[int index] {
            get {
                return ((VariableDeclarationStatement)(this.m_locals[index]));
            }
        }
        
        /// <summary>
        /// Each call builds a new collection of the non-excluded declarations in reverse creation
        /// order; the translator's constructor reverses them again when inserting.
        /// </summary>
        public StatementCollection Temporaries {
            get {
                StatementCollection statements = new StatementCollection();
                foreach (VariableDeclarationStatement variable in this.m_locals) {
                    // Declarations marked excluded by ExcludeVariable are left out. The rest are
                    // returned in reverse order.
                    if ((this.m_excluded.Contains(variable) == false)) {
                        statements.Insert(0, variable);
                    }
                }
                return statements;
            }
        }
    }
    
    /// <summary>
    /// Stores Expression nodes on a non-generic Stack and casts them back when read; Pop or Peek on
    /// an empty stack throws InvalidOperationException.
    /// </summary>
    private class ExpressionStack {
        public void Push(Expression expression) {
            this.m_stack.Push(expression);
        }
        
        public Expression Pop() {
            return ((Expression)(this.m_stack.Pop()));
        }
        
        public Expression Peek() {
            return ((Expression)(this.m_stack.Peek()));
        }
        
        public int Count {
            get {
                return this.m_stack.Count;
            }
        }
        private System.Collections.Stack m_stack = new System.Collections.Stack();
    }
}
