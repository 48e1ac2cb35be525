/*
 * Empty record with no fields, so only its type carries meaning as a message.
 */
namespace HRSystem.Client.ViewModels
{
    public record StartAddEmployeeMessage();
}
