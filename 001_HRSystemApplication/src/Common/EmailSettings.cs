/*
 * SMTP connection and sender settings for outgoing mail; the port defaults to 587 with SSL on, and
 * every string starts empty rather than null.
 */
namespace HRSystem.Application.Common;

public class EmailSettings
{
    public string SmtpHost { get; set; } = string.Empty;
    public int SmtpPort { get; set; } = 587;
    public string Username { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    public string FromEmail { get; set; } = string.Empty;
    public string FromName { get; set; } = string.Empty;
    public bool EnableSsl { get; set; } = true;
}
