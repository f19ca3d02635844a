/*
 * Gathers descriptions of the local machine (host name, environment, OS name, MAC address,
 * processor ID and name, and disk models with serials), mostly through WMI queries. A static
 * constructor runs one "SELECT * FROM" query for each WmiType name and caches the result
 * collections. The two processor methods read the Win32_Processor entry from that cache, while the
 * other methods query Environment, Dns or WMI afresh on every call. GetHardDriveInfo pairs disk
 * models and physical-media serial numbers by their position in two separate queries.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Text;
using System.Management;
using Microsoft.VisualBasic.Devices;   //Added reference to Microsoft.VisualBasic
using System.Collections.ObjectModel;

namespace seltalor.MyClass
{
    class MacClass
    {
        /// <summary>
        /// Keyed by WmiType member name, so lookups must pass enum.ToString() and not a hand-typed
        /// class name.
        /// </summary>
        static private Dictionary<string, ManagementObjectCollection> WmiDict;
        static MacClass()
        {
            WmiDict = new Dictionary<string, ManagementObjectCollection>();
            // Enum.GetNames returns distinct names, so Add never meets a duplicate key here; each
            // name doubles as the WMI class queried.
            foreach (string key in Enum.GetNames(typeof(WmiType)))
            {
                WmiDict.Add(key, new ManagementObjectSearcher("SELECT * FROM " + key).Get());
            }
        }

        /// <summary>
        ///获取计算机名
        /// </summary>
        static public string GetComputerName()
        {
            return System.Net.Dns.GetHostName();
        }

        /// <summary>
        /// 获取本机环境
        /// </summary>
        static public string OSInfo()
        {
            StringBuilder sb = new StringBuilder();
            // Produces one semicolon-terminated list of labelled fields; the language is the
            // English name of the installed UI culture, not the current thread culture.
            sb.AppendFormat("机器名:{0};操作系统:{1};系统文件夹:{2};语言:{3};.NET:{4};当前目录:{5};当前用户:{6};",
                            Environment.MachineName, Environment.OSVersion, Environment.SystemDirectory,
                            System.Globalization.CultureInfo.InstalledUICulture.EnglishName,
                            Environment.Version, Environment.CurrentDirectory, Environment.UserName);

            return sb.ToString();

        }
        static public string GetOSName()
        {

            ComputerInfo cinterp = new ComputerInfo();
            return cinterp.OSFullName;

        }

        //获取本机MAC地址
        static public string GetMacAddress()
        {
            // Starts as a single space, so the caller gets " " when no adapter is IP-enabled; with
            // several enabled adapters the last one enumerated wins.
            string strMac = " ";
            using (ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration"))
            {

                foreach (ManagementObject mo in mc.GetInstances())
                {

                    if ((bool)mo["IPEnabled"])
                    {
                        strMac = mo["MacAddress"].ToString();
                    }
                    mo.Dispose();
                }
            }
            return strMac.ToString();

        }
        //获取CPUID
        static public string GetCPUID()
        {
            string strRet = string.Empty;

            // Only the first processor is read; with no processor rows the result stays the empty
            // string.
            foreach (ManagementBaseObject mbo in WmiDict[WmiType.Win32_Processor.ToString()])
            {
                strRet = mbo["Processorid"].ToString();
                break;
            }

            return strRet;
        }

        //获取CPU名称
        static public string GetCPUName()
        {
            StringBuilder sb = new StringBuilder();
            foreach (ManagementBaseObject mbo in WmiDict[WmiType.Win32_Processor.ToString()])
            {
                // Appending a null Name adds nothing, so a missing value yields an empty string
                // rather than an exception.
                sb.Append(mbo["Name"]);
                break;
            }
            return sb.ToString();
        }

        //Hard Drive information class
        static public ObservableCollection<HardDriveClass> GetHardDriveInfo()
        {
            ObservableCollection<HardDriveClass> myHardDriveList = new ObservableCollection<HardDriveClass>();
            try
            {
                myHardDriveList.Clear();
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive");
                foreach (ManagementObject share in searcher.Get())
                {
                    HardDriveClass oneHardDrive = new HardDriveClass();
                    oneHardDrive.Model = share["Model"].ToString().Trim();
                    myHardDriveList.Add(oneHardDrive);
                }

                // Serials are matched by index: the i-th Win32_PhysicalMedia row fills the i-th
                // drive, and media rows beyond the drive count are ignored.
                ManagementObjectSearcher searcher2 = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMedia");
                int i = 0;
                foreach (ManagementObject share in searcher2.Get())
                {
                    if (i >= myHardDriveList.Count)
                    {
                        break;
                    }

                    HardDriveClass onehard = myHardDriveList[i];
                    // A null SerialNumber is stored as an empty string so PhysicalSN is never null
                    // for matched drives.
                    if (share["SerialNumber"] == null)
                    {
                        onehard.PhysicalSN = "";
                    }
                    else
                    {
                        onehard.PhysicalSN = share["SerialNumber"].ToString().Trim();
                    }
                    i++;
                }
            }
            catch (Exception err)
            {
                // After the message the partly filled list is still returned, so callers can
                // receive drives without serials or an empty list.
                MessageBox.Show(err.Message);
            }

            return myHardDriveList;
        }
    }
}
