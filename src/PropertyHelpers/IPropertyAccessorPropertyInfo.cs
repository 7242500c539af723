/*
 * A looked-up property: whether it exists, and its value, which can be read and written.
 */
namespace AppFrm.Core.PropertyHelpers;

public interface IPropertyAccessorPropertyInfo
{
    bool Exists { get; }
    object Value { get; set; }
}
