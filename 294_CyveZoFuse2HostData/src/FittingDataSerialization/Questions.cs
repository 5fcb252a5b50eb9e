namespace CyveZo.Fuse2.HostData.FittingDataSerialization
{
	using System;
	using System.Collections.ObjectModel;
	using System.Xml.Serialization;

	/// <summary>
	/// Class to define the Questions part of the FittingData object model.
	/// </summary>
	[Serializable]
	[XmlRoot("Questions")]
	public class Questions
	{
		/// <summary>
		/// Gets or sets the questions.
		/// </summary>
		[XmlElement("Question")]
		public ObservableCollection<Question> Question { get; set; }

		/// <summary>
		/// Initializes a new instance of the Questions class.
		/// </summary>
		public Questions()
		{
			this.Question = new ObservableCollection<Question>();
		}
	}

	/// <summary>
	/// Class to define one answered question, for one or both sides.
	/// </summary>
	[Serializable]
	public class Question
	{
		/// <summary>
		/// Gets or sets the ID of the question.
		/// </summary>
		[XmlAttribute("ID")]
		public string ID { get; set; }

		/// <summary>
		/// Gets or sets the value.
		/// </summary>
		[XmlAttribute("Value")]
		public string Value { get; set; }

		/// <summary>
		/// Gets or sets the culture the value was written in.
		/// </summary>
		[XmlAttribute("Culture")]
		public string Culture { get; set; }

		/// <summary>
		/// Gets or sets the right side value.
		/// </summary>
		[XmlAttribute("Right")]
		public string Right { get; set; }

		/// <summary>
		/// Gets or sets the left side value.
		/// </summary>
		[XmlAttribute("Left")]
		public string Left { get; set; }

		/// <summary>
		/// Initializes a new instance of the Question class.
		/// </summary>
		public Question()
		{
		}

		/// <summary>
		/// Initializes a new instance of the Question class.
		/// </summary>
		/// <param name="id">The ID of the question.</param>
		/// <param name="value">The value.</param>
		public Question(string id, string value)
		{
			this.ID = id;
			this.Value = value;
		}

		/// <summary>
		/// Initializes a new instance of the Question class.
		/// </summary>
		/// <param name="id">The ID of the question.</param>
		/// <param name="value">The value.</param>
		/// <param name="culture">The culture the value was written in.</param>
		public Question(string id, string value, string culture)
			: this(id, value)
		{
			this.Culture = culture;
		}
	}
}
