using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace AppFrm.BackgroundServices;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers the service by its type, so status and actions can resolve it too, and records it
    /// for the background task scheduler.
    /// </summary>
    public static void AddBackgroundService<T>(this IServiceCollection services)
        where T : class, Services.IBackgroundService
    {
        services.AddScoped<T>();
        services.AddSingleton(new BackgroundServiceRegistration(typeof(T)));
    }

    /// <summary>
    /// Runs every recorded background service while the host runs. The scheduler needs no setting.
    /// </summary>
    public static void AddBackgroundTaskScheduler(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddHostedService<BackgroundTaskScheduler>();
    }
}
