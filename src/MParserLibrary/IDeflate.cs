namespace MParserLibrary;

/// <summary>
/// Transforme un élément de T en zéro ou plusieurs objets de T2.
/// </summary>
public interface IDeflate<T, T2>
{
    T2[] Deflate(T element);
}
