namespace MParserLibrary;

/// <summary>
/// Turns one element of T into zero or more items of T2.
/// </summary>
public interface IDeflate<T, T2>
{
    T2[] Deflate(T element);
}
