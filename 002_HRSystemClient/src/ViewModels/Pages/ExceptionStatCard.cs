/*
 * Immutable record holding a stat card's title, value, subtitle and color strings.
 */
namespace HRSystem.Client.ViewModels.Pages;

public record ExceptionStatCard(string Title, string Value, string ValueColor, string Subtitle, string SubtitleColor);
