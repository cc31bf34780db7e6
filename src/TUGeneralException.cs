using System;

namespace TransferUtility
{
    /// <summary>
    /// A failure of the transfer. Built from a resource key, ErrCode returns that key so the UI
    /// shows its text; built from a message, it wraps the failure of a transfer stage.
    /// </summary>
    public class TUGeneralException : Exception
    {
        private string m_errCode = null;

        public TUGeneralException(string errCode) : base(errCode)
        {
            m_errCode = errCode;
        }

        public TUGeneralException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public string ErrCode
        {
            get { return m_errCode; }
        }
    }
}
