/*
 * Holds named Create and Close tallies that code in this assembly can set or reset with Clear;
 * ToString prints them with the name.
 */
using System.Diagnostics.CodeAnalysis;

namespace CyveZo.Ratatosk.Communication.Windows.Device
{
	internal class CreateCloseCounter
	{
		private readonly string _name;

		public int Create { get; internal set; }
		public int Close { get; internal set; }

		internal CreateCloseCounter(string name)
		{
			_name = name;
		}

		internal void Clear()
		{
			Create = 0;
			Close = 0;
		}

		[ExcludeFromCodeCoverage]
		public override string ToString()
		{
			return $"{_name}: Create: {Create}, Close: {Close}";
		}
	}
}
