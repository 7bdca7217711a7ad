using System;
using System.Linq;
using System.Windows.Forms;
using System.IO;

namespace fennevia.AFM.Shared
{
    /// <summary>
    /// Provides a set of static methods for logging messages from the ACT! Link for MYOB.
    /// </summary>
    public class ClientLogging
    {
        /// <summary>
        /// Appended below the exception message in every box HandleException shows. Its \n breaks
        /// lay out the dialog text.
        /// </summary>
        public const string PostMessageText = "-------------------------------------------\n" +
                          "If you have a current support license:\n\n" +
                          "  Please visit http://www.support.example\n" +
                          "  Or call the paging service* on (00) 5550 0100.\n\n" +
                          "See the User Manual or the About dialog in the Client for more information.\n\n" +
                          "* Leave a message and a consultant will return your call the following business day.";

        /// <summary>
        /// Presents an error message to an end user from the host.
        /// </summary>
        /// <param name="message">Message to be sent to the end user.</param>
        /// <param name="ex">An exception (Win32Exception, SystemException) caught</param>
        public static void ShowException(string message, Exception ex)
        {
            ClientLogging.HandleException(message, ex, true);
        }
        
        /// <summary>
        /// Presents an Information message to an end user from the host.
        /// </summary>
        /// <param name="message">Message to be sent to the end user.</param>
        public static void ShowInfoMessage(string message)
        {
            ClientLogging.ShowInfoMessage(message, "ACT! Link for MYOB");
        }

        /// <summary>
        /// Presents an Information message to an end user from the host.
        /// </summary>
        /// <param name="message">Message to be sent to the end user.</param>
        /// <param name="title">Message box window title</param>
        public static void ShowInfoMessage(string message, string title)
        {
            if (!string.IsNullOrEmpty(message))
            {
                // Drops the 11-character bracketed prefix, so the box shows only the text after
                // it. A null message still reaches MessageBox.
                if (message.StartsWith("[MYOB ODBC]"))
                {
                    message = message.Substring(11);
                }
            }
            MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Presents an error message to an end user from the Bridge.
        /// </summary>
        /// <param name="message">Message to be sent to the end user.</param>
        public static void ShowErrorMessage(string message)
        {
            ClientLogging.ShowErrorMessage(message, "ACT! Link for MYOB");
        }

        /// <summary>
        /// Presents an Error message to an end user from the bridge.
        /// </summary>
        /// <param name="message">Message to be sent to the end user.</param>
        /// <param name="title">Message box window title</param>
        public static void ShowErrorMessage(string message, string title)
        {
            if(!string.IsNullOrEmpty(message))
            {
                // Same 11-character prefix removal as ShowInfoMessage.
                if(message.StartsWith("[MYOB ODBC]"))
                {
                    message = message.Substring(11);
                }
            }
            
            MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        /// <summary>
        /// All HandleException overloads end in the four-argument form. A null message gives a
        /// generic log line and no leading text in the box.
        /// </summary>
        public static void HandleException(Exception ex, bool showMessage)
        {
            ClientLogging.HandleException(null, null, ex, showMessage);
        }

        public static void HandleException(IWin32Window owner, Exception ex, bool showMessage)
        {
            ClientLogging.HandleException(owner, null, ex, showMessage);
        }

        /// <summary>
        /// This method is required to log messages from AFMClient down to the log file in the
        /// application data folder.
        /// </summary>
        /// <param name="message">Message to log from client</param>
        public static void HandleException(string message, Exception ex, bool showMessage)
        {
            ClientLogging.HandleException(null, message, ex, showMessage);
        }

        /// <summary>
        /// This method is required to log messages from AFMClient down to the log file in the
        /// application data folder. It also opens a message box showing the specified message.
        /// </summary>
        /// <param name="owner">Message box owner dialog window</param>
        /// <param name="message">Message to log from client</param>
        public static void HandleException(IWin32Window owner, string message, Exception ex, bool showMessage)
        {
            // The empty catch swallows everything, so this method never throws. A null ex with
            // showMessage true fails on ex.Message, and no box appears.
            try
            {

                // Logging happens before any box is shown, so the entry is written even if the box
                // never appears.
                if (string.IsNullOrEmpty(message))
                {
                    Log("An error has occurred", ex);
                }
                else
                {
                    Log(message, ex);
                }

                if (showMessage)
                {
                    if (!string.IsNullOrEmpty(message))
                    {
                        if (owner != null)
                        {
                            MessageBox.Show(owner, string.Format("{0}\n\n{1}\n\n{2}", message, ex.Message, PostMessageText), "ACT! Link for MYOB", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                        else
                        {
                            MessageBox.Show(string.Format("{0}\n\n{1}\n\n{2}", message, ex.Message, PostMessageText), "ACT! Link for MYOB", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                    }
                    else if (owner != null)
                    {
                        MessageBox.Show(owner, string.Format("{0}\n\n{1}", ex.Message, PostMessageText), "ACT! Link for MYOB", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    else
                    {
                        MessageBox.Show(string.Format("{0}\n\n{1}", ex.Message, PostMessageText), "ACT! Link for MYOB", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                }
            }
            catch { }            
        }

        /// <summary>
        /// This method is required to log messages from AFM Client down to the log file in the
        /// application data folder.
        /// </summary>
        /// <param name="message">Message to log from client</param>
        public static void Log(string message)
        {
            ClientLogging.Log(message, null);
        }

        /// <summary>
        /// This method is required to log messages from AFM Client down to the log file in the
        /// application data folder.
        /// </summary>
        /// <param name="message">Message to log from client</param>
        public static void Log(string message, Exception ex)
        {
            if (ex != null)
            {
                // The full exception text, stack trace and inner exceptions included, follows a
                // blank line.
                message = message + "\n\n" + ex.ToString();
            }

            // Stored in the per-user application data folder, and each call appends to the same
            // file.
            string logFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AFMClient.log");

            try
            {
                // Each entry is a timestamp line in the current culture followed by the message.
                // File errors are ignored, so an unwritable file silently loses the entry while
                // the console write below still runs.
                StreamWriter sw = File.AppendText(logFile);
                sw.WriteLine("-- {0} -------------------------------------------------------", DateTime.Now.ToString());
                sw.WriteLine(message);
                sw.Close();
            }
            catch
            {
            }

            // Always log to console
            Console.WriteLine(message);
        }
    }
}
