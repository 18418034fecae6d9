/*
 * Modal WPF dialog for choosing a repository folder: the user types a path, picks one with a
 * Windows Forms folder browser, or restores the default repository path. The caller sets
 * SelectedPath, then calls DoModel, which prefills and selects the text box, blocks in ShowDialog
 * and returns whether OK was accepted. Each text edit trims the text into SelectedPath, enables OK
 * only when the text is non-empty, and shows textBlock1 when the path starts with two backslashes.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using GarsaNex.DataAccess;
using MessageBox = System.Windows.MessageBox;

namespace GarsaNex.View.Configuration
{
	/// <summary>
	/// Logic for ChooseRepositoryDialog.xaml
	/// </summary>
	public partial class ChooseRepositoryDialog : Window
	{
		/// <summary>
		/// Only btnOK_Click sets this, after validation, so closing the window any other way leaves
		/// DoModel returning false.
		/// </summary>
		private bool IsOK = false;

		public string SelectedPath { get; set; }

		public ChooseRepositoryDialog( Window owner)
		{
			Owner = owner;
			InitializeComponent();
		}

		public bool DoModel()
		{
			textBox1.Text = SelectedPath;

			textBox1.Focus();
			textBox1.SelectAll();

			ShowDialog();
			
			return IsOK;
		}

		private bool IsNetworkPath()
		{
			return SelectedPath.StartsWith("\\\\");
		}


		private void btnBrowse_Click(object sender, RoutedEventArgs e)
		{
			using (var folderBrowserDialog1 = new FolderBrowserDialog())
			{
				// The browser opens at the current path, and the text box changes only when the
				// user confirms with OK.
				folderBrowserDialog1.SelectedPath = SelectedPath;

				if (folderBrowserDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					SelectedPath = folderBrowserDialog1.SelectedPath;
					textBox1.Text = SelectedPath;
				}
			}
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			SelectedPath = textBox1.Text;
			// The default repository path is accepted without a directory check, but any other
			// path must exist; otherwise an error is shown, IsOK stays false and the dialog stays
			// open.
			if (!SelectedPath.Equals(TemplateCollectionManager.DEFAULT_REPOSITORY_PATH) && !Directory.Exists(SelectedPath))
			{
				MessageBox.Show(this, "The specified directory does not exist.", "VMware OS Optimization Tool",
					MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			IsOK = true;

			this.Close();
		}

		private void textBox1_TextChanged(object sender, TextChangedEventArgs e)
		{
			var path = textBox1.Text.Trim();
			var nonEmpty = (path.Length > 0);
			this.btnOK.IsEnabled = nonEmpty;

			SelectedPath = path;
			textBlock1.Visibility = IsNetworkPath() ? Visibility.Visible : Visibility.Hidden;
		}

		private void btnRestoreDefault_Click(object sender, RoutedEventArgs e)
		{
			textBox1.Text = TemplateCollectionManager.DEFAULT_REPOSITORY_PATH;

			textBox1.Focus();
			textBox1.SelectAll();
		}

	}
}
