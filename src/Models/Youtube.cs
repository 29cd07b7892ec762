/*
 * Turns a YouTube link into an embed URL or a watch URL by finding the video id. The first query
 * item that starts with "v=" supplies the id; if there is none, the last path segment is used. Any
 * exception, such as from a null or relative URL, returns an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace RalviNix.Models
{
    public class Youtube
    {
        public static string GetYoutubeEmbed(string url)
        {
            try
            {
                Uri uri = new Uri(url);
                // Removing "?" and splitting on "&" gives the query items, so "?v=abc&t=5" becomes
                // "v=abc" and "t=5".
                string[] array = uri.Query.Replace("?", "").Split("&".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                foreach (string item in array)
                {
                    if (item.StartsWith("v="))
                    {
                        // Remove(0, 2) strips the "v=" prefix, so "v=abc" gives the id "abc".
                        return "https://www.youtube.com/embed/" + item.Remove(0, 2);
                    }
                }
                return "https://www.youtube.com/embed/" + uri.Segments.Last();
            }
            catch (Exception)
            {
                return "";
            }
        }

        public static string GetYoutubePlayUrl(string url)
        {
            try
            {
                Uri uri = new Uri(url);
                string[] array = uri.Query.Replace("?", "").Split("&".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                foreach (string item in array)
                {
                    if (item.StartsWith("v="))
                    {
                        return "https://www.youtube.com/watch?v=" + item.Remove(0, 2);
                    }
                }
                // This is the same fallback as in GetYoutubeEmbed, using the last path segment as
                // the id.
                return "https://www.youtube.com/watch?v=" + uri.Segments.Last();
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
