/*
 * Generic base whose parameterless constructor and members meet SharedStreamDeflate's constraints
 * on its second type argument. Every member throws NotSupportedException, so a subclass must
 * override the ones it uses.
 */
namespace MParserLibrary
{
    public class LexicalRuleDetector<LexicalRule> :  ILength ,ICopyTo<LexicalRule>,IDeflate<LexicalRule,LexicalRuleDetector<LexicalRule>>
    {

        public LexicalRuleDetector()
        {
        }

        public virtual int MaximumLength => throw new NotSupportedException();

        public virtual LexicalRuleDetector<LexicalRule>[] Deflate(LexicalRule element)
        {
            throw new NotSupportedException();
        }

        public virtual void CopyTo(int index, LexicalRule[] elements, int offset, int length)
        {
            throw new NotSupportedException();
        }
    }
}
