// Stand-in for the management server, which can't be had here: serves the display strings of a
// file that it is given, as lines of "id=text", at http://127.0.0.1:PORT/ until it is stopped.
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace HPSMServer
{
    public static class Program
    {
        /// <summary>
        /// Usage: HPSMServer.exe FILE PORT
        /// </summary>
        public static void Main(string[] args)
        {
            Start(args[0], int.Parse(args[1]));
            Console.WriteLine("Serving {0} at http://127.0.0.1:{1}/", args[0], args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts serving the file on a port of 127.0.0.1; it is read anew for each request.
        /// </summary>
        public static HttpListener Start(string file, int port)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    byte[] body = File.ReadAllBytes(file);
                    context.Response.ContentType = "text/plain; charset=utf-8";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return listener;
        }
    }
}
