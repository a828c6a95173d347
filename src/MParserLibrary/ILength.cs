namespace MParserLibrary;

/// <summary>
/// Number of elements that an item written to a stream carries.
/// </summary>
public interface ILength
{
    int MaximumLength { get; }
}
