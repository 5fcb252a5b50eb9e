using System;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// One element of a print: its title and whether the print shows it.
    /// </summary>
    public class SimplePrintData
    {
        public SimplePrintData(ObjectName title, bool show)
        {
            Title = title;
            Show = show;
        }

        public ObjectName Title { get; set; }

        public bool Show { get; set; }

        /// <summary>
        /// Whether the user may change Show; every element is until told otherwise.
        /// </summary>
        public bool IsEnabled { get; set; } = true;
    }

    /// <summary>
    /// A print element holding a date.
    /// </summary>
    public class DatePrintData : SimplePrintData
    {
        public DatePrintData(ObjectName title, bool show, DateTime date) : base(title, show)
        {
            Date = date;
        }

        public DateTime Date { get; set; }
    }

    /// <summary>
    /// A print element holding a text.
    /// </summary>
    public class TextPrintData : SimplePrintData
    {
        public TextPrintData(ObjectName title, bool show, string text) : base(title, show)
        {
            Text = text;
        }

        public string Text { get; set; }
    }

    /// <summary>
    /// A print element holding the path of a logo image.
    /// </summary>
    public class LogoPrintData : SimplePrintData
    {
        public LogoPrintData(ObjectName title, bool show, string logoPath) : base(title, show)
        {
            LogoPath = logoPath;
        }

        public string LogoPath { get; set; }
    }

    /// <summary>
    /// The elements of the dispenser print that its sections show or leave out.
    /// </summary>
    public class DispenserPrintData
    {
        public SimplePrintData ProgramData { get; set; }

        public SimplePrintData CouplerName { get; set; }

        public SimplePrintData StimulusType { get; set; }

        public SimplePrintData SatisfyData { get; set; }

        public SimplePrintData TSGProgramSettings { get; set; }

        public bool ShowPatientHeaderData { get; set; }

        public SimplePrintData PatientName { get; set; }

        public DatePrintData PatientDateOfBirth { get; set; }

        public ObjectName PatientDOBTitle { get; set; }
    }
}
