/*
 * Turns a firmware object into an encrypted CLF file and back. Convert builds an XML tree of the
 * firmware's header attributes, certificate, symbols and code and data blocks, then writes it
 * through an AES encryptor. The static Decrypt undoes that encryption for the reading side. Both
 * methods set the same key and IV, so a change to one must be made in the other as well, or saved
 * files will no longer load.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace CyveZo.Ratatosk
{
	internal class ClfConverter : FirmwareConverter
	{
		internal ClfConverter()
		{
			SupportedConversion = FirmwareConversion.Clf;
		}

		/// <summary>
		/// Returns the absolute path of the written file. A null Certificate adds nothing to the
		/// tree, because LINQ to XML skips null content. A null ElfVersion is written as "0.0".
		/// EntryPoint is written in hex padded to at least five digits, so 4096 becomes "0x01000".
		/// </summary>
		internal override string Convert(Firmware fw, string outPath = null)
		{
			XElement xml = new XElement("Firmware",
				new XAttribute("Name", fw.Name),
				new XAttribute("ProcessorType", fw.ProcessorType.ToString()),
				new XAttribute("EntryPoint", "0x" + fw.EntryPoint.ToString("x5")),
				new XAttribute("ElfVersion", (fw.ElfVersion ?? new Version()).ToString()),
				new XAttribute("OriginalPath", fw.Path),
				fw.Certificate?.ToXml(),
				VariableSymbol.Serialize(fw.Variables),
				FunctionSymbol.Serialize(fw.Functions),
				MemoryBlock.Serialize(fw.GetCodeAndData()));
			string outFile = GetOutputFilePath(fw.Path, outPath, ".clf");
			// Any existing output file is deleted first. If that delete fails for I/O or
			// permission reasons, the error surfaces as a FirmwareException with the original as
			// its inner exception.
			if (File.Exists(outFile))
			{
				try
				{
					File.Delete(outFile);
				}
				catch (IOException ex)
				{
					throw new FirmwareException("The specified file already exists and cannot be deleted.", ex);
				}
				catch (UnauthorizedAccessException ex)
				{
					throw new FirmwareException("The specified file already exists and cannot be deleted.", ex);
				}
			}
			using (FileStream outStream = new FileStream(outFile, FileMode.Create, FileAccess.Write))
			{
				using (Aes encryptionService = Aes.Create())
				{
					encryptionService.Key = GN;
					encryptionService.IV = new byte[16];
					ICryptoTransform transform = encryptionService.CreateEncryptor();
					// The using blocks close from the inside out. The writer therefore flushes
					// into the CryptoStream before the CryptoStream writes its final padded block
					// to the file.
					using (CryptoStream csWriter = new CryptoStream(outStream, transform, CryptoStreamMode.Write))
					{
						using (StreamWriter sWriter = new StreamWriter(csWriter))
						{
							string xmlString = xml.ToString(SaveOptions.DisableFormatting);
							sWriter.Write(xmlString);
						}
					}
				}
			}
			return Path.GetFullPath(outFile);
		}

		/// <summary>
		/// Static method available for decrypting files that are encrypted using this service.
		/// </summary>
		/// <param name="inputStream">inputStream to be decrypted</param>
		/// <returns>Memory stream of the decrypted file</returns>
		internal static Stream Decrypt(Stream inputStream)
		{
			using (Aes decryptionService = Aes.Create())
			{
				decryptionService.Key = GN;
				decryptionService.IV = new byte[16];
				ICryptoTransform decryptor = decryptionService.CreateDecryptor();
				using (CryptoStream csReader = new CryptoStream(inputStream, decryptor, CryptoStreamMode.Read))
				{
					using (StreamReader sReader = new StreamReader(csReader))
					{
						string decryptedFirmware = sReader.ReadToEnd();
						return new MemoryStream(Encoding.UTF8.GetBytes(decryptedFirmware));
					}
				}
			}
		}
	}
}
