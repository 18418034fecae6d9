/*
 * Wraps one public template for binding. NumLike and NumDownload read and write the counters on
 * the wrapped TemplateInfo, so TemplateInfo must be set before they are used. IsDownload, IsUpdate
 * and IsUpTodate hold the template's status against local templates: PublicTemplateViewModel sets
 * them when the list loads and changes them during downloads. loading holds the spinner found when
 * a download starts.
 */
using System;
using OSOT.CloudTemplate;
using GarsaNex.UserControls;
using GarsaNex.ViewModel.Common;

namespace GarsaNex.ViewModel.PublicTemplateViewModel
{
    class TemplateInfoViewModel : ViewModelBase
    {
        public TemplateInfo TemplateInfo { get; set; }

        public String FileName { get; set; }

        /// <summary>
        /// Writes go through to TemplateInfo, so the template object itself holds the updated count
        /// while the setter notifies the view.
        /// </summary>
        public ulong NumLike
        {
            get
            {
                return TemplateInfo.NumLike;
            }
            set
            {
                TemplateInfo.NumLike = value;
                OnPropertyChanged("NumLike");
            }
        }

        public ulong NumDownload
        {
            get
            {
                return TemplateInfo.NumDownload;
            }
            set
            {
                TemplateInfo.NumDownload = value;
                OnPropertyChanged("NumDownload");
            }
        }

        private bool isLike;
        public bool IsLike
        {
            get
            {
                return isLike;
            }
            set
            {
                isLike = value;
                OnPropertyChanged("IsLike");
            }
        }

        /// <summary>
        /// Public backing fields, so writing them directly skips the change notification that the
        /// property setters raise.
        /// </summary>
        public bool isDownload;
        public bool IsDownload
        {
            get
            {
                return isDownload;
            }
            set
            {
                isDownload = value;
                OnPropertyChanged("IsDownload");
            }
        }

        public bool isUpdate;
        public bool IsUpdate
        {
            get
            {
                return isUpdate;
            }
            set
            {
                isUpdate = value;
                OnPropertyChanged("IsUpdate");
            }
        }

        public bool isUpTodate;
        public bool IsUpTodate
        {
            get
            {
                return isUpTodate;
            }
            set
            {
                isUpTodate = value;
                OnPropertyChanged("IsUpTodate");
            }
        }

        /// <summary>
        /// Null until DownLoad finds a Loading control next to the clicked button; the download
        /// worker checks for null before stopping it.
        /// </summary>
        public Loading loading { get; set; }
    }
}
