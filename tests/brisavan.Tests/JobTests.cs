/*
 * End-to-end tests that run the program's entry point on generated input and then inspect the
 * files it writes. Each test gets its own temporary working directory from the constructor. It
 * writes an S-record image with WriteS19 and Rec and a configuration with Run, then reads the
 * console reply that Start captures. ReadS19 parses output images and checks each record's count
 * and checksum, and Bytes pulls runs of addresses from the result. Most tests edit BaseIni by
 * appending lines or replacing exact substrings, while the last test drives ConfigurationUTIP
 * directly and compares states as JSON.
 */
using ReProgrammingTool.UTIP;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;

// the program reads and writes relative to the working directory
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace brisavan.Tests
{
    /// <summary>
    /// xUnit creates and disposes an instance around each test, so every test starts in an empty
    /// directory of its own and leaves nothing behind.
    /// </summary>
    public class JobTests : IDisposable
    {
        /// <summary>
        /// Tests replace exact substrings of this text, and string.Replace returns the text
        /// unchanged when the substring is absent, so rewording a line here can silently turn a
        /// case into a run of the unmodified config.
        /// </summary>
        private const string BaseIni =
            "INIT -r=0x1000-0x10FF\n" +
            "LOAD app.s19\n" +
            "FILL skip -r=0x10F0-0x10F1 -op=0xFF\n" +
            "SECTION 'all' -r=0x1000-0x10FF\n" +
            "CRCSUM CRC16 I -r=all -w=0x10E0 -i=0x10F0\n" +
            "save 'out.s19' MOTO16 -r=all\n";

        /// <summary>
        /// S0 header and S9 trailer with count 03, address 0000 and checksum 0xFF - 0x03 = 0xFC;
        /// the save tests expect output to begin and end with exactly these lines.
        /// </summary>
        private const string Head = "S0030000FC";
        private const string Tail = "S9030000FC";

        /// <summary>
        /// The working directory is process-wide state, which is why the assembly turns off
        /// parallel test runs; this value is restored in Dispose.
        /// </summary>
        private readonly string oldDir;
        private readonly string dir;

        public JobTests()
        {
            oldDir = Directory.GetCurrentDirectory();
            dir = Path.Combine(Path.GetTempPath(), "brisavan_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Directory.SetCurrentDirectory(dir);
        }

        public void Dispose()
        {
            // Switching back first means the temporary directory is no longer the working
            // directory when it is deleted recursively.
            Directory.SetCurrentDirectory(oldDir);
            Directory.Delete(dir, true);
        }

        // address bytes of an S1/S2/S3 record: 2/3/4
        private static int AddrLen(string type)
        {
            // Reads the record digit from the second character, so "S1" gives 1 + 1 = 2 and "S3"
            // gives 4; ReadS19 passes a whole line, which begins with the same two characters.
            return type[1] - '0' + 1;
        }

        // one S-record line with its checksum
        private static string Rec(string type, uint addr, params byte[] data)
        {
            int addrLen = AddrLen(type);
            // The count byte covers address, data and checksum: four data bytes at an S1 address
            // give 4 + 2 + 1 = 7.
            List<byte> body = new List<byte> { (byte)(data.Length + addrLen + 1) };
            // Address bytes go high byte first, so 0x1010 becomes 10 10.
            for (int i = addrLen - 1; i >= 0; i--)
                body.Add((byte)(addr >> (8 * i)));
            body.AddRange(data);
            // The checksum is the one's complement of the low byte of the sum of count, address
            // and data; for S1 07 1010 01020304 the sum is 0x31, giving 0xCE. Subtraction binds
            // tighter than &, so the mask applies to the difference.
            return type + Convert.ToHexString(body.ToArray()) + (0xFF - body.Sum(b => b) & 0xFF).ToString("X2");
        }

        private static void WriteS19(string file, params string[] records)
        {
            File.WriteAllLines(file, new[] { Head }.Concat(records).Concat(new[] { Tail }));
        }

        private static string Start(params string[] args)
        {
            // The finally block restores the console even when the entry point throws, which
            // Invoke reports as a TargetInvocationException.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                typeof(ConfigurationUTIP).Assembly.EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(console);
            }
            // Trimming drops the trailing newline so replies compare as plain strings.
            return output.ToString().Trim();
        }

        private static string Run(string ini)
        {
            // The config always has the same name, so a second Run in one test replaces it.
            File.WriteAllText("utip_info.ini", ini);
            return Start("utip_info.ini");
        }

        // address -> byte of every S1/S2/S3 record, each checked for its length and checksum
        private static Dictionary<uint, byte> ReadS19(string file)
        {
            Dictionary<uint, byte> image = new Dictionary<uint, byte>();
            // Keeps only S1, S2 and S3 data records by their second character, skipping the S0 and
            // S9 lines.
            foreach (string line in File.ReadAllLines(file).Where(l => "123".Contains(l[1])))
            {
                byte[] body = Convert.FromHexString(line.Substring(2));
                int addrLen = AddrLen(line);
                Assert.Equal(body.Length - 1, body[0]);
                // Count, address, data and checksum must sum to 0xFF in their low byte, the
                // inverse of what Rec computes.
                Assert.Equal(0xFF, body.Sum(b => b) & 0xFF);
                uint addr = body.Skip(1).Take(addrLen).Aggregate(0u, (a, b) => a << 8 | b);
                // Data runs from after the address to before the checksum; a later record for the
                // same address overwrites the earlier byte.
                for (int i = addrLen + 1; i < body.Length - 1; i++)
                    image[addr++] = body[i];
            }
            return image;
        }

        private static byte[] Bytes(Dictionary<uint, byte> image, uint addr, int count)
        {
            // Indexing throws KeyNotFoundException for any missing address, so these checks also
            // prove the bytes were written.
            return Enumerable.Range(0, count).Select(i => image[addr + (uint)i]).ToArray();
        }

        /// <summary>
        /// Loaded bytes 1 to 4 sit at 0x1010-0x1013. The skip fill keeps them and lays AA BB from
        /// the range start, so 0x1014 is AA again. The overwrite fill then sets 0x1011 to 0x55, and
        /// 0x1020, outside every fill and the loaded data, is expected to read 0xFF.
        /// </summary>
        [Fact]
        public void ImageBuild_SkipFillUnderS19_OverwriteFillOverIt()
        {
            WriteS19("app.s19", Rec("S1", 0x1010, 1, 2, 3, 4));
            string result = Run(BaseIni +
                "FILL skip -r=0x1000-0x101F -op=0xAA,0xBB\n" +
                "FILL overwrite -r=0x1011-0x1011 -op=0x55\n");

            Assert.Equal("UTIP_SUCCESS", result);
            Dictionary<uint, byte> image = ReadS19("out.s19");
            Assert.Equal(new byte[] { 0xAA, 0xBB, 0xAA }, Bytes(image, 0x1000, 3));
            Assert.Equal(new byte[] { 1, 0x55, 3, 4, 0xAA, 0xBB }, Bytes(image, 0x1010, 6));
            Assert.Equal(new byte[] { 0xFF, 0xFF }, Bytes(image, 0x1020, 2));
        }

        /// <summary>
        /// Each descriptor holds begin and end as four bytes each, big-endian for M and
        /// little-endian for I, here 0x1000 to 0x1003. A zero byte at offset 8 receives the key.
        /// </summary>
        [Theory]
        [InlineData("M", "0000100000001003")]
        [InlineData("I", "0010000003100000")]
        public void Encrypt_XorsNamedRange_WritesKey_RefusesEncryptedImage(string endian, string range)
        {
            WriteS19("app.s19", Rec("S1", 0x1000, 1, 2, 3, 4, 5),
                Rec("S1", 0x1080, Convert.FromHexString(range + "00")),
                Rec("S1", 0x1090, Convert.FromHexString(range + "00")));
            string ini = BaseIni + "ENCRYPT (0x5A, 0x1080, '" + endian + "')\n" +
                "ENCRYPT (0x0F, 0x1090, '" + endian + "')\n";

            Assert.Equal("UTIP_SUCCESS", Run(ini));
            Dictionary<uint, byte> image = ReadS19("out.s19");
            // Both keys apply to the same range: 0x01 ^ 0x5A ^ 0x0F = 0x54, and 0x1004 lies past
            // the inclusive end, so 5 stays.
            Assert.Equal(new byte[] { 0x54, 0x57, 0x56, 0x51, 5 }, Bytes(image, 0x1000, 5));
            Assert.Equal(0x5A, image[0x1088]);
            Assert.Equal(0x0F, image[0x1098]);

            // Loading the produced image again with the same config must return UTIP_FAIL 7; here
            // out.s19 is both input and output.
            Assert.Equal("UTIP_FAIL 7", Run(ini.Replace("LOAD app.s19", "LOAD out.s19")));
        }

        /// <summary>
        /// The 12-byte block is a two-byte CRC, a two-byte area count, then four-byte begin and end
        /// addresses in the given endianness; for I, B129 is 0x29B1, count 1, then 0x1000 and
        /// 0x1008.
        /// </summary>
        [Theory]
        [InlineData("I", "B12901000010000008100000")]
        [InlineData("M", "29B100010000100000001008")]
        public void CrcSum_WritesCrc16CountAndAreas(string endian, string block)
        {
            WriteS19("app.s19", Rec("S1", 0x1000, "123456789".Select(c => (byte)c).ToArray()));
            // The section 'num' is appended after the CRCSUM line that names it.
            string result = Run(BaseIni
                .Replace("CRCSUM CRC16 I -r=all", "CRCSUM CRC16 " + endian + " -r=num") +
                "SECTION 'num' -r=0x1000-0x1008\n");

            Assert.Equal("UTIP_SUCCESS", result);
            Assert.Equal(block, Convert.ToHexString(Bytes(ReadS19("out.s19"), 0x10E0, 12)));
        }

        [Fact]
        public void SigInfoCheck_WritesBlockAndSigningToolIni()
        {
            WriteS19("app.s19", Rec("S1", 0x1000, 1));
            string result = Run(BaseIni +
                "SECTION 'signature' -r=0x10C0-0x10DF\n" +
                "SIGINFOCHECK M -r=0x1000-0x100F, 0x1020-0x102F -w=0x1080\n");

            Assert.Equal("UTIP_SUCCESS", result);
            // Area count 2 as four big-endian bytes, then each area's begin and end, 20 bytes in
            // all.
            Assert.Equal("00000002000010000000100F000010200000102F",
                Convert.ToHexString(Bytes(ReadS19("out.s19"), 0x1080, 20)));
            // The side file takes the firmware name from the save line and the signature offset
            // from the start of the 'signature' section.
            string[] ini = File.ReadAllLines("aSIMs_sample_ini.ini");
            Assert.Contains("Firmware_INFO.FirmwareFileName=out.s19", ini);
            Assert.Contains("Signature.1=0x1000-0x100F, 0x1020-0x102F", ini);
            Assert.Contains("Signature.1.StartOffset = 0x10C0", ini);
        }

        [Theory]
        [InlineData("MOTO16", "S1")]
        [InlineData("MOTO24", "S2")]
        [InlineData("MOTO32", "S3")]
        public void SaveMoto_WritesRecordsOfFormatBetweenHeadAndTail(string format, string type)
        {
            WriteS19("app.s19", Rec("S1", 0x1048, 7, 8));
            // a file name holding keywords, a dash and a space; sections merged over two INIT areas
            string result = Run(BaseIni.Replace("'out.s19' MOTO16 -r=all", "'Downloads/init-v2 save.s19' " + format + " -r=hi, lo")
                .Replace("INIT -r=0x1000-0x10FF", "INIT -r=0x1000-0x101F\nINIT -r=0x1020-0x10FF") +
                "SECTION 'lo' -r=0x1000-0x101F\n" +
                "SECTION 'hi' -r=0x1020-0x104F\n");

            Assert.Equal("UTIP_SUCCESS", result);
            // The test never creates the Downloads subdirectory, so this read depends on the run
            // having produced it.
            string[] lines = File.ReadAllLines("Downloads/init-v2 save.s19");
            Assert.Equal(5, lines.Length);
            Assert.Equal(Head, lines[0]);
            Assert.All(lines.Skip(1).Take(3), l => Assert.StartsWith(type, l));
            Assert.Equal(Tail, lines[4]);
            // data bytes per record: count less the address and the checksum
            Assert.Equal(new[] { 32, 32, 16 }, lines.Skip(1).Take(3).Select(l => Convert.ToInt32(l.Substring(2, 2), 16) - AddrLen(type) - 1));
            Dictionary<uint, byte> image = ReadS19("Downloads/init-v2 save.s19");
            // 0x1000-0x104F is 80 bytes, split 32, 32, 16; in read order the keys show ascending,
            // gapless output across both INIT areas although the sections are listed as hi, lo.
            Assert.Equal(Enumerable.Range(0x1000, 0x50).Select(a => (uint)a), image.Keys);
            Assert.Equal(new byte[] { 0xFF, 7, 8, 0xFF }, Bytes(image, 0x1047, 4));
        }

        [Fact]
        public void SaveIntel32_WritesBankRecordsAcross64KiB()
        {
            // The data straddles the 64 KiB boundary: 1 2 at 0xFFFE as S1 and 3 4 at 0x10000 as
            // S2. The two INIT areas total 32 bytes, so two 16-byte data records are expected.
            WriteS19("app.s19", Rec("S1", 0xFFFE, 1, 2), Rec("S2", 0x10000, 3, 4));
            string result = Run(
                "INIT -r=0xFFF0-0xFFF7\n" +
                "INIT -r=0xFFF8-0x1000F\n" +
                "LOAD app.s19\n" +
                "FILL skip -r=0xFFF0-0xFFF1 -op=0xFF\n" +
                "SECTION 'all' -r=0xFFF0-0x1000F\n" +
                "CRCSUM CRC16 I -r=all -w=0x10004 -i=0xFFF0\n" +
                "save 'out.hex' INTEL32 -r=all\n");

            Assert.Equal("UTIP_SUCCESS", result);
            string[] lines = File.ReadAllLines("out.hex");
            // Intel HEX checksums make all bytes after the colon sum to 0 in their low byte,
            // unlike the 0xFF of S-records.
            Assert.All(lines, l => Assert.Equal(0, Convert.FromHexString(l.Substring(1)).Sum(b => b) & 0xFF));
            Assert.Equal(5, lines.Length);
            // Extended linear address record setting the upper address bits to 0x0000: 0x02 + 0x04
            // = 6 and 0x100 - 6 = 0xFA.
            Assert.Equal(":020000040000FA", lines[0]);
            Assert.StartsWith(":10FFF000FFFF", lines[1]);
            Assert.EndsWith("0102", lines[1].Substring(0, lines[1].Length - 2));
            // The upper bits switch to 0x0001 before the data at 0x10000, which the next record
            // then writes at offset 0000.
            Assert.Equal(":020000040001F9", lines[2]);
            Assert.StartsWith(":100000000304", lines[3]);
            Assert.Equal(":00000001FF", lines[4]);
        }

        /// <summary>
        /// Each case replaces an exact substring of BaseIni, and an empty replacement deletes a
        /// line. Addresses in the messages are lowercase without leading zeros. The fill-area cases
        /// reach past INIT below with skip and above with overwrite.
        /// </summary>
        [Theory]
        [InlineData("INIT -r=0x1000-0x10FF\n", "", "UTIP_FAIL 3 :No INIT data.")]
        [InlineData("FILL skip -r=0x10F0-0x10F1 -op=0xFF\n", "", "UTIP_FAIL 3 :No Fill data.")]
        [InlineData("SECTION 'all' -r=0x1000-0x10FF\n", "", "UTIP_FAIL 3 :No SECTION data.")]
        [InlineData("CRCSUM CRC16 I -r=all -w=0x10E0 -i=0x10F0\n", "", "UTIP_FAIL 3 :No CRC data.")]
        [InlineData("save 'out.s19' MOTO16 -r=all\n", "", "UTIP_FAIL 3 :No Save data.")]
        [InlineData("INIT -r=0x1000-0x10FF", "INIT -r=0x10FF-0x1000", "UTIP_FAIL 3 :Init Data is invalid data. 0x10ff > 0x1000")]
        [InlineData("-r=0x10F0-0x10F1", "-r=0x10F1-0x10F0", "UTIP_FAIL 3 :Fill Data is invalid data. 0x10f1 > 0x10f0")]
        [InlineData("'all' -r=0x1000-0x10FF", "'all' -r=0x10FF-0x1000", "UTIP_FAIL 3 :Section Data is invalid data. 0x10ff > 0x1000")]
        [InlineData("-r=all -w", "-r=all,all -w", "UTIP_FAIL 3 :Invalid CRC Section definition!!! Only a section name is required. all,all")]
        [InlineData("FILL skip", "FILL copy", "UTIP_FAIL 6(t) : Not suitable Fill Operation - skip,overwrite are available")]
        [InlineData("FILL skip -r=0x10F0", "FILL skip -r=0x0FF0", "UTIP_FAIL 6(t) : Not suitable Fill Area - area(0xff0 ~ 0x10f1)")]
        [InlineData("FILL skip -r=0x10F0-0x10F1", "FILL overwrite -r=0x10F0-0x1100", "UTIP_FAIL 6(f) : Not suitable Fill Area - area(0x10f0 ~ 0x1100)")]
        [InlineData("LOAD app.s19", "LOAD none.s19", "UTIP_FAIL 5")]
        [InlineData("-r=all -w", "-r=none -w", "UTIP_FAIL 8 : Error!!! Invalid CRC info")]
        [InlineData("save", "SIGINFOCHECK I -r=0x1000-0x100F, 0x1020-0x102F -w=0x1080\nsave", "UTIP_FAIL 11")]
        public void BadConfig_IsRefusedWithItsMessage(string line, string replacement, string message)
        {
            WriteS19("app.s19", Rec("S1", 0x1000, 1));
            Assert.Equal(message, Run(BaseIni.Replace(line, replacement)));
        }

        [Fact]
        public void BadArguments_AreRefused()
        {
            // With no argument the reply is a plain message rather than a UTIP code.
            Assert.Equal("The parameter is incorrect.", Start());
            Assert.Equal("UTIP_FAIL 1", Start("none.ini"));
        }

        [Fact]
        public void Configuration_CleanDropsIncompleteRows_SaveLoadRoundTrips()
        {
            File.WriteAllText("utip_info.ini", BaseIni +
                "FILL overwrite -r=0x1000-0x1001 -op=0x01,0x02\n" +
                "ENCRYPT (0x5A, 0x1080, 'M')\n" +
                "SIGINFOCHECK M -r=0x1000-0x100F, 0x1020-0x102F -w=0x1080\n" +
                "save 'out.hex' INTEL32 -r=all, num\n");
            ConfigurationUTIP config = new ConfigurationUTIP();
            config.Load("utip_info.ini");
            // IncludeFields brings public fields into the JSON, so the serialized text stands for
            // the whole state being compared.
            JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
            string loaded = JsonSerializer.Serialize(config, options);

            // This INIT row has an empty End and the SAVE row lists no sections, so
            // CleanUnnecessaryData must drop both to restore the loaded state.
            config.ListINITData.Add(new ConfigurationUTIP.INITData { Begin = "0x2000", End = "" });
            config.ListSAVEData.Add(new ConfigurationUTIP.SAVEData { S19SaveFile = "x.s19", Format = "MOTO16" });
            config.CleanUnnecessaryData();
            Assert.Equal(loaded, JsonSerializer.Serialize(config, options));

            // A CRC row with an empty InitAddress and a DefaultValue, added after cleaning, must
            // survive Save and a Load into a fresh object field for field.
            config.ListCRCData.Add(new ConfigurationUTIP.CRCData { SECTION = "num", InitAddress = "", WriteAddress = "0x10E0", Endian = "M", DefaultValue = "0x1234" });
            config.Save("copy.ini");
            ConfigurationUTIP copy = new ConfigurationUTIP();
            copy.Load("copy.ini");
            Assert.Equal(JsonSerializer.Serialize(config, options), JsonSerializer.Serialize(copy, options));
        }
    }
}
