/*
 * Code-behind for a window that only loads its XAML layout; no handlers or state are defined here,
 * so its behaviour comes from the markup and the DataContext it is given.
 */
using System.Linq.Expressions;
using System.Windows.Controls;
using System.Management;
using System.Security;
using System.Security.Principal;
using System.Windows;
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;
using System.Net.Mail;
using System.Net.Mime;
using System.Configuration;
using System.IO.Compression;
using Ionic.Zlib;
using Ionic.Zip;
using GarsaNex.Model;
using GarsaNex.View.Configuration;
using GarsaNex.ViewModel.PublicTemplateViewModel;

namespace GarsaNex.View.Configuration.PublicTemplate
{
    /// <summary>
    /// AddComment.xaml 的交互逻辑
    /// </summary>
    public partial class AddComment : System.Windows.Window
    {
        public AddComment()
        {
            // Builds the controls declared in the XAML; this must run before any named element is
            // used.
            InitializeComponent();
        }
    }
}
