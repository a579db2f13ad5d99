// Stand-in for the upload server that uploader posts to, which can't be had here.
// Started as UploadServer.exe <prefix> <storeFolder>, it stores each file POSTed as multipart/form-data
// under the store folder at the request path after the prefix, and answers uploadStatus=true once it is written.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace UploadServer
{
    internal class Program
    {
        private static string prefixPath;
        private static string storeFolder;

        private static void Main(string[] args)
        {
            prefixPath = new Uri(args[0]).AbsolutePath;
            storeFolder = args[1];
            var listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    string status = "uploadStatus=false";
                    try
                    {
                        if (context.Request.HttpMethod == "POST")
                        {
                            Store(context.Request);
                            status = "uploadStatus=true";
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }

                    byte[] answer = Encoding.UTF8.GetBytes(status);
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            Console.ReadLine();
        }

        private static void Store(HttpListenerRequest request)
        {
            byte[] body;
            using (var memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                body = memory.ToArray();
            }

            string boundary = Parameter(request.ContentType, "boundary");
            int headerStart = IndexOf(body, Encoding.ASCII.GetBytes("--" + boundary + "\r\n"), 0) + boundary.Length + 4;
            int dataStart = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), headerStart) + 4;
            int dataEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n--" + boundary), dataStart);
            string header = Encoding.UTF8.GetString(body, headerStart, dataStart - headerStart);
            string fileName = Parameter(header, "filename");

            string relative = Uri.UnescapeDataString(request.Url.AbsolutePath.Substring(prefixPath.Length)).TrimStart('/');
            string folder = Path.Combine(storeFolder, relative);
            Directory.CreateDirectory(folder);
            using (var file = File.Create(Path.Combine(folder, Path.GetFileName(fileName))))
            {
                file.Write(body, dataStart, dataEnd - dataStart);
            }
        }

        private static string Parameter(string header, string name)
        {
            return header.Split(';').Select(p => p.Trim()).First(p => p.StartsWith(name + "=")).Substring(name.Length + 1).Split('\r')[0].Trim('"');
        }

        private static int IndexOf(byte[] data, byte[] pattern, int start)
        {
            for (int i = start; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }

                if (j == pattern.Length)
                {
                    return i;
                }
            }

            throw new InvalidDataException("Malformed multipart body.");
        }
    }
}
