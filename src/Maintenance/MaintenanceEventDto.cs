/*
 * Carries a maintenance event's planned start and message to clients. MapToDto fills only those
 * two fields.
 */
namespace AppFrm.Core.Maintenance;

public class MaintenanceEventDto
{
	public DateTime PlannedStartDate { get; set; }

	public string Message { get; set; }

	public int WarnUsersMinutesBeforeMaintenance { get; set; }

	public int ShowPlannedMaintenanceHoursBefore { get; set; }
}
