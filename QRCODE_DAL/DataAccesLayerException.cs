using System;

namespace QRCODE_DAL
{
    /// <summary>
    /// A failure of the data layer or of the controller, with the member that traced it.
    /// </summary>
    public class DataAccesLayerException : Exception
    {
        public DataAccesLayerException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
