namespace HomeMatic.HomeMatic
{
    /// <summary>
    /// CCU.cs imports this namespace; nothing from it is used.
    /// </summary>
    internal static class HomeMaticNamespace
    {
    }
}
