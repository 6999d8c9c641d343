/*
 * Turns a reflected method into a MethodBody of decoded instructions, exception handlers and local
 * types. It also lists a module's referenced assemblies, native libraries and reference rows. The
 * opcode tables are built once from the OpCodes fields, and ReadInstructions walks the IL bytes
 * with them, sizing each operand with GetOperandSize and decoding it with ReadOperand. Each call
 * that resolves metadata adds OnAssemblyResolve to the current AppDomain only for its own duration
 * and removes it in finally, so the provider is consulted only inside those calls. Token operands
 * stay raw and are later resolved through ResolveToken, which sets up the same hook.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;

namespace Reflector.Disassembler
{
    /// <summary>
    /// Reads method bodies and references of one module through reflection. While it resolves,
    /// assemblies the runtime cannot find are asked of the assembly provider.
    /// </summary>
    public class ModuleReader
    {
        /// <summary>
        /// DeclaredOnly keeps each type to its own methods. GetReferencedModules walks every type,
        /// so without it inherited methods would be visited again through each subclass.
        /// </summary>
        private const BindingFlags AllMembers = BindingFlags.DeclaredOnly | BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Indexed by the opcode byte; two-byte codes (0xFE xx) by their second byte.
        /// </summary>
        private static OpCode[] oneByteCodes = new OpCode[0x100];
        /// <summary>
        /// Slots with no opcode keep default(OpCode), whose Size is 0, and ReadInstructions treats
        /// that as an invalid opcode.
        /// </summary>
        private static OpCode[] twoByteCodes = new OpCode[0x100];

        private Module module;
        /// <summary>
        /// May be null, in which case OnAssemblyResolve declines every request.
        /// </summary>
        private IAssemblyProvider assemblyProvider;
        /// <summary>
        /// Set while the provider loads, so that loads it starts itself are not sent back to it.
        /// </summary>
        private bool loading;

        static ModuleReader()
        {
            foreach (FieldInfo field in typeof(OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                // Every public static field of OpCodes is an OpCode, so this unchecked cast holds.
                OpCode code = (OpCode) field.GetValue(null);
                OpCode[] codes = (code.Size == 1) ? oneByteCodes : twoByteCodes;
                // A two-byte code's Value holds both bytes, for example 0xFE01, and is a negative
                // short. The mask still keeps only the second byte, so that code lands at index
                // 0x01 of twoByteCodes.
                codes[code.Value & 0xFF] = code;
            }
        }

        /// <summary>
        /// Cheap and never throws; a null module fails only in GetMethodBody.
        /// </summary>
        public ModuleReader(Module module, IAssemblyProvider assemblyProvider)
        {
            this.module = module;
            this.assemblyProvider = assemblyProvider;
        }

        public Module Module
        {
            get
            {
                return this.module;
            }
        }

        /// <summary>
        /// Returns null for a method without IL (abstract, extern or runtime-implemented).
        /// </summary>
        public MethodBody GetMethodBody(MethodBase method)
        {
            // Tokens are resolved against this.module, so a method from another module is refused
            // before any reflection work.
            if (this.module == null || method.Module != this.module)
            {
                throw new ModuleReaderException("Method '" + method.Name + "' is not in module '" + this.module + "'.");
            }
            // Reading exception clauses and local types can load referenced assemblies, so the
            // hook is added before the first of them.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(this.OnAssemblyResolve);
            try
            {
                System.Reflection.MethodBody body = method.GetMethodBody();
                // GetMethodBody gives null for a method without IL, and either null leads to the
                // null result.
                byte[] il = (body == null) ? null : body.GetILAsByteArray();
                if (il == null)
                {
                    return null;
                }
                ArrayList exceptions = new ArrayList();
                foreach (ExceptionHandlingClause clause in body.ExceptionHandlingClauses)
                {
                    // Clause kinds map one to one, and any flag value not matched falls to Fault.
                    // Only catch clauses carry a type and only filters carry a filter offset.
                    switch (clause.Flags)
                    {
                        case ExceptionHandlingClauseOptions.Clause:
                            exceptions.Add(new ExceptionHandler(ExceptionHandlerType.Catch, clause.TryOffset, clause.TryLength, clause.HandlerOffset, clause.HandlerLength, clause.CatchType));
                            break;
                        case ExceptionHandlingClauseOptions.Filter:
                            exceptions.Add(new ExceptionHandler(ExceptionHandlerType.Filter, clause.TryOffset, clause.TryLength, clause.HandlerOffset, clause.HandlerLength, clause.FilterOffset));
                            break;
                        case ExceptionHandlingClauseOptions.Finally:
                            exceptions.Add(new ExceptionHandler(ExceptionHandlerType.Finally, clause.TryOffset, clause.TryLength, clause.HandlerOffset, clause.HandlerLength));
                            break;
                        default:
                            exceptions.Add(new ExceptionHandler(ExceptionHandlerType.Fault, clause.TryOffset, clause.TryLength, clause.HandlerOffset, clause.HandlerLength));
                            break;
                    }
                }
                // Locals are placed by LocalIndex, so the array is indexed by slot number whatever
                // the enumeration order. A method with no locals gets an empty array.
                Type[] locals = new Type[body.LocalVariables.Count];
                foreach (LocalVariableInfo local in body.LocalVariables)
                {
                    locals[local.LocalIndex] = local.LocalType;
                }
                // il.Length is passed as the code size. Decoding runs inside the try, so its
                // failures are handled by the catches below.
                return new MethodBody(this.ReadInstructions(method, il), (ExceptionHandler[]) exceptions.ToArray(typeof(ExceptionHandler)), locals, il.Length);
            }
            catch (ModuleReaderException)
            {
                // The reader's own exceptions, such as an invalid opcode, pass through unwrapped
                // so their message is not prefixed twice.
                throw;
            }
            catch (Exception exception)
            {
                // Anything else, such as a two-byte opcode cut off at the end of the IL, is
                // wrapped with the method name, and the cause is kept as InnerException.
                throw new ModuleReaderException("Cannot read the body of method '" + method.Name + "': " + exception.Message, exception);
            }
            finally
            {
                AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(this.OnAssemblyResolve);
            }
        }

        /// <summary>
        /// Resolves a member, type or signature token in the generic context of the method that
        /// holds it. declaringType is null for global methods, method null for constructors.
        /// </summary>
        internal object ResolveToken(int token, Type declaringType, MethodInfo method)
        {
            // The hook is added here as well because token operands are resolved by Instruction
            // after GetMethodBody has returned and removed its own hook.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(this.OnAssemblyResolve);
            try
            {
                // Stand-alone signatures (calli) are the only tokens ResolveSignature takes.
                if ((token >> 24) == 0x11)
                {
                    return this.module.ResolveSignature(token);
                }
                // Passing the generic arguments of both the declaring type and the method lets
                // tokens that mention type or method parameters resolve in that context.
                Type[] typeArguments = (declaringType == null) ? null : declaringType.GetGenericArguments();
                Type[] methodArguments = (method == null) ? null : method.GetGenericArguments();
                return this.module.ResolveMember(token, typeArguments, methodArguments);
            }
            catch (Exception exception)
            {
                // Every failure, a null module included, comes back wrapped, for example as Cannot
                // resolve token 0x0A000003: followed by the cause. GetReferencedMembers relies on
                // the InnerException kept here.
                throw new ModuleReaderException("Cannot resolve token 0x" + token.ToString("X8") + ": " + exception.Message, exception);
            }
            finally
            {
                AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(this.OnAssemblyResolve);
            }
        }

        public AssemblyName[] GetReferencedAssemblies()
        {
            try
            {
                // Any failure gives an empty array rather than an exception.
                return this.module.Assembly.GetReferencedAssemblies();
            }
            catch (Exception)
            {
                return new AssemblyName[0];
            }
        }

        /// <summary>
        /// Reflection has no view of the ModuleRef table, so this lists the libraries named by
        /// the module's platform-invoke methods, in order of first use.
        /// </summary>
        public string[] GetReferencedModules()
        {
            ArrayList names = new ArrayList();
            try
            {
                // module.GetMethods gives the global methods, which belong to no type, and
                // GetTypes then adds each type's own methods.
                ArrayList methods = new ArrayList(this.module.GetMethods(AllMembers));
                foreach (Type type in this.module.GetTypes())
                {
                    methods.AddRange(type.GetMethods(AllMembers));
                }
                foreach (MethodInfo method in methods)
                {
                    if ((method.Attributes & MethodAttributes.PinvokeImpl) != 0)
                    {
                        foreach (DllImportAttribute attribute in method.GetCustomAttributes(typeof(DllImportAttribute), false))
                        {
                            // Each library name is kept once, at the place it first appeared.
                            if (!names.Contains(attribute.Value))
                            {
                                names.Add(attribute.Value);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // If reading stops on an exception, the names gathered before it are still returned.
            return (string[]) names.ToArray(typeof(string));
        }

        /// <summary>
        /// The rows of the TypeRef and MemberRef tables, skipping those that do not resolve.
        /// </summary>
        public MemberInfo[] GetReferencedMembers()
        {
            ArrayList members = new ArrayList();
            // Rows are numbered from 1, and the table and row combine into a token: for example,
            // 0x0A000000 | 3 = 0x0A000003.
            foreach (int table in new int[] { 0x01000000, 0x0A000000 })
            {
                // Resolving past a table's last row throws ArgumentOutOfRangeException.
                for (int row = 1; row <= 0xFFFFFF; row++)
                {
                    try
                    {
                        // No declaring type or method is passed, so these rows resolve without a
                        // generic context.
                        members.Add(this.ResolveToken(table | row, null, null));
                    }
                    catch (ModuleReaderException exception)
                    {
                        // Running past the last row ends this table. A null module fails every row
                        // the same way, so it ends the table too. Any other failure skips only
                        // that row.
                        if (exception.InnerException is ArgumentOutOfRangeException || this.module == null)
                        {
                            break;
                        }
                    }
                }
            }
            return (MemberInfo[]) members.ToArray(typeof(MemberInfo));
        }

        private Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            // loading refuses re-entry. A resolve raised while the provider is loading returns
            // null to the runtime instead of calling the provider again.
            if (this.loading || this.assemblyProvider == null)
            {
                return null;
            }
            this.loading = true;
            try
            {
                // args.Name is the full display name the runtime asked for.
                return this.assemblyProvider.Load(args.Name);
            }
            catch (Exception)
            {
                // The runtime then reports the assembly as not found.
                return null;
            }
            finally
            {
                // Reset in finally so that one failed load does not shut out the provider for
                // later requests.
                this.loading = false;
            }
        }

        private Instruction[] ReadInstructions(MethodBase method, byte[] il)
        {
            ArrayList instructions = new ArrayList();
            int position = 0;
            while (position < il.Length)
            {
                int offset = position;
                // A leading 0xFE selects the two-byte table through the byte after it. Any other
                // byte indexes the one-byte table directly.
                OpCode code = (il[position] == 0xFE) ? twoByteCodes[il[position + 1]] : oneByteCodes[il[position]];
                if (code.Size == 0)
                {
                    throw new ModuleReaderException("Invalid opcode at offset " + offset.ToString("X4") + ".");
                }
                // code.Size is 1 or 2, the opcode bytes, so position now points at the operand.
                position += code.Size;
                // The size is read at the operand's start because a switch stores its target count
                // there.
                byte[] data = new byte[GetOperandSize(code.OperandType, il, position)];
                Array.Copy(il, position, data, 0, data.Length);
                position += data.Length;
                // position is now the end of the instruction, which ReadOperand uses as the base
                // for branch targets.
                instructions.Add(new Instruction(this, method, offset, code, this.ReadOperand(method, code, data, position), data));
            }
            return (Instruction[]) instructions.ToArray(typeof(Instruction));
        }

        private static int GetOperandSize(OperandType operandType, byte[] il, int position)
        {
            switch (operandType)
            {
                case OperandType.InlineNone:
                    return 0;
                case OperandType.ShortInlineBrTarget:
                case OperandType.ShortInlineI:
                case OperandType.ShortInlineVar:
                    return 1;
                case OperandType.InlineVar:
                    return 2;
                case OperandType.InlineI8:
                case OperandType.InlineR:
                    return 8;
                case OperandType.InlineSwitch:
                    // A count of four bytes followed by that many four-byte offsets: three targets
                    // give 4 + 12 = 16 bytes.
                    return 4 + 4 * BitConverter.ToInt32(il, position);
            }
            // Every remaining operand type, including tokens, InlineI, InlineBrTarget and
            // ShortInlineR, is four bytes.
            return 4;
        }

        /// <summary>
        /// Branch targets become absolute offsets, counted from end, the offset of the next
        /// instruction. Tokens of members, types and signatures stay boxed ints, which
        /// Instruction.Operand resolves on every read.
        /// </summary>
        private object ReadOperand(MethodBase method, OpCode code, byte[] data, int end)
        {
            switch (code.OperandType)
            {
                case OperandType.InlineNone:
                    return null;
                case OperandType.ShortInlineBrTarget:
                    // A signed byte: a leave.s ending at 0x09 with 0x19 stored targets 0x22, while
                    // a stored 0xFE jumps back two bytes to 0x07.
                    return end + (sbyte) data[0];
                case OperandType.InlineBrTarget:
                    return end + BitConverter.ToInt32(data, 0);
                case OperandType.InlineSwitch:
                    // data holds the count plus n offsets, so n is the length over four, minus
                    // one. Every target counts from the end of the whole switch.
                    int[] targets = new int[data.Length / 4 - 1];
                    for (int i = 0; i < targets.Length; i++)
                    {
                        targets[i] = end + BitConverter.ToInt32(data, 4 + 4 * i);
                    }
                    return targets;
                case OperandType.ShortInlineI:
                    // The cast to sbyte makes stored values above 0x7F negative.
                    return (sbyte) data[0];
                case OperandType.InlineI:
                    return BitConverter.ToInt32(data, 0);
                case OperandType.InlineI8:
                    return BitConverter.ToInt64(data, 0);
                case OperandType.ShortInlineR:
                    return BitConverter.ToSingle(data, 0);
                case OperandType.InlineR:
                    return BitConverter.ToDouble(data, 0);
                case OperandType.InlineString:
                    // Strings are resolved now, not on read, so this operand is the text itself.
                    return this.module.ResolveString(BitConverter.ToInt32(data, 0));
                case OperandType.ShortInlineVar:
                case OperandType.InlineVar:
                    // Indexes are unsigned: one byte, up to 255, for the short forms and two
                    // bytes, up to 65535, otherwise.
                    int index = (data.Length == 1) ? data[0] : BitConverter.ToUInt16(data, 0);
                    // Locals are kept as slots, arguments become parameters. Argument 0 of an
                    // instance method is this, which has no ParameterInfo.
                    if (code.Name.IndexOf("arg") == -1)
                    {
                        return index;
                    }
                    index -= method.IsStatic ? 0 : 1;
                    // In an instance method an operand of 1 becomes parameter 0 and an operand of
                    // 0 gives null. A static method maps 0 to parameter 0.
                    return (index < 0) ? null : method.GetParameters()[index];
            }
            // Member, type and signature tokens fall through to here as the raw int.
            return BitConverter.ToInt32(data, 0);
        }
    }
}
