/*
 * Class-level attribute that carries a calibration property name; a null or empty name throws
 * ArgumentException when the attribute is built, so Name is never blank.
 */
using System;
using System.Xml.Serialization;
using NLog;
using CyveZo.Ratatosk.Product.Properties;
using CyveZo.XPlatform.Transform;

namespace CyveZo.Ratatosk.Product
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public sealed class CalibrationPropertyNameAttribute : Attribute
	{
		public CalibrationPropertyNameAttribute(string name)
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
