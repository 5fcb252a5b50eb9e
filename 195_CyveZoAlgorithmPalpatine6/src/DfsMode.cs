/*
 * Holds one named mode made of enable flags, a mode string and an adaption speed, and converts it
 * to and from a single line of seven semicolon-separated fields. ToString writes the fields in a
 * fixed order, and Parse splits, validates and rebuilds a DfsMode from that same order.
 * DfsModeSerializer passes both directions to the Ratatosk serializer interfaces so a mode can be
 * stored as text.
 */
using CyveZo.Ratatosk;
using System;

namespace CyveZo.Algorithm.Palpatine6
{

    public class DfsMode
    {
        public enum AdaptionSpeed { Fast, Medium, Slow };

        /// <summary>
        /// Parse splits on this character, and it must match the ';' in SettingsFormat so that
        /// ToString output splits back into the same fields.
        /// </summary>
        private const char Seperater = ';';
        private string SettingsFormat = "{0};";

        /// <summary>
        /// Music mode and init-free mode default to false, and adaption speed defaults to Slow.
        /// </summary>
        public DfsMode(string name, bool afxdfsEnable, bool afgcEnable, string afgcMode)
        {
            Initialize(name, afxdfsEnable, afgcEnable, afgcMode, false, false, AdaptionSpeed.Slow);
        }

        public DfsMode(string name, bool afxdfsEnable, bool afgcEnable, string afgcMode, bool musicMode, bool InitFreeMode, AdaptionSpeed afxAdaptionSpeed)
        {
            Initialize(name, afxdfsEnable, afgcEnable, afgcMode, musicMode, InitFreeMode, afxAdaptionSpeed);
        }

        private void Initialize(string name, bool afxdfsEnable, bool afgcEnable, string afgcMode, bool musicMode, bool InitFreeMode, AdaptionSpeed afxAdaptionSpeed)
        {
            this.Name = name;
            this.AfxdfsEnable = afxdfsEnable;
            this.AfgcEnable = afgcEnable;
            this.AfgcMode = afgcMode;
            this.MusicMode = musicMode;
            this.InitFreeMode = InitFreeMode;
            this.AfxdfsAdaptionSpeed = afxAdaptionSpeed;
        }

        #region Properties

        public string Name { get; set; }
        public bool AfxdfsEnable { get; set; }
        public bool AfgcEnable { get; set; }
        public string AfgcMode { get; set; }
        public bool MusicMode { get; set; }
        public bool InitFreeMode { get; set; }
        public AdaptionSpeed AfxdfsAdaptionSpeed { get; set; }

        #endregion

        /// <summary>
        /// Builds text such as "Quiet;True;False;Auto;False;False;Slow": flags print as True or
        /// False and the speed as its enum name. No separator follows the seventh field.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder result = new System.Text.StringBuilder();
            result.AppendFormat(SettingsFormat, this.Name);
            result.AppendFormat(SettingsFormat, this.AfxdfsEnable.ToString());
            result.AppendFormat(SettingsFormat, this.AfgcEnable.ToString());
            result.AppendFormat(SettingsFormat, this.AfgcMode);
            result.AppendFormat(SettingsFormat, this.MusicMode.ToString());
            result.AppendFormat(SettingsFormat, this.InitFreeMode.ToString());
            result.AppendFormat("{0}", this.AfxdfsAdaptionSpeed);

            return result.ToString();
        }

        /// <summary>
        /// Reverses ToString. A name or mode string that contains ';' splits into more than seven
        /// pieces and is rejected, so those two fields must not contain the separator if a mode is
        /// to round-trip. Null input throws at Split.
        /// </summary>
        public static DfsMode Parse(string dfsMode)
        {
            string[] strMode = dfsMode.Split(Seperater);

            if (strMode.Length != 7)
            {
                throw new System.ArgumentException("The Dfs mode must have 7 elements seperated with ';'");
            }

            // The flag is trimmed and compared case-sensitively with bool.ToString() text, so "
            // True " is accepted but "true" throws.
            if ((!strMode[1].Trim().Equals(true.ToString())) &&
                 (!strMode[1].Trim().Equals(false.ToString())))
            {
                throw new System.ArgumentException(
                    string.Format(
                    System.Globalization.CultureInfo.InvariantCulture,
                    "Element number two shall be {0} or {1}", false.ToString(), true.ToString()));
            }

            if ((!strMode[2].Trim().Equals(true.ToString())) &&
                 (!strMode[2].Trim().Equals(false.ToString())))
            {
                throw new System.ArgumentException(
                    string.Format(
                    System.Globalization.CultureInfo.InvariantCulture,
                    "Element number three shall be {0} or {1}", false.ToString(), true.ToString()));
            }

            if ((!strMode[4].Trim().Equals(true.ToString())) &&
                 (!strMode[4].Trim().Equals(false.ToString())))
            {
                throw new System.ArgumentException(
                    string.Format(
                    System.Globalization.CultureInfo.InvariantCulture,
                    "Element number four shall be {0} or {1}", false.ToString(), true.ToString()));
            }

            if ((!strMode[5].Trim().Equals(true.ToString())) &&
                 (!strMode[5].Trim().Equals(false.ToString())))
            {
                throw new System.ArgumentException(
                    string.Format(
                    System.Globalization.CultureInfo.InvariantCulture,
                    "Element number five shall be {0} or {1}", false.ToString(), true.ToString()));
            }

            // Enum.Parse is case-sensitive here and throws ArgumentException for an unknown name.
            // It also accepts a numeric string such as "2", which maps to Slow.
            AdaptionSpeed afxAdaptionSpeed = (AdaptionSpeed)System.Enum.Parse(typeof(AdaptionSpeed), strMode[6].Trim());

            // Fields are trimmed again. A flag that is not "True" becomes false, and after the
            // checks above that can only be "False".
            return new DfsMode(
                    strMode[0].Trim(),
                    (strMode[1].Trim().Equals(true.ToString()) ? true : false),
                    (strMode[2].Trim().Equals(true.ToString()) ? true : false),
                    strMode[3].Trim(),
                    (strMode[4].Trim().Equals(true.ToString()) ? true : false),
                    (strMode[5].Trim().Equals(true.ToString()) ? true : false),
                    afxAdaptionSpeed
                );
        }
    }


    public class DfsModeSerializer : ValueSerializer, IStringSerializer<DfsMode>
    {
        #region IStringSerializer<DfsMode> Members


        public DfsMode FromString(string text)
        {
            return DfsMode.Parse(text);
        }

        public string ToString(DfsMode instance)
        {
            return instance.ToString();
        }

        #endregion

        #region IValueSerializer Members

        public override object Deserialize(string text)
        {
            return FromString(text);
        }

        /// <summary>
        /// The cast throws InvalidCastException when the value is not a DfsMode. A null value
        /// passes the cast and then fails when ToString is called on it.
        /// </summary>
        public override string Serialize(object value)
        {
            return ToString((DfsMode)value);
        }
        #endregion
    }
}
