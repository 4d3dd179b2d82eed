/*
 * Tests PdfRasterizer by building blank PDFs at run time with SkiaSharp, converting them, and
 * checking the JPEG paths, the files, their pixel size and colour, and the progress reports. Each
 * test gets its own temporary folder through the dir field, which xUnit sets up anew for every
 * test instance. Progress is collected through a synchronous reporter, so assertions can read it
 * right after Convert returns.
 */
using PdfJpgConverter.Services;
using SkiaSharp;
using Xunit;

public class PdfRasterizerTests
{
    readonly string dir = Directory.CreateTempSubdirectory().FullName;

    // A PDF of empty 2 x 1 inch pages, made at run time.
    string Pdf(int pages)
    {
        string path = Path.Combine(dir, "src.pdf");
        using (var doc = SKDocument.CreatePdf(path))
            for (int i = 0; i < pages; i++) { doc.BeginPage(144, 72); doc.EndPage(); }
        return path;
    }

    /// <summary>
    /// Calls back on the reporting thread, unlike Progress&lt;T&gt;, which may post to a captured
    /// context.
    /// </summary>
    class Sync(Action<ConversionProgress> report) : IProgress<ConversionProgress> { public void Report(ConversionProgress p) => report(p); }

    [Fact]
    public void GetPageCount_CountsPages() => Assert.Equal(3, PdfRasterizer.GetPageCount(Pdf(3)));

    [Theory]
    [InlineData(1, "doc.jpg")]
    [InlineData(2, "doc_page01.jpg doc_page02.jpg")]
    public void Convert_WritesAJpegAPageAndReportsIt(int pages, string names)
    {
        var seen = new List<ConversionProgress>();
        var paths = PdfRasterizer.Convert(Pdf(pages), dir + "/out/doc.jpg", 72, 90, new Sync(seen.Add), default);
        Assert.Equal(names.Split(' '), paths.Select(Path.GetFileName));
        Assert.All(paths, p => Assert.True(File.Exists(p)));
        Assert.Equal(paths.Select((p, i) => new ConversionProgress(i + 1, pages, Path.GetFileName(p))), seen);
    }

    [Fact]
    public void Convert_RendersAtDpiOnWhite()
    {
        using var bitmap = SKBitmap.Decode(PdfRasterizer.Convert(Pdf(1), dir + "/a.jpg", 100, 90, null, default)[0]);
        // At 100 dpi, a 2 by 1 inch page gives 200 by 100 pixels.
        Assert.Equal((200, 100), (bitmap.Width, bitmap.Height));
        Assert.Equal(SKColors.White, bitmap.GetPixel(100, 50));
    }

    [Fact]
    public void Convert_FallsBackToPdfNameAndCurrentFolder()
    {
        Assert.Equal(dir + "/out/src.jpg", PdfRasterizer.Convert(Pdf(1), dir + "/out/", 72, 90, null, default)[0]);
        Directory.SetCurrentDirectory(dir);
        PdfRasterizer.Convert(Pdf(1), "doc.jpg", 72, 90, null, default);
        Assert.True(File.Exists(dir + "/doc.jpg"));
    }

    [Fact]
    public void Convert_CancelledAfterPageOneKeepsIt()
    {
        var cts = new CancellationTokenSource();
        // Cancelling inside the first page's report stops the run before page two is written.
        Assert.ThrowsAny<OperationCanceledException>(() => PdfRasterizer.Convert(Pdf(2), dir + "/c.jpg", 72, 90, new Sync(_ => cts.Cancel()), cts.Token));
        Assert.True(File.Exists(dir + "/c_page01.jpg"));
        Assert.False(File.Exists(dir + "/c_page02.jpg"));
    }
}
