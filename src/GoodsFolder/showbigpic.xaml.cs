/*
 * Shows one goods item's large picture in a window. The caller constructs the window, then calls
 * PassParameters with a goods ID, which sets the title and loads that ID's big_pic bytes from
 * MySQL into imgPic. Errors are shown in message boxes rather than thrown.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Management;
using System.Windows.Threading;
using MySql.Data.MySqlClient;
using seltalor.MyClass;

namespace seltalor.GoodsFolder
{
    public partial class ShowBigPic : Window
    {
        public ShowBigPic()
        {
            try
            {
                InitializeComponent();
                // Keeps the window 100 pixels shorter than the primary screen, so a tall picture
                // still fits on screen.
                this.MaxHeight = System.Windows.SystemParameters.PrimaryScreenHeight - 100;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public void PassParameters(string strGoodsID)
        {
            // The title is set before the query, so it appears even if loading the picture fails.
            this.Title = GoodsClass.GetProductBaseInfo(strGoodsID, false);
            LoadGoodsFromDB(strGoodsID);
        }

        private void LoadGoodsFromDB(string strGoodsID)
        {
            MySqlDataReader mySqlDataReader = null;
            try
            {
                MysqlClass.CloseCnn();
                // 查询数据库
                MySqlCommand cmd = new MySqlCommand("select big_pic from goods_pic where goods_id=@goods_id", MysqlClass.Connection);
                cmd.Parameters.AddWithValue("@goods_id", strGoodsID);
                mySqlDataReader = cmd.ExecuteReader();
                // Only the first matching row is used; with no row the image stays empty.
                if (mySqlDataReader.Read())
                {
                    byte[] imgArray = (byte[])mySqlDataReader["big_pic"];
                    PblFunction.ShowPicFromByteArray(imgPic, imgArray);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The reader is closed before CloseCnn, since an open reader still occupies the
                // connection.
                if (mySqlDataReader != null)
                {
                    mySqlDataReader.Close();
                    mySqlDataReader = null;
                }
                MysqlClass.CloseCnn();
            }
        }
    }
}
