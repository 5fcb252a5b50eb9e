/*
 * String identifiers for the preparation wizard's tasks; the physical-properties task uses
 * PhysicalPropertyTask as its ID.
 */
namespace CyveZo.Fuse.InSitu
{
    public class PreparationWizardIDs
    {
        public const string InstrumentTask = "InstrumentTask";
        public const string PhysicalPropertyTask = "PhysicalPropertyTask";
        public const string EnvironmentTask = "EnvironmentTask";
        public PreparationWizardIDs()
        {
        }
    }
}
