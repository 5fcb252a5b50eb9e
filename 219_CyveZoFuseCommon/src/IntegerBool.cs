namespace CyveZo.Fuse.Common
{
	/// <summary>
	/// A flag as the REM drivers pass it: an int, nonzero for true.
	/// </summary>
	public struct IntegerBool
	{
		public static readonly IntegerBool True = new IntegerBool(1);
		public static readonly IntegerBool False = new IntegerBool(0);

		private readonly int _IntValue;

		public IntegerBool(int value)
		{
			_IntValue = value;
		}

		public bool Value { get { return _IntValue != 0; } }

		public int IntValue { get { return _IntValue; } }
	}
}
