// Stands in for the vendor's documents site the help page downloads the user guide from
// (http://docs.vendor.example/Documents/Mobile/...): the app reaches it here only through the
// device's HTTP proxy setting pointed at this server (README). A guide asked for is a one-page PDF
// drawn at run time, titled with the file's name.
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using SkiaSharp;

namespace OceanServer
{
    public static class UserGuide
    {
        public const string Host = "docs.vendor.example";

        public static void Map(WebApplication app)
        {
            app.MapGet("/Documents/Mobile/{file}", (string file) =>
                Path.GetExtension(file) == ".pdf" ? Results.File(Pdf(Path.GetFileNameWithoutExtension(file)), "application/pdf") : Results.NotFound())
                .RequireHost(Host);
        }

        static byte[] Pdf(string title)
        {
            using var stream = new MemoryStream();
            using (SKDocument document = SKDocument.CreatePdf(stream))
            {
                using var paint = new SKPaint { TextSize = 24, IsAntialias = true };
                document.BeginPage(612, 792).DrawText(title, 72, 100, paint);
                document.EndPage();
                document.Close();
            }
            return stream.ToArray();
        }
    }
}
