/*
 * Defines Program, a view model with a name, an index and a chart model for use time per program
 * per environment, each raising change notifications through SetProperty. ProgramsCollection is a
 * plain list of them that raises no collection-change events.
 */
using CyveZo.Fuse2.Patient.Models;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.Patient.ViewModels.DataLogging
{
    public class ProgramsCollection : List<Program>
    {
    }

    public class Program : BaseViewModel
    {
        private string _Name;
        private int _Index;
        private BaseChartModel _UseTimePerProgramPerEnvChartModel;

        public string Name
        {
            get => _Name;
            set => SetProperty(ref _Name, value);
        }

        public int Index
        {
            get => _Index;
            set => SetProperty(ref _Index, value);
        }

        public BaseChartModel UseTimePerProgramPerEnvChartModel
        {
            get => _UseTimePerProgramPerEnvChartModel;
            set => SetProperty(ref _UseTimePerProgramPerEnvChartModel, value);
        }

        /// <summary>
        /// Both base constructor arguments are null; the chart model stays null until assigned.
        /// </summary>
        public Program(string name, int index) : base(null, null)
        {
            Name = name;
            Index = index;
        }
    }
}
