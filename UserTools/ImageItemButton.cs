using System.Windows.Controls;

namespace UserTools
{
    public class ImageItemButton : Button
    {
    }
}
