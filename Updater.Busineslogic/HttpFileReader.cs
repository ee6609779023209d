/*
 * Fetches a text file over HTTP and returns its whole body decoded as UTF-8; the request is sent
 * synchronously and only the body read is awaited.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Updater.Busineslogic
{
    public class HttpFileReader
    {
        #region Properties
        public String HttpPath { get; set; }
        #endregion

        #region Constructor
        public HttpFileReader(string httpPath)
        {
            HttpPath = httpPath;
        }
        #endregion

        public async Task<String> ReadFileContent()
        {
            string content = "";
            Random random = new Random(DateTime.Now.Second);
            // A "?param=" query with a number from 0 to 999 makes the URL vary between calls. The
            // seed is the current second, so readers created within the same second send the same
            // number. HttpPath must carry no query string of its own.
            HttpWebRequest myRequest = (HttpWebRequest)HttpWebRequest.Create(HttpPath + "?param=" + random.Next(1000));
            using (HttpWebResponse response = (HttpWebResponse)myRequest.GetResponse())
            {
                using (System.IO.Stream receiveStream = response.GetResponseStream())
                {
                    using (StreamReader readStream = new StreamReader(receiveStream, Encoding.UTF8))
                    {
                        content = await readStream.ReadToEndAsync();
                    }
                }
            }


            return content;
        }
    }
}
