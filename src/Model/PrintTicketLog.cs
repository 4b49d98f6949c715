/*
 * Tracks one spooler job by its id: its status, whether it is finished, and whether its spooling
 * and deletion have already been logged.
 */
namespace PrintService.Model
{
    class PrintTicketLog
    {
        public int Id { get; set; }
        public bool IsDone { get; set; }
        public TicketStatus Status { get; set; }

        public bool IsLogSpooling { get; set; }
        public bool IsLogDeleted { get; set; }
        public PrintTicketLog(int ID)
        {
            Id = ID;
            Status = TicketStatus.Spooling;
        }
        public void MakeLog()
        {
        }
    }
}
