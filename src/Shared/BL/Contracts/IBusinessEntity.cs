namespace BraraNo.Shared.BL.Contracts
{
    /// <summary>
    /// Business object filled from JSON (start packages, rooms, channels), identified by its int ID.
    /// </summary>
    public interface IBusinessEntity
    {
    }
}
