using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace ShareUILibrary
{
    /// <summary>
    /// Shows Text and, while IsHighlight is set, paints every occurrence of SearchText with
    /// HighlightForeground. IsMatchCase selects a case-sensitive search.
    /// </summary>
    public class SearchableTextControl : ContentControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(SearchableTextControl), new PropertyMetadata(string.Empty, new PropertyChangedCallback(SearchProperty_PropertyChanged)));
        public static readonly DependencyProperty SearchTextProperty = DependencyProperty.Register("SearchText", typeof(string), typeof(SearchableTextControl), new PropertyMetadata(string.Empty, new PropertyChangedCallback(SearchProperty_PropertyChanged)));
        public static readonly DependencyProperty HighlightForegroundProperty = DependencyProperty.Register("HighlightForeground", typeof(Brush), typeof(SearchableTextControl), new PropertyMetadata(null, new PropertyChangedCallback(SearchProperty_PropertyChanged)));
        public static readonly DependencyProperty IsHighlightProperty = DependencyProperty.Register("IsHighlight", typeof(bool), typeof(SearchableTextControl), new PropertyMetadata(false, new PropertyChangedCallback(SearchProperty_PropertyChanged)));
        public static readonly DependencyProperty IsMatchCaseProperty = DependencyProperty.Register("IsMatchCase", typeof(bool), typeof(SearchableTextControl), new PropertyMetadata(false, new PropertyChangedCallback(SearchProperty_PropertyChanged)));

        private TextBlock m_textBlock = new TextBlock();

        public SearchableTextControl()
        {
            Content = m_textBlock;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string SearchText
        {
            get { return (string)GetValue(SearchTextProperty); }
            set { SetValue(SearchTextProperty, value); }
        }

        public Brush HighlightForeground
        {
            get { return (Brush)GetValue(HighlightForegroundProperty); }
            set { SetValue(HighlightForegroundProperty, value); }
        }

        public bool IsHighlight
        {
            get { return (bool)GetValue(IsHighlightProperty); }
            set { SetValue(IsHighlightProperty, value); }
        }

        public bool IsMatchCase
        {
            get { return (bool)GetValue(IsMatchCaseProperty); }
            set { SetValue(IsMatchCaseProperty, value); }
        }

        private static void SearchProperty_PropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            SearchableTextControl control = obj as SearchableTextControl;
            if (control != null)
            {
                control.UpdateText();
            }
        }

        /// <summary>
        /// Rebuilds the runs from scratch on every change, splitting the text around each match.
        /// </summary>
        private void UpdateText()
        {
            m_textBlock.Inlines.Clear();

            string text = Text ?? string.Empty;
            string search = SearchText;
            if (!IsHighlight || string.IsNullOrEmpty(search))
            {
                m_textBlock.Inlines.Add(new Run(text));
                return;
            }

            StringComparison comparison = IsMatchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            int start = 0;
            int index = text.IndexOf(search, start, comparison);
            while (index >= 0)
            {
                if (index > start)
                {
                    m_textBlock.Inlines.Add(new Run(text.Substring(start, index - start)));
                }

                Run match = new Run(text.Substring(index, search.Length));
                if (HighlightForeground != null)
                {
                    match.Foreground = HighlightForeground;
                }
                m_textBlock.Inlines.Add(match);

                start = index + search.Length;
                index = text.IndexOf(search, start, comparison);
            }

            if (start < text.Length)
            {
                m_textBlock.Inlines.Add(new Run(text.Substring(start)));
            }
        }
    }
}
