using System.Reflection;

using Reflector.ComponentModel;
using Reflector.Library;

/// <summary>
/// Tree node for an ordinary method; everything except rendering through MethodDeclaration comes
/// from MethodNodeBase.
/// </summary>
internal sealed class MethodNode : MethodNodeBase
{
    public MethodNode(MethodInfo methodInfo) : base(methodInfo)
    {
    }

    MethodInfo MethodInfo
    {
        get
        {
            return (MethodInfo) this.Member;
        }
    }

    public override void Format(IFormatter formatter, ILanguage language)
    {
        language.MethodDeclaration(formatter, this.MethodInfo);
    }
}
