namespace BraraNo.Shared.BL
{
    /// <summary>
    /// Values of Settings.TypeOfUse: 1 smart home, 4 push only. 0 means not chosen yet.
    /// </summary>
    public enum TypeOfUsage
    {
        CustomApp = 1,
    }
}
