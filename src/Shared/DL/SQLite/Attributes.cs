using System;

namespace BraraNo.Shared.DL.SQLite
{
    /// <summary>
    /// Marks the primary key of a business entity.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a key that is numbered automatically.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class AutoIncrementAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks members that are not stored. It is also put on methods and nested classes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Class)]
    public class IgnoreAttribute : Attribute
    {
    }
}
