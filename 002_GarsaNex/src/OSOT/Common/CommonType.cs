namespace OSOT.Common
{
    /// <summary>
    /// Type of action to be execute by this tool
    /// </summary>
    public enum ActionName
    {
        /// <summary>
        /// Implicit values 0 to 5 in declaration order. Inserting a member shifts every later
        /// value.
        /// </summary>
        Analyse,
        Optimize,
        Rollback,
        Generalize,
        Finalize,
        WindowsUpdate
    } ;

    /// <summary>
    /// Type of template
    /// </summary>
    public enum TemplateType
    {
        /// <summary>
        /// VMware is 0, so default(TemplateType) is VMware.
        /// </summary>
        VMware,
        MyTemplates
    };
}
