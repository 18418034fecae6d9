/*
 * Holds the metadata of one local template, as filled from its XML by
 * LocalTemplateManager.GetTemplateInfoFromXML. This covers identity, author details, version, raw
 * content, change logs and supported operating systems. The copy constructor takes another
 * instance field by field, and ToString renders the descriptive fields as text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using GarsaNex.ConditionVerify;
using GarsaNex.Model;

namespace GarsaNex.LocalTemplate
{
    public class LocalTemplateInfo
    {
        private ChangeLog currentVerisonChangeLog;

        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Author { get; set; }
        public string ContactInfo { get; set; }
        public string Version { get; set; }
        public string Content { get; set; }
        public string Website { get; set; }
        public string SupportCommonOptions { get; set; }

        public ChangeLog CurrentVerisonChangeLog
        {
            // Lazily creates an empty ChangeLog, so reading this never yields null, even when no
            // log matched the current version.
            get 
            {
                if (currentVerisonChangeLog == null)
                {
                    currentVerisonChangeLog = new ChangeLog();
                }
                return currentVerisonChangeLog; 
            }
            set
            { currentVerisonChangeLog = value; }
        }

        public List<ChangeLog> ChangeLogs { get; set; }

        /// <summary>
        /// Starts as an empty list, so callers can add to it without creating one first.
        /// </summary>
        public List<OSInfo> supportedOSList = new List<OSInfo>();
        public List<OSInfo> SupportedOSList
        {
            get { return supportedOSList; }
            set { supportedOSList = value; }
        }

        public LocalTemplateInfo()
        {
        }

        /// <summary>
        /// Copies references, so the OS list, the change-log list and the current change log are
        /// shared with the source. Reading t.CurrentVerisonChangeLog also creates an empty log on t
        /// if it had none.
        /// </summary>
        public LocalTemplateInfo(LocalTemplateInfo t)
        {
            this.Id = t.Id;
            this.Name = t.Name;
            this.Description = t.Description;
            this.Author = t.Author;
            this.ContactInfo = t.ContactInfo;
            this.Version = t.Version;
            this.Content = t.Content;
            this.SupportedOSList = t.SupportedOSList;
            this.Website = t.Website;
            this.CurrentVerisonChangeLog = t.CurrentVerisonChangeLog;
            this.ChangeLogs = t.ChangeLogs;
            this.SupportCommonOptions = t.SupportCommonOptions;
        }

        public override string ToString()
        {
            // Only OS names are printed, joined with commas, e.g. two entries give Windows
            // 10,Windows 11; Content and change logs are left out.
            IEnumerable<string> osNameEnumerable = from o in SupportedOSList select o.OsName;


            string osNames = string.Join(",", osNameEnumerable.ToArray());
            return "Id=" + Id + "\r\nName=" + Name + "\r\nDescription=" + Description + "\r\nAuthor=" + Author
                + "\r\nContactInfo=" + ContactInfo + "\r\nVersion=" + Version
                + "\r\nSupportedOS" + osNames
                + "\r\nWebsite" + Website
                + "\r\nSupportCommonOptions" + SupportCommonOptions
                + "\r\n";
        }
    }

}
