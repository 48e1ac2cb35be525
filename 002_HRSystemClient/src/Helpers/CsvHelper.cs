using System.Text;

namespace HRSystem.Client.Helpers;

/// <summary>
/// Centralised CSV builder. Emits UTF-8 with BOM (so Excel auto-detects
/// Arabic/UTF-8), platform newlines, and RFC-4180 quoting (wraps any cell
/// containing comma/quote/newline in double-quotes and doubles internal
/// quotes).
/// </summary>
public static class CsvHelper
{
    /// <summary>Quote a cell value for RFC-4180 if it contains a comma, quote, or newline.</summary>
    public static string Escape(string value)
    {
        // Null and empty both give an empty cell, never a pair of quotes.
        if (string.IsNullOrEmpty(value)) return string.Empty;
        // Quotes are doubled before the check, so the check below still sees them and wraps, e.g.
        // a"b becomes "a""b".
        string s = value.Replace("\"", "\"\"");
        if (s.Contains(',') || s.Contains('"') || s.Contains('\n') || s.Contains('\r'))
        {
            s = "\"" + s + "\"";
        }
        return s;
    }

    /// <summary>
    /// Build a CSV byte array with UTF-8 BOM. Any non-string inputs must be
    /// pre-converted with .ToString() by the caller.
    /// </summary>
    public static byte[] Build(IReadOnlyList<string> headers, IEnumerable<IEnumerable<string>> rows)
    {
        var lines = new List<string>(capacity: 64);
        lines.Add(string.Join(",", headers.Select(Escape)));
        foreach (var row in rows)
            lines.Add(string.Join(",", row.Select(Escape)));
        // Lines are separated by Environment.NewLine, with no newline after the last row.
        var text = string.Join(Environment.NewLine, lines);

        // UTF-8 BOM prefix so Excel (and Numbers) auto-detect Unicode & Arabic.
        var bom = new UTF8Encoding(encoderShouldEmitUTF8Identifier: true).GetPreamble();
        // GetBytes never writes the preamble itself, which is why the BOM is copied in front
        // explicitly.
        var body = new UTF8Encoding(encoderShouldEmitUTF8Identifier: true).GetBytes(text);
        var combined = new byte[bom.Length + body.Length];
        Buffer.BlockCopy(bom, 0, combined, 0, bom.Length);
        Buffer.BlockCopy(body, 0, combined, bom.Length, body.Length);
        return combined;
    }
}
