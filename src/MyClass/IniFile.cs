/*
 * Wraps the Win32 private profile functions for the single ini file path given at construction.
 * Reads go through a 1024-character buffer, and the integer methods are the string methods plus
 * parsing or formatting.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace seltalor.MyClass
{
    /// <summary>
    /// 读写 ini 配置文件：[节] 键=值
    /// </summary>
    class IniFile
    {
        /// <summary>
        /// CharSet.Unicode binds the wide-character versions, so sections, keys and values keep
        /// non-ASCII text.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string strSection, string strKey, string strDefault, StringBuilder sbReturn, int intSize, string strFilePath);

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern bool WritePrivateProfileString(string strSection, string strKey, string strValue, string strFilePath);

        private string mstrFilePath;

        public IniFile(string strFilePath)
        {
            mstrFilePath = strFilePath;
        }

        public string ReadString(string strSection, string strKey, string strDefault)
        {
            // A missing key or file yields strDefault. A value longer than the buffer comes back
            // cut short, because the API copies at most intSize characters including the
            // terminator.
            StringBuilder sbReturn = new StringBuilder(1024);
            GetPrivateProfileString(strSection, strKey, strDefault, sbReturn, sbReturn.Capacity, mstrFilePath);
            return sbReturn.ToString();
        }

        public void WriteString(string strSection, string strKey, string strValue)
        {
            // A null strValue makes the API delete the key, and a null strKey removes the whole
            // section.
            WritePrivateProfileString(strSection, strKey, strValue, mstrFilePath);
        }

        public int ReadInt(string strSection, string strKey, int intDefault)
        {
            int intValue;
            // The default is passed in as text, so a missing key parses back to intDefault. A
            // present but non-numeric value such as "abc" also yields intDefault.
            if (int.TryParse(ReadString(strSection, strKey, intDefault.ToString()).Trim(), out intValue))
                return intValue;
            return intDefault;
        }

        public void WriteInt(string strSection, string strKey, int intValue)
        {
            WritePrivateProfileString(strSection, strKey, intValue.ToString(), mstrFilePath);
        }
    }
}
