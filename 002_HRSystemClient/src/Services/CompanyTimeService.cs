namespace HRSystem.Client.Services;

/// <summary>
/// Converter from the company's configured time zone. "Now" for
/// anything date-based in the UI (attendance "in the office right now",
/// Today, absence indicators) must be the company wall clock — using
/// DateTime.Now instead makes these results depend on the viewing machine's
/// time zone.
/// </summary>
public sealed class CompanyTimeService : ICompanyTimeService
{
    /// <summary>
    /// Uses the machine's zone until SetTimeZone is called.
    /// </summary>
    private TimeZoneInfo _zone = TimeZoneInfo.Local;

    public TimeZoneInfo CurrentZone => _zone;
    public string? ConfiguredId { get; private set; }
    public DateTime UtcNow => DateTime.UtcNow;
    public DateTime Now => TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, _zone);

    public event EventHandler? TimeZoneChanged;

    public void SetTimeZone(string? timeZoneId)
    {
        var resolved = Resolve(timeZoneId);
        // Ids are compared so that resolving the same zone again, as a new instance, raises no
        // event.
        var changed = !ReferenceEquals(resolved, _zone) && resolved.Id != _zone.Id;
        // Keeps the raw input even when it could not be resolved and Local is used.
        ConfiguredId = timeZoneId;
        _zone = resolved;
        if (changed) TimeZoneChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Unspecified is read as UTC, not as machine local, so an unmarked 08:00 becomes 08:00Z.
    /// </summary>
    public DateTime ToUtc(DateTime value) => value.Kind switch
    {
        DateTimeKind.Utc => value,
        DateTimeKind.Local => value.ToUniversalTime(),
        _ => DateTime.SpecifyKind(value, DateTimeKind.Utc)
    };

    /// <summary>
    /// For a zone at UTC+03:00 with no DST, 08:00Z becomes 11:00.
    /// </summary>
    public DateTime ToCompanyTime(DateTime value) =>
        TimeZoneInfo.ConvertTimeFromUtc(ToUtc(value), _zone);

    public TimeZoneInfo Resolve(string? id)
    {
        if (string.IsNullOrWhiteSpace(id)) return TimeZoneInfo.Local;
        var trimmed = id.Trim();

        // Exact system id.
        if (TryFind(trimmed, out var direct)) return direct;
        // IANA → Windows map (Africa/Cairo → Egypt Standard Time).
        if (TimeZoneInfo.TryConvertIanaIdToWindowsId(trimmed, out var windows) &&
            TryFind(windows, out var viaWindows)) return viaWindows;
        // Windows → IANA map.
        if (TimeZoneInfo.TryConvertWindowsIdToIanaId(trimmed, out var iana) &&
            TryFind(iana, out var viaIana)) return viaIana;
        // Company settings can hold a display label rather than an id.
        return ResolveByLabel(trimmed) ?? TimeZoneInfo.Local;
    }

    private static bool TryFind(string id, out TimeZoneInfo zone)
    {
        // Placeholder only. The caller reads zone only when true is returned.
        zone = TimeZoneInfo.Local;
        if (string.IsNullOrWhiteSpace(id)) return false;
        try { zone = TimeZoneInfo.FindSystemTimeZoneById(id); return true; }
        catch (TimeZoneNotFoundException) { return false; }
        catch (InvalidTimeZoneException) { return false; }
    }

    private static TimeZoneInfo? ResolveByLabel(string text)
    {
        TimeZoneInfo[] zones;
        try { zones = TimeZoneInfo.GetSystemTimeZones().ToArray(); }
        catch { return null; }

        // EndsWith lets a bare city match, since "Cairo" matches "(UTC+02:00) Cairo". The first
        // zone in system order wins.
        var byName = zones.FirstOrDefault(z =>
            string.Equals(z.DisplayName, text, StringComparison.OrdinalIgnoreCase) ||
            string.Equals(z.StandardName, text, StringComparison.OrdinalIgnoreCase) ||
            z.DisplayName.EndsWith(text, StringComparison.OrdinalIgnoreCase));
        if (byName != null) return byName;

        // "(UTC+03:00)" style labels → any zone with that base offset.
        if (!TryParseUtcOffset(text, out var offset)) return null;
        // Only the base offset is matched, so the zone picked may follow different DST rules from
        // the one meant.
        return zones.FirstOrDefault(z => z.BaseUtcOffset == offset);
    }

    private static bool TryParseUtcOffset(string text, out TimeSpan offset)
    {
        offset = default;
        var start = text.IndexOf("(UTC", StringComparison.OrdinalIgnoreCase);
        if (start < 0) return false;
        var end = text.IndexOf(')', start);
        if (end < 0) return false;
        var body = text[(start + 4)..end].Trim();
        // "(UTC)" with nothing inside means offset zero.
        if (body.Length == 0) { offset = TimeSpan.Zero; return true; }
        var negative = body[0] == '-';
        if (body[0] is '+' or '-') body = body[1..];
        if (!TimeSpan.TryParse(body, out var parsed)) return false;
        // "(UTC-05:30)" gives -05:30.
        offset = negative ? -parsed : parsed;
        return true;
    }
}
