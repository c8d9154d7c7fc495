namespace QRCODE_DAL
{
    /// <summary>
    /// The application settings row: the badge range to mail, the letter template and the mail subject.
    /// </summary>
    public class ParamAppQrcode
    {
        #region Public Member
        public int OFFUSCATION_APHA { get; set; }
        public int OFFUSCATION_BETA { get; set; }
        public string LETTRE_TYPE { get; set; }
        public string OBJET_MAIL { get; set; }
        #endregion
    }
}
