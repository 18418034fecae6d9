namespace System.Windows.Forms
{
    /// <summary>
    /// A message box that closes itself after the given time when nobody answers it.
    /// </summary>
    public static class MessageBoxEx
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, uint timeoutMilliseconds)
        {
            // The box is owned by a hidden window; destroying that window when the time is up
            // closes the box with it.
            using (Form owner = new Form { ShowInTaskbar = false, TopMost = true, Size = System.Drawing.Size.Empty, Opacity = 0 })
            using (Timer timer = new Timer { Interval = (int)Math.Max(1, Math.Min(timeoutMilliseconds, int.MaxValue)) })
            {
                timer.Tick += (sender, e) =>
                {
                    timer.Stop();
                    owner.Dispose();
                };
                timer.Start();
                return MessageBox.Show(owner, text, caption, buttons, icon);
            }
        }
    }
}
