/*
 * Runs each image operation of the library's Basic class on one source image and writes every
 * result into the output folder. In-memory results from the first set of calls are saved as PNG
 * through Save. The thumbnail and the fitted copy are file-to-file operations and keep the
 * source's extension. After each file is written, Report reopens it and prints its path and size.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using ImageLibrary;

// Usage: mono ImageLibrary.Example.exe IMAGE OUTPUT_FOLDER
class Program
{
    static void Main(string[] args)
    {
        // The first argument is the source image and the second is the output folder; fewer than
        // two arguments throws before any file is written.
        string source = args[0], folder = args[1], extension = Path.GetExtension(source);
        Directory.CreateDirectory(folder);
        Basic basic = new Basic();
        Image image = Image.FromFile(source);

        // A zero height keeps the aspect ratio, so for an 800x600 source this gives 400x300, and
        // the next call with zero width gives 400x300 as well.
        Save(basic.reimgsize(ref image, image.Width / 2, 0, InterpolationMode.HighQualityBilinear), folder, "half-width");
        Save(basic.reimgsize(ref image, 0, image.Height / 2, InterpolationMode.HighQualityBilinear), folder, "half-height");
        Image stretched;
        // This overload hands back the result through an out parameter and stretches to both
        // sizes, ignoring the aspect ratio.
        basic.reimgsize(ref image, image.Width / 2, image.Height, InterpolationMode.HighQualityBilinear, out stretched);
        Save(stretched, folder, "stretched");

        string thumbnail = Path.Combine(folder, "thumbnail" + extension);
        basic.reimgsize(source, thumbnail, 100, 0);
        Report(thumbnail);

        string fitted = Path.Combine(folder, "fit-200x200" + extension);
        // MaxSize rewrites the file it is given, so the source is copied first; overwriting lets
        // the example run again into the same folder.
        File.Copy(source, fitted, true);
        basic.MaxSize(fitted, 200, 200);
        Report(fitted);

        // The crop is half the shorter side in both directions, for example 300x300 from an
        // 800x600 image.
        int side = Math.Min(image.Width, image.Height) / 2;
        Save(basic.cutimg(new Bitmap(image), side, side), folder, "centre-crop");

        Image mark = basic.reimgsize(ref image, image.Width / 4, 0, InterpolationMode.HighQualityBilinear);
        // Corner 4 puts the quarter-width mark at the bottom right.
        Save(basic.addpicmake(new Bitmap(image), mark, 4), folder, "watermark");

        Save(basic.GifBgcolor(ref image, Color.Gold), folder, "gold-background");
    }

    static void Save(Image image, string folder, string name)
    {
        // Every in-memory result is written as PNG whatever the source format was.
        string path = Path.Combine(folder, name + ".png");
        image.Save(path, ImageFormat.Png);
        Report(path);
    }

    static void Report(string path)
    {
        // Disposing the image releases the file that Image.FromFile keeps open.
        using (Image image = Image.FromFile(path))
            Console.WriteLine("{0} {1}x{2}", path, image.Width, image.Height);
    }
}
