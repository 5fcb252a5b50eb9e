/*
 * A static two-way table between readable names and vendor GATT service and characteristic UUIDs.
 * It falls back to the standard table in GattConsts. The static constructor fills UuidToName from
 * a literal list and inverts it into a case-insensitive NameToUuid. It then adds five DFU names
 * that reuse the UUIDs of existing FIT and LEA entries. Name-to-UUID lookups ask GattConsts first,
 * while UUID-to-name lookups ask the local table first. Every named property repeats a lookup each
 * time it is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nibelung.Domain;
using CyveZo.Nibelung.Core.Device;
using GattConsts = CyveZo.Nibelung.Communication.Base.GATT.GattConsts;

namespace CyveZo.Ratatosk.Communication.Cpd
{
    public static class RecognizedUuids
    {
        /// <summary>
        /// Has more keys than UuidToName has entries, because the five DFU aliases are only added
        /// here. Keys are compared with OrdinalIgnoreCase.
        /// </summary>
        private static readonly Dictionary<string, Uuid> NameToUuid;
        /// <summary>
        /// One name per UUID. A UUID shared by an alias still maps back to its first name, for
        /// example the FITNotify UUID gives "FITNotify" and never "DFUNotify".
        /// </summary>
        private static readonly Dictionary<Uuid, string> UuidToName;
        /// <summary>
        /// Each property calls GetUuidFromName on every read. So a standard GattConsts entry with
        /// the same name wins over the local one, and a name found in neither table gives null.
        /// </summary>
        public static Uuid FittingService => GetUuidFromName("Fitting Service");
        public static Uuid FIThiState => GetUuidFromName("FIThiState");
        public static Uuid FITFittingData => GetUuidFromName("FITFittingData");
        public static Uuid FitEvent => GetUuidFromName("FITEvent");
        public static Uuid FitCmd => GetUuidFromName("FITCmd");
        public static Uuid FitAssign => GetUuidFromName("FITAssign");
        public static Uuid FitNotify => GetUuidFromName("FITNotify");
        public static Uuid FitMtu => GetUuidFromName("FITMtu");
        public static Uuid FitWriteRAM => GetUuidFromName("FITWriteRAM");
        public static Uuid FitSecurityCap => GetUuidFromName("FITSecurityCap");
        public static Uuid FitSecurity => GetUuidFromName("FITSecurity");
        public static Uuid FitMicNotify => GetUuidFromName("FITMicNotify");
        public static Uuid FITProtocolConfig => GetUuidFromName("FITProtocolConfig");
        public static Uuid FitBatteryLevel => GetUuidFromName("FITBatteryLevel");

        public static Uuid LeaService => GetUuidFromName("LEA Service");

        public static Uuid DfuService => GetUuidFromName("DFU Service");
        public static Uuid DfuVersion => GetUuidFromName("DFUVersion");
        public static Uuid DfuCommand => GetUuidFromName("DFUCommand");
        public static Uuid DfuCertificateWrt => GetUuidFromName("DFUCertificateWrt");
        public static Uuid DfuFlashWrt => GetUuidFromName("DFUFlashWrt");
        /// <summary>
        /// DfuBatteryLevel through DfuMtu resolve through the aliases set up in the static
        /// constructor. They return the same UUID objects as LEABatteryLevel, FITSecurityCap,
        /// FITSecurity, FITNotify and FITMtu.
        /// </summary>
        public static Uuid DfuBatteryLevel => GetUuidFromName("DFUBatteryLevel");
        public static Uuid DfuSecurityCap => GetUuidFromName("DFUSecurityCap");
        public static Uuid DfuSecurity => GetUuidFromName("DFUSecurity");
        public static Uuid DfuNotify => GetUuidFromName("DFUNotify");
        public static Uuid DfuMtu => GetUuidFromName("DFUMtu");

        public static Uuid LolaService => GetUuidFromName("LoLA Service");
        public static Uuid LoLaOperation => GetUuidFromName("LoLA Operation");
        public static Uuid LoLaDeviceId => GetUuidFromName("LoLA DeviceID");
        public static Uuid LoLaProtocolInfo => GetUuidFromName("LoLA Protocol Info");
        public static Uuid LoLaInfo => GetUuidFromName("LoLA Info");
        public static Uuid LolaCertificate => GetUuidFromName("LoLA Certificate");

        public static Uuid HdiService => GetUuidFromName("HDI Service");

        /// <summary>
        /// The cast with "as" gives null when the lookup gives null or gives a UUID that is not a
        /// Uuid16. No exception is thrown.
        /// </summary>
        public static Uuid16 GNService => GetUuidFromName("GN CyveZo Service") as Uuid16;


        /// <summary>
        /// Runs once, before the first use of any member. The collection initializer calls Add, so
        /// a repeated UUID would throw here, and ToDictionary would throw on two names equal
        /// ignoring case. Either failure would make every later use of the class throw
        /// TypeInitializationException.
        /// </summary>
        static RecognizedUuids()
        {
            UuidToName = new Dictionary<Uuid, string>{
                {
                        new Uuid128("A53062B9-7DFD-446C-BCA5-1E13269560BD"),
                        "Fitting Service"
                },
                {
                        new Uuid128("8341F2B4-C013-4F04-8197-C4CDB42E26DC"),
                        "MFI AUTH Service"
                },
                {
                        new Uuid128("7D74F4BD-C74A-4431-862C-CCE884371592"),
                        "LEA Service"
                },
                {
                        new Uuid128("0A0659E3-1EAD-4D9A-A034-8A840592DE62"), "FITBeep"
                },
                {
                        new Uuid128("61ED233B-461D-48C4-884D-80DB615CC40B"), "FITAssign"
                },
                {
                        new Uuid128("55E9FA58-E0DF-4546-8027-DE914586DFD6"), "FITEvent"
                },
                {
                        new Uuid128("E6CEFAAA-2685-4478-8324-AE55DD01DAA8"), "FITCmd"
                },
                {
                        new Uuid128("48B2E3C1-6A26-4EA0-AF52-7D25C386AAD9"), "FITWriteRAM"
                },
                {
                        new Uuid128("1BCD1F06-1E72-4DAD-8EDB-8BFAEB4FE812"), "FITNotify"
                },
                {
                        new Uuid128("DE1E1FD9-6056-4D89-8C49-5C3907AB694F"), "FITMtu"
                },
                {
                        new Uuid128("DEB1C8C1-EC5E-42D3-9D0F-4D108A3C612C"), "FITSecurityCap"
                },
                {
                        new Uuid128("6EAE2D11-57A1-43BF-BE4A-6326D0D94E88"), "FITSecurity"
                },
                {
                        new Uuid128("7A62B786-F2EF-4AFB-9AA8-81CC62A25862"), "FIThiState"
                },
                {
                        new Uuid128("539E6EA0-31E5-485A-A5A2-39FB763F0E08"), "FITBatteryLevel"
                },
                {
                        new Uuid128("F1D25565-5C15-4323-8fC5-6B245A4476D0"), "FITMicNotify"
                },
                {
                        new Uuid128("E09369EC-150B-40B0-ABD5-841CA383D7fA"), "FITProtocolConfig"
                },
                {
                        new Uuid128("611335B0-1326-4189-8325-36986BF4F69C"), "FITRieDetectData"
                },
                {
                        new Uuid128("BF41A31E-7619-42C2-AA34-5F434D16DD5F"), "FITFittingData"
                },
                {
                        new Uuid128("9FBF120D-6301-42D9-8C58-25E699A21DBD"), "MFiAuthVersion"
                },
                {
                        new Uuid128("2BDCAEBE-8746-45DF-A841-96B840980FB7"), "MFiCertPartA"
                },
                {
                        new Uuid128("2BDCAEBE-8746-45DF-A841-96B840980FB8"), "MFiCertPartB"
                },
                {
                        new Uuid128("30E69638-3752-4FEB-A3AA-3226BCD05ACE"), "MFiChallengeResponse"
                },
                {
                        new Uuid128("30E69638-3752-4FEB-A3AA-3226BCD05ACF"), "MFiProgress"
                },
                {
                        new Uuid128("16438C66-E95A-4C6F-8117-A6B745BD86FC"), "LEAVersion"
                },
                {
                        new Uuid128("662F29A6-74B5-4312-BD77-45A2DE714A5E"), "LEAAudioMixing"
                },
                {
                        new Uuid128("24E1DFF3-AE90-41BF-BFBD-2CF8DF42BF87"), "LEABatteryLevel"
                },
                {
                        new Uuid128("8D17AC2F-1D54-4742-A49A-EF4B20784EB3"), "LEALeftRight"
                },
                {
                        new Uuid128("C97D21D3-D79D-4DF8-9230-BB33FA805F4E"), "LEAOwnID"
                },
                {
                        new Uuid128("497EEB9E-B194-4F35-BC82-36FD300482A6"), "LEAOtherID"
                },
                {
                        new Uuid128("F3F594F9-E210-48F3-85E2-4B0CF235A9D3"), "LEAMicAttenuation"
                },
                {
                        new Uuid128("6AC46200-24EA-46D8-A136-81133C65840A"), "LEAStreamAttenuation"
                },
                {
                        new Uuid128("21FF4275-C41D-4486-A0E3-DC11138BCDE6"), "LEAAvailablePrograms"
                },
                {
                        new Uuid128("A391C6F1-20BB-495A-ABBF-2017098FBC61"), "LEACurrentActiveProgram"
                },
                {
                        new Uuid128("ADC3023D-BFD2-43FD-86F6-7AE05A619092"), "LEAAvailableProgramsVersion"
                },
                {
                        new Uuid128("7BE94A55-8D91-4592-BC0F-EA3664CCD3A9"), "LEAProgramName"
                },
                {
                        new Uuid128("9C12A3DB-9CE8-4865-A217-D394B3BC9311"), "LEAProgramCategory"
                },
                {
                        new Uuid128("A28B6BE1-2FA4-42F8-AEB2-B15A1DBD837A"), "LEAProgramNameSelector"
                },
                {
                        new Uuid128("97C1C193-EA53-4312-9BD9-E52207D5E03D"), "GNVersion"
                },
                {
                        new Uuid128("12257119-DDCB-4A12-9A08-1CD4DF7921BB"), "GNSecurityCap"
                },
                {
                        new Uuid128("ADD69BFC-EDC7-40A4-BA5E-5F0107C3B3AC"), "GNTrustedAppChallenge"
                },
                {
                        new Uuid128("98E3949E-D4DD-421C-87B2-5A5DDC1AC26F"), "GNPubKey"
                },
                {
                        new Uuid128("1959A468-3234-4C18-9E78-8DAF8D9DBF61"), "GNCommand"
                },
                {
                        new Uuid128("8B51A2CA-5BED-418B-B54B-22FE666AADD2"), "GNNotify"
                },
                {
                        new Uuid128("6D27FE99-0BFC-4C5E-9A3F-A4A271BB3D2A"), "GNPasscodeAttemptsLeft"
                },
                {
                        new Uuid128("86E2C601-D90A-2628-19B9-BDB38D5C7CF0"), "GNBatteryLevel"
                },
                {
                        new Uuid128("213885C7-488A-412C-BA95-E36436B88C42"), "DFU Service"
                },
                {
                        new Uuid128("53DF4E1C-43E1-497E-8EDF-589F48AAFD9A"), "DFUVersion"
                },
                {
                        new Uuid128("B69669B0-EFFB-4568-9862-7D82F3391170"), "DFUCommand"
                },
                {
                        new Uuid128("C853AC0B-2175-4D1D-8396-8F866D1BA821"), "DFUCertificateWrt"
                },
                {
                        new Uuid128("7009C09B-B94F-42D4-8D68-676059F153AB"), "DFUFlashWrt"
                },
                {
                        new Uuid128("4FD741F4-4C36-484A-8F2C-F468459DBA42"), "HDI Service"
                },
                {
                        new Uuid128("D49AB80D-B084-4377-B2C7-D07A333D8068"), "LoLA Service"
                },
                {
                        new Uuid128("5995FC54-4579-4525-A041-BE32278D9514"), "LoLA Operation"
                },
                {
                        new Uuid128("D833BDFA-9861-4898-A3D3-B5DAAD2AE2D1"), "LoLA DeviceID"
                },
                {
                        new Uuid128("DC833985-98C3-4178-BBA2-0C9611D04FC2"), "LoLA Protocol Info"
                },
                {
                        new Uuid128("E5054CC2-0132-422C-856D-CAFE4A19D042"), "LoLA Info"
                },
                {
                        new Uuid128("5B38E1B8-CF2B-4034-A360-EA77C0481961"), "LoLA Certificate"
                },
                {
                        new Uuid128("93FDA4D0-6FBA-44CE-9555-4B26770124F4"), "LoLA DSP Error"
                },
                {
                        new Uuid128("8E047267-A665-47E2-B1B8-B98B75C1EB7D"), "LoLA Radio Error"
                },
                {
                        new Uuid128("4BE2DC93-5295-4856-B3FD-EC05B94D12EB"), "LoLA Persisted Error"
                },
                {
                        new Uuid128("7E624B19-5D18-4C4B-9C9A-d2EB15E0BFB5"), "PRIVEVEX Test Service"
                },
                {
                        new Uuid128("1fe5dfa9-0e9c-4a84-b36d-8beb7446d072"), "PRIVEVEX Test Ping"
                },
                {
                        new Uuid128("1431843d-6419-4d65-9bb4-930c554764ed"), "PRIVEVEX Test Echo"
                },
                {
                        new Uuid128("1598d5c2-f31c-4675-86be-90c644ca7147"), "PRIVEVEX Test Flood"
                },
                {
                        new Uuid128("e6795ed1-97b8-4664-a6eb-209a67a5a300"), "PRIVEVEX Test Flood Level"
                },
                {
                        new Uuid128("1d604b2e-ad6b-4810-a5e5-3d0f98a53cef"), "PRIVEVEX Test Cmd"
                },
                {
                        new Uuid128("20d846ba-eea5-4886-b588-06024401bae6"), "PRIVEVEX Test Return"
                }
            };
            // Flips each pair so names become keys. With OrdinalIgnoreCase, "fitcmd" and "FITCmd"
            // find the same entry.
            NameToUuid =
                    UuidToName.ToDictionary(kv => kv.Value, kv => kv.Key, StringComparer.OrdinalIgnoreCase);

            // These must come after NameToUuid is assigned, because GetUuidFromNameDirect reads
            // it. The indexer adds or overwrites the key. If a source name were missing, the alias
            // would be stored with a null value.
            NameToUuid["DFUBatteryLevel"] = GetUuidFromNameDirect("LEABatteryLevel");
            NameToUuid["DFUSecurityCap"] = GetUuidFromNameDirect("FITSecurityCap");
            NameToUuid["DFUSecurity"] = GetUuidFromNameDirect("FITSecurity");
            NameToUuid["DFUNotify"] = GetUuidFromNameDirect("FITNotify");
            NameToUuid["DFUMtu"] = GetUuidFromNameDirect("FITMtu");
        }

        /// <summary>
        /// Rejects null. It first checks the standard GATT table, then the keys of the local UUID
        /// table, which holds no alias entries.
        /// </summary>
        public static bool IsKnownGattUuid(Uuid uuid)
        {
            if (uuid == null)
            {
                throw new System.ArgumentNullException("uuid");
            }
            if (GattConsts.IsKnownGattUuid(uuid))
            {
                return true;
            }
            return UuidToName.ContainsKey(uuid);
        }
        /// <summary>
        /// Never returns null for a non-null argument. An unknown UUID comes back as its own
        /// ToString() text.
        /// </summary>
        public static string GetNameFromUuid(Uuid uuid)
        {
            if (uuid == null)
            {
                throw new System.ArgumentNullException("uuid");
            }
            return TryGetNameFromUuid(uuid) ?? uuid.ToString();
        }
        /// <summary>
        /// Checks the local table before GattConsts, which is the reverse of the order
        /// GetUuidFromName uses. Returns null when neither table knows the UUID.
        /// </summary>
        public static string TryGetNameFromUuid(Uuid uuid)
        {
            if (uuid == null)
            {
                throw new System.ArgumentNullException("uuid");
            }
            if (!UuidToName.TryGetValue(uuid, out var name))
            {
                name = GattConsts.TryGetNameFromUuid(uuid);
            }
            return name;
        }
        /// <summary>
        /// A name defined in both places resolves to the GattConsts value. Returns null when
        /// neither table has the name.
        /// </summary>
        public static Uuid GetUuidFromName(string name)
        {
            if (name == null)
            {
                throw new System.ArgumentNullException("name");
            }
            Uuid uuid = GattConsts.GetUuidFromName(name);
            return uuid ?? GetUuidFromNameDirect(name);
        }
        /// <summary>
        /// ToArray takes a snapshot of the keys. Callers get a copy they can hold without seeing or
        /// changing the dictionary, and the DFU aliases are not included.
        /// </summary>
        internal static IEnumerable<Uuid> GetDefinedUuids()
        {
            return UuidToName.Keys.ToArray();
        }
        private static Uuid GetUuidFromNameDirect(string name)
        {
            if (name == null)
            {
                throw new System.ArgumentNullException("name");
            }
            // The TryGetValue result is ignored. On a miss, uuid keeps its default null, and that
            // is what is returned.
            NameToUuid.TryGetValue(name, out var uuid);
            return uuid;
        }
        /// <summary>
        /// Returns a new dictionary that includes the aliases. Its InvariantCulture comparer is
        /// case-sensitive, unlike NameToUuid, so "FITCmd" is found but "fitcmd" is not. Changes to
        /// the copy do not affect the table.
        /// </summary>
        public static IDictionary<string, Uuid> GetKnownUuids()
        {
            return new Dictionary<string, Uuid>(NameToUuid, StringComparer.InvariantCulture);
        }
    }
}
