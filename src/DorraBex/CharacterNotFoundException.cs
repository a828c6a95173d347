/*
 * CharacterFontBuilder.CalculateSize raises this exception for any failed size lookup.
 */
namespace DorraBex{
    public class CharacterNotFoundException : Exception{
        public CharacterNotFoundException (string message):base(message)
        {    
        }
    }
}
