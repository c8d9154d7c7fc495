namespace QRCODE_TRANSPORT
{
    /// <summary>
    /// A person who can receive a badge code, with the manager the code is mailed to.
    /// </summary>
    public class IndividuInfo
    {
        #region Public Member
        public int NumBadge { get; set; }
        public string Nom { get; set; }
        public string Prenom { get; set; }
        public string Regime { get; set; }
        public string Division { get; set; }
        public string Responsable { get; set; }
        public string ResponsableMail { get; set; }
        public string Adress1 { get; set; }
        public string Adress2 { get; set; }
        public string CodePostal { get; set; }
        public string Ville { get; set; }
        public string Session { get; set; }
        public string Pass { get; set; }
        #endregion
    }
}
