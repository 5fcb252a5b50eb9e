/*
 * Declares a contract for reading and setting an icon's type and its stroke thickness.
 */
namespace CyveZo.Fuse3.IconPack
{
	public interface IIconViewModel
	{
		IconTypes IconType
		{
			get; set;
		}

		double StrokeThickness
		{
			get; set;
		}
	}
}
