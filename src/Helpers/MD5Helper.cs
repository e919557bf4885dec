using System;
using System.Security.Cryptography;

namespace RadiologyMeasurements.Helpers
{
    public static class MD5Helper
    {
        /// <summary>
        /// Lower-case hexadecimal digest, the form the database stores.
        /// </summary>
        public static string CalculateMD5(byte[] data)
        {
            return Convert.ToHexStringLower(MD5.HashData(data));
        }
    }
}
