// Stands in for C1.Silverlight's ICharRange: a range of characters in a text (a word a spell checker reports).
namespace C1.Silverlight
{
    public interface ICharRange
    {
        int Start { get; }
        int Length { get; }
    }
}
