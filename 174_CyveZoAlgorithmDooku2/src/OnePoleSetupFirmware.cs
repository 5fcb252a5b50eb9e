/*
 * Builds four 16-bit setup words for a one-pole filter from the coefficient count, the input delay
 * and the buffer module base value.
 */
namespace CyveZo.Algorithm.Dooku2
{
  public class OnePoleSetupFirmware
  {
    public int NumberOfCoefficients;

    // Currently not possible to have a non-expanded sample rate
    public int InputDelay;

    public FirmwareBufferModule InputBufferModule;

    public short[] SymbolValue
    {
      get
      {
        // Parses as 0xFFF & ((-InputDelay)+1), which gives a 12-bit wrapped offset; for example,
        // InputDelay 3 gives 0xFFF & -2 = 0xFFE.
        int address = 0xFFF & -InputDelay+1;
        return new []
               {
                 (short)((int) InputBufferModule + address),                 
                 (short)((int) InputBufferModule + NumberOfCoefficients + 4),                 
                 (short)(0xFFF & -NumberOfCoefficients-2),
                 (short)(NumberOfCoefficients/2),
               };
      }
    }
  }
}
