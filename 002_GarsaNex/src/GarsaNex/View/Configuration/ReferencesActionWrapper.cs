using System.Diagnostics;

namespace GarsaNex.View.Configuration
{
    public class ReferencesActionWrapper : IReferencesActionWrapper
    {
        public void OpenUrl(string url)
        {
            // Hands the URL unchanged to Process.Start as the file name to launch, without
            // checking it first.
            Process.Start(url);
        }
    }

    /// <summary>
    /// Callers depend on this interface instead of starting processes themselves.
    /// </summary>
    public interface IReferencesActionWrapper
    {
        void OpenUrl(string url);
    }
}
