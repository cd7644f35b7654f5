/*
 * Resizes, crops, watermarks and re-backgrounds System.Drawing images. The three reimgsize
 * overloads share one sizing rule. If both sizes are zero, nothing changes. If one size is zero,
 * it is derived from the other to keep the aspect ratio, but only when that shrinks the image. If
 * both are nonzero, the image is stretched to exactly that size. Each resize draws into a fresh
 * Bitmap and hands out a clone of it. MaxSize uses GetSize to fit a file inside limits and
 * overwrites that file. addpicmake draws onto the image it is given and returns that same object.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
namespace  ImageLibrary 
{
	/// <summary>
	/// Basic has no fields, so one instance can serve any number of calls in any order.
	/// </summary>
	public class Basic
	{
		/// <summary>
		/// 转换图片大小
		/// </summary>
		/// <param name="reimgsize_bitmap">Bitmap 对象</param>
		/// <param name="reimgsize_neww">新的宽度，若为0则按照比例与高度缩放</param>
		/// <param name="reimgsize_newh">新的高度，若为0则按照比例与宽度缩放</param>
		/// <param name="reimgsize_remode">插补方式，一般情况插补方式为InterpolationMode.HighQualityBilinear，即高质量高精度</param>
		/// <param name="outimage">转换后的Bitmap</param>
		public void reimgsize(ref System.Drawing.Image reimgsize_bitmap,int reimgsize_neww,int reimgsize_newh,InterpolationMode reimgsize_remode,out Image outimage)
		{
			int _newwidth=reimgsize_neww;
			int _newheight=reimgsize_newh;
			// In this early exit and the ones below, outimage is the very same object as the
			// source, not a copy, so disposing one disposes the other.
			if (_newheight==0&&_newwidth==0)
			{
				outimage=reimgsize_bitmap;
				return;
			}
			// With a zero width the image is only ever shrunk: asking for a height at or above the
			// current height hands back the original. When both sizes are nonzero, neither branch
			// runs and the aspect ratio is not kept.
			if (_newwidth==0)
			{
				if (_newheight>=reimgsize_bitmap.Height)
				{
					outimage=reimgsize_bitmap;
					return;
				}
				else
				{
					// The float division keeps the ratio fractional before the result is
					// truncated. For example, 800x600 with height 300 gives 800*(300/600f)=400.
					_newwidth=(int)(reimgsize_bitmap.Width*((float)_newheight/reimgsize_bitmap.Height));
				}
			}
			else if(_newheight==0)
			{
				if (_newwidth>=reimgsize_bitmap.Width)
				{
					outimage=reimgsize_bitmap;
					return;
				}
				else
				{
					_newheight=(int)(reimgsize_bitmap.Height*((float)_newwidth/reimgsize_bitmap.Width));
				}
			}
			// The Graphics is disposed before cloning so the drawing is finished. The using block
			// then disposes newImage, leaving only the clone alive.
			using(Image newImage=new Bitmap(_newwidth,_newheight))
			{
				Graphics newg=Graphics.FromImage(newImage);
				newg.InterpolationMode=reimgsize_remode;  
				newg.DrawImage(reimgsize_bitmap,new Rectangle(0,0,_newwidth,_newheight),new Rectangle(0,0,reimgsize_bitmap.Width,reimgsize_bitmap.Height),GraphicsUnit.Pixel);
				newg.Dispose();
				outimage=(Image)newImage.Clone();
			}

		}
		//--------------缩略图-------------
		/// <summary>
		/// 转换图片大小
		/// </summary>
		/// <param name="OriginPatch">原图像的完全路径名</param>
		/// <param name="SavePatch">新图像的完全路径名</param>
		/// <param name="Neww">新的宽度，若为0则按照比例与高度缩放</param>
		/// <param name="Newh">新的高度，若为0则按照比例与宽度缩放</param>
		public void reimgsize(string OriginPatch,string SavePatch,int Neww,int Newh)
		{
			int _newwidth=Neww;
			int _newheight=Newh;
			// The loaded image is disposed on every normal exit path below, including the early
			// returns.
			Image bitmap=System.Drawing.Image.FromFile(OriginPatch);
			if (_newheight==0&&_newwidth==0)
			{
				// These early returns skip saving, so no file is written when no resize is needed.
				bitmap.Dispose();
				return;
			}
			if (_newwidth==0)
			{
				if (_newheight>=bitmap.Height)
				{
					bitmap.Dispose();
					return;
				}
				else
				{
					_newwidth=(int)(bitmap.Width*((float)_newheight/bitmap.Height));
				}
			}
			else if(_newheight==0)
			{
				if (_newwidth>=bitmap.Width)
				{
					bitmap.Dispose();
					return;
				}
				else
				{
					_newheight=(int)(bitmap.Height*((float)_newwidth/bitmap.Width));
				}
			}
			using(Image newImage=new Bitmap(_newwidth,_newheight))
			{
				Graphics newg=Graphics.FromImage(newImage);
				newg.InterpolationMode=InterpolationMode.HighQualityBilinear;  
				newg.DrawImage(bitmap,new Rectangle(0,0,_newwidth,_newheight),new Rectangle(0,0,bitmap.Width,bitmap.Height),GraphicsUnit.Pixel);
				newg.Dispose();
				Image outimage=(Image)newImage.Clone();
				outimage.Save(SavePatch);
				outimage.Dispose();
				bitmap.Dispose();
			}

		}

		/// <summary>
		/// 转换图片大小
		/// </summary>
		/// <param name="reimgsize_bitmap">Bitmap 对象</param>
		/// <param name="reimgsize_neww">新的宽度，若为0则按照比例与高度缩放</param>
		/// <param name="reimgsize_newh">新的高度，若为0则按照比例与宽度缩放</param>
		/// <param name="reimgsize_remode">插补方式，一般情况插补方式为InterpolationMode.HighQualityBilinear，即高质量高精度</param>
		/// <returns>转换后的Bitmap</returns>
		public Image reimgsize(ref System.Drawing.Image reimgsize_bitmap,int reimgsize_neww,int reimgsize_newh,InterpolationMode reimgsize_remode)
		{
			
			// Same sizing rules as the out overload, but the result is returned. The early returns
			// hand back the caller's own object.
			int _newwidth=reimgsize_neww;
			int _newheight=reimgsize_newh;
			if (_newheight==0&&_newwidth==0)
			{
				return reimgsize_bitmap;
			}
			if (_newwidth==0)
			{
				if (_newheight>=reimgsize_bitmap.Height)
				{
					return reimgsize_bitmap;
				}
				else
				{
					_newwidth=(int)(reimgsize_bitmap.Width*((float)_newheight/reimgsize_bitmap.Height));
				}
			}
			else if(_newheight==0)
			{
				if (_newwidth>=reimgsize_bitmap.Width)
				{
					return reimgsize_bitmap;
				}
				else
				{
					_newheight=(int)(reimgsize_bitmap.Height*((float)_newwidth/reimgsize_bitmap.Width));
				}
			}
			using(Image newImage=new Bitmap(_newwidth,_newheight))
			{
				Graphics newg=Graphics.FromImage(newImage);
				newg.InterpolationMode=reimgsize_remode;  
				newg.DrawImage(reimgsize_bitmap,new Rectangle(0,0,_newwidth,_newheight),new Rectangle(0,0,reimgsize_bitmap.Width,reimgsize_bitmap.Height),GraphicsUnit.Pixel);
				newg.Dispose();
				return (Image)newImage.Clone();
			}
		}
		//--------------缩略图-------------

		/// <summary>
		/// 根据要求调整图片大小
		/// </summary>
		/// <param name="OriginPatch">原图像的完全路径名</param>
		/// <param name="MaxWidth">允许的最大宽度</param>
		/// <param name="MaxHeight">允许的最大高度</param>
		public void MaxSize(string OriginPatch,int MaxWidth,int MaxHeight)
		{
			Image bitmap=System.Drawing.Image.FromFile(OriginPatch);
			Image outimage;
			// GetSize fits the current size inside the limits. A limit of zero or less leaves that
			// axis unbounded.
			Rectangle newSize=GetSize(new Rectangle(0,0,bitmap.Width,bitmap.Height),new Rectangle(0,0,MaxWidth,MaxHeight));
			
			// The file is rewritten only when the fitted size differs. An image already inside the
			// limits is left untouched on disk.
			if(bitmap.Width !=newSize.Width || bitmap.Height !=newSize.Height)
			{ 
				using(Image newImage=new Bitmap(newSize.Width,newSize.Height))
				{
					Graphics newg=Graphics.FromImage(newImage);
					newg.InterpolationMode=InterpolationMode.HighQualityBilinear;  
					newg.DrawImage(bitmap,new Rectangle(0,0,newSize.Width,newSize.Height),new Rectangle(0,0,bitmap.Width,bitmap.Height),GraphicsUnit.Pixel);
					newg.Dispose();
					outimage=(Image)newImage.Clone();
					newImage.Dispose();
					// The format is read before the source is disposed, because it cannot be read
					// afterwards. The source is disposed before Save, so the same path can be
					// written.
					System.Drawing.Imaging.ImageFormat format=bitmap.RawFormat;
					bitmap.Dispose();
					outimage.Save(OriginPatch,format);
					outimage.Dispose();
				}
			}
			else
			{
				bitmap.Dispose();
			}
		}
	
		/// <summary>
		/// 计算指定范围的大小
		/// </summary>
		/// <param name="OldRectangle">当前区域</param>
		/// <param name="SetRectangle">要求的范围</param>
		/// <returns></returns>
		public Rectangle GetSize(Rectangle OldRectangle,Rectangle SetRectangle)
		{
			Rectangle reRectangle=new Rectangle();
			reRectangle.Width =OldRectangle.Width;
			reRectangle.Height =OldRectangle.Height;
			// Sizes only shrink, never grow. The result keeps X and Y at 0. Decimal division
			// avoids float rounding before truncation. For example, 1000x600 with width limit 400
			// gives 400x(600*0.4)=400x240.
			if(SetRectangle.Width>0 && OldRectangle.Width>SetRectangle.Width)
			{
				reRectangle.Width =SetRectangle.Width;
				reRectangle.Height =(int)(OldRectangle.Height *((decimal)reRectangle.Width /OldRectangle.Width));
			}
			// Runs after the width step and tests the height that step gave, scaling from the
			// original size: 1000x600 with limits 400x200 gives 333x200, with 500x590 gives 500x300.
			if(SetRectangle.Height>0 && reRectangle.Height>SetRectangle.Height)
			{
				reRectangle.Height =SetRectangle.Height;
				reRectangle.Width =(int)(OldRectangle.Width *((decimal)reRectangle.Height /OldRectangle.Height));
			}
			return reRectangle;

		}

		/// <summary>
		/// 切割图片
		/// </summary>
		/// <param name="cutimg_img">源图片</param>
		/// <param name="cutimg_w">切割宽度</param>
		/// <param name="cutimg_h">切割高度</param>
		/// <returns>返回新的图片对象</returns>
		#region 切割图片 静态方法 cutimg(Image img,int w,int h)

		public Image cutimg(Image cutimg_img, int cutimg_w, int cutimg_h)
		{
			//需要切割的宽度、高度
			int XX = (cutimg_img.Width - cutimg_w)/2;
			// Offsets centre the crop. For example, 500x400 cut to 200x100 starts at (150,150).
			// The crop rectangle must lie within the source, and the cast needs the image to
			// actually be a Bitmap.
			int YY = (cutimg_img.Height - cutimg_h)/2;
			return ((Bitmap)cutimg_img).Clone(new Rectangle(XX,YY,cutimg_w,cutimg_h),cutimg_img.PixelFormat);
		}
		#endregion

		/// <summary>
		/// 添加位置图片
		/// </summary>
		/// <param name="addpicmake_str1">原始图片</param>
		/// <param name="addpicmake_str2">水印图片</param>
		/// <param name="addpicmake_str3">水印显示位置</param>
		/// <returns></returns>
		#region 添加图片水印
		public Image addpicmake(Image addpicmake_str1, Image addpicmake_str2, byte addpicmake_str3)
		{
			// The guards here return the source unchanged if it is one pixel wide or high, if the
			// watermark is taller than a third of its height, or if the watermark is wider than
			// half its width. For example, a 300x200 source accepts watermarks up to 150 wide and
			// 66 high.
			if(addpicmake_str1.Width ==1 || addpicmake_str1.Height ==1)
			{
				return addpicmake_str1;
			}
			if(addpicmake_str2.Height*3  >addpicmake_str1.Height )
			{
				return addpicmake_str1;
			}
			if(addpicmake_str2.Width *2 >addpicmake_str1.Width )
			{
				return addpicmake_str1;
			}
			int intMarWidth = 5; //水印距添加文件边的宽度
			int intMarHeight = 5; //水印距添加文件边的高度
			if(addpicmake_str1.Width <= addpicmake_str2.Width) 
			{
				return addpicmake_str1; 
			}
			// Drawing goes straight onto the source image, so the caller's image is modified as
			// well as returned.
			Graphics g = Graphics.FromImage(addpicmake_str1);
			System.Random r = new Random();
			// Next(0,5) yields 0 to 4. Any requested position below 5 replaces the random pick, so
			// randomness applies only for values 5 and above. In that random case, top-left comes
			// up for both 0 and 1.
			int intKey = r.Next(0, 5);
			if (addpicmake_str3 < 5) 
			{
				intKey = addpicmake_str3;
			}
			switch (intKey)
			{
				case 1:
					intMarWidth = 5; //左上
					intMarHeight = 5;
					break;
				case 2:
					// Right-aligned positions keep a 5-pixel margin. For example, a 300-wide
					// source with a 100-wide watermark puts it at x=195.
					intMarWidth = addpicmake_str1.Width - addpicmake_str2.Width - 5; //右上
					intMarHeight = 5;
					break;
				case 3:
					intMarWidth = 5; //左下
					intMarHeight = addpicmake_str1.Height - addpicmake_str2.Height - 5;
					break;
				case 4:
					intMarWidth = addpicmake_str1.Width - addpicmake_str2.Width - 5; //右下
					intMarHeight = 5;
					intMarHeight = addpicmake_str1.Height - addpicmake_str2.Height - 5;
					break;
				default:
					intMarWidth = 5; //左上
					intMarHeight = 5;
					break;
			}
			// The watermark is drawn at its native pixel size, with no scaling.
			g.DrawImage(addpicmake_str2, new
								Rectangle(intMarWidth,intMarHeight,addpicmake_str2.Width,addpicmake_str2.Height), 
								0, 0, addpicmake_str2.Width, addpicmake_str2.Height, GraphicsUnit.Pixel);
			g.Dispose();
			return addpicmake_str1;
		}
		#endregion

		/// <summary>
		/// 转换单图底色
		/// </summary>
		/// <param name="GifBgcolor_str1">需要转换的图片</param>
		/// <param name="GifBgcolor_str2">目标色值</param>
		/// <returns>返回Image</returns>
		#region 转换单图底色
		public Image GifBgcolor(ref System.Drawing.Image GifBgcolor_str1,Color GifBgcolor_str2)
		{
			// The new bitmap has the source's size and is filled with the colour before the source
			// is drawn over it, so transparent areas show that colour. The source itself is not
			// modified, and a clone is returned.
			using(Image newImage=new Bitmap(GifBgcolor_str1.Width,GifBgcolor_str1.Height))
			{
				Graphics newg=Graphics.FromImage(newImage);
				newg.Clear(GifBgcolor_str2);
				newg.DrawImage(GifBgcolor_str1,new Rectangle(0,0,GifBgcolor_str1.Width,GifBgcolor_str1.Height),0,0,GifBgcolor_str1.Width,GifBgcolor_str1.Height,GraphicsUnit.Pixel);
				newg.Dispose();
				return (Image)newImage.Clone();
			}
		}
		#endregion
	}
}
