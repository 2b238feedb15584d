/*
 * Produces a 32-character lowercase hex MD5 digest of the lowercased product key joined with a
 * word chosen by the verify flag.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace FocusBox.Store.DordaliaClient
{
    public class PurchaseResultGenerator
    {
        readonly string productKey;
        readonly bool isVerify;

        public PurchaseResultGenerator(string productKey, bool isVerify)
        {
            this.productKey = productKey;
            this.isVerify = isVerify;
        }

        public string GetResultToken()
        {
            // For key "Pro" with isVerify true, the hashed text is "prosuccess"; ToLower follows
            // the current culture.
            var key = productKey.ToLower() + (isVerify ? "success" : "failed");

            using (var md5 = MD5.Create())
            {
                var inputBytes = Encoding.UTF8.GetBytes(key);
                var hashBytes = md5.ComputeHash(inputBytes);
                return BitConverter.ToString(hashBytes).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}
