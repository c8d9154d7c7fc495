/*
 * Maps the QRCODE tables to objects and back. Each public method builds one SQL statement with
 * named parameters and hands it to Lire, which maps each result row through a delegate into a
 * list, or to Executer, which runs a command. Both open a new connection from the "QRCODE"
 * connection string and close it before returning. The sent list is a table of badge numbers that
 * AddIndividuQrcodeSended fills, RestaureIndividuForSendMail empties per badge and
 * GetIndividuQrcodeSended joins back to individu.
 */
using Npgsql;
using QRCODE_CONTROLER;
using QRCODE_TRANSPORT;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace QRCODE_DAL
{
    /// <summary>
    /// Reads and writes the QRCODE tables (schema.sql) on the PostgreSQL database that the calling
    /// program's connection string "QRCODE" names.
    /// </summary>
    public static class DataAccesLayerManager
    {
        #region Param
        /// <summary>
        /// The column order fixes the ordinals LireIndividu reads, so the two must change together;
        /// the trailing space lets callers append a WHERE or JOIN clause directly.
        /// </summary>
        const string SELECT_INDIVIDU = "SELECT i.num_badge, i.nom, i.prenom, i.regime, i.division, i.responsable, "
            + "i.responsable_mail, i.adresse1, i.adresse2, i.code_postal, i.ville, i.session, i.pass FROM individu i ";
        #endregion

        #region static methode
        /// <summary>
        /// Returns the people whose badge lies between the two numbers, bounds included.
        /// </summary>
        public static ICollection<IndividuInfo> GetIndividuEligible(int fromNumber, int toNumber)
        {
            // Any failure, from opening the connection to mapping a row, is rethrown as
            // DataAccesLayerException with a message from InformationTraceHelper.InfoTrace and the
            // original as inner exception; every public method here does the same.
            try
            {
                // BETWEEN keeps both bounds, so 90001 to 90003 returns 90001, 90002 and 90003 in
                // badge order, and a fromNumber above toNumber returns an empty list. The sent
                // table is not consulted, so people already mailed are included.
                return Lire(SELECT_INDIVIDU + "WHERE i.num_badge BETWEEN @from AND @to ORDER BY i.num_badge", LireIndividu,
                    new NpgsqlParameter("from", fromNumber), new NpgsqlParameter("to", toNumber));
            }
            catch (Exception exc)
            {
                throw new DataAccesLayerException(InformationTraceHelper.InfoTrace($"Message {exc.Message}"), exc);
            }
        }

        /// <summary>
        /// Returns the people recorded as sent.
        /// </summary>
        public static ICollection<IndividuInfo> GetIndividuQrcodeSended()
        {
            try
            {
                // The inner join returns only badges that have both a person row and a sent
                // record, sorted by badge.
                return Lire(SELECT_INDIVIDU + "JOIN individu_qrcode_sended s ON s.num_badge = i.num_badge ORDER BY i.num_badge", LireIndividu);
            }
            catch (Exception exc)
            {
                throw new DataAccesLayerException(InformationTraceHelper.InfoTrace($"Message {exc.Message}"), exc);
            }
        }

        /// <summary>
        /// Records the person as sent; recording the same person again changes nothing.
        /// </summary>
        public static void AddIndividuQrcodeSended(IndividuInfo indiv)
        {
            try
            {
                // With no conflict target, any unique-constraint clash turns the insert into a
                // no-op, so marking a badge twice leaves one record. A null indiv fails on
                // NumBadge and is wrapped like any other error.
                Executer("INSERT INTO individu_qrcode_sended (num_badge) VALUES (@badge) ON CONFLICT DO NOTHING",
                    new NpgsqlParameter("badge", indiv.NumBadge));
            }
            catch (Exception exc)
            {
                throw new DataAccesLayerException(InformationTraceHelper.InfoTrace($"Message {exc.Message}"), exc);
            }
        }

        /// <summary>
        /// Removes the sent record of the badge, so the person is eligible again.
        /// </summary>
        public static void RestaureIndividuForSendMail(int numBadge)
        {
            try
            {
                // Deleting a badge that has no sent record affects no rows and raises no error.
                Executer("DELETE FROM individu_qrcode_sended WHERE num_badge = @badge", new NpgsqlParameter("badge", numBadge));
            }
            catch (Exception exc)
            {
                throw new DataAccesLayerException(InformationTraceHelper.InfoTrace($"Message {exc.Message}"), exc);
            }
        }

        /// <summary>
        /// Reads the settings row.
        /// </summary>
        public static ParamAppQrcode GetParamQRCODE()
        {
            try
            {
                // Returns null when there is no row with id 1. Text columns read with 'as string'
                // come back null for SQL NULL, but GetInt32 throws on NULL, so both integer
                // columns must be filled.
                return Lire("SELECT offuscation_apha, offuscation_beta, lettre_type, objet_mail FROM param_app_qrcode WHERE id = 1",
                    r => new ParamAppQrcode
                    {
                        OFFUSCATION_APHA = r.GetInt32(0),
                        OFFUSCATION_BETA = r.GetInt32(1),
                        LETTRE_TYPE = r[2] as string,
                        OBJET_MAIL = r[3] as string
                    }).FirstOrDefault();
            }
            catch (Exception exc)
            {
                throw new DataAccesLayerException(InformationTraceHelper.InfoTrace($"Message {exc.Message}"), exc);
            }
        }

        /// <summary>
        /// Writes the settings row.
        /// </summary>
        public static void SaveParamQRCODE(ParamAppQrcode dataToSave)
        {
            try
            {
                // An upsert on id 1: the first save inserts the row, and each later save
                // overwrites all four columns of that same row.
                Executer("INSERT INTO param_app_qrcode (id, offuscation_apha, offuscation_beta, lettre_type, objet_mail) "
                    + "VALUES (1, @apha, @beta, @lettre, @objet) ON CONFLICT (id) DO UPDATE SET offuscation_apha = @apha, "
                    + "offuscation_beta = @beta, lettre_type = @lettre, objet_mail = @objet",
                    new NpgsqlParameter("apha", dataToSave.OFFUSCATION_APHA),
                    new NpgsqlParameter("beta", dataToSave.OFFUSCATION_BETA),
                    new NpgsqlParameter("lettre", dataToSave.LETTRE_TYPE),
                    new NpgsqlParameter("objet", dataToSave.OBJET_MAIL));
            }
            catch (Exception exc)
            {
                throw new DataAccesLayerException(InformationTraceHelper.InfoTrace($"Message {exc.Message}"), exc);
            }
        }

        /// <summary>
        /// Reads the mail-server row.
        /// </summary>
        public static MailProvider GetMailParam()
        {
            try
            {
                // Same rules as GetParamQRCODE: null without a row with id 1, null for empty text
                // columns, and an exception if port is NULL.
                return Lire("SELECT from_email, host, port, credential_user_name, credential_user_password FROM mail_provider WHERE id = 1",
                    r => new MailProvider
                    {
                        FromEmail = r[0] as string,
                        HOST = r[1] as string,
                        Port = r.GetInt32(2),
                        CredentialUserName = r[3] as string,
                        CredentialUserPassword = r[4] as string
                    }).FirstOrDefault();
            }
            catch (Exception exc)
            {
                throw new DataAccesLayerException(InformationTraceHelper.InfoTrace($"Message {exc.Message}"), exc);
            }
        }
        #endregion

        #region Private
        /// <summary>
        /// Lire calls this once per row with the reader positioned on that row.
        /// </summary>
        private static IndividuInfo LireIndividu(NpgsqlDataReader r)
        {
            return new IndividuInfo
            {
                NumBadge = r.GetInt32(0),
                Nom = r[1] as string,
                Prenom = r[2] as string,
                Regime = r[3] as string,
                Division = r[4] as string,
                Responsable = r[5] as string,
                ResponsableMail = r[6] as string,
                Adress1 = r[7] as string,
                Adress2 = r[8] as string,
                CodePostal = r[9] as string,
                Ville = r[10] as string,
                Session = r[11] as string,
                Pass = r[12] as string
            };
        }

        private static NpgsqlConnection Connexion()
        {
            // Without a "QRCODE" entry in the configuration, the indexer returns null and reading
            // ConnectionString throws, which the public methods then wrap.
            NpgsqlConnection connexion = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["QRCODE"].ConnectionString);
            connexion.Open();
            return connexion;
        }

        /// <summary>
        /// The whole result is copied into a list before the using blocks close the reader and the
        /// connection, so callers can enumerate it afterwards. The mapping delegate must read only
        /// the current row, because advancing the reader would skip rows.
        /// </summary>
        private static List<T> Lire<T>(string sql, Func<NpgsqlDataReader, T> lecture, params NpgsqlParameter[] parametres)
        {
            List<T> result = new List<T>();
            using (NpgsqlConnection connexion = Connexion())
            using (NpgsqlCommand commande = new NpgsqlCommand(sql, connexion))
            {
                commande.Parameters.AddRange(parametres);
                using (NpgsqlDataReader reader = commande.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        result.Add(lecture(reader));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The affected-row count is discarded, so callers cannot tell a statement that matched
        /// nothing from one that changed rows.
        /// </summary>
        private static void Executer(string sql, params NpgsqlParameter[] parametres)
        {
            using (NpgsqlConnection connexion = Connexion())
            using (NpgsqlCommand commande = new NpgsqlCommand(sql, connexion))
            {
                commande.Parameters.AddRange(parametres);
                commande.ExecuteNonQuery();
            }
        }
        #endregion
    }
}
