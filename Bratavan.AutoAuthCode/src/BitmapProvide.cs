/*
 * Draws captcha bitmaps. GetBitmap measures the text on a small temporary bitmap and sizes the
 * final image to the larger of the text size and the style's ImgSize in each dimension. It then
 * hands one Graphics and that bitmap to the drawing routine chosen by ImageTypes. Each routine
 * clears the background, draws the text plus noise of its own kind, and finishes with a one-pixel
 * border. The caller owns and must dispose the returned bitmap; GetBitmap disposes only its
 * Graphics and font.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace Bratavan.AutoAuthCode
{
    /// <summary>
    /// BitmapProvide 图像生成类
    /// </summary>
    class BitmapProvide
    {

        internal static Bitmap GetBitmap(ImageTypes imageType, string codeText, ImageStyle imgStyle)
        {
            // GraphicsUnit.Pixel makes TextFontSize a pixel height, independent of screen
            // resolution.
            Font font = new Font("Verdana", imgStyle.TextFontSize,
                 FontStyle.Bold | FontStyle.Italic, GraphicsUnit.Pixel);

            Bitmap image = new Bitmap(50, 22);
            Graphics g = Graphics.FromImage(image);

            SizeF size = g.MeasureString(codeText, font);
            // Each dimension takes the larger value. Text measuring 70x20 with an ImgSize of 60x25
            // yields a 70x25 image.
            SizeF realSize = new SizeF((size.Width > imgStyle.ImgSize.Width) ? size.Width : imgStyle.ImgSize.Width,
                                       (size.Height > imgStyle.ImgSize.Height) ? size.Height : imgStyle.ImgSize.Height);

            g.Dispose();
            image.Dispose();
            // The float size is truncated to whole pixels.
            image = new Bitmap((int)realSize.Width, (int)realSize.Height);
            g = Graphics.FromImage(image);

            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

            // An image type with no case here leaves the new bitmap undrawn.
            switch (imageType)
            {
                case ImageTypes.SimpleNoisePoint:
                    DrawNoisePoint(ref g, ref image, font, codeText, imgStyle);
                    break;
                case ImageTypes.SimpleNoiseLine:
                    DrawNoiseLine(ref g, ref image, font, codeText, imgStyle);
                    break;
                case ImageTypes.GridBackground:
                    DrawGrid(ref g, ref image, font, codeText, imgStyle);
                    break;
            }
            g.Dispose();
            font.Dispose();
            return image;
        }

        private static void DrawNoisePoint(ref Graphics g, ref Bitmap image, Font font, string codeText, ImageStyle imgStyle)
        {
            SizeF size = g.MeasureString(codeText, font);
            Random rand = new Random();

            g.Clear(imgStyle.ImgBgColor);

            // Draws 25 random lines before the text, so the text stays on top of them.
            for (int i = 0; i < 25; i++)
            {
                int x1 = rand.Next(image.Width);
                int x2 = rand.Next(image.Width);
                int y1 = rand.Next(image.Height);
                int y2 = rand.Next(image.Height);
                using (Pen pen = new Pen(imgStyle.ImgNoiseColor)) g.DrawLine(pen, x1, y1, x2, y2);
            }

            // The gradient spans only the measured text rectangle, starting at the origin, while
            // the text is drawn centered.
            LinearGradientBrush lgb = new LinearGradientBrush(new Rectangle(0, 0, (int)size.Width, (int)size.Height),
                imgStyle.TextColor1, imgStyle.TextColor2, 1.2f, true);
            g.DrawString(codeText, font, lgb, (image.Width - size.Width) / 2,
                (image.Height - size.Height) / 2);

            // Sprinkles 80 random pixels over the text. rand.Next() is non-negative, so each
            // pixel's alpha byte falls in 0–127.
            for (int i = 0; i < 80; i++)
            {
                int x = rand.Next(image.Width);
                int y = rand.Next(image.Height);
                image.SetPixel(x, y, Color.FromArgb(rand.Next()));
            }

            g.DrawRectangle(new Pen(imgStyle.ImgBorderColor), 0, 0, image.Width - 1, image.Height - 1);

        }
        internal static void DrawNoiseLine(ref Graphics g, ref Bitmap image, Font font, string codeText, ImageStyle imgStyle)
        {
            SizeF size = g.MeasureString(codeText, font);
            Random rand = new Random();

            g.Clear(imgStyle.ImgBgColor);

            // Here the gradient spans the whole image.
            LinearGradientBrush lgb = new LinearGradientBrush(new Rectangle(0, 0, image.Width, image.Height),
                imgStyle.TextColor1, imgStyle.TextColor2, 1.2f, true);
            g.DrawString(codeText, font, lgb, (image.Width - size.Width) / 2,
                (image.Height - size.Height) / 2);

            // Worked case for an 80x24 image: hHeight is 6, x1 falls in [0,10), x2 in [20,40), x3
            // in [40,60) and x4 in [70,80). The ends y1 and y4 stay in the middle band [6,18),
            // while the control points may use the full height.
            int hHeight = image.Height / 4;
            int x1, x2, x3, x4;
            int y1, y2, y3, y4;

            x1 = rand.Next(0, image.Width / 8);
            x2 = rand.Next(image.Width / 4, image.Width / 4 * 2);
            x3 = rand.Next(image.Width / 4 * 2, image.Width / 4 * 3);
            x4 = rand.Next(image.Width / 8 * 7, image.Width);

            y1 = rand.Next(hHeight, hHeight * 3);
            y2 = rand.Next(0, hHeight * 4);
            y3 = rand.Next(0, hHeight * 4);
            y4 = rand.Next(hHeight, hHeight * 3);

            // The curve thickens with font size; a font size of 20 gives 20/10+1 = 3 pixels.
            int thickness = imgStyle.TextFontSize / 10 + 1;
            g.DrawBezier(new Pen(imgStyle.ImgNoiseColor, thickness), x1, y1, x2, y2, x3, y3, x4, y4);

            g.DrawRectangle(new Pen(imgStyle.ImgBorderColor), 0, 0, image.Width - 1, image.Height - 1);
        }

        private static void DrawGrid(ref Graphics g, ref Bitmap image, Font font, string codeText, ImageStyle imgStyle)
        {
            SizeF size = g.MeasureString(codeText, font);
            Random rand = new Random();

            g.Clear(imgStyle.ImgBgColor);

            Pen gridPen = new Pen(imgStyle.ImgNoiseColor, 1);
            // Grid lines fall on every odd pixel row and column, leaving alternate lines of
            // background.
            for (int i = 0; i < image.Width; i += 2)
                g.DrawLine(gridPen, i + 1, 0, i + 1, image.Height);
            for (int i = 0; i < image.Height; i += 2)
                g.DrawLine(gridPen, 0, i + 1, image.Width, i + 1);

            SolidBrush solidBrush = new SolidBrush(imgStyle.TextColor1);
            // Drawing starts where the whole unscaled string would be centered, and each character
            // is then placed separately.
            int left= (int)((image.Width - size.Width) / 2);
            for (int i = 0; i < codeText.Length; i++)
            {
                SizeF cSize = g.MeasureString(codeText[i].ToString(), font);
                // Random squeeze per character: width scaled by 0.8–1.0 and height by 0.7–1.0.
                float cWidth = rand.Next(800, 1000) / 1000.0f;
                float cHeight = rand.Next(700, 1000) / 1000.0f;
                cSize.Width *= cWidth;
                cSize.Height *= cHeight;

                // A random downward offset within half the space left below 70% of the scaled
                // character height.
                int top= rand.Next(0, (int)(image.Height - cSize.Height * 0.7) / 2);
                // Integer division happens before the conversion to float, so the angle is a whole
                // number from -10 to 9 degrees.
                float angle = rand.Next(-100, 100) / 10;

                // With the default prepend order, the last transform added acts first. Each glyph
                // is rotated about its own origin, then scaled, then moved to (left, top).
                g.TranslateTransform(left, top);
                g.ScaleTransform(cWidth, cHeight);
                g.RotateTransform(angle);
                

                g.DrawString(codeText[i].ToString(), font, solidBrush,0,0);

                // Resetting keeps one character's transform from adding to the next.
                g.ResetTransform();
                // Advancing by 70% of the scaled width makes neighbouring characters overlap.
                left += (int)(cSize.Width * 0.7);
            }
            g.DrawRectangle(new Pen(imgStyle.ImgBorderColor), 0, 0, image.Width - 1, image.Height - 1);

        }

    }



}
