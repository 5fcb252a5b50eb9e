/*
 * Converts between DeviceIdentity objects and the stored byte blobs that hold them, and builds
 * identities from a live connection. A blob is a two-byte HEADER, a version byte, version-specific
 * fields and a two-byte FOOTER, and everything after the first two bytes goes through Format for
 * AES encryption or decryption. CreateFromBlob decrypts the blob, checks the header, picks the
 * reader for the version from _versionAdapters and then checks the footer. ToBlob always writes
 * with the adapter for SAVE_VERSION. The nested adapters share ValidateContentFlagsVersion, which
 * decides which content flags a blob must carry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using Nibelung.CPD.Exceptions;
using Nibelung.CPD.Helpers;
using Nibelung.Domain;
using CyveZo.Nibelung.Communication.Base.SMP;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.HCI.Manager.Event;
using CyveZo.Nibelung.SMP;

namespace Nibelung.CPD.Device
{
    internal class DeviceIdentityVersionAdapter
    {
        /// <summary>
        /// Count of leading bytes that Format leaves untransformed; WriteToBlob puts the two-byte
        /// HEADER there.
        /// </summary>
        private const int HeaderPlusVersionLength = 2;
        private const ushort HEADER = 0x4944;
        private const ushort FOOTER = 0x4449;
        /// <summary>
        /// Version written into every blob that ToBlob produces and into identities from
        /// CreateFromConnectedDeviceIdentity; it must map to an adapter whose WriteToBlob works,
        /// and only Version4Adapter has one.
        /// </summary>
        private const byte SAVE_VERSION = 4;
        /// <summary>
        /// CreateFromBlob refuses any version byte below this before it looks up an adapter, so a
        /// version 1 blob ends in an IdentityVersionException.
        /// </summary>
        private const byte OLDEST_SUPPORTED_VERSION = 2;

        /// <summary>
        /// Maps version numbers to their adapters; a version with no entry makes GetVersionAdapter
        /// return null, and both callers turn that into an IdentityVersionException.
        /// </summary>
        private readonly Dictionary<int, IVersionAdapter> _versionAdapters = new Dictionary<int, IVersionAdapter>
        {
            { 1, new Version1Adapter() },
            { 2, new Version2Adapter() },
            { 3, new Version3Adapter() },
            { 4, new Version4Adapter() },
        };

        /// <summary>
        /// A null argument throws ArgumentNullException directly; every other failure inside the
        /// try surfaces as either IdentityVersionException or InvalidDeviceIdentityException.
        /// </summary>
        public DeviceIdentity CreateFromBlob(byte[] blob)
        {
            if (blob == null)
            {
                throw new ArgumentNullException(nameof(blob));
            }

            try
            {
                // The buffer wraps the decrypted form of the blob, so every read below works on
                // plaintext.
                var bb = new ByteBuffer(Format(blob, false));
                if (bb.ReadUshort() != HEADER)
                {
                    throw new InvalidDeviceIdentityException("Unknown DeviceIdentity object");
                }

                var version = bb.ReadByte();
                // For example, version 1 is below OLDEST_SUPPORTED_VERSION (2) and throws here,
                // while version 5 passes this check but has no adapter and throws just below.
                if (version < OLDEST_SUPPORTED_VERSION)
                {
                    throw new IdentityVersionException("DeviceIdentity version {0} is no longer supported. Must be version {1} or higher",
                                                        version,
                                                        OLDEST_SUPPORTED_VERSION);
                }
                var versionAdapter = GetVersionAdapter(version);
                if (versionAdapter == null)
                {
                    throw new IdentityVersionException("Unsupported DeviceIdentity version {0}", version);
                }

                // The adapter must leave the read position exactly at the footer for the next
                // check to pass.
                var deviceIdentity = versionAdapter.ReadFromBlob(bb);

                // Checking the footer after the adapter has read its fields confirms that the
                // field layout lined up with the version byte.
                if (bb.ReadUshort() != FOOTER)
                {
                    throw new InvalidDeviceIdentityException("Unknown DeviceIdentity object");
                }

                return deviceIdentity;
            }
            catch (IdentityVersionException ex)
            {
                // Rethrows the version error itself with its original stack trace, so callers can
                // tell an unsupported version apart from corrupt data; the bare throw after it is
                // never reached.
                ExceptionDispatchInfo.Capture(ex).Throw();
                throw;
            }
            catch (Exception ex)
            {
                // Every other failure is wrapped as the inner exception of a new
                // InvalidDeviceIdentityException. This includes the header and footer
                // InvalidDeviceIdentityExceptions thrown above and Format's
                // InvalidOperationException.
                throw new InvalidDeviceIdentityException("Invalid DeviceIdentity object", ex);
            }
        }

        /// <summary>
        /// Builds a DeviceIdentity from the keys of a current connection and stamps it with
        /// SAVE_VERSION and the given fakeAddress; each optional key becomes null when its Has flag
        /// is false.
        /// </summary>
        public static DeviceIdentity CreateFromConnectedDeviceIdentity(ConnectedDeviceIdentity connectedDeviceIdentity, Address fakeAddress)
        {
            if (connectedDeviceIdentity == null)
            {
                throw new ArgumentNullException(nameof(connectedDeviceIdentity));
            }

            var deviceAddress = Address.FromAddress(connectedDeviceIdentity.Address);

            var ediv = connectedDeviceIdentity.Ediv;

            var irk = connectedDeviceIdentity.HasIrk
                                    ? connectedDeviceIdentity.Irk.ToArray()
                                    : null;

            var ltk = connectedDeviceIdentity.HasLtk
                                    ? connectedDeviceIdentity.Ltk.ToArray()
                                    : null;

            // Rand is kept only for legacy pairing, so for any other PairingMethod it is null even
            // when HasRand is true; Ediv is passed through either way.
            var rand = (connectedDeviceIdentity.HasRand && connectedDeviceIdentity.PairingMethod == PairingType.Legacy)
                                    ? connectedDeviceIdentity.Rand.ToArray()
                                    : null;

            var csrk = connectedDeviceIdentity.HasCsrk
                                    ? connectedDeviceIdentity.Csrk.ToArray()
                                    : null;

            return new DeviceIdentity(deviceAddress,
                                ediv,
                                irk,
                                ltk,
                                rand,
                                csrk,
                                fakeAddress,
                                SAVE_VERSION);
        }

        /// <summary>
        /// Always serializes with the SAVE_VERSION adapter, whatever version the identity carries,
        /// so an identity read from a version 2 or 3 blob is written back in the version 4 layout.
        /// </summary>
        public byte[] ToBlob(DeviceIdentity deviceIdentity)
        {
            if (deviceIdentity == null)
            {
                throw new ArgumentNullException(nameof(deviceIdentity));
            }

            var versionAdapter = GetVersionAdapter(SAVE_VERSION);
            if (versionAdapter == null)
            {
                throw new IdentityVersionException("Cannot find Version-Adapter for version {0}", (byte) SAVE_VERSION);
            }
            return versionAdapter.WriteToBlob(deviceIdentity);
        }

        public static int GetLatestVersionNumber() => SAVE_VERSION;

        /// <summary>
        /// Address and LTK are always required; Rand and EDIV are required only when
        /// needRandAndEdiv is true, which versions 2 and 3 pass and version 4 does not.
        /// </summary>
        private static void ValidateContentFlagsVersion(DiContentFlags flags, bool needRandAndEdiv)
        {
            if (!flags.HasFlag(DiContentFlags.HasAddress))
            {
                throw new InvalidDeviceIdentityException("DeviceIdentity is incomplete. Need address");
            }

            if (!flags.HasFlag(DiContentFlags.HasLtk))
            {
                throw new InvalidDeviceIdentityException("DeviceIdentity is incomplete. Need LTK");
            }

            if (needRandAndEdiv && !flags.HasFlag(DiContentFlags.HasRandAndEdiv))
            {
                throw new InvalidDeviceIdentityException("DeviceIdentity is incomplete. Need Rand and EDIV");
            }

            // The flags byte is rejected if any of its top three bits is set; for example 0x23 &
            // 0xE0 = 0x20 fails, while 0x1F passes this check.
            if (((byte)flags & 0xE0) != 0)
            {
                throw new InvalidDeviceIdentityException("DeviceIdentity is incomplete. Unknown flags");
            }
        }

        /// <summary>
        /// Returns null rather than throwing, so each caller can raise its own message.
        /// </summary>
        private IVersionAdapter GetVersionAdapter(int version)
        {
            if (!_versionAdapters.TryGetValue(version, out IVersionAdapter versionAdapter))
            {
                return null;
            }
            return versionAdapter;
        }

        /// <summary>
        /// Runs AES over everything after the first HeaderPlusVersionLength bytes, encrypting when
        /// encrypt is true and decrypting otherwise, with the nonce and counter taken from
        /// Repository. The leading bytes are passed through unchanged, and any exception is wrapped
        /// in an InvalidOperationException.
        /// </summary>
        [DebuggerHidden]
        private static byte[] Format(byte[] bytes, bool encrypt)
        {
            try
            {
                var versionField = bytes.Take(HeaderPlusVersionLength);
                var rest = bytes.Skip(HeaderPlusVersionLength).ToArray();
                var nonce = Repository.GetFirst().ToArray();
                var counter = Repository.GetSecond().ToArray();
                var crypted = encrypt ?
                    AesTools.EncryptBigBuffer(rest, nonce, counter).ToArray()
                    : AesTools.DecryptBigBuffer(rest, nonce, counter).ToArray();
                return versionField.Concat(crypted).ToArray();
            }
            catch (Exception exception)
            {
                throw new InvalidOperationException("Format error", exception);
            }
        }

        /// <summary>
        /// Contract for one blob version: ReadFromBlob starts just after the version byte and must
        /// stop right before the footer, and a writing adapter produces the whole blob including
        /// header and footer.
        /// </summary>
        private interface IVersionAdapter
        {
            byte[] WriteToBlob(DeviceIdentity deviceIdentity);

            DeviceIdentity ReadFromBlob(ByteBuffer bb);
        }

        /// <summary>
        /// Reads the earliest layout, which has no random prefix and no content flags: address,
        /// IRK, LTK, EDIV and Rand are always present, followed by an optional CSRK. This adapter
        /// cannot write.
        /// </summary>
        private class Version1Adapter : IVersionAdapter
        {
            private const byte Version = 1;
            public DeviceIdentity ReadFromBlob(ByteBuffer bb)
            {
                var deviceAddress = bb.ReadAddress();
                var irk = bb.ReadBytes(16);
                var ltk = bb.ReadBytes(16);
                var ediv = bb.ReadUshort();
                var rand = bb.ReadBytes(8);
                byte[] csrk = null;
                // With no CSRK, only the two-byte footer remains; 18 remaining bytes, for example,
                // means a 16-byte CSRK followed by the footer.
                if (bb.RemainingLength > 2)
                {
                    csrk = bb.ReadBytes(16);
                }

                // This layout stores no separate fake address, so one is derived from the device
                // address.
                var fakeAddress = Address.FromAddress(deviceAddress);
                return new DeviceIdentity(deviceAddress, ediv, irk, ltk, rand, csrk, fakeAddress, 1);
            }

            public byte[] WriteToBlob(DeviceIdentity deviceIdentity)
            {
                throw new NotSupportedException();
            }
        }

        private class Version2Adapter : IVersionAdapter
        {
            private const byte Version = 0x02;

            public DeviceIdentity ReadFromBlob(ByteBuffer bb)
            {
                // Skips the eight random bytes that precede the content flags.
                bb.Skip(8);
                var contentFlags = (DiContentFlags)bb.ReadByte();
                ValidateContentFlagsVersion(contentFlags, true);
                var deviceAddress = bb.ReadAddress();
                var irk = contentFlags.HasFlag(DiContentFlags.HasIrk) ? bb.ReadBytes(16) : null;
                var ltk = bb.ReadBytes(16);
                var ediv = bb.ReadUshort();
                // EDIV and Rand are read unconditionally here; the earlier validation with
                // needRandAndEdiv set to true ensures the flags say they are present.
                var rand = bb.ReadBytes(8);

                byte[] csrk = null;
                if (contentFlags.HasFlag(DiContentFlags.HasCsrk))
                {
                    csrk = bb.ReadBytes(16);
                }

                // Version 2 also derives the fake address from the device address instead of
                // storing one.
                var fakeAddress = Address.FromAddress(deviceAddress);

                return new DeviceIdentity(deviceAddress, ediv, irk, ltk, rand, csrk, fakeAddress, 2);
            }

            public byte[] WriteToBlob(DeviceIdentity deviceIdentity)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Matches version 2, except that EDIV and Rand are read only when flagged and the fake
        /// address is read from the blob after the optional CSRK.
        /// </summary>
        private class Version3Adapter : IVersionAdapter
        {
            private const byte Version = 0x03;

            public DeviceIdentity ReadFromBlob(ByteBuffer bb)
            {
                bb.Skip(8);
                var contentFlags = (DiContentFlags)bb.ReadByte();
                ValidateContentFlagsVersion(contentFlags, true);
                var deviceAddress = bb.ReadAddress();
                var irk = contentFlags.HasFlag(DiContentFlags.HasIrk) ? bb.ReadBytes(16) : null;
                var ltk = bb.ReadBytes(16);
                ushort ediv = 0;
                byte[] rand = null;
                if (contentFlags.HasFlag(DiContentFlags.HasRandAndEdiv))
                {
                    ediv = bb.ReadUshort();
                    rand = bb.ReadBytes(8);
                }

                byte[] csrk = null;
                if (contentFlags.HasFlag(DiContentFlags.HasCsrk))
                {
                    csrk = bb.ReadBytes(16);
                }

                var fakeAddress = bb.ReadAddress();

                return new DeviceIdentity(deviceAddress, ediv, irk, ltk, rand, csrk, fakeAddress, 3);
            }

            public byte[] WriteToBlob(DeviceIdentity deviceIdentity)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Reading matches version 3, except that Rand and EDIV are optional; this is the only
        /// adapter that can write.
        /// </summary>
        private class Version4Adapter : IVersionAdapter
        {
            private const byte Version = 0x04;
            public DeviceIdentity ReadFromBlob(ByteBuffer bb)
            {
                bb.Skip(8);
                var contentFlags = (DiContentFlags)bb.ReadByte();
                // Passing false admits identities without Rand and EDIV, such as those
                // CreateFromConnectedDeviceIdentity builds for non-legacy pairing.
                ValidateContentFlagsVersion(contentFlags, false);
                var deviceAddress = bb.ReadAddress();
                var irk = contentFlags.HasFlag(DiContentFlags.HasIrk) ? bb.ReadBytes(16) : null;
                var ltk = bb.ReadBytes(16);
                // Without HasRandAndEdiv, EDIV stays 0 and Rand stays null.
                ushort ediv = 0;
                byte[] rand = null;
                if (contentFlags.HasFlag(DiContentFlags.HasRandAndEdiv))
                {
                    ediv = bb.ReadUshort();
                    rand = bb.ReadBytes(8);
                }

                byte[] csrk = null;
                if (contentFlags.HasFlag(DiContentFlags.HasCsrk))
                {
                    csrk = bb.ReadBytes(16);
                }

                var fakeAddress = bb.ReadAddress();

                return new DeviceIdentity(deviceAddress, ediv, irk, ltk, rand, csrk, fakeAddress, 4);
            }

            /// <summary>
            /// Writes the header, version, eight random bytes, flags byte, each flagged field, fake
            /// address and footer, then encrypts all but the header. The flags are not validated
            /// here, so a blob written without HasAddress or HasLtk throws
            /// InvalidDeviceIdentityException when read back.
            /// </summary>
            public byte[] WriteToBlob(DeviceIdentity deviceIdentity)
            {
                if (deviceIdentity == null)
                {
                    throw new ArgumentNullException(nameof(deviceIdentity));
                }

                var bb = new ByteBuffer(512);
                bb.AddShort(HEADER);
                bb.AddByte(Version);
                // Fresh random bytes are written on every save; the readers for versions 2 to 4
                // skip them.
                var nonce = CryptoToolbox.GetRandomNumber(8);
                bb.AddBytes(nonce);
                var contentFlags = deviceIdentity.ContentFlags;
                // The flags byte decides which optional fields follow, so the write order below
                // must match the read order in ReadFromBlob exactly.
                bb.AddByte((byte)contentFlags);
                if (contentFlags.HasFlag(DiContentFlags.HasAddress))
                {
                    bb.AddAddress(deviceIdentity.Address);
                }

                if (contentFlags.HasFlag(DiContentFlags.HasIrk))
                {
                    bb.AddBytes(deviceIdentity.Irk);
                }

                if (contentFlags.HasFlag(DiContentFlags.HasLtk))
                {
                    bb.AddBytes(deviceIdentity.Ltk);
                }

                if (contentFlags.HasFlag(DiContentFlags.HasRandAndEdiv))
                {
                    bb.AddShort(deviceIdentity.Ediv);
                    bb.AddBytes(deviceIdentity.Rand);
                }

                if (contentFlags.HasFlag(DiContentFlags.HasCsrk))
                {
                    bb.AddBytes(deviceIdentity.Csrk);
                }

                // Written unconditionally, so every version 4 blob ends with the fake address just
                // before the footer.
                bb.AddAddress(deviceIdentity.FakeAddress);

                bb.AddShort(FOOTER);

                return Format(bb.ToArray(), true);
            }
        }
    }
}
