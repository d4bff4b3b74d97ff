/*
 * A stock code and name pair whose ToString returns the name for display in lists.
 */
using System.Windows;

namespace WpfAppComboTest
{
    public class ComboBoxStockInfo
    {
        public string STOCK_CODE { get; set; }
        public string STOCK_NAME { get; set; }
        public override string ToString()
        {
            return STOCK_NAME;
        }
    }
}
