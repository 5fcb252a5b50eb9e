/*
 * Holds counseling audiogram models, grouped by audiogram type into collections keyed by
 * measurement kind. The constructor hands the new instance to a repository's
 * SetCounselingAudiograms, then adds the right-ear and left-ear patient collections built from the
 * given audiograms. The Is…Available checks report whether either ear has a model with a valid
 * SysCurve for one measurement kind. GetCounselingAudiogramType does the reverse lookup, from a
 * model instance back to the group that holds it.
 */
using System;
using System.Collections.Generic;
using CyveZo.Fuse.UI.CounselingAudiogram.DataAccess;
using CyveZo.Fuse.UI.CounselingAudiogram.DataAccess.CounselingAudiogramPointsTABs;
using CyveZo.Fuse.UI.CounselingAudiogram.Properties;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.DomainSupport.Base;
using CyveZo.Fuse.DomainSupport.DomainClasses.Audiogram.HFA;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Support.Domain;
using CyveZo.Fuse.Support.Domain.Sync;
using CyveZo.Fuse.Support.EventBroker;
using CyveZo.Fuse.Support.EventBroker.EventHandling;
using CyveZo.Fuse.Support.EventBroker.EventHandling.DataSelection;
using CyveZo.Fuse.Support.EventBroker.EventHandling.Domain;
using CyveZo.Fuse.Support.Logging;
using System.Windows;
using CyveZo.Fuse.UI.Support.Domain;
using CyveZo.Fuse.Library.StringService;

namespace CyveZo.Fuse.UI.CounselingAudiogram.Models
{
    /// <summary>
    /// Each value maps a CounselingAudiogramPatientType to its model, and every patient model
    /// shares _StringManager.
    /// </summary>
    public class CounselingAudiogramsStorage : Dictionary<CounselingAudiogramType, CounselingAudiogramsCollection>
    {
        private IStringServiceManager _StringManager;   
        /// <summary>
        /// These two strings are passed as the first argument of the AC and in-situ AC models,
        /// while the BC, UCL and in-situ UCL models get string.Empty instead.
        /// </summary>
        private string _ACCurve = "5847";
        private string _InSituCurve = "5846";

        public CounselingAudiogramsStorage(IStringServiceManager stringManager, Audiogram leftAudiogram, Audiogram rightAudiogram)
        {
            if (stringManager == null)
            {
                throw new ArgumentNullException("String manager is null");
            }

            _StringManager = stringManager;

            // The using block disposes the repository once it has filled this dictionary, before
            // the patient entries are added.
            using (var repo = new CounselingAudiogramsRepository())
            {
                repo.SetCounselingAudiograms(this);   
            }

            // Dictionary.Add throws ArgumentException on a duplicate key, so the repository step
            // must not have added PatientRight or PatientLeft. Right is added before left.
            Add(CounselingAudiogramType.PatientRight, CreateCounselingAudiogramsCollectionForPatient(rightAudiogram));
            Add(CounselingAudiogramType.PatientLeft, CreateCounselingAudiogramsCollectionForPatient(leftAudiogram));
        }

        public bool IsACAvailable()
        {
            // True if either ear qualifies; for example, a missing left audiogram gives an empty
            // left collection, so only the right ear decides.
            return HasValidSysCurve(CounselingAudiogramType.PatientRight, CounselingAudiogramPatientType.AC) ||
                   HasValidSysCurve(CounselingAudiogramType.PatientLeft, CounselingAudiogramPatientType.AC);
        }

        private bool HasValidSysCurve(CounselingAudiogramType ear, CounselingAudiogramPatientType patientType)
        {
            // ContainsKey is checked first so that an empty collection, built for a null
            // audiogram, returns false instead of throwing KeyNotFoundException.
            return this[ear].ContainsKey(patientType) && this[ear][patientType].HasValidSysCurve();
        }

        public bool IsInSituACAvailable()
        {
            return HasValidSysCurve(CounselingAudiogramType.PatientRight, CounselingAudiogramPatientType.InSituAC) ||
                   HasValidSysCurve(CounselingAudiogramType.PatientLeft, CounselingAudiogramPatientType.InSituAC);
        }

        public bool IsBCAvailable()
        {
            return HasValidSysCurve(CounselingAudiogramType.PatientRight, CounselingAudiogramPatientType.BC) ||
                   HasValidSysCurve(CounselingAudiogramType.PatientLeft, CounselingAudiogramPatientType.BC);
        }

        public bool IsUCLAvailable()
        {
            return HasValidSysCurve(CounselingAudiogramType.PatientRight, CounselingAudiogramPatientType.UCL) ||
                   HasValidSysCurve(CounselingAudiogramType.PatientLeft, CounselingAudiogramPatientType.UCL);
        }
        public bool IsInsituUCLAvailable()
        {
            return HasValidSysCurve(CounselingAudiogramType.PatientRight, CounselingAudiogramPatientType.InSituUCL) ||
                   HasValidSysCurve(CounselingAudiogramType.PatientLeft, CounselingAudiogramPatientType.InSituUCL);
        }


        /// <summary>
        /// Groups are searched by ContainsValue in a fixed order (Typical, Age, PatientLeft,
        /// PatientRight, Normal), and the first group holding the model wins. Each lookup is a
        /// linear scan of that group.
        /// </summary>
        public CounselingAudiogramType GetCounselingAudiogramType(CounselingAudiogramModel counselingAudiogram)
        {

            // The indexer throws KeyNotFoundException if a group key is absent; only the
            // repository step can add Typical, Age and Normal.
            if (this[CounselingAudiogramType.Typical].ContainsValue(counselingAudiogram))
            {
                return CounselingAudiogramType.Typical;
            }

            if (this[CounselingAudiogramType.Age].ContainsValue(counselingAudiogram))
            {
                return CounselingAudiogramType.Age;
            }

            if (this[CounselingAudiogramType.PatientLeft].ContainsValue(counselingAudiogram))
            {
                return CounselingAudiogramType.PatientLeft;
            }

            if (this[CounselingAudiogramType.PatientRight].ContainsValue(counselingAudiogram))
            {
                return CounselingAudiogramType.PatientRight;
            }

            if (this[CounselingAudiogramType.Normal].ContainsValue(counselingAudiogram))
            {
                return CounselingAudiogramType.Normal;
            }


            // Reached when no searched group holds the model.
            return CounselingAudiogramType.Undefined;
        }

        /// <summary>
        /// Builds all five patient entries, or none when the audiogram is null.
        /// </summary>
        private CounselingAudiogramsCollection CreateCounselingAudiogramsCollectionForPatient(Audiogram audiogram)
        {
            var result = new CounselingAudiogramsCollection();

            if (audiogram == null)
            {
                return result;
            }

            result.Add(CounselingAudiogramPatientType.AC,
                       new CounselingAudiogramModel(_ACCurve, audiogram.GetConventionalACCurve(), _StringManager));

            result.Add(CounselingAudiogramPatientType.InSituAC,
                       new CounselingAudiogramModel(_InSituCurve, audiogram.GetInSituACCurve(), _StringManager));

            result.Add(CounselingAudiogramPatientType.BC,
                       new CounselingAudiogramModel(string.Empty, audiogram.BoneConduction, _StringManager));

            result.Add(CounselingAudiogramPatientType.UCL,
                       new CounselingAudiogramModel(string.Empty, audiogram.LoudnessDiscomfort, _StringManager));

            // Unlike the other kinds, in-situ UCL is not read directly but rebuilt through
            // GetInsituUCLAsConventionalUCL.
            result.Add(CounselingAudiogramPatientType.InSituUCL, new CounselingAudiogramModel(string.Empty, GetInsituUCLAsConventionalUCL(audiogram), _StringManager));

            return result;
        }

        private SysCurve GetInsituUCLAsConventionalUCL(Audiogram audiogram)
        {
            // Copies the pairs of the in-situ LDL curve into a new SysCurve tagged CurveTypes.LDL,
            // so the result carries the same curve type as a conventional loudness-discomfort
            // curve.
            return new SysCurve(audiogram.GetInSituLDLCurve().Pairs, CurveTypes.LDL);
        }
    }
}
