using AppFrm.BackgroundServices.Dtos;
using AppFrm.BackgroundServices.Services;
using AppFrm.Core.Abstractions;
using AppFrm.Core.Entities;
using AppFrm.Core.EntityFramework;
using DevExtreme.AspNet.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace AppFrm.Core.Maintenance;

/// <summary>
/// Every cycle sends a SignalR reminder for the latest maintenance event within a one-minute
/// window, then waits until the next whole minute. Also lists events and lets them be cancelled.
/// </summary>
public class MaintenanceBackgroundService : IBackgroundService, IBackgroundServiceStatusProvider
{
	private const string _actionNameRemoveStatus = "Karbantartás törlése";
	private readonly ISignalR _signalR;
	private readonly IDomainSpecificDbContextFactory<ICoreDbContext> _dbContextFactory;
	private readonly IDateTimeProvider _dateTimeProvider;
	private readonly IOptions<MaintenanceOptions> _maintenanceOptions;
	public string? Name { get; set; }

	public MaintenanceBackgroundService(ISignalR signalR, IDomainSpecificDbContextFactory<ICoreDbContext> dbContextFactory,
		IDateTimeProvider dateTimeProvider, IOptions<MaintenanceOptions> maintenanceOptions)
	{
		_signalR = signalR;
		_dbContextFactory = dbContextFactory;
		_dateTimeProvider = dateTimeProvider;
		_maintenanceOptions = maintenanceOptions;
	}

	public async Task DoWorkAsync(CancellationToken cancellationToken)
	{
		using ICoreDbContext db = _dbContextFactory.CreateDbContext("Default");
		// Only the event with the highest Id is considered; older events never trigger warnings.
		MaintenanceEvent? activeEvent = await db.MaintenanceEvents.OrderByDescending(i => i.Id).FirstOrDefaultAsync(cancellationToken);
		if (activeEvent != null)
		{
			// With WarnUsersMinutesBeforeMaintenance = 30 and a start at 12:00, this is true after
			// 11:29.
			bool eventHasToShow = activeEvent.PlannedStartDate.AddMinutes(-_maintenanceOptions.Value.WarnUsersMinutesBeforeMaintenance - 1) < _dateTimeProvider.UtcNow;
			if (eventHasToShow)
			{
				// Together with the check above, this limits sending to 11:29–11:30 for a 12:00
				// start, a one-minute window matching the minute between checks, so one reminder
				// is sent.
				bool sendWarning = _dateTimeProvider.UtcNow <= activeEvent.PlannedStartDate.AddMinutes(-_maintenanceOptions.Value.WarnUsersMinutesBeforeMaintenance);
				// A cancelled latest event sends no reminder.
				if (sendWarning && !activeEvent.CanceledDate.HasValue)
				{
					await _signalR.SendToAllUsersAsync("NotifyAboutPlannedMaintenanceReminder", cancellationToken, activeEvent.MapToDto());
				}
			}
		}
		// The wait ends at the next whole minute, so the checks stay one minute apart however long
		// the query takes, in step with the one-minute window above.
		await Task.Delay(TimeSpan.FromTicks(TimeSpan.TicksPerMinute - _dateTimeProvider.UtcNow.Ticks % TimeSpan.TicksPerMinute), cancellationToken);
	}

	public async Task<BackgroundServiceStatusDto> GetStatusAsync(DataSourceLoadOptionsBase loadOptions, CancellationToken cancellationToken)
	{
		BackgroundServiceStatusDto result = new()
		{
			Columns = BackgroundServiceStatusDto.GetDefaultColumns()
		};
		using ICoreDbContext db = _dbContextFactory.CreateDbContext("Default");
		List<MaintenanceEvent> statusRows = await db.MaintenanceEvents.OrderByDescending(i => i.Id).ToListAsync(cancellationToken);
		List<BackgroundServiceStatusRowDto> rows = new();
		foreach (MaintenanceEvent row in statusRows)
		{
			List<BackgroundServiceStatusRowActionDto> actions = new();
			// Only events not yet cancelled offer the cancel action.
			if (!row.CanceledDate.HasValue)
			{
				actions.Add(new BackgroundServiceStatusRowActionDto
				{
					Name = _actionNameRemoveStatus,
					Icon = "dx-icon-trash"
				});
			}
			BackgroundServiceStatusRowDto statusRow = new()
			{
				Id = row.Id.ToString(),
				CreatedBy = row.CreatedBy,
				CreatedAt = row.CreatedDate,
				UpdatedBy = row.UpdatedBy,
				UpdatedAt = row.UpdatedDate,
				StartedAt = row.StartedDate,
				FinishedAt = row.FinishedDate,
				PlannedStartAt = row.PlannedStartDate,
				CanceledAt = row.CanceledDate,
				Message = row.Message,
				Actions = actions
			};
			rows.Add(statusRow);
		}
		// Filtering, sorting and paging run in memory after all events are loaded.
		result.Rows = DataSourceLoader.Load(rows, loadOptions);
		return result;
	}

	private async Task<BackgroundServiceStatusRowActionResultDto> ProcessActionRemoveStatusAsync(
		BackgroundServiceStatusRowActionCallDto action, CancellationToken cancellationToken)
	{
		using ICoreDbContext db = _dbContextFactory.CreateDbContext("Default");
		try
		{
			// A missing or non-numeric id throws and is turned into a failure result by the catch
			// below.
			int actionStatusRowId = int.Parse(action.StatusRowId!);
			MaintenanceEvent? maintenanceEvent = await db.MaintenanceEvents.FirstOrDefaultAsync(i => i.Id == actionStatusRowId, cancellationToken: cancellationToken);
			// UTC, like the times the warning loop compares against.
			DateTime canceledDate = _dateTimeProvider.UtcNow;
			// An unknown id still returns success, with nothing saved.
			if (maintenanceEvent != null)
			{
				maintenanceEvent.CanceledDate = canceledDate;
				await db.SaveChangesAsync(cancellationToken);
			}
			return new BackgroundServiceStatusRowActionResultDto
				{IsSuccess = true, Message = "A karbantartás kikapcsolása sikeresen megtörtént.", CanceledAt = canceledDate};
		}
		catch
		{
			return new BackgroundServiceStatusRowActionResultDto
				{IsSuccess = false, Message = "Hiba történt a karbantartás kikapcsolása közben."};
		}
	}

	public async Task<BackgroundServiceStatusRowActionResultDto> DoActionAsync(BackgroundServiceStatusRowActionCallDto action, CancellationToken cancellationToken)
	{
		BackgroundServiceStatusRowActionResultDto result = new()
		{
			IsSuccess = false
		};
		// The action id must equal the action name offered in the status rows; any other id
		// returns a failure with no message.
		if (action.ActionId == _actionNameRemoveStatus)
		{
			result = await ProcessActionRemoveStatusAsync(action, cancellationToken);
		}
		return result;
	}
}
