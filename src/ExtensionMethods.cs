/*
 * Extends IsolatedStorageFile with a test for whether a named file exists in that store. It does
 * this by trying to open the file and treating only FileNotFoundException as "missing".
 */
using System.IO;
using System.IO.IsolatedStorage;

namespace SharePointBySql
{
    public static class ExtensionMethods
    {
        public static bool FileExists(this IsolatedStorageFile iso, string FileName)
        {
            bool Exists = true;
            IsolatedStorageFileStream file = null;

            try
            {
                file = new IsolatedStorageFileStream(FileName, FileMode.Open, iso);
            }
            catch (FileNotFoundException)
            {
                Exists = false;
            }
            finally
            {
                // When the open failed, file is still null, so Close throws; the empty catch
                // absorbs that and leaves Exists as set above.
                try { file.Close(); file.Dispose(); }
                catch { }
            }
            return Exists;
        }
    }
}
