/*
 * Checks Basic's resizing, fitting, cropping, watermarking and background filling on solid-colour
 * bitmaps. The helpers build those bitmaps, save them to randomly named PNG files in the temp
 * folder and read sizes back. The expected sizes and pixel colours are derived from the input
 * sizes, as traced in the tests.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using ImageLibrary;
using Xunit;

public class BasicTests
{
    readonly Basic basic = new Basic();

    static Bitmap Filled(int width, int height, Color color)
    {
        Bitmap bitmap = new Bitmap(width, height);
        using (Graphics g = Graphics.FromImage(bitmap))
            g.Clear(color);
        return bitmap;
    }

    /// <summary>
    /// Each call writes a new randomly named PNG in the temp folder, which the tests leave there.
    /// </summary>
    static string SavedFile(Image image)
    {
        string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".png");
        image.Save(path, ImageFormat.Png);
        return path;
    }

    static Size SizeOfFile(string path)
    {
        // The image is disposed before returning so the file is not held open.
        using (Image image = Image.FromFile(path))
            return image.Size;
    }

    [Fact]
    public void ResizesAnImageByWidthByHeightOrToBoth()
    {
        Image image = Filled(800, 600, Color.Red);
        Assert.Equal(new Size(400, 300), basic.reimgsize(ref image, 400, 0, InterpolationMode.HighQualityBilinear).Size);
        // A height of 100 on an 800x600 image gives 100*800/600 = 133.3, truncated to 133.
        Assert.Equal(new Size(133, 100), basic.reimgsize(ref image, 0, 100, InterpolationMode.HighQualityBilinear).Size);
        Image stretched;
        basic.reimgsize(ref image, 100, 200, InterpolationMode.HighQualityBilinear, out stretched);
        Assert.Equal(new Size(100, 200), stretched.Size);
        Assert.Equal(Color.Red.ToArgb(), ((Bitmap)stretched).GetPixel(50, 100).ToArgb());
    }

    [Fact]
    public void ProportionalResizeOnlyShrinks()
    {
        Image image = Filled(200, 100, Color.Red);
        // A width larger than the source returns the very same object instead of enlarging it;
        // zero for both sizes does the same.
        Assert.Same(image, basic.reimgsize(ref image, 300, 0, InterpolationMode.HighQualityBilinear));
        Image same;
        basic.reimgsize(ref image, 0, 0, InterpolationMode.HighQualityBilinear, out same);
        Assert.Same(image, same);
    }

    [Fact]
    public void WritesAThumbnailFile()
    {
        string source = SavedFile(Filled(400, 200, Color.Blue));
        string thumbnail = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".png");
        basic.reimgsize(source, thumbnail, 100, 0);
        Assert.Equal(new Size(100, 50), SizeOfFile(thumbnail));
    }

    [Fact]
    public void FitsAFileInPlaceWithinItsLimits()
    {
        string path = SavedFile(Filled(1000, 600, Color.Green));
        // For 1000x600 within 400x200, the height limit binds (200/600 is smaller than 400/1000),
        // giving 333x200; within 500x590, the width limit binds, giving 500x300.
        basic.MaxSize(path, 400, 200);
        Assert.Equal(new Size(333, 200), SizeOfFile(path));

        path = SavedFile(Filled(1000, 600, Color.Green));
        basic.MaxSize(path, 500, 590);
        Assert.Equal(new Size(500, 300), SizeOfFile(path));

        // A limit of zero is no limit, and an image inside its limits keeps its size.
        Assert.Equal(new Size(1000, 600), basic.GetSize(new Rectangle(0, 0, 1000, 600), new Rectangle(0, 0, 0, 600)).Size);
    }

    [Fact]
    public void CropsTheCentre()
    {
        Bitmap image = Filled(100, 80, Color.White);
        image.SetPixel(25, 20, Color.Red);
        // The centred 50x40 crop of a 100x80 image starts at (25,20), so the red pixel lands at
        // (0,0).
        Bitmap crop = (Bitmap)basic.cutimg(image, 50, 40);
        Assert.Equal(new Size(50, 40), crop.Size);
        Assert.Equal(Color.Red.ToArgb(), crop.GetPixel(0, 0).ToArgb());
    }

    [Fact]
    public void DrawsTheWatermarkInTheChosenCorner()
    {
        // In corner 4, the 20x10 mark covers x 75 to 94 and y 75 to 84 on the 100x90 picture,
        // leaving a 5-pixel margin at the right and bottom edges.
        Bitmap picture = (Bitmap)basic.addpicmake(Filled(100, 90, Color.White), Filled(20, 10, Color.Black), 4);
        Assert.Equal(Color.Black.ToArgb(), picture.GetPixel(75, 75).ToArgb());
        Assert.Equal(Color.Black.ToArgb(), picture.GetPixel(94, 84).ToArgb());
        Assert.Equal(Color.White.ToArgb(), picture.GetPixel(95, 85).ToArgb());
    }

    [Fact]
    public void LeavesThePictureAsItIsWhenTheWatermarkIsTooLarge()
    {
        // A mark 31 pixels high in corner 1 is not drawn, so the picture stays white.
        Bitmap picture = (Bitmap)basic.addpicmake(Filled(100, 90, Color.White), Filled(20, 31, Color.Black), 1);
        Assert.Equal(Color.White.ToArgb(), picture.GetPixel(10, 10).ToArgb());
    }

    [Fact]
    public void FillsTransparencyWithTheBackgroundColour()
    {
        // A new Bitmap starts fully transparent, so every pixel except the red one should take the
        // background colour.
        Bitmap transparent = new Bitmap(10, 10);
        transparent.SetPixel(0, 0, Color.Red);
        Image image = transparent;
        Bitmap result = (Bitmap)basic.GifBgcolor(ref image, Color.Gold);
        Assert.Equal(Color.Gold.ToArgb(), result.GetPixel(5, 5).ToArgb());
        Assert.Equal(Color.Red.ToArgb(), result.GetPixel(0, 0).ToArgb());
    }
}
