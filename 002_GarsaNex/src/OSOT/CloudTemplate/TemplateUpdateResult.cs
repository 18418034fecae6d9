namespace OSOT.CloudTemplate
{
    /// <summary>
    /// What a repository answers to an update. Failed is 0, the value the client returns when
    /// nothing answers.
    /// </summary>
    public enum TemplateUpdateResult
    {
        Failed = 0,
        Sucessful,
        AuthorKeyIncorrect
    }
}
