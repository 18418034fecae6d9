/*
 * Supplies the attribute type that C# extension-method syntax depends on.
 */
namespace System.Runtime.CompilerServices
{
    public class ExtensionAttribute : Attribute
    {
    }
}
