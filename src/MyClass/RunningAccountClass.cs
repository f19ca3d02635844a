/*
 * Represents a money_io row for binding. Most members are plain auto-properties that notify no
 * one, so changes to them after display do not refresh a bound view. Only VoucherNo and
 * RelatedUnit raise PropertyChanged when set.
 */
using System.ComponentModel;

namespace seltalor.MyClass
{
    /// <summary>
    /// 资金流水的一行（money_io）
    /// </summary>
    public class RunningAccountClass : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised only by the VoucherNo and RelatedUnit setters.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public string RowID { get; set; }
        public string VoucherDate { get; set; }
        public string AccountName { get; set; }
        public int VoucherType { get; set; }
        public int VoucherID { get; set; }
        public string Brief { get; set; }
        /// <summary>
        /// Amounts are held twice, as decimals for arithmetic and as IncomeShow and ExpenseShow
        /// strings for display. This class does not keep the two forms in step.
        /// </summary>
        public decimal DueAdded { get; set; }
        public decimal Income { get; set; }
        public string IncomeShow { get; set; }
        public decimal Expense { get; set; }
        public string ExpenseShow { get; set; }

        /// <summary>
        /// 单据号与往来单位在行加入列表之后才查出
        /// </summary>
        private string mstrVoucherNo;
        /// <summary>
        /// The event name passed must stay "VoucherNo" to match the property, or the bound cell
        /// will not refresh.
        /// </summary>
        public string VoucherNo
        {
            get { return mstrVoucherNo; }
            set
            {
                mstrVoucherNo = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("VoucherNo"));
            }
        }

        private string mstrRelatedUnit;
        public string RelatedUnit
        {
            get { return mstrRelatedUnit; }
            set
            {
                mstrRelatedUnit = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("RelatedUnit"));
            }
        }
    }
}
