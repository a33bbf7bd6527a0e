/*
 * Static helpers shared by the arcade games: a device identifier read from phone properties, an
 * HMAC-SHA256 hex digest of a string under a key, and the body of an asynchronous HTTP response
 * read as UTF-8 text. GetWebReturnString expects the IAsyncResult of a BeginGetResponse call whose
 * AsyncState is the HttpWebRequest itself, and returns WebNetworkError whenever the body cannot be
 * read.
 */
namespace Tellenex.ArcadeCollection
{
	using System;
	using System.IO;
	using System.Net;
	using System.Security.Cryptography;
	using System.Text;

	using Microsoft.Phone.Info;

	/// <summary>
	/// Shared helper methods for Arcade games
	/// </summary>
	public static class Helpers
	{
		/// <summary>
		/// The getwebreturnstring failure constant
		/// </summary>
		public const string WebNetworkError = "ERROR: Network fail";

		/// <summary>
		/// Generates an device identifier.
		/// </summary>
		/// <returns>a string value that should uniquely identify the particular device.</returns>
		public static string GetDeviceID()
		{
			// The ANID user property is tried first; only when it is null or empty is the device
			// name used instead.
			string result = (string)UserExtendedProperties.GetValue("ANID");

			if (string.IsNullOrEmpty(result))
			{
				result = (string)DeviceExtendedProperties.GetValue("DeviceName");
			}

			return result;
		}

		public static string GenerateHashCode(string SourceString, string Key)
		{
			// The source and the key are both UTF-8 encoded. BitConverter renders the 32-byte
			// digest as hyphenated hex pairs, so removing the hyphens leaves a 64-character
			// uppercase string.
			byte[] encodedString = new UTF8Encoding().GetBytes(SourceString);

			var hmac = new HMACSHA256(new UTF8Encoding().GetBytes(Key));
			byte[] hashValue = hmac.ComputeHash(encodedString);

			return BitConverter.ToString(hashValue, 0).Replace("-", "");
		}

		public static string GetWebReturnString(IAsyncResult Result)
		{
	    	// Starts as the error constant, so a non-OK status, or any exception swallowed by the
	    	// empty catch, returns it unchanged.
	    	string returnString = WebNetworkError;
            HttpWebResponse response = null;
            try
            {
                HttpWebRequest request = (HttpWebRequest)Result.AsyncState;
                response = (HttpWebResponse)request.EndGetResponse(Result);
				
                if (response.StatusCode == HttpStatusCode.OK || (response.StatusDescription == "OK"))
                {
                    using (Stream postData = response.GetResponseStream())
                    {
                        // A reply of unknown length (-1), such as a chunked one, is read to its end.
                        if (response.ContentLength < 0)
                            returnString = new StreamReader(postData, new UTF8Encoding()).ReadToEnd();
                        else
                        {
                            // Read may return fewer bytes than asked, so the loop keeps reading
                            // until the buffer is full or the stream ends. Decoding only up to
                            // offset means a body shorter than its Content-Length is not padded
                            // with zero bytes.
                            byte[] readBytes = new byte[response.ContentLength];
                            int offset = 0;
                            int read;
                            while (offset < readBytes.Length && (read = postData.Read(readBytes, offset, readBytes.Length - offset)) > 0)
                            {
                                offset += read;
                            }

                            returnString = new UTF8Encoding().GetString(readBytes, 0, offset);
                        }

                        postData.Close();
                        response.Close();
                    }
                }
            }
            catch
            {
            }
            finally
            {
                // Closing here also covers responses with a non-OK status and reads that threw.
                if (response != null)
                    response.Close();
            }

			return returnString;
		}
	}
}
