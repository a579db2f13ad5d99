using System;
using System.Diagnostics;
using System.IO;

namespace uploader
{
    internal static class ErrorLogging
    {
        internal static void WriteErrorLog(Exception Ex)
        {
            try
            {
                if (!File.Exists("Error.log"))
                {
                    File.Create("Error.log").Close();
                }

                lock (Ex)
                {
                    StackTrace st = new StackTrace(Ex, true);
                    StackFrame[] frames = st.GetFrames();
                    foreach (StackFrame frame in frames)
                    {
                        using (StreamWriter w = File.AppendText("UploadError.log"))
                        {
                            w.WriteLine(DateTime.Now.ToString("d/M/yyyy hh:mm:ss.fff tt") + ": " + Ex.Message.ToString());
                            w.WriteLine("{0}:{1}({2},{3})", frame.GetFileName(), frame.GetMethod().Name, frame.GetFileLineNumber(), frame.GetFileColumnNumber());
                            w.WriteLine("StackTrace::");
                            w.WriteLine(Ex.StackTrace);
                            w.WriteLine("With inner exception as:");
                            if (Ex.InnerException != null)
                            {
                                w.WriteLine(DateTime.Now.ToString() + ": " + Ex.InnerException.Message.ToString());
                                w.WriteLine("StackTrace::");
                                w.WriteLine(Ex.InnerException.StackTrace);
                            }

                            w.WriteLine("-------------------------------");
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public static void WriteErrorLog(string message)
        {
            try
            {
                if (!File.Exists("info.log"))
                {
                    File.Create("info.log").Close();
                }

                lock (message)
                {
                    using (var w = File.AppendText("Uploadinfo.log"))
                    {
                        w.WriteLine(DateTime.Now.ToString("d/M/yyyy hh:mm:ss.fff tt") + "::::" + message);
                        w.WriteLine("-------------------------------");
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
