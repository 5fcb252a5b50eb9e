/*
 * Maps advertising data field classes and DataFieldType values to each other and to display names,
 * using two lookup tables built once in the static constructor. MapClassTypeToString chains the
 * class-to-type lookup with the type-to-name lookup. The generic overload forwards to the
 * Type-based one, so every path shares the same fallbacks to DataFieldType.Unknown and
 * UnknownDataFieldName.
 */
using System;
using System.Collections.Generic;
using Nibelung.Domain.DataTypes;

namespace Nibelung.Domain
{
    public static class DataFieldTypeMapper
    {
        public const string UnknownDataFieldName = "<Unknown Data Field>";

        private static readonly Dictionary<DataFieldType, string> TypeToString;
        private static readonly Dictionary<Type, DataFieldType> DataClassToDataFieldType;

        static DataFieldTypeMapper ()
        {
            // Keys are exact classes and the lookup does no inheritance matching, so a class
            // derived from one of these maps to Unknown.
            DataClassToDataFieldType = new Dictionary<Type, DataFieldType>
            {
                [typeof (FlagsDataType)] = DataFieldType.Flags,
                [typeof (ManufacturerSpecificDataType)] = DataFieldType.ManufacturerSpecificData,
                [typeof (ShortenedLocalNameDataType)] = DataFieldType.ShortenedLocalName,
                [typeof (CompleteLocalNameDataType)] = DataFieldType.CompleteLocalName,
                [typeof (CompleteUuid16DataType)] = DataFieldType.CompleteUuid16,
                [typeof (CompleteUuid32DataType)] = DataFieldType.CompleteUuid32,
                [typeof (CompleteUuid128DataType)] = DataFieldType.CompleteUuid128,
                [typeof (IncompleteUuid16DataType)] = DataFieldType.IncompleteUuid16,
                [typeof (IncompleteUuid32DataType)] = DataFieldType.IncompleteUuid32,
                [typeof (IncompleteUuid128DataType)] = DataFieldType.IncompleteUuid128,
                [typeof (TxPowerLevelDataType)] = DataFieldType.TxPowerLevel,
                [typeof (SlaveConnectionIntervalRangeDataType)] = DataFieldType.SlaveConnectionInterval,
                [typeof (AppearanceDataType)] = DataFieldType.Appearance,
                [typeof (LeSupportedFeaturesDataType)] = DataFieldType.LESupportedFeatures,
                [typeof (AdvertisingIntervalDataType)] = DataFieldType.AdvertisingInterval,
                [typeof (LeRoleDataType)] = DataFieldType.LERole,
                [typeof (LeDeviceAddressDataType)] = DataFieldType.LEBTDeviceAddress,
                [typeof (PublicTargetAddressDataType)] = DataFieldType.PublicTargetAddress,
                [typeof (RandomTargetAddressDataType)] = DataFieldType.RandomTargetAddress,
                [typeof (ServiceData16DataType)] = DataFieldType.ServiceDataUuid16,
                [typeof (ServiceData32DataType)] = DataFieldType.ServiceDataUuid32,
                [typeof (ServiceData128DataType)] = DataFieldType.ServiceDataUuid128,
                [typeof (ServiceSolicitation16DataType)] = DataFieldType.ServiceSolicitationUuid16,
                [typeof (ServiceSolicitation32DataType)] = DataFieldType.ServiceSolicitationUuid32,
                [typeof (ServiceSolicitation128DataType)] = DataFieldType.ServiceSolicitationUuid128,
                [typeof (UnknownDataType)] = DataFieldType.Unknown,
            };

            // The lambda handed to the helper rewrites names containing "Uuid", turning
            // "CompleteUuid16" into "CompleteUUID-16".
            TypeToString = CyveZo.Nibelung.Core.DictionaryHelpers.CreateDictionaryFromEnum<DataFieldType> (s => s.Replace ("Uuid", "UUID-"));
            // The Unknown entry is overwritten afterwards so that it shows the placeholder name
            // instead of whatever the helper produced.
            TypeToString[DataFieldType.Unknown] = UnknownDataFieldName;
        }

        public static string MapDataTypeToString (DataFieldType dataType)
        {
            // Any value that has no entry in the table gets the placeholder name instead of an
            // exception.
            if (TypeToString.TryGetValue (dataType, out string result))
            {
                return result;
            }

            return UnknownDataFieldName;
        }

        public static DataFieldType MapClassTypeToDataFieldType (Type classType)
        {
            if (classType == null)
            {
                throw new ArgumentNullException (nameof (classType));
            }

            // IsSubclassOf is false for BaseDataType itself, so passing that type throws here as
            // well.
            if (!classType.IsSubclassOf (typeof (BaseDataType)))
            {
                throw new ArgumentException ("classType '" + classType.Name + "' is not a sub-class of BaseDataType");
            }

            if (DataClassToDataFieldType.TryGetValue (classType, out DataFieldType result))
            {
                return result;
            }

            // A valid subclass that has no table entry is reported as Unknown instead of throwing.
            return DataFieldType.Unknown;
        }

        public static string MapClassTypeToString (Type classType)
        {
            // ArgumentNullException and ArgumentException from the class check propagate; only
            // unmapped subclasses end up as the placeholder name.
            return MapDataTypeToString (MapClassTypeToDataFieldType (classType));
        }

        public static DataFieldType MapClassTypeToDataFieldType<T> ()
            where T : BaseDataType
        {
            // The constraint admits BaseDataType itself, which the subclass check then rejects
            // with ArgumentException at run time.
            return MapClassTypeToDataFieldType (typeof (T));
        }
    }
}
