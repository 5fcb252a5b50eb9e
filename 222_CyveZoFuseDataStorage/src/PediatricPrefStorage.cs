/*
 * Stores pediatric preferences: a default and a current nHL-to-eHL curve in serializable form, and
 * a list of AgeGroupStorage entries keyed by AgeGroupID. The curve setters and getters convert
 * through CurveStorageHelper. Any exception raised during conversion is passed to
 * ExceptionHandler.HandleException instead of reaching the caller. AddAgeGroup replaces an entry
 * with the same AgeGroupID and appends the new one, so GetAgeGroupStorage finds at most one match
 * per mode when only AddAgeGroup fills the list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using CyveZo.Fuse.Support;

using Rs = CyveZo.Fuse.Common;

namespace CyveZo.Fuse.DataStorage
{
    [DataContract(Name = "PediatricPreferences", Namespace = "http://schemas.datacontract.org/2004/07/CyveZo.Fuse.Domain")]
    public class PediatricPrefStorage
    {
        [DataMember]
        public SysCurveStorage DefaultnHLtoEHL = new SysCurveStorage();
        [DataMember]
        public SysCurveStorage CurrentnHLtoEHL = new SysCurveStorage();
        [DataMember]
        public List<AgeGroupStorage> AgeGroups = new List<AgeGroupStorage>();

        public PediatricPrefStorage()
        {
        }

        public void SetDefaultnHLToeHL(Rs.SysCurve nhltoEHL)
        {
            // A null curve leaves the stored default curve unchanged rather than clearing it.
            if (nhltoEHL == null) return;

            CurveStorageHelper csh = null;
            try
            {
                csh = new CurveStorageHelper();
                if (csh != null)
                {
                    // The field is assigned only after conversion returns, so on an exception it
                    // keeps its previous value.
                    this.DefaultnHLtoEHL = csh.GetSysCurveStorage(nhltoEHL);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                csh = null;
            }
        }

        public void SetCurrentnHLToeHL(Rs.SysCurve nhltoEHL)
        {
            if (nhltoEHL == null) return;

            CurveStorageHelper csh = null;
            try
            {
                csh = new CurveStorageHelper();
                if (csh != null)
                {
                    // Same rules as SetDefaultnHLToeHL: null input and failed conversion both
                    // leave CurrentnHLtoEHL as it was.
                    this.CurrentnHLtoEHL = csh.GetSysCurveStorage(nhltoEHL);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                csh = null;
            }
        }

        public AgeGroupStorage GetAgeGroupStorage(Rs.ClientFittingMode fittingMode)
        {
            // Returns null for a missing or empty list as well as when no entry matches.
            if (this.AgeGroups == null || this.AgeGroups.Count == 0)
                return null;

            AgeGroupStorage s = null;

            foreach(AgeGroupStorage ags in this.AgeGroups)
            {
                // Compares against the mode cast to short, the same way AgeGroupStorage.Initialize
                // derives AgeGroupID; the first match wins.
                if (ags.AgeGroupID == (short)fittingMode)
                {
                    s = ags;
                    break;
                }
            }

            return s;
        }

        public Rs.SysCurve GetCurrentnHLToeHL()
        {
            if (this.CurrentnHLtoEHL == null)
                return null;

            CurveStorageHelper csh = null;
            Rs.SysCurve c = null;
            try
            {
                csh = new CurveStorageHelper();
                if (csh != null)
                {
                    c = csh.GetSysCurve(this.CurrentnHLtoEHL);
                }
            }
            catch (Exception ex)
            {
                // On failure the caller gets null, the same result as a missing stored curve.
                c = null;
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                csh = null;
            }
            return c;
        }

        public Rs.SysCurve GetDefaultnHLtoEHL()
        {
            if (this.DefaultnHLtoEHL == null)
               return null;

            CurveStorageHelper csh = null;
            Rs.SysCurve c = null;
            try
            {
                csh = new CurveStorageHelper();
                if (csh != null)
                {
                    // Mirrors GetCurrentnHLToeHL for the default curve; a stored curve with null
                    // Points yields an empty SysCurve, not null.
                    c = csh.GetSysCurve(this.DefaultnHLtoEHL);
                }
            }
            catch (Exception ex)
            {
                c = null;
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                csh = null;
            }
            return c;
        }

        public void AddAgeGroup(AgeGroupStorage ageGroup)
        {
            if (ageGroup == null)
                return;

            // If AgeGroups is null, for instance after deserializing data without it, the group is
            // dropped without error.
            if (this.AgeGroups != null)
            {
                AgeGroupStorage exist = this.AgeGroups.Find(delegate(AgeGroupStorage ag)
                                        {
                                            return ag.AgeGroupID == ageGroup.AgeGroupID;
                                        });

                if (exist != null)
                {
                    this.AgeGroups.Remove(exist);
                }

                this.AgeGroups.Add(ageGroup);
            }
        }

    }
}
