/*
 * Turns button pictures, DLL bitmap resources, embedded images and image files into OLE
 * IPictureDisp objects of the kind command bar buttons use. The main route starts from a picture
 * and converts it to a .NET Image through the AxHost helper class. It then redraws it into a
 * 24-bit bitmap in which every pixel matching the color at a given sample point becomes one fixed
 * opaque color. That bitmap is written to a temporary BMP file and loaded back through OLE. Bitmap
 * handles are wrapped directly by OleCreatePictureIndirect, and every entry point is static and
 * keeps no state between calls.
 */
using System;
using System.Reflection;           // for Assembly
using System.Drawing;              // for Image, Bitmap, Graphics, Color, Rectangle, GraphicUnit, SizeMode
using System.Windows.Forms;        // for MessageBox
using System.Drawing.Imaging;      // for ColorMap, ColorAdjustType, PixelFormat, ImageAttributes, ImageFormat
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.CommandBars;

namespace TransparentPictureLib
{
    public class TransparentPicture
    {
		/// <summary>
		/// Loads a bitmap resource by index from the module handle and returns 0 when it fails,
		/// which the caller checks before wrapping the result.
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "LoadBitmapA")]
		private static extern int LoadBitmap(int hInstance, int iBitmapIndex);

		/// <summary>
		/// Fills the ref argument with an IDispatch picture object built from the named file;
		/// GetTransparentIPictureDispFromImage relies on it to read back the BMP it has just
		/// written.
		/// </summary>
		[DllImport("oleaut32.dll", CharSet = CharSet.Unicode)]
		private static extern void OleLoadPictureFile(
				object varFileName,
				[MarshalAs(UnmanagedType.IDispatch)]ref object lpIPictureDisp);


		/// <summary>
		/// With fOwn nonzero the new picture object takes ownership of the bitmap in the
		/// description and frees it when the picture is released.
		/// </summary>
		[DllImport("olepro32.dll")]
		private static extern int OleCreatePictureIndirect(
				ref PICTDESC pPictDesc,
				ref Guid riid, 
				int fOwn, 
				[MarshalAs(UnmanagedType.IDispatch)]ref object ppvObj);


		/// <summary>
		/// Describes a bitmap handle to OleCreatePictureIndirect; the marshalled field order and
		/// sizes must match what the OLE call reads, so fields must not be reordered or retyped.
		/// </summary>
		private struct PICTDESC
		{
			internal int SizeOfStruct;

			internal int PicType;

			internal IntPtr Hbitmap;

			internal IntPtr Hpal;

			internal int Padding;   // Structs passed to COM must be QWORD aligned on IA64

			internal PICTDESC(IntPtr hBmp)
			{
				// OLE reads the size from the first field, so it is taken from the marshalled
				// layout with the padding included.
				SizeOfStruct = Marshal.SizeOf(typeof(PICTDESC));
				PicType = 1; // for bitmaps
				Hbitmap = hBmp;
				Hpal = IntPtr.Zero;
				Padding = 0;
			}
		}


		// Wrapper that allows the temp Image to be converted to a COM IPictureDisp
		private class ImageToPictureDispConverter : System.Windows.Forms.AxHost

		{
            /// <summary>
            /// The base AxHost constructor needs a class id string; an instance exists only to
            /// reach AxHost's protected static conversion helpers, which is why the class derives
            /// from it.
            /// </summary>
            internal ImageToPictureDispConverter()
				: base("{63109182-966B-4e3c-A8B2-8BC4A88D221C}")
			{
			}


			internal stdole.IPictureDisp GetIPictureDispFromImage(System.Drawing.Image objImage)
			{
				stdole.IPictureDisp objIPictureDisp = null;

	            // Convert image to IPictureDisp
				try
				{
					objIPictureDisp = (stdole.IPictureDisp)System.Windows.Forms.AxHost.GetIPictureDispFromPicture(objImage);
				}
				catch
				{
					// do nothing for now
				}

				return objIPictureDisp;
			}


			/// <summary>
			/// Any conversion error is swallowed and null is returned; the remap step then throws
			/// when it builds a Bitmap from null, and GetTransparentIPictureDispFromIPictureDisp
			/// shows that exception in a message box.
			/// </summary>
			internal Image GetImageFromIPictureDisp(stdole.IPictureDisp objIPictureDisp)
			{
				System.Drawing.Image objImage = null;

				// Convert IPictureDisp to image
				try
				{
					objImage = System.Windows.Forms.AxHost.GetPictureFromIPicture(objIPictureDisp);
				}
				catch
				{
					// do nothing for now
				}

				return objImage;
			}
		}


		/// <summary>
		/// Returns null for a null control, for any control that is not a button, and when reading
		/// the button's Picture throws or yields null; otherwise the pixel at the given coordinates
		/// supplies the color to replace.
		/// </summary>
		public static stdole.IPictureDisp GetTransparentIPictureDispFromCommandBarControl(Microsoft.VisualStudio.CommandBars.CommandBarControl objCommandBarControl, int iTransparentPixelXCoord, int iTransparentPixelYCoord)
		{
			if (null == objCommandBarControl ||
				false == (objCommandBarControl is Microsoft.VisualStudio.CommandBars.CommandBarButton))
			{
				return null;
			}

			//////////////////////////////////////////////////

			Microsoft.VisualStudio.CommandBars.CommandBarButton objCommandBarButton = null;
			stdole.IPictureDisp objIPictureDisp = null;
			stdole.IPictureDisp objTransparentIPictureDisp = null;

			// Get picture from button from command bar
			objCommandBarButton = (Microsoft.VisualStudio.CommandBars.CommandBarButton)objCommandBarControl;

			try
			{
				// Picture is read through the _CommandBarButton interface, and any exception here
				// is treated like having no picture.
				objIPictureDisp = (stdole.IPictureDisp)((Microsoft.VisualStudio.CommandBars._CommandBarButton)objCommandBarButton).Picture;
			}
			catch
			{
				// do nothing (for now)
			}

			if (null != objIPictureDisp)
				objTransparentIPictureDisp = GetTransparentIPictureDispFromIPictureDisp(objIPictureDisp, iTransparentPixelXCoord, iTransparentPixelYCoord);

			return objTransparentIPictureDisp;
		}

		/// <summary>
		/// Returns null when the module handle is 0 or no bitmap is found at the index; no color is
		/// remapped, and the loaded bitmap handle is handed over to the picture object.
		/// </summary>
		public static stdole.IPictureDisp GetTransparentIPictureDispFromDLLResource(int iDLLHandle, int iResourceIndex)
		{
			int hBitmap = 0;
			stdole.IPictureDisp objTransparentIPictureDisp = null;

			if (iDLLHandle != 0)
			{
				hBitmap = LoadBitmap(iDLLHandle, iResourceIndex);

				if (hBitmap != 0)
					objTransparentIPictureDisp =
						GetTransparentIPictureDispFromBitmapHandle(new IntPtr(hBitmap));
			}

			return objTransparentIPictureDisp;
		}

		// sResourceFullName example:
		// if the TransparentPicture bitmap was placed in the project folder called "Embeds"
		// then sResourceFullName would be "TheNamespace.Embeds.TransparentPicture.bmp"
		// where TheNamespace is typically the project defined "root namespace" in its properties
		// often the same name as the project, but not always.

        public static stdole.IPictureDisp GetTransparentIPictureDispFromEmbeddedResource(string sResourceFullName)
        {
            // Throws ApplicationException when the name matches no resource, since
            // GetManifestResourceStream returns null for unknown names; the stream stays open
            // while the Image made from it is in use, as Image.FromStream requires.
            stdole.IPictureDisp objTransparentIPictureDisp = null;
            Assembly objAssembly = null;
            Stream objStream = null;
            System.Drawing.Image objImage = null;

            // Load the assembly and stream from that assembly
            objAssembly = Assembly.GetExecutingAssembly();

			/// Exceptions are thrown occasionally because the resource was not found.
            try
            {
                // Any exception here leaves the stream null, so it ends in the same
                // ApplicationException as a missing resource.
                objStream = objAssembly.GetManifestResourceStream(sResourceFullName);
            }
            catch {
			}

			// Make sure the resource loaded properly, otherwise throw
            if (null != objStream)
            {
                objImage = System.Drawing.Image.FromStream(objStream);
            }
            else
            {

                throw new ApplicationException("Failed to load embedded resource " + sResourceFullName + ". " +
                    "Ensure you have changed in the Properties window the Build Action for the bitmap file from " +
                    "Content to Embedded Resource.");
            }

            // This path saves and reloads the image as it is; no color is remapped.
            objTransparentIPictureDisp = GetTransparentIPictureDispFromImage(objImage);
            objImage.Dispose();
            objStream.Close();

			return objTransparentIPictureDisp;
		}


		/// <summary>
		/// Loads the file as it stands through OLE; no color is changed here.
		/// </summary>
		public static stdole.IPictureDisp GetTransparentIPictureDispFromFile(string sFileName)
		{
			object objIPictureDisp = null;
			stdole.IPictureDisp objTransparentIPictureDisp= null;
		  
			OleLoadPictureFile(sFileName, ref objIPictureDisp);
			objTransparentIPictureDisp = (stdole.IPictureDisp) objIPictureDisp;

			return objTransparentIPictureDisp;
		}


		/// <summary>
		/// Returns null for a null image. Otherwise the image is saved as BMP over the empty temp
		/// file that GetTempFileName creates, read back as an OLE picture, and the file is deleted
		/// after the picture has been created.
		/// </summary>
		public static stdole.IPictureDisp GetTransparentIPictureDispFromImage(System.Drawing.Image objImage)
		{
			string sTempBitmapFile = string.Empty;
			stdole.IPictureDisp objTransparentIPictureDisp = null;

			if (null != objImage)
			{
				// Create transparent image as picture in temp folder
				sTempBitmapFile = System.IO.Path.GetTempFileName();
				objImage.Save(sTempBitmapFile, (System.Drawing.Imaging.ImageFormat.Bmp));

				objTransparentIPictureDisp = GetTransparentIPictureDispFromFile(sTempBitmapFile);

				File.Delete(sTempBitmapFile);
			}

			return objTransparentIPictureDisp;
		}


        /// <summary>
        /// Passing 1 as fOwn makes the returned picture own the handle, so the caller must not
        /// delete it afterwards; requesting IID_IDispatch gives an object that can be cast to
        /// IPictureDisp.
        /// </summary>
        public static stdole.IPictureDisp GetTransparentIPictureDispFromBitmapHandle(System.IntPtr hIntPtr)
        {
            object objIPictureDisp = null;

            Guid IID_IDispatch = new Guid("{00020400-0000-0000-C000-000000000046}");
            int iResult = 0;
            PICTDESC pictdesc = new PICTDESC(hIntPtr);



            iResult = OleCreatePictureIndirect(ref pictdesc, ref IID_IDispatch, 1, ref objIPictureDisp);

            return (stdole.IPictureDisp)objIPictureDisp;
        }

        /// <summary>
        /// Converts the picture to a .NET Image, remaps the color sampled at the coordinates, then
        /// saves and reloads the result as an OLE picture. Any exception, including coordinates
        /// outside the image, is shown in a message box and null is returned. Both intermediate
        /// images are disposed in finally, and the result does not depend on them because it was
        /// reloaded from a file.
        /// </summary>
        public static stdole.IPictureDisp GetTransparentIPictureDispFromIPictureDisp(stdole.IPictureDisp objIPictureDisp, int iTransparentPixelXCoord, int iTransparentPixelYCoord)
        {
            ImageToPictureDispConverter objImageToPictureConverter = null;
			stdole.IPictureDisp objTransparentIPictureDisp = null;
			System.Drawing.Image objInputImage = null;
			System.Drawing.Image objMappedImage = null;

			try
			{
				// Instantiate converter
				objImageToPictureConverter = new ImageToPictureDispConverter();

				// Convert IPictureDisp to image
				objInputImage = objImageToPictureConverter.GetImageFromIPictureDisp(objIPictureDisp);

				// Change pixel color in the Image that is transparent to a solid color, so it can be replaced with transparent
				objMappedImage = RemapImageTransparentColorToGreenColor(objInputImage, iTransparentPixelXCoord, iTransparentPixelYCoord);

				// Convert Image to IPictureDisp
				objTransparentIPictureDisp = GetTransparentIPictureDispFromImage(objMappedImage);
			}
			catch (Exception e)
			{
				MessageBox.Show(e.ToString());
			}
			finally
			{
                objInputImage?.Dispose();
                objMappedImage?.Dispose();
            }

            return objTransparentIPictureDisp;
        }

		/// <summary>
		/// Returns a new 24-bit bitmap the same size as the input, owned by the caller, in which
		/// every pixel equal to the sampled color is drawn in the replacement color. Example: if
		/// pixel (0,0) of a 16x16 icon is magenta, all magenta pixels get the new color and the
		/// others are drawn as they are, losing any alpha because the target has no alpha channel.
		/// </summary>
		private static System.Drawing.Image RemapImageTransparentColorToGreenColor(
				System.Drawing.Image objInputImage,
				int iTransparentPixelXCoord,
				int iTransparentPixelYCoord)
		{
			Graphics g = null;
			ColorMap myColor = null;
			ColorMap[] myColors = new ColorMap[1];
			ImageAttributes myImageAttrs = null;

			Rectangle destRect;
			System.Drawing.Bitmap objTransparencyReceptiveImage = null;
			int iRectWidthOrImageWidth;
			int iRectHeightOrImageHeight;
			System.Drawing.Bitmap objInputBitmap = null; 

			// convert to bitmap so we can access pixel color
			objInputBitmap = new Bitmap(objInputImage);
			System.Drawing.Color oldColor;
            System.Drawing.Color newColor;

            // get the color of the pixel that is to be made transparent
            oldColor = objInputBitmap.GetPixel(iTransparentPixelXCoord, iTransparentPixelYCoord);

            // Arguments are alpha, red, green and blue: an opaque color with only the green
            // channel set, to 254.
            newColor = Color.FromArgb(
                (255),
                (0),
                (254),
                (0));

			iRectWidthOrImageWidth = objInputImage.Width;
			iRectHeightOrImageHeight = objInputImage.Height;

			// Create a transparency-receptive image equal in size to the incoming Image
			objTransparencyReceptiveImage = new System.Drawing.Bitmap(
				iRectWidthOrImageWidth,
				iRectHeightOrImageHeight,
				System.Drawing.Imaging.PixelFormat.Format24bppRgb);

			// Drawing through Graphics rather than cloning converts the pixels into the 24-bit
			// format of the target.
			g = Graphics.FromImage(objTransparencyReceptiveImage);

			// Construct a color map to replace existing transparent color with new one we can make transparent
			myColor = new ColorMap();
			myColor.OldColor = oldColor;
			myColor.NewColor = newColor;
			myColors[0] = myColor;

			// Replace transparent color with non-transparent color and put it in the new Image
			myImageAttrs = new ImageAttributes();
			// ColorAdjustType.Bitmap applies the table when bitmaps are drawn, as DrawImage does
			// below; only pixels equal to OldColor are replaced.
			myImageAttrs.SetRemapTable(myColors, ColorAdjustType.Bitmap); //remaps oldColor to newColor

			// define the area to be from the source image
			// and the area to apply the modified color to
			destRect = new Rectangle(
					0,
					0,
					iRectWidthOrImageWidth,
					iRectHeightOrImageHeight);


			// Draw the image onto destination image while using the color modifying object
			g.DrawImage(
				objInputImage,
				destRect, // destination, the rectangle to be drawn into.
				0,	// source x, x-coordinate of upper left corner
				0,  // source y, y-coordinate of upper left corner
				iRectWidthOrImageWidth,  // source width
				iRectHeightOrImageHeight,	// source height
				GraphicsUnit.Pixel,
				myImageAttrs); // attributes, the recolor settings

			// Clean up resoures
			g.Dispose();
			myImageAttrs.Dispose();
			// Only the temporary Bitmap copy is released; the returned image belongs to the
			// caller, which disposes it after reloading it as a picture.
			objInputBitmap.Dispose();

			return objTransparencyReceptiveImage;
		}
	}
}
