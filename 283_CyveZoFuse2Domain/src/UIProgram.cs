/*
 * Wraps a Program for display and editing code, exposing its curves, flags and identifiers through
 * one object that also works when no Program is given. Each curve-valued property reads the
 * matching Program member on first access, keeps that reference in its own backing field, and
 * returns the cached one on every later read. When there is no Program, or that Program member is
 * null, a new empty curve is built and cached instead. Scalar properties are read through on each
 * call and fall back to -1, 0 or false, and their setters do nothing without a Program. The cache
 * is filled once and never cleared, so a later reassignment of a Program property is not seen
 * through an existing UIProgram.
 */
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.FittingRules;

namespace CyveZo.Fuse2.Domain
{
    /// <summary>
    /// Holds at most one Program for its whole lifetime: the reference is set only by the
    /// constructor and no member replaces it.
    /// </summary>
    public class UIProgram : IUIProgram
    {
        private Program _Program;

        /// <summary>
        /// Backing caches for the lazily read curves; null means the property has not been read
        /// yet, never that the curve is absent, because a missing source is replaced by an empty
        /// object before it is stored.
        /// </summary>
        private DomainCurve _CompressionRatio;
        private DomainCurve _DisplayMaxMPO;
        private DomainCurve _DisplayMPO;
        private DomainCurve _DisplayTargetMPO;
        private CurveCollection _DisplayTargets;
        private CurveCollection _DisplayTargetsdbSPL;
        private IAudiogramCurve _DisplayAudiogramdbSPL;
        private CurveCollection _Gains;
        private CurveCollection _InitialGains;
        private DomainCurve _MPO;
        private DomainCurve _MSGCurve;
        private CurveCollection _Responses;
        private CurveCollection _ResponsesdbSPL;
        private DomainCurve _SatisfyCurrentCR;
        private CurveCollection _SatisfyCurrentdbSPL;
        private CurveCollection _SatisfyCurrentGains;
        private CurveCollection _SatisfyCurrentResponses;
        private CurveCollection _SatisfyInitialStartGains;
        private DomainCurve _SatisfyStartCR;
        private CurveCollection _SatisfyStartGains;
        private CurveCollection _SatisfyStartResponses;
        private DomainCurve _TsgOutPutCurveInDBSPL;
        private CurveCollection _DisplayMaximumGains;
        private DomainCurve _TsgOutputCurveInHL;
        private List<IFeature> _Features;
        private CurveCollection _GainsFromApp;
        private CurveCollection _GainOffsetsFromApp;

        /// <summary>
        /// Returns the wrapped Program itself, which is null for an instance made with the
        /// parameterless constructor.
        /// </summary>
        public Program GetProgram() => _Program;
        
        #region Basic Display Items

        /// <summary>
        /// Unlike the other members, this reads _Program without a null check, so it needs an
        /// instance built with a Program; on one made with the parameterless constructor it throws
        /// NullReferenceException.
        /// </summary>
        public TRVProperties TRVProperties => _Program.TRVProperties;

        #endregion Basic Display Items
        
        /// <summary>
        /// Shows the caching pattern the curve properties here share: the first read with a Program
        /// whose CompressionRatio is X stores and returns X, and a second read still returns X even
        /// if the Program now yields Y; with no Program, the first read stores a new empty
        /// DomainCurve and every later read returns that same object.
        /// </summary>
        public DomainCurve CompressionRatio                     { get { if (_CompressionRatio    == null) { _CompressionRatio    = _Program?.CompressionRatio    ?? new DomainCurve(); } return _CompressionRatio;    } } // Compression Ratio is a special curve made of compression ratios
        public DomainCurve DisplayMaxMPO                        { get { if (_DisplayMaxMPO       == null) { _DisplayMaxMPO       = _Program?.DisplayMaxMPO       ?? new DomainCurve(); } return _DisplayMaxMPO;       } }
        public DomainCurve DisplayMPO                           { get { if (_DisplayMPO          == null) { _DisplayMPO          = _Program?.DisplayMPO          ?? new DomainCurve(); } return _DisplayMPO;          } }
        public string DisplayName                               { get { return _Program?.DisplayName; } }
        public DomainCurve DisplayTargetMPO                     { get { if (_DisplayTargetMPO    == null) { _DisplayTargetMPO    = _Program?.DisplayTargetMPO    ?? new DomainCurve(); } return _DisplayTargetMPO;    } }
        public CurveCollection DisplayTargets                      { get { if (_DisplayTargets         == null) { _DisplayTargets         = _Program?.DisplayTargets      ?? new CurveCollection(); } return _DisplayTargets;  } }
        public CurveCollection DisplayTargetsdbSPL { get { if (_DisplayTargetsdbSPL == null) { _DisplayTargetsdbSPL = _Program?.DisplayTargetsdbSPL   ?? new CurveCollection();              } return _DisplayTargetsdbSPL;} }
        public IAudiogramCurve DisplayAudiogramdbSPL { get { if (_DisplayAudiogramdbSPL == null) { _DisplayAudiogramdbSPL = _Program?.DisplayAudiogramdbSPL   ?? new AudiogramCurve();              } return _DisplayAudiogramdbSPL;} }
        public CurveCollection Gains                               { get { if (_Gains               == null) { _Gains               = _Program?.Gains               ?? new CurveCollection(); } return _Gains;           } } // Gains sent to the device after it has filtered them
        /// <summary>
        /// Writes go straight to the Program and are dropped when there is none, after which the
        /// getter keeps reporting false.
        /// </summary>
        public bool IsAutorelated { get { return _Program?.IsAutorelated ?? false; } set { if (_Program != null) { _Program.IsAutorelated = value; }}}
        public bool IsDAIProgram                                { get { return _Program?.IsDAIProgram ?? false; } }
        public CurveCollection InitialGains                        { get { if (_InitialGains == null)       { _InitialGains     = _Program?.InitialGains     ?? new CurveCollection(); } return _InitialGains;    } } // Basically the same as Gains except no InsertionGain is included

        /// <summary>
        /// Callers see -1 when no Program is wrapped, and the setter, like the one on
        /// IsAutorelated, does nothing in that case.
        /// </summary>
        public short Linked { get { return _Program?.Linked ?? -1; } set { if (_Program != null) { _Program.Linked = value; }}}
        public DomainCurve MPO { get { if (_MPO == null) { _MPO = _Program?.MPO ?? new DomainCurve(); } return _MPO; } }
        public DomainCurve MSGCurve { get { if (_MSGCurve == null) { _MSGCurve = _Program?.MSGCurve ?? new DomainCurve(); } return _MSGCurve; } } // Basically just a copy of MPO
        /// <summary>
        /// Not cached: every read asks the Program again, and with no Program each read returns a
        /// different new empty curve, so two reads need not give the same object.
        /// </summary>
        public DomainCurve DisplayMSGCurve => _Program?.DisplayMSGCurve ?? new DomainCurve();
        public int ProgramDisplayNameLength                     { get { return _Program?.ProgramDisplayNameLength ?? -1; } }
        public int ProgramIndex                                 { get { return _Program?.ProgramIndex ?? -1; } }
        public CurveCollection Responses                           { get { if (_Responses           == null) { _Responses           = _Program?.Responses           ?? new CurveCollection(); } return _Responses;       } } // Responses from the TTA
        public CurveCollection ResponsesdbSPL { get { if (_ResponsesdbSPL == null) { _ResponsesdbSPL = _Program?.ResponsesdbSPL ?? new CurveCollection(); } return _ResponsesdbSPL; } }
        public DomainCurve SatisfyCurrentCR                        { get { if (_SatisfyCurrentCR    == null) { _SatisfyCurrentCR    = _Program?.SatisfyCurrentCR    ?? new DomainCurve(); } return _SatisfyCurrentCR;    } }
        public CurveCollection SatisfyCurrentdbSPL                     { get { if (_SatisfyCurrentdbSPL == null) { _SatisfyCurrentdbSPL = _Program?.SatisfyCurrentdbSPL ?? new CurveCollection(); } return _SatisfyCurrentdbSPL; } }
        public CurveCollection SatisfyCurrentGains                 { get { if (_SatisfyCurrentGains == null) { _SatisfyCurrentGains = _Program?.SatisfyCurrentGains ?? new CurveCollection(); } return _SatisfyCurrentGains; } }// The current gains used when it is in the present mode.
        public CurveCollection SatisfyCurrentResponses             { get { if (_SatisfyCurrentResponses == null) { _SatisfyCurrentResponses = _Program?.SatisfyCurrentResponses ?? new CurveCollection(); } return _SatisfyCurrentResponses; } }
        public CurveCollection SatisfyInitialStartGains            { get { if (_SatisfyInitialStartGains == null) { _SatisfyInitialStartGains = _Program?.SatisfyInitialStartGains ?? new CurveCollection(); } return _SatisfyInitialStartGains; } }
        public DomainCurve SatisfyStartCR                          { get { if (_SatisfyStartCR      == null) { _SatisfyStartCR      = _Program?.SatisfyStartCR      ?? new DomainCurve(); } return _SatisfyStartCR;      } }
        public CurveCollection SatisfyStartGains                   { get { if (_SatisfyStartGains   == null) { _SatisfyStartGains   = _Program?.SatisfyStartGains   ?? new CurveCollection(); } return _SatisfyStartGains;   } } // The gains as they were when the SatisfyStart button was clicked
        public CurveCollection SatisfyStartResponses               { get { if (_SatisfyStartResponses == null) { _SatisfyStartResponses = _Program?.SatisfyStartResponses ?? new CurveCollection(); } return _SatisfyStartResponses; } }
        public bool ShowMSGCurve => _Program?.ShowMSGCurve ?? false;
        /// <summary>
        /// Falls back to the EarSide value 0 when no Program is wrapped.
        /// </summary>
        public EarSide Side => _Program?.Side ?? 0;
        public DomainCurve TsgOutPutCurveInDBSPL                   { get { if (_TsgOutPutCurveInDBSPL == null) { _TsgOutPutCurveInDBSPL = _Program?.TsgOutPutCurveInDBSPL ?? new DomainCurve(); } return _TsgOutPutCurveInDBSPL; } }
        public CurveCollection DisplayMaximumGains                 { get { if (_DisplayMaximumGains == null) { _DisplayMaximumGains = _Program?.DisplayMaximumGains ?? new CurveCollection(); } return _DisplayMaximumGains; } }

        public DomainCurve TsgOutputCurveInHL { get { if (_TsgOutputCurveInHL == null) { _TsgOutputCurveInHL = _Program?.TsgOutputCurveInHL ?? new DomainCurve(); } return _TsgOutputCurveInHL; } }
        public short EnvironmentId { get { return _Program?.EnvironmentId ?? 0; } }

        /// <summary>
        /// On first read the Program's features are copied into a new List by ToList and cached, so
        /// adding or removing items here changes only this list, not the Program's own collection.
        /// </summary>
        public List<IFeature> Features => _Features ?? (_Features = _Program?.Features.ToList<IFeature>() ?? new List<IFeature>());
        /// <summary>
        /// Same lazy caching as the curve properties above, written with ??; GainOffsetsFromApp
        /// below takes its value from the Program member GainsOffsetsFromApp.
        /// </summary>
        public CurveCollection GainsFromApp => _GainsFromApp ?? (_GainsFromApp = _Program?.GainsFromApp ?? new CurveCollection());
        public CurveCollection GainOffsetsFromApp => _GainOffsetsFromApp ?? (_GainOffsetsFromApp = _Program?.GainsOffsetsFromApp ?? new CurveCollection());
        /// <summary>
        /// Not cached, like DisplayMSGCurve, so each read queries the Program again or builds a
        /// fresh empty curve.
        /// </summary>
        public DomainCurve DisplayMSGClampingCurve => _Program?.DisplayMSGClampingCurve ?? new DomainCurve();
        /// <summary>
        /// The clampingCurveVisibility flag is handed unchanged to the Program; without a Program
        /// the result is false whatever the flag.
        /// </summary>
        public bool IsGainClampingEnabled(bool clampingCurveVisibility = false) => _Program?.IsGainClampingEnabled(clampingCurveVisibility) ?? false;

        /// <summary>
        /// Leaves _Program null, so every member works from its fallback and TRVProperties cannot
        /// be read.
        /// </summary>
        public UIProgram() { }

        /// <summary>
        /// The argument may also be null, which gives the same behaviour as the parameterless
        /// constructor; nothing is read from the Program until a property is first accessed.
        /// </summary>
        public UIProgram(Program program)
        {
            _Program = program;
        }
    }
}
