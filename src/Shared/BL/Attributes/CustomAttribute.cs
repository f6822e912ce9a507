using System;

namespace BraraNo.Shared.BL.Attributes
{
    /// <summary>
    /// Gives a property a second name, the key it has in the JSON. The indexers match it ignoring
    /// case.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class CustomAttribute : Attribute
    {
        public CustomAttribute(string member)
        {
            Member = member;
        }

        public string Member { get; }
    }
}
