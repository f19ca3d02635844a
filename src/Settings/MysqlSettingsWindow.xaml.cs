/*
 * Edits the MySQL connection settings. It fills the server, port, user and password fields from
 * values MysqlClass reads from the INI file, connects with them to list the server's user schemas
 * in cboDBName, and writes the chosen values back on save. One static connection, mcnnServer, is
 * shared by every method. OpenCnnServer builds it from the current text boxes only when it is
 * null, and CloseCnnServer closes and nulls it, so each listing or save ends with the connection
 * closed.
 */
using seltalor.MyClass;
using MySql.Data.MySqlClient;
using System;
using System.Windows;

namespace seltalor.Settings
{
    /// <summary>
    /// MysqlSettingsWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MysqlSettingsWindow : Window
    {
        /// <summary>
        /// Static, so it is shared by all instances of this window. A null value means the next
        /// OpenCnnServer call rebuilds it from whatever the text boxes hold at that moment.
        /// </summary>
        private static MySqlConnection mcnnServer = null;
        public MysqlSettingsWindow()
        {
            try
            {
                InitializeComponent();

                InitCtrls();
                
                // The settings must be loaded before the schema list is fetched, because
                // HandleGetAllDBName connects with the text box values that LoadConfigFromINI
                // fills in.
                LoadConfigFromINI();

                HandleGetAllDBName();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void InitCtrls()
        {
        }

        private void LoadConfigFromINI()
        {
            try
            {
                // ReadIni fills the static MysqlClass fields that the next four lines copy into
                // the controls. If it throws, the message is shown and the controls stay unfilled.
                MysqlClass.ReadIni();
                txtServer.Text = MysqlClass.DBSever;
                txtPort.Text = MysqlClass.Port;
                txtUsername.Text = MysqlClass.Username;
                psbPSW.Password = MysqlClass.Password;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Server, port and user name must be non-empty after trimming. Each failure shows
                // its own language text and saves nothing, while the password may be empty.
                string sDBSever = txtServer.Text.Trim();
                if (sDBSever.Length <= 0)
                {
                    System.Windows.MessageBox.Show(PblFunction.ReadTextFromLanguage("30265"));
                    return;
                }

                string sPort = txtPort.Text.Trim();
                if (sPort.Length <= 0)
                {
                    System.Windows.MessageBox.Show(PblFunction.ReadTextFromLanguage("30266"));
                    return;
                }

                string sUsername = txtUsername.Text.Trim();
                if (sUsername.Length <= 0)
                {
                    System.Windows.MessageBox.Show(PblFunction.ReadTextFromLanguage("30267"));
                    return;
                }

                string sPassword = psbPSW.Password.ToString().Trim();

                // The schema is read from the combo box's Text rather than from a selected row,
                // and it must be non-empty.
                string sDBName = cboDBName.Text;
                if (sDBName.Length <= 0)
                {
                    System.Windows.MessageBox.Show(PblFunction.ReadTextFromLanguage("30268")); //必须要选择内账
                    return;
                }

                // When WriteIni returns false, nothing more happens and no message appears. On
                // success, this window's own connection is closed and DBClass.UpdateDBStructure
                // runs before the success text is shown.
                if (MysqlClass.WriteIni(sDBSever, sPort, sUsername, sPassword, sDBName))
                {
                    MysqlClass.DBSever = null; //强制重建cnn
                    CloseCnnServer();
                    DBClass.UpdateDBStructure();
                    System.Windows.MessageBox.Show(PblFunction.ReadTextFromLanguage("30014"));
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Returns true only when one of the listed schemas is named exactly "seltalor". An empty
        /// list or an error returns false.
        /// </summary>
        private bool ExistedDefaultDB()
        {
            bool blnExisted = false;

            try
            {
                int i;

                if (cboDBName.Items.Count <= 0)
                {
                    return false;
                }

                for (i = 0; i < cboDBName.Items.Count; i++)
                {
                    // Each item is a DataRowView because GetAllDBName binds the DataTable's
                    // DefaultView. The match is exact and case-sensitive, so "Seltalor" would not
                    // count.
                    if ((cboDBName.Items[i] as System.Data.DataRowView)["SCHEMA_NAME"].ToString().Equals("seltalor"))
                    {
                        blnExisted = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

            return blnExisted;
        }

        private void ClearcboDBName()
        {
            // Makes a change event raised before cboDBName is assigned do nothing.
            if (cboDBName != null)
            {
                cboDBName.ItemsSource = null;
            }
        }

        private void HandleGetAllDBName()
        {
            try
            {
                // Opening first checks that the current fields give a working login, and on
                // failure OpenCnnServer has already shown the error. GetAllDBName then closes this
                // connection and opens a fresh one for its query.
                if (OpenCnnServer() != null)
                {
                    if (GetAllDBName())
                    {
                        // When no schema is named exactly "seltalor", a warning is shown and
                        // nothing is preselected. Otherwise the saved MysqlClass.DBName is put
                        // into the combo box.
                        if (!ExistedDefaultDB())
                        {
                            System.Windows.MessageBox.Show(PblFunction.ReadTextFromLanguage("30269"));
                        }
                        else
                        {
                            cboDBName.Text = MysqlClass.DBName;
                        }
                    }
                }
                else
                {
                    cboDBName.ItemsSource = null;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs on every path, so no connection stays open between actions.
                CloseCnnServer();
            }
        }

        private void btnGetAllDBName_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button stays disabled while the synchronous listing runs and is re-enabled
                // in finally, even after an error.
                btnGetAllDBName.IsEnabled = false;
                HandleGetAllDBName();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                btnGetAllDBName.IsEnabled = true;
            }
        }

        private bool GetAllDBName()
        {
            bool blnRslt = false;

            try
            {
                // Closing first forces OpenCnnServer to rebuild the connection from the current
                // text boxes instead of reusing an older one.
                CloseCnnServer();

                // The four built-in MySQL schemas are excluded and names are sorted ascending. On
                // a server holding only those schemas, the list is empty but the method still
                // returns true.
                string strSql = "SELECT SCHEMA_NAME FROM information_schema.SCHEMATA "
                    + "where SCHEMA_NAME not in ('information_schema','mysql','performance_schema','sys') "
                    + "order by  SCHEMA_NAME asc";

                System.Data.DataTable dt = new System.Data.DataTable();
                MySqlDataAdapter da = new MySqlDataAdapter(new MySqlCommand(strSql, OpenCnnServer()));
                System.Data.DataSet ds = new System.Data.DataSet();
                da.Fill(ds);
                // If the fill yields no table, the empty DataTable created above is bound, which
                // clears the list.
                if (ds.Tables.Count > 0)
                {
                    dt = ds.Tables[0];
                }

                cboDBName.ItemsSource = dt.DefaultView;

                blnRslt = true;
            }
            catch (Exception ex)
            {
                // Any failure in the query is shown, the result stays false, and the previously
                // bound list is left in place.
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                CloseCnnServer();
            }

            return blnRslt;
        }

        private void CloseCnnServer()
        {
            try
            {
                if (mcnnServer != null)
                {
                    // Only an open connection is closed, but the field is nulled in every state so
                    // the next open starts fresh.
                    if (mcnnServer.State == System.Data.ConnectionState.Open)
                    {
                        mcnnServer.Close();
                    }
                    mcnnServer = null;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        private MySqlConnection OpenCnnServer()
        {
            bool blnRightLogin = false;

            try
            {
                // A new connection is built only when none is cached. An existing one is reopened
                // if needed and returned without re-reading the text boxes.
                if (mcnnServer == null)
                {
                    string sDBSever = txtServer.Text.Trim();
                    if (sDBSever.Length <= 0)
                    {
                        System.Windows.MessageBox.Show(PblFunction.ReadTextFromLanguage("30265"));
                        return null;
                    }

                    string sPort = txtPort.Text.Trim();
                    if (sPort.Length <= 0)
                    {
                        System.Windows.MessageBox.Show(PblFunction.ReadTextFromLanguage("30266"));
                        return null;
                    }

                    string sUsername = txtUsername.Text.Trim();
                    if (sUsername.Length <= 0)
                    {
                        System.Windows.MessageBox.Show(PblFunction.ReadTextFromLanguage("30267"));
                        return null;
                    }

                    string sPassword = psbPSW.Password.ToString().Trim();

                    MySqlConnectionStringBuilder csb = new MySqlConnectionStringBuilder();
                    csb.Server = sDBSever;
                    // uint.Parse throws on a port such as "abc" or "-1". The catch shows the
                    // message, finally drops the unopened connection, and null is returned.
                    csb.Port = uint.Parse(sPort);
                    csb.UserID = sUsername;
                    csb.Password = sPassword;
                    csb.CharacterSet = "utf8";
                    mcnnServer = new MySqlConnection(csb.ConnectionString);
                    mcnnServer.Open();

                    blnRightLogin = true;
                }
                else
                {
                    if (mcnnServer.State != System.Data.ConnectionState.Open)
                    {
                        mcnnServer.Open();
                        blnRightLogin = true;
                        return mcnnServer;
                    }
                    else
                    {
                        blnRightLogin = true;
                        return mcnnServer;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                // blnRightLogin stays false after any exception, so callers get null rather than a
                // connection that failed to open.
                if (!blnRightLogin)
                {
                    if (mcnnServer != null)
                    {
                        if (mcnnServer.State == System.Data.ConnectionState.Open)
                        {
                            mcnnServer.Close();
                        }
                        mcnnServer = null;
                    }
                }
            }

            return mcnnServer;
        }

        private void txtServer_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Changing the server or password makes the listed schemas stale, so the list is
            // cleared until it is fetched again.
            ClearcboDBName();
        }

        private void psbPSW_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ClearcboDBName();
        }
    }
}
