namespace BraraNo.Shared.BL.Contracts
{
    /// <summary>
    /// Entity kept in the MarcelloDatabase. Each entity type has its own collection, keyed by the
    /// entity's public ID property.
    /// </summary>
    public interface IMarcelloDbEntity
    {
    }
}
