/*
 * Read-only pairing of a menu header text with the visual that NavigationController scrolls to
 * when that header is chosen.
 */
using System.Windows;
using System.Windows.Media;

namespace CyveZo.Fuse2.Patient.Support;

public class NavigationControllerItem
{
    private readonly string _Header;
    private readonly Visual _Visual;

    public NavigationControllerItem(string header, Visual visual)
    {
        _Header = header;
        _Visual = visual;
    }

    public string Header
    {
        get { return _Header; }
    }
    public Visual Visual
    {
        get { return _Visual; }
    }
}
