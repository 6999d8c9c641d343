using System.Reflection;

using Reflector.ComponentModel;
using Reflector.Library;

/// <summary>
/// Tree node for a constructor; MethodNodeBase supplies text, icon, color and the disassembler
/// menu, and this class renders only the declaration.
/// </summary>
internal sealed class ConstructorNode : MethodNodeBase
{
    public ConstructorNode(ConstructorInfo constructorInfo) : base(constructorInfo)
    {
    }


    ConstructorInfo ConstructorInfo
    {
        get
        {
            return (ConstructorInfo) this.Member;
        }
    }

    public override void Format(IFormatter formatter, ILanguage language)
    {
        language.ConstructorDeclaration(formatter, this.ConstructorInfo);
    }
}
