using System.IO;
using System.IO.Compression;

public static class ZipUtil
{
	/// <summary>
	/// Writes the named files (relative to baseDirectory, or full paths when it is empty) into a
	/// new zip archive at zipPath, each under its file name.
	/// </summary>
	public static void Zip(string zipPath, string baseDirectory, params string[] files)
	{
		if (File.Exists(zipPath))
		{
			File.Delete(zipPath);
		}
		using (ZipArchive archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
		{
			foreach (string file in files)
			{
				string path = string.IsNullOrEmpty(baseDirectory) ? file : Path.Combine(baseDirectory, file);
				if (File.Exists(path))
				{
					archive.CreateEntryFromFile(path, Path.GetFileName(path));
				}
			}
		}
	}

	public static void Unzip(string zipPath, string targetDirectory)
	{
		Directory.CreateDirectory(targetDirectory);
		ZipFile.ExtractToDirectory(zipPath, targetDirectory, true);
	}
}
