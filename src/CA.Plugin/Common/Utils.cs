/*
 * Signs a ready-made hash with the private key of a certificate found by serial number in the
 * personal store, and returns the signature as base64. The current user's store is searched before
 * the machine's.
 */
using EDOC.CA.Plugin.Models;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace EDOC.CA.Plugin.Common
{
    public static class Utils
    {
        public static string GetSignatureBase64(SignHashRequestDto request)
        {
            X509Certificate2 cert = FindClientCertificate(request.SerialNumber);

            // DataHash must be base64 of an already computed SHA-1 digest; nothing is hashed here.
            var hashBytes = Convert.FromBase64String(request.DataHash);
            var signBytes = GetDigitalSignature(hashBytes, cert);
            return Convert.ToBase64String(signBytes);
        }

        public static X509Certificate2 FindClientCertificate(string serialNumber)
        {
            return Find(serialNumber, StoreLocation.CurrentUser)
                ?? Find(serialNumber, StoreLocation.LocalMachine);
        }

        private static X509Certificate2 Find(string serialNumber, StoreLocation location)
        {
            using (var store = new X509Store(StoreName.My, location))
            {
                store.Open(OpenFlags.OpenExistingOnly);
                foreach (X509Certificate2 cert in store.Certificates)
                {
                    // Serials match ignoring case, so "0a1b" finds "0A1B"; a null serialNumber
                    // throws here.
                    if (cert.SerialNumber.ToLower() == serialNumber.ToLower())
                    {
                        return cert;
                    }
                }

                // This search runs only when the loop finds no match, and it keeps only currently
                // valid certificates.
                var certificates = store.Certificates.Find(X509FindType.FindBySerialNumber, serialNumber, true);
                return certificates.OfType<X509Certificate2>().FirstOrDefault();
            }
        }

        private static byte[] GetDigitalSignature(
           byte[] hashBytes, X509Certificate2 certificate)
        {
            // The cast needs a CAPI RSA key, and a null certificate from the lookup fails here.
            RSACryptoServiceProvider rsaCryptoServiceProvider =
               (RSACryptoServiceProvider)certificate.PrivateKey;
            return rsaCryptoServiceProvider.SignHash(hashBytes,
               CryptoConfig.MapNameToOID("SHA1"));

        }
    }
}
