/*
 * Sends mail through Qrcode_Controler to a local SMTP server that stores each received message as
 * a file, then checks what arrived. Recus compares the message directory before and after an
 * action, Texte decodes quoted-printable bodies, and Sauver stores a badge range and a letter
 * template. The tests check the headers, the filled letter, the code image decoded back, the
 * refusal of a bad manager address, and that SendMails does not mail anyone twice.
 */
using CryptageQUAMERA;
using QRCODE_CONTROLER;
using QRCODE_DAL;
using QRCODE_TRANSPORT;
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;
using ZXing;

namespace QRCODE_TESTS
{
    /// <summary>
    /// Mail jobs, against the mail-server stand-in that start.sh runs (stubs/smtp_server.py).
    /// </summary>
    public class MailTests
    {
        static readonly string MAILDIR = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../run/maildir/new");

        /// <summary>
        /// Runs the action and returns the messages that the stand-in stored meanwhile.
        /// </summary>
        static string[] Recus(Action action)
        {
            string[] avant = Directory.GetFiles(MAILDIR);
            action();
            // New files are found by name difference, so any message arriving during the action
            // counts.
            return Directory.GetFiles(MAILDIR).Except(avant).Select(File.ReadAllText).ToArray();
        }

        /// <summary>
        /// Decodes the quoted-printable text of a message.
        /// </summary>
        static string Texte(string message)
        {
            // Soft line breaks are removed first, then each =XX becomes the char with that byte
            // value, so "=C3=A9" turns into the chars 0xC3 and 0xA9.
            string octets = Regex.Replace(Regex.Replace(message, "=\r?\n", ""), "=([0-9A-F]{2})",
                m => ((char)Convert.ToByte(m.Groups[1].Value, 16)).ToString());
            // Latin-1 maps each of those chars back to one byte, and UTF-8 decoding then yields
            // "é".
            return Encoding.UTF8.GetString(Encoding.GetEncoding(28591).GetBytes(octets));
        }

        /// <summary>
        /// The template holds every placeholder that the letter assertion checks.
        /// </summary>
        static void Sauver(int from, int to)
        {
            Qrcode_Controler.SaveParamQRCODE(new ParamAppQrcode
            {
                OFFUSCATION_APHA = from,
                OFFUSCATION_BETA = to,
                LETTRE_TYPE = "Lettre [NOM] [BADGE] [SESSION] [PASS] [DATE].",
                OBJET_MAIL = "Code test"
            });
        }

        [Fact]
        public void SendMail_MailsLetterAndCodeImageToManager()
        {
            IndividuInfo individu = ControlerTests.Individus(90001)[0];
            Sauver(90001, 90001);
            bool envoye = false;

            string message = Recus(() => envoye = Qrcode_Controler.SendMail(Qrcode_Controler.getParamAppQrcode(), individu)).Single();

            Assert.True(envoye);
            Assert.Matches("(?m)^From: qrcode@localhost\r?$", message);
            Assert.Matches("(?m)^To: chef90001@localhost\r?$", message);
            Assert.Matches("(?m)^Subject: Code test\r?$", message);
            // Each placeholder is filled from the person, and [DATE] is filled with today's date
            // in French long form.
            Assert.Contains("Lettre NOM90001 90001 S90001 P90001 " + DateTime.Now.ToString("d MMMM yyyy", new CultureInfo("fr-FR")) + ".", Texte(message));
            // This takes the base64 body after the blank line that ends the image/jpeg headers.
            // The character class includes line breaks so a wrapped body is kept whole, and
            // FromBase64String skips them.
            string image = Regex.Match(message, "image/jpeg.*?\r?\n\r?\n([A-Za-z0-9+/=\r\n]+)", RegexOptions.Singleline | RegexOptions.IgnoreCase).Groups[1].Value;
            using (Bitmap bitmap = new Bitmap(new MemoryStream(Convert.FromBase64String(image))))
            {
                Assert.Equal("002790900010", Cryptage.DeCrypte(new BarcodeReader().Decode(bitmap).Text));
            }
        }

        [Theory]
        [InlineData(null)]
        [InlineData("pas une adresse")]
        public void SendMail_WithoutManagerMail_SendsNothing(string responsableMail)
        {
            IndividuInfo individu = ControlerTests.Individus(90001)[0];
            individu.ResponsableMail = responsableMail;
            // Starting at true means the assertion proves that SendMail returned false.
            bool envoye = true;

            Assert.Empty(Recus(() => envoye = Qrcode_Controler.SendMail(Qrcode_Controler.getParamAppQrcode(), individu)));
            Assert.False(envoye);
        }

        [Fact]
        public void SendMails_MailsEligibleInSavedRangeOnce()
        {
            ControlerTests.Individus(90001, 90002, 90003);
            // The saved range 90001 to 90002 leaves 90003 unmailed.
            Sauver(90001, 90002);

            string[] messages = Recus(() => Qrcode_Controler.SendMails());

            Assert.Equal(new[] { "chef90001@localhost", "chef90002@localhost" },
                messages.Select(m => Regex.Match(m, "(?m)^To: (.*?)\r?$").Groups[1].Value).OrderBy(t => t));
            Assert.Equal(new[] { 90001, 90002 }, ControlerTests.Badges(Qrcode_Controler.GetIndividuQrcodeSended()));
            // Both people are now recorded as sent, so a second run mails nobody.
            Assert.Empty(Recus(() => Qrcode_Controler.SendMails()));
        }
    }
}
