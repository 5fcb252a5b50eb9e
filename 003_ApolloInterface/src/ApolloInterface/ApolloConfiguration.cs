/*
 * Holds a start address, a size, and byte counts per address and per word, all set once in the
 * constructor. ToString prints address and size as four-digit uppercase hex, so address 32 shows
 * as 0x0020.
 */
namespace ApolloInterface
{
  public class ApolloConfiguration
  {
    public ApolloConfiguration(short address, short size, byte bytesPerAddress, byte bytesPerWord)
    {
      this.address = address;
      this.size = size;
      this.bytesPerAddress = bytesPerAddress;
      this.bytesPerWord = bytesPerWord;
    }

    public short address { get; private set; }

    public short size { get; private set; }

    public byte bytesPerAddress { get; private set; }

    public byte bytesPerWord { get; private set; }

    public override string ToString()
    {
      return "Start address: 0x" + address.ToString("X4") + ", Size: 0x" + size.ToString("X4") + ", Bytes per address: " + bytesPerAddress + ", Bytes per word: " + bytesPerWord;
    }
  }
}
