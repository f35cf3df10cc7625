/*
 * Converts between hexadecimal text, byte lists and integers, parses S1, S2 and S3 record lines
 * into HexData, and formats byte arrays as text or writes them to files. ParseSREFormat takes its
 * data and checksum bytes from StringToHexArr, and HexArrToStr builds digits through UIntToHexStr
 * and the shared hexChar table. The prefix-aware parsers return 0 on bad input, while
 * StringToHexArr(string) and ParseSREFormat let Convert exceptions escape.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Linq;

namespace ReProgrammingTool
{
    class HexUtil
    {
        /// <summary>
        /// Upper-case digits indexed by nibble value 0 to 15, used by UIntToHexStr.
        /// </summary>
        public static string[] hexChar = new string[] { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "A", "B", "C", "D", "E", "F" };

        /// <summary>
        /// 把十六进制字符串转换成字节数组。两个字母为一个字节
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static List<byte> StringToHexArr(string str)
        {
            List<byte> ret = new List<byte>();
            int len = str.Count();
            // Each pair of characters becomes one byte, with no prefix or separator allowed; an
            // odd-length string ends with a one-digit byte, so "ABC" gives 0xAB, 0x0C, and a
            // non-hex character makes Convert.ToByte throw.
            for (int i = 0; i < len; i += 2)
            {
                int sub = 2;
                if (i + 1 == len) // 最后只有一个数字，这单独转换
                {
                    sub = 1;
                }

                byte b = Convert.ToByte(str.Substring(i, sub), 16);
                ret.Add(b);
            }
            return ret;
        }

        /// <summary>
        /// 把指定分隔符分开的十六进制字符串转换成字节数组.适合连续赋值情况
        /// </summary>
        /// <param name="str"></param>
        /// <param name="separtor"></param>
        /// <returns></returns>
        public static List<byte> StringToHexArr(String str, Char separtor)
        {
            List<byte> ret = new List<byte>();
            string[] parts = str.Split(separtor);
            foreach (var item in parts)
            {
                // Empty pieces from adjacent or trailing separators are skipped, so "12,,34,"
                // split on ',' gives 0x12, 0x34; a piece that does not parse still adds a 0 byte
                // through HexStrToByte.
                if (item != "")
                {
                    ret.Add(HexStrToByte(item));
                }
            }
            return ret;
        }

        /// <summary>
        /// 将字节数组转为十进制数
        /// </summary>
        /// <param name="arr"></param>
        /// <returns></returns>
        public static ulong ArrayToNum(byte[] arr, bool isBigEndian)
        {
            // A little-endian array is reversed in place, so the caller's array is left reversed
            // after the call.
            if (!isBigEndian)
            {
                Array.Reverse(arr);
            }
            // Each byte is shifted in from the right: {0x12, 0x34} gives 0x1234 big-endian and
            // 0x3412 little-endian; past eight bytes the earliest bytes fall out of the 64-bit
            // result.
            return arr.Aggregate(0ul, (x, y) => (x << 8) | y);
        }

        /// <summary>
        /// 把十六进制串转换为无符号整数
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static UInt32 HexStrToUInt(string value)
        {
            // Whitespace and an optional 0x or 0X prefix are removed; text that is not hex and
            // values above 0xFFFFFFFF both return 0, the same as a real "0".
            value = value.Trim();
            if (value.StartsWith("0x") || value.StartsWith("0X"))
            {
                value = value.Substring(2);
            }
            try
            {
                return Convert.ToUInt32(value, 16);
            }
            catch
            {
                return 0;
            }
        }


        /// <summary>
        /// 把十六进制串转换为字节
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Byte HexStrToByte(string value)
        {
            // Values above 0xFF and text that is not hex return 0, so a failed piece cannot be
            // told apart from a real zero byte.
            if (value.StartsWith("0x") || value.StartsWith("0X"))
            {
                value = value.Substring(2);
            }
            try
            {
                return Convert.ToByte(value, 16);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 把16进制数组转换成字符串
        /// </summary>
        /// <param name="list"></param>
        /// <param name="space"></param>
        /// <returns></returns>
        public static string HexArrToStr(List<Byte> list, bool space, bool newLine)
        {
            StringBuilder sb = new StringBuilder();
            for (var i = 0; i < list.Count(); i++)
            {
                var item = list[i];
                // For values below 0x100, UIntToHexStr yields exactly two upper-case digits, so
                // [0x0A, 0xFF] with space set gives "0A FF".
                sb.Append(UIntToHexStr(item));
                if (space && i != (list.Count() - 1)) // 最后的数据不加空格
                {
                    sb.Append(" ");
                }
            }
            if (newLine)
            {
                sb.AppendLine();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Only S1, S2 and S3 records are parsed, with 2, 3 and 4 address bytes; any other record
        /// type returns null.
        /// </summary>
        public static HexData ParseSREFormat(String line)
        {
            // S1 1C和S2 1C，因此需要提前判断，如果出错则失败        
            int addrlen = 0;
            string s_str = line.Substring(0, 2);
            if (s_str == "S1") addrlen = 2;
            else if (s_str == "S2") addrlen = 3;
            else if (s_str == "S3") addrlen = 4;
            else return null;
            HexData ret = new HexData();

            String len = line.Substring(2, 2);
            String beginAddr = line.Substring(4, addrlen * 2);
            List<byte> arrys = HexUtil.StringToHexArr(line.Substring(4 + addrlen * 2));

            ret.len = Convert.ToByte(len, 16);
            // The count byte covers address, data and checksum: "S113 0000 ..." has 0x13 = 19,
            // minus 2 address bytes and 1 checksum byte, leaving 16 data bytes.
            ret.len -= (addrlen + 1); //减去哨兵数减去校验数
            ret.beginAddr = Convert.ToUInt32(beginAddr, 16);
            // The last parsed byte is the checksum; it is stored as read and removed from the list
            // before the list becomes the data.
            ret.chksum = arrys[arrys.Count - 1];
            arrys.RemoveAt(arrys.Count - 1);
            ret.data = arrys;
            return ret;
        }

        /// <summary>
        /// return hex string of the bytes needed for digit
        /// 0000 0001 => 1 byte
        /// 0000 1000 0000 0000 => 2 byte
        /// </summary>        
        public static string UIntToHexStr(uint digit)
        {
            StringBuilder sb = new StringBuilder();
            List<uint> list = new List<uint>();
            if (digit > 0xffffffff)
            {
                return sb.ToString();
            }
            // Only as many whole bytes as the value needs are emitted, each as two digits: 5 gives
            // "05", 0x1234 gives "1234", and 0x10000 gives "010000".
            if (digit >= 0x1000000)
            {
                list.Add(digit >> 24);
                list.Add((digit >> 16) & 0xff);
                list.Add((digit >> 8) & 0xff);
                list.Add(digit & 0xff);
            }
            else if (digit >= 0x10000)
            {
                list.Add(digit >> 16);
                list.Add((digit >> 8) & 0xff);
                list.Add(digit & 0xff);
            }
            else if (digit >= 0x100)
            {
                list.Add(digit >> 8);
                list.Add(digit & 0xff);
            }
            else if (digit < 0x100)
            {
                list.Add(digit);
            }
            else
            {
                return sb.ToString();
            }

            foreach (var item in list)
            {
                // Values below 0x10 get a leading "0", so every byte contributes two characters.
                if (item < 0x10)
                {
                    sb.Append("0");
                    sb.Append(hexChar[item]);
                }
                else
                {
                    sb.Append(hexChar[item >> 4]);
                    sb.Append(hexChar[item & 0xF]);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 十六进制输出内存内容
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string ShowArry(string loc, byte[] data)
        {
            string info = loc + ":";
            for (int i = 0; i < data.Count(); i++)
            {
                // {0,2:X} pads a single digit with a space rather than a zero, so 5 shows as " 5".
                info += String.Format("{0,2:X} ", data[i]);
                // After every 32 bytes a newline is added, indented by the length of loc plus one
                // so the next row starts under the first byte after the colon.
                if ((i + 1) % 32 == 0)
                {
                    info += "\n";
                    for (int j = 0; j < loc.Count(); j++)
                    {
                        info += " ";
                    }
                    info += " ";
                }
            }
            return info;
        }

        public static string ShowArrayToHexString(byte[] data, int cret = 32)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < data.Count(); i++)
            {
                // X2 zero-pads each byte to two digits with no separator, and a newline follows
                // every cret bytes; cret must be non-zero or the modulo throws.
                sb.AppendFormat("{0,2:X2}", data[i]);
                // 指定数字时换行显示
                if ((i + 1) % cret == 0)
                {
                    sb.Append("\n");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 输出字节数组到TXT,python格式
        /// </summary>
        /// <param name="path"></param>
        /// <param name="inputData"></param>
        public static void OutputLogFile_Python(string path, byte[] inputData)
        {
            List<string> destData = new List<string>();
            StringBuilder sb = new StringBuilder();
            sb.Append("[");
            foreach (byte b in inputData)
            {
                // Values are written in decimal, each followed by ", ", so {1, 2} becomes "[1, 2,
                // ]" on one line and an empty array gives "[]".
                sb.AppendFormat("{0}, ", b);
            }
            sb.Append("]");
            destData.Add(sb.ToString());
            File.WriteAllLines(path, destData.ToArray());
        }

        /// <summary>
        /// 输出字节数组到TXT,CS格式,每32个字符换行
        /// </summary>
        /// <param name="path"></param>
        /// <param name="inputData"></param>
        public static void OutputLogFile_CS(string path, byte[] inputData)
        {
            List<string> destData = new List<string>();
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < inputData.Length; i++)
            {
                // A row is flushed before every 32nd byte and after the last byte, so each line
                // holds up to 32 decimal values, each followed by a space; an empty array writes
                // an empty file.
                if (i % 32 == 0 && i != 0)
                {
                    destData.Add(sb.ToString());
                    sb.Clear();
                }
                sb.Append(inputData[i]);
                sb.Append(" ");
                if (i == inputData.Length - 1)
                {
                    destData.Add(sb.ToString());
                    sb.Clear();
                }
            }
            File.WriteAllLines(path, destData);
        }
    }
}
