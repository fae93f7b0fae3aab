using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ShareUILibrary.Model
{
    /// <summary>
    /// Makes every TextBox of the process select its whole text when it gets the focus, by mouse
    /// or keyboard.
    /// </summary>
    public static class FocusTextBox
    {
        /// <summary>
        /// Class handlers cannot be removed, so this should run once per process.
        /// </summary>
        public static void Register()
        {
            EventManager.RegisterClassHandler(typeof(TextBox), UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(SelectivelyIgnoreMouseButton), true);
            EventManager.RegisterClassHandler(typeof(TextBox), UIElement.GotKeyboardFocusEvent, new RoutedEventHandler(SelectAllText), true);
        }

        /// <summary>
        /// The first click only focuses the box, so the caret placement of that click does not undo
        /// the selection.
        /// </summary>
        private static void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null && !textBox.IsKeyboardFocusWithin)
            {
                e.Handled = true;
                textBox.Focus();
            }
        }

        private static void SelectAllText(object sender, RoutedEventArgs e)
        {
            TextBox textBox = e.OriginalSource as TextBox;
            if (textBox != null)
            {
                textBox.SelectAll();
            }
        }
    }
}
