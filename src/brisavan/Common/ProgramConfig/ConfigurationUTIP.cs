/*
 * Reads and writes a line-based UTIP configuration file and keeps its entries in memory. Load
 * clears all state, then parses each non-comment line by its leading keyword (INIT, LOAD, FILL,
 * SECTION, ENCRYPT, CRCSUM, SIGINFOCHECK, save) into one of seven lists or into the bound
 * properties. Save writes the same lists back in a fixed order, in a text form that Load splits
 * again. CleanUnnecessaryData drops incomplete entries, and SaveSiginfoIni combines the save,
 * section and SIGINFO data into a signing-tool INI file. Property setters raise PropertyChanged so
 * a bound view can follow InputImgPath and the SIGINFO settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.IO;
using System.Linq;

namespace ReProgrammingTool.UTIP
{
    /// <summary>
    /// Holds one parsed configuration; the lists are public fields, so callers can edit entries
    /// between Load and Save.
    /// </summary>
    public class ConfigurationUTIP : INotifyPropertyChanged
    {
        #region "Data"
        /// <summary>
        /// One INIT range; Load fills it from text like INIT -r=0x1000-0x1FFF, giving Begin 0x1000
        /// and End 0x1FFF.
        /// </summary>
        public class INITData
        {
            public string Begin { get; set; }
            public string End { get; set; }
        }

        /// <summary>
        /// One FILL entry; Operation is the word after FILL and Parameter the -op value, all kept
        /// as text.
        /// </summary>
        public class FILLData
        {
            public string Begin { get; set; }
            public string End { get; set; }
            public string Operation { get; set; }
            public string Parameter { get; set; }
        }

        /// <summary>
        /// A named address range; SaveSiginfoIni takes Begin from the one whose Name is signature,
        /// in any letter case.
        /// </summary>
        public class SECTIONData
        {
            public string Begin { get; set; }
            public string End { get; set; }
            public string Name { get; set; }
        }
        public class ENCRYPTData
        {
            public string Key { get; set; }
            public string InfoAddress { get; set; }
            public string Endian { get; set; }
        }
        /// <summary>
        /// Save writes -i with InitAddress when InitAddress is non-empty, otherwise -v with
        /// DefaultValue; Load sets the unused one to empty or to 0.
        /// </summary>
        public class CRCData
        {
            public string SECTION { get; set; }
            public string InitAddress { get; set; }
            public string WriteAddress { get; set; }
            public string Endian { get; set; }
            public string DefaultValue { get; set; }
        }
        /// <summary>
        /// One start-end range of the SIGINFOCHECK -r list; the endian and write address are shared
        /// by all ranges and live in SigInfoEndian and SigInfoWriteAddress.
        /// </summary>
        public class SIGINFOData
        {
            public string StartAddress { get; set; }
            public string EndAddress { get; set; }
        }
        /// <summary>
        /// Sections holds the section names joined as APP, BOOT, the same text Save writes after
        /// -r=.
        /// </summary>
        public class SAVEData
        {
            public string S19SaveFile { get; set; }
            public string Format { get; set; }
            public string Sections { get; set; }
        }

        /// <summary>
        /// Created once in the constructor and emptied, not replaced, by Clear, so references held
        /// by callers stay valid across Load.
        /// </summary>
        public List<INITData> ListINITData;
        public List<FILLData> ListFILLData;
        public List<SECTIONData> ListSECTIONData;
        public List<ENCRYPTData> ListENCRYPTData;
        public List<CRCData> ListCRCData;
        public List<SIGINFOData> ListSIGINFOData;
        public List<SAVEData> ListSAVEData;

        private string inputImgPath;
        /// <summary>
        /// Path from the LOAD line; Clear does not reset it, so it keeps its old value when a
        /// loaded file has no LOAD line.
        /// </summary>
        public string InputImgPath
        {
            get { return inputImgPath; }
            set { SetProperty(ref inputImgPath, value); }
        }

        private string sigInfoWriteAddress;
        public string SigInfoWriteAddress
        {
            get { return sigInfoWriteAddress; }
            set { SetProperty(ref sigInfoWriteAddress, value); }
        }

        private string sigInfoEndian;
        /// <summary>
        /// Endian letter written after SIGINFOCHECK; Clear resets it to I.
        /// </summary>
        public string SigInfoEndian
        {
            get { return sigInfoEndian; }
            set { SetProperty(ref sigInfoEndian, value); }
        }
        #endregion

        #region "Function"
        /// <summary>
        /// The lists must exist before Clear runs, because Clear only empties them and then sets
        /// the SIGINFO defaults.
        /// </summary>
        public ConfigurationUTIP()
        {
            ListINITData = new List<INITData>();
            ListFILLData = new List<FILLData>();
            ListSECTIONData = new List<SECTIONData>();
            ListENCRYPTData = new List<ENCRYPTData>();
            ListCRCData = new List<CRCData>();
            ListSIGINFOData = new List<SIGINFOData>();
            ListSAVEData = new List<SAVEData>();
            Clear();
        }

        public void Clear()
        {
            ListINITData.Clear();
            ListFILLData.Clear();
            ListSECTIONData.Clear();
            ListENCRYPTData.Clear();
            ListCRCData.Clear();
            ListSIGINFOData.Clear();
            ListSAVEData.Clear();
            // Setting through the properties raises PropertyChanged for both, so bound views reset
            // too.
            SigInfoEndian = "I";
            SigInfoWriteAddress = "";
        }

        /// <summary>
        /// Removes every entry with a null or empty field from each of the seven lists and keeps
        /// the rest in their original order.
        /// </summary>
        public void CleanUnnecessaryData()
        {
            #region CleanINIT
            // After each removal the scan restarts at index 0 and stops at once when the list is
            // empty; only a complete entry advances i. For [A, bad, B] it removes bad, rescans A
            // and B, and ends with [A, B].
            for (int i = 0; i < ListINITData.Count(); )
            {
                if (string.IsNullOrEmpty(ListINITData[i].Begin) || (string.IsNullOrEmpty(ListINITData[i].End)))
                {
                    ListINITData.RemoveAt(i);

                    if (ListINITData.Count() == 0)
                        break;

                    i = 0;

                }
                else
                    i++;
            }
            #endregion

            #region CleanFILL
            // Same scan as for INIT; a FILL entry needs all four fields.
            for (int i = 0; i < ListFILLData.Count(); )
            {
                if (string.IsNullOrEmpty(ListFILLData[i].Begin) || (string.IsNullOrEmpty(ListFILLData[i].End))
                    || string.IsNullOrEmpty(ListFILLData[i].Operation) || string.IsNullOrEmpty(ListFILLData[i].Parameter))
                {
                    ListFILLData.RemoveAt(i);

                    if (ListFILLData.Count() == 0)
                        break;

                    i = 0;

                }
                else
                    i++;
            }
            #endregion

            #region CleanSection
            // A section needs Begin, End and Name.
            for (int i = 0; i < ListSECTIONData.Count(); )
            {
                if (string.IsNullOrEmpty(ListSECTIONData[i].Begin) || (string.IsNullOrEmpty(ListSECTIONData[i].End))
                    || string.IsNullOrEmpty(ListSECTIONData[i].Name))
                {
                    ListSECTIONData.RemoveAt(i);

                    if (ListSECTIONData.Count() == 0)
                        break;

                    i = 0;

                }
                else
                    i++;
            }
            #endregion

            #region CleanEncrypt
            // An ENCRYPT entry needs Key, InfoAddress and Endian.
            for (int i = 0; i < ListENCRYPTData.Count(); )
            {
                if (string.IsNullOrEmpty(ListENCRYPTData[i].Key) || (string.IsNullOrEmpty(ListENCRYPTData[i].InfoAddress))
                    || string.IsNullOrEmpty(ListENCRYPTData[i].Endian))
                {
                    ListENCRYPTData.RemoveAt(i);

                    if (ListENCRYPTData.Count() == 0)
                        break;

                    i = 0;

                }
                else
                    i++;
            }
            #endregion

            #region cleanCRCSUM
            // All five CRC fields must be non-empty.
            for (int i = 0; i < ListCRCData.Count(); )
            {
                if (string.IsNullOrEmpty(ListCRCData[i].SECTION) || (string.IsNullOrEmpty(ListCRCData[i].InitAddress))
                    || string.IsNullOrEmpty(ListCRCData[i].WriteAddress) || string.IsNullOrEmpty(ListCRCData[i].Endian)
                    || string.IsNullOrEmpty(ListCRCData[i].DefaultValue))
                {
                    ListCRCData.RemoveAt(i);

                    if (ListCRCData.Count() == 0)
                        break;

                    i = 0;

                }
                else
                    i++;
            }
            #endregion

            #region cleanSIGINFO
            // A SIGINFO range needs both addresses.
            for (int i = 0; i < ListSIGINFOData.Count(); )
            {
                if (string.IsNullOrEmpty(ListSIGINFOData[i].StartAddress) || (string.IsNullOrEmpty(ListSIGINFOData[i].EndAddress)))
                {
                    ListSIGINFOData.RemoveAt(i);

                    if (ListSIGINFOData.Count() == 0)
                        break;

                    i = 0;

                }
                else
                    i++;
            }
            #endregion
            #region cleanSAVE
            // A save entry needs the file, the format and the section text.
            for (int i = 0; i < ListSAVEData.Count(); )
            {
                if (string.IsNullOrEmpty(ListSAVEData[i].S19SaveFile) || (string.IsNullOrEmpty(ListSAVEData[i].Format))
                    || string.IsNullOrEmpty(ListSAVEData[i].Sections))
                {
                    ListSAVEData.RemoveAt(i);

                    if (ListSAVEData.Count() == 0)
                        break;

                    i = 0;

                }
                else
                    i++;
            }
            #endregion
        }

        /// <summary>
        /// Load UTIP configuration file
        /// </summary>
        /// <param name="path">Input your configuration file path.</param>
        /// <returns>True/False</returns>
        public bool Load(string path)
        {
            // Returns false without touching the current data when the file is missing; otherwise
            // all lists are cleared and rebuilt. A line with too few tokens throws an index error
            // and leaves the lists partly filled.
            FileInfo fileInfo = new FileInfo(path);
            if (!fileInfo.Exists)
                return false;
            string line;
            using (StreamReader sr = new StreamReader(path))
            {
                Clear();
                while ((line = sr.ReadLine()) != null)
                {
                    #region 檢查是否為註解或是空字元
                    // Only a # in the very first column marks a comment; indented lines still go
                    // through the keyword checks, which ignore leading white space and case.
                    if ((line != "") && (line[0] != '#'))   //不是空行 且不是註解行
                    {
                        #region 檢查此行是/否 有init
                        // Each keyword has its own if, and lines with any other keyword, such as
                        // the closing exit, add nothing.
                        if (line.TrimStart().ToLower().StartsWith("init"))
                        {
                            // At each position Split tries the separators in array order, so -r
                            // and -op win over the lone dash: INIT -r=0x1000-0x1FFF gives [INIT,
                            // 0x1000, 0x1FFF].
                            string[] seperators = { "-r", "-op", "-", " ", "\t", "=" };
                            string[] words = line.Split(seperators, StringSplitOptions.RemoveEmptyEntries);
                            ListINITData.Add(new INITData { Begin = words[1], End = words[2] });
                        }
                        #endregion

                        #region 檢查此行是/否 有load
                        if (line.TrimStart().ToLower().StartsWith("load"))
                        {
                            // Everything after the first five characters is the path, matching the
                            // LOAD prefix and space that Save writes; spaces inside the path are
                            // kept.
                            InputImgPath = line.Substring(5);
                        }
                        #endregion

                        #region 檢查此行是/否 有fill
                        if (line.TrimStart().ToLower().StartsWith("fill"))
                        {
                            string[] seperators = { "-r", "-op", "-", " ", "\t", "=" };
                            // FILL overwrite -r=0x100-0x1FF -op=0xFF gives [FILL, overwrite,
                            // 0x100, 0x1FF, 0xFF], hence the index order below.
                            string[] words = line.Split(seperators, StringSplitOptions.RemoveEmptyEntries);
                            // The word overview, compared case-sensitively, is stored as the
                            // overwrite operation.
                            if (words[1] == "overview")
                            {
                                words[1] = Utip_Define.Operation_OVERWRITE;
                            }
                            ListFILLData.Add(new FILLData { Begin = words[2], End = words[3], Operation = words[1], Parameter = words[4] });
                        }
                        #endregion

                        #region 檢查此行是/否 有section
                        if (line.TrimStart().ToLower().StartsWith("section"))
                        {
                            string[] seperators = { "'", "-r", "-", " ", "\t", "=" };
                            // The quote is a separator, so SECTION 'APP' -r=0x100-0x1FF gives
                            // [SECTION, APP, 0x100, 0x1FF].
                            string[] words = line.Split(seperators, StringSplitOptions.RemoveEmptyEntries);
                            ListSECTIONData.Add(new SECTIONData { Begin = words[2], End = words[3], Name = words[1] });
                        }
                        #endregion

                        #region 檢查此行是/否 有encrypt
                        if (line.TrimStart().ToLower().StartsWith("encrypt"))
                        {
                            string[] seperators = { "(", ")", ",", " ", "\t" };
                            // ENCRYPT (K, 0x400, 'I') gives [ENCRYPT, K, 0x400, 'I'], and the
                            // quotes are then removed from the endian letter.
                            string[] words = line.Split(seperators, StringSplitOptions.RemoveEmptyEntries);
                            words[3] = words[3].Replace("'I'", "I");
                            words[3] = words[3].Replace("'M'", "M");
                            ListENCRYPTData.Add(new ENCRYPTData { Key = words[1], InfoAddress = words[2], Endian = words[3] });
                        }
                        #endregion

                        #region 檢查此行是/否 有crcsum
                        if (line.TrimStart().ToLower().StartsWith("crcsum"))
                        {
                            string[] seperators = { " ", "-r", "-w", "-i", "\t", "=" };
                            // CRCSUM CRC16 I -r=APP -w=0x200 -i=0x300 gives [CRCSUM, CRC16, I,
                            // APP, 0x200, 0x300]; -v is not a separator, so -v=5 leaves -v at
                            // index 5 and 5 at index 6.
                            string[] words = line.Split(seperators, StringSplitOptions.RemoveEmptyEntries);
                            bool isDefault = words[5] == "-v";    // Save writes -v=DefaultValue for an empty InitAddress
                            ListCRCData.Add(new CRCData { SECTION = words[3], InitAddress = isDefault ? "" : words[5], WriteAddress = words[4], Endian = words[2], DefaultValue = isDefault ? words[6] : "0" });
                        }
                        #endregion


                        #region 檢查此行是/否 有siginfocheck
                        if (line.TrimStart().ToLower().StartsWith("siginfocheck"))
                        {
                            // Space is not a separator here, so SIGINFOCHECK I -r=0x10-0x20,
                            // 0x30-0x40 -w=0x500 gives three words: the keyword with the endian,
                            // the whole range list, and 0x500.
                            string[] seperators = { "-r", "-w", "\t", "=" };
                            string[] words = line.Split(seperators, StringSplitOptions.RemoveEmptyEntries);
                            string paraEndian = words[0].Trim();
                            SigInfoEndian = paraEndian.Split(' ')[1];
                            SigInfoWriteAddress = words[2];
                            // Each comma-separated range is trimmed and split at its dash, giving
                            // two entries in the example; further SIGINFOCHECK lines add ranges
                            // and overwrite the endian and write address.
                            foreach (string addrOffset in words[1].Split(','))
                            {
                                string[] fromTo = addrOffset.Trim().Split('-');
                                ListSIGINFOData.Add(new SIGINFOData
                                {
                                    StartAddress = fromTo[0],
                                    EndAddress = fromTo[1]
                                });
                            }
                        }
                        #endregion
                        #region 檢查此行是/否 有save
                        if (line.TrimStart().ToLower().StartsWith("save"))
                        {
                            string[] seperators = { "'", "-r", "-", " ", ",", "\t", "=" };
                            string[] words = line.Split(seperators, StringSplitOptions.RemoveEmptyEntries);
                            // Splitting on the quote alone yields the prefix, the file name and
                            // the rest, so save 'out dir/a-b.s19' S19 -r=APP, BOOT becomes [save,
                            // out dir/a-b.s19, S19, APP, BOOT].
                            string[] quoted = line.Split('\'');
                            if (quoted.Length > 2)    // the file between the quotes may hold a dash or a space
                                words = new[] { quoted[0].Trim(), quoted[1] }.Concat(quoted[2].Split(seperators, StringSplitOptions.RemoveEmptyEntries)).ToArray();
                            // Every word from index 3 on is a section name; they are joined with a
                            // comma and space to APP, BOOT, the form Save writes back.
                            string sects = "";
                            for (int i = 3; i < words.Length; i++)
                            {
                                sects += words[i];
                                if ((i + 1) < words.Length)
                                {
                                    sects += ", ";
                                }
                            }
                            ListSAVEData.Add(new SAVEData { S19SaveFile = words[1], Format = words[2], Sections = sects });
                        }
                        #endregion
                    }
                    #endregion
                }
                sr.Close();
            }
            return true;
        }

        /// <summary>
        /// Save UTIP configuration file
        /// </summary>
        /// <param name="path">Input your configuration file path.</param>
        /// <returns>True/False</returns>
        public bool Save(string path)
        {
            // Overwrites the file with the blocks under # headings in the order INIT, LOAD, FILL,
            // SECTION, ENCRYPT, CRCSUM, SIGINFOCHECK, save, then exit with no trailing newline,
            // and returns true. Entries with an empty field are skipped, except ENCRYPT entries,
            // which are written as they are.
            using (StreamWriter sw = new StreamWriter(path))
            {
                sw.WriteLine("# This is the UTIP Configuration File");
                sw.WriteLine("");
                sw.WriteLine("# Init Area");
                foreach (var init in ListINITData)
                {
                    if (init.Begin != "" && init.End != "")
                        sw.WriteLine("INIT -r={0}-{1}", init.Begin, init.End);
                }
                sw.WriteLine("");
                sw.WriteLine("# Load file");
                // LOAD is written even when InputImgPath is null or empty, as LOAD followed by a
                // space.
                sw.WriteLine("LOAD {0}", InputImgPath);
                sw.WriteLine("");
                sw.WriteLine("# Fill Area");
                foreach (var fill in ListFILLData)
                {
                    if (fill.Begin != "" && fill.End != "" && fill.Operation != "" && fill.Parameter != "")
                        sw.WriteLine("FILL {0} -r={1}-{2} -op={3}", fill.Operation, fill.Begin, fill.End, fill.Parameter);
                }
                sw.WriteLine("");
                sw.WriteLine("# Section Area");
                foreach (var section in ListSECTIONData)
                {
                    if (section.Begin != "" && section.End != "" && section.Name != "")
                        sw.WriteLine("SECTION '{0}' -r={1}-{2}", section.Name, section.Begin, section.End);
                }
                sw.WriteLine("");
                sw.WriteLine("# ENCRYPT Information");
                foreach (var encry in ListENCRYPTData)
                {
                    sw.WriteLine("ENCRYPT ({0}, {1}, '{2}') ", encry.Key, encry.InfoAddress, encry.Endian);
                }
                sw.WriteLine("");
                sw.WriteLine("# CRCSUM Information");
                foreach (var crc in ListCRCData)
                {
                    // InitAddress may be empty here, because Load stores an empty one when the
                    // line had -v.
                    if (crc.SECTION != "" && crc.WriteAddress != "" && crc.Endian != "" && crc.DefaultValue != "")
                    {
                        sw.Write("CRCSUM CRC16 {0} -r={1} -w={2} ", crc.Endian, crc.SECTION, crc.WriteAddress);
                        if (crc.InitAddress != "")
                            sw.WriteLine("-i={0} ", crc.InitAddress);
                        else
                            sw.WriteLine("-v={0} ", crc.DefaultValue);
                    }
                }
                sw.WriteLine("");
                sw.WriteLine("# SIGINFO Information, Only FDT Enable support");
                // One line covers all ranges, for example SIGINFOCHECK I -r=0x10-0x20, 0x30-0x40
                // -w=0x500, which Load splits back into the same entries.
                if ((ListSIGINFOData.Count() > 0) && !string.IsNullOrEmpty(SigInfoWriteAddress)){
                    var sb = new StringBuilder();
                    sb.Append("SIGINFOCHECK ");
                    sb.Append(SigInfoEndian);
                    sb.Append(" -r=");
                    sb.Append(GetReadAddressListString());
                    sb.Append(" -w=");
                    sb.Append(sigInfoWriteAddress);
                    sw.WriteLine(sb.ToString());
                }
                sw.WriteLine("");
                sw.WriteLine("# Save Information");
                foreach (var save in ListSAVEData)
                {
                    if (save.S19SaveFile != "" && save.Format != "" && save.Sections != "")
                        sw.WriteLine("save '{0}' {1} -r={2}", save.S19SaveFile, save.Format, save.Sections);
                }
                sw.WriteLine("");
                sw.Write("exit");
                sw.Close();
            }
            return true;
        }

        /// <summary>
        /// Joins complete ranges as start-end pieces separated by a comma and space, so two entries
        /// give 0x10-0x20, 0x30-0x40; entries with an empty start or end are left out. Serves both
        /// the SIGINFOCHECK -r list and the INI range lines.
        /// </summary>
        private string GetReadAddressListString(){
            var sb = new StringBuilder();
            for (int i = 0; i < ListSIGINFOData.Count(); i++)
            {
                SIGINFOData sigInfo = ListSIGINFOData[i];
                if (sigInfo.StartAddress != "" && sigInfo.EndAddress != "")
                {
                    sb.AppendFormat("{0}-{1}", sigInfo.StartAddress, sigInfo.EndAddress);
                    if (i != ListSIGINFOData.Count() - 1)
                        sb.Append(", ");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns false when there is no save entry or no section named signature. Otherwise it
        /// writes the INI text to a fixed file name in the current working directory, replacing any
        /// existing file, and returns true.
        /// </summary>
        public bool SaveSiginfoIni()
        {
            if (ListSAVEData.Count() == 0)
                return false;
            // Only the first save entry's file becomes the firmware file name.
            var loadedS19File = ListSAVEData[0].S19SaveFile;
            var readAddress = GetReadAddressListString();
            var sigOffset = "";
            foreach (var section in ListSECTIONData)
            {
                if (section.Name.ToLower() == "signature")
                    sigOffset = section.Begin;
            }
            if (sigOffset == "")
                return false;

            var iniText = GetIniText(loadedS19File, readAddress, sigOffset);
            var sw = new StreamWriter("aSIMs_sample_ini.ini");
            sw.Write(iniText);
            sw.Close();
            return true;
        }

        /// <summary>
        /// Fixed INI template in which only the firmware file name, the range list and the
        /// signature start offset vary; the same range list goes into both Signature.1 and
        /// Encryption.1.
        /// </summary>
        private string GetIniText(string s19File, string readAddress, string sigOffset)
        {
            var sb = new StringBuilder();
            sb.AppendLine("[Firmware Signing Tool Configuration]");
            sb.AppendLine("[CONFIG_START]");
            sb.AppendLine("[MANDATORY_CONFIG_START]");

            sb.AppendLine("Firmware_INFO.FileType=Srecord");
            // \r\n is written explicitly so these lines end like the AppendLine lines on Windows.
            sb.AppendFormat("Firmware_INFO.FirmwareFileName={0}\r\n", s19File);
            sb.AppendLine("Firmware_INFO.IncludeDelimiterAndLength=YES");


            sb.AppendLine("[SIGNATURE_START]");
            sb.AppendLine("SignatureCount=1");
            sb.AppendFormat("Signature.1={0}\r\n", readAddress);
            sb.AppendLine("[SIGNATURE_END]");


            sb.AppendLine("[ENCRYPTION_START]");
            sb.AppendLine("AutoEncryptionSetting=NO");
            sb.AppendLine("EncryptionCount=1");
            sb.AppendFormat("Encryption.1={0}\r\n", readAddress);
            sb.AppendLine("[ENCRYPTION_END]");


            sb.AppendLine("[OTA_FKMETADATA_START]");
            sb.AppendLine("FK_META.StartOffset=0x00001000");
            sb.AppendLine("FK_META.FirmwareId=37110-1EA07");
            sb.AppendLine("FK_META.FirmwareVersion=0x00343132");
            sb.AppendLine("FK_META.MemoryAddressingType=64");
            sb.AppendLine("[OTA_FKMETADATA_END]");

            sb.AppendLine("[MANDATORY_CONFIG_END]");

            sb.AppendLine("[USER_OPTION_CONFIG_START]");
            sb.AppendLine("ECU_INFO.Company = CYVODOR");
            sb.AppendLine("ECU_INFO.Name = SBW");
            sb.AppendLine("ECU_INFO.SerialNumber = 123456789");
            sb.AppendLine("ECU_INFO.ModelNumber = 123456789");
            sb.AppendLine("ECU_INFO.HwVersion = 123456789");
            sb.AppendLine("ECU_INFO.SwVersion = 123456789");
            sb.AppendLine("DEVELOPER_INFO.DeveloperName = deleveloper");
            sb.AppendLine("DEVELOPER_INFO.Contact = name@company.com");
            sb.AppendLine("Firmware_INFO.UseCyvodorHeader = No");
            sb.AppendLine("Firmware_INFO.CyvodorHeaderAddress =");
            sb.AppendLine("SignatureStartOffsetCount = 1");
            sb.AppendFormat("Signature.1.StartOffset = {0}\r\n", sigOffset);
            sb.AppendLine("[USER_OPTION_CONFIG_END]");

            sb.AppendLine("[CONFIG_END]");
            return sb.ToString();
        }
        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        protected void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Helper method for Property set calls
        /// </summary>
        /// <param name="storage">Store the value</param>
        /// <param name="value">New Value</param>
        protected bool SetProperty<T>(
            ref T storage,
            T value,
            [System.Runtime.CompilerServices.CallerMemberName]
            string propertyName = null)
        {
            // Equal values, compared with object.Equals, return false and raise no event;
            // CallerMemberName supplies the calling property's name, so setters pass only storage
            // and value.
            if (object.Equals(storage, value))
            {
                return false;
            }

            storage = value;
            this.OnPropertyChanged(propertyName);
            return true;
        }
        #endregion
    }
}
