using System.Windows.Controls;

namespace UserTools
{
    public class ImageButton : Button
    {
    }
}
