using System.IO;
using ICSharpCode.SharpZipLib.Zip;

public static class Zipper
{
	/// <summary>
	/// Extracts every file of the zip held in data into outputPath, replacing files already
	/// there. Without keepFolders each file lands straight in outputPath under its own name.
	/// </summary>
	public static void ExtractFromStream(byte[] data, string outputPath, bool keepFolders)
	{
		using (ZipInputStream zip = new ZipInputStream(new MemoryStream(data))) {
			ZipEntry entry;
			while ((entry = zip.GetNextEntry()) != null) {
				if (!entry.IsFile) {
					continue;
				}
				string path = Path.Combine(outputPath, keepFolders ? entry.Name : Path.GetFileName(entry.Name));
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				using (FileStream file = File.Create(path)) {
					zip.CopyTo(file);
				}
			}
		}
	}
}
