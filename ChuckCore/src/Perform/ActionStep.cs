namespace ChuckCore.Perform
{
    /// <summary>
    /// Steps of the action that are reported while it is performed.
    /// </summary>
    public enum ActionStep
    {
        COMPLETE_PROCESS,
        SCANNING_FOR_DRIVES,
        SCANNING_FOR_DIRECTORIES,
        SCANNING_FOR_FILES,
        READING_DISK_INFORMATION,
        SCANNING_FOR_SYSTEM_INFOS,
        CREATING_BACKUP,
        DELETING_FILES,
        SCANNING_FOR_REGISTRY_KEYS,
        SCANNING_FOR_FILE_CONTENT,
        REPLACING_FILE_CONTENTS,
        SCANNING_FOR_REGISTRY_DATA,
        CHANGING_REGISTRY_VALUES,
    }
}
