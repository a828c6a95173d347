namespace MParserLibrary;

/// <summary>
/// Copie length éléments, à partir de index, dans elements à partir de offset.
/// </summary>
public interface ICopyTo<T>
{
    void CopyTo(int index, T[] elements, int offset, int length);
}
