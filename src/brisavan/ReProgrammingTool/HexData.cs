/*
 * Holds one parsed S-record: its start address, data byte count, data bytes and checksum byte, all
 * zero or empty when newly constructed.
 */
using System.Collections.Generic;

namespace ReProgrammingTool
{
    public class HexData
    {
        public uint beginAddr;
        public int len;
        public List<byte> data;
        public int chksum;

        public HexData()
        {
            beginAddr = 0;
            len = 0;
            data = new List<byte>();
            chksum = 0;
        }
    }
}
