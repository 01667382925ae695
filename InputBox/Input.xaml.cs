/*
 * A modal prompt window that collects one string, either typed into a text box or picked from a
 * drop-down list. The constructor chosen decides which control is visible. InputItem reads or
 * writes whichever control is visible. OK gives a true DialogResult only for a non-blank value,
 * while Cancel or a blank value gives false.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace InputBox
{
    /// <summary>
    /// Input.xaml の相互作用ロジック
    /// </summary>
    public partial class Input : Window
    {
        public Input(string title, string prompt) : base()
        {
            InitializeComponent();
            comboInput.Visibility = Visibility.Hidden;
            textBoxInput.Visibility = Visibility.Visible;
            Title = title;
            labelPrompt.Content = prompt;
        }

        public Input(string title, string prompt, int maxlength) : base()
        {
            InitializeComponent();
            comboInput.Visibility = Visibility.Hidden;
            textBoxInput.Visibility = Visibility.Visible;
            Title = title;
            labelPrompt.Content = prompt;
            // A maxlength of zero or less leaves the text box's default length limit unchanged.
            if(maxlength > 0)
            {
                textBoxInput.MaxLength = maxlength;
            }
        }

        public Input(string title, string prompt, List<string> selList) : base()
        {
            InitializeComponent();
            comboInput.Visibility = Visibility.Visible;
            textBoxInput.Visibility = Visibility.Hidden;
            comboInput.ItemsSource = selList;
            Title = title;
            labelPrompt.Content = prompt;
        }

        public string InputItem
        {
            // The text box's visibility picks the source; in list mode the value is null if
            // nothing is selected or the item is not a string.
            get { if(textBoxInput.Visibility == Visibility.Visible) { return textBoxInput.Text; } else { return comboInput.SelectedItem as string; } }
            set { if (textBoxInput.Visibility == Visibility.Visible) { textBoxInput.Text = value; } else { comboInput.SelectedItem = value; } }
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // Null, empty or whitespace-only input is treated like Cancel.
            if (string.IsNullOrWhiteSpace(InputItem))
            {
                DialogResult = false;
                return;
            }
            DialogResult = true;
        }
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus goes to the text box even in list mode, where it is hidden.
            FocusManager.SetFocusedElement(this, textBoxInput);
        }
    }
}
