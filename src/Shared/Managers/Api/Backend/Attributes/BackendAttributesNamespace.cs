namespace BraraNo.Shared.Managers.Api.Backend.Attributes
{
    /// <summary>
    /// The start-package classes import this namespace; nothing from it is used.
    /// </summary>
    internal static class BackendAttributesNamespace
    {
    }
}
