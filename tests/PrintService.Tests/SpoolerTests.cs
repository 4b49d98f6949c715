/*
 * Checks ReceiptPrinter's spooler side against the CUPS queue "Bar". The drawer, cut and buzzer
 * commands each arrive as one job with exactly the bytes sent. IsOffline follows cupsdisable and
 * cupsenable and is true for an unknown queue. Job progress is logged with the CUPS job id.
 */
using System.Linq;
using System.Threading;
using PrintService.Print;
using Xunit;

namespace PrintService.Tests
{
    public class SpoolerTests
    {
        [Fact]
        public void EscPosCommandsArriveAsWritten()
        {
            var drawer = StandIns.Jobs("Bar", 1, () => ReceiptPrinter.OpenDrawer("Bar"));
            Assert.Equal(new byte[] { 0x1B, 0x70, 0x00, 0x19, 0xFA }, drawer.Single());
            var cut = StandIns.Jobs("Bar", 1, () => ReceiptPrinter.CutPaper("Bar"));
            Assert.Equal(new byte[] { 0x1B, 0x40, 0x1D, 0x56, 0x00 }, cut.Single());
            // The buzzer command is an instance method, unlike drawer and cut, so a printer is
            // created for it and closed afterwards.
            var printer = new ReceiptPrinter("Bar");
            var buzzer = StandIns.Jobs("Bar", 1, () => printer.makeSound("Bar"));
            printer.Close();
            Assert.Equal(new byte[] { 0x1B, 0x42, 0x03, 0x02 }, buzzer.Single());
        }

        [Fact]
        public void OfflineWhileTheQueueIsStopped()
        {
            var printer = new ReceiptPrinter("Bar");
            StandIns.Run("cupsdisable", "Bar");
            Assert.True(printer.IsOffline);
            StandIns.Run("cupsenable", "Bar");
            Assert.False(printer.IsOffline);
            // A queue that CUPS does not know also reads as offline.
            Assert.True(new ReceiptPrinter("NoSuchQueue").IsOffline);
            printer.Close();
        }

        [Fact]
        public void JobStatusIsLogged()
        {
            var printer = new ReceiptPrinter("Bar");
            StandIns.Jobs("Bar", 1, () => ReceiptPrinter.CutPaper("Bar"));
            string id = StandIns.LastJobId("Bar");
            // A job that prints normally is logged first as spooling and then as deleted, each
            // line starting with its job id.
            Assert.Contains(id + " Spooling Bar", StandIns.LogLines());
            Assert.Contains(id + " Deleted Bar", StandIns.LogLines());

            StandIns.Run("cupsdisable", "Bar");
            // The cut is sent while the queue is stopped and left there for 1.5 seconds before the
            // queue is re-enabled so Jobs can finish; that job's log line then carries ERROR.
            StandIns.Jobs("Bar", 1, () =>
            {
                ReceiptPrinter.CutPaper("Bar");
                Thread.Sleep(1500);
                StandIns.Run("cupsenable", "Bar");
            });
            id = StandIns.LastJobId("Bar");
            Assert.Contains(id + " ERROR Bar", StandIns.LogLines());
            printer.Close();
        }
    }
}
