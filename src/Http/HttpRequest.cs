/*
 * Posts an object as a UTF-8 JSON body to a URL and parses the UTF-8 reply as JSON. Post returns a
 * WebResponse and turns failures inside the request into an error response. Post<T> deserializes
 * into any type, applies a 5 second timeout, and rethrows failures as a new exception.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace Socket测试工具.Http
{
    public class HttpRequest
    {
        
        public static WebResponse Post(string url, object parm)
        {
            // On success this object is replaced by the deserialized reply. On failure the default
            // object carries the error.
            WebResponse webResponse = new WebResponse();
            HttpWebResponse response = null;
            StreamReader reader = null;
            try
            {

                // No Timeout is set here, so HttpWebRequest's default applies.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

                request.Method = "POST";

                request.ContentType = "application/json; charset=UTF-8";

                byte[] data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(parm));

                // ContentLength is the UTF-8 byte count, not the character count, so multi-byte
                // text is sized correctly.
                request.ContentLength = data.Length;

                using (System.IO.Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
                // GetResponse throws WebException for error status codes, so the check below sees
                // only replies that did not throw. For example, 201 Created is rejected with code
                // 201.
                response = (HttpWebResponse)request.GetResponse();
                var responseStream = response.GetResponseStream();
                if (responseStream == null)
                {
                    throw new Exception("Network error");
                }
                int code = (int)(response.StatusCode);
                reader = new StreamReader(responseStream, Encoding.UTF8);

                string result = reader.ReadToEnd();
                if (code != 200)
                    throw new Exception("异常，响应码："+code);
                webResponse = JsonConvert.DeserializeObject<WebResponse>(result);
            }
            catch (Exception ex)
            {
                webResponse.Error(ex.Message);
                
            }
            finally
            {
                // Both objects are closed even when the request failed part way. Either may still
                // be null if the failure came earlier.
                if (response != null)
                    response.Close();
                if (reader != null)
                    reader.Close();
            }
            return webResponse;
        }

        public static T Post<T>(string url, object parm)
        {
            T model;
            HttpWebResponse response = null;
            StreamReader reader = null;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                // The 5000 ms limit covers GetRequestStream and GetResponse. Reading the body
                // falls under ReadWriteTimeout instead.
                request.Timeout = 5000;
                request.ContentType = "application/json; charset=UTF-8";

                byte[] data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(parm));

                request.ContentLength = data.Length;

                using (System.IO.Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
                response = (HttpWebResponse)request.GetResponse();
                var responseStream = response.GetResponseStream();
                if (responseStream == null)
                {
                    throw new Exception("Network error");
                }

                int code = (int)(response.StatusCode);
                reader = new StreamReader(responseStream, Encoding.UTF8);
                string result = reader.ReadToEnd();
                if (code != 200)
                    throw new Exception("异常，响应码：" + code);
                model = JsonConvert.DeserializeObject<T>(result);
            }
            catch (Exception ex)
            {
                // Only the message is kept; the original exception is not passed on as
                // InnerException.
                throw new Exception("请求异常：" + ex.Message);
            }
            finally
            {
                if (response != null)
                    response.Close();
                if (reader != null)
                    reader.Close();
            }
            return model;
        }
    }
}
