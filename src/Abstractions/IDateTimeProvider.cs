/*
 * Exposes the current UTC time through an injectable interface.
 */
namespace AppFrm.Core.Abstractions;

public interface IDateTimeProvider
{
    DateTime UtcNow { get; }
}
