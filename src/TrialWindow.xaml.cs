/*
 * Entry gate for trial and licensed use. The constructor moves a Resources\Local folder to Local
 * when needed and resets the owner ID and online-trial flag. It loads the INI file, then picks the
 * UI language and calls Verify, both of which read Var.giniLocalConfig. Verify maps the result of
 * HttpHelper.VerifyPCNew either to the login window, to closing this window, or to raising the
 * trial button's click. That click opens trial registration when no trial company_id is stored,
 * and login otherwise. The buttons also lead to activation, login or a purchase page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using seltalor.MyClass;
using System.Threading;
using System.IO;

namespace seltalor
{
    public partial class TrialWindow : Window
    {
        /// <summary>
        /// These values are both the ones stored under "ge"/"default" in the INI and the ones
        /// passed to PblFunction.LanguageChange.
        /// </summary>
        private const Int32 LANGUAGE_SIMPLIFIED_CHINESE = 0;
        private const Int32 LANGUAGE_TRADITIONAL_CHINESE = 777;
        private const Int32 LANGUAGE_ENGLISH = 888;

        public TrialWindow()
        {
            try
            {
                InitializeComponent();
                MoveLocationFolder();
                InitVar();

                SysFunction.InitINIFile();

                SetLanugage();

                Verify();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void SetLanugage()
        {
            try
            {
                // A missing key yields -1, which matches none of the constants.
                Int32 l = Var.giniLocalConfig.ReadInt("ge", "default", -1);

                switch (l)
                {
                    case LANGUAGE_SIMPLIFIED_CHINESE:
                        break;
                    case LANGUAGE_TRADITIONAL_CHINESE:
                        break;
                    case LANGUAGE_ENGLISH:
                        break;

                    // A stored value that is not one of the three constants falls back to the
                    // thread culture. For example, "zh-hk" is uppercased to "ZH-HK" and gives
                    // Traditional Chinese, and "en-US" gives English.
                    default:
                        String strLang = System.Threading.Thread.CurrentThread.CurrentCulture.Name.ToUpper();
                        if (strLang.Equals("ZH-CN"))
                        {
                            l = LANGUAGE_SIMPLIFIED_CHINESE;
                        }
                        else if (strLang.Equals("ZH-TW") || strLang.Equals("ZH-HK") || strLang.Equals("ZH-MO"))
                        {
                            l = LANGUAGE_TRADITIONAL_CHINESE;
                        }
                        else
                        {
                            l = LANGUAGE_ENGLISH;
                        }
                        break;
                }

                PblFunction.LanguageChange(l);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void MoveLocationFolder()
        {
            try
            {
                String strNew = AppDomain.CurrentDomain.BaseDirectory.ToString() + "Local";
                String strOld;

                // The move runs only when Local is missing and Resources\Local exists; otherwise
                // nothing changes. BaseDirectory ends with a separator, so plain concatenation
                // yields a folder inside the application directory.
                if (!Directory.Exists(strNew))
                {
                    strOld = AppDomain.CurrentDomain.BaseDirectory.ToString() + "Resources\\Local";
                    if (Directory.Exists(strOld))
                    {
                        Directory.Move(strOld, strNew);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        private void Verify()
        {
            try
            {

                // Results 1, -4 and -2 clear the online-trial flag and open login; -4 and -2 show
                // a message first. A result of -1 closes this window without opening another. Any
                // other value keeps the flag true and runs the trial path.
                switch (HttpHelper.VerifyPCNew(true))
                {
                    case 1:
                        Var.gblnIsUsingOnlineTrial = false;
                        GoToLogin();
                        break;

                    case -1:
                        this.Close();
                        break;

                    case -4:
                        Var.gblnIsUsingOnlineTrial = false;
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("20002"));
                        GoToLogin();
                        break;

                    case -2:
                        Var.gblnIsUsingOnlineTrial = false;
                        MessageBox.Show(PblFunction.ReadTextFromLanguage("20003"));
                        GoToLogin();
                        break;

                    default:
                        Var.gblnIsUsingOnlineTrial = true;                        
                        // RaiseEvent calls btnTrial_Click synchronously, still inside the
                        // constructor, so this window may be closed before it is ever shown.
                        btnTrial.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        break;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void InitVar()
        {
            try
            {
                Var.gstrOwnerID = null;
                // The flag starts true, and Verify or btnTrial_Click sets its final value.
                Var.gblnIsUsingOnlineTrial = true;// For online trial mode


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void GoToLogin()
        {
            try
            {
                // The login window is shown before this one closes, so a window stays open
                // throughout.
                LoginWindow LoginWindow = new LoginWindow();
                LoginWindow.Show();
                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnTrial_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Var.gblnIsUsingOnlineTrial = true;

                // The empty default means a missing key, or an empty value, sends the user to
                // trial registration.
                String strOwnerID = Var.giniLocalConfig.ReadString("trial", "company_id", "");

                if (strOwnerID == null || strOwnerID.Length <= 0)
                {
                    TrialRegisterWindow trialWindow = new TrialRegisterWindow();
                    trialWindow.Show();
                    this.Close();
                }
                else
                {
                    GoToLogin();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnLoginTrial_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // This button goes to login directly and does not change the online-trial flag.
                GoToLogin();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnActivate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The activation window replaces this one, and its constructor reloads the INI
                // settings.
                ActivateWindow ActivateWindow = new ActivateWindow();
                ActivateWindow.Show();
                this.Close();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnBuy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The purchase page opens in the system's default handler, and any failure is
                // shown in a message box.
                System.Diagnostics.Process.Start("http://www.vendor-site.example/index.php?option=com_k2&view=item&layout=item&id=12&Itemid=625");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
