/*
 * Keeps an editable image of target memory as one 0xFF-filled byte array per configured INIT
 * range. It loads Motorola S-record data into that image, patches it, and writes chosen sections
 * back out as S-record or Intel HEX files. GetUserConfigFromGUI checks the configuration and
 * SetUtipMemory builds the ranges and named sections. LoadS19File has to run after SetUtipMemory,
 * because every write goes through MEM_RANGE and bytes outside it are dropped with a printed
 * warning. FillOperation, Encrypt_Operation, CRC_Operation and SIGINFO_Writing then change the
 * image in place, and SaveFile reads it back section by section. All of this instance state is
 * wiped by Release, which SetUtipMemory calls first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.IO;

namespace ReProgrammingTool.UTIP
{
#region UtipMemory...
    public class UtipMemory
    {

        /// <summary>
        /// Error text for callers: failing public methods set it and return false, several success
        /// paths reset it to an empty string, but GetUserConfigFromGUI leaves it unchanged when it
        /// succeeds.
        /// </summary>
        public string errLog;

        /// <summary>
        /// Sentinel for "not found" from the index lookups; ReadByteInMemory also returns it as the
        /// byte of an unmapped address, and since it equals MEM_INIT_VALUE such a read looks like
        /// untouched memory.
        /// </summary>
        private const byte INVALID_INDEX = 255;
        /// <summary>
        /// Every INIT range starts out holding this value, so bytes that no S19 record or fill
        /// writes read back as 0xFF.
        /// </summary>
        private const byte MEM_INIT_VALUE = 0xFF;

        private readonly ConfigurationUTIP configUTIP;
        /// <summary>
        /// Image buffers parallel to MEM_RANGE: init_mem[i] holds the bytes of MEM_RANGE[i], with
        /// offset 0 at that range's BeginAddress, so both lists must always be added to and cleared
        /// together.
        /// </summary>
        private List<byte[]> init_mem = new List<byte[]>();
        /// <summary>
        /// Inclusive bounds of each INIT range in configuration order; lookups take the first range
        /// that matches, so where INIT ranges overlap the earlier one owns the shared addresses.
        /// </summary>
        private List<PairAddr> MEM_RANGE = new List<PairAddr>();
        /// <summary>
        /// Merged address ranges covered by the records of the loaded S19 file, rebuilt by each
        /// LoadS19File call.
        /// </summary>
        private List<PairAddr> S19_section;
        /// <summary>
        /// Named sections from the SECTION list; entries sharing a name are grouped into one
        /// SectionCfg whose Areas keep the configuration order.
        /// </summary>
        private List<SectionCfg> sectionCfg = new List<SectionCfg>();

        /// <summary>
        /// First and last lines of the input S19 file, trimmed; SaveS19File writes them verbatim
        /// before and after the data records of every Motorola output.
        /// </summary>
        private string s19Head;
        private string s19Tail;

        /// <summary>
        /// Callback signature for progress and warning messages.
        /// </summary>
        public delegate void _FuncPrint(string strLog);
        /// <summary>
        /// While this stays null, Print discards every message.
        /// </summary>
        private _FuncPrint FuncPrint = null;


        // 생성자
        public UtipMemory(ConfigurationUTIP config, Delegate func)
        {
            this.configUTIP = config;
            // Any other delegate type, or null, leaves FuncPrint null and silences all warnings
            // printed by this class.
            if (func is _FuncPrint) this.FuncPrint = (_FuncPrint)func;
        }

        /// <summary>
        /// Routes a message to the callback when one was supplied.
        /// </summary>
        private void Print(string strLog)
        {
            if (FuncPrint == null) return;
            FuncPrint(strLog);
        }

        /// <summary>
        /// Empties the image, ranges, sections and stored head and tail lines and clears errLog, so
        /// a following SetUtipMemory starts from nothing.
        /// </summary>
        public void Release()
        {
            // S19_section is only assigned by LoadS19File, so it is still null if no file has been
            // loaded.
            if (this.S19_section != null)
                S19_section.Clear();
            this.init_mem.Clear();
            this.MEM_RANGE.Clear();
            // Each section's Areas list is emptied before the section list itself is cleared.
            foreach (var item in sectionCfg)
                item.Clear();
            sectionCfg.Clear();

            this.s19Head = "";
            this.s19Tail = "";
            this.errLog = "";
        }


        /// <summary>
        /// Closed address interval: both BeginAddress and EndAddress belong to the range, so a
        /// one-byte range has equal ends.
        /// </summary>
        private class PairAddr
        {
            public uint BeginAddress;
            public uint EndAddress;


            public PairAddr()
            {
                this.BeginAddress = 0;
                this.EndAddress = 0;
            }

            public PairAddr(uint b, uint e)
            {
                this.BeginAddress = b;
                this.EndAddress = e;
            }
            /// <summary>
            /// Inclusive on both ends: for 0x100..0x1FF, 0x1FF is inside and 0x200 is not.
            /// </summary>
            public bool IsInArea(uint addr)
            {
                if (addr < this.BeginAddress) return false;
                if (addr > this.EndAddress) return false;
                return true;
            }

            /// <summary>
            /// Orders by BeginAddress only; two ranges with the same start compare equal whatever
            /// their ends, and List.Sort does not keep their relative order.
            /// </summary>
            public static int Compare(PairAddr itemA, PairAddr itemB)
            {
                if (itemA.BeginAddress > itemB.BeginAddress) return 1;
                else if (itemA.BeginAddress < itemB.BeginAddress) return -1;
                else return 0;
            }

        }

        /// <summary>
        /// A named group of address areas, which need not be contiguous or sorted.
        /// </summary>
        private class SectionCfg
        {
            public string Name;
            public List<PairAddr> Areas = new List<PairAddr>();

            public SectionCfg()
            {
                Name = "";
            }

            /// <summary>
            /// Empties Areas only; Name is kept.
            /// </summary>
            public void Clear()
            {
                this.Areas.Clear();
            }
        }



        /// <summary>
        /// Checks the configuration before any memory is built and stops at the first problem,
        /// describing it in errLog. The ENCRYPT and SIGINFO lists are not checked and may be empty;
        /// Encrypt_Operation treats an empty list as success.
        /// </summary>
        public bool GetUserConfigFromGUI()
        {
            // check file empty info
            if (string.IsNullOrEmpty(this.configUTIP.InputImgPath))
            {
                this.errLog = "No input S19 file.";
                return false;
            }

            // check empty data
            if (configUTIP.ListINITData.Count() == 0)
            {
                this.errLog = "No INIT data.";
                return false;
            }

            if (configUTIP.ListFILLData.Count() == 0)
            {
                this.errLog = "No Fill data.";
                return false;
            }

            if (configUTIP.ListSECTIONData.Count() == 0)
            {
                this.errLog = "No SECTION data.";
                return false;
            }

            if (configUTIP.ListCRCData.Count() == 0)
            {
                this.errLog = "No CRC data.";
                return false;
            }

            if (configUTIP.ListSAVEData.Count() == 0)
            {
                this.errLog = "No Save data.";
                return false;
            }


            // check reversed address
            foreach (var item in configUTIP.ListINITData)
            {
                // INIT, FILL and SECTION ranges are inclusive, so Begin equal to End is accepted
                // as a single byte; only reversed pairs are rejected, which keeps the size
                // computation in SetUtipMemory from wrapping around.
                uint addrS = HexUtil.HexStrToUInt(item.Begin);
                uint addrE = HexUtil.HexStrToUInt(item.End);
                if (addrS > addrE)
                {
                    this.errLog = string.Format("Init Data is invalid data. 0x{0:x} > 0x{1:x}", addrS, addrE);
                    return false;
                }
            }

            foreach (var item in configUTIP.ListFILLData)
            {
                uint addrS = HexUtil.HexStrToUInt(item.Begin);
                uint addrE = HexUtil.HexStrToUInt(item.End);
                if (addrS > addrE)
                {
                    this.errLog = string.Format("Fill Data is invalid data. 0x{0:x} > 0x{1:x}", addrS, addrE);
                    return false;
                }
            }
            foreach (var item in configUTIP.ListSECTIONData)
            {
                uint addrS = HexUtil.HexStrToUInt(item.Begin);
                uint addrE = HexUtil.HexStrToUInt(item.End);
                if (addrS > addrE)
                {
                    this.errLog = string.Format("Section Data is invalid data. 0x{0:x} > 0x{1:x}", addrS, addrE);
                    return false;
                }
            }

            // mutiple section is not avaliable
            foreach (var item in configUTIP.ListCRCData)
            {
                // CRC_Operation looks up exactly one section by name, so a comma-separated value
                // such as "APP,CAL" is refused here instead of failing the lookup later.
                if ((item.SECTION.IndexOf(',') >= 0))
                {
                    this.errLog = string.Format("Invalid CRC Section definition!!! Only a section name is required. {0}", item.SECTION);
                    return false;
                }

            }

            // Success leaves errLog as it was.
            return true;
        }

        /// <summary>
        /// Rebuilds the memory image and section table from the configuration and always returns
        /// true; it relies on GetUserConfigFromGUI having rejected reversed ranges.
        /// </summary>
        public bool SetUtipMemory()
        {
            // Starting with Release discards any previously loaded S19 data and head/tail lines,
            // so LoadS19File must follow this call, not precede it.
            this.Release();


            foreach (var item in configUTIP.ListINITData)
            {
                uint addr_b = HexUtil.HexStrToUInt(item.Begin);
                uint addr_e = HexUtil.HexStrToUInt(item.End);
                // Inclusive size: 0x8000..0x8FFF gives 0x8FFF - 0x8000 + 1 = 0x1000, a 4096-byte
                // buffer of 0xFF.
                uint size = addr_e - addr_b + 1;

                byte[] data = Enumerable.Repeat(MEM_INIT_VALUE, (int)size).ToArray();
                init_mem.Add(data);

                PairAddr region = new PairAddr(addr_b, addr_e);
                this.MEM_RANGE.Add(region);
            }


            foreach (var item in configUTIP.ListSECTIONData)
            {
                uint addr_b = HexUtil.HexStrToUInt(item.Begin);
                uint addr_e = HexUtil.HexStrToUInt(item.End);

                PairAddr region = new PairAddr(addr_b, addr_e);

                int i;
                // Linear search for an existing section with the same name; when none matches, i
                // ends equal to the count.
                for (i = 0; i < this.sectionCfg.Count(); i++)
                {
                    if (sectionCfg[i].Name == item.Name)
                        break;
                }
                // Example: SECTION entries APP 0x8000..0x8FFF and APP 0xA000..0xA0FF produce one
                // section APP with those two areas in that order, the order CRC_Operation later
                // checksums and records them.
                if (i >= this.sectionCfg.Count())
                {
                    SectionCfg sec = new SectionCfg();
                    sec.Name = item.Name;
                    sec.Areas.Add(region);
                    sectionCfg.Add(sec);

                }
                else
                {
                    this.sectionCfg[i].Areas.Add(region);
                }
            }

            return true;
        }

        /// <summary>
        /// Reads the whole S-record file, keeps its first and last lines for output, and copies
        /// every data record the parser recognises into the image. Records that do not fit entirely
        /// inside one INIT range are dropped with a printed warning and do not make the method
        /// fail; only a read error returns false.
        /// </summary>
        public bool LoadS19File(string path)
        {
            string[] s19 = null;
            try
            {
                s19 = File.ReadAllLines(path);
            }
            catch
            {
                // Any exception from reading, not only a missing file, leads to this message.
                this.errLog = "Error!!! No input file exist!";
                return false;
            }

            // The first and last lines are stored without being parsed, and SaveS19File reproduces
            // them unchanged around the regenerated data records.
            this.s19Head = s19[0].Trim();
            this.s19Tail = s19[s19.Length - 1].Trim();

            List<PairAddr> section = new List<PairAddr>();
            uint addrS;
            uint addrE;

            foreach (var item in s19)
            {
                HexData data = HexUtil.ParseSREFormat(item);
                // Lines for which ParseSREFormat returns null are skipped.
                if (data != null)
                {
                    addrS = data.beginAddr;
                    // Inclusive end of the record: a 16-byte record at 0x8000 covers
                    // 0x8000..0x800F.
                    addrE = data.beginAddr + (uint)data.len - 1;


                    PairAddr region = new PairAddr(addrS, addrE);

                    section.Add(region);

                    // WriteListInMemory writes all bytes of a record or none of them.
                    WriteListInMemory(data);
                }

            }

            // Ranges of consecutive records are joined into continuous blocks; see MergeCover.
            this.S19_section = this.MergeCover(section);

            this.errLog = "";

            return true;
        }


        /// <summary>
        /// Applies the FILL entries whose Operation matches the pass chosen by isSkip: true selects
        /// SKIP entries, false selects OVERWRITE entries. In both passes the pattern is written
        /// over the whole range regardless of what the image already holds. Every entry's Operation
        /// is validated in either pass, and entries are handled in order, so a failure leaves
        /// earlier fills already written.
        /// </summary>
        public bool FillOperation(bool isSkip)
        {
            foreach (var item in configUTIP.ListFILLData)
            {
                if (item.Operation != Utip_Define.Operation_SKIP && item.Operation != Utip_Define.Operation_OVERWRITE)
                {
                    errLog = "Not suitable Fill Operation - skip,overwrite are available";
                    return false;
                }

                string operation;
                if (isSkip == true)
                    operation = Utip_Define.Operation_SKIP;
                else
                    operation = Utip_Define.Operation_OVERWRITE;

                if (item.Operation != operation)
                    continue;

                uint addrS = HexUtil.HexStrToUInt(item.Begin);
                uint addrE = HexUtil.HexStrToUInt(item.End);

                // Parameter is a comma-separated byte pattern such as "AA,55".
                string[] param = item.Parameter.Split(',');

                byte[] hexlist = new byte[param.Count()];
                for (int j = 0; j < param.Count(); j++)
                    hexlist[j] = HexUtil.HexStrToByte(param[j]);

                int hex_index = 0;

                // The whole fill range must lie inside one INIT range; a range straddling two
                // adjacent INIT ranges is rejected even though each byte would be mapped.
                if (ContainAreas(this.MEM_RANGE, new PairAddr(addrS, addrE)) == INVALID_INDEX)
                {
                    this.errLog = string.Format("Not suitable Fill Area - area(0x{0:x} ~ 0x{1:x})", addrS, addrE);
                    return false;
                }

                // The pattern repeats from its first byte after its last: "AA,55" over
                // 0x100..0x104 writes AA 55 AA 55 AA.
                for (uint i = addrS; i < addrE + 1; i++)
                {
                    WriteByteInMemory(i, hexlist[hex_index++]);
                    if (hexlist.Length <= hex_index)
                        hex_index = 0;
                }
            }
            errLog = "";
            return true;
        }

        /// <summary>
        /// XOR-encrypts image ranges described by an information block stored in the image itself,
        /// once per ENCRYPT entry in order, and marks each block as done. An empty ENCRYPT list
        /// counts as success.
        /// </summary>
        public bool Encrypt_Operation()
        {
            if (this.configUTIP.ListENCRYPTData.Count() == 0)
            {
                errLog = "";
                return true;
            }

            foreach (var item in configUTIP.ListENCRYPTData)
            {
                byte KEY = HexUtil.HexStrToByte(item.Key);

                // The info block at InfoAddress holds a 4-byte start address at +0, a 4-byte end
                // address at +4 and a one-byte flag at +8.
                uint infoAddr = HexUtil.HexStrToUInt(item.InfoAddress);
                byte[] start_addr = this.ReadListInMemory(infoAddr + 0, 4);
                byte[] end_addr = this.ReadListInMemory(infoAddr + 4, 4);
                byte flag = this.ReadByteInMemory(infoAddr + 8);

                string Endian = item.Endian;




                // A nonzero flag is taken to mean the range was already encrypted, and the method
                // stops with false; entries handled before this one stay applied.
                if (flag != 0)
                {
                    this.errLog = "Warning!!! Already Encrypted file";
                    return false;
                }


                uint addrS = 0;
                uint addrE = 0;

                // "M" reads the bytes most significant first, "I" least significant first: bytes
                // 00 01 00 00 decode to 0x00010000 under M and 0x00000100 under I.
                if (Endian == "M")
                {
                    addrS = (uint)start_addr[0] << 24 | (uint)start_addr[1] << 16 | (uint)start_addr[2] << 8 | start_addr[3];
                    addrE = (uint)end_addr[0] << 24 | (uint)end_addr[1] << 16 | (uint)end_addr[2] << 8 | end_addr[3];
                }
                else if (Endian == "I")
                {
                    addrS = (uint)start_addr[3] << 24 | (uint)start_addr[2] << 16 | (uint)start_addr[1] << 8 | start_addr[0];
                    addrE = (uint)end_addr[3] << 24 | (uint)end_addr[2] << 16 | (uint)end_addr[1] << 8 | end_addr[0];
                }
                else
                {
                    this.errLog = "Error!!! Invalid Endianess";
                    return false;
                }

                // The decoded range must not be reversed and its start may be at most 0x01000000.
                if (addrS > addrE || addrS > 0x01000000)
                {
                    this.errLog = "Warning!!! Encryption Address is not valid";
                    return false;
                }

                // Inclusive range; bytes outside the INIT ranges read as 255 and their writes are
                // dropped with warnings, so only mapped bytes change.
                for (uint i = addrS; i < addrE + 1; i++)
                {
                    byte data = this.ReadByteInMemory(i);
                    // Applying the same key again restores the original byte.
                    data = (byte)(data ^ KEY);
                    this.WriteByteInMemory(i, data);
                }
                // The key itself becomes the flag, so a later run sees a nonzero flag and refuses
                // to encrypt again; with a key of 0 the flag stays 0 and the XOR leaves the data
                // unchanged.
                this.WriteByteInMemory(infoAddr + 8, KEY);
                errLog = "";

            }

            errLog = "";

            return true;
        }

        /// <summary>
        /// For each CRC entry, computes a CRC-16 over the areas of the named section, seeded from
        /// two bytes already in the image. It then writes a CRC record (CRC, area count, area
        /// bounds) at WriteAddress. The write is read back and the comparison is only printed, so
        /// the method returns false only for a bad endianness or an unknown section name.
        /// </summary>
        public bool CRC_Operation()
        {
            foreach (var item in configUTIP.ListCRCData)
            {
                string Section = item.SECTION;

                uint initAddress = HexUtil.HexStrToUInt(item.InitAddress);
                uint writeAddress = HexUtil.HexStrToUInt(item.WriteAddress);
                string Endian = item.Endian;


                int init_crc = 0;
                List<byte> crcSection;
                int crc = 0;

                byte lowByte = ReadByteInMemory(initAddress);
                byte highByte = ReadByteInMemory(initAddress + 1);

                // "M" treats the first byte as the high byte and "I" the second: bytes 12 34 at
                // InitAddress give a seed of 0x1234 under M and 0x3412 under I.
                if (Endian == "M")
                    init_crc = (lowByte) << 8 | (highByte);
                else if (Endian == "I")
                    init_crc = (highByte) << 8 | (lowByte);
                else
                {
                    this.errLog = "Error!!! Invalid Endianness";
                    return false;
                }


                SectionCfg  section = this.FindSectionObj(Section);
                if (section == null)
                {
                    this.errLog = "Error!!! Invalid CRC info";
                    return false;
                }

                // Entries run in list order, so an area that includes an earlier entry's write
                // address is checksummed with that earlier CRC record already in place.
                crc = this.CalculateCRC(section.Areas, init_crc);
                crcSection = this.BuildCrcSection(section.Areas, crc, Endian);

                // The record lands only if it fits inside one INIT range; otherwise
                // WriteListInMemory drops it and prints a warning.
                this.WriteListInMemory(writeAddress, crcSection);

                // Reading back the same span shows whether the record actually reached the image;
                // the result is only reported through Print.
                byte[] readval = this.ReadListInMemory(writeAddress, crcSection.Count());
                bool isSame = true;
                for (int i = 0; i < crcSection.Count(); i++)
                {
                    if (readval[i] != crcSection[i]) isSame = false;
                }
                if (readval.Length != crcSection.Count())
                    isSame = false;

                this.Print(string.Format("  Write CRC {0}", isSame));
            }
            errLog = "";
            return true;

        }

        /// <summary>
        /// Builds a signature-info block listing every SIGINFO area and writes it at
        /// SigInfoWriteAddress; it always returns true and never sets errLog.
        /// </summary>
        public bool SIGINFO_Writing()
        {
            List<byte> sig_info = new List<byte>();

            int cnt_area = this.configUTIP.ListSIGINFOData.Count();
            UInt32 version = 0;
            UInt32 writeAddress = HexUtil.HexStrToUInt(this.configUTIP.SigInfoWriteAddress);
            string Endian = this.configUTIP.SigInfoEndian;

            // The header is a 16-bit version, always 0 here, then the 16-bit area count; "M"
            // writes each most significant byte first and any other value least significant first,
            // with no error for an unknown endianness.
            if (Endian == "M")
            {
                sig_info.Add((byte)(version >> 8));
                sig_info.Add((byte)(version & 0x0ff));
                sig_info.Add((byte)(cnt_area >> 8));
                sig_info.Add((byte)(cnt_area & 0x0ff));

            }
            else
            {
                sig_info.Add((byte)(version & 0x0ff));
                sig_info.Add((byte)(version >> 8));
                sig_info.Add((byte)(cnt_area & 0x0ff));
                sig_info.Add((byte)(cnt_area >> 8));
            }

            // Each area then adds its 32-bit start and end address, 8 bytes per area.
            foreach (var item in this.configUTIP.ListSIGINFOData)
            {
                UInt32 start = HexUtil.HexStrToUInt(item.StartAddress);
                UInt32 end = HexUtil.HexStrToUInt(item.EndAddress);

                if (Endian == "M")
                {
                    sig_info.Add((byte)(start >> 24));
                    sig_info.Add((byte)((start >> 16) & 0x00ff));
                    sig_info.Add((byte)((start >> 8) & 0x00ff));
                    sig_info.Add((byte)(start & 0x00ff));

                    sig_info.Add((byte)(end >> 24));
                    sig_info.Add((byte)((end >> 16) & 0x00ff));
                    sig_info.Add((byte)((end >> 8) & 0x00ff));
                    sig_info.Add((byte)(end & 0x00ff));

                }
                else
                {
                    sig_info.Add((byte)(start & 0x00ff));
                    sig_info.Add((byte)((start >> 8) & 0x00ff));
                    sig_info.Add((byte)((start >> 16) & 0x00ff));
                    sig_info.Add((byte)(start >> 24));

                    sig_info.Add((byte)(end & 0x00ff));
                    sig_info.Add((byte)((end >> 8) & 0x00ff));
                    sig_info.Add((byte)((end >> 16) & 0x00ff));
                    sig_info.Add((byte)(end >> 24));

                }
            }

            // The block is written only with at least two areas, so zero or one area writes
            // nothing. Example: two areas under "M" give the header 00 00 00 02 followed by 16
            // address bytes, 20 bytes in all.
            if (cnt_area > 1)
                this.WriteListInMemory(writeAddress, sig_info);

            return true;
        }




        /// <summary>
        /// Sorts the given list in place by start address and merges a range into the previous
        /// output range only when it begins exactly one byte after the previous input range ended.
        /// Example: 0x100..0x1FF, 0x200..0x2FF and 0x400..0x4FF become 0x100..0x2FF and
        /// 0x400..0x4FF. Overlapping or duplicate ranges are not merged and stay as separate
        /// entries.
        /// </summary>
        private List<PairAddr> MergeCover(List<PairAddr> covered)
        {

            List<PairAddr> outsection = new List<PairAddr>();

            // temp holds the end of the previous input range, not of the merged output range.
            UInt32 temp = 0;
            covered.Sort(PairAddr.Compare);

            foreach (var k in covered)
            {
                if (outsection.Count() == 0)
                {
                    // Output ranges are new objects, so extending one never changes the caller's
                    // PairAddr instances.
                    PairAddr sec = new PairAddr(k.BeginAddress, k.EndAddress);
                    outsection.Add(sec);
                }
                else if (temp + 1 == k.BeginAddress)
                {
                    outsection[outsection.Count() - 1].EndAddress = k.EndAddress;
                }
                else
                {
                    PairAddr sec = new PairAddr(k.BeginAddress, k.EndAddress);
                    outsection.Add(sec);
                }
                temp = k.EndAddress;
            }
            return outsection;
        }


        /// <summary>
        /// Cuts each range at 64 KiB boundaries so every result lies within one block sharing the
        /// same upper 16 address bits. Example: 0x1FF00..0x30010 spans blocks 1 to 3 and becomes
        /// 0x1FF00..0x1FFFF, 0x20000..0x2FFFF and 0x30000..0x30010. SaveHexFile needs this because
        /// Intel HEX data records carry only the low 16 address bits.
        /// </summary>
        private List<PairAddr> SplitCover(List<PairAddr> seclist)
        {
            List<PairAddr> result = new List<PairAddr>();
            UInt32 flash_cover = 0xffff0000;
            UInt32 flash_banksize = 0x10000;

            foreach (var item in seclist)
            {
                // The block number is the upper 16 bits of the address.
                UInt32 sblock = (item.BeginAddress & flash_cover) >> 16;
                UInt32 eblock = (item.EndAddress & flash_cover) >> 16;

                if (sblock == eblock)
                {
                    result.Add(new PairAddr(item.BeginAddress, item.EndAddress));
                }
                else
                {
                    UInt32 sAddr = item.BeginAddress;
                    result.Add(new PairAddr(sAddr, sblock * flash_banksize + flash_banksize - 1));
                    // Adds every whole block lying strictly between the first and the last.
                    for (UInt32 i = sblock + 1; i < eblock; i++)
                    {
                        result.Add(new PairAddr(i * flash_banksize, (i + 1) * flash_banksize - 1));

                    }
                    result.Add(new PairAddr(eblock * flash_banksize, item.EndAddress));
                }

            }

            return result;
        }


        // return : index
        //          INVALID_INDEX <- invalid area
        private byte ContainAreas(List<PairAddr> areas, PairAddr targetArea)
        {
            byte result = 0;
            foreach (var item in areas)
            {
                if (item.BeginAddress <= targetArea.BeginAddress
                    && item.EndAddress >= targetArea.EndAddress)
                    return result;

                result++;
            }

            return INVALID_INDEX;
        }

        /// <summary>
        /// True when any area contains addr.
        /// </summary>
        private bool IsInArealist(List<PairAddr> areas, UInt32 addr)
        {
            foreach (var item in areas)
            {
                if (item.IsInArea(addr) == true)
                    return true;
            }

            return false;
        }

        // return : index 
        //          INVALID_INDEX <- invalid address
        private int GetIndexInArea(List<PairAddr> areas, UInt32 addr)
        {
            for (int i = 0; i < areas.Count(); i++)
            {
                if (areas[i].IsInArea(addr) == true)
                    return i;
            }
            return INVALID_INDEX;
        }


        /// <summary>
        /// Writes one image byte at an absolute address; an unmapped address is reported through
        /// Print and ignored instead of throwing.
        /// </summary>
        private void WriteByteInMemory(UInt32 addrParam, byte fillCode)
        {
            int index = this.GetIndexInArea(this.MEM_RANGE, addrParam);
            if (index == INVALID_INDEX)
            {
                this.Print(string.Format("[Warning!!!]Invalid Address in WriteByte - address(0x{0:x})", addrParam));
                return;
            }

            // Offset within the owning buffer: address 0x8010 in a range starting at 0x8000 is
            // offset 0x10.
            uint offset = addrParam - this.MEM_RANGE[index].BeginAddress;

            try
            {
                this.init_mem[index][offset] = fillCode;
            }
            catch
            {
                this.Print("[Error!!!]WriteByteInMemory error");
            }

        }
        /// <summary>
        /// Overload for a parsed S-record: writes its data at its start address.
        /// </summary>
        private void WriteListInMemory(HexData data)
        {
            WriteListInMemory(data.beginAddr, data.data);
        }

        /// <summary>
        /// Writes a byte list at an absolute address only if its first and last bytes fall in the
        /// same INIT range; otherwise nothing is written. Example: with a range 0x0000..0x0FFF,
        /// four bytes at 0x0FFE end at 0x1001, which is unmapped, so the whole write is dropped.
        /// </summary>
        private void WriteListInMemory(UInt32 addrParam, List<byte> data)
        {
            int index = this.GetIndexInArea(this.MEM_RANGE, addrParam);

            int index_end = this.GetIndexInArea(this.MEM_RANGE, (UInt32)(addrParam + data.Count() - 1));

            // Differing indexes are checked first; when both ends are unmapped both lookups return
            // INVALID_INDEX and the next check reports it.
            if (index != index_end)
            {
                this.Print(string.Format("[Warning!!!]Invalid Address in MemoryWrite1 - addr(0x{0:x}, 0x{1:x})", addrParam, (UInt32)(addrParam + data.Count() - 1)));
                return;
            }

            if (index == INVALID_INDEX)
            {
                this.Print(string.Format("[Warning!!!]Invalid Address in MemoryWrite2 - addr(0x{0:x})", addrParam));
                return;
            }

            uint offset = addrParam - this.MEM_RANGE[index].BeginAddress;

            for (int i = 0; i < data.Count(); i++)
            {
                try
                {
                    this.init_mem[index][(offset + i)] = (byte)(data[i] & 0x0ff);
                }
                catch
                {
                    this.Print("[Error!!!]WriteListInMemory error");
                    break;
                }

            }
        }

        /// <summary>
        /// Returns the image byte at an absolute address, or 255 with a printed warning when the
        /// address is in no INIT range.
        /// </summary>
        private byte ReadByteInMemory(UInt32 addrParam)
        {
            int index = this.GetIndexInArea(this.MEM_RANGE, addrParam);
            if (index == INVALID_INDEX)
            {
                this.Print(string.Format("[Warning!!!]Invalid Address in ReadByte - address(0x{0:x})", addrParam));
                return INVALID_INDEX;
            }

            uint offset = addrParam - this.MEM_RANGE[index].BeginAddress;

            return this.init_mem[index][offset];
        }

        /// <summary>
        /// Reads size consecutive bytes that must all lie in one INIT range and returns null with a
        /// warning otherwise; the result is a new array, not a view of the image.
        /// </summary>
        private byte[] ReadListInMemory(UInt32 addrParam, int size)
        {
            int index = this.GetIndexInArea(this.MEM_RANGE, addrParam);
            int index_end = this.GetIndexInArea(this.MEM_RANGE, (UInt32)(addrParam + size - 1));
            if (index != index_end)
            {
                Print("[Warning!!!]Invalid Address in ReadList 1");
                return null;
            }

            if (index == INVALID_INDEX)
            {
                Print("[Warning!!!]Invalid Address in ReadList 2");
                return null;
            }

            uint offset = addrParam - this.MEM_RANGE[index].BeginAddress;

            byte[] result = new byte[size];

            try
            {
                for (int i = 0; i < size; i++)
                    result[i] = this.init_mem[index][offset + i];
            }
            catch
            {
                Print("[Warning!!!]Invalid Address in ReadList 3");
                return null;
            }

            return result;
        }

        /// <summary>
        /// Chains CRC.calcCRC_16 over the areas in their stored order, passing each result as the
        /// seed for the next area. Areas not wholly inside one INIT range are skipped with a
        /// warning and leave the running value unchanged.
        /// </summary>
        private int CalculateCRC(List<PairAddr> areas, int init_val)
        {
            CRC crc = new CRC();
            int result = init_val;
            foreach (var item in areas)
            {
                if (ContainAreas(this.MEM_RANGE, item) == INVALID_INDEX)
                {
                    Print(string.Format("[Warning!!!]Unsuitable Area - area(0x{0:x} , 0x{1:x})", item.BeginAddress, item.EndAddress));
                    continue;
                }
                byte[] arr = this.ReadListInMemory(item.BeginAddress, (int)(item.EndAddress - item.BeginAddress + 1));
                result = crc.calcCRC_16(arr, result);
            }

            return result;
        }

        /// <summary>
        /// Serialises a CRC record: 2 CRC bytes, 2 area-count bytes, then 8 bytes per area (start,
        /// end), 4 + 8n bytes in all. "M" stores most significant bytes first and any other value
        /// least significant first. Example under M with CRC 0xBEEF and one area 0x8000..0x8FFF: BE
        /// EF 00 01 00 00 80 00 00 00 8F FF.
        /// </summary>
        private List<byte> BuildCrcSection(List<PairAddr> seclst, int uw_crc, string endian)
        {
            int cnt = seclst.Count();
            List<byte> crcSection = new List<byte>();
            if (endian == "M")
            {
                foreach (var item in seclst)
                {
                    crcSection.Add((byte)(item.BeginAddress >> 24));
                    crcSection.Add((byte)((item.BeginAddress >> 16) & 0x00ff));
                    crcSection.Add((byte)(0x00ff & (item.BeginAddress >> 8)));
                    crcSection.Add((byte)(item.BeginAddress & 0x00ff));

                    crcSection.Add((byte)(item.EndAddress >> 24));
                    crcSection.Add((byte)((item.EndAddress >> 16) & 0x00ff));
                    crcSection.Add((byte)(0x00ff & (item.EndAddress >> 8)));
                    crcSection.Add((byte)(item.EndAddress & 0x00ff));
                }
                // The header is inserted in front after all area bytes have been appended.
                crcSection.Insert(0, (byte)(uw_crc >> 8));
                crcSection.Insert(1, (byte)(uw_crc & 0x00ff));
                crcSection.Insert(2, (byte)(cnt >> 8));
                crcSection.Insert(3, (byte)(cnt & 0x00ff));

            }
            else
            {
                foreach (var item in seclst)
                {
                    crcSection.Add((byte)(item.BeginAddress & 0x00ff));
                    crcSection.Add((byte)(0x00ff & (item.BeginAddress >> 8)));
                    crcSection.Add((byte)((item.BeginAddress >> 16) & 0x00ff));
                    crcSection.Add((byte)(item.BeginAddress >> 24));

                    crcSection.Add((byte)(item.EndAddress & 0x00ff));
                    crcSection.Add((byte)(0x00ff & (item.EndAddress >> 8)));
                    crcSection.Add((byte)((item.EndAddress >> 16) & 0x00ff));
                    crcSection.Add((byte)(item.EndAddress >> 24));
                }

                crcSection.Insert(0, (byte)(uw_crc & 0x00ff));
                crcSection.Insert(1, (byte)(0x00ff & (uw_crc >> 8)));
                crcSection.Insert(2, (byte)(cnt & 0x00ff));
                crcSection.Insert(3, (byte)(0x00ff & (cnt >> 8)));
            }

            return crcSection;
        }



        /// <summary>
        /// Index of the section with this exact, case-sensitive name, or INVALID_INDEX.
        /// </summary>
        private int FindSectionIndex(string section)
        {
            for (int i = 0; i < sectionCfg.Count(); i++)
            {
                if (section == sectionCfg[i].Name)
                    return i;
            }
            return INVALID_INDEX;
        }

        /// <summary>
        /// Same lookup returning the section itself, or null when no section has that name.
        /// </summary>
        private SectionCfg FindSectionObj(string section)
        {
            for (int i = 0; i < sectionCfg.Count(); i++)
            {
                if (section == sectionCfg[i].Name)
                    return sectionCfg[i];
            }
            return null;
        }


        #region Save...

        /// <summary>
        /// Writes one Motorola output: the stored head line, data records for the listed sections,
        /// then the stored tail line. Unknown section names are skipped with a warning.
        /// </summary>
        private void SaveS19File(StreamWriter f, string opt, List<string> section)
        {
            f.WriteLine(this.s19Head);

            List<PairAddr> material = new List<PairAddr>();

            foreach (var s in section)
            {
                SectionCfg sec = this.FindSectionObj(s);
                if (sec == null)
                {
                    this.Print(string.Format("[Warning!!!] Undefined Section Name - Name({0})", s));
                    Print("             Check section name for save file");
                    continue;
                }

                foreach (var a in sec.Areas)
                {
                    material.Add(new PairAddr(a.BeginAddress, a.EndAddress));
                }
            }
            material.Sort(PairAddr.Compare);
            // Areas of all named sections are merged together, so adjacent areas from different
            // sections come out as one continuous run of records.
            material = this.MergeCover(material);

            foreach (var item in material)
            {
                // Each byte is fetched through ReadByteInMemory, so a byte outside every INIT
                // range is written as 0xFF and a warning is printed.
                byte[] arr = Enumerable.Range(0, (int)(item.EndAddress - item.BeginAddress + 1)).Select(i => this.ReadByteInMemory(item.BeginAddress + (uint)i)).ToArray();
                this.writeS19File(f, item.BeginAddress, item.EndAddress, arr, opt);
            }

            f.WriteLine(this.s19Tail);

        }

        /// <summary>
        /// Emits data records of up to 32 bytes for one contiguous block; opt picks S1, S2 or S3
        /// records with 2, 3 or 4 address bytes. An address out of range for S1 or S2, or an
        /// unknown opt, stops output of the rest of this block with a printed message.
        /// </summary>
        private void writeS19File(StreamWriter o_file, UInt32 begin, UInt32 end, byte[] data, string opt = "MOTO24")
        {
            for (int i = 0; i < data.Length; i += 32)
            {
                UInt32 addr = begin + (uint)i;
                string addrStr = "";
                byte numByte = 0;
                byte len = 0;

                // The last chunk carries the remainder: a 70-byte block gives chunks of 32, 32 and
                // 6.
                if (i + 32 >= data.Length)
                {
                    numByte = (byte)(data.Length - i);
                    len = (byte)(data.Length - i);
                }
                else
                {
                    numByte = 32;
                    len = 32;
                }

                string moto;
                if (opt == "MOTO16")
                {
                    if (addr < 0x0100) addrStr = "00";
                    else if (addr > 0x010000)
                    {
                        Print("Warning: writeS19File, invalid address");
                        return;
                    }

                    moto = "S1";
                    // The count field covers the address bytes, the data and the checksum byte: a
                    // full S1 line has 2 + 32 + 1 = 35.
                    numByte += 3;
                }
                else if (opt == "MOTO24")
                {
                    // addrStr prepends zero pairs for small addresses so that, together with
                    // addrNum, the address field reaches the width of the record type.
                    if (addr < 0x0100) addrStr = "0000";
                    else if (addr < 0x010000) addrStr = "00";
                    else if (addr > 0x01000000)
                    {
                        Print("Warning: writeS19File, invalid address");
                        return;
                    }

                    moto = "S2";
                    numByte += 4;
                }
                else if (opt == "MOTO32")
                {
                    if (addr < 0x0100) addrStr = "000000";
                    else if (addr < 0x010000) addrStr = "0000";
                    else if (addr < 0x01000000) addrStr = "00";

                    moto = "S3";
                    numByte += 5;
                }
                else
                {
                    Print("Error: writeS19File, invalid opt");
                    return;
                }

                string addrNum = HexUtil.UIntToHexStr(addr);
                string numByteStr = HexUtil.UIntToHexStr(numByte);

                List<byte> csbyte = new List<byte>();

                // All four address bytes always go into the checksum; for S1 and S2 lines the
                // unused high bytes are zero for valid addresses, so the sum equals that over the
                // record's own address bytes, and order does not matter for a sum.
                csbyte.Add((byte)((begin + i >> 24) & 0x00ff));
                csbyte.Add((byte)((begin + i >> 16) & 0x00ff));
                csbyte.Add((byte)((begin + i >> 8) & 0x00ff));
                csbyte.Add((byte)((begin + i) & 0x00ff));
                csbyte.Add(numByte);

                StringBuilder dataHex = new StringBuilder();

                for (int k = i; k < i + len; k++)
                {
                    byte dbyte = data[k];
                    csbyte.Add(dbyte);

                    if (dbyte < 16)
                    {
                        dataHex.Append("0");
                        dataHex.Append(HexUtil.hexChar[dbyte]);
                    }
                    else
                    {
                        dataHex.Append(HexUtil.hexChar[dbyte >> 4]);
                        dataHex.Append(HexUtil.hexChar[dbyte & 0x0f]);
                    }
                }

                string checksumStr = HexUtil.UIntToHexStr(this.calculateCheckSum(csbyte));

                StringBuilder lineHex = new StringBuilder();
                lineHex.Append(moto);
                lineHex.Append(numByteStr);
                lineHex.Append(addrStr);
                lineHex.Append(addrNum);
                lineHex.Append(dataHex.ToString());
                lineHex.Append(checksumStr);


                o_file.WriteLine(lineHex.ToString());
            }
        }

        /// <summary>
        /// Writes one Intel HEX output for the listed sections: areas are merged and split at 64
        /// KiB boundaries. An extended linear address record comes before the first data of each
        /// new block, and the end-of-file record closes the output.
        /// </summary>
        private void SaveHexFile(StreamWriter f, string opt, List<string> section)
        {
            List<PairAddr> material = new List<PairAddr>();

            foreach (var s in section)
            {
                SectionCfg sec = this.FindSectionObj(s);
                if (sec == null)
                {
                    this.Print(string.Format("[Warning!!!] Undefined Section Name - Name({0})", s));
                    Print("             Check section name for save file");
                    continue;
                }

                foreach (var a in sec.Areas)
                {
                    material.Add(new PairAddr(a.BeginAddress, a.EndAddress));
                }
            }
            material.Sort(PairAddr.Compare);
            material = this.MergeCover(material);
            material = this.SplitCover(material);

            // After the shift a block number is at most 0xFFFF, so this start value guarantees an
            // address record before the first area.
            UInt32 currentBase = 0xFFFFFFFF;
            foreach (var item in material)
            {
                UInt32 base_addr = (item.BeginAddress & 0xffff0000) >> 16;
                if (base_addr != currentBase)
                {
                    this.writeHexFileAddr(f, base_addr);
                    currentBase = base_addr;
                }
                byte[] arr = Enumerable.Range(0, (int)(item.EndAddress - item.BeginAddress + 1)).Select(i => this.ReadByteInMemory(item.BeginAddress + (uint)i)).ToArray();
                this.writeHexFile(f, item.BeginAddress, item.EndAddress, arr, opt);
            }

            writeHexFileEnd(f);
        }

        /// <summary>
        /// Writes an Intel HEX type 04 record whose two data bytes are the upper 16 address bits
        /// for the data records that follow. Example for block 0x0001: bytes 02, 04, 00, 01 sum to
        /// 0x07 and the checksum is 0xF9.
        /// </summary>
        private void writeHexFileAddr(StreamWriter o_file, UInt32 base_addr)
        {

            byte[] b = new byte[2];
            b[0] = (byte)((base_addr >> 8) & 0xff);
            b[1] = (byte)((base_addr) & 0xff);


            string addrStr = "0000";
            string hex = ":";
            byte numByte = 2;
            string numByteStr = HexUtil.UIntToHexStr(numByte);
            byte record = 4;
            string recordStr = HexUtil.UIntToHexStr(record);



            List<byte> csbyte = new List<byte>();

            csbyte.Add(numByte);
            csbyte.Add(record);
            csbyte.Add(b[0]);
            csbyte.Add(b[1]);

            string checksumStr = HexUtil.UIntToHexStr(this.calculateCheckSumHex(csbyte));

            StringBuilder dataHex = new StringBuilder();

            foreach (var item in b)
            {
                if (item < 16)
                {
                    dataHex.Append("0");
                    dataHex.Append(HexUtil.hexChar[item]);
                }
                else
                {
                    dataHex.Append(HexUtil.hexChar[item >> 4]);
                    dataHex.Append(HexUtil.hexChar[item & 0x0f]);
                }
            }

            StringBuilder lineHex = new StringBuilder();
            lineHex.Append(hex);
            lineHex.Append(numByteStr);
            lineHex.Append(addrStr);
            lineHex.Append(recordStr);
            lineHex.Append(dataHex.ToString());
            lineHex.Append(checksumStr);


            o_file.WriteLine(lineHex.ToString());
        }



        /// <summary>
        /// Writes Intel HEX type 00 records of up to 32 bytes, with 16-bit offsets taken from the
        /// low half of each address; only "INTEL32" is accepted, and any other opt writes nothing
        /// for this block.
        /// </summary>
        private void writeHexFile(StreamWriter o_file, UInt32 begin, UInt32 end, byte[] data, string opt = "INTEL32")
        {
            for (int i = 0; i < data.Length; i += 32)
            {
                UInt32 addr = (begin + (uint)i) & 0xffff;
                string addrStr = HexUtil.UIntToHexStr(addr);

                if (opt == "INTEL32")
                {
                    // Offsets below 0x100 get two extra leading zeros so the field keeps its
                    // four-digit width.
                    if (addr < 0x0100) addrStr = "00" + addrStr;
                }
                else
                {

                    Print("Error: writeHexFile, not supported Intel format");
                    return;
                }


                byte len = 0;

                if (i + 32 >= data.Length)
                {
                    len = (byte)(data.Length - i);
                }
                else
                {
                    len = 32;
                }



                string hex = ":";

                string numByteStr = HexUtil.UIntToHexStr(len);
                string recordStr = HexUtil.UIntToHexStr(0);



                List<byte> csbyte = new List<byte>();


                // The checksum covers the two offset bytes, the length and the data; record type
                // 00 adds nothing to the sum.
                csbyte.Add((byte)((begin + i >> 8) & 0x00ff));
                csbyte.Add((byte)((begin + i) & 0x00ff));
                csbyte.Add(len);

                StringBuilder dataHex = new StringBuilder();

                for (int k = i; k < i + len; k++)
                {
                    byte dbyte = data[k];
                    csbyte.Add(dbyte);

                    if (dbyte < 16)
                    {
                        dataHex.Append("0");
                        dataHex.Append(HexUtil.hexChar[dbyte]);
                    }
                    else
                    {
                        dataHex.Append(HexUtil.hexChar[dbyte >> 4]);
                        dataHex.Append(HexUtil.hexChar[dbyte & 0x0f]);
                    }
                }

                string checksumStr = HexUtil.UIntToHexStr(this.calculateCheckSumHex(csbyte));

                StringBuilder lineHex = new StringBuilder();
                lineHex.Append(hex);
                lineHex.Append(numByteStr);
                lineHex.Append(addrStr);
                lineHex.Append(recordStr);
                lineHex.Append(dataHex.ToString());
                lineHex.Append(checksumStr);


                o_file.WriteLine(lineHex.ToString());

            }
        }

        /// <summary>
        /// Intel HEX end-of-file record with its fixed checksum FF.
        /// </summary>
        private void writeHexFileEnd(StreamWriter o_file)
        {
            o_file.WriteLine(":00000001FF");
        }


        /// <summary>
        /// For each SAVE entry, makes sure the target directory exists, creates or overwrites the
        /// file, and writes the listed sections in the format named by Format. A creation error
        /// sets errLog and returns false, while files saved for earlier entries stay on disk.
        /// </summary>
        public bool SaveFile()
        {
            foreach (var item in configUTIP.ListSAVEData)
            {
                try
                {
                    string dir_path = Path.GetDirectoryName(item.S19SaveFile);
                    // GetDirectoryName yields an empty string for a bare file name, meaning the
                    // current directory, which needs no creation.
                    if ((dir_path != "") && (!Directory.Exists(dir_path)))
                    {
                        Directory.CreateDirectory(dir_path);
                    }
                }
                catch (Exception e)
                {
                    this.errLog = string.Format("An error occurred when saving the file.{0}", e.ToString());
                    return false;
                }

                StreamWriter f;
                try
                {
                    f = new StreamWriter(item.S19SaveFile);
                }
                catch (Exception e)
                {
                    this.errLog = string.Format("An error occurred when saving the file.{0}", e.ToString());
                    return false;
                }

                // Section names are comma-separated and trimmed, so "APP, CAL" names APP and CAL.
                string[] tmp = item.Sections.Split(',');
                List<string> sections = new List<string>();

                foreach (var s in tmp)
                {
                    sections.Add(s.Trim());
                }

                // A Format starting with neither MOTO nor INTEL still leaves an empty file behind.
                if (item.Format.Substring(0, 4) == "MOTO")
                {
                    this.SaveS19File(f, item.Format, sections);
                }
                else if (item.Format.Substring(0, 5) == "INTEL")
                {
                    this.SaveHexFile(f, item.Format, sections);
                }



                f.Close();
            }

            return true;
        }


        // bitwise Calculation
        private byte calculateCheckSum(List<byte> data)
        {
            // S-record checksum: the ones' complement of the low byte of the sum. Example: bytes
            // 05, 00, 10, 20 sum to 0x35 and give 0xFF - 0x35 = 0xCA.
            byte cc = 0;
            foreach (var item in data)
            {
                // Byte addition wraps modulo 256, so only the low byte of the sum is kept.
                cc += item;
                cc &= 0xff;
            }

            return (byte)(0xff - cc);
        }

        /// <summary>
        /// Intel HEX checksum: the two's complement of the low byte of the sum; the same sum 0x35
        /// gives 0xCB, one more than the S-record value.
        /// </summary>
        private byte calculateCheckSumHex(List<byte> data)
        {
            byte cc = 0;
            foreach (var item in data)
            {
                cc += item;
                cc &= 0xff;
            }
            return (byte)(((cc ^ 0xff) + 1) & 0xff);
        }

        #endregion

    }
#endregion
}
