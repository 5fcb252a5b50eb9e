/*
 * Writes an audiogram into version-one InfoSpace storage, located either by instrument or by
 * serial number. When no storage exists, the call is passed to Next, or dropped when Next is
 * absent. When storage exists, its audiogram record is created if missing and then overwritten
 * field by field. Six curves are stored: conventional and in-situ air conduction, bone conduction,
 * LDL, in-situ LDL and MCL. Each point keeps its frequency, intensity, masking and no-response
 * data, so the reader can rebuild it exactly.
 */
using System;
using System.Collections.Generic;

using CyveZo.Fuse.Common;
using CyveZo.Fuse.DataStorage;
using CyveZo.Fuse.DomainSupport;

namespace CyveZo.Fuse.DeviceAccessLayer.InfoSpaceService
{
    public class VersionOneAudiogramWriter : AudiogramWriterBase
    {
        private const short VersionOne = 1;

        internal override void Write(IRatatoskProduct instrument, Audiogram audiogram)
        {
            // A null instrument or audiogram writes nothing, and Next is not called either.
            if (instrument == null || audiogram == null)
                return;

            try
            {
                //check for version 1 audiogram properties
                InfoSpaceStorage infospace = InfoSpace.GetStorage(instrument);

                if (infospace == null)
                {
                    if (Next != null)
                        Next.Write(instrument, audiogram);
                    return;
                }

                // An existing record is reused, so every field below replaces the earlier value in
                // place.
                if (infospace.Audiogram == null)
                    infospace.Audiogram = new AudiogramStorage();
                var storageAudiogram = infospace.Audiogram;

                storageAudiogram.Side = audiogram.EarSide;
                storageAudiogram.CreationDate = audiogram.CreationDate;
                storageAudiogram.UsingInSituCurves = audiogram.UsingInSituCurves;

                SysCurve AC = audiogram.GetConventionalACCurve();
                // A null curve stores null, which clears any curve saved for that slot earlier.
                storageAudiogram.AirConduction = GetSysCurveStorage(AC);

                SysCurve InSituAC = audiogram.GetInSituACCurve();
                storageAudiogram.InSituAirConduction = GetSysCurveStorage(InSituAC);

                SysCurve BC = audiogram.BoneConduction;
                storageAudiogram.BoneConduction = GetSysCurveStorage(BC);

                SysCurve LDL = audiogram.GetConventionalLDLCurve();
                storageAudiogram.LDL = GetSysCurveStorage(LDL);

                SysCurve InSituLDL = audiogram.GetInSituLDLCurve();
                storageAudiogram.InSituLDL = GetSysCurveStorage(InSituLDL);

                SysCurve MCL = audiogram.MostComfortable;
                storageAudiogram.MCL = GetSysCurveStorage(MCL);
            }
            catch (Exception ex)
            {
                Support.ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// In this overload, the side argument is only forwarded to Next. The stored side comes
        /// from audiogram.EarSide.
        /// </summary>
        internal override void Write(string serialnumber, EarSide side, Audiogram audiogram)
        {
            try
            {
                //check for version 1 audiogram properties
                InfoSpaceStorage infospace = InfoSpace.GetStorage(serialnumber);

                if (infospace == null)
                {
                    if (Next != null)
                        Next.Write(serialnumber, side, audiogram);
                    return;
                }

                if (infospace.Audiogram == null)
                    infospace.Audiogram = new AudiogramStorage();
                var storageAudiogram = infospace.Audiogram;

                storageAudiogram.Side = audiogram.EarSide;
                storageAudiogram.CreationDate = audiogram.CreationDate;
                storageAudiogram.UsingInSituCurves = audiogram.UsingInSituCurves;

                SysCurve AC = audiogram.GetConventionalACCurve();
                storageAudiogram.AirConduction = GetSysCurveStorage(AC);

                SysCurve InSituAC = audiogram.GetInSituACCurve();
                storageAudiogram.InSituAirConduction = GetSysCurveStorage(InSituAC);

                SysCurve BC = audiogram.BoneConduction;
                storageAudiogram.BoneConduction = GetSysCurveStorage(BC);

                SysCurve LDL = audiogram.GetConventionalLDLCurve();
                storageAudiogram.LDL = GetSysCurveStorage(LDL);

                SysCurve MCL = audiogram.MostComfortable;
                storageAudiogram.MCL = GetSysCurveStorage(MCL);

                // These are the same six curves as in the instrument overload, in a different
                // order. Each goes to its own field, so the order has no effect.
                SysCurve InSituLDL = audiogram.GetInSituLDLCurve();
                storageAudiogram.InSituLDL = GetSysCurveStorage(InSituLDL);
            }
            catch (Exception ex)
            {
                Support.ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Points are copied in the order of Pairs.Values, and null points are skipped. A null
        /// curve gives null, but an empty curve gives an empty point list.
        /// </summary>
        private SysCurveStorage GetSysCurveStorage(SysCurve curve)
        {
            if (curve == null)
                return null;

            SysCurveStorage storageCurve = new SysCurveStorage();
            storageCurve.Points = new List<SysCurvePointStorage>();

            foreach (SysCurvePoint point in curve.Pairs.Values)
            {
                SysCurvePointStorage storagePoint = GetSysCurvePointStorage(point);
                if (storagePoint != null)
                    storageCurve.Points.Add(storagePoint);
            }

            return storageCurve;
        }

        private SysCurvePointStorage GetSysCurvePointStorage(SysCurvePoint point)
        {
            if (point == null)
                return null;

            // IsNoResponse is stored as NoResponse. The reader maps it back.
            SysCurvePointStorage storagePoint = new SysCurvePointStorage()
            {
                Frequency = point.Frequency,
                Intensity = point.Intensity,
                MaskingIntensity = point.MaskingIntensity,
                IsMasked = point.IsMasked,
                NoResponse = point.IsNoResponse,
            };

            return storagePoint;
        }
    }
}
