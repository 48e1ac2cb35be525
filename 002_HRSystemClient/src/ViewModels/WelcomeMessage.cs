/*
 * Sealed class with no members, so only its type carries meaning.
 */
namespace HRSystem.Client.ViewModels;

public sealed class WelcomeMessage;
