/*
 * Tests Qrcode_Controler against the database named by the "QRCODE" connection string. Individus
 * resets the test people to a chosen set of badges from 90000 up and reads them back through the
 * controller. Badges then keeps only that range, so rows outside it do not disturb the assertions.
 * The tests run one at a time because they share database rows and controller state, and the last
 * theory checks Cryptage on its own.
 */
using CryptageQUAMERA;
using Npgsql;
using QRCODE_CONTROLER;
using QRCODE_DAL;
using QRCODE_TRANSPORT;
using System.Configuration;
using System.Linq;
using Xunit;

// The tests share one database and the controller's static caches.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QRCODE_TESTS
{
    public class ControlerTests
    {
        /// <summary>
        /// Replaces the test people (badges from 90000) by people with the given badges.
        /// </summary>
        internal static IndividuInfo[] Individus(params int[] badges)
        {
            using (NpgsqlConnection connexion = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["QRCODE"].ConnectionString))
            {
                connexion.Open();
                new NpgsqlCommand("DELETE FROM individu WHERE num_badge >= 90000", connexion).ExecuteNonQuery();
                foreach (int badge in badges)
                {
                    // Values are derived from the badge, so 90001 gets nom NOM90001,
                    // responsable_mail chef90001@localhost, session S90001 and pass P90001; the
                    // mail tests expect exactly these.
                    NpgsqlCommand commande = new NpgsqlCommand("INSERT INTO individu (num_badge, nom, prenom, responsable_mail, ville, session, pass) "
                        + "VALUES (@badge, 'NOM' || @badge, 'Prenom', 'chef' || @badge || '@localhost', 'Ville', 'S' || @badge, 'P' || @badge)", connexion);
                    commande.Parameters.AddWithValue("badge", badge);
                    commande.ExecuteNonQuery();
                }
            }
            // Reading back through the controller returns the objects it builds itself; 90000 to
            // 99999 covers every test badge.
            return Qrcode_Controler.GetIndividuEligible(90000, 99999).ToArray();
        }

        internal static int[] Badges(System.Collections.Generic.IEnumerable<IndividuInfo> individus)
        {
            // Dropping badges below 90000 keeps other rows in the shared database out of the
            // comparisons.
            return individus.Select(i => i.NumBadge).Where(b => b >= 90000).ToArray();
        }

        [Fact]
        public void GetIndividuEligible_KeepsRangeBoundsAndDropsSent()
        {
            IndividuInfo[] individus = Individus(90000, 90001, 90002, 90003, 90004);
            // individus[2] is the third person returned, and the assertion below expects it to be
            // 90002.
            Qrcode_Controler.AddIndividuQrcodeSended(individus[2]);

            // Of 90000 to 90004, the range keeps both bounds 90001 and 90003 and loses 90002 to
            // its sent record.
            Assert.Equal(new[] { 90001, 90003 }, Badges(Qrcode_Controler.GetIndividuEligible(90001, 90003)));
        }

        [Fact]
        public void AddThenRestaure_MovesPersonBetweenSentAndEligible()
        {
            IndividuInfo individu = Individus(90001)[0];

            Qrcode_Controler.AddIndividuQrcodeSended(individu);
            Assert.Equal(new[] { 90001 }, Badges(Qrcode_Controler.GetIndividuQrcodeSended()));
            Assert.Empty(Qrcode_Controler.GetIndividuEligible(90001, 90001));

            // The test expects an argument that is not a badge number not to stop 90001 from being
            // restored.
            Qrcode_Controler.RestaureIndividuForSendMail(new[] { "pas un badge", "90001" });
            Assert.Empty(Badges(Qrcode_Controler.GetIndividuQrcodeSended()));
            Assert.Single(Qrcode_Controler.GetIndividuEligible(90001, 90001));
        }

        [Fact]
        public void SaveParamQRCODE_IsReadBackWithItsRange()
        {
            // Reading before saving makes the read-back check that a save is seen after an earlier
            // read, not only on a first read.
            Qrcode_Controler.getParamAppQrcode();
            Qrcode_Controler.SaveParamQRCODE(new ParamAppQrcode
            {
                OFFUSCATION_APHA = 123,
                OFFUSCATION_BETA = 456,
                LETTRE_TYPE = "Lettre [NOM]",
                OBJET_MAIL = "Objet"
            });

            ParamAppQrcode param = Qrcode_Controler.getParamAppQrcode();
            Assert.Equal(new object[] { 123, 456, "Lettre [NOM]", "Objet" },
                new object[] { param.OFFUSCATION_APHA, param.OFFUSCATION_BETA, param.LETTRE_TYPE, param.OBJET_MAIL });
        }

        [Fact]
        public void GetMailProvider_ReadsMailServerRow()
        {
            MailProvider mail = Qrcode_Controler.getMailProvider();

            Assert.Equal(new object[] { "qrcode@localhost", "localhost", 2525, "qrcode", "qrcode" },
                new object[] { mail.FromEmail, mail.HOST, mail.Port, mail.CredentialUserName, mail.CredentialUserPassword });
        }

        [Fact]
        public void SaveParamQRCODE_Null_ThrowsTracedException()
        {
            DataAccesLayerException exc = Assert.Throws<DataAccesLayerException>(() => Qrcode_Controler.SaveParamQRCODE(null));

            // The message must begin with the name of the failing method followed by a space.
            Assert.StartsWith("SaveParamQRCODE ", exc.Message);
        }

        [Fact]
        public void GetControler_ReturnsOneNamedInstance()
        {
            // Assert.Same compares references, so repeated calls must return the same object.
            Assert.Same(Qrcode_Controler.getControler(), Qrcode_Controler.getControler());
            Assert.Equal("Qrcode_Controler", Qrcode_Controler.getControler().Name);
        }

        [Theory]
        [InlineData("0027900500010")]
        [InlineData("05545")]
        public void Crypte_ThenDeCrypte_GivesBadgeBack(string badge)
        {
            string code = Cryptage.Crypte(badge);

            // The code must be digits only and exactly as long as the badge, leading zeros
            // included, and it must decrypt back to the same string.
            Assert.Matches("^[0-9]{" + badge.Length + "}$", code);
            Assert.Equal(badge, Cryptage.DeCrypte(code));
        }
    }
}
