namespace PrintService.Print
{
    /// <summary>
    /// Handlers take the sender and the job change details in this order.
    /// </summary>
    public delegate void PrintJobStatusChanged(object Sender, PrintJobChangeEventArgs e);

    /// <summary>
    /// Print job type
    /// </summary>
    public enum PrintType
    {
        /// <summary>
        /// Strings with optional fonts and colors. Slow compared to others.
        /// </summary>
        Default,
        /// <summary>
        /// Name,Value Pairs
        /// </summary>
        NameValues
    }

    /// <summary>
    /// One change of a spooler job, as PrintQueueMonitor reports it.
    /// </summary>
    public class PrintJobChangeEventArgs : System.EventArgs
    {
        public int JobID { get; private set; }
        public Rensavio.API.PrintSpool.JOBSTATUS JobStatus { get; private set; }

        public PrintJobChangeEventArgs(int jobID, Rensavio.API.PrintSpool.JOBSTATUS jobStatus)
        {
            JobID = jobID;
            JobStatus = jobStatus;
        }
    }
}
