/*
 * Code-behind for a window whose numeric text boxes accept only digit-like keys and push each
 * parseable value into the AnchorViewModel set as the DataContext. Each box uses one of the two
 * KeyDown filters: one also accepts a minus sign and the other does not. KeyUp then tidies the
 * text, parses it, and routes the number by the box's Name.
 */
using torderel.ViewModel;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace torderel.View
{
    public partial class AnchorWindow : Window
    {
        public AnchorWindow()
        {
            InitializeComponent();
        }

        private void TextBox_KeyDown_Negative(object sender, KeyEventArgs e)
        {
            // Setting Handled to true swallows the key. Only top-row digits, numpad digits,
            // Backspace, the period and the numpad minus get through.
            e.Handled = !(e.Key >= Key.D0 && e.Key <= Key.D9) // nums
                && !(e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) // numpad nums
                && e.Key != Key.Back && e.Key != Key.OemPeriod // '.'
                && e.Key != Key.Subtract; // '-'

            TextBox textBox = (TextBox)sender;

            // A period is rejected once the text already has one, so "1.5" cannot become "1.5.".
            if (e.Key == Key.OemPeriod && textBox.Text.Contains('.'))
            {
                e.Handled = true;
            }

            // At most one minus sign is allowed.
            if (e.Key == Key.Subtract && textBox.Text.Contains('-'))
            {
                 e.Handled = true;
            }
        }

        private void TextBox_KeyDown_Positive(object sender, KeyEventArgs e)
        {
            e.Handled = !(e.Key >= Key.D0 && e.Key <= Key.D9) // nums
                && !(e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) // numpad nums
                && e.Key != Key.Back && e.Key != Key.OemPeriod; // '.'

            TextBox textBox = (TextBox)sender;

            if (e.Key == Key.OemPeriod && textBox.Text.Contains('.'))
            {
                e.Handled = true;
            }

            if (e.Key == Key.Subtract && textBox.Text.Contains('-'))
            {
                e.Handled = true;
            }
        }

        private void TextBox_KeyUp(object sender, KeyEventArgs e)
        {
            TextBox textBox = (TextBox)sender;

            // Empty text or a lone "." is replaced with "0", so the box never stays blank.
            if (string.IsNullOrEmpty(textBox.Text) || textBox.Text == ".")
            {
                textBox.Text = "0";
            }

            // A minus anywhere but the front removes every minus sign. For example, "12-3" becomes
            // "123".
            if (textBox.Text.Contains('-') && !textBox.Text.StartsWith("-"))
            {
                textBox.Text = textBox.Text.Replace("-", string.Empty);
            }

            double result;
            // Parsing uses en-US, so '.' is always the decimal separator. Text ending in "." (for
            // example "3.") or a bare "-" is not written, so the model only gets complete numbers.
            if (double.TryParse(textBox.Text, NumberStyles.Number, CultureInfo.CreateSpecificCulture("en-US"), out result) && !textBox.Text.EndsWith("."))
            {
                AnchorViewModel vm = DataContext as AnchorViewModel;
                // A box named "height" feeds TerrainHeight, and a box named "nrk" feeds the
                // selected sandwich's NrkUser, but only while a sandwich is selected.
                if (textBox.Name == "height")
                {
                    vm.TerrainHeight = result;
                }
                else if (textBox.Name == "nrk" && vm.SelectedSandwich != null)
                {
                    vm.SelectedSandwich.NrkUser = result;
                }
            }
        }
    }
}
