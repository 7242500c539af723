/*
 * Holds the maintenance settings. The background service sends its reminder
 * WarnUsersMinutesBeforeMaintenance minutes before a planned start, 30 by default.
 */
namespace AppFrm.Core.Maintenance;

public class MaintenanceOptions
{
    public int ShowPlannedMaintenanceHoursBefore { get; set; } = 24;

    public int WarnUsersMinutesBeforeMaintenance { get; set; } = 30;

    public string MaintenanceMessageFileName { get; set; } = "MaintenanceMessage.data";
}
