/*
 * Sends HTTP requests with HttpWebRequest and returns the response body as a string, and also
 * downloads a URL into a file under the TMP folder. Each public string overload of Request,
 * RequestA, RequestB and RequestC encodes its text as UTF-8 and forwards it to the private byte[]
 * overload of the same name; those overloads differ only in the Content-Type header they set. No
 * state is kept between calls, since every call builds its own request. When no request stream or
 * no response is obtained, these methods return a fixed JSON text with code 2 rather than
 * throwing, so callers must inspect the returned text to tell a server reply from a local failure.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Net.Sockets;
using NetSocketLib;
using System.Management;

namespace ClinetEV
{
    class HttpAJAX
    {
        /// <summary>
        /// Returns the body of a GET response read with StreamReader's default encoding, or the
        /// code-2 JSON text if GetResponse threw.
        /// </summary>
        public static string RequestByGet(string url)
        {
            string responseData = string.Empty;
            HttpWebRequest req = WebRequest.Create(url) as HttpWebRequest;
            req.Method = "GET";
            HttpWebResponse rep = null;
            try
            {
               
                // A failed request is caught here, its message is passed to CommFun.consoleFile,
                // and rep stays null, which selects the error branch below.
                rep = req.GetResponse() as HttpWebResponse;
            }
            catch (System.Exception ex)
            {
                CommFun.consoleFile("GET出错：" + ex.Message);
            
            }
            if (rep != null)
            {
                using (StreamReader read = new StreamReader(rep.GetResponseStream()))
                {
                    responseData = read.ReadToEnd();
                }
                rep.Close();
            }
            else
            {
                // This text has the same JSON shape that callers parse from a real reply, with
                // code 2 marking that no response arrived.
                return "{\"code\":2,\"msg\":\"网络响应异常，请检查网址\"}";
            }
            return responseData;
        }
        /// <summary>
        /// The text is sent as UTF-8 bytes, so ContentLength counts bytes, not characters: for
        /// example "名=a" is 5 bytes, not 3.
        /// </summary>
        public static string Request(string data, string url,string meth)
        {
            return Request(System.Text.Encoding.GetEncoding("UTF-8").GetBytes(data), url,meth);
        }
        /// <summary>
        /// The second argument is passed to HttpWebSocket as null, and the type is passed as an
        /// empty string; the result is whatever GetHtmlUseSocket returns.
        /// </summary>
        public static string portWebSocketA(string url,int p)
        {
            HttpWebSocket socket = new HttpWebSocket(p, "");
            string x=socket.GetHtmlUseSocket(url, null);
            return x;
           
        }


        /// <summary>
        /// Same as the two-argument overload, but with caller-supplied prg and type passed on to
        /// HttpWebSocket.
        /// </summary>
        public static string portWebSocketA(string url,string prg,string type, int p)
        {
            HttpWebSocket socket = new HttpWebSocket(p,type);
            string x = socket.GetHtmlUseSocket(url, prg);
            return x;
           
        }
        /// <summary>
        /// Form-encoded variant: the data must already be URL-encoded by the caller, because it is
        /// written as-is.
        /// </summary>
        private static string Request(byte[] data, string url,string Meth)
        {
            string responseData = string.Empty;
            HttpWebRequest req = WebRequest.Create(url) as HttpWebRequest;
            req.ContentType = "application/x-www-form-urlencoded";
            req.Method = Meth;
            // ContentLength must equal the exact number of bytes written below.
            req.ContentLength =data.Length;
            Stream requestStream = null;
            try
            {
                // Any exception opening the request stream, such as a bad host, is swallowed and
                // leaves requestStream null, which the next check turns into the code-2 error
                // text.
                requestStream = req.GetRequestStream();
            }
            catch
            {
            
            }
            if (requestStream == null)
            {
                return "{\"code\":2,\"msg\":\"网络响应异常，请检查网址\"}";
            }
            requestStream.Write(data, 0, data.Length);
            // Closing the request stream finishes the body before GetResponse is called.
            requestStream.Close();
            HttpWebResponse rep = null;
            try
            {
                rep = req.GetResponse() as HttpWebResponse;
            }
            catch (System.Exception ex)
            {
                Console.WriteLine("POST出错：" + ex.Message);
                CommFun.consoleFile("POST出错：" + ex.Message);
            
            }
            // A caught exception from GetResponse, including an HTTP error status, leaves rep null
            // and returns the server-error variant of the code-2 text instead of the response
            // body.
            if (rep == null)
            {
                return "{\"code\":2,\"msg\":\"服务器响应异常，请检查网址\"}";
            }
            Stream stream = rep.GetResponseStream();
            // The body is always decoded as UTF-8, whatever charset the server declares.
            StreamReader read = new StreamReader(stream, System.Text.Encoding.GetEncoding("UTF-8"));
            try
            {
                responseData = read.ReadToEnd();
            }
            finally
            {
                // Disposing the reader also closes the response stream.
                if (read != null) read.Dispose();
            }
            
            return responseData;
        }




        /// <summary>
        /// Plain-text variant; the flow is identical to Request except for the Content-Type header.
        /// </summary>
        public static string RequestA(string data, string url, string meth)
        {

            return RequestA(System.Text.Encoding.GetEncoding("UTF-8").GetBytes(data), url, meth);
        }
        private static string RequestA(byte[] data, string url, string Meth)
        {
           
            string responseData = string.Empty;
            HttpWebRequest req = WebRequest.Create(url) as HttpWebRequest;
            // Only this header differs from Request; the body bytes and error handling are the
            // same.
            req.ContentType = "text/plain;charset=UTF-8";
            req.Method = Meth;
            req.ContentLength = data.Length;
            Stream requestStream = null;
            try
            {
                requestStream = req.GetRequestStream();
            }
            catch
            {

            }
            if (requestStream == null)
            {
                return "{\"code\":2,\"msg\":\"网络响应异常，请检查网址\"}";
            }
            requestStream.Write(data, 0, data.Length);
            requestStream.Close();
            HttpWebResponse rep = null;
            try
            {
                rep = req.GetResponse() as HttpWebResponse;
            }
            catch (System.Exception ex)
            {
                Console.WriteLine("POST出错：" + ex.Message);
                CommFun.consoleFile("POST出错：" + ex.Message);

            }
            if (rep == null)
            {
                return "{\"code\":2,\"msg\":\"服务器响应异常，请检查网址\"}";
            }
            Stream stream = rep.GetResponseStream();
            StreamReader read = new StreamReader(stream, System.Text.Encoding.GetEncoding("UTF-8"));
            try
            {
                responseData = read.ReadToEnd();
            }
            finally
            {
                if (read != null) read.Dispose();
            }

            return responseData;
        }


        /// <summary>
        /// JSON variant: the caller supplies already-serialized JSON text, which is sent unchanged
        /// as UTF-8.
        /// </summary>
        public static string RequestB(string data, string url, string meth)
        {

            return RequestB(System.Text.Encoding.GetEncoding("UTF-8").GetBytes(data), url, meth);
        }
        private static string RequestB(byte[] data, string url, string Meth)
        {

            string responseData = string.Empty;
            HttpWebRequest req = WebRequest.Create(url) as HttpWebRequest;
            // Only this header differs from Request and RequestA.
            req.ContentType = "application/json";
            req.Method = Meth;
            req.ContentLength = data.Length;
            Stream requestStream = null;
            try
            {
                requestStream = req.GetRequestStream();
            }
            catch
            {

            }
            if (requestStream == null)
            {
                return "{\"code\":2,\"msg\":\"网络响应异常，请检查网址\"}";
            }
            requestStream.Write(data, 0, data.Length);
            requestStream.Close();
            HttpWebResponse rep = null;
            try
            {
                rep = req.GetResponse() as HttpWebResponse;
            }
            catch (System.Exception ex)
            {
                Console.WriteLine("POST出错：" + ex.Message);
                CommFun.consoleFile("POST出错：" + ex.Message);

            }
            if (rep == null)
            {
                return "{\"code\":2,\"msg\":\"服务器响应异常，请检查网址\"}";
            }
            Stream stream = rep.GetResponseStream();
            StreamReader read = new StreamReader(stream, System.Text.Encoding.GetEncoding("UTF-8"));
            try
            {
                responseData = read.ReadToEnd();
            }
            finally
            {
                if (read != null) read.Dispose();
            }

            return responseData;
        }





        /// <summary>
        /// Same form-encoded Content-Type as Request, so both produce identical requests for the
        /// same arguments.
        /// </summary>
        public static string RequestC(string data, string url, string meth)
        {

            return RequestC(System.Text.Encoding.GetEncoding("UTF-8").GetBytes(data), url, meth);
        }
        private static string RequestC(byte[] data, string url, string Meth)
        {

            string responseData = string.Empty;
            HttpWebRequest req = WebRequest.Create(url) as HttpWebRequest;
            req.ContentType = "application/x-www-form-urlencoded";
            req.Method = Meth;
            req.ContentLength = data.Length;
            Stream requestStream = null;
            try
            {
                requestStream = req.GetRequestStream();
            }
            catch
            {

            }
            if (requestStream == null)
            {
                return "{\"code\":2,\"msg\":\"网络响应异常，请检查网址\"}";
            }
            requestStream.Write(data, 0, data.Length);
            requestStream.Close();
            HttpWebResponse rep = null;
            try
            {
                rep = req.GetResponse() as HttpWebResponse;
            }
            catch (System.Exception ex)
            {
                Console.WriteLine("POST出错：" + ex.Message);
                CommFun.consoleFile("POST出错：" + ex.Message);

            }
            if (rep == null)
            {
                return "{\"code\":2,\"msg\":\"服务器响应异常，请检查网址\"}";
            }
            Stream stream = rep.GetResponseStream();
            StreamReader read = new StreamReader(stream, System.Text.Encoding.GetEncoding("UTF-8"));
            try
            {
                responseData = read.ReadToEnd();
            }
            finally
            {
                if (read != null) read.Dispose();
            }

            return responseData;
        }
        /// <summary>
        /// Reads at most 1024 bytes from the socket in a single Receive call, decodes them as ASCII
        /// into clientmessage, and returns the byte count; ByteArray must be at least 1024 bytes
        /// long.
        /// </summary>
        private int ReadMessage(byte[] ByteArray, ref Socket s, ref string clientmessage)
        {
            int recv = s.Receive(ByteArray, 1024, SocketFlags.None);
            // Only the first recv bytes are decoded; a Receive result of 0 yields an empty string.
            string temp = Encoding.ASCII.GetString(ByteArray, 0, recv);
            clientmessage = temp;
            return recv;
        }

        /// <summary>
        /// Encodes the message as ASCII, one byte per character, and sends that many bytes on the
        /// socket.
        /// </summary>
        private void SendMessage(Socket s, string message)
        {
            // The buffer has one spare byte, but only BytesToSend bytes, equal to message.Length,
            // are sent.
            byte[] bytes = new byte[message.Length + 1];
            int BytesToSend = System.Text.Encoding.ASCII.GetBytes(message, 0, message.Length, bytes, 0);
            Console.WriteLine("传送字节数：" + BytesToSend);
            s.Send(bytes, BytesToSend, SocketFlags.None);
        }

        /// <summary>
        /// Saves the response body of url to the file name inside the folder in the TMP environment
        /// variable, and returns true on success, false on any exception.
        /// </summary>
        public static bool HttpDownload(string url,string name)
        {
            FileStream objFileStream = null;
            HttpWebResponse response = null;
            try
            {
                // 设置参数
         string acs=name;
                // The name is joined to the TMP path directly, so a name containing path
                // separators places the file in a subfolder.
                string path = System.Environment.GetEnvironmentVariable("TMP") + "\\" + acs;
               
                // The old file is deleted first, so the Append mode below always starts from an
                // empty file.
                if (System.IO.File.Exists(path))
                {
                    System.IO.File.Delete(path);
                }
                objFileStream = new FileStream(path, FileMode.Append,
                    FileAccess.Write, FileShare.ReadWrite);
                //发送请求并获取相应回应数据
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                response = request.GetResponse() as HttpWebResponse;
                Stream stream = response.GetResponseStream();
                // The body is copied in chunks of up to 102400 bytes until Read returns 0, the end
                // of the stream.
                byte[] buffer = new byte[102400];
                int size = 0;
                int temp_size = stream.Read(buffer, 0, buffer.Length);
                while (temp_size > 0)
                {
                    // size accumulates the total number of bytes written.
                    size += temp_size;
                    objFileStream.Write(buffer, 0, temp_size);

                    temp_size = stream.Read(buffer, 0, buffer.Length);
                }
                objFileStream.Close();
                stream.Close();
                response.Close();




                return true;
            }
            catch
            {

                // Any failure, whether file creation, the request, or the copy, is reported only
                // as false, after the file and the response are closed.
                if (objFileStream != null) objFileStream.Close();
                if (response != null) response.Close();
                return false;
            }
        }
    }
}
