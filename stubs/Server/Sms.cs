// Stands in for the SMS gateway of the app's backend: each message is written to the console and
// appended to sms.log in the data folder.
namespace Server
{
    public class Sms
    {
        readonly string logFile;
        readonly object gate = new object();

        public Sms(string dataDir)
        {
            logFile = Path.Combine(dataDir, "sms.log");
        }

        public void Send(string phone, string text)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} to {phone}: {text}";
            lock (gate)
            {
                Console.WriteLine("[SMS] " + line);
                File.AppendAllText(logFile, line + Environment.NewLine);
            }
        }
    }
}
