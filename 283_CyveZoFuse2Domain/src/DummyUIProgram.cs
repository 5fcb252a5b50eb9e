/*
 * Holds a display copy of a program's curves, flags and features. The constructor fills the
 * properties from an IProgram through the reflection-based SetPropertyValue, which leaves a
 * property untouched when the source value is null. ReadProgramIntoDummyUIProgram later refreshes
 * the environment id, responses, features and index from a concrete Program. SetEnvironment
 * rebuilds the feature list from an environment, setting string-typed feature values to zeros or
 * to their defaults depending on one flag feature. CreateDummyProgram goes the other way and
 * builds a new Program from a subset of the properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.Domain
{
    public class DummyUIProgram : IDummyUIProgram
    {
        #region Properties

        public bool IsActive { get; set; }
        public bool IsActivated { get; set; }
        public short Linked { get; set; }
        public EarSide Side { get; set; }
        public DomainCurve CompressionRatio { get; set; }
        public CurveCollection Gains { get; set; }
        public CurveCollection InitialGains { get; set; }
        public CurveCollection Responses { get; set; }
        public CurveCollection ResponsesdbSPL { get; set; }
        public CurveCollection DisplayTargets { get; set; }
        public CurveCollection DisplayTargetsdbSPL { get; set; }
        public IAudiogramCurve DisplayAudiogramdbSPL { get; set; }
        public CurveCollection GainsFromApp{ get; set; }
        public CurveCollection GainOffsetsFromApp{ get; set; }
        public DomainCurve MPO { get; set; }
        public DomainCurve DisplayTargetMPO { get; set; }
        public DomainCurve DisplayMaxMPO { get; set; }
        public DomainCurve DisplayMPO { get; set; }
        public CurveCollection DisplayMaximumGains { get; set; }
        public DomainCurve DisplayMSGCurve { get; set; }
        public CurveCollection SatisfyInitialStartGains { get; set; }
        public CurveCollection SatisfyStartGains { get; set; }
        public CurveCollection SatisfyCurrentGains { get; set; }
        public DomainCurve SatisfyStartCR { get; set; } 
        public DomainCurve SatisfyCurrentCR { get; set; }
        public CurveCollection SatisfyCurrentdbSPL { get; set; } 
        public CurveCollection SatisfyCurrentResponses { get; set; } 
        public CurveCollection SatisfyStartResponses { get; set; }
        public DomainCurve DisplayMSGClampingCurve { get; set; }
        public DomainCurve TsgOutPutCurveInDBSPL { get; set; }
        public DomainCurve TsgOutputCurveInHL { get; set; }
        public DomainCurve MSGCurve { get; set; }
        public bool ShowMSGCurve { get; set; }

        public string DisplayName { get; set; }
        public bool IsAutorelated { get; set; }
        public bool IsDAIProgram { get; set; }
        public int ProgramIndex { get; set; }
        public int ProgramDisplayNameLength { get; set; }
        public short EnvironmentId { get; set; }

        /// <summary>
        /// Backing field for Features; the constructor never sets it, so it stays null until
        /// ReadProgramIntoDummyUIProgram or SetEnvironment assigns a list.
        /// </summary>
        private List<IFeature> features;

        public List<IFeature> Features
        {
            get { return this.features; }
            set { this.features = value; }
        }

        #endregion

        #region Constructor

        public DummyUIProgram(IProgram program, bool isActivated)
        {
            // ProgramIndex starts at 8 because InitializeUIProgram does not copy it; only
            // ReadProgramIntoDummyUIProgram replaces it later.
            this.ProgramIndex = 8;
            this.IsActivated = isActivated;
            // With a null program the id becomes -1; with a program it is set here and then
            // written again, to the same value, by InitializeUIProgram.
            this.EnvironmentId = program?.EnvironmentId ?? -1;
            this.InitializeUIProgram(program);
        }
        
        #endregion

        #region Private methods 

        private void InitializeUIProgram(IProgram program)
        {
            // A null program leaves every property at its default, apart from the three set in the
            // constructor.
            if (program != null)
            {
                // Source values that are null are skipped, so the property keeps its current
                // value. Value-type sources such as Linked, Side and the bool flags are boxed and
                // never null, so they are always written.
                SetPropertyValue(x => this.CompressionRatio, program.CompressionRatio);
                SetPropertyValue(x => this.DisplayAudiogramdbSPL, program.DisplayAudiogramdbSPL);
                SetPropertyValue(x => this.DisplayMaximumGains, program.DisplayMaximumGains);
                SetPropertyValue(x => this.DisplayMSGCurve, program.DisplayMSGCurve);
                SetPropertyValue(x => this.DisplayMaxMPO, program.DisplayMaxMPO);
                SetPropertyValue(x => this.DisplayMPO, program.DisplayMPO);
                SetPropertyValue(x => this.DisplayMSGClampingCurve, program.DisplayMSGClampingCurve);
                SetPropertyValue(x => this.DisplayName, program.DisplayName);
                SetPropertyValue(x => this.DisplayTargetMPO, program.DisplayTargetMPO);
                SetPropertyValue(x => this.DisplayTargets, program.DisplayTargets);
                SetPropertyValue(x => this.DisplayTargetsdbSPL, program.DisplayTargetsdbSPL);
                SetPropertyValue(x => this.EnvironmentId, program.EnvironmentId);
                SetPropertyValue(x => this.Gains, program.Gains);
                SetPropertyValue(x => this.InitialGains, program.InitialGains);
                SetPropertyValue(x => this.IsAutorelated, program.IsAutorelated);
                SetPropertyValue(x => this.IsDAIProgram, program.IsDAIProgram);
                SetPropertyValue(x => this.Linked, program.Linked);
                SetPropertyValue(x => this.MPO, program.MPO);
                SetPropertyValue(x => this.MSGCurve, program.MSGCurve);
                SetPropertyValue(x => this.ProgramDisplayNameLength, program.ProgramDisplayNameLength);
                SetPropertyValue(x => this.Responses, program.Responses);
                SetPropertyValue(x => this.ResponsesdbSPL, program.ResponsesdbSPL);
                SetPropertyValue(x => this.SatisfyCurrentCR, program.SatisfyCurrentCR);
                SetPropertyValue(x => this.SatisfyCurrentdbSPL, program.SatisfyCurrentdbSPL);
                SetPropertyValue(x => this.SatisfyCurrentGains, program.SatisfyCurrentGains);
                SetPropertyValue(x => this.SatisfyCurrentResponses, program.SatisfyCurrentResponses);
                SetPropertyValue(x => this.SatisfyInitialStartGains, program.SatisfyInitialStartGains);
                SetPropertyValue(x => this.SatisfyStartCR, program.SatisfyStartCR);
                SetPropertyValue(x => this.SatisfyStartGains, program.SatisfyStartGains);
                SetPropertyValue(x => this.SatisfyStartResponses, program.SatisfyStartResponses);
                SetPropertyValue(x => this.ShowMSGCurve, program.ShowMSGCurve);
                SetPropertyValue(x => this.Side, program.Side);
                SetPropertyValue(x => this.TsgOutPutCurveInDBSPL, program.TsgOutPutCurveInDBSPL);
                SetPropertyValue(x => this.TsgOutputCurveInHL, program.TsgOutputCurveInHL);
            }
        }

        public void ReadProgramIntoDummyUIProgram(IProgram readProgram)
        {
            // Anything that is not a Program is ignored, and every property keeps its current
            // value.
            if (readProgram != null && readProgram is Program)
            {
                this.EnvironmentId = readProgram.EnvironmentId;
                this.Responses = readProgram.Responses;
                // Clear empties the previous list object before it is replaced, so any other
                // holder of that old reference also sees it emptied.
                if (this.Features !=null)
                    this.Features.Clear();
                // The read program's feature items are added directly, whereas SetEnvironment
                // stores clones of the environment's features.
                this.Features = new List<IFeature>();
                var features =((Program)readProgram).Features;
                foreach (var f in features)
                    this.Features.Add(f);
                this.ProgramIndex = readProgram.ProgramIndex;
            }
           
        }

        public IProgram CreateDummyProgram()
        {
            // Only the listed properties are carried over; the display curves, the MPO curves, the
            // CR curves and dB SPL collections, and the bool flags other than IsAutorelated keep
            // the new Program's defaults.
            IProgram program = new Program
            {
                CompressionRatio = this.CompressionRatio,
                DisplayName = this.DisplayName,
                EnvironmentId = this.EnvironmentId,
                Gains = this.Gains,
                InitialGains = this.InitialGains,
                IsAutorelated = this.IsAutorelated,
                Linked = this.Linked,
                MSGCurve = this.MSGCurve,
                ProgramDisplayNameLength = this.ProgramDisplayNameLength,
                Responses = this.Responses,
                SatisfyCurrentGains = this.SatisfyCurrentGains,
                SatisfyCurrentResponses = this.SatisfyCurrentResponses,
                SatisfyInitialStartGains = this.SatisfyInitialStartGains,
                SatisfyStartGains = this.SatisfyStartGains,
                SatisfyStartResponses = this.SatisfyStartResponses,
                Side = this.Side
            };

            var features = new List<Feature>();
            this.Features?.ForEach(f => features.Add(f as Feature));
            return program;
        }

        public void SetEnvironment(DomainEnvironment domainEnvironment)
        {
            // A null environment leaves the name, id and features unchanged.
            if (domainEnvironment != null)
            {
                // A missing environment name gives a null DisplayName, overwriting any previous
                // name.
                this.DisplayName = domainEnvironment.EnvironmentName?.StringValue;
                this.EnvironmentId = domainEnvironment.EnvironmentID;
                InitializeFeatures(domainEnvironment.Features.ToList<IFeature>());
            }
        }

        private void InitializeFeatures(List<IFeature> features)
        {
            // An existing list object is reused, not replaced, so holders of the Features
            // reference see the rebuilt content.
            if (this.Features == null)
            {
                this.Features = new List<IFeature>();
            }

            // Clearing first keeps repeated SetEnvironment calls from piling up features.
            this.Features.Clear();
            var feature = features?.FirstOrDefault(f => f.FeatureID == "JALLERIX.EVFT.Enabled") as Feature;
            // True only when the "JALLERIX.EVFT.Enabled" feature exists, its value is a bool, and that
            // bool is false. A missing feature or a non-bool value gives false.
            var evftEnabled = feature != null && feature.FeatureValue is bool && !(bool)feature.FeatureValue;
            foreach (var f in features)
            {
                // The stored item is the result of Clone rather than the environment's own object,
                // so value changes made in InitializeEVFTPNR are written to that result. If Clone
                // does not yield an IFeature, a null is added.
                this.Features.Add(InitializeFeature(f.Clone() as IFeature, evftEnabled));
            }
        }

        private IFeature InitializeFeature(IFeature feature, bool evftEnabled)
        {
            if (feature != null)
            {
                // Only the String and RowCollectionString data types are altered; every other
                // feature is returned exactly as passed in.
                switch (feature.DataType)
                {
                    case FeatureDataType.String:
                    case FeatureDataType.RowCollectionString:
                        // A feature that is not a Feature becomes null after the cast, and
                        // InitializeEVFTPNR then does nothing.
                        InitializeEVFTPNR(feature as Feature, evftEnabled);
                        break;
                }
            }

            return feature;
        }

        private void InitializeDummyResponses(short diff)
        {
            this.Responses?.ToList()?.ForEach(curve =>
            {
                curve.CurvePoints?.ToList()?.ForEach(point =>
                {
                    point.Intensity = diff;
                });
            });
        }
        
        private void InitializeEVFTPNR(Feature feature, bool evftEnabled)
        {
            // A null or empty FeatureValues collection leaves FeatureValue as it was.
            if (feature != null && feature.FeatureValues != null && feature.FeatureValues.Count > 0)
            {
                // The result array has one slot per entry, filled in the same order as
                // FeatureValues.
                var values = new int[feature.FeatureValues.Count];
                var index = 0;
                foreach (var value in feature.FeatureValues)
                {
                    // For example, with default values 3 and 5 the feature ends with [3, 5] when
                    // evftEnabled is false and [0, 0] when it is true.
                    if (evftEnabled)
                    {
                        values[index] = 0;
                    }
                    else
                    {
                        values[index] = (int)value.DefaultValue;
                    }
                    index++;
                }

                feature.FeatureValue = values;
            }
        }
        
        /// <summary>
        /// Takes a lambda such as x =&gt; this.Gains, reads the property it names through
        /// reflection, and assigns the value to that property on this instance. The lambda's
        /// parameter is not used; the member access on this is what selects the property.
        /// </summary>
        private void SetPropertyValue<TValue>(Expression<Func<DummyUIProgram, TValue>> propertyLambda, TValue value)
        {
            // A lambda body that is not a plain member access leaves propertyExpression null, and
            // nothing is set.
            var propertyExpression = propertyLambda.Body as MemberExpression;

            if (propertyExpression != null)
            {
                var info = propertyExpression.Member as PropertyInfo;

                // A member that is a field rather than a property gives a null info and is
                // skipped; a null value is skipped so that the current value is kept.
                if (info != null && value != null)
                {
                    info.SetValue(this, value);
                }
            }
        }
        
        public bool IsGainClampingEnabled(bool clampingCurveVisibility = false)
        {
            return false;
        }
        
        #endregion
    }
}
