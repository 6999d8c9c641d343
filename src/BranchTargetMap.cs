/*
 * Collects the code offsets that a statement tree may need to jump to, makes one labeled statement
 * for each, and then hands out goto statements aimed at those labels while recording which gotos
 * point at which label. The constructor must see the full instruction and handler lists first,
 * because CreateGoto and AttachStatement only know the offsets it labeled.
 */
using System;
using System.Collections;
using System.Globalization;
using Reflector.CodeModel;

[System.Reflection.DefaultMemberAttribute("Item")]
internal class BranchTargetMap
{
    /// <summary>
    /// Maps an int offset to the one LabeledStatement made for it.
    /// </summary>
    Hashtable labels = new Hashtable();
    /// <summary>
    /// Maps each LabeledStatement object to an ArrayList of the GotoStatements created for it; an
    /// entry appears only after the first CreateGoto for that label.
    /// </summary>
    Hashtable gotos = new Hashtable();
    public BranchTargetMap(Reflector.Disassembler.Instruction[] instructions, Reflector.Disassembler.ExceptionHandler[] exceptions)
    {
        for (int i = 0; i < instructions.Length; i++)
        {
            Reflector.Disassembler.Instruction instruction = instructions[i];

            ushort code = (ushort)instruction.Code.Value;
            // Instructions with a code from 43 to 68, or equal to 221 or 222, carry a single int
            // operand that is taken as a target offset.
            if ((code >= 43) && (code <= 68) || ((code == 222) || (code == 221)))
            {
                this.AddLabel((int)instruction.Operand);
            }
            // Code 69 carries an int array of offsets, and each of them gets a label.
            if (code == 69)
            {
                int[] targets = (int[])instruction.Operand;
                for (int j = 0; j < targets.Length; j++)
                {
                    this.AddLabel(targets[j]);
                }
            }
        }

        for (int i = 0; i < exceptions.Length; i++)
        {
            Reflector.Disassembler.ExceptionHandler exception = exceptions[i];

            // Each handler adds four offsets: the start and end of the try block and of the
            // handler. For example, TryOffset 0x10 with TryLength 0x20 labels 0x10 and 0x30.
            this.AddLabel(exception.TryOffset);
            this.AddLabel(exception.TryOffset + exception.TryLength);
            this.AddLabel(exception.HandlerOffset);
            this.AddLabel(exception.HandlerOffset + exception.HandlerLength);
        }
    }

    private void AddLabel(int offset)
    {
        // A repeated offset replaces the earlier label. This does no harm because all labels are
        // made in the constructor before any goto exists. Offset 26 gives the name "L_001A".
        this.labels[offset] = new LabeledStatement("L_" + offset.ToString("X4", CultureInfo.InvariantCulture));
    }
    public Statement CreateGoto(int offset)
    {
        // An offset the constructor never labeled throws InvalidOperationException.
        if (this.labels.Contains(offset))
        {
            LabeledStatement labeledStatement = (LabeledStatement)this.labels[offset];
            ArrayList arrayList = (ArrayList)this.gotos[labeledStatement];
            if (arrayList == null)
            {
                arrayList = new ArrayList();
                this.gotos[labeledStatement] = arrayList;
            }
            GotoStatement gotoStatement = new GotoStatement(labeledStatement);
            arrayList.Add(gotoStatement);

            return gotoStatement;
        }
        throw new InvalidOperationException();
    }
    /// <summary>
    /// The goto must come from CreateGoto on this map, so that its label already has a list.
    /// </summary>
    public void RemoveGoto(GotoStatement gotoStatement)
    {
        LabeledStatement label = gotoStatement.Label;
        ArrayList list = (ArrayList)this.gotos[label];
        list.Remove(gotoStatement);
    }
    /// <summary>
    /// When the offset is labeled, this returns the label now wrapping the statement, so the caller
    /// should place the returned value in the tree, not the statement passed in.
    /// </summary>
    public Statement AttachStatement(int offset, Statement statement)
    {
        if (this.labels.Contains(offset))
        {
            LabeledStatement labeledStatement = (LabeledStatement)this.labels[offset];
            labeledStatement.Statement = statement;
            return labeledStatement;
        }
        return statement;
    }
    public GotoStatement[] GetGotos(LabeledStatement label)
    {
        ArrayList arrayList = (ArrayList)this.gotos[label];
        if (arrayList == null)
        {
            // A label with no gotos yields an empty array rather than null.
            return new GotoStatement[0];
        }
        // Copying to a fresh array lets callers call RemoveGoto while walking the result.
        GotoStatement[] result = new GotoStatement[arrayList.Count];
        arrayList.CopyTo(result, 0);

        return result;
    }

    public GotoStatement[] GetGotos(int offset)
    {
        // The offset should be one the constructor labeled; otherwise the lookup gives a null
        // label.
        LabeledStatement label = (LabeledStatement)this.labels[offset];
        return this.GetGotos(label);
    }
}
