/*
 * Uploads one file or several, each given by its file path.
 */
using Newtonsoft.Json;

public interface IProjectFileUploader
{
    void UploadFile(string filePath);
    void UploadFiles(string[] filePaths);
}
