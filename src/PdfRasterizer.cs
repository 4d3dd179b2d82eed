/*
 * Renders each PDF page to a bitmap on a white background and saves it as a JPEG beside the
 * destination path, reporting progress after each page. The PDF is read into memory and its page
 * count taken first, so file naming and progress totals are known before rendering starts.
 * Cancellation is checked once per page, so pages already written stay on disk.
 */
using PDFtoImage;
using SkiaSharp;
using System.IO;

namespace PdfJpgConverter.Services;

public readonly record struct ConversionProgress(int Current, int Total, string CurrentName);

public static class PdfRasterizer
{
    public static int GetPageCount(string pdfPath) => Conversion.GetPageCount(File.ReadAllBytes(pdfPath));

    public static IReadOnlyList<string> Convert(
        string pdfPath,
        string destinationPath,
        int dpi,
        int jpegQuality,
        IProgress<ConversionProgress>? progress,
        CancellationToken ct)
    {
        var pdfBytes = File.ReadAllBytes(pdfPath);
        int total = Conversion.GetPageCount(pdfBytes);
        // A destination with no directory part, such as "out.jpg", falls back to the current
        // working directory.
        string destDir = Path.GetDirectoryName(destinationPath) is { Length: > 0 } dir ? dir : Directory.GetCurrentDirectory();
        string baseName = Path.GetFileNameWithoutExtension(destinationPath);
        // A destination ending in a separator yields an empty base name, so the PDF's own name is
        // used.
        if (string.IsNullOrWhiteSpace(baseName))
            baseName = Path.GetFileNameWithoutExtension(pdfPath);

        Directory.CreateDirectory(destDir);

        var options = new RenderOptions(
            Dpi: dpi,
            WithAspectRatio: true,
            Rotation: PdfRotation.Rotate0,
            AntiAliasing: PdfAntiAliasing.All,
            BackgroundColor: SKColors.White);

        var outputs = new List<string>();
        int index = 0;

        foreach (var bitmap in Conversion.ToImages(pdfBytes, options: options))
        {
            // Disposes each rendered bitmap once its page is saved, including when cancellation
            // throws.
            using (bitmap)
            {
                ct.ThrowIfCancellationRequested();
                index++;
                // A single page keeps the plain name; otherwise page 3 of "scan" becomes
                // "scan_page03.jpg", and D2 only pads, so page 120 gives "page120".
                string fileName = total == 1
                    ? $"{baseName}.jpg"
                    : $"{baseName}_page{index:D2}.jpg";
                string filePath = Path.Combine(destDir, fileName);

                using SKData data = bitmap.Encode(SKEncodedImageFormat.Jpeg, jpegQuality);
                using FileStream fs = File.Create(filePath);
                // File.Create overwrites an existing file of the same name.
                data.SaveTo(fs);

                outputs.Add(filePath);
                // Current is one-based and equals the number of pages written so far.
                progress?.Report(new ConversionProgress(index, total, fileName));
            }
        }

        return outputs;
    }
}
