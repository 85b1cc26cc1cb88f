/*
 * Provides static WPF event handlers for TextBox filtering. The two PreviewTextInput handlers drop
 * typed text that contains a character outside the allowed set. The PreviewKeyDown handler makes
 * Backspace and Delete step over the culture's decimal separator instead of removing it. No state
 * is shared, and each handler acts only on its sender and event args.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace RenreFen.Components
{
    public class baseControlFilter
    {
        #region PreviewTextInput，过滤除数字以外的字符
        /// <summary>
        /// Setting Handled to true cancels the input whenever any non-digit appears, so '7' is
        /// accepted while '.' or '-' is blocked.
        /// </summary>
        public static void AllowDecimalValueOnly(object sender, TextCompositionEventArgs e)
        {
            // The hard cast throws for a non-TextBox sender, and the name is used only for console
            // logging.
            TextBox Sender_TextBox = (TextBox)sender;
            Console.WriteLine("Triggered by " + Sender_TextBox.Name );
            Regex regex = new Regex("[^0-9]+");        // 这里要求输入任意0-9的数字 
            e.Handled = regex.IsMatch(e.Text);
        }
        #endregion 

        #region PreviewTextInput，过滤除十六进制数字以外的字符
        public static void AllowHexaDecimalValueOnly(object sender, TextCompositionEventArgs e)
        {
            TextBox Sender_TextBox = (TextBox)sender;
            Console.WriteLine("Triggered by " + Sender_TextBox.Name );
            // With IgnoreCase, 'B' passes just like 'b', while 'g' is blocked.
            Regex regex = new Regex("[^0-9a-f]+", RegexOptions.IgnoreCase);        // 这里要求输入任意0-9、a-f的十六进制字符 
            e.Handled = regex.IsMatch(e.Text);
        }
        #endregion

        #region PreviewKeyDown，处理按数字前面的小数点
        /// <summary>
        /// For text "12.5" with the caret at 3, Backspace moves the caret to 2 and nothing is
        /// deleted. Delete at caret 2 moves the caret to 3.
        /// </summary>
        public static void HandleDecimalSeparator(object sender, KeyEventArgs e)
        {
            var tb = sender as TextBox;
            if (e.Key == Key.Back)
            {
                // This guard keeps CaretIndex - 1 from going below zero at the start of the text.
                if (tb.CaretIndex > 0)
                {
                    if ((tb.Text[tb.CaretIndex - 1].ToString() ?? "") == System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator)
                    {
                        tb.CaretIndex = tb.CaretIndex - 1;
                        e.Handled = true;
                    }
                }                
            }
            if (e.Key == Key.Delete)
            {
                // This guard keeps the indexer inside the text when the caret is at the end.
                if (tb.CaretIndex < tb.Text.Length)
                {
                    if ((tb.Text[tb.CaretIndex].ToString() ?? "") == System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator)
                    {
                        tb.CaretIndex = tb.CaretIndex + 1;
                        e.Handled = true;
                    }
                }
            }
        }
        #endregion        
    }
}
