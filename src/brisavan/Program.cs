/*
 * Runs a command-line pipeline that loads an INI file and builds a memory image from it and an S19
 * input file. It then fills and encrypts the image, adds a CRC, optionally writes SIGINFO data,
 * and saves the result. A ConfigurationUTIP object is created and handed to a UtipMemory before it
 * is loaded; Main reads its InputImgPath and ListSIGINFOData later in the sequence. Each step
 * returns a bool. The first false prints a UTIP_FAIL line with a step number and stops, and only a
 * full run prints UTIP_SUCCESS.
 */
using ReProgrammingTool.UTIP;
using System;
using System.IO;
using System.Linq;

namespace brisavan
{
    class Program
    {

        /// <summary>
        /// Main returns void, so the process exit code is the same on success and failure; callers
        /// have to read the printed UTIP_SUCCESS or UTIP_FAIL text.
        /// </summary>
        static void Main(string[] args)
        {
            // brisavan.exe utip_info.ini
            if (args.Length != 1) //utip information
            {
                Console.WriteLine("The parameter is incorrect.");
                return;
            }

            string strUTIPInfo = args[0];
            FileInfo fileUTIPInfo = new FileInfo(strUTIPInfo);
            if (!fileUTIPInfo.Exists)
            {
                Console.WriteLine("UTIP_FAIL 1");
                return;
            }
            ConfigurationUTIP cfgUtergeUtip = new ConfigurationUTIP();
            UtipMemory utipMemory = new UtipMemory(cfgUtergeUtip, null);
            //加载ini文件
            if (!cfgUtergeUtip.Load(strUTIPInfo))
            {
                Console.WriteLine("UTIP_FAIL 2");
                return;
            }
            //从ini转换为UtipConfig;
            if (!utipMemory.GetUserConfigFromGUI())
            {
                Console.WriteLine("UTIP_FAIL 3 :{0}", utipMemory.errLog);
                return;
            }
            //设置不同的地址
            if (!utipMemory.SetUtipMemory())
            {
                Console.WriteLine("UTIP_FAIL 4");
                return;
            }
            //填充 base0 0xff
            if (!utipMemory.FillOperation(true))
            {
                Console.WriteLine("UTIP_FAIL 6(t) : {0}", utipMemory.errLog);
                return;
            }
            //导入S19文件;
            if (!utipMemory.LoadS19File(cfgUtergeUtip.InputImgPath))
            {
                Console.WriteLine("UTIP_FAIL 5");
                return;
            }
            //填充操作
            if (!utipMemory.FillOperation(false))
            {
                Console.WriteLine("UTIP_FAIL 6(f) : {0}", utipMemory.errLog);
                return;
            }
            //对内存进行加密操作
            if (!utipMemory.Encrypt_Operation())
            {
                Console.WriteLine("UTIP_FAIL 7");
                return;
            }
            //CRC32
            if (!utipMemory.CRC_Operation())
            {
                Console.WriteLine("UTIP_FAIL 8 : {0}", utipMemory.errLog);
                return;
            }
            //SIGINFO
            if (cfgUtergeUtip.ListSIGINFOData.Count() > 0)
            {
                if (!utipMemory.SIGINFO_Writing())
                {
                    Console.WriteLine("UTIP_FAIL 10");
                    return;
                }
                // 缓存上次的SIGINFO参数值
                if (!cfgUtergeUtip.SaveSiginfoIni())
                {
                    Console.WriteLine("UTIP_FAIL 11");
                    return;
                }
            }
            if (!utipMemory.SaveFile())
            {
                Console.WriteLine("UTIP_FAIL 9 : {0}", utipMemory.errLog);
                return;
            }
            Console.WriteLine("UTIP_SUCCESS");
        }
    }
}
