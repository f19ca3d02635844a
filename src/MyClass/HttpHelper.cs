/*
 * Checks and registers this PC with the licence service. Both public methods build a form of
 * fields, and PostToService posts it to the configured address plus an action name, then turns the
 * JSON reply into a dictionary. ReadInt and ReadString pull fields out of that dictionary, falling
 * back to 0 or an empty string when a key is missing or null. The machine code sent in every
 * request is an MD5 of the CPU ID joined with the first drive's physical SN. VerifyPCNew stores a
 * LicenseClass in Var.gLicense on a positive answer, while RegPC sets nothing in Var and only
 * returns the result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows;

namespace seltalor.MyClass
{
    /// <summary>
    /// Client of the licence service. The service's address is [url] licence_service in Resources\Config\config.ini.
    /// Requests are form posts (machine_code, and for a registration sn, company_name, contact, mobile);
    /// answers are JSON: result (1 licensed/registered, -1 refused and the program closes, -2 and -4 licensed
    /// with a notice, anything else not licensed), msg, and for a licence company_name, activated_time,
    /// after_sales_service_time, sn, is_multilanguage.
    /// </summary>
    class HttpHelper
    {
        /// <summary>
        /// Returned on every failure path and whenever a reply field is missing or unparsable. Its
        /// value 0 matches none of the switch cases, so it means not licensed.
        /// </summary>
        private const int RESULT_NOT_LICENSED = 0;

        /// <summary>
        /// Returns the service's result unchanged for 1, -1, -2 and -4, and 0 for any other number
        /// or any exception. blnShowMsg only decides whether message boxes appear. Example: a reply
        /// with result -2 reads as -2, stores a licence, and returns -2.
        /// </summary>
        public static int VerifyPCNew(bool blnShowMsg)
        {
            int intResult = RESULT_NOT_LICENSED;

            try
            {
                string strMachineCode = GetMachineCode();

                Dictionary<string, string> dicData = new Dictionary<string, string>();
                dicData.Add("machine_code", strMachineCode);

                // Throws WebException when the service is unreachable or times out, and other
                // exceptions when the reply cannot be parsed. Both kinds are caught below.
                Dictionary<string, object> dicAnswer = PostToService("verify_pc", dicData);
                intResult = ReadInt(dicAnswer, "result");

                switch (intResult)
                {
                    case 1:
                    case -2:
                    case -4:
                        // Var.gLicense is replaced only on these three results. On -1, on the
                        // default branch or after an exception, it keeps whatever it held before.
                        LicenseClass license = new LicenseClass();
                        license.IsActived = 1;
                        // A missing or non-numeric is_multilanguage reads as 0 through ReadInt.
                        license.IsMultilanguage = ReadInt(dicAnswer, "is_multilanguage");
                        license.CompanyName = ReadString(dicAnswer, "company_name");
                        license.ActivatedTime = ReadString(dicAnswer, "activated_time");
                        license.AfterSalesServiceTime = ReadString(dicAnswer, "after_sales_service_time");
                        license.MachineCode = strMachineCode;
                        license.SN = ReadString(dicAnswer, "sn");
                        Var.gLicense = license;
                        break;

                    case -1:
                        // -1 is returned as is rather than folded into 0, so the caller can tell a
                        // refusal from a plain failure. The message box appears only when
                        // requested and when the reply carries text.
                        if (blnShowMsg && ReadString(dicAnswer, "msg").Length > 0)
                        {
                            MessageBox.Show(ReadString(dicAnswer, "msg"));
                        }
                        break;

                    default:
                        // Any other number, such as 2 or -3, becomes 0.
                        intResult = RESULT_NOT_LICENSED;
                        break;
                }
            }
            catch (WebException)
            {
                // The service can't be reached: the online trial.
                intResult = RESULT_NOT_LICENSED;
            }
            catch (Exception ex)
            {
                // Other failures, such as a reply that is not JSON, also end as 0. Unlike the
                // silent unreachable case above, these are shown to the user when blnShowMsg is
                // set.
                intResult = RESULT_NOT_LICENSED;
                if (blnShowMsg)
                {
                    MessageBox.Show(ex.Message);
                }
            }

            return intResult;
        }

        /// <summary>
        /// Returns the service's result unchanged, or 0 on any exception. Unlike VerifyPCNew it
        /// does not catch WebException separately, so with blnShowMsg set an unreachable service
        /// shows the exception message.
        /// </summary>
        public static int RegPC(string strSerialNo, string strCompanyName, string strContact, string strMobile, bool blnShowMsg)
        {
            int intResult = RESULT_NOT_LICENSED;

            try
            {
                Dictionary<string, string> dicData = new Dictionary<string, string>();
                dicData.Add("machine_code", GetMachineCode());
                // Null arguments are posted as empty values, because PostToService escapes
                // kv.Value ?? "".
                dicData.Add("sn", strSerialNo);
                dicData.Add("company_name", strCompanyName);
                dicData.Add("contact", strContact);
                dicData.Add("mobile", strMobile);

                Dictionary<string, object> dicAnswer = PostToService("reg_pc", dicData);
                intResult = ReadInt(dicAnswer, "result");

                // Any result other than 1, including -1 and numbers the service never documents,
                // shows msg when there is one. The number is returned unchanged either way.
                if (intResult != 1 && blnShowMsg && ReadString(dicAnswer, "msg").Length > 0)
                {
                    MessageBox.Show(ReadString(dicAnswer, "msg"));
                }
            }
            catch (Exception ex)
            {
                intResult = RESULT_NOT_LICENSED;
                if (blnShowMsg)
                {
                    MessageBox.Show(ex.Message);
                }
            }

            return intResult;
        }

        private static string GetMachineCode()
        {
            string strDiskSN = "";

            ObservableCollection<HardDriveClass> lstHardDrive = MacClass.GetHardDriveInfo();
            // Only the first drive in the list counts. With no drive, or a null SN, the hash
            // covers the CPU ID alone.
            if (lstHardDrive.Count > 0 && lstHardDrive[0].PhysicalSN != null)
            {
                strDiskSN = lstHardDrive[0].PhysicalSN;
            }

            // The CPU ID and disk SN are joined with no separator before hashing.
            return EncryptClass.GetMd5(MacClass.GetCPUID() + strDiskSN, 32);
        }

        private static Dictionary<string, object> PostToService(string strAction, Dictionary<string, string> dicData)
        {
            string strURL = Var.giniConfig.ReadString("url", "licence_service", "http://127.0.0.1:8765/").Trim();
            if (!strURL.EndsWith("/"))
            {
                strURL += "/";
            }

            StringBuilder sbBody = new StringBuilder();
            foreach (KeyValuePair<string, string> kv in dicData)
            {
                if (sbBody.Length > 0)
                {
                    sbBody.Append("&");
                }
                // Each value is percent-escaped so that & or = inside a company name cannot split
                // the fields. Keys are written raw because they are fixed names.
                sbBody.Append(kv.Key).Append("=").Append(Uri.EscapeDataString(kv.Value ?? ""));
            }
            byte[] bytBody = Encoding.UTF8.GetBytes(sbBody.ToString());

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(strURL + strAction);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            // ContentLength must equal the number of bytes written below. It is therefore taken
            // from the UTF-8 byte array, not the string length, since the two differ for Chinese
            // text.
            request.ContentLength = bytBody.Length;
            // In milliseconds: after 10 s without a response, GetResponse throws a WebException.
            request.Timeout = 10000;

            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(bytBody, 0, bytBody.Length);
            }

            string strAnswer;
            // GetResponse also throws WebException for non-success HTTP statuses, so an error page
            // never reaches the JSON parse.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                strAnswer = reader.ReadToEnd();
            }

            // JSON numbers come back as boxed numeric objects rather than strings, which is why
            // ReadInt goes through ToString and TryParse instead of a cast.
            return new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(strAnswer);
        }

        /// <summary>
        /// Returns 0 for a missing key, a null value, or text that is not a whole number. For
        /// example, 1 gives 1, but 1.5 gives 0 because "1.5" fails int.TryParse.
        /// </summary>
        private static int ReadInt(Dictionary<string, object> dicAnswer, string strKey)
        {
            int intValue;

            if (dicAnswer == null || !dicAnswer.ContainsKey(strKey) || dicAnswer[strKey] == null)
            {
                return RESULT_NOT_LICENSED;
            }
            if (int.TryParse(dicAnswer[strKey].ToString(), out intValue))
            {
                return intValue;
            }
            return RESULT_NOT_LICENSED;
        }

        /// <summary>
        /// Returns "" instead of null, so callers can test Length without a null check.
        /// </summary>
        private static string ReadString(Dictionary<string, object> dicAnswer, string strKey)
        {
            if (dicAnswer == null || !dicAnswer.ContainsKey(strKey) || dicAnswer[strKey] == null)
            {
                return "";
            }
            return dicAnswer[strKey].ToString();
        }
    }
}
