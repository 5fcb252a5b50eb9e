/*
 * Holds three ear piece settings as bytes and packs them into a three-byte array in a fixed order:
 * vent configuration, tube length, then dome size.
 */
namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    public class EarPieceConfiguration
    {
        #region Public Fields

        public byte VentConfiguration;

        public byte TubeLength;

        public byte DomeSize;

        #endregion Public Fields

        #region Internal Methods

        internal byte[] ToByteArray()
        {
            return new byte[]
                   {
                       this.VentConfiguration, this.TubeLength, this.DomeSize
                   };
        }

        #endregion Internal Methods
    }
}
