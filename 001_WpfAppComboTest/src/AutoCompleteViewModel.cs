/*
 * Reads stock codes and names from an Oracle database and exposes them for binding.
 * LoadComboStockData runs a fixed query through GetData and maps each row to a ComboBoxStockInfo
 * in ComboBoxStockInfoList. It then assigns the same list to OC_ComboBoxStockInfoList, whose
 * setter raises PropertyChanged so bound views refresh.
 */
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;

namespace WpfAppComboTest
{
    public class AutoCompleteViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate to a local means the null check and the call see the same
            // handlers even if one unsubscribes in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        private List<ComboBoxStockInfo> _OC_ComboBoxStockInfoList = null;
        public List< ComboBoxStockInfo> OC_ComboBoxStockInfoList
        {
            get
            {
                return _OC_ComboBoxStockInfoList;
            }
            set
            {
                _OC_ComboBoxStockInfoList = value;
                OnPropertyChanged("OC_ComboBoxStockInfoList");
            }
        }

        /// <summary>
        /// Setting this property raises no notification; only OC_ComboBoxStockInfoList does.
        /// </summary>
        public List<ComboBoxStockInfo> ComboBoxStockInfoList { get; set; }

        public void LoadComboStockData()
        {
            ComboBoxStockInfoList = new List<ComboBoxStockInfo>();
            DataTable dt = GetData("SELECT A.STOCK_CODE, A.STOCK_NAME "  +
                " FROM TSTOCK_LIST A LEFT OUTER JOIN TINDUSTRY_CODE X "+
                "ON A.INDUSTRY_CODE = X.INDUSTRY_CODE  WHERE CODE_ITEM <> '3' "+
                "AND MANAGE_FLAG <> '2'  ORDER BY STOCK_NAME " );
            foreach (DataRow dr in dt.Rows)
            {
                ComboBoxStockInfo combo = new ComboBoxStockInfo()
                {
                    STOCK_CODE = Convert.ToString(dr["STOCK_CODE"]),
                    STOCK_NAME = Convert.ToString(dr["STOCK_NAME"]),
                };
                ComboBoxStockInfoList.Add(combo);
            }

            // Both properties now refer to the same list instance.
            OC_ComboBoxStockInfoList = ComboBoxStockInfoList;
        }


        /// <summary>
        /// Opens a new connection on each call and fills a fresh DataTable; the using blocks
        /// dispose the adapter, command and connection even when Fill throws.
        /// </summary>
        public DataTable GetData(string query)
        {
            string connectionString = "User Id=<USER_ID>;Password=<PASSWORD>;Data Source=(DESCRIPTION = (ADDRESS_LIST = (ADDRESS = (PROTOCOL = TCP)(HOST = db.example)(PORT = 1521))) (CONNECT_DATA = (SERVER = DEDICATED) (SERVICE_NAME = <SERVICE_NAME>))); ";

            DataTable ds = new DataTable();
            using (OracleConnection oConnection = new OracleConnection(connectionString))
            {
                oConnection.Open();
                using (OracleCommand oCommand = new OracleCommand(query, oConnection))
                {
                    using (OracleDataAdapter oracleAdapter = new OracleDataAdapter(oCommand))
                    {
                        oracleAdapter.Fill(ds);
                    }
                }
                oConnection.Close();
            }
            return ds;
        }

    }
}
