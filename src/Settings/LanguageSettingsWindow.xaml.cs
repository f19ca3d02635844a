/*
 * Offers a fixed list of three languages in a combo box and applies the chosen one through
 * PblFunction.LanguageChange. Each time a language is applied, Var.NeedRefreshTitle_MainPage is
 * set so the main page knows to refresh its titles. Both picking an entry and pressing save apply
 * the language, and the constructor preselects the current one from Var.gintCurLanguageID. Errors
 * are reported in a message box, and the shared MySQL connection is closed in each finally block.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using MySql.Data.MySqlClient;
using seltalor.MyClass;

namespace seltalor.Settings
{
    /// <summary>
    /// Interaction logic for LanguageSettingsWindow.xaml
    /// </summary>
    public partial class LanguageSettingsWindow : Window
    {

        /// <summary>
        /// Backing list for the combo box; each entry pairs a display text with an id string that
        /// is later parsed to an int for LanguageChange.
        /// </summary>
        List<IDTextClass> mlistLangugage = new List<MyClass.IDTextClass>();

        public LanguageSettingsWindow()
        {
            try
            {
                InitializeComponent();

                InitCtrls();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        private void InitCtrls()
        {
            try
            {
                // Clearing first keeps the list at exactly three entries if InitCtrls runs again.
                mlistLangugage.Clear();
                mlistLangugage.Add(new IDTextClass() { text = "简体中文(Simplified Chinese)", id = "0" });
                mlistLangugage.Add(new IDTextClass() { text = "繁体中文(Traditional Chinese)", id = "777" });
                mlistLangugage.Add(new IDTextClass() { text = "English", id = "888" });

                cbo.ItemsSource = mlistLangugage;
                // Preselects the stored language so the window opens on the current setting.
                cbo.SelectedValue = Var.gintCurLanguageID;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                MysqlClass.CloseCnn();
            }

        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (cbo.SelectedValue == null)
                {
                    MessageBox.Show(PblFunction.ReadTextFromLanguage("30258"));
                    return;
                }

                // The id is held as a string and parsed back to an int; for example the English
                // entry's "888" becomes 888.
                PblFunction.LanguageChange(int.Parse(cbo.SelectedValue.ToString()));
                Var.NeedRefreshTitle_MainPage = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                MysqlClass.CloseCnn();
            }
        }

        private void cbo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                if (cbo.SelectedValue == null)
                {
                    return;
                }

                // Applies the language as soon as the selection moves, so the change takes effect
                // without pressing save; a null selection is ignored.
                PblFunction.LanguageChange(int.Parse(cbo.SelectedValue.ToString()));
                Var.NeedRefreshTitle_MainPage = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                MysqlClass.CloseCnn();
            }
        }
    }
}
