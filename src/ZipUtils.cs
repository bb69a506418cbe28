using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

public static class ZipUtils
{
    /// <summary>
    /// Creates a ZIP at <paramref name="zipPath"/> containing the given files and folders.
    /// Folders are added preserving their own name as the top-level inside the archive
    /// (e.g., adding "C:\data\inputs" creates "inputs/..." in the zip).
    /// </summary>
    /// <param name="zipPath">Output path for the .zip.</param>
    /// <param name="paths">Mix of file paths and/or directory paths to include.</param>
    public static void CreateZipFromPaths(string zipPath, IEnumerable<string> paths)
    {
        if (string.IsNullOrWhiteSpace(zipPath))
            throw new ArgumentException("zipPath is required.", nameof(zipPath));
        if (paths == null)
            throw new ArgumentNullException(nameof(paths));

        // Ensure output directory exists
        var outDir = Path.GetDirectoryName(zipPath);
        if (!string.IsNullOrEmpty(outDir))
            Directory.CreateDirectory(outDir);

        // Create mode refuses to overwrite, so an existing file at zipPath makes this throw.
        using (var archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
        {
            foreach (var p in paths)
            {
                if (string.IsNullOrWhiteSpace(p)) continue;
                var full = Path.GetFullPath(p);

                if (File.Exists(full))
                {
                    // Put file at archive root using its file name
                    var entryName = Path.GetFileName(full);
                    // Files are flattened to their name, so two inputs with the same file name
                    // produce two entries with the same name.
                    archive.CreateEntryFromFile(full, entryName, CompressionLevel.Optimal);
                }
                else if (Directory.Exists(full))
                {
                    // Include the folder itself as the first segment, then its contents recursively
                    var fullNormalized = full.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                    var folderName = Path.GetFileName(fullNormalized);

                    // An empty folder adds no entries, not even a folder entry.
                    foreach (var file in Directory.EnumerateFiles(fullNormalized, "*", SearchOption.AllDirectories))
                    {
                        // The +1 skips the separator, which is exact because trailing separators
                        // were trimmed. Example: "C:\data\inputs" and "C:\data\inputs\a\b.txt"
                        // give "a\b.txt", stored as "inputs/a/b.txt".
                        var relative = file.Substring(fullNormalized.Length + 1); // remove "<folder path>\"
                        var entryName = folderName + "/" + relative.Replace('\\', '/');
                        archive.CreateEntryFromFile(file, entryName, CompressionLevel.Optimal);
                    }
                }
                else
                {
                    // Thrown while the archive is open, so a partial zip holding the earlier
                    // entries stays on disk.
                    throw new FileNotFoundException($"Path not found: {p}", p);
                }
            }
        }
    }
}
