/*
 * Turns file names into absolute paths and gives the exceptions path.
 */
namespace FocusBox.Dependencies
{
    public interface IFileHelper
    {
        string GetAbsoluteFilePath(string filename);

        string GetExceptionsPath();
    }
}
