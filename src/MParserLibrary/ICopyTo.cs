namespace MParserLibrary;

/// <summary>
/// Copies length elements, from index, into elements from offset.
/// </summary>
public interface ICopyTo<T>
{
    void CopyTo(int index, T[] elements, int offset, int length);
}
