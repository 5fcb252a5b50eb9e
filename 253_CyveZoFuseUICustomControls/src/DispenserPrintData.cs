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
    }
}
