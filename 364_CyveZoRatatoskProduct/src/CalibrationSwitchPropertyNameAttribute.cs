/*
 * Class-level attribute that carries a calibration switch property name; a null or empty name
 * throws ArgumentException at construction.
 */
using System;
using System.Xml.Serialization;

using CyveZo.XPlatform.Transform;

namespace CyveZo.Ratatosk.Product
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public sealed class CalibrationSwitchPropertyNameAttribute : Attribute
	{
		public CalibrationSwitchPropertyNameAttribute(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentException("name");
			}

			this.Name = name;
		}

		public string Name { get; private set; }
	}
}
