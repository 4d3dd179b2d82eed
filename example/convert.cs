#:project ../src/PdfJpgConverter.csproj
using PdfJpgConverter.Services;

var cts = new CancellationTokenSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; cts.Cancel(); };
Console.WriteLine($"Pages: {PdfRasterizer.GetPageCount(args[0])}");
foreach (var path in PdfRasterizer.Convert(args[0], args[1], int.Parse(args[2]), int.Parse(args[3]), new Printer(), cts.Token))
    Console.WriteLine(path);

// Prints each page as it is written, on the converting thread, so lines come in order.
class Printer : IProgress<ConversionProgress>
{
    public void Report(ConversionProgress p) => Console.WriteLine($"{p.Current}/{p.Total} {p.CurrentName}");
}
