namespace GarsaNex.OptimizerMechanism
{
    /// <summary>
    /// Implicit values 0 to 10. Add new members only at the end so existing numbers stay the same.
    /// </summary>
    public enum ActionType
    {
        customAction,
        collection,
        optimization,
        customOptimization,
        rollback,
        customRollback,
        Registry,
        Service,
        ShellExecute,
        SchTasks,
        VMwareInternalClass // Directly load the class and call Execute().
    } //ActionType;

    enum AttributeName
    {
        name,
        isRebootRequired
    } //AttributeName

    enum MethodName
    {
        Optimize,
        Load,
        CreateKey,
        DeleteKey,
        DeleteValue,
        Unload,
        Create,
        ChangeStartMode,
        Change,
        ChangeTaskState
    };

    /// <summary>
    /// Each parameter enum starts in its own range (11, 21, 31, 41, 51). RegistryParams ends at 19
    /// with skipForHku, below ServiceParams.
    /// </summary>
    public enum RegistryParams
    {
        methodName = 11,
        command,
        keyName,
        fileName,
        valueName,
        type,
        datatype,
        data,
        skipForHku
    };

    enum RegistryCommands
    {// 0x6f - QUERY command, 0x70 - ADD command, 0x71 - DELETE key, 0x72 - DELETE value, 0x73 - COPY command 
        // 0x74 - SAVE command, 0x75 - RESTORE command, 0x76 - LOAD command, 0x77 - UNLOAD command, 
        // 0x78 - COMPARE command, 0x79 - EXPORT command, 0x7a - IMPORT command, 0x7b - FLAGS command
        QUERY = 0x6f, ADD, DELETEKEY, DELETEVALUE, COPY, SAVE, RESTORE, LOAD, UNLOAD, COMPARE, EXPORT, IMPORT, FLAGS
    };


    /// <summary>
    /// Values 21 to 25. ServiceStartMode continues at 26 so the two do not overlap.
    /// </summary>
    public enum ServiceParams
    {
        methodName = 21,
        serviceName,
        startMode,
        attributeName,
        attributeValue
    };
    /// <summary>
    /// Values 26 to 30, following ServiceParams.
    /// </summary>
    public enum ServiceStartMode
    {
        Boot = 26,
        System,
        Automatic,
        Manual,
        Disabled
    };

    public enum ShellExecuteParams
    {
        methodName = 31,
        command,
        /// <summary>
        /// 7,200,000 = 120 × 60 × 1000, that is 120 minutes in milliseconds. This breaks the
        /// sequential numbering of the enum.
        /// </summary>
        timeOut = 7200000 // set 120 Minutes as hard code for this optimization method.
    };
    /// <summary>
    /// Values 41 to 44.
    /// </summary>
    public enum SchTasksParams
    {
        methodName = 41,
        taskName,
        status,
        elevated
    };

    /// <summary>
    /// Values 51 to 56.
    /// </summary>
    public enum Result
    {
        result = 51,
        collectionErrorCode,
        errorCode,
        errorString,
        actualValue,
        expectedValue
    } ;
}
