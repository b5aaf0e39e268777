/*
 * Sends one email with a PDF file attached, using the SMTP server, credentials and recipient taken
 * from the first row of each database table.
 */
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Mail;

namespace EmailSend
{
    class Program
    {
        static void Main(string[] args)
        {
            // email Information
            DataClassesDataContext dc = new DataClassesDataContext();
            // First throws if the table has no rows, so each table needs at least one row; any
            // further rows are ignored.
            EmailBase EB = dc.EmailBases.First();
            var SMTPServer = EB.SMTPServer;
            var UserName = EB.EmailUsername;
            var Password = EB.EmailPwd;

            ReportTo RT = dc.ReportTos.First();
            var ReportEmail = RT.EmailAddress;

            SmtpClient client = new SmtpClient(SMTPServer);
            client.Credentials = new NetworkCredential(UserName, Password);

            MailAddress from = new MailAddress("report.sender@mail.example", "MSBITest", Encoding.UTF8);
            MailAddress to = new MailAddress(ReportEmail);

            MailMessage message = new MailMessage(from, to);
            message.Subject = "Monthly Report.";
            message.Body = "";
            // The attachment opens the file when it is created, so a missing file throws here
            // before any connection is made.
            message.Attachments.Add(new Attachment(@"d:\report.pdf"));

            // The inner using ends first, so the message and its attachment file handle are
            // released before the client.
            using (client)
            using (message)
            {
                client.Send(message);
            }
        }
    }
}
