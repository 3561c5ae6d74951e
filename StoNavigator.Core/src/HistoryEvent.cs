/*
 * An immutable history entry whose fields are all kept as strings, plus a display form of its
 * time.
 */
namespace StoNavigator.Core;

public sealed record HistoryEvent(
    string Id,
    string Time,
    string Action,
    string ObjectId,
    string Before,
    string After,
    string RevisionId,
    string Hash,
    string PackageId)
{
    /// <summary>
    /// Shows the time in local time when it parses as a date-time offset, and otherwise returns the
    /// raw Time string unchanged.
    /// </summary>
    public string LocalTime => DateTimeOffset.TryParse(Time, out var value) ? value.ToLocalTime().ToString("dd.MM.yyyy HH:mm") : Time;
}
