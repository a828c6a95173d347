/*
 * Declares an empty marker attribute that may only be placed on properties.
 */
namespace MParserLibrary;

[AttributeUsage(AttributeTargets.Property)]
public class ElixirJsonFormatAttribute : Attribute
{
}
