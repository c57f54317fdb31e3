// Stands in for Liquid's Formatting: the commands the rich edit toolbar sends to its editor.
namespace Liquid
{
    public enum Formatting
    {
        Bold, BoldOff, Italic, ItalicOff, Underline, UnderlineOff, AlignLeft, AlignCenter, AlignRight,
        IndentIncrease, IndentDecrease, ListBullet, ListBulletOff, ListNumber, ListNumberOff
    }
}
