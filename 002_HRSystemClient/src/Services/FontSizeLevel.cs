/*
 * Three font size steps, Small, Medium and Large, with underlying values 0, 1 and 2.
 */
namespace HRSystem.Client.Services;

public enum FontSizeLevel
{
    Small,
    Medium,
    Large
}
