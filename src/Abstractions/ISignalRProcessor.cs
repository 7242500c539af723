/*
 * Contract for handling one untyped request object and producing an untyped result asynchronously.
 */
namespace AppFrm.Core.Abstractions;

public interface ISignalRProcessor
{
    Task<object> ProcessAsync(object request);
}
