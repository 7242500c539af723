/*
 * Base classes that adapt the untyped processor contract to typed handlers. The explicit interface
 * method turns the incoming object into TRequest and calls the abstract typed ProcessAsync that a
 * subclass supplies. One variant returns the typed response boxed as an object; the other always
 * returns null.
 */
using System.Text.Json;

namespace AppFrm.Core.Abstractions;

public abstract class SignalRProcessor<TRequest, TResponse> : ISignalRProcessor
{
    async Task<object> ISignalRProcessor.ProcessAsync(object request)
    {
        // A JsonElement is turned back into text with ToString and deserialized into TRequest,
        // matching property names case-insensitively.
        if (request is JsonElement)
        {
            var jsonRequest = JsonSerializer.Deserialize<TRequest>(request.ToString(), new JsonSerializerOptions()
            {
                PropertyNameCaseInsensitive = true
            });

            return await ProcessAsync(jsonRequest);
        }

        // Any other object is cast directly, so a non-TRequest value throws InvalidCastException.
        return await ProcessAsync((TRequest)request);
    }

    public abstract Task<TResponse> ProcessAsync(TRequest request);
}

public abstract class SignalRProcessor<TRequest> : ISignalRProcessor
{
    async Task<object> ISignalRProcessor.ProcessAsync(object request)
    {
        await ProcessAsync((TRequest)request);
        return null;
    }

    public abstract Task ProcessAsync(TRequest request);
}
