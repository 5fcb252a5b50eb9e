/*
 * Exposes fitting data as string sections for product, questions and others, each with its own
 * version, plus left and right product IDs and serial numbers. GetLegacyAudiogramForSide returns
 * one side's audiogram as an XElement.
 */
using System;
using System.Xml.Linq;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Domain.Interfaces
{
    public interface IFittingDataFactory
    {
        Version DataFileVersion { get; }
        Version ProductDataVersion { get; }
        Version QuestionDataVersion { get; }
        Version OthersDataVersion { get; }
        String LeftProductID { get; }
        String RightProductID { get; }
        String LeftProduct { get; }
        String RightProduct { get; }
        String Questions { get; }
        String Others { get; }
        String LeftProductSerialNumber { get; }
        String RightProductSerialNumber { get; }

        void Refresh();

        XElement GetLegacyAudiogramForSide(EarSide side);
    }

}
