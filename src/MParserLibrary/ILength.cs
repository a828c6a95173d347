namespace MParserLibrary;

/// <summary>
/// Nombre d'éléments que porte un objet écrit dans un flux.
/// </summary>
public interface ILength
{
    int MaximumLength { get; }
}
