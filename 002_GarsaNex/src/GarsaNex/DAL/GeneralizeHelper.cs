/*
 * Supplies the option lists and checks behind the generalize settings. Time zones come from a
 * PowerShell query, input locales from an embedded text resource, and system locales from the
 * installed input languages, each built once into a static collection when the type is
 * initialized. The Get methods hand out those shared collections, and the GetCurrent methods
 * return the option matching the machine's present setting, or null when none matches. The
 * remaining methods query the Defender scan task and Windows Update service through PowerShell and
 * validate user-entered passwords and usernames.
 */
using Microsoft.Win32.TaskScheduler;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Management.Automation;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using GarsaNex.ViewModel.GeneralizeModel;
using Task = Microsoft.Win32.TaskScheduler.Task;

namespace GarsaNex.DAL
{
    public static class GeneralizeHelper
    {
        /// <summary>
        /// Each call returns the same shared instance, so an edit made by one caller is seen by
        /// every other.
        /// </summary>
        public static ObservableCollection<ComboBoxOption> GetTimeZone()
        {
            return TimeZoneCollection;
        }
        public static ObservableCollection<ComboBoxOption> GetInputLocale()
        {
            return InputLocaleCollection;
        }
        public static ObservableCollection<ComboBoxOption> GetSystemLocale()
        {
            return SystemLocaleCollection;
        }

        /// <summary>
        /// Adds one option per zone from Get-TimeZone -ListAvailable, in the order PowerShell
        /// returns them, showing DisplayName and keeping Id as the value that GetCurrentTimeZone
        /// compares with TimeZoneInfo.Local.Id.
        /// </summary>
        private static ObservableCollection<ComboBoxOption> InitTimeZoneCollection()
        {
            var timeZoneCollection = new ObservableCollection<ComboBoxOption>();
            using (var ps = PowerShell.Create())
            {
                ps.AddScript("Get-TimeZone -ListAvailable");

                var output = ps.Invoke();

                foreach (var element in output)
                {
                    timeZoneCollection.Add(new ComboBoxOption(element.Members["DisplayName"].Value.ToString(), element.Members["Id"].Value.ToString()));
                }
            }

            return timeZoneCollection;
        }

        public static bool IsWindowDefenderRunning()
        {
            var isRunning = true;
            using (var ps = PowerShell.Create())
            {
                ps.AddScript("Get-ScheduledTask -TaskName 'Windows Defender Scheduled Scan'");

                var output = ps.Invoke();

                foreach (var element in output)
                {
                    // Any state other than disabled counts as running, and with several results only
                    // the last one decides. If the task is not found, nothing is returned and the
                    // result stays true.
                    var state = element.Members["State"].Value.ToString();
                    isRunning = !("1".Equals(state) || "Disabled".Equals(state, StringComparison.OrdinalIgnoreCase));
                }
            }

            return isRunning;
        }
        public static bool IsWindowUpdateServiceRunning()
        {
            var status = string.Empty;
            using (var ps = PowerShell.Create())
            {
                ps.AddScript("(Get-Service -Name 'wuauserv').Status");

                var output = ps.Invoke();

                foreach (var element in output)
                {
                    status = element.ToString();
                }
            }
            // Only the last output decides. With no output the status stays empty and the result
            // is false, and the comparison with Running is case-sensitive.
            return status.Equals("Running");
        }

        private static ObservableCollection<ComboBoxOption> InitInputLocaleCollection()
        {
            var inputLocaleCollection = new ObservableCollection<ComboBoxOption>();
            try
            {
                if (inputLocaleCollection.Count != 0) return inputLocaleCollection;
                string text;
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("GarsaNex.Tools.inputlocale.txt"))
                {
                    var reader = new StreamReader(stream ?? throw new InvalidOperationException());
                    text = reader.ReadToEnd();
                }
                // Entries are separated by lines holding only whitespace, and each entry is split
                // at colons. The first part is the shown name and the second, with its trailing
                // whitespace and line break trimmed, is the value. Empty pieces are skipped, while
                // an entry without a colon makes parts[1] throw.
                var lines = Regex.Split(text, "^\\s+$[\\r\\n]*", RegexOptions.Multiline);
                foreach (var line in lines)
                {
                    if (line.Length == 0) continue;
                    var parts = Regex.Split(line, ":");
                    inputLocaleCollection.Add(new ComboBoxOption(parts[0], parts[1].TrimEnd()));
                }
            }
            catch (IOException e)
            {
                // The error is rethrown after logging to the console; because this runs from a
                // static field initializer, callers of the class see a
                // TypeInitializationException.
                System.Console.WriteLine("The file could not be read:");
                System.Console.WriteLine(e.Message);
                throw;
            }

            return inputLocaleCollection;
        }

        private static ObservableCollection<ComboBoxOption> InitSystemLocaleCollection()
        {

            var inputLanguageCollection = InputLanguage.InstalledInputLanguages;
            var systemLocaleCollection = new ObservableCollection<ComboBoxOption>();
            // Adds one option per installed input language, showing the English culture name and
            // keeping the culture name as the value. No duplicate check is made, so languages
            // sharing a culture appear more than once.
            foreach (InputLanguage inputLanguage in inputLanguageCollection)
            {
                systemLocaleCollection.Add(new ComboBoxOption(inputLanguage.Culture.EnglishName, inputLanguage.Culture.Name));
            }

            return systemLocaleCollection;
        }
        public static ComboBoxOption GetCurrentTimeZone()
        {
            var timeZone = TimeZoneInfo.Local;
            foreach (var comboBoxOption in GetTimeZone())
            {
                if (comboBoxOption.FieldValue.Equals(timeZone.Id))
                {
                    return comboBoxOption;
                }
            }
            return null;
        }
        public static ComboBoxOption GetCurrentInputLocale()
        {
            var inputLocale = InputLanguage.CurrentInputLanguage;
            foreach (var comboBoxOption in InputLocaleCollection)
            {
                // Compares only the first comma-separated locale of each value with the current
                // input language's culture name, ignoring case; the first match wins.
                if (GetFirstInputLocale(comboBoxOption.FieldValue).Equals(inputLocale.Culture.Name, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    return comboBoxOption;
                }
            }
            return null;
        }

        public static ComboBoxOption GetCurrentSystemLocale()
        { 
            using (var ps = PowerShell.Create())
            {
                ps.AddScript("Get-WinSystemLocale");

                var output = ps.Invoke();

                // Only the first result is read, and an empty result makes this index throw.
                // Values come from installed input languages, so a system locale with no installed
                // input language gives null.
                var systemLocale = output[0];
                foreach (var comboBoxOption in SystemLocaleCollection)
                {
                    if (comboBoxOption.FieldValue.Equals(systemLocale.Members["Name"].Value.ToString()))
                    {
                        return comboBoxOption;
                    }
                }
            }
            return null;
        }

        static string GetFirstInputLocale(string locales)
        {
            // For example "en-US,fr-FR" yields "en-US"; a value without a comma is returned whole.
            var parts = Regex.Split(locales, ",", RegexOptions.Multiline);
            return parts[0];
        }

        public static bool IsLegalPassword(string password)
        {
            // A null password throws here, and an empty or whitespace-only one is accepted.
            // Otherwise the password needs a lowercase letter, an uppercase letter and a digit
            // within 8 to 120 characters without line breaks, so "abcDEF12" passes and "abcdefgh"
            // fails.
            if (!string.IsNullOrEmpty(password.Trim()))
            {
                Regex regex = new Regex(@"^(?=.*[a-z])(?=.*[A-Z])(?=.*\d).{8,120}$");
                return regex.IsMatch(password);
            }
            return true;
        }

        public static bool IsLegalUsername(string username)
        {
            // Rejects null, empty or whitespace-only names, names over 64 characters and any name
            // holding a listed character, so "user;1" fails while "user.1" passes.
            if (string.IsNullOrEmpty(username) || string.IsNullOrWhiteSpace(username) || username.Length > 64)
            {
                return false;
            }
            Regex regex = new Regex(@"[""\\/\[\]:;|=,+*?<>]", RegexOptions.Singleline);
            return !regex.IsMatch(username);
        }

        /// <summary>
        /// These run in this order at type initialization, before any member reads them, so the
        /// first use of the class pays for the PowerShell query and the resource read.
        /// </summary>
        static ObservableCollection<ComboBoxOption> TimeZoneCollection = InitTimeZoneCollection();

        static ObservableCollection<ComboBoxOption> InputLocaleCollection = InitInputLocaleCollection();

        static ObservableCollection<ComboBoxOption> SystemLocaleCollection = InitSystemLocaleCollection();
    }
}
