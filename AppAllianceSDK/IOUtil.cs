/*
 * Stores reports as separate text files in the application's isolated storage under AppUnion and
 * hands them back one at a time. Write creates a new, uniquely named file on each call. Read
 * returns the contents of one file whose name starts with the prefix and then deletes it, so each
 * stored report is returned only once.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.IO.IsolatedStorage;

namespace AppAllianceSDK
{
    internal class IOUtil
    {
        private static string GetFileName(string filePrefix)
        {
            string fName = filePrefix;
            // DateTime.ToString uses the current culture. Slashes, colons and spaces are swapped
            // for '-' so the text is valid in a file name. A random part keeps two writes within
            // the same second apart, so FileMode.Create never overwrites an earlier report.
            fName += System.DateTime.Now.ToString() + "-" + Guid.NewGuid().ToString("N");
            fName = fName.Replace('/', '-');
            fName = fName.Replace(':', '-');
            fName = fName.Replace(' ', '-');
            fName += ".txt";
            return "AppUnion/" + fName;
        }

        /// <summary>
        /// Creates the folder on first use. WriteLine adds a line break after the content.
        /// </summary>
        public static void Write(string filePrefix, string content)
        {
            using IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication();
            if (!iso.DirectoryExists("AppUnion"))
                iso.CreateDirectory("AppUnion");
            string fileName = GetFileName(filePrefix);
            using (StreamWriter writer = new StreamWriter(new IsolatedStorageFileStream(fileName, FileMode.Create, iso)))
            {
                writer.WriteLine(content);
            }
        }

        public static string Read(string filePrefix)
        {
            using IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication();
            if (!iso.DirectoryExists("AppUnion"))
                return null;
            // GetFileNames returns bare names without the folder, which is why the folder is added
            // back when opening and deleting the file.
            string[] files = iso.GetFileNames("AppUnion/" + filePrefix + "*");
            
            if (files.Length <= 0)
                return null;
            StringBuilder sb = new StringBuilder();
            // Only the first matching file is read per call, so callers call Read again to drain
            // the rest. The appended newline comes after the one WriteLine already stored.
            if (files.Length > 0)
            {
                using (IsolatedStorageFileStream r = new IsolatedStorageFileStream("AppUnion/" + files[0], FileMode.Open, iso))
                {
                    using (BinaryReader br = new BinaryReader(r))
                    {
                        byte[] data = new byte[r.Length];
                        br.Read(data, 0, data.Length);
                        sb.Append(Encoding.UTF8.GetString(data, 0, data.Length));
                        sb.Append("\n");
                    }
                }
                iso.DeleteFile("AppUnion/" + files[0]);
            }
            
            return sb.ToString();
        }
    }
}
