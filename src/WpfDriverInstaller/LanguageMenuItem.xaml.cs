/*
 * A language menu whose child items each carry a culture name in Tag. On initialization it loads
 * the saved language, or the current culture when none is saved. The setting is stored only if App
 * reports that exact language loaded, and the matching child is then checked. Clicks load the
 * chosen language, save whatever App returned and update the check marks.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows;

namespace WpfDriverInstaller
{
    /// <summary>
    /// LanguageMenuItem.xaml 的互動邏輯
    /// </summary>
    public partial class LanguageMenuItem : MenuItem
    {
        public LanguageMenuItem()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            string language = null;
            // No language is saved yet, so the system culture is tried first.
            if (string.IsNullOrEmpty(Properties.Settings.Default.Language))
            {
                language = (Application.Current as App)?.LoadLanguage(CultureInfo.CurrentCulture.Name);
                // Saving only on an exact match keeps a failed load (null) or the en-US fallback
                // from being stored.
                if (language == CultureInfo.CurrentCulture.Name)
                {
                    Properties.Settings.Default.Language = language;
                    Properties.Settings.Default.Save();
                }
            }
            else
            {
                language = (Application.Current as App)?.LoadLanguage(Properties.Settings.Default.Language);
                if (language == Properties.Settings.Default.Language)
                {
                    Properties.Settings.Default.Language = language;
                    Properties.Settings.Default.Save();
                }
            }

            // Each child must be a MenuItem with a non-null Tag, or the cast or ToString throws.
            foreach (MenuItem i in Items)
            {
                if (i.Tag.ToString() == language)
                {
                    i.IsChecked = true;
                    break;
                }
            }
        }

        private void ZH_TW_Click(object sender, RoutedEventArgs e)
        {
            LoadLanguage("zh-TW");
        }

        private void JA_JP_Click(object sender, RoutedEventArgs e)
        {
            LoadLanguage("ja-JP");
        }

        private void English_Click(object sender, RoutedEventArgs e)
        {
            LoadLanguage("en-US");
        }

        private void LoadLanguage(string language)
        {
            // ret is null when the application isn't an App, and otherwise is the language
            // actually in effect, so a failed load keeps the previous item checked.
            string ret = (Application.Current as App)?.LoadLanguage(language);

            Properties.Settings.Default.Language = ret;
            Properties.Settings.Default.Save();

            // Every item is reset, so exactly the item whose Tag matches ret stays checked.
            foreach (MenuItem i in Items)
            {
                if (i.Tag.ToString() == ret)
                {
                    i.IsChecked = true;
                }
                else
                {
                    i.IsChecked = false;
                }
            }
        }
    }
}
