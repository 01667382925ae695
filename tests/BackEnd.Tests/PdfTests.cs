/*
 * Checks that GetImageFormat identifies a file by its leading bytes rather than its extension.
 * Each sample is written into a temporary folder that is deleted afterwards.
 */
using PdfClasses;

namespace BackEnd.Tests;

public class PdfTests
{
    [Fact]
    public void GetImageFormatTellsFilesApartByTheirFirstBytes()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        // Local helper that writes the given bytes to a named file in the folder and returns its
        // path.
        string Write(string name, params byte[] bytes)
        {
            var file = Path.Combine(folder, name);
            File.WriteAllBytes(file, bytes);
            return file;
        }

        try
        {
            Assert.Equal(FileFormat.Jpg, GetImageSizeAttr.GetImageFormat(Write("a.jpg", 0xFF, 0xD8, 0xFF, 0xE0, 0, 0x10, 0x4A, 0x46)));
            Assert.Equal(FileFormat.Png, GetImageSizeAttr.GetImageFormat(Write("b.png", 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A)));
            Assert.Equal(FileFormat.Pdf, GetImageSizeAttr.GetImageFormat(Write("c.pdf", "%PDF-1.7\n"u8.ToArray())));
            // A .jpg name holding plain text gives Invalid, so the extension alone does not decide
            // the format.
            Assert.Equal(FileFormat.Invalid, GetImageSizeAttr.GetImageFormat(Write("d.jpg", "plain text"u8.ToArray())));
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }
}
