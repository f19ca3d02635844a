/*
 * Defines a user control that only loads its XAML layout; any error raised while initializing it
 * is shown in a message box instead of being thrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace seltalor.Sale
{
    /// <summary>
    /// Interaction logic for EmployeePerformance.xaml
    /// </summary>
    public partial class EmployeePerformance : System.Windows.Controls.UserControl
    {
        public EmployeePerformance()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
    }
}
