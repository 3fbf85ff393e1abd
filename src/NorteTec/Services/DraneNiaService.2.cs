/*
 * Extracts a zip archive into a folder beside it, named after the archive, and returns that folder
 * with the entry names of any .json and .rvt entries; a later match replaces an earlier one, and
 * an empty string means none was found.
 */
using System;
using System.IO;
using System.IO.Compression;


namespace NorteTec.Services
{
    public partial class DraneNiaService
    {
        public (string folderPath, string jsonPath, string revitPath) UnzipFiles(string zipPath)
        {
            string filePath = "";
            string revitPath = "";
            string folderPath = Directory.CreateDirectory(Path.GetDirectoryName(zipPath) + "\\" + Path.GetFileNameWithoutExtension(zipPath)).FullName;

            // The trailing separator makes the StartsWith check below reject sibling folders that
            // share the prefix, such as "C:\a\data2" against "C:\a\data\".
            if (!folderPath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                folderPath += Path.DirectorySeparatorChar;
            }

            using (ZipArchive archive = System.IO.Compression.ZipFile.OpenRead(zipPath))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string destinationPath = Path.GetFullPath(Path.Combine(folderPath, entry.FullName));
                    if (entry.FullName.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
                    {
                        // The returned paths are entry names relative to the archive, not
                        // extracted locations.
                        filePath = entry.FullName;
                    }
                    if (entry.FullName.EndsWith(".rvt", StringComparison.OrdinalIgnoreCase))
                    {
                        revitPath = entry.FullName;
                    }
                    if (destinationPath.StartsWith(folderPath, StringComparison.Ordinal))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));
                        // Directory entries have an empty Name, so they are only created, never
                        // extracted.
                        if (entry.Name != "")
                        {
                            entry.ExtractToFile(destinationPath, true);
                        }
                    }
                }
            }

            return (folderPath, filePath, revitPath);
        }
    }
}
