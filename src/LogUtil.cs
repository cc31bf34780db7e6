/*
 * Writes a tab-separated transfer report to a text file in the user's temp folder.
 * SetSrcDestLocationByType stores the source and destination text. WriteHeader then starts the
 * file and copies that text into the header once, WriteLibraryStatus and WriteSummary append rows,
 * and Dispose closes the writer. The write methods use the writer with no null check, so they need
 * WriteHeader first and must not follow Dispose, and a location set after WriteHeader never
 * reaches the file.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;

namespace TransferUtility
{
    /// <summary>
    /// The transfer log, a plain text file in the temp folder that the finish page's report link
    /// opens. The file is written from WriteHeader on and closed by Dispose.
    /// </summary>
    public class LogUtil : IDisposable
    {
        /// <summary>
        /// Chooses the "RC" or "DC" tag that is written after a location.
        /// </summary>
        public enum SrcDestType
        {
            eRC,
            eDC
        }

        private readonly string m_logFilePath;
        private readonly string m_productVersion;
        private string m_source = string.Empty;
        private string m_destination = string.Empty;
        private StreamWriter m_writer = null;

        public LogUtil(string fileName, string productVersion)
        {
            // Path.Combine returns fileName unchanged when it is already rooted, so a full path
            // skips the temp folder.
            m_logFilePath = Path.Combine(Path.GetTempPath(), fileName);
            m_productVersion = productVersion;
        }

        public string LogFilePath
        {
            get { return m_logFilePath; }
        }

        /// <summary>
        /// Records the server host (RC) or the desktop content folder (DC) of the source or the
        /// destination.
        /// </summary>
        public void SetSrcDestLocationByType(TransferCommand.Target target, SrcDestType type, string location)
        {
            // For example, "localhost" with eRC becomes "localhost (RC)"; every target other than
            // eSource is stored as the destination.
            string text = string.Format("{0} ({1})", location, type == SrcDestType.eRC ? "RC" : "DC");
            if (target == TransferCommand.Target.eSource)
            {
                m_source = text;
            }
            else
            {
                m_destination = text;
            }
        }

        public void WriteHeader()
        {
            // Closing any earlier writer first lets a second WriteHeader start the file over,
            // since append is false, without leaving the old handle open.
            Dispose();
            m_writer = new StreamWriter(m_logFilePath, false, Encoding.UTF8);
            // Each line reaches the file as soon as it is written, so the log is complete up to
            // the last row while still open.
            m_writer.AutoFlush = true;
            m_writer.WriteLine("Library transfer log, version {0}", m_productVersion);
            m_writer.WriteLine("Date: {0}", DateTime.Now);
            m_writer.WriteLine("Source: {0}", m_source);
            m_writer.WriteLine("Destination: {0}", m_destination);
            m_writer.WriteLine();
            m_writer.WriteLine("Status\tLibrary");
        }

        public void WriteLibraryStatus(string library, bool succeeded, StringCollection lines)
        {
            m_writer.WriteLine("{0}\t{1}", succeeded ? "Succeeded" : "Failed", library);
            // A null collection throws here; an empty one writes only the status row.
            foreach (string line in lines)
            {
                m_writer.WriteLine("\t{0}", line);
            }
        }

        public void WriteSummary(int total, int succeeded, int failed)
        {
            m_writer.WriteLine();
            m_writer.WriteLine("Total: {0}, succeeded: {1}, failed: {2}", total, succeeded, failed);
        }

        /// <summary>
        /// Nulling the writer makes repeated calls harmless, which WriteHeader relies on.
        /// </summary>
        public void Dispose()
        {
            if (m_writer != null)
            {
                m_writer.Dispose();
                m_writer = null;
            }
        }
    }
}
