/*
 * Holds the fitting data for one hearing-instrument program and round-trips it through .NET
 * ISerializable. GetObjectData writes named values, and the protected constructor reads them back.
 * The constructor reads the program type and number first, then a stored version that decides
 * whether the remaining fields are read. GetObjectData stamps the version from
 * FittingSoftwareInfoSpaceProperties.LatestVersion, so the parent list and its program entries
 * share one version number. The typed GetValue and AddValue calls come from SerializationInfoExt.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace CyveZo.Fuse.DeviceAccessLayer.InfoSpaceService
{
    /// <summary>
    /// Contains audiometric information about the hearing instrument
    /// </summary>
    [Serializable]
    public class FittingSoftwareInfoSpaceProgramProperties : ISerializable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FittingSoftwareInfoSpaceProgramProperties"/> class.
        /// </summary>
        public FittingSoftwareInfoSpaceProgramProperties()
        {
        }

        /// <summary>
        /// protomol ctor for deserialization.
        /// </summary>
        /// <param name="info">info</param>
        /// <param name="context">context</param>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        protected FittingSoftwareInfoSpaceProgramProperties(SerializationInfo info, StreamingContext context)
        {
            // If anything throws while reading "PrgTyp", ProgramType falls back to NormalProgram
            // instead of failing the whole deserialization.
            try
            {
                // The stored short is read through SerializationInfo.GetValue(id, typeof(short))
                // and then cast to the enum.
                ProgramType = (FittingSoftwareInfoSpaceProgramType)info.GetValue<short>("PrgTyp");
            }
            catch (Exception)
            {
                // if PrgTyp is not 1 or 2 (set by Trident) then SerializationInfoExt will throw an exception!
                ProgramType = FittingSoftwareInfoSpaceProgramType.NormalProgram;
            }

            // These two keys have no fallback, so a missing key makes SerializationInfo throw a
            // SerializationException out of the constructor.
            this.ProgramNumber = info.GetValue<short>("PrgNo");
            this.Version = info.GetValue<short>("Version");
            // A version other than 1 or 2 (for example 0 or 3) matches no case, so the remaining
            // properties keep their defaults: false, 0, and null for ProgramMisc.
            switch (Version)
            {
                case 1:
                    this.DeserializeVersion1(info);
                    break;
                // Version 2 uses the same set of program keys as version 1, so both cases call
                // DeserializeVersion1.
                case 2:
                    this.DeserializeVersion1(info);
                    break;
            }
        }

        /// <summary>
        /// Set only by the deserializing constructor; a new instance keeps 0, and GetObjectData
        /// ignores this field and writes LatestVersion instead.
        /// </summary>
        private short Version;

        public FittingSoftwareInfoSpaceProgramType ProgramType { get; set; }

        public short ProgramNumber { get; set; }

        public bool IsAutorelated { get; set; }

        public bool SatisfyEnabled { get; set; }

        public byte FeedbackCalibrationValue { get; set; }

        public short SatisfyRationale { get; set; }

        public short SatisfyFinalTargetType { get; set; }

        public short ProgramLocation { get; set; }

        public int SatisfyUsage { get; set; }

        public long EnvironmentId { get; set; }

        public long FittingRule { get; set; }

        public byte CorrectionIdentities { get; set; }

        public byte Targets { get; set; }

        public byte CustomEnvironmentOffsets { get; set; }

        public byte CustomTargets { get; set; }

        public string ProgramMisc { get; set; }

        /// <summary>
        /// Neither GetObjectData nor the deserializing constructor touches CompressionMode, so its
        /// value does not survive a serialization round trip.
        /// </summary>
        public byte CompressionMode { get; set; }

        /// <summary>
        /// Deserializes the version1.
        /// </summary>
        /// <param name="info">info</param>
        protected void DeserializeVersion1(SerializationInfo info)
        {
            // Each key name here must match the one written in GetObjectData, with the same type,
            // or SerializationInfo throws while deserializing.
            this.IsAutorelated = info.GetValue<bool>("IsAutorel");
            this.SatisfyEnabled = info.GetValue<bool>("StsfyEnbld");
            this.FeedbackCalibrationValue = info.GetValue<byte>("FdbckCalVal");
            this.SatisfyRationale = info.GetValue<short>("StsfyRat");
            this.SatisfyFinalTargetType = info.GetValue<short>("StsfyFnlTrgType");
            this.ProgramLocation = info.GetValue<short>("PrgLoc");
            this.SatisfyUsage = info.GetValue<int>("StsfyUse");
            this.EnvironmentId = info.GetValue<long>("EnvId");
            this.FittingRule = info.GetValue<long>("FitRule");
            this.CorrectionIdentities = info.GetValue<byte>("CorIds");
            this.Targets = info.GetValue<byte>("Targs");
            this.CustomEnvironmentOffsets = info.GetValue<byte>("CstmEnvOffsts");
            this.CustomTargets = info.GetValue<byte>("CstmTarg");
            this.ProgramMisc = info.GetValue<string>("PrgMsc");
        }

        /// <summary>
        /// implementation of ISerializable
        /// </summary>
        /// <param name="info">serializationinfo</param>
        /// <param name="context">streamingcontext</param>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // LatestVersion is 2, so an object written here is read back through the case 2 branch
            // of the constructor.
            info.AddValue<short>("Version", FittingSoftwareInfoSpaceProperties.LatestVersion);

            // The enum is written as a short to match the short that the constructor reads and
            // casts back.
            info.AddValue<short>("PrgTyp", (short)this.ProgramType);
            info.AddValue<short>("PrgNo", this.ProgramNumber);

            info.AddValue<bool>("IsAutorel", this.IsAutorelated);
            info.AddValue<bool>("StsfyEnbld", this.SatisfyEnabled);
            info.AddValue<byte>("FdbckCalVal", this.FeedbackCalibrationValue);
            info.AddValue<short>("StsfyRat", this.SatisfyRationale);
            info.AddValue<short>("StsfyFnlTrgType", this.SatisfyFinalTargetType);
            info.AddValue<short>("PrgLoc", this.ProgramLocation);
            info.AddValue<int>("StsfyUse", this.SatisfyUsage);
            info.AddValue<long>("EnvId", this.EnvironmentId);
            info.AddValue<long>("FitRule", this.FittingRule);
            info.AddValue<byte>("CorIds", this.CorrectionIdentities);
            info.AddValue<byte>("Targs", this.Targets);
            info.AddValue<byte>("CstmEnvOffsts", this.CustomEnvironmentOffsets);
            info.AddValue<byte>("CstmTarg", this.CustomTargets);
            info.AddValue<string>("PrgMsc", this.ProgramMisc);
        }

        /// <summary>
        /// The body is empty; FittingSoftwareInfoSpaceProperties.Initialize calls it on each new
        /// program entry, and derived classes can override it.
        /// </summary>
        public virtual void Initialize()
        {
        }
    }
}
