using ClosedXML.Excel.Drawings;
using System;
using System.IO;
using System.Windows;

namespace Evvanor.Common.Utility
{
    public class ExcelHelpers
    {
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

        public static XLPicture ConvertImageToXLPicture(string imagePath, int row, int column)
        {
            byte[] image = File.ReadAllBytes(imagePath);
            XLPicture xlPicture = new XLPicture
            {
                NoChangeAspect = false,
                NoMove = false,
                NoResize = false,
                ImageStream = new MemoryStream(image),
                Name = String.Empty
            };

            var xlMarker = new XLMarker { ColumnId = column, RowId = row };
            xlPicture.AddMarker(xlMarker);

            return xlPicture;
        }

        public static XLPicture ConvertImageToXLPicture(byte[] image, int row, int column)
        {
            XLPicture xlPicture = new XLPicture
            {
                NoChangeAspect = false,
                NoMove = false,
                NoResize = false,
                ImageStream = new MemoryStream(image),
                Name = String.Empty
            };

            // Choose an initial place to put the picture (row + column)
            var xlMarker = new XLMarker { ColumnId = column, RowId = row };
            xlPicture.AddMarker(xlMarker);

            return xlPicture;
        }

    }
}
