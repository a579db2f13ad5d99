using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Timers;

namespace uploader
{
    internal class Program
    {
        private static string uploadURL;
        private static string folderPath;
        private static long interval;
        private static System.Timers.Timer timer = new System.Timers.Timer();
        private static string[] allowedExtension = { ".jpg", ".jpeg", ".mp3", ".mp4", ".wmv", ".wma" };

        private static void Main(string[] args)
        {
            try
            {
                if (args.Length == 3)
                {
                    uploadURL = args[0];
                    folderPath = args[1];
                    long.TryParse(args[2], out interval);
                    var mSec = new MutexSecurity();
                    mSec.AddAccessRule(new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), MutexRights.FullControl, AccessControlType.Allow));
                    bool firstTimeCreator;
                    Mutex myMutex = new Mutex(true, "Global\\" + CreateMD5(uploadURL + folderPath), out firstTimeCreator);
                    if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                    {
                        myMutex.SetAccessControl(mSec);
                    }

                    if (firstTimeCreator)
                    {
                        GC.KeepAlive(myMutex);
                        if (!Directory.Exists(folderPath))
                        {
                            ErrorLogging.WriteErrorLog(folderPath + " Folder path does not exists.");
                            Environment.Exit(1);
                        }

                        uploadURL = uploadURL + "/";
                        folderPath = folderPath.Replace('/', Path.DirectorySeparatorChar);
                        timer.Elapsed += timer_Elapsed;
                        timer.Interval = interval * 60 * 1000;
                        timer.Start();
                        Console.ReadLine();
                    }
                    else
                    {
                        Console.WriteLine("Another instance is already running. Application will close.");
                        Environment.Exit(0);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.WriteErrorLog(ex);
            }
        }

        public static string CreateMD5(string input)
        {
            // Use input string to calculate MD5 hash
            using (MD5 md5 = MD5.Create())
            {
                byte[] inputBytes = Encoding.ASCII.GetBytes(input);
                byte[] hashBytes = md5.ComputeHash(inputBytes);

                // Convert the byte array to hexadecimal string
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hashBytes.Length; i++)
                {
                    sb.Append(hashBytes[i].ToString("X2"));
                }

                return sb.ToString();
            }
        }

        private static void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            List<DirectoryInfo> folders = new List<DirectoryInfo>();

            try
            {
                timer.Stop();
                folders.AddRange(new DirectoryInfo(folderPath).GetDirectories("*OES", SearchOption.AllDirectories).ToList());
                using (WebClient client = new WebClient())
                {
                    foreach (var folder in folders)
                    {
                        var files = folder.GetFiles("*.*", SearchOption.AllDirectories).Where(f => allowedExtension.Contains(f.Extension)).OrderBy(f => f.LastWriteTime);
                        foreach (var file in files)
                        {
                            var uploadfileURL = uploadURL + file.Directory.FullName.Replace(folderPath, "").Replace("\\", "/");
                            byte[] bytes = client.UploadFile(uploadfileURL, "POST", file.FullName);
                            if (Encoding.UTF8.GetString(bytes).Contains("uploadStatus=true"))
                            {
                                try
                                {
                                    if (File.Exists(file.FullName))
                                    {
                                        File.Delete(file.FullName);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ErrorLogging.WriteErrorLog(ex);
                                }
                            }
                        }
                    }
                }

                folders.Clear();
            }
            catch (Exception ex)
            {
                ErrorLogging.WriteErrorLog(ex);
            }
            finally
            {
                folders.Clear();
                timer.Start();
            }
        }
    }
}
