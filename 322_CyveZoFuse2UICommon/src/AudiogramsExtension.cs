/*
 * Helpers that store a session's left and right audiograms in an ear-keyed collection, turn an
 * audiogram's creation date into a DateTime, and build a short, newest-first history of one ear's
 * audiograms from the host audiograms the session handler supplies.
 */
using System;
using System.Collections.Generic;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using System.Linq;

namespace CyveZo.Fuse2.UICommon
{
    public static class AudiogramsExtension
    {
        private static readonly int Minimum_Audiogram_Points = 2;

        public static void AddSessionAudiograms(this Audiograms audiograms, IAudiogram leftAudiogram, IAudiogram rightAudiogram)
        {
            // An argument that is not an Audiogram is stored as null for that ear, because the
            // as-cast yields null instead of throwing.
            audiograms[EarSide.Left] = leftAudiogram as Audiogram;
            audiograms[EarSide.Right] = rightAudiogram as Audiogram;
        }

        public static DateTime GetLocalCreationDateTime(this IAudiogram audiogram)
        {
            var creationDate = audiogram?.CreationDate;

            if (creationDate == null)
            {
                // A missing audiogram yields DateTime.MinValue instead of null.
                return DateTime.MinValue;
            }

            // A UTC date is returned as its UTC value without local conversion; any other date
            // is converted to the machine's local time.
            return (creationDate.Value.Kind == DateTimeKind.Utc) ?
                creationDate.Value : creationDate.Value.ToLocalTime();
        }

        public static List<IAudiogram> GetAudiogramHistory(this EarSide side, IFittingAPISessionPropertiesHandler sessionHandler)
        {
            var audiogramHistory = new List<IAudiogram>();

            // With no handler or no ear, the result is an empty list rather than null.
            if (sessionHandler == null || (side == EarSide.None))
            {
                return audiogramHistory;
            }

            // Only host entries holding this ear count, and each one contributes its audiogram for
            // that side.
            List<Audiogram> hostAudiograms = sessionHandler
                .GetHostAudiograms()
                .Where(x => x.ContainsKey(side))
                .Select(x => x[side])?
                .ToList() ?? new List<Audiogram>();

            if (hostAudiograms != null)
            {
                // Audiograms below the point minimum are dropped and only the first of each
                // creation date is kept; the four newest remain, so six valid dates yield the
                // latest four.
                audiogramHistory = audiogramHistory
                    .Union(hostAudiograms)
                    .Where(x => AudiogramHelpers.HasMinimumPoints(x, Minimum_Audiogram_Points))
                    .DistinctBy(x => x.CreationDate)
                    .OrderByDescending(x => x.CreationDate)
                    .Take(4)
                    .ToList();
            }

            return audiogramHistory;
        }
    }
}
