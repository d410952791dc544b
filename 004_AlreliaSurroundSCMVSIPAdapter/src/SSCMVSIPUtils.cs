using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using EnvDTE;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace Alrelia.SurroundSCM.VSIPAdapter
{
	public class SSCMVSIPUtils
	{
        /// <summary>
		/// Converts the string date/time from the API to a date time.
		/// </summary>
		/// <param name="dateTimeValue">The string date/time value to convert to a DateTime</param>
		/// <returns>A DateTime value converted from a string</returns>
		static public DateTime ConvertToDateTime( string dateTimeValue )
		{
            // A string that fails to parse yields DateTime.MinValue instead of throwing; callers
            // must treat MinValue as "no date".
            DateTime convertedDateTime =  DateTime.MinValue;
			try
			{
                // Convert.ToDateTime returns MinValue for a null string and throws FormatException
                // for bad text.
                convertedDateTime = Convert.ToDateTime(dateTimeValue);
			}
			catch (FormatException ex)
			{
				Trace.WriteLine( ex.ToString() );
			}
			return convertedDateTime;
		}

    
        static public void GetImageListFromHandle(object imageListHandle, ImageList imageList)
        {
            try
            {
                //It is important for this ImageList to be classified as
                //a WindowsFormsImageList, since it implicitly preserves the 
                //background color from the SysTreeView32 control.
                //Also, it will be automatically disposed since it is not an
                //exclusive ImageList.
                ImageList tmpImageList = PackageUtilities.GetImageList(imageListHandle);
                // Images are appended, so calling this twice on the same list duplicates them.
                foreach(Image image in tmpImageList.Images)
                    imageList.Images.Add(image);
            }
            catch (System.Exception ex)
            {
                // Any failure is only traced; the target list keeps whatever images were added
                // before the error.
                Trace.WriteLine(ex.ToString());
            }
        }
	}
}
