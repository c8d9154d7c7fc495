namespace QRCODE_DAL
{
    /// <summary>
    /// The mail-server row: the sender and the SMTP server with its credentials.
    /// </summary>
    public class MailProvider
    {
        #region Public Member
        public string FromEmail { get; set; }
        public string HOST { get; set; }
        public int Port { get; set; }
        public string CredentialUserName { get; set; }
        public string CredentialUserPassword { get; set; }
        #endregion
    }
}
