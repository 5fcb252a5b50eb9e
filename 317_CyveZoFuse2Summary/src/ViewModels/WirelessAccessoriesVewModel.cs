using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Events;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Summary.ViewModels
{
    /// <summary>
    /// Report section of the side's wireless accessory programs (the telecoil, TV and streaming
    /// accessory slots that hold a program), one row each with its display name; rebuilt on save.
    /// </summary>
    public class WirelessAccessoriesVewModel : TableSectionViewModel
    {
        private static readonly UIProgramSlotType[] AccessorySlotTypes = { UIProgramSlotType.TelecoilAccessory, UIProgramSlotType.TVAccessory, UIProgramSlotType.StreamingAccessory };

        private readonly IFittingAPISessionPropertiesHandler _SessionProperties;
        private readonly IFittingAPIProgramsHandler _ProgramsHandler;
        private readonly IEventAggregator _EventAggregator;

        public WirelessAccessoriesVewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, SummaryReportType sectionReportType,
            EarSide earSide, IFittingAPISessionPropertiesHandler sessionProperties, IFittingAPIProgramsHandler programsHandler, IEventAggregator eventAggregator)
            : base(stringService, cyvezoDialogService, sectionReportType, earSide)
        {
            _SessionProperties = sessionProperties;
            _ProgramsHandler = programsHandler;
            _EventAggregator = eventAggregator;
        }

        public override void Initialize()
        {
            base.Initialize();
            _EventAggregator?.GetEvent<SaveCompletedEvent>().Subscribe(OnSaveCompleted);
        }

        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            await GenerateTableRows();
        }

        public override void Dispose()
        {
            _EventAggregator?.GetEvent<SaveCompletedEvent>().Unsubscribe(OnSaveCompleted);
            base.Dispose();
        }

        protected override async Task GenerateTableRows()
        {
            var slots = _ProgramsHandler == null ? null : await _ProgramsHandler.GetProgramSlots(EarSide);
            TableViewModel.TableRows.Clear();
            foreach (var slot in slots?.Where(s => s.HasProgramOnSlot && AccessorySlotTypes.Contains(s.SlotType)) ?? Enumerable.Empty<IUIProgramSlot>())
            {
                TableViewModel.TableRows.Add(new TableRowViewModel
                {
                    RowHeader = new ObjectName(-1, slot.ProgramDisplayName),
                    Values = new List<object> { new ObjectName(-1, slot.SlotType.ToString()) }
                });
            }
        }

        private void OnSaveCompleted(System.EventArgs eventArgs)
        {
            GenerateTableRows().Await();
        }
    }
}
