/*
 * Emails eligible individuals an HTML letter built from the saved template, with a Data Matrix
 * image made from their encrypted badge code both linked into the HTML view and attached inline.
 * Eligibility is the data layer's badge range minus those already recorded as sent, and each
 * successful send is recorded so later runs skip that individual. Settings and mail provider are
 * loaded lazily into static fields; SaveParamQRCODE clears the settings cache, while nothing here
 * resets the mail provider cache. Most data-layer failures are rewrapped in
 * DataAccesLayerException with the calling member's name. Images are written beside the executing
 * assembly as Shape, the code and .jpg, and SendMail must generate one before linking it.
 */
using QRCODE_TRANSPORT;
using System;
using System.Net;
using System.Net.Mail;
using System.Text;
using QRCODE_DAL;
using System.IO;
using System.Drawing;
using ZXing;
using ZXing.Common;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.Linq;
using CryptageQUAMERA;

namespace QRCODE_CONTROLER
{
    public class Qrcode_Controler
    {
        #region Param
        /// <summary>
        /// Lazily created single instance; the constructor is private, so getControler is the only
        /// way to obtain one.
        /// </summary>
        static Qrcode_Controler _controler;
        /// <summary>
        /// Mail settings read once by getMailProvider and reused for every later send.
        /// </summary>
        static QRCODE_DAL.MailProvider _mailProvider;
        /// <summary>
        /// Cached settings; null means the next getParamAppQrcode call reloads them from the data
        /// layer, which SaveParamQRCODE forces after a save.
        /// </summary>
        static QRCODE_DAL.ParamAppQrcode _paramAppQrcode;
        #endregion
        #region Constructor-Factory
        /// <summary>
        /// Returns the single instance of the <see cref="Qrcode_Controler"/> class.
        /// </summary>
        public static Qrcode_Controler getControler()
        {
            if (_controler == null)
            {
                _controler = new Qrcode_Controler();
            }
            return _controler;
        }

        public static QRCODE_DAL.ParamAppQrcode getParamAppQrcode()
        {
            if (null == _paramAppQrcode)
            {
                _paramAppQrcode = GetParamQRCODE();
            }
            return _paramAppQrcode;
        }

        private Qrcode_Controler()
        {
            Name = "Qrcode_Controler";
        }
        #endregion

        #region Member methode
        #region Public Member
        public string Name { get; set; }
        #endregion
        #endregion

        #region static methode
        /// <summary>
        /// Excludes anyone whose NumBadge matches a sent record, e.g. badges 10, 11 and 12 with 11
        /// already sent give 10 and 12; failures in either lookup or in the filter are rewrapped.
        /// </summary>
        public static ICollection<IndividuInfo> GetIndividuEligible(int fromNumber,int toNumber)
        {
            try
            {
                ICollection<IndividuInfo> resultFind = DataAccesLayerManager.GetIndividuEligible(fromNumber, toNumber);

                ICollection<IndividuInfo> resultSentQrcode = GetIndividuQrcodeSended();
                // ToList materialises the filtered result so the sent list is not re-queried
                // later.
                return resultFind.Where(s=> resultSentQrcode.Any(f=>f.NumBadge == s.NumBadge) == false).ToList();
            }

            catch (Exception exc)
            {
                throw new DataAccesLayerException(InformationTraceHelper.InfoTrace($"Message {exc.Message}"), exc);
            }
        }
        public static ICollection<IndividuInfo> GetIndividuQrcodeSended()
        {
            try
            {
                return DataAccesLayerManager.GetIndividuQrcodeSended();
            }

            catch (Exception exc)
            {
                throw new DataAccesLayerException(InformationTraceHelper.InfoTrace($"Message {exc.Message}"), exc);
            }
        }

        public static void AddIndividuQrcodeSended(IndividuInfo indiv)
        {
            try
            {
                DataAccesLayerManager.AddIndividuQrcodeSended(indiv);
            }
            catch (Exception exc)
            {
                throw new DataAccesLayerException(InformationTraceHelper.InfoTrace($"Message {exc.Message}"), exc);
            }
        }


        /// <summary>
        /// Entries that fail int.TryParse, such as letters, are skipped silently; leading or
        /// trailing spaces are accepted. Unlike its neighbours, this method lets data-layer
        /// exceptions propagate unwrapped.
        /// </summary>
        public static void RestaureIndividuForSendMail(string[] lstNumBadge)
        {
            foreach (string badge in lstNumBadge)
            {
                int numBadge;
                if (int.TryParse(badge, out numBadge))
                {
                    DataAccesLayerManager.RestaureIndividuForSendMail(numBadge);
                }
            }
        }


        public static void SaveParamQRCODE(ParamAppQrcode dataToSave)
        {
            try
            {
                DataAccesLayerManager.SaveParamQRCODE(dataToSave);
                // Cleared only after a successful save, so the next getParamAppQrcode returns the
                // saved values; if the save throws, the old cache stays.
                _paramAppQrcode = null;
            }
            catch (Exception exc)
            {
                throw new DataAccesLayerException(InformationTraceHelper.InfoTrace($"Message {exc.Message}"), exc);
            }
        }
        private static ParamAppQrcode GetParamQRCODE()
        {
            try
            {
                return DataAccesLayerManager.GetParamQRCODE();
            }
            catch (Exception exc)
            {
                throw new DataAccesLayerException(InformationTraceHelper.InfoTrace($"Message {exc.Message}"), exc);
            }
        }

        public static QRCODE_DAL.MailProvider getMailProvider()
        {
            if (null == _mailProvider)
            {
                _mailProvider = DataAccesLayerManager.GetMailParam();
            }
            return _mailProvider;
        }

        /// <summary>
        /// Renders the code as a 600 by 600 Data Matrix symbol and hands it to saveImage; the
        /// bitmap is disposed once the file is written.
        /// </summary>
        private static void GenQR_Code(string code)
        {
            var writer = new BarcodeWriter();
            writer.Format = BarcodeFormat.DATA_MATRIX;
            writer.Options = new EncodingOptions
            {
                Height = 600,
                Width = 600
            };
            using (Bitmap image = writer.Write(code))
            {
                saveImage(image, code);
            }
        }

        public static string SendMails()
        {
            string result = string.Empty;
            // The badge range comes from the cached settings, as last saved.
            ICollection<IndividuInfo> individuEligible = GetIndividuEligible(getParamAppQrcode().OFFUSCATION_APHA, getParamAppQrcode().OFFUSCATION_BETA);
            if (null == individuEligible)
            {
                result = "Liste individuEligible not defined";
            }
            // Each individual gets one SendMail call; only sends returning true are recorded, so
            // failed ones stay eligible for the next run.
            individuEligible.ToList().ForEach(i =>
            {
                if (SendMail(Qrcode_Controler.getParamAppQrcode(), i) == true)
                {
                    Qrcode_Controler.AddIndividuQrcodeSended(i);
                }
            });
            return result;
        }

        /// <summary>
        /// Returns false without sending when settings, individual or recipient address is missing.
        /// Exceptions raised before the try block, from image generation or the From address, reach
        /// the caller; those from the recipient address or SMTP send only produce false.
        /// </summary>
        public static bool SendMail(QRCODE_DAL.ParamAppQrcode paramApp, IndividuInfo individu)
        {
            bool result = false;
            if (paramApp == null || individu == null || string.IsNullOrWhiteSpace(individu.ResponsableMail))
            {
                return result;
            }
            AlternateView htmlView = AlternateView.CreateAlternateViewFromString(
        "<html><body><div>" + ReplaceTags(paramApp.LETTRE_TYPE, individu) + "</div></body></html>", null, "text/html");

            // The badge is placed into a fixed format before encryption, e.g. badge 42 gives
            // "002790420"; the encrypted result is both the image content and part of its file
            // name.
            string code = Cryptage.Crypte(string.Format("002790{0}0", individu.NumBadge));
            // Must match the path saveImage builds, since both combine AssemblyDirectory with
            // Shape, the code and .jpg.
            string path = Path.Combine(AssemblyDirectory, $@"Shape{code}.jpg");
            // An image from an earlier send is deleted first; collecting and running finalizers
            // releases any handle that an undisposed object may still hold on it.
            if(File.Exists(path)==true)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                File.Delete(path);
            }
            GenQR_Code(code);
            // Opens the file GenQR_Code has just written, so generation has to come first.
            LinkedResource image = new LinkedResource(path, "image/jpeg");

            // A fresh GUID each time keeps content IDs distinct across messages.
            image.ContentId = Guid.NewGuid().ToString();
            htmlView.LinkedResources.Add(image);
            MailMessage msg = new MailMessage();
            msg.AlternateViews.Add(htmlView);
            var attachment = new System.Net.Mail.Attachment(path);
            attachment.ContentDisposition.Inline = true;
            msg.From = new MailAddress(Qrcode_Controler.getMailProvider().FromEmail);

            msg.Subject = paramApp.OBJET_MAIL;

            msg.IsBodyHtml = true;

            msg.Attachments.Add(attachment);

            try
            {
                // Added inside the try, so a malformed recipient address yields false rather than
                // an exception.
                msg.To.Add(new MailAddress(individu.ResponsableMail));
                // Host, port and credentials come from the cached mail provider; the client is
                // disposed after sending.
                using (SmtpClient smtp = new SmtpClient(getMailProvider().HOST, getMailProvider().Port))
                {
                    smtp.UseDefaultCredentials = false;
                    smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
                    smtp.Credentials = new NetworkCredential(Qrcode_Controler.getMailProvider().CredentialUserName, Qrcode_Controler.getMailProvider().CredentialUserPassword);
                    smtp.EnableSsl = true;
                    smtp.Send(msg);
                    result = true;
                }
            }
            catch
            {
                result = false;
            }
            finally
            {
                // Mono's MailMessage.Dispose leaves its views and attachments open, so they are
                // disposed as well, which releases the image file.
                htmlView.Dispose();
                attachment.Dispose();
                msg.Dispose();
            }
            return result;
        }

        public static string ReplaceTags(string content, IndividuInfo individu)
        {
            // Replaces every occurrence of each tag; a null field removes its tag, whereas null
            // content throws. The date uses French formatting: day, full month name and year.
            return content.Replace("[NOM]", individu.Nom).
                          Replace("[PRENOM]", individu.Prenom).
                          Replace("[REGIME]", individu.Regime).
                          Replace("[DIVISION]", individu.Division).
                          Replace("[BADGE]", $"{individu.NumBadge}").
                          Replace("[RESPONSABLE]", individu.Responsable).
                          Replace("[ADRESSE1]", individu.Adress1).
                          Replace("[ADRESSE2]", individu.Adress2).
                          Replace("[CPOSTAL]", individu.CodePostal).
                          Replace("[VILLE]", individu.Ville).
                          Replace("[SESSION]", individu.Session).
                          Replace("[PASS]", individu.Pass).
                          Replace("[DATE]", DateTime.Now.ToString("d MMMM yyy", System.Globalization.CultureInfo.CreateSpecificCulture("fr-FR")));
        }

        /// <summary>
        /// Encodes as JPEG at the quality set below and writes over any file already at that path.
        /// </summary>
        static public void saveImage(Bitmap myBitmap, string code)
        {
            var encoder = GetEncoderInfo("image/jpeg");
            // Create an Encoder object based on the GUID
            // for the Quality parameter category.
            System.Drawing.Imaging.Encoder enc = System.Drawing.Imaging.Encoder.Quality;

            // Create an EncoderParameters object.
            // An EncoderParameters object has an array of EncoderParameter
            // objects. In this case, there is only one
            // EncoderParameter object in the array.
            EncoderParameters encoderParams = new EncoderParameters(1);

            // Quality runs from 0 to 100; 25 favours small files over image fidelity.
            EncoderParameter encoderParam = new EncoderParameter(enc, 25L);

            encoderParams.Param[0] = encoderParam;
            myBitmap.Save(Path.Combine(AssemblyDirectory, "Shape" + code + ".jpg"), encoder, encoderParams);
        }

        /// <summary>
        /// Round-trips the assembly location through UriBuilder and unescapes it, so characters
        /// such as spaces come back decoded; the directory is recomputed on every access.
        /// </summary>
        static public string AssemblyDirectory
        {
            get
            {
                UriBuilder uri = new UriBuilder(System.Reflection.Assembly.GetExecutingAssembly().Location);
                string path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
            }
        }
        /// <summary>
        /// Linear search of the installed encoders for an exact MIME type match; returns null when
        /// none matches.
        /// </summary>
        static private ImageCodecInfo GetEncoderInfo(string mimeType)
        {
            int j;
            System.Drawing.Imaging.ImageCodecInfo[] encoders;
            encoders = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
            for (j = 0; j < encoders.Length; ++j)
            {
                if (encoders[j].MimeType == mimeType)
                    return encoders[j];
            }
            return null;
        }
        #endregion


    }
}
