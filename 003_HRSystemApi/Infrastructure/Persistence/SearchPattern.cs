namespace HRSystem.Infrastructure.Persistence;

/// <summary>
/// An ILIKE pattern that finds the term anywhere, with its own %, _ and \ taken literally (pass
/// <see cref="Escape"/> as ILike's escape character).
/// </summary>
public static class SearchPattern
{
    public const string Escape = "\\";

    public static string Contains(string term) =>
        "%" + term.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_") + "%";
}
