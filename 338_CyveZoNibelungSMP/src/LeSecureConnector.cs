/*
 * Runs the initiating side of an LE Secure Connections pairing for one connection handle, sending
 * every SMP message through the injected ISecurityManager. The constructor creates a P-256 key
 * pair and a 16-byte master nonce. The expected order is: GetPublicKey for the peer,
 * ComputeDiffieHellmanKey on the peer's 64-byte key, then AuthenticateLeSecureConnection. That
 * call picks Just Works or passkey from both devices' properties and swaps nonces with the slave.
 * GenerateLongTermKey comes last, since it needs the stored slave nonce; passkey rounds overwrite
 * both nonce fields, so it uses the final round's values. A failed confirm check sends
 * PairingFailed before throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nibelung.Domain;
using NLog;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Math;
using CyveZo.Nibelung.Communication.Base.SMP;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.SMP.Domain;
using CyveZo.Nibelung.SMP.Exceptions;

namespace CyveZo.Nibelung.SMP
{
    internal class LeSecureConnector : ILeSecureConnector, IDisposable
    {
        /// <summary>
        /// Write-only replacement for the generator. Keys and the first master nonce are already
        /// drawn in the constructor, so a new instance only affects nonces drawn later, such as the
        /// fresh master nonce of each passkey round. Dispose disposes whichever instance is
        /// current.
        /// </summary>
        internal IRandom RandomNumberGenerator
        {
            set
            {
                Logger.Info("The random number generator was changed to instance of {0}", value.GetType());
                _rnd = value;
            }
        }

        /// <summary>
        /// Chooses how many bit rounds PasskeyAuthentication runs. The constructor sets
        /// FixedNumberOfRounds through this property, so the choice is logged.
        /// </summary>
        internal PasskeyVerificationMethod PKVerificationMethod
        {
            get => _pkVerificationMethod;
            set
            {
                Logger.Debug("Key verification method set to: {0}", value);
                _pkVerificationMethod = value;
            }
        }

        /// <summary>
        /// Kept only when the constructor gets isInDebug true; otherwise it is replaced by a
        /// 32-byte scalar from GenerateNewEccPrivateKey.
        /// </summary>
        private readonly byte[] _privateKey = new byte[]
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        };

        /// <summary>
        /// Layout is X then Y, 32 bytes each, as GenerateNewEccPublicKey builds it; the initializer
        /// is kept only in debug mode.
        /// </summary>
        private readonly byte[] _publicKey = new byte[]
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        };

        /// <summary>
        /// The reference is readonly, but PasskeyBitConfirmationExchange refills the contents every
        /// round.
        /// </summary>
        private readonly byte[] _masterNonce;
        /// <summary>
        /// Stays null until a PairingRandom exchange succeeds; GenerateLongTermKey treats null as
        /// "not authenticated yet".
        /// </summary>
        private byte[] _slaveNonce;

        private PasskeyVerificationMethod _pkVerificationMethod;

        /// <summary>
        /// OutOfBand can be returned by CalculateKeyGenerationMethod, but
        /// AuthenticateLeSecureConnection rejects it with SmpException.
        /// </summary>
        public enum KeyGenerationMethod
        {
            JustWorks,
            Passkey,
            OutOfBand
        };

        /// <summary>
        /// Round counts: a fixed 20, the bit length of the passkey, or the bit length of the
        /// largest number with as many digits as the passkey (at least six).
        /// </summary>
        internal enum PasskeyVerificationMethod
        {
            FixedNumberOfRounds,
            MinimumBitsForPasskey,
            MaximumBitsForPasskey
        };

        /// <summary>
        /// For each master capability, the slave capabilities that force Just Works once the
        /// passcode rule has not decided. It is read with the indexer, so a master capability
        /// missing from the map throws KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<IoCapabilities, IoCapabilities[]> MasterToSlaveIoJustWorksMap =
            new Dictionary<IoCapabilities, IoCapabilities[]>
            {
                {
                    IoCapabilities.DisplayOnly,
                    new[] { IoCapabilities.DisplayOnly, IoCapabilities.NoInputNoOutput }
                },
                {
                    IoCapabilities.DisplayYesNo,
                    new[] { IoCapabilities.NoInputNoOutput, IoCapabilities.DisplayOnly }
                },
                {
                    IoCapabilities.KeyboardOnly,
                    new[] { IoCapabilities.DisplayOnly, IoCapabilities.NoInputNoOutput }
                },
                {
                    IoCapabilities.KeyboardDisplay,
                    new[] { IoCapabilities.DisplayOnly, IoCapabilities.NoInputNoOutput }
                },
                {
                    IoCapabilities.NoInputNoOutput,
                    new[] {IoCapabilities.NoInputNoOutput}
                }
            };

        private readonly ISecurityManager _securityManager;
        private readonly ConnectionHandle _connectionHandle;
        private IRandom _rnd = new RNGCryptoServiceProviderRandom();
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// LeSecureConnector
        /// </summary>
        /// <param name="securityManager">Security manager object used to communicate via the SMP channel</param>
        /// <param name="connectionHandle">Connection handle for which pairing is being carried out.</param>
        /// <param name="isInDebug">Should be true to generates predetermined keys.</param>
        public LeSecureConnector(ISecurityManager securityManager, ConnectionHandle connectionHandle, bool isInDebug = false)
        {
            _securityManager = securityManager ?? throw new ArgumentNullException(nameof(securityManager));
            _connectionHandle = connectionHandle;
            // In debug mode the field initializers stay in use; otherwise a fresh key pair is
            // drawn from _rnd.
            if (!isInDebug)
            {
                _privateKey = GenerateNewEccPrivateKey();
                _publicKey = GenerateNewEccPublicKey(_privateKey);
            }
            // Drawn after the keys, from the same generator; this is the nonce used for Just
            // Works.
            _masterNonce = new byte[16];                
            _rnd.NextBytes(_masterNonce);
            PKVerificationMethod = PasskeyVerificationMethod.FixedNumberOfRounds;
            Logger.Debug("isInDebug:" + isInDebug);
        }

        public IReadOnlyList<byte> GetPublicKey()
        {
            // ToArray hands out a copy, so callers cannot alter the stored key.
            return _publicKey.ToArray();
        }

        public byte[] ComputeDiffieHellmanKey(byte[] otherPublicKey)
        {
            if (otherPublicKey == null)
            {
                throw new ArgumentNullException(nameof(otherPublicKey));
            }
            if (otherPublicKey.Length != 64)
            {
                throw new ArgumentException("The other public key should be 64 bytes. It was : " + otherPublicKey.Length, nameof(otherPublicKey));
            }

            // The peer key is X then Y, each 32 bytes big-endian.
            var px = otherPublicKey.Take(32).ToArray();
            var py = otherPublicKey.Skip(32).ToArray();

            // Coordinates in the form X and Y, both with to their own 32 bytes.
            // Since BouncyCastle is a 2's complement framework and has no concept of unsigned/signed integers, and the highest bit represents sign,
            // we need to prepend an empty sign bit to the number in order for it to not use the highest bit in byte 1 for its sign.
            if ((px[0] & 0x80) != 0)
            {
                // Example: an X of 9A ... (32 bytes) becomes 00 9A ... (33 bytes), which
                // BigInteger reads as positive.
                px = new byte[1].Concat(px).ToArray();
            }
            if ((py[0] & 0x80) != 0)
            {
                py = new byte[1].Concat(py).ToArray();
            }

            var curve = ECNamedCurveTable.GetByOid(X9ObjectIdentifiers.Prime256v1);

            // Rejects coordinates that do not form a point on the curve, so a malformed peer key
            // throws before any multiplication.
            var pkXy = curve.Curve.ValidatePoint(new BigInteger(px), new BigInteger(py));

            // The shared secret is the X coordinate of privateKey times the peer point. The scalar
            // reads as positive because GenerateNewEccPrivateKey clears its top bit.
            // ToByteArrayUnsigned drops leading zero bytes.
            var dhKey = curve.Curve.GetMultiplier().Multiply(pkXy, new BigInteger(_privateKey)).Normalize().AffineXCoord.ToBigInteger().ToByteArrayUnsigned();
            // Example: an X coordinate whose first byte is 00 comes back as 31 bytes and is
            // left-padded with one zero to 32.
            if (dhKey.Length < 32)
            { // Padding 0s
                var padded = new byte[32];
                dhKey.CopyTo(padded, padded.Length - dhKey.Length);
                return padded;
            }
            return dhKey;
        }

        /// <summary>
        /// AuthenticateLeSecureConnection
        /// SC IO Capabilities Based Mapping              
        /// --------------------
        ///  X-Display Only
        ///  D-Display Yes/No
        ///  K-Keyboard Only
        ///  N-No Input, No Output
        ///  K-Keyboard and Display
        ///  
        ///                                         Show Value On Initiator Device
        ///                                     X     D         K        N        KB        
        ///                                ====================================
        /// Show Value/Input Value X  J/W   PK     PK       J/W     J/W
        /// On Responder         D        J/W   PK     PK       J/W     J/W
        /// Device                  K        PK      PK     PK      J/W     PK
        ///                               N        J/W    J/W     J/W     J/W      J/W
        ///                              KB       J/W     PK     PK      J/W     PK
        ///                              
        /// J/W: Use Justworks or unauthentcated pairing procedure. Exchange PublicKey and nonce only
        /// PK: Use the passkey entry protocol. Exchange public keys and commitment and nonce exchanges after each passkey entry step.
        ///
        /// Exception to this rule: regardless of the IO capability of the Centrinel device, if the peer device is a display only device, Justworks is preferred
        /// </summary>
        /// <param name="masterProps">The master (Centrinel) device properties.</param>
        /// <param name="slaveProps">The slave device properties.</param>
        /// <param name="pkb">The public key B (Slave device).</param>
        /// <param name="cb">The confirm value B (Slave device). Null for passkey authentications.</param>
        public void AuthenticateLeSecureConnection(
            LeSecureConnectorDeviceProperties masterProps,
            LeSecureConnectorDeviceProperties slaveProps,
            byte[] pkb,
            byte[] cb)
        {
            if (masterProps == null)
            {
                throw new ArgumentNullException(nameof(masterProps));
            }
            if (slaveProps == null)
            {
                throw new ArgumentNullException(nameof(slaveProps));
            }
            if (pkb == null)
            {
                throw new ArgumentNullException(nameof(pkb));
            }

            // The same rules run again in GenerateLongTermKey, so both calls must get the same
            // properties.
            var keyGenMethod = CalculateKeyGenerationMethod(masterProps, slaveProps);
            Logger.Info("Using {0}", keyGenMethod);
            switch (keyGenMethod)
            {
                case KeyGenerationMethod.JustWorks:
                    // Only Just Works needs the slave's confirm value up front; in passkey mode a
                    // confirm value is exchanged in each round.
                    if (cb == null)
                    {
                        throw new ArgumentNullException(nameof(cb));
                    }
                    JustWorksAuthentication(pkb, cb);
                    break;
                case KeyGenerationMethod.Passkey:
                    {
                        // Passkey can be chosen with a null Passcode, when the slave has
                        // LastReceivedPasscodeExchange and the IO map gives no Just Works.
                        // TryParse then fails and this throws.
                        if (!int.TryParse(masterProps.Passcode, out var passkey))
                        {
                            throw new InvalidOperationException("Passcode must be a valid integer. Received: " + masterProps.Passcode);
                        }
                        PasskeyAuthentication(pkb, passkey);
                    }
                    break;
                // Reached by OutOfBand, the only other value CalculateKeyGenerationMethod returns.
                default:
                    throw new SmpException("Authentication type {0} is not supported for LE secure pairing.", keyGenMethod);
            }
        }

        /// <summary>
        /// GenerateLongTermKey
        /// </summary>
        /// <param name="masterProps">The master (Centrinel) device properties.</param>
        /// <param name="slaveProps">The slave device properties.</param>
        /// <param name="dhKey">The Diffie-Hellman key generated.</param>
        /// <returns>The long term key</returns>
        public LongTermKey GenerateLongTermKey(
            LeSecureConnectorDeviceProperties masterProps,
            LeSecureConnectorDeviceProperties slaveProps,
            byte[] dhKey)
        {
            Logger.Debug("Generating long term key...");

            if (masterProps == null)
            {
                throw new ArgumentNullException(nameof(masterProps));
            }
            if (slaveProps == null)
            {
                throw new ArgumentNullException(nameof(slaveProps));
            }
            if (dhKey == null)
            {
                throw new ArgumentNullException(nameof(dhKey));
            }
            // Both authentication paths set the slave nonce, so a null value means neither has
            // run.
            if (_slaveNonce == null)
            {
                throw new InvalidOperationException("AuthenticateLeSecureConnection must be called before generating the long term key.");
            }

            // Stays zero for Just Works; in passkey mode it carries the passkey in its last four
            // bytes.
            var r = new byte[16];
            if (CalculateKeyGenerationMethod(masterProps, slaveProps) == KeyGenerationMethod.Passkey)
            {
                if (string.IsNullOrEmpty(masterProps.Passcode))
                {
                    SendPairingFailed(SmpErrorCode.UnspecifiedReason);
                    throw new SmpException("Passkey authentication for LE Secure connections specified, but passkey is missing.");
                }

                // Example on a little-endian machine: "123456" is 0x0001E240. GetBytes yields 40
                // E2 01 00, reversed to 00 01 E2 40, and these fill r[12..15].
                var data = BitConverter.GetBytes(int.Parse(masterProps.Passcode)).Reverse().ToArray();
                data.CopyTo(r, r.Length - data.Length);
            }

            // F5 derives the key from the DH key, both nonces and both flagged addresses. The
            // result also exposes a MacKey, which the F6 checks below use.
            var ltk = CryptoToolbox.F5(dhKey, _masterNonce, _slaveNonce,
                masterProps.AddressDataWithFlag, slaveProps.AddressDataWithFlag);
            Logger.Debug("...key generated.");

            // Ea puts the master's nonce and address first and uses the master's ConnectionParams.
            var ea = CryptoToolbox.F6(ltk.MacKey, _masterNonce, _slaveNonce, r, masterProps.ConnectionParams,
                masterProps.AddressDataWithFlag, slaveProps.AddressDataWithFlag);

            Logger.Debug("Sending DHKey check request...");
            // The slave answers the DHKey check with its own Eb.
            var eb = SendPairingDHKeyCheckRequest(ea);

            // Eb is recomputed with the roles swapped: slave nonce and address first, slave
            // ConnectionParams.
            var generatedEb = CryptoToolbox.F6(ltk.MacKey, _slaveNonce, _masterNonce, r, slaveProps.ConnectionParams,
                slaveProps.AddressDataWithFlag, masterProps.AddressDataWithFlag);

            if (!generatedEb.SequenceEqual(eb))
            {
                SendPairingFailed(SmpErrorCode.ConfirmValueFailed);
                throw new SmpConfirmValueFailedException("Failed to verify the long term key confirm value.");
            }

            Logger.Debug("Sending DHKey check success. Long term key verified.");
            return ltk;
        }

        /// <summary>
        /// Clearing the top bit keeps the big-endian scalar positive when it is read as a signed
        /// BigInteger.
        /// </summary>
        private byte[] GenerateNewEccPrivateKey()
        {
            var sk = new byte[32];
            _rnd.NextBytes(sk);
            sk[0] &= 0x7F;
            return sk;
        }

        /// <summary>
        /// Static and internal, so a public key can be derived from any 32-byte scalar outside the
        /// constructor.
        /// </summary>
        internal static byte[] GenerateNewEccPublicKey(byte[] sk)
        {
            if (sk == null)
            {
                throw new ArgumentNullException(nameof(sk));
            }
            if (sk.Length != 32)
            {
                throw new ArgumentException("Should have been 32 bytes. Was " + sk.Length, nameof(sk));
            }

            var curve = ECNamedCurveTable.GetByOid(X9ObjectIdentifiers.Prime256v1);
            // The public key is the scalar times the curve's generator G, normalized to affine
            // coordinates.
            var pkXy = curve.Curve.GetMultiplier().Multiply(curve.G, new BigInteger(sk)).Normalize();

            // Coordinates with leading zeros come back shorter than 32 bytes and are padded, so
            // the key is always 64 bytes.
            var x = PadEccKeyCoordinate(pkXy.AffineXCoord.ToBigInteger().ToByteArrayUnsigned());
            var y = PadEccKeyCoordinate(pkXy.AffineYCoord.ToBigInteger().ToByteArrayUnsigned());

            return x.Concat(y).ToArray();
        }

        /// <summary>
        /// Left-pads with zeros to 32 bytes; longer input is returned unchanged.
        /// </summary>
        private static byte[] PadEccKeyCoordinate(byte[] coordinate)
        {
            if (coordinate.Length >= 32)
            {
                return coordinate;
            }
            var padded = new byte[32];
            coordinate.CopyTo(padded, 32 - coordinate.Length);
            return padded;
        }

        /// <summary>
        /// The first matching rule wins. Example: master KeyboardOnly with a passcode and slave
        /// DisplayYesNo; OOB is absent, the passcode rule is skipped, and DisplayYesNo is not in
        /// the KeyboardOnly row, so the result is Passkey.
        /// </summary>
        internal static KeyGenerationMethod CalculateKeyGenerationMethod(
            LeSecureConnectorDeviceProperties masterProps,
            LeSecureConnectorDeviceProperties slaveProps)
        {
            // Out Of Bands Capabilities rule
            if (masterProps.OobDataFlags.HasFlag(OobDataFlags.OobAuthPresent) ||
                slaveProps.OobDataFlags.HasFlag(OobDataFlags.OobAuthPresent))
            {
                return KeyGenerationMethod.OutOfBand;
            }

            // Justworks rule used if master has no passcode and the slave device doesn't support last received passcode exchange
            if (masterProps.Passcode == null &&
                !slaveProps.NibelungSecurityCapabilities.HasFlag(
                    NibelungSecurityCapabilities.LastReceivedPasscodeExchange))
            {
                return KeyGenerationMethod.JustWorks;
            }

            // Justworks rule used if master supports numeric comparison but the slave doesn't have input and is display only
            if (MasterToSlaveIoJustWorksMap[masterProps.IoCapabilities].Contains(slaveProps.IoCapabilities))
            {
                return KeyGenerationMethod.JustWorks;
            }

            // Reached when no Just Works rule matched, even if the passcode is null.
            return KeyGenerationMethod.Passkey;
        }

        internal int JustWorksAuthentication(byte[] pkb, byte[] cb)
        {
            Logger.Debug("Initiating Just Works authentication...");

            Logger.Debug("Swapping nonce values...");
            // The nonce swap comes first because the slave's confirm value is checked against its
            // nonce.
            _slaveNonce = SendPairingRandom(_masterNonce);

            // Only the X coordinates enter F4: the slave's key first, then the master's, the slave
            // nonce and a single zero byte.
            var generatedCb = CryptoToolbox.F4(pkb.Take(32).ToArray(), GetPublicKey().Take(32).ToArray(), _slaveNonce, new byte[] { 0 });

            Logger.Debug("Comparing Just Works committment with value from slave...");
            if (!cb.SequenceEqual(generatedCb))
            {
                SendPairingFailed(SmpErrorCode.ConfirmValueFailed);
                throw new SmpConfirmValueFailedException("Commitment confirmation failed.");
            }

            // Reads the first four bytes of G2 as an unsigned integer and keeps the value below
            // 1000000. Example: 1234567890 % 1000000 gives 567890.
            var passKey = BitConverter.ToUInt32(CryptoToolbox.G2(
                              GetPublicKey().Take(32).ToArray(),
                              pkb.Take(32).ToArray(),
                              _masterNonce,
                              _slaveNonce),
                              0) % 1000000;
            Logger.Debug("...Just Works authentication complete.");

            return (int)passKey;
        }

        internal void PasskeyAuthentication(byte[] slavePublicKey, int passkey)
        {
            Logger.Debug("Initiating Passkey authentication...");

            switch (PKVerificationMethod)
            {
                case PasskeyVerificationMethod.FixedNumberOfRounds:
                    PasskeyAuthenticationWithFixedNumExchanges(slavePublicKey, passkey);
                    break;
                case PasskeyVerificationMethod.MinimumBitsForPasskey:
                    // Num bits required to represent passkey
                    PasskeyAuthenticationWithMinBitCountExchanges(slavePublicKey, passkey);
                    break;
                case PasskeyVerificationMethod.MaximumBitsForPasskey:
                    // Num bits required to represent 999999 -> 20 rounds
                    PasskeyAuthenticationWithMaxBitCountExchanges(slavePublicKey, passkey);
                    break;
                default:
                    SendPairingFailed(SmpErrorCode.UnspecifiedReason);
                    throw new SmpException("Unhandled passkey authentication method specified: {0}", PKVerificationMethod);
            }
            Logger.Debug("...Passkey authentication complete.");
        }

        private void PasskeyAuthenticationWithFixedNumExchanges(byte[] slavePublicKey, int passkey)
        {
            Logger.Debug("Passkey authentication with fixed number of exchanges. (20 rounds).");

            // max 999999
            var bitsToTransmit = passkey;

            // Each round sends the lowest remaining bit. Example: passkey 5 (101 in binary) sends
            // 1, 0, 1, then zeros for the other 17 rounds.
            for (var i = 0; i < 20; i++)
            {
                Logger.Debug("Passkey Authentication confirm and check round {0}", i + 1);
                PasskeyBitConfirmationExchange(slavePublicKey, bitsToTransmit);
                bitsToTransmit >>= 1;
            }
        }

        private void PasskeyAuthenticationWithMinBitCountExchanges(byte[] slavePublicKey, int passkey)
        {
            Logger.Debug("Passkey authentication with min bit count exchanges.");
            var rounds = 0;
            // Stops once no set bits remain: passkey 5 takes 3 rounds, and passkey 0 runs none.
            for (var bitsToTransmit = passkey; bitsToTransmit > 0; bitsToTransmit >>= 1)
            {
                Logger.Debug("Passkey Authentication confirm and check round {0}", ++rounds);
                PasskeyBitConfirmationExchange(slavePublicKey, bitsToTransmit);
            }
        }

        private void PasskeyAuthenticationWithMaxBitCountExchanges(byte[] slavePublicKey, int passkey)
        {
            // For passkey from 000000 to 999999 from Lightblue Core Spec
            var maxNumBytes = Math.Max(6, passkey.ToString().Length);
            var maxNumber = (int)Math.Pow(10, maxNumBytes) - 1;
            var rounds = 0;
            // Counts the bits of maxNumber by shifting until it reaches zero.
            for (var remaining = maxNumber; remaining > 0; remaining >>= 1)
            {
                rounds++;
            }

            Logger.Debug("Passkey authentication with max bit count exchanges. ({0} rounds).", rounds);

            var bitsToTransmit = passkey;
            for (var i = 0; i < rounds; i++)
            {
                Logger.Debug("Passkey Authentication confirm and check round {0}", i + 1);
                PasskeyBitConfirmationExchange(slavePublicKey, bitsToTransmit);
                bitsToTransmit >>= 1;
            }
        }

        private void PasskeyBitConfirmationExchange(byte[] slavePublicKey, int passkeyBuff)
        {
            // A fresh master nonce each round overwrites the shared field, which the last round
            // leaves for GenerateLongTermKey.
            _rnd.NextBytes(_masterNonce);
            // The passkey bit sits in the low bit with 0x80 set: bit 1 gives 0x81 and bit 0 gives
            // 0x80.
            var r = new[] { (byte)((passkeyBuff & 0x01) | 0x80) };
            var ca = CryptoToolbox.F4(GetPublicKey().Take(32).ToArray(), slavePublicKey.Take(32).ToArray(),
                _masterNonce, r);

            // Exchange confirm values and surrounding public key + nonce value authentication checks
            Logger.Debug("Send/receive confirm values...");
            // Confirm values are swapped before nonces, so the slave's commitment is in hand
            // before its nonce is seen and can be checked against it.
            var cb = SendPairingConfirm(ca);

            Logger.Debug("Send/receive nonce values...");
            _slaveNonce = SendPairingRandom(_masterNonce);

            // The slave's value is rebuilt with the keys in the other order, its own nonce and the
            // same bit byte.
            var computedCb = CryptoToolbox.F4(slavePublicKey.Take(32).ToArray(),
                GetPublicKey().Take(32).ToArray(), _slaveNonce, r);
            if (!cb.SequenceEqual(computedCb))
            {
                Logger.Error("Failed confirm value check.");
                SendPairingFailed(SmpErrorCode.ConfirmValueFailed);
                throw new SmpConfirmValueFailedException("Failed to generate the same confirm value as the slave's confirm value");
            }

            Logger.Debug("Bit confirmation success.");
        }

        /// <summary>
        /// Sends the pairing DHKey check request.
        /// </summary>
        private byte[] SendPairingDHKeyCheckRequest(byte[] ltkConfirmValue)
        {
            return ExchangeWithSlave(SmpOpcode.PairingDhKeyCheck, ltkConfirmValue);
        }

        private byte[] SendPairingRandom(byte[] nonceValue)
        {
            return ExchangeWithSlave(SmpOpcode.PairingRandom, nonceValue);
        }

        private byte[] SendPairingConfirm(byte[] confirmValue)
        {
            return ExchangeWithSlave(SmpOpcode.PairingConfirm, confirmValue);
        }

        /// <summary>
        /// Both directions must carry exactly 16 bytes. Data is reversed before sending and after
        /// receiving, so callers work in the opposite byte order from the wire.
        /// </summary>
        private byte[] ExchangeWithSlave(SmpOpcode opCode, byte[] dataToSend)
        {
            if (dataToSend == null)
            {
                throw new ArgumentNullException(nameof(dataToSend));
            }
            if (dataToSend.Length != 16)
            {
                throw new ArgumentException("Data to send must be 16 bytes. It was " + dataToSend.Length, nameof(dataToSend));
            }

            // The request opcode is also passed as the expected response opcode.
            var response =
                _securityManager.SendCommand<GenericDataResponse>(_connectionHandle, opCode,
                    dataToSend.Reverse().ToArray(), opCode);

            if (response.Value.Length != 16)
            {
                throw new SmpException("Invalid response received to opcode: {0}", opCode);
            }

            return response.Value.Reverse().ToArray();
        }

        private void SendPairingFailed(SmpErrorCode errorCode)
        {
            // One byte holds the error code; no reply is awaited.
            var data = new[] { (byte)errorCode };
            _securityManager.SendCommandNoResponse(_connectionHandle, SmpOpcode.PairingFailed, data);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            _rnd?.Dispose();
        }
    }

    internal class LeSecureConnectorDeviceProperties
    {
        public IoCapabilities IoCapabilities { get; }
        public NibelungSecurityCapabilities NibelungSecurityCapabilities { get; }
        public OobDataFlags OobDataFlags { get; }
        public byte[] ConnectionParams { get; }
        public string Passcode { get; }
        public byte[] AddressDataWithFlag { get; }
        public IReadOnlyList<byte> Irk { get; }

        public LeSecureConnectorDeviceProperties(IoCapabilities ioCapabilities, NibelungSecurityCapabilities nibelungSecurityCapabilities, OobDataFlags oobDataFlags, string passcode, Address address, IEnumerable<byte> irk)
        {
            IoCapabilities = ioCapabilities;
            NibelungSecurityCapabilities = nibelungSecurityCapabilities;
            OobDataFlags = oobDataFlags;
            Passcode = passcode;
            if (irk != null)
            {
                Irk = irk.ToList().AsReadOnly();
            }

            // Three bytes (AuthReq encoding, OOB flags, IO capabilities) used as an F6 input in
            // GenerateLongTermKey.
            ConnectionParams = new[]
            {
                EncodingHelpers.EncodeAuthReq(NibelungSecurityCapabilities),
                (byte)OobDataFlags,
                (byte)IoCapabilities
            };
            // One address-type byte (0 for public, 1 otherwise) followed by the address bytes;
            // used in F5 and F6.
            AddressDataWithFlag = (address.IsPublicAddress ? new byte[] { 0 } : new byte[] { 1 }).Concat(((AddressWithoutType)address).ToByteArray()).ToArray();
        }
    }
}
