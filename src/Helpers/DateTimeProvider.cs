/*
 * Supplies the current UTC time through the IDateTimeProvider abstraction.
 */
using AppFrm.Core.Abstractions;

namespace AppFrm.Core.Helpers;

internal class DateTimeProvider : IDateTimeProvider
{
	public DateTime UtcNow => DateTime.UtcNow;
}
