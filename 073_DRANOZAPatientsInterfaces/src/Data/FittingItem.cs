/*
 * Holds one stored fitting record as gzip-compressed bytes with its kind in DataType;
 * GetParsedData unzips Data to UTF-8 text and picks the FittingData subclass to deserialize it
 * into by that kind, returning null for kinds it does not map or text without the expected root
 * element.
 */
using DRANOZA.Patients.Interfaces.Data.Serialization.Product;
using System.IO.Compression;
using System.IO;
using System.Text;
using DRANOZA.Patients.Interfaces.Data.Serialization.ADL;

namespace DRANOZA.Patients.Interfaces.Data
{
    /// <summary>
    /// As our FittingData cannot fulfill the requirement about the limitation of parameters of constructor, we define this class to do what FittingData do.
    /// </summary>
    public abstract class FittingItem
    {
        public DataType DataType { get; set; }
        public int Id { get; set; }
        public int SessionId { get; set; }
        public DateTime CreateDate { get; set; }
        public string Display { get; set; }
        public byte[] Data { get; set; }

        public async Task<FittingData> GetParsedData()
        {
            var xml = await DataToString();
            // Left and right fittings first try the ActiveProduct layout and fall back to the
            // legacy Product layout when no ActiveProduct root is found; the cast gives both
            // operands of ?? the common base type.
            return DataType switch
            {
                DataType.LeftFitting => FittingData.FromXml<Serialization.Product.FittedProductData>(xml) ??
                                        (FittingData)FittingData.FromXml<Serialization.Product.LegacyFittedProduct>(xml),
                DataType.RightFitting => FittingData.FromXml<Serialization.Product.FittedProductData>(xml) ??
                                         (FittingData)FittingData.FromXml<Serialization.Product.LegacyFittedProduct>(xml),
                DataType.Questionaire => FittingData.FromXml<QuestionnaireData>(xml),
                DataType.Journal => FittingData.FromXml<JournalData>(xml),
                DataType.Other => FittingData.FromXml<OtherData>(xml),
                _ => null,
            };
        }

        private Task<string> DataToString()
        {
            return DecompressFromGZipBytes(Data);
        }

        public async Task<string> DecompressFromGZipBytes(byte[] data)
        {
            // Missing data becomes empty text, which holds no root name, so GetParsedData returns
            // null instead of throwing.
            if (data == null)
            {
                return string.Empty;
            }

            using (var inputStream = new MemoryStream(data))
            using (GZipStream gzip = new GZipStream(inputStream, CompressionMode.Decompress))
            using (var reader = new StreamReader(gzip, Encoding.UTF8))
            {
                return await reader.ReadToEndAsync();
            }
        }
    }
}
