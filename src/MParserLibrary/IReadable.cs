namespace MParserLibrary;

/// <summary>
/// A stream read by windows: Current is the window read, MoveForward moves on by move items and
/// Reset goes back to the start.
/// </summary>
public interface IReadable<T>
{
    T Current { get; }
    void MoveForward(int move = 1, int? quantity = null);
    void Reset(int quantity = 1);
}
