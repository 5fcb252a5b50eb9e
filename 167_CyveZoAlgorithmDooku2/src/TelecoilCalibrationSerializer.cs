/*
 * Converts TelecoilCalibration values to and from hex text, where each byte is two hex digits with
 * no separators. FromString reads the text two characters at a time into bytes and passes them to
 * DeSerialization; ToString takes the bytes from Serialization and removes the dashes BitConverter
 * puts between them. Deserialize and Serialize route the ValueSerializer entry points to these two
 * methods.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Core;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Numeric;

namespace CyveZo.Algorithm.Dooku2
{
	/// <summary>
	/// HexStringのシリアライザー
	/// </summary>
	public class TelecoilCalibrationSerializer : ValueSerializer, IStringSerializer<TelecoilCalibration>
	{
		#region string と telecoilcalibration変換

		/// <summary>
		/// stringからtelecoilcalibration
		/// </summary>
		/// <param name="text">hex文字列</param>
		/// <returns>telecoilcalibration</returns>
		public TelecoilCalibration FromString(string text)
		{
			//システムで文字列をbyte列に変換
			Collection<byte> values = new Collection<byte>();
			int valueCounter = 0;
			int valueBase = 0;
			// Integer division drops an odd trailing character, so "ABC" gives 3/2 = 1 byte, 0xAB,
			// and empty text gives no bytes.
			while (valueCounter < text.Length/2)
			{
				// valueBase stays at twice valueCounter, so each pass reads the next pair; a
				// non-hex pair makes Byte.Parse throw FormatException.
				values.Add(Byte.Parse(text.Substring(valueBase, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
				valueCounter++;
				valueBase += 2;
			}

			//telecoilcalibrationに逆シリアル化
			TelecoilCalibration telecoilCalibration = new TelecoilCalibration();
			// Bytes arrive in the same order ToString wrote them.
			telecoilCalibration.DeSerialization(values.ToArray());

			//結果を返す
			return telecoilCalibration;
        }

		/// <summary>
		/// telecoilcalibrationからシリアル化された文字列
		/// </summary>
		/// <param name="instance">シリアライズ含むtelecoilcalibrationが格納してるインスタンス</param>
		public string ToString(TelecoilCalibration instance)
		{
			//シリアル化して、string型に変換
			return BitConverter.ToString(instance.Serialization()).Replace("-", "");
		}

        #endregion string と telecoilcalibration変換

        #region シリアライザー独自の継承

        /// <summary>
        /// 文字型からインスタンスを作成
        /// </summary>
        /// <param name="text">hex文字列</param>
        /// <returns>シリアライズされたインスタンス</returns>
        public override object Deserialize(string text)
        {
            return FromString(text);
        }

        /// <summary>
        /// 値からシリアル化された文字を作成
        /// </summary>
        /// <param name="value">シリアル化するインスタンスを格納してるTelecoilCalibration</param>
        /// <returns>シリアル化された文字</returns>
        public override string Serialize(object value)
        {
            // Any value that is not a TelecoilCalibration makes the cast throw
            // InvalidCastException.
            return ToString((TelecoilCalibration)value);
        }

        #endregion シリアライザー独自の継承
	};
}
