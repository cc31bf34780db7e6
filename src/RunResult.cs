namespace TransferUtility
{
    /// <summary>
    /// What one TransferCommand.Run produced: how it ended, its log and the library counts.
    /// </summary>
    public class RunResult
    {
        public enum TransferResult
        {
            eSuccess,
            eFail,
            eCancel
        }

        public TransferResult Result { get; set; }
        public string LogFilePath { get; set; }
        public int NumTotal { get; set; }
        public int NumSuccess { get; set; }
        public int NumFailed { get; set; }
    }
}
