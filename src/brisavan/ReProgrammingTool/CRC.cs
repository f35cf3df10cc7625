/*
 * Computes a 16-bit CRC over a byte array one bit at a time, without a lookup table.
 */
namespace ReProgrammingTool
{
    class CRC
    {
        private const int POLY_CRC16 = 0x1021;

        /// <summary>
        /// CRC-16 (多项式 0x1021, 高位在前, 无结果异或)。init 为上一段的结果时可连续计算多段
        /// </summary>
        /// <param name="data"></param>
        /// <param name="init"></param>
        /// <returns></returns>
        public int calcCRC_16(byte[] data, int init)
        {
            // Only the low 16 bits of init are used, and an empty array returns that masked value
            // unchanged.
            int crc = init & 0xFFFF;
            foreach (byte b in data)
            {
                // Shifting the byte into the high half of the register lets bit 15 be tested
                // first.
                crc ^= b << 8;
                for (int i = 0; i < 8; i++)
                {
                    if ((crc & 0x8000) != 0)
                        crc = ((crc << 1) ^ POLY_CRC16) & 0xFFFF;
                    else
                        crc = (crc << 1) & 0xFFFF;
                }
            }
            return crc;
        }
    }
}
