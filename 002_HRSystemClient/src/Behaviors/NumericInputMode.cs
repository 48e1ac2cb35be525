namespace HRSystem.Client.Behaviors;

/// <summary>
/// Defines the numeric input mode.
/// </summary>
public enum NumericInputMode
{
    /// <summary>
    /// Integer-only: digits 0-9, no decimal point.
    /// </summary>
    Integer,

    /// <summary>
    /// Decimal: digits 0-9 plus one decimal point.
    /// </summary>
    Decimal
}
