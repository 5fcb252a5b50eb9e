using System.Threading.Tasks;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.UndoRedoService.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.UndoRedoService
{
    /// <summary>
    /// A gain change of one program on one side: undo sets the old gains back, redo the new ones.
    /// </summary>
    public class UndoRedoChangeGainsAction : IUndoRedoAction
    {
        private readonly CurveCollection _OldGains;
        private readonly CurveCollection _NewGains;
        private readonly EarSide _Side;
        private readonly int _ProgramIndex;
        private readonly SatisfyCurves _SatisfyCurves;
        private readonly bool _ShouldSynchronize;
        private readonly IFittingAPIGainHandler _GainHandler;

        public UndoRedoChangeGainsAction(CurveCollection oldGains, CurveCollection newGains, EarSide side, int programIndex, SatisfyCurves satisfyCurves, bool shouldSynchronize, IFittingAPIGainHandler gainHandler)
        {
            _OldGains = oldGains;
            _NewGains = newGains;
            _Side = side;
            _ProgramIndex = programIndex;
            _SatisfyCurves = satisfyCurves;
            _ShouldSynchronize = shouldSynchronize;
            _GainHandler = gainHandler;
        }

        public Task Undo()
        {
            return _GainHandler.SetGains(_Side, _OldGains.Clone() as CurveCollection, _ProgramIndex, _SatisfyCurves, _ShouldSynchronize);
        }

        public Task Redo()
        {
            return _GainHandler.SetGains(_Side, _NewGains.Clone() as CurveCollection, _ProgramIndex, _SatisfyCurves, _ShouldSynchronize);
        }
    }
}
