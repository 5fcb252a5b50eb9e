namespace CyveZo.Ratatosk.Product.Specialized
{
	using System;

	/// <summary>
	/// A parameter of a <see cref="RecipeModelData"/>, used by the guidance to identify a specific 
	/// data point in the HIT and the type of this data point. In addition calculated parameters
	/// can use parameters of this type as input parameters to calculation of their input.
	/// </summary>
	[IsDataDriven]
	public class RecipeModelDataParameter
	{
		/// <summary>
		/// Gets a value indicating whether this instance is an input type parameter.
		/// </summary>
		/// <value><c>true</c> if this instance is input; otherwise, <c>false</c>.</value>
		public bool IsInput
		{
			get 
			{
				// Position 0 is the single input; every other position is an output.
				return this.Position == 0;
			}
		}
		
		/// <summary>
		/// Gets the name of this parameter.
		/// </summary>
		[ConfigurationProperty]
		public string Name { get; internal set; }


		/// <summary>
		/// Gets the type of this parameter.
		/// </summary>
		public Type Type
		{
			get { return this.Property.Type; }
		}

		[ConfigurationProperty(FromRelation = true)]
		internal int Position { get; set; }

		internal RecipeModelDataParameter()
		{
		}

		internal BlackboardProperty Property { get; set; }

		internal object Parse(string value)
		{
			// Custom properties parse through their own serializer, found by reflection. Other
			// properties use the default serializer for their type.
			if (this.Property.GetType() == typeof(CustomProperty<>).MakeGenericType(this.Type))
			{
				var val = this.Property.GetType().GetProperty("Serializer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(this.Property, null);
				return val.GetType().GetMethod("FromString", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).Invoke(val, new object[] { value });
			}

			return ValueSerializer.CreateSerializer(this.Type).Deserialize(value);
		}
	}
}
