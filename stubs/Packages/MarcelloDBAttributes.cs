// Stand-in for the MarcelloDB package (not served here): only its [ID] attribute, which marks the
// key property of a stored entity.
using System;

namespace MarcelloDB.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class IDAttribute : Attribute
    {
    }
}
