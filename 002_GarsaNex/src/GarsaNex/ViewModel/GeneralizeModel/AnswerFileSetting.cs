/*
 * Full answer-file settings with combo-box options for time zone and locales.
 */
using GarsaNex.DAL;
using System;

namespace GarsaNex.ViewModel.GeneralizeModel
{
    public class AnswerFileSetting
    {
        public ComboBoxOption TimeZone { get; set; }
        public ComboBoxOption InputLocale { get; set; }
        public ComboBoxOption SystemLocale { get; set; }
        public string AdminUsername { get; set; }
        public string AdminPassword { get; set; }
        public bool Autologon { get; set; }
        public bool CopyProfile { get; set; }
       
        /// <summary>
        /// Defaults: autologon and profile copy on, the current Windows user name as admin, an
        /// empty password, and time zone and locales read through GeneralizeHelper when the object
        /// is created.
        /// </summary>
        public AnswerFileSetting()
        {
            Autologon = true;
            CopyProfile = true;
            AdminUsername = Environment.UserName;
            AdminPassword = String.Empty;
            TimeZone = GeneralizeHelper.GetCurrentTimeZone();
            InputLocale = GeneralizeHelper.GetCurrentInputLocale();
            SystemLocale = GeneralizeHelper.GetCurrentSystemLocale();
        }
    }


}
