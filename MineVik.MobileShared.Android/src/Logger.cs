/*
 * Keeps a day-by-day trace log in the app's external cache folder under Trace, optionally in a
 * named subfolder, with each file stored as one block that the Encrypt and Decrypt callbacks
 * convert. WriteLine and TimerWriteLine read the whole day file back, decrypt it, append one line,
 * encrypt it all and overwrite the file, so Decrypt has to undo Encrypt for earlier lines to stay
 * readable. LogFileContents joins the remaining files into one decrypted string and drops files
 * more than 15 days old. The ILogger form of LogFilePath saves that string as trace.log, which
 * ClearLogFile deletes along with the trace files.
 */
using Android.App;
using MineVik.MobileShared.Interfaces;
using System;
using System.IO;

[assembly: Xamarin.Forms.Dependency(typeof(MineVik.MobileShared.Android.Logger))]
namespace MineVik.MobileShared.Android
{
    public class Logger : ILogger
    {
        

        /// <summary>
        /// Deletes the combined trace.log, then every file directly in Trace. Subfolders are kept,
        /// except the named folder, which is deleted with everything in it. When Trace does not
        /// exist, the folder argument is not used at all.
        /// </summary>
        public void ClearLogFile(string folder)
        {
            var documentsPath = global::Android.App.Application.Context.ExternalCacheDir.Path;
            var fileName = documentsPath + "/trace.log";


            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }

            documentsPath = documentsPath + "/Trace";

            if (System.IO.Directory.Exists(documentsPath))
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(documentsPath);
                foreach (FileInfo file in directoryInfo.GetFiles())
                {
                    file.Delete();
                }

                if (!string.IsNullOrEmpty(folder))
                {
                    documentsPath = documentsPath + "/" + folder;

                    if (System.IO.Directory.Exists(documentsPath))
                    {
                        System.IO.Directory.Delete(documentsPath, true);
                    }
                }
            }
        }

        /// <summary>
        /// Appends one line of UTC time, tag and quoted message to today's file. Any exception is
        /// caught, so a logging failure never reaches the caller.
        /// </summary>
        public void WriteLine(string tag, string message, string folder)
        {
            try
            {
                var documentsPath = global::Android.App.Application.Context.ExternalCacheDir.Path + "/Trace";
                if (!string.IsNullOrEmpty(folder))
                {
                    documentsPath = documentsPath + "/" + folder;
                }

                if (!System.IO.Directory.Exists(documentsPath))
                {
                    System.IO.Directory.CreateDirectory(documentsPath);
                }

                // The file is named month_day_year.log from the UTC date, so a new file starts at
                // UTC midnight rather than local midnight.
                var fileName = documentsPath + "/" + DateTime.UtcNow.Date.ToString("MM_dd_yyyy") + ".log";

      
                var encryptedText = string.Empty;
                if (File.Exists(fileName))
                {
                    encryptedText = File.ReadAllText(fileName);

                    // An empty file is appended to as it is, without calling Decrypt.
                    if (!string.IsNullOrEmpty(encryptedText) && Decrypt != null)
                    {
                        encryptedText = Decrypt(encryptedText);
                    }
                }

                // The K specifier writes Z for a UTC time, so each line carries an explicit UTC
                // marker.
                var newTrace = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssK") + ", " + tag + ", \"" + message + "\"\n";
                encryptedText += newTrace;

                if (Encrypt != null)
                {
                    encryptedText = Encrypt(encryptedText);
                }

                // Passing false overwrites instead of appending, because encryptedText already
                // holds the whole file plus the new line.
                using (var streamWriter = new StreamWriter(fileName, false))
                {
                    streamWriter.Write(encryptedText);
                }

            }
            catch (Exception e)
            {
                // ignored
            }
            

        }

        /// <summary>
        /// Does the same read, decrypt, append, encrypt and rewrite as WriteLine, but the line has
        /// no timestamp, only the tag and the quoted message.
        /// </summary>
        public void TimerWriteLine(string tag, string message, string folder)
        {
            try
            {
                var documentsPath = global::Android.App.Application.Context.ExternalCacheDir.Path + "/Trace";
                if (!string.IsNullOrEmpty(folder))
                {
                    documentsPath = documentsPath + "/" + folder;
                }

                if (!System.IO.Directory.Exists(documentsPath))
                {
                    System.IO.Directory.CreateDirectory(documentsPath);
                }
                var fileName = documentsPath + "/" + DateTime.UtcNow.Date.ToString("MM_dd_yyyy") + ".log";
                var encryptedText = string.Empty;
                if (File.Exists(fileName))
                {
                    encryptedText = File.ReadAllText(fileName);
                    if (!string.IsNullOrEmpty(encryptedText) && Decrypt != null)
                    {
                        encryptedText = Decrypt(encryptedText);
                    }
                }
                var newTrace = tag + ", \"" + message + "\"\n";
                encryptedText += newTrace;
                if (Encrypt != null)
                {
                    encryptedText = Encrypt(encryptedText);
                }
                using (var streamWriter = new StreamWriter(fileName, false))
                {
                    streamWriter.Write(encryptedText);
                }
            }
            catch (Exception e)
            {
                // ignored
            }
        }

        /// <summary>
        /// Builds one string from every file directly in Trace and then, when folder is given,
        /// every file in that subfolder. Each file's text is followed by a newline, in the order
        /// GetFiles returns them. Both folders are created if missing, so the listing does not fail
        /// on an absent directory.
        /// </summary>
        public string LogFileContents(string folder)
        {
            var trace = string.Empty;
            var documentsPath = global::Android.App.Application.Context.ExternalCacheDir.Path + "/Trace";
            if (!System.IO.Directory.Exists(documentsPath))
            {
                System.IO.Directory.CreateDirectory(documentsPath);
            }

            DirectoryInfo directoryInfo = new DirectoryInfo(documentsPath);
            foreach (FileInfo file in directoryInfo.GetFiles())
            {
                // Pruning compares local dates. A file created 16 days before today is deleted and
                // left out, while one created 15 days before today is kept because its date equals
                // the cutoff.
                if (file.CreationTime.Date < DateTime.Now.Date.AddDays(-15))
                {
                    file.Delete();
                    continue;
                }

                var encryptedText = File.ReadAllText(file.FullName);
                // Unlike WriteLine, this calls Decrypt even on empty text.
                if (Decrypt != null)
                {
                    encryptedText = Decrypt(encryptedText);
                }

                trace += encryptedText + "\n";
            }

            if (!string.IsNullOrEmpty(folder))
            {
                documentsPath = documentsPath + "/" + folder;
                if (!System.IO.Directory.Exists(documentsPath))
                {
                    System.IO.Directory.CreateDirectory(documentsPath);
                }

                DirectoryInfo directoryInfoFolder = new DirectoryInfo(documentsPath);
                foreach (FileInfo file in directoryInfoFolder.GetFiles())
                {
                    if (file.CreationTime.Date < DateTime.Now.Date.AddDays(-15))
                    {
                        file.Delete();
                        continue;
                    }

                    var encryptedText = File.ReadAllText(file.FullName);
                    if (Decrypt != null)
                    {
                        encryptedText = Decrypt(encryptedText);
                    }

                    trace += encryptedText + "\n";
                }
            }

            return trace;
        }

        /// <summary>
        /// When null, text is stored exactly as written. Decrypt is likewise skipped when null.
        /// </summary>
        public EncryptCallback Encrypt { get; set; }
        public DecryptCallback Decrypt { get; set; }

        // The interface's form: no subfolder, and the log as one file (trace.log, which
        // ClearLogFile removes) made from the trace files.
        void ILogger.ClearLogFile() => ClearLogFile(null);
        void ILogger.WriteLine(string tag, string message) => WriteLine(tag, message, null);
        void ILogger.TimerWriteLine(string tag, string message) => TimerWriteLine(tag, message, null);

        /// <summary>
        /// Prunes and merges only the top-level Trace files through LogFileContents(null). It
        /// writes the decrypted result to trace.log, replacing any earlier copy, and returns that
        /// path.
        /// </summary>
        string ILogger.LogFilePath()
        {
            var fileName = global::Android.App.Application.Context.ExternalCacheDir.Path + "/trace.log";
            File.WriteAllText(fileName, LogFileContents(null));
            return fileName;
        }
    }

    /// <summary>Turns the log text into what is stored, and back.</summary>
    public delegate string EncryptCallback(string text);
    public delegate string DecryptCallback(string text);
}
