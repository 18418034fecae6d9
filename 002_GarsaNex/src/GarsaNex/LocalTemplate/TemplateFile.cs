namespace GarsaNex.LocalTemplate
{
    /// <summary>
    /// One template of a template directory. Its string form is its path, and two are equal when
    /// their paths are, so a list reloaded from disk finds the same entries again.
    /// </summary>
    public class TemplateFile
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public string NameWithPreFix { get; set; }
        public TemplateDirectory ParentNode { get; set; }
        public LocalTemplateInfo TemplateInfo { get; set; }

        public override string ToString()
        {
            return Path;
        }

        public override bool Equals(object obj)
        {
            TemplateFile other = obj as TemplateFile;
            return other != null && string.Equals(Path, other.Path);
        }

        public override int GetHashCode()
        {
            return Path == null ? 0 : Path.GetHashCode();
        }
    }
}
