namespace MParserLibrary;

/// <summary>
/// Flux lu par fenêtres : Current est la fenêtre lue, MoveForward avance de move éléments et
/// Reset revient au début.
/// </summary>
public interface IReadable<T>
{
    T Current { get; }
    void MoveForward(int move = 1, int? quantity = null);
    void Reset(int quantity = 1);
}
