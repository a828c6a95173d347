namespace MParserLibrary;

/// <summary>
/// Ajoute un objet de T2 à celui-ci et donne le résultat ; T est le type de ses éléments.
/// </summary>
public interface IInflate<T, T2>
{
    T2 Inflate(T2 element);
}
