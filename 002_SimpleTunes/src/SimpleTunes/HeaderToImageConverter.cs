/*
 * Picks an icon image for a tree header from its text. Any header containing a backslash gets the
 * drive icon. Otherwise the first of "My Music", "My Documents" or "Device: " found in the text
 * chooses the music, briefcase or portable-device icon, and anything else gets the folder icon.
 * Conversion runs one way only.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Media.Imaging;

namespace SimpleTunes
{
    [ValueConversion(typeof(string), typeof(bool))]
    public class HeaderToImageConverter : IValueConverter
    {
        /// <summary>
        /// One shared converter object, so callers can reuse it instead of constructing their own.
        /// </summary>
        public static HeaderToImageConverter Instance = new HeaderToImageConverter();

        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // The backslash test comes first, so "C:\" gets the drive icon even if the text also
            // contains "My Music".
            if ((value as string).Contains(@"\"))
            {
                //THIS IS A DRIVE
                Uri uri = new System.Uri("pack://application:,,,/Images/diskdrive.png");
                var result = new BitmapImage(uri);
                return result;
            }
            else 
            {
                Uri uri ;
                // Order decides ties: a header containing both "My Music" and "My Documents" gets
                // the music icon.
                if ((value as string).Contains("My Music"))
                {
                    uri = new System.Uri("pack://application:,,,/Images/music.png");
                }
                else if ((value as string).Contains("My Documents"))
                {
                    uri = new System.Uri("pack://application:,,,/Images/briefcase.png");
                }
                else if ((value as string).Contains("Device: "))
                {
                    uri = new System.Uri("pack://application:,,,/Images/portable_device.png");
                }
                else
                {
                    uri = new System.Uri("pack://application:,,,/Images/folder.png");
                }                
                var result = new BitmapImage(uri);
                return result;
            }
           
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Only header-to-image conversion is supported.
            throw new NotSupportedException("Cannot convert back");
        }
    }
}
