// Stand-in for CERTENROLLLib, the interop library of Windows' certificate enrolment COM objects,
// which exist only on Windows. The program uses them to make a self-signed client certificate
// (Options/ServerOptions.cs, CreateSelfSignedCertificate). This stand-in hands that work on to
// .NET's CertificateRequest: the request builds and signs the certificate, InstallResponse puts
// it in the current user's store and CreatePFX exports it. Where the runtime cannot do this
// (Mono), CertificateRequest throws PlatformNotSupportedException and the certificate is reported
// unavailable. Only the members the program calls.

using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace CERTENROLLLib
{
    internal enum X500NameFlags
    {
        XCN_CERT_NAME_STR_NONE = 0
    }

    internal enum X509KeySpec
    {
        XCN_AT_SIGNATURE = 2
    }

    internal enum X509PrivateKeyExportFlags
    {
        XCN_NCRYPT_ALLOW_PLAINTEXT_EXPORT_FLAG = 2
    }

    internal enum ObjectIdGroupId
    {
        XCN_CRYPT_HASH_ALG_OID_GROUP_ID = 1
    }

    internal enum ObjectIdPublicKeyFlags
    {
        XCN_CRYPT_OID_INFO_PUBKEY_ANY = 0
    }

    internal enum AlgorithmFlags
    {
        AlgorithmFlagsNone = 0
    }

    internal enum X509CertificateEnrollmentContext
    {
        ContextUser = 1
    }

    internal enum EncodingType
    {
        XCN_CRYPT_STRING_BASE64 = 1
    }

    internal enum InstallResponseRestrictionFlags
    {
        AllowUntrustedCertificate = 2
    }

    internal enum PFXExportOptions
    {
        PFXExportChainWithRoot = 2
    }

    /// <summary>
    /// A subject or issuer name such as "CN=nick,O=org".
    /// </summary>
    internal class CX500DistinguishedName
    {
        internal string Name { get; private set; } = string.Empty;

        internal void Encode(string name, X500NameFlags flags)
        {
            Name = name;
        }
    }

    internal class CX509PrivateKey
    {
        internal string ProviderName { get; set; }

        internal bool MachineContext { get; set; }

        internal int Length { get; set; }

        internal X509KeySpec KeySpec { get; set; }

        internal X509PrivateKeyExportFlags ExportPolicy { get; set; }

        internal RSA Key { get; private set; }

        internal void Create()
        {
            Key = new RSACryptoServiceProvider(Length);
        }
    }

    /// <summary>
    /// An object identifier: a hash algorithm given by name or a plain OID value.
    /// </summary>
    internal class CObjectId
    {
        internal string Value { get; private set; } = string.Empty;

        internal void InitializeFromAlgorithmName(ObjectIdGroupId groupId, ObjectIdPublicKeyFlags keyFlags, AlgorithmFlags algFlags, string algorithmName)
        {
            Value = algorithmName;
        }

        internal void InitializeFromValue(string value)
        {
            Value = value;
        }
    }

    internal class CObjectIds : List<CObjectId>
    {
    }

    internal class CX509Extension
    {
        internal X509Extension Extension { get; set; }
    }

    internal class CX509ExtensionEnhancedKeyUsage : CX509Extension
    {
        internal void InitializeEncode(CObjectIds oids)
        {
            var usages = new OidCollection();
            foreach (var oid in oids)
                usages.Add(new Oid(oid.Value));
            Extension = new X509EnhancedKeyUsageExtension(usages, false);
        }
    }

    internal class CX509Extensions : List<CX509Extension>
    {
    }

    /// <summary>
    /// A request for a certificate signed with its own key. Encode builds and signs it.
    /// </summary>
    internal class CX509CertificateRequestCertificate
    {
        private CX509PrivateKey privateKey;

        internal CX500DistinguishedName Subject { get; set; }

        internal CX500DistinguishedName Issuer { get; set; }

        internal DateTime NotBefore { get; set; }

        internal DateTime NotAfter { get; set; }

        internal CX509Extensions X509Extensions { get; } = new CX509Extensions();

        internal CObjectId HashAlgorithm { get; set; }

        internal X509Certificate2 Certificate { get; private set; }

        internal void InitializeFromPrivateKey(X509CertificateEnrollmentContext context, CX509PrivateKey key, string templateName)
        {
            privateKey = key;
        }

        internal void Encode()
        {
            var request = new CertificateRequest(Subject.Name, privateKey.Key, new HashAlgorithmName(HashAlgorithm.Value), RSASignaturePadding.Pkcs1);
            foreach (var extension in X509Extensions)
                request.CertificateExtensions.Add(extension.Extension);
            Certificate = request.CreateSelfSigned(NotBefore, NotAfter);
        }
    }

    internal class CX509Enrollment
    {
        private X509Certificate2 certificate;

        internal string CertificateFriendlyName { get; set; }

        internal void InitializeFromRequest(CX509CertificateRequestCertificate request)
        {
            certificate = request.Certificate;
        }

        internal string CreateRequest(EncodingType encoding)
        {
            return Convert.ToBase64String(certificate.RawData);
        }

        /// <summary>
        /// Puts the certificate, with its key, in the current user's personal store.
        /// </summary>
        internal void InstallResponse(InstallResponseRestrictionFlags restrictions, string response, EncodingType encoding, string password)
        {
            certificate.FriendlyName = CertificateFriendlyName;
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(certificate);
            store.Close();
        }

        internal string CreatePFX(string password, PFXExportOptions options, EncodingType encoding)
        {
            return Convert.ToBase64String(certificate.Export(X509ContentType.Pfx, password));
        }
    }
}
