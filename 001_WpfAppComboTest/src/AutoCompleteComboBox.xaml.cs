/*
 * Loads stock code and name pairs from a tab-separated text file when the control loads, then
 * filters the combo box's items as the user types. Both the text-changed and validate-input
 * handlers turn the typed text into a regular-expression pattern through word_to_pattern. That
 * call also sets the shared bStartWith flag, so the flag must be read only after it. Without an
 * initial consonant, names are filtered by an upper-cased prefix match. With one, they are
 * filtered by an unanchored pattern match anywhere in the name. Filtering always starts from the
 * full list built on load, and a search with no hits leaves the previous items shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace WpfAppComboTest
{
    /// <summary>
    /// AutoCompleteComboBox.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class AutoCompleteComboBox : UserControl
    {
        public AutoCompleteComboBox()
        {
            InitializeComponent();
            Loaded += AutoCompleteComboBox_Loaded;
        }
        private void AutoCompleteComboBox_Loaded(object sender, RoutedEventArgs e) 
        {
            // The path is relative to the current directory; ReadAllLines throws if the file is
            // missing, and the exception leaves this handler.
            string[] allLines = System.IO.File.ReadAllLines("DataTable.txt");
            // Loaded fires again after each unload, so the list is built afresh.
            lstList_Stock = new List<ComboBoxStockInfo>();
            if (allLines.Length != 0)
            {
                for (int idx = 0; idx < allLines.Length; idx++)
                {
                    var line = allLines[idx];
                    var lineArr = line.Split('\t');
                    // Column 1 holds the code and column 13 the name, so lines with fewer than 14
                    // tab-separated fields are skipped.
                    if (lineArr.Length < 14) continue;
                    ComboBoxStockInfo comboBoxStockInfo = new ComboBoxStockInfo()
                    {
                        STOCK_CODE = lineArr[1],
                        STOCK_NAME = lineArr[13],
                    };
                    lstList_Stock.Add(comboBoxStockInfo);
                }
                // For an empty file ItemsSource is left untouched.
                _cmbStocks.ItemsSource = lstList_Stock;
            }
        }


        private List<ComboBoxStockInfo> lstList_Stock = new List<ComboBoxStockInfo>();
        /// <summary>
        /// chr, str and chrint are parallel by index: consonant chr[j] maps to a range that starts
        /// at str[j] and ends one code point below chrint[j + 1]. chrint has one entry more than
        /// the other two, so j + 1 stays in bounds for the last consonant.
        /// </summary>
        char[] chr = new char[] { 'ㄱ', 'ㄲ', 'ㄴ', 'ㄷ', 'ㄸ', 'ㄹ', 'ㅁ', 'ㅂ', 'ㅃ',
                                  'ㅅ', 'ㅆ', 'ㅇ', 'ㅈ', 'ㅉ', 'ㅊ', 'ㅋ', 'ㅌ', 'ㅍ', 'ㅎ' };

        string[] str = new string[] { "가", "까", "나", "다", "따", "라", "마", "바", "빠",
                                        "사", "싸", "아", "자", "짜", "차", "카", "타", "파", "하" };

        private int[] chrint = new int[] { 0xac00, 0xae4c, 0xb098, 0xb2e4, 0xb530, 0xb77c, 0xb9c8, 0xbc14, 0xbe60,
                                          0xc0ac, 0xc2f8, 0xc544, 0xc790, 0xc9dc, 0xcc28, 0xce74, 0xd0c0, 0xd30c, 0xd558, 0xD7A4 };
        /// <summary>
        /// Set by word_to_pattern and read right after it by both filters; true means no initial
        /// consonant was found in the text.
        /// </summary>
        bool bStartWith = false;
        /// <summary>
        /// Builds the pattern one character at a time. For "삼ㅅ", 삼 is escaped as itself and ㅅ
        /// becomes the class from 사 to the end of its range, so names containing 삼 followed by any
        /// syllable in that range match. Spaces and characters outside the handled ranges are
        /// dropped.
        /// </summary>
        private string word_to_pattern(string word)
        {
            string pat = "";
            bStartWith = true;
            for (int i = 0; i < word.Length; i++)
            {
                // 한글 첫글자모(ㄱ-ㅎ:12593-12622)인 경우
                if (word[i] >= 12593 && word[i] <= 12622)
                {
                    //첫글자 모르는경우 아무글자 모두 출력하는 형태로 변경
                    bStartWith = false;
                    // word에 해당하는 검색 패턴문자열 생성
                    for (int j = 0; j < chr.Length; j++)
                    {
                        // A jamo in the 12593–12622 range that is not in chr matches no entry, so
                        // it adds nothing to the pattern yet still turns off prefix search.
                        if (word[i] == chr[j])
                        {
                            // 한글완성형
                            // https://www.unicode.org/charts/PDF/U3130.pdf
                            // 한글 자모 다음에 한글 완성형을 검색해 줌
                            pat += String.Format("[{0}-{1}]",
                                str[j],
                                (char)(chrint[j + 1] - 1));

                        }
                    }
                }
                // 한글인경우, 11172자
                else if (word[i] >= 44032)
                {
                    // A full syllable, letter or digit stands for itself in the pattern; prefix
                    // search applies unless a consonant occurs.
                    pat += Regex.Escape(word[i].ToString());
                }
                // 영문인경우(65-122)
                else if (word[i] >= 65 && word[i] <= 122)
                {
                    // Codes 65–122 also include the six signs between Z and a, which Escape
                    // quotes; the caller has already upper-cased the text.
                    pat += Regex.Escape(word[i].ToString());
                }
                // 숫자인경우(48-57)
                else if (word[i] >= 48 && word[i] <= 57)
                {
                    pat += Regex.Escape(word[i].ToString());
                }
            }
            return pat;
        }

        private void _cmbStocks_SelectedItemChanged(object sender, C1.WPF.Core.PropertyChangedEventArgs<object> e)
        {
            System.Diagnostics.Debug.WriteLine(e.NewValue);
        }

        private void _cmbStocks_TextChanged(object sender, TextChangedEventArgs e)
        {
            string strTxt = ((TextBox)e.OriginalSource).Text;
            // word_to_pattern must run first because it sets bStartWith, which picks the filter
            // below. An empty box gives an empty pattern with bStartWith true, so every name
            // passes StartsWith and the full list comes back.
            string strPattern = word_to_pattern(strTxt.ToUpper());
            List<ComboBoxStockInfo> lstMatch_Stock = new List<ComboBoxStockInfo>();
            if (bStartWith)
            {
                // The prefix path tests the raw upper-cased text, so spaces count here even though
                // the pattern drops them.
                lstMatch_Stock = lstList_Stock.Where(x => x.STOCK_NAME.ToUpper().StartsWith(strTxt.ToUpper())).ToList();
            }
            else
            {
                lstMatch_Stock = lstList_Stock.Where(x => Regex.IsMatch(x.STOCK_NAME.ToUpper(), strPattern)).ToList();
            }
            // With no match the items are not replaced, so the last non-empty result stays in the
            // list.
            if (lstMatch_Stock.Any())
            {
                _cmbStocks.ItemsSource = lstMatch_Stock;
            }
        }

        private void _cmbStocks_ValidateInput(object sender, C1.WPF.Input.ValidateInputEventArgs e)
        {
            // Same filtering as the text-changed handler, applied to the input being validated.
            string strTxt = e.Input.ToString();
            string strPattern = word_to_pattern(strTxt.ToUpper());
            List<ComboBoxStockInfo> lstMatch_Stock = new List<ComboBoxStockInfo>();
            if (bStartWith)
            {
                lstMatch_Stock = lstList_Stock.Where(x => x.STOCK_NAME.ToUpper().StartsWith(strTxt.ToUpper())).ToList();
            }
            else
            {
                lstMatch_Stock = lstList_Stock.Where(x => Regex.IsMatch(x.STOCK_NAME.ToUpper(), strPattern)).ToList();
            }
            if (lstMatch_Stock.Any())
            {
                _cmbStocks.ItemsSource = lstMatch_Stock;
            }
        }
    }
}
