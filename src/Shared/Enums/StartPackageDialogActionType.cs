namespace BraraNo.Shared.Enums
{
    /// <summary>
    /// What a start-package dialog asks of the user. The JSON key "Aktion" names the value, ignoring
    /// case.
    /// </summary>
    public enum StartPackageDialogActionType
    {
        Info,
        Anlernen,
        Skript,
        Abschluss,
    }
}
