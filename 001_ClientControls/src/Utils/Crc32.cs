/*
 * Computes a running CRC-32. The lookup table is built once per process and turns each byte into
 * one table step. Value reads the checksum so far without ending the run, and Reset starts a new
 * one.
 */
namespace Client.Controls.Utils
{
    /// <summary>
    /// CRC-32 (polynomial 0xEDB88320), fed in blocks.
    /// </summary>
    public class Crc32
    {
        private static readonly uint[] Table = CreateTable();
        private uint crc = 0xFFFFFFFF;

        private static uint[] CreateTable()
        {
            uint[] table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++)
                {
                    // Reflected bit-at-a-time division: shift right, and XOR in the polynomial
                    // whenever the bit shifted out was 1.
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
                table[i] = c;
            }
            return table;
        }

        public long Value
        {
            get { return crc ^ 0xFFFFFFFF; }
        }

        public void Reset()
        {
            crc = 0xFFFFFFFF;
        }

        public void Update(byte[] buffer)
        {
            foreach (byte b in buffer)
            {
                crc = Table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
        }
    }
}
