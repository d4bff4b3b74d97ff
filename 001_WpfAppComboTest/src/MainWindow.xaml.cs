/*
 * The main window runs only the generated component initialization, and StockItem names the
 * columns of a tab-separated stock row by position.
 */
using System.Windows;
using System.Windows.Controls;

namespace WpfAppComboTest
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

    }

    /// <summary>
    /// Members number upward from 0 with no gaps, so each value is a column index: ISIN is 1 and
    /// STOCK_NAME is 13, the two columns the combo box reads from DataTable.txt.
    /// </summary>
    internal enum StockItem
    {
        RN = 0,
        ISIN, //증권코드
        INS_TYPE,
        INS_NBR, //종목
        START_PRICE_RATIO_AVG,
        MIN_PRICE_RATIO_AVG,
        MAX_PRICE_RATIO_AVG,
        VOLUMN_QTY_VARI_RATIO,
        BEFORE_CLS_PRICE, //기준가
        CLS_PRICE,        //현재가
        STANDARD_PRICE,   //기준금액
        UTM_G_CODE,       //업종코드
        UTM_G_NAME,       //업종명
        STOCK_NAME,       //종목명
        GRP_UP_RATIO,     
        GRP_INDEX_UP_RATIO,
        GRP_VOLUMN_RATIO,
        SHORT_NOTI,
        BUY_WEIGHT,      //가중치
        POSITION,
        TRADE_SIGNAL,
        SUB_SIGNAL,
        POSITION_NM,
        MM,
        PM,
        LM,
        S, //점수
        RM,
        UR,
        COMPARE_PRICE,
        UPDOWN_RATIO,
        LOWHIGH_RATIO,
        V,
        M,
        X,
        VOLUMN_QTY, //체결량
        VC,
        START_PRICE, //시가
        MAX_PRICE,
        MIN_PRICE,
        BID_PRICE,
        ASK_PRICE,  //매도호가
        SPOT_VOLUMN_QTY,
        BEFORE_R_PRICE,
        BEFORE_TR_UP_PRICE,
        BEFORE_TR_DN_PRICE,
        BEFORE_A_PRICE,
        TRANS_UP_1ST,
        TRANS_UP,
        TRANS_UP_TREND,
        TODAY_SUB_R_PRICE,
        TODAY_R_PRICE,        //&전환주거래금액
        TODAY_TR_UP_PRICE,    //&속보전환매수금액
        TODAY_TR_DN_PRICE,    //&속보전환매도금액
        TODAY_A_PRICE,        //&보유금액
        TODAY_SUB_A_PRICE,
        TRANS_DN_TREND,
        TRANS_DN,
        TRANS_DN_1ST,
        PROCESSING_DATE, //@처리일자 20200129
        PROCESSING_RATIO,//@처리율
        CHANGEPRICE_AMT, //@전환금액
        TODAY_TR_INPUT_PRICE, 
        TODAY_FIRST_PRICE,
        TODAY_CHANGE_PRICE,
        CHANGEPRICE_RATIO, //전환가격비율
        X4,
        X11,
        N2,
        N4,
        SM,  //스코어링티슈율
        START_PRICE_RATIO,  //시가기준%
        MIN_PRICE_RATIO,    //저가기준%
        MAX_PRICE_RATIO,    //고가기준%
        IsVOLUME,           //투자지표

        /// <summary>
        /// IsVOLUME is 74, so these last two members take 75 and 76. Inserting or removing any
        /// member shifts every later value and moves the indices that line up with file columns.
        /// </summary>
        ROW_BACK_COLOR,     //CELL 백그라운드
        ROW_BACK_BORDER,     //CELL 백그라운드

    }

}
