/*
 * Maps topic names to processor types registered with AddTopic, ignoring case, and resolves a
 * processor instance from the service provider on each lookup.
 */
using AppFrm.Core.Abstractions;

namespace AppFrm.Core.Helpers;

public class SignalRProcessorFactory
{
    private readonly IServiceProvider _serviceProvider;
    /// <summary>
    /// Static, so every factory instance shares the same registrations.
    /// </summary>
    private static Dictionary<string, Type> _topicProcessors = new Dictionary<string, Type>();

    public static void AddTopic<T>(string topic)
        where T : ISignalRProcessor
    {
        topic = topic.ToLowerInvariant();
        // The first registration for a topic wins; later calls with the same topic, in any case,
        // are ignored.
        if (!_topicProcessors.ContainsKey(topic))
        {
            _topicProcessors[topic] = typeof(T);
        }
    }

    public SignalRProcessorFactory(IServiceProvider serviceProvider)
    {
        this._serviceProvider = serviceProvider;
    }

    public ISignalRProcessor? GetSignalRProcessor(string topic)
    {
        if (_topicProcessors.TryGetValue(topic.ToLowerInvariant(), out var processorType))
        {
            // Returns null if the type is not registered in the container. An unknown topic also
            // yields null, below.
            return _serviceProvider.GetService(processorType) as ISignalRProcessor;
        }

        return null;
    }
}
