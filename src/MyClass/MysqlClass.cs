/*
 * Keeps one shared MySQL connection for the process and wraps the usual ways of running SQL on it.
 * The Connection property builds and opens that connection lazily, from the trial flag in Var or
 * from a local mysql.ini that ReadIni loads and WriteIni saves with a DES-encrypted password. The
 * query helpers fetch Connection on every call, so they share its state, and CloseCnn drops it so
 * the next call opens a new one. Most helpers catch errors, show them in a message box and return
 * a fallback value. The script and schema methods use a connection the caller passes in instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using MySql.Data.MySqlClient;

namespace seltalor.MyClass
{
    class MysqlClass
    {
        /// <summary>
        /// The shared connection; null means none has been built yet, or the last one was dropped
        /// by CloseCnn or by a failed open.
        /// </summary>
        private static MySqlConnection mcnn = null;
        private static string mstrMysqlCnnOnlineTrial = "server=trial-db.example;port=3306;database=trial_db;user=trial_user;password=YOUR_DB_PASSWORD;charset=utf8";
        /// <summary>
        /// Filled by ReadIni. Connection reads the ini only while DBSever is null or empty, so
        /// values saved later by WriteIni are not used until ReadIni runs again.
        /// </summary>
        public static string DBSever { get; set; }
        public static string Port { get; set; }
        public static string Username { get; set; }
        public static string Password { get; set; }
        public static string DBName { get; set; }

        /// <summary>
        /// Returns the shared connection opened, or null when it can't be opened. The first use
        /// builds the string and opens it; later calls reuse the same object and reopen it only
        /// when its state is not Open. Callers get null on failure, which GetOneFieldValue and
        /// ExistedData check for.
        /// </summary>
        public static MySqlConnection Connection
        {
            get
            {
                if (mcnn == null)
                {
                    try
                    {
                        string mstrMysqlCnn = null;
                        if (Var.gblnIsUsingOnlineTrial)
                        {
                            mstrMysqlCnn = mstrMysqlCnnOnlineTrial;
                        }
                        else
                        {
                            if (DBSever == null || DBSever.Length <= 0) ReadIni();

                            mstrMysqlCnn = "server=" + DBSever + ";port=" + Port + ";database=" + DBName + "; user=" + Username + "; password=" + Password + "; charset=utf8";
                        }

                        mcnn = new MySqlConnection(mstrMysqlCnn);
                        mcnn.Open();
                    }
                    catch (Exception e)
                    {
                        // A failed first open clears the field, so this call returns null after
                        // showing the error and the next access builds the string again.
                        if (mcnn != null)
                        {
                            mcnn = null;
                        }
                        MessageBox.Show(e.Message);
                    }

                    return mcnn;
                }
                else
                {
                    if (mcnn.State != ConnectionState.Open)
                    {
                        // A failed reopen drops the connection without a message, so this call
                        // returns null and the next one starts over.
                        try  //这儿要加try，否则报错
                        {
                            mcnn.Open();
                        }
                        catch
                        {
                            if (mcnn != null)
                            {
                                mcnn = null;
                            }
                        }
                        return mcnn;
                    }
                    else return mcnn;
                }
            }
        }

        /// <summary>
        /// Loads server, port, user, password and database name from Local\mysql.ini under the
        /// application folder, trimming each value. An error shows a message and leaves the
        /// properties as far as they were set.
        /// </summary>
        public static void ReadIni()
        {
            IniFile ini = null;

            try
            {
                ini = new IniFile(AppDomain.CurrentDomain.BaseDirectory.ToString() + "Local\\mysql.ini");
                DBSever = ini.ReadString("mysql", "DbServer", "").Trim();
                Port = ini.ReadString("mysql", "Port", "").Trim();
                Username = ini.ReadString("mysql", "Username", "").Trim();
                string strPSW = ini.ReadString("mysql", "PSW", "").Trim();
                if (strPSW.Length <= 10)  //这一步，是为了兼容老的"mysql.ini"里的明文密码格式，为后续切换到密文密码格式做准备
                {                         //通过此处的修改，使得老有"mysql.ini"原来是明文密码，也能自动转为密文密码格式
                    // The plain value stays in strPSW and is used for this session. Example: a
                    // stored value of 8 characters skips decryption, is written back encrypted,
                    // and Password gets the 8 characters as read.
                    string strPswEncrpySave = EncryptClass.DESEncrypt(strPSW, "YOUR_KEY", "YOUR_IV_");
                    ini.WriteString("mysql", "PSW", strPswEncrpySave);
                }
                else
                {
                    try
                    {
                        strPSW = EncryptClass.DESDecrypt(strPSW, "YOUR_KEY", "YOUR_IV_");
                    }
                    catch
                    {
                        // A longer value that fails to decrypt is also taken as plain text:
                        // Password gets it unchanged and the file gets its encrypted form.
                        string strPswEncrpySave = EncryptClass.DESEncrypt(strPSW, "YOUR_KEY", "YOUR_IV_");
                        ini.WriteString("mysql", "PSW", strPswEncrpySave);
                    }
                }
                Password = strPSW;
                DBName = ini.ReadString("mysql", "DbName", "").Trim();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            finally
            {
                if (ini != null) ini = null;
            }
        }

        /// <summary>
        /// Saves the five settings, encrypting the password with the same key and IV that ReadIni
        /// decrypts with. It returns true only if every write finished without an exception. The
        /// static properties and the open connection are left unchanged.
        /// </summary>
        public static bool WriteIni(string strDBServer, string strPort, string strUsername, string strPSW, string strDBName)
        {
            IniFile ini = null;
            bool blnSuccess = false;

            try
            {
                ini = new IniFile(AppDomain.CurrentDomain.BaseDirectory.ToString() + "Local\\mysql.ini");
                ini.WriteString("mysql", "DbServer", strDBServer);
                ini.WriteString("mysql", "Port", strPort);
                ini.WriteString("mysql", "Username", strUsername);
                string strPswEncrpySave = EncryptClass.DESEncrypt(strPSW, "YOUR_KEY", "YOUR_IV_");
                ini.WriteString("mysql", "PSW", strPswEncrpySave);
                ini.WriteString("mysql", "DbName", strDBName);
                blnSuccess = true;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            finally
            {
                if (ini != null) ini = null;
            }

            return blnSuccess;
        }

        /// <summary>
        /// Closes and forgets the shared connection so the next Connection access opens a fresh
        /// one. A connection that is not open is only dropped, and nothing happens when none
        /// exists.
        /// </summary>
        public static void CloseCnn()
        {
            if (mcnn != null)
            {
                if (mcnn.State == ConnectionState.Open)
                {
                    mcnn.Close();
                }
                mcnn = null;
            }
        }

        /// <summary>
        /// Fills a new DataSet through an adapter on the shared connection. A table name names the
        /// result table; without one the adapter's default name is used. There is no catch here, so
        /// query errors reach the caller.
        /// </summary>
        public static DataSet GetDataSet(string sql, string strTableName = null)
        {
            MySqlDataAdapter mda = new MySqlDataAdapter(new MySqlCommand(sql, Connection));
            DataSet txtds = new DataSet();
            if (strTableName == null) mda.Fill(txtds);
            else mda.Fill(txtds, strTableName);

            return txtds;
        }

        /// <summary>
        /// Fills the given DataSet and returns that same instance, so several queries can be
        /// gathered into one set.
        /// </summary>
        public static DataSet AddToDataSet(DataSet ds, string sql, string strTableName = null)
        {
            MySqlDataAdapter mda = new MySqlDataAdapter(new MySqlCommand(sql, Connection));
            if (strTableName == null) mda.Fill(ds);
            else mda.Fill(ds, strTableName);

            return ds;
        }

        /// <summary>
        /// Returns the first result table, or null when the query yields none.
        /// </summary>
        public static DataTable GetDataTable(string sql)
        {
            DataSet txtds = GetDataSet(sql);
            if (txtds.Tables.Count > 0) return txtds.Tables[0];
            else return null;
        }

        /// <summary>
        /// Returns the first column of the first row as text, or null for no row, no connection or
        /// an error. A SQL NULL comes back as an empty string, since DBNull.ToString returns one.
        /// </summary>
        public static string GetOneFieldValue(string strSql)
        {
            string strValue = null;
            MySqlDataReader mdr = null;
            try
            {
                MySqlCommand cmd = new MySqlCommand(strSql, Connection);
                if (cmd.Connection == null) return null;

                mdr = cmd.ExecuteReader();
                if (mdr.Read())
                {
                    strValue = mdr[0].ToString();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            finally
            {
                // The reader is closed on every path because the shared connection allows one open
                // reader at a time.
                if (mdr != null)
                {
                    mdr.Close();
                    mdr = null;
                }
            }

            return strValue;
        }

        /// <summary>
        /// Returns DateTime.MinValue for no row, a failed query, or a value Convert.ToDateTime
        /// rejects, such as a SQL NULL.
        /// </summary>
        public static DateTime GetDateTimeFromDB(string strSql)
        {
            MySqlDataReader dr = null;

            DateTime datTmp = DateTime.MinValue;
            try
            {
                MySqlCommand cmd = new MySqlCommand(strSql, Connection);
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    datTmp = Convert.ToDateTime(dr[0]);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr = null;
                }
            }

            return datTmp;
        }

        /// <summary>
        /// True when at least one row comes back. No rows, no connection and a query error all give
        /// false.
        /// </summary>
        public static bool ExistedData(string strSql)
        {
            bool blnExisted = false;
            MySqlDataReader dr = null;

            try
            {
                MySqlCommand cmd = new MySqlCommand(strSql, Connection);
                if (cmd.Connection == null) return false;

                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    blnExisted = true;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            finally
            {
                if (dr != null)
                {
                    if (dr.IsClosed == false) dr.Close();
                    dr = null;
                }
            }

            return blnExisted;
        }

        /// <summary>
        /// Returns the affected-row count from ExecuteNonQuery, or -1 after an exception has been
        /// shown.
        /// </summary>
        public static int ExecuteSQL(string sql)
        {
            int intValue = 0;
            try
            {
                MySqlCommand cmd = new MySqlCommand(sql, Connection);
                intValue = cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                intValue = -1;
                MessageBox.Show(e.Message);
            }

            return intValue;
        }

        /// <summary>
        /// Reads the whole file and runs it through MySqlScript on the given connection. It returns
        /// the statement count Execute reports, or 0 when reading or any statement fails.
        /// </summary>
        public static int ExecSqlScript(string strSqlFilePath, MySqlConnection cnn)
        {
            string strScript = null;
            int intValue = 0;
            try
            {
                System.IO.FileInfo info = new System.IO.FileInfo(strSqlFilePath);
                strScript = info.OpenText().ReadToEnd();

                MySqlScript script = new MySqlScript(cnn);
                script.Query = strScript;
                intValue = script.Execute();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }

            return intValue;
        }

        /// <summary>
        /// Looks up the name in information_schema.SCHEMATA on the given connection. An error
        /// counts as not found.
        /// </summary>
        public static bool ExistsDB(string strDBName, MySqlConnection cnn)
        {
            bool blnExisted = false;
            MySqlDataReader dr = null;

            try
            {
                MySqlCommand cmd = new MySqlCommand("select * from information_schema.SCHEMATA where SCHEMA_NAME = " + PblFunction.SngQuote(strDBName), cnn);
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    blnExisted = true;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            finally
            {
                if (dr != null)
                {
                    if (dr.IsClosed == false) dr.Close();
                    dr = null;
                }
            }

            return blnExisted;
        }

        /// <summary>
        /// Creates the schema if it is missing, then runs the SQL file. Success requires the script
        /// to report more than zero statements.
        /// </summary>
        public static bool RestoreDBFromSQL(string strSqlFilePath, string strDBName, MySqlConnection cnn)
        {
            bool blnSuccess = false;
            bool blnCreated = false;
            try
            {
                if (ExistsDB(strDBName, cnn) == false)  //如果数据库不存在，则创建
                {
                    MySqlCommand cmd = new MySqlCommand("CREATE DATABASE IF NOT EXISTS seltalor DEFAULT CHARACTER SET utf8   DEFAULT COLLATE utf8_general_ci", cnn);
                    // A successful CREATE DATABASE reports one affected row. Returning here leaves
                    // blnCreated false, so nothing is dropped.
                    if (cmd.ExecuteNonQuery() <= 0) return false;
                    blnCreated = true;
                    cmd = new MySqlCommand("use seltalor", cnn);
                    // A failure here returns after blnCreated is set, so the finally block still
                    // drops the new schema.
                    if (cmd.ExecuteNonQuery() < 0) return false;
                }

                if (ExecSqlScript(strSqlFilePath, cnn) > 0) blnSuccess = true;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            finally
            {
                if (blnSuccess == false && blnCreated)  //如果失败，则删除本次新建的数据库
                {
                    MySqlCommand cmd = new MySqlCommand("DROP DATABASE  seltalor", cnn);
                    cmd.ExecuteNonQuery();
                }
            }

            return blnSuccess;
        }
    }
}
