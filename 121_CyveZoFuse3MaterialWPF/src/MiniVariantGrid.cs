/*
 * Declares an internal Grid subclass that adds no members of its own.
 */
using System.Windows.Controls;

namespace CyveZo.Fuse3.Material.WPF
{
	class MiniVariantGrid :Grid
	{ }

}
