using QRCODE_CONTROLER;
using QRCODE_TRANSPORT;
using System;

namespace QRCODE_EXAMPLE
{
    /// <summary>
    /// Runs the mailing as its callers do: makes the badges given as arguments eligible again, mails
    /// each eligible person's code to their manager, then prints everyone recorded as sent.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            Qrcode_Controler.RestaureIndividuForSendMail(args);
            string result = Qrcode_Controler.SendMails();
            if (result != string.Empty)
            {
                Console.WriteLine(result);
            }
            foreach (IndividuInfo individu in Qrcode_Controler.GetIndividuQrcodeSended())
            {
                Console.WriteLine($"{individu.NumBadge} {individu.Prenom} {individu.Nom} -> {individu.ResponsableMail}");
            }
        }
    }
}
