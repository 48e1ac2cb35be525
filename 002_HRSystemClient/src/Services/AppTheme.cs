/*
 * Three theme choices, Light, Dark and Auto, with underlying values 0, 1 and 2.
 */
namespace HRSystem.Client.Services;

public enum AppTheme
{
    Light,
    Dark,
    Auto
}
