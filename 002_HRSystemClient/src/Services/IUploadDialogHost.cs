/*
 * Lets code hand a dropped file's path to an upload dialog through AcceptDroppedFile.
 */
namespace HRSystem.Client.Services;

public interface IUploadDialogHost
{
    void AcceptDroppedFile(string path);
}
