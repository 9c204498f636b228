/*
 * Switches the UI language at runtime. It loads a resource dictionary from the Languages folder
 * named after the culture, puts it in place of the merged dictionaries and sets the thread's
 * culture and UI culture. It returns the language actually in effect.
 */
using System;
using System.Windows;
using System.Globalization;
using System.Threading;

namespace WpfDriverInstaller
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        string Language { get; set; }

        public string LoadLanguage(string lang)
        {
            // Asking for the current language changes nothing.
            if (Language == lang)
            {
                return Language;
            }

            try
            {
                ResourceDictionary dict = null;

                // If loading throws, the empty catch keeps the previous Language, which is null
                // before the first success.
                dict = Application.LoadComponent(new Uri("Languages/" + lang + ".xaml", UriKind.Relative)) as ResourceDictionary;
                if (dict != null)
                {
                    if (Resources.MergedDictionaries.Count > 0)
                    {
                        // Clearing first leaves only the new language merged, and also removes any
                        // other merged dictionary.
                        Resources.MergedDictionaries.Clear();
                    }
                    Resources.MergedDictionaries.Add(dict);

                    Language = lang;
                    CultureInfo ci = new CultureInfo(lang);
                    Thread.CurrentThread.CurrentCulture = ci;
                    Thread.CurrentThread.CurrentUICulture = ci;
                }
                else
                {
                    // A result that isn't a ResourceDictionary switches the culture to en-US but
                    // leaves the dictionaries untouched.
                    Language = "en-US";
                    CultureInfo ci = new CultureInfo("en-US");
                    Thread.CurrentThread.CurrentCulture = ci;
                    Thread.CurrentThread.CurrentUICulture = ci;
                }
            }
            catch
            {

            }
            return Language;
        }
    }
}
