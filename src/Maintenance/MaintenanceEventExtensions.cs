/*
 * Maps a maintenance event to its DTO, copying only the message and planned start. The interval
 * fields stay zero.
 */
using AppFrm.Core.Entities;

namespace AppFrm.Core.Maintenance;

public static class MaintenanceEventExtensions
{
	public static MaintenanceEventDto MapToDto(this MaintenanceEvent maintenanceEvent)
	{
		return new MaintenanceEventDto
		{
			Message = maintenanceEvent.Message,
			PlannedStartDate = maintenanceEvent.PlannedStartDate
		};
	}
}
