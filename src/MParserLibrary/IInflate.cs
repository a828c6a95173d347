namespace MParserLibrary;

/// <summary>
/// Adds an item of T2 to this one and gives the result; T is the type of its elements.
/// </summary>
public interface IInflate<T, T2>
{
    T2 Inflate(T2 element);
}
