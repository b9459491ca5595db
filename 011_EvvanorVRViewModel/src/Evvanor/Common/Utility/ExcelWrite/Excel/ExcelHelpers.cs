/*
 * Static helpers for cell values that should become pictures: one tests whether a string names an
 * existing image file, and the others wrap image bytes in a MemoryStream for ClosedXML.
 */
using ClosedXML.Excel.Drawings;
using System;
using System.IO;
using System.Windows;

namespace Evvanor.Common.Utility
{
    public class ExcelHelpers
    {
        /// <summary>
        /// Only all-lowercase or all-uppercase extensions match, so "photo.Jpg" returns false. The
        /// file must also exist, and a relative path is resolved against the current directory.
        /// </summary>
        public static bool CheckIfValueIsImage(string value)
        {
            if ((value.EndsWith(".png") ||
                value.EndsWith(".jpg") ||
                value.EndsWith(".jpeg") ||
                value.EndsWith(".bmp") ||
                value.EndsWith(".gif") ||
                value.EndsWith(".tiff") ||
                value.EndsWith(".PNG") ||
                value.EndsWith(".JPG") ||
                value.EndsWith(".JPEG") ||
                value.EndsWith(".BMP") ||
                value.EndsWith(".GIF") ||
                value.EndsWith(".TIFF")) &&
                File.Exists(value))
            {
                return true;
            }
            return false;
        }

        public static Stream ConvertImageToXLPicture(string imagePath, int row, int column)
        {
            byte[] image = File.ReadAllBytes(imagePath);
            // ClosedXML places the picture itself: ws.AddPicture(stream).MoveTo(ws.Cell(row, column))
            return new MemoryStream(image);
        }

        /// <summary>
        /// The stream wraps the given array directly; neither overload uses row or column.
        /// </summary>
        public static Stream ConvertImageToXLPicture(byte[] image, int row, int column)
        {
            return new MemoryStream(image);
        }

    }
}
