/*
 * Reads an audiogram from version-one InfoSpace storage, located either by instrument or by serial
 * number. If there is no storage, or its DataVersion is below 1, the read goes to Next, which
 * gives null when Next is absent. Otherwise each stored curve is rebuilt into a SysCurve, given
 * its curve type and placed on a new Audiogram. The audiogram's side is then forced to the
 * instrument's side or to the side the caller passed. Exceptions go to the handler. A failure
 * while building the audiogram returns null.
 */
using System;

using CyveZo.Fuse.Common;
using CyveZo.Fuse.DataStorage;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.DeviceAccessLayer.InfoSpaceService
{
    public class VersionOneAudiogramReader : AudiogramReaderBase
    {
        /// <summary>
        /// The lowest DataVersion this reader accepts. Storage marked with version 0 is handed to
        /// Next instead.
        /// </summary>
        private const short VersionOne = 1;

        internal override Audiogram Read(IRatatoskProduct instrument)
        {
            if (instrument == null)
                return null;

            Audiogram audiogram = null;

            try
            {
                //check for version 1 audiogram properties
                InfoSpaceStorage infospace = InfoSpace.GetStorage(instrument);

                if (infospace == null)
                    return (Next == null) ? null : Next.Read(instrument);

                if (infospace.DataVersion < VersionOne)
                    return (Next == null) ? null : Next.Read(instrument);

                //read audiogram
                if (infospace.Audiogram != null)
                    audiogram = GetAudiogram(infospace.Audiogram);
                //check audiogram side
                if (audiogram != null && instrument != null && audiogram.EarSide != instrument.InstrumentSide)
                    audiogram.EarSide = instrument.InstrumentSide;
            }
            catch (Exception ex)
            { ExceptionHandler.HandleException(ex); }

            return audiogram;
        }



        internal override Audiogram Read(string serialNumber, EarSide side)
        {
            Audiogram audiogram = null;

            try
            {
                //check for version 1 audiogram properties
                InfoSpaceStorage infospace = InfoSpace.GetStorage(serialNumber);

                if (infospace == null)
                    return (Next == null) ? null : Next.Read(serialNumber, side);

                if (infospace.DataVersion < VersionOne)
                    return (Next == null) ? null : Next.Read(serialNumber, side);

                //read audiogram
                if (infospace.Audiogram != null)
                    audiogram = GetAudiogram(infospace.Audiogram);
                //check audiogram side
                if (audiogram != null && audiogram.EarSide != side)
                    audiogram.EarSide = side;
            }
            catch (Exception ex)
            { ExceptionHandler.HandleException(ex); }

            return audiogram;
        }

        /// <summary>
        /// Rebuilds up to six curves: conventional and in-situ air conduction, bone conduction,
        /// MCL, and conventional and in-situ LDL. A curve missing from storage is left unset on the
        /// audiogram. Creation date and the in-situ flag are copied as stored.
        /// </summary>
        private Audiogram GetAudiogram(AudiogramStorage storageAudiogram)
        {
            if (storageAudiogram == null)
                return null;

            // The stored side is used here, but both Read methods override it afterwards.
            Audiogram audiogram = new Audiogram(storageAudiogram.Side);

            audiogram.CreationDate = storageAudiogram.CreationDate;
            audiogram.UsingInSituCurves = storageAudiogram.UsingInSituCurves;

            if (storageAudiogram.AirConduction != null)
            {
                SysCurve AC = GetSysCurve(storageAudiogram.AirConduction);
                if (AC != null)
                {
                    AC.Type = CurveTypes.AirConduction;
                    audiogram.SetConventionalACCurve(AC);
                }
            }

            if (storageAudiogram.BoneConduction != null)
            {
                SysCurve BC = GetSysCurve(storageAudiogram.BoneConduction);
                if (BC != null)
                {
                    BC.Type = CurveTypes.BoneConduction;
                    audiogram.BoneConduction = BC;
                }
            }

            if (storageAudiogram.InSituAirConduction != null)
            {
                SysCurve InSituAC = GetSysCurve(storageAudiogram.InSituAirConduction);
                if (InSituAC != null)
                {
                    InSituAC.Type = CurveTypes.InSituAirConduction;
                    audiogram.SetInSituACCurve(InSituAC);
                }
            }

            if (storageAudiogram.MCL != null)
            {
                SysCurve MCL = GetSysCurve(storageAudiogram.MCL);
                if (MCL != null)
                {
                    MCL.Type = CurveTypes.MCL;
                    audiogram.MostComfortable = MCL;
                }
            }

            if (storageAudiogram.LDL != null)
            {
                SysCurve LDL = GetSysCurve(storageAudiogram.LDL);
                if (LDL != null)
                {
                    LDL.Type = CurveTypes.LDL;
                    audiogram.SetConventionalLDLCurve(LDL);
                }
            }

            if (storageAudiogram.InSituLDL != null)
            {
                SysCurve InSituLDL = GetSysCurve(storageAudiogram.InSituLDL);
                if (InSituLDL != null)
                {
                    // In-situ LDL is typed as InSituUCL.
                    InSituLDL.Type = CurveTypes.InSituUCL;
                    audiogram.SetInSituLDLCurve(InSituLDL);
                }
            }

            return audiogram;
        }

        /// <summary>
        /// Points are keyed by frequency, and null points are skipped. A stored curve with no
        /// points comes back as an empty curve, not null.
        /// </summary>
        private SysCurve GetSysCurve(SysCurveStorage storageCurve)
        {
            if (storageCurve == null)
                return null;

            SysCurve curve = new SysCurve();
            if (storageCurve.Points != null)
            {
                foreach (SysCurvePointStorage storagePoint in storageCurve.Points)
                {
                    SysCurvePoint point = GetSysCurvePoint(storagePoint);
                    if (point != null)
                        curve.Pairs.Add(point.Frequency, point);
                }
            }

            return curve;
        }

        /// <summary>
        /// Stored NoResponse maps to IsNoResponse. The writer maps it the opposite way.
        /// </summary>
        private SysCurvePoint GetSysCurvePoint(SysCurvePointStorage storagePoint)
        {
            if (storagePoint == null)
                return null;

            SysCurvePoint point = new SysCurvePoint(storagePoint.Frequency)
            {
                Intensity = storagePoint.Intensity,
                MaskingIntensity = storagePoint.MaskingIntensity,
                IsMasked = storagePoint.IsMasked,
                IsNoResponse = storagePoint.NoResponse
            };

            return point;
        }
    }
}
