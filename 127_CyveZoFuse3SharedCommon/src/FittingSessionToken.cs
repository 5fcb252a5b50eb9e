/*
 * Holds a fitting session token as fixed-size byte fields and converts it to and from a lowercase
 * hex string. The parsing constructor and ToString use the same field order: unique ID, Bluetooth
 * address, key version, base key, fitting index, fitting type, then shared index and side as two
 * bytes each, 68 bytes or 136 hex characters in all.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Shared.Common
{
    public class FittingSessionToken
    {
        public byte[] HIUniqueID { get; set; }
        public byte[] BlueToothAddress { get; set; } 
        public byte[] TokenBaseKey { get; set; } 
        public byte[] AesBaseKeyVersion { get; set; }
        public byte[] FittingIndex { get; set; }
        public byte[] FittingType { get; set; }
        public byte SharedIndex { get; set; }
        public EarSide Side { get; set; }

        /// <summary>
        /// The field sizes here match the slices taken by the parsing constructor.
        /// </summary>
        public FittingSessionToken()
        {
            HIUniqueID = new byte[20];
            AesBaseKeyVersion = new byte[2];
            BlueToothAddress = new byte[6];
            TokenBaseKey = new byte[32];
            FittingIndex = new byte[2];
            FittingType = new byte[2];
            SharedIndex = 0x00;
        }

        public FittingSessionToken(string fittingSession)
            : this()
        {
            if (!string.IsNullOrEmpty(fittingSession))
            {
                // Each pair of hex characters becomes one byte; an odd trailing character is
                // dropped, and a non-hex pair makes byte.Parse throw.
                List<byte> tokenBytes = Enumerable.Range(0, fittingSession.Length / 2).Select(i =>
                    byte.Parse(fittingSession.Substring(2 * i, 2), NumberStyles.HexNumber)).ToList();

                if (tokenBytes != null)
                {
                    ushort offset = 0;

                    HIUniqueID = tokenBytes.Take(20).ToArray();
                    offset += 20;
                    BlueToothAddress = tokenBytes.Skip(offset).Take(6).ToArray();
                    offset += 6;
                    AesBaseKeyVersion = tokenBytes.Skip(offset).Take(2).ToArray();
                    offset += 2;
                    TokenBaseKey = tokenBytes.Skip(offset).Take(32).ToArray();
                    offset += 32;
                    FittingIndex = tokenBytes.Skip(offset).Take(2).ToArray();
                    offset += 2;
                    FittingType = tokenBytes.Skip(offset).Take(2).ToArray();
                    offset += 2;
                    // Only the first of the two bytes is kept; with a token shorter than 65 bytes
                    // this slice is empty and indexing it throws.
                    SharedIndex = tokenBytes.Skip(offset).Take(2).ToArray()[0];
                    offset += 2;
                    Side = (EarSide) tokenBytes.Skip(offset).Take(2).ToArray()[0];
                }
            }
        }

        public override string  ToString()
        {
            List<byte> fittingSessionToken = new List<byte>();
            byte side = (byte)Side;
            
            fittingSessionToken.AddRange(HIUniqueID);
            fittingSessionToken.AddRange(BlueToothAddress);
            fittingSessionToken.AddRange(AesBaseKeyVersion);
            fittingSessionToken.AddRange(TokenBaseKey);
            fittingSessionToken.AddRange(FittingIndex);
            fittingSessionToken.AddRange(FittingType);
            // The shared index and side are widened to two bytes through BitConverter, so on a
            // little-endian machine the value byte comes first, which is the byte the parser reads
            // back.
            fittingSessionToken.AddRange(BitConverter.GetBytes((short)SharedIndex));
            fittingSessionToken.AddRange(BitConverter.GetBytes((short)side));
            
            return string.Join(string.Empty, fittingSessionToken.Select(d => d.ToString("x2")));
        }
    }
}
