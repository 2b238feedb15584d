/*
 * Builds the expected verification token from the lower-cased product key plus "success" or
 * "failed", UTF-8 encoded, hashed with MD5 and written as 32 lowercase hex digits.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace FocusBox.Store
{
    public class PurchaseResultGenerator
    {
        private readonly string productKey;
        private readonly bool isVerify;

        public PurchaseResultGenerator(string productKey, bool isVerify)
        {
            this.productKey = productKey;
            this.isVerify = isVerify;
        }

        public string GetResultToken()
        {
            var token = productKey.ToLower() + (isVerify ? "success" : "failed");

            using (var md5Hash = MD5.Create())
            { 
                var bytes = Encoding.UTF8.GetBytes(token);
                
                // BitConverter writes dash-separated uppercase pairs, so the dashes are removed
                // and the result is lowercased.
                return BitConverter.ToString(md5Hash.ComputeHash(bytes)).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}
