// Stand-in for the maker's AbGui library: a clickable text.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AbGui
{
    public class Link : TextBlock
    {
        public Link()
        {
            Cursor = Cursors.Hand;
            TextDecorations = System.Windows.TextDecorations.Underline;
        }
    }
}
