/*
 * Holds server-related settings as static fields and turns some of them into IRC actions or text.
 * Setting UseEchoMessage or DefaultEncoding pushes the change at once to the servers in
 * Options.MainForm.IrcCore.Servers, so Options.MainForm must exist before either setter runs.
 * Pinned certificate fingerprints live in Certificates: LoadCerts fills it from the [Certs]
 * section of Options.FirstRunOptions, SaveCerts writes it back to config.ini, and
 * BuildCertificateString checks a server's SHA-1 fingerprint against it while building a readable
 * report. GetBanType builds ban masks from a nick, ident and host, and CreateSelfSignedCertificate
 * makes a new certificate through the Windows certificate enrollment COM library.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ZensaLix.IRC.Core;
using ZensaLix.IRC.Scripting.Classes;
using ZensaLix.Properties;
using ZensaLix.Utils;
using ZensaLix.Utils.RegexExt;

namespace ZensaLix.Options {
    internal static class ServerOptions {
        /// <summary>
        /// Maps a host name to its stored SHA-1 fingerprint in colon-separated form. Keys ignore
        /// case, so "IRC.Example.net" and "irc.example.net" share one entry.
        /// </summary>
        internal static readonly Dictionary<string, string> Certificates = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        internal static string Certificate = string.Empty;
        internal static int ValidateCertificates = 1;
        internal static string DefaultBanType = Resources.DefaultBanMask;
        internal static string DefaultPartMsg = Resources.DefaultPartMessage;
        internal static string DefaultQuitMsg = Resources.DefaultQuitMessage;
        internal static string DefaultPort = Resources.DefaultPort;
        internal static bool AutoResume = true;
        /// <summary>
        /// Evaluated once, when the class is first used: true only if the server list file did not
        /// exist at that moment.
        /// </summary>
        internal static bool UseNewServerlist = !File.Exists(Servers.ServerFile);
        internal static CsList IncludeChannels = new CsList();
        internal static CsList ExcludeChannels = new CsList();
        internal static int NoPingSecs = 60;
        internal static int RegainNickSecs = 10;

        private static bool useEchoMessage;
        internal static bool SaveServers;
        internal static bool CloseServerlistConnect;
        internal static bool CloseWindowsDisconnect;
        internal static int ConfirmConnect;
        internal static int ShowEchoMessage;
        internal static bool UseRandomQuitMessage;
        internal static bool UseServerGroupLabels;
        internal static string CertitifcatePassword;
        internal static bool DisconnectSasl;
        internal static bool AlwaysAutoJoin;
        private static Encoding defaultEncoding = Encoding.UTF8;

        internal static bool UseEchoMessage {
            get { return useEchoMessage; }
            set {
                // Returns early when the value is unchanged, so no CAP request is sent twice for
                // the same setting.
                if (value == useEchoMessage) return;
                useEchoMessage = value;

                // Only servers that are connected and report HasEchoMessage are touched.
                // Disconnected servers get no request here.
                foreach (var server in Options.MainForm.IrcCore.Servers.Values) {
                    // Turning the option off removes the capability only where it is listed and
                    // enabled; the leading '-' in the CAP REQ asks the server to drop it. CapSent
                    // is set before each send.
                    if (!useEchoMessage && server != null && server.IsConnected && server.HasEchoMessage && server.CapsAvailable.ContainsKey("echo-message") && server.CapsAvailable["echo-message"].Enabled) {
                        server.CapSent = true;
                        server.SendRaw("CAP REQ :-echo-message", false, true);
                    } else if (useEchoMessage && server != null && server.IsConnected && server.HasEchoMessage) {

                        // Turning the option on requests the capability only when it is not listed
                        // yet or is listed but disabled, so servers that already have it active
                        // get no request.
                        if (!server.CapsAvailable.ContainsKey("echo-message") || !server.CapsAvailable["echo-message"].Enabled) {
                            server.CapSent = true;
                            server.SendRaw("CAP REQ :echo-message", false, true);
                        }
                    }
                }
            }
        }

        internal static int DefaultPortInt {
            get {
                // Leading '*' and '+' markers are stripped before parsing, with 6667 given to
                // ToInt as its default. For example "+6697" becomes "6697" and then 6697; "*+6697"
                // also becomes 6697. Because '*' is trimmed first, "+*6697" keeps its '*'.
                return DefaultPort.TrimStart('*').TrimStart('+').ToInt(6667);
            }
        }

        /// <summary>
        /// Clears the dictionary first, so entries removed from the options source do not survive a
        /// reload.
        /// </summary>
        internal static void LoadCerts() {
            Certificates.Clear();
            for (var i = 0; i < Options.FirstRunOptions.Count; i++) {
                // Skips lines until the [Certs] header, as matched by Compare. Only the first such
                // section is read, because of the break after the inner loop.
                if (!Options.FirstRunOptions[i].Compare("[Certs]", true)) continue;
                // Reads lines after the header until the list ends, a line is empty, or a line
                // starts with '[' (the next section).
                for (var j = i + 1; j < Options.FirstRunOptions.Count && !string.IsNullOrEmpty(Options.FirstRunOptions[j]); j++) {
                    if (Options.FirstRunOptions[j][0] == '[') break;
                    var pos = Options.FirstRunOptions[j].IndexOf("=", StringComparison.Ordinal);
                    // Skips lines with no '=' and lines that start with '=', since those have no
                    // key.
                    if (pos <= 0) continue;
                    var options = new[] { Options.FirstRunOptions[j].Substring(0, pos), null };
                    pos++;
                    options[1] = Options.FirstRunOptions[j].Substring(pos, Options.FirstRunOptions[j].Length - pos);
                    // The ini key itself (n0, n1, and so on) is discarded. Only the value matters,
                    // split as host,fingerprint. For example "n0=irc.example.net,AB:CD" gives
                    // Certificates["irc.example.net"] = "AB:CD". A value with any other number of
                    // commas is dropped, and a repeated host keeps its first fingerprint.
                    var fields = options[1].Split(',');
                    if (fields.Length == 2 && !Certificates.ContainsKey(fields[0]))
                        Certificates.Add(fields[0], fields[1]);
                }
                break;
            }
        }

        /// <summary>
        /// Rewrites config.ini in ConfDir with the current contents of Certificates, using the same
        /// layout that LoadCerts reads.
        /// </summary>
        internal static void SaveCerts() {
            bool isUnicode;
            var file = Files.ReadFileInternal(Files.Combine(Program.ConfDir, "config.ini"), out isUnicode);

            // Removes the old section first, so deleted hosts do not remain in the file. Keys are
            // then renumbered from n0 on every save.
            Ini.RemIni(file, "Certs");
            var i = 0;
            foreach (var key in Certificates.Keys) {
                Ini.WriteIni(file, "Certs", "n" + i, key + "," + Certificates[key]);
                i++;
            }

            // Joins the edited lines back together and saves them with the Unicode flag that was
            // reported when the file was read.
            Files.SaveConfig(string.Join(Environment.NewLine, file.ToArray()), isUnicode);
        }

        /// <summary>
        /// Types 0 to 19 choose fixed mask shapes. Any other type uses the server's BanType
        /// template, or DefaultBanType if none is set, with $nick, $ident and $host replaced. Null
        /// nick, ident or host become empty strings, so a missing part yields an empty segment
        /// rather than an exception.
        /// </summary>
        internal static string GetBanType(int type, string nick, string ident, string host, Server server) {
            if (string.IsNullOrEmpty(host)) host = string.Empty;
            if (string.IsNullOrEmpty(ident)) ident = string.Empty;
            if (string.IsNullOrEmpty(nick)) nick = string.Empty;

            var ipv4 = false;

            // The regex detects a dotted IPv4 address; that result decides how the subnet and
            // public host forms are built below.
            if (!string.IsNullOrEmpty(host))
                ipv4 = Regex.IsMatch(host, @"^(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\.){3}([0-9]|[1-9][0-9]|1[0-9\u200C\u200B]{2}|2[0-4][0-9]|25[0-5])$");

            var banHost = host;
            var subHost = host;
            var pubHost = host;
            // Three host forms are derived: subHost widens the host, banHost replaces digits with
            // '?', and pubHost is the variant used for types 13, 14, 18 and 19. All three start as
            // the unchanged host.
            var host2 = host.Split('.');
            if (ipv4) {
                subHost = string.Join(".", host2, 0, (host2.Length - 1)) + ".*";
                pubHost = subHost;

            } else {
                // Names with three or more labels drop the first label and mask digits:
                // "a1.b2.example.com" gives subHost "*.b2.example.com" and banHost and pubHost
                // "a?.b?.example.com". Names with one or two labels keep all three forms equal to
                // host.
                if (host2.Length > 2) {
                    subHost = "*." + string.Join(".", host2, 1, (host2.Length - 1));
                    banHost = Regex.Replace(host, "[0-9]", "?");
                    pubHost = banHost;
                }
            }

            // A '*' placed before ident also matches ident prefixes, for example '~'. With nick
            // "bob", ident "user" and host "a1.b2.example.com", type 3 gives
            // "*!*user@*.b2.example.com" and type 17 gives "bob!*@a?.b?.example.com".
            switch (type) {
                case 0:
                    return "*!" + ident + "@" + host;
                case 1:
                    return "*!*" + ident + "@" + host;
                case 2:
                    return "*!*@" + host;
                case 3:
                    return "*!*" + ident + "@" + subHost;
                case 4:
                    return "*!*@" + subHost;
                case 5:
                    return nick + "!" + ident + "@" + host;
                case 6:
                    return nick + "!*" + ident + "@" + host;
                case 7:
                    return nick + "!*@" + host;
                case 8:
                    return nick + "!*" + ident + "@" + subHost;
                case 9:
                    return nick + "!*@" + subHost;
                case 10:
                    return "*!" + ident + "@" + banHost;
                case 11:
                    return "*!*" + ident + "@" + banHost;
                case 12:
                    return "*!*@" + banHost;
                case 13:
                    return "*!*" + ident + "@" + pubHost;
                case 14:
                    return "*!*@" + pubHost;
                case 15:
                    return nick + "!" + ident + "@" + banHost;
                case 16:
                    return nick + "!*" + ident + "@" + banHost;
                case 17:
                    return nick + "!*@" + banHost;
                case 18:
                    return nick + "!*" + ident + "@" + pubHost;
                case 19:
                    return nick + "!*@" + pubHost;
                default:
                    // The template branch always uses the unchanged host, never the derived forms.
                    if (server != null && !string.IsNullOrEmpty(server.BanType))
                        return server.BanType.Replace("$nick", nick).Replace("$ident", ident).Replace("$host", host);
                    return DefaultBanType.Replace("$nick", nick).Replace("$ident", ident).Replace("$host", host);
            }
        }

        internal static Encoding DefaultEncoding {
            get { return defaultEncoding; }
            set {
                defaultEncoding = value;

                // Only servers with an empty ConnectString take the new encoding. The others keep
                // the encoding they already have.
                foreach (var server in Options.MainForm.IrcCore.Servers.Values) {
                    if (string.IsNullOrEmpty(server.ConnectString))
                        server.Encoding = defaultEncoding;
                }
            }
        }

        /// <summary>
        /// Builds a multi-line report on a server certificate and sets isValid to false if any
        /// check fails. The checks are: self-signed, name mismatch against host or hostTarget, a
        /// change from the stored fingerprint, and expiry.
        /// </summary>
        internal static string BuildCertificateString(X509Certificate certificate, string hostTarget, string host, out bool isValid) {
            isValid = true;

            string sha256Fingerprint;
            byte[] hash;
            using (var sha256 = new SHA256Managed()) {
                hash = sha256.ComputeHash(certificate.GetRawCertData());
                sha256Fingerprint = BitConverter.ToString(hash).Replace("-", string.Empty);
                var sb = new StringBuilder();
                // Inserts a colon after each pair of hex digits: "AB12CD" becomes "AB:12:CD:", and
                // TrimEnd then removes the final colon.
                for (var a = 0; a < sha256Fingerprint.Length; a += 2) {
                    sb.Append(sha256Fingerprint[a]);
                    if (a + 1 < sha256Fingerprint.Length)
                        sb.Append(sha256Fingerprint[a + 1]);
                    sb.Append(':');
                }
                sha256Fingerprint = sb.ToString().TrimEnd(':');
            }

            // The SHA-1 string is grouped the same way, because the stored fingerprints in
            // Certificates use this colon-separated form.
            var sha1Fingerprint = certificate.GetCertHashString();
            {
                var sb = new StringBuilder();
                if (!string.IsNullOrEmpty(sha1Fingerprint)) {
                    for (var a = 0; a < sha1Fingerprint.Length; a += 2) {
                        sb.Append(sha1Fingerprint[a]);
                        if (a + 1 < sha1Fingerprint.Length) {
                            { sb.Append(sha1Fingerprint[a + 1]); }
                        }
                        sb.Append(':');
                    }
                    sha1Fingerprint = sb.ToString().TrimEnd(':');
                }
            }

            // A change is reported only for a host that is already stored. A host seen for the
            // first time is never flagged here.
            var hashChanged = Certificates.ContainsKey(hostTarget) && !Certificates[hostTarget].Compare(sha1Fingerprint, true);

            string issuerOrganizationName;
            string issuerHostName;
            string issuerCountryName;
            string subjectOrganizationName = string.Empty;
            string subjectHostname = string.Empty;
            string subjectCountryName = string.Empty;

            {
                // Splits the distinguished name on ',' and '=' without handling quoting, so any
                // value that contains either character is cut short. For each key, the last
                // occurrence wins.
                string[] nameParts = certificate.Issuer.Split(',');
                string organizationName = string.Empty;
                string hostName = string.Empty;
                string countryName = string.Empty;

                for (var a = 0; a < nameParts.Length; a++) {
                    var fields = nameParts[a].Split('=');
                    if (fields.Length <= 1) continue;
                    // Keys match without regard to case. The cn and o cases, and any unknown key,
                    // continue to the next part; only "c" breaks out of the switch to reach the
                    // country assignment below it.
                    switch (fields[0].ToLower().Trim()) {
                        case "cn":
                            hostName = fields[1].Trim();
                            continue;
                        case "o":
                            organizationName = fields[1].Trim();
                            continue;
                        case "c":
                            break;
                        default:
                            continue;
                    }
                    countryName = fields[1].Trim();
                }

                issuerOrganizationName = organizationName;
                issuerHostName = hostName;
                issuerCountryName = countryName;

                nameParts = certificate.Subject.Split(',');
                for (var a = 0; a < nameParts.Length; a++) {
                    var fields = nameParts[a].Split('=');
                    if (fields.Length <= 1) continue;
                    switch (fields[0].ToLower().Trim()) {
                        case "cn":
                            subjectHostname = fields[1].Trim();
                            continue;
                        case "o":
                            subjectOrganizationName = fields[1].Trim();
                            continue;
                        case "c":
                            break;
                        default:
                            continue;
                    }
                    subjectCountryName = fields[1].Trim();
                }
            }

            // First tries the subject CN as a wildcard pattern; DNS names from the extensions can
            // still set nameValid to true below.
            var nameValid = subjectHostname.WildCard(true).IsMatch(host) || subjectHostname.WildCard(true).IsMatch(hostTarget);

            var dnsnames = new StringBuilder();

            // Any failure while reading extensions is swallowed. nameValid then rests on the CN
            // alone, and the report may list fewer DNS names.
            try {
                var certificateV2 = new X509Certificate2(certificate);

                foreach (var ext in certificateV2.Extensions) {
                    var extFormat = new AsnEncodedData(ext.Oid, ext.RawData);
                    var lines = extFormat.Format(true).Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                    foreach (var name in lines) {
                        var kvp = name.Split('=');
                        // Only formatted lines of the exact form "DNS Name=value" are collected.
                        // Each one is listed in the report and also tested as a wildcard against
                        // both host names.
                        if (kvp.Length != 2 || !kvp[0].Compare("DNS Name", true)) continue;
                        dnsnames.Append(kvp[1] + ", ");
                        if (kvp[1].WildCard(true).IsMatch(host) || kvp[1].WildCard(true).IsMatch(hostTarget))
                            nameValid = true;
                    }
                }
            }
            catch {
            }

            // If a date string fails to parse, the value stays DateTime.MinValue, so an unparsable
            // expiry is reported as Expired.
            DateTime.TryParse(certificate.GetEffectiveDateString(), out DateTime valid);
            DateTime.TryParse(certificate.GetExpirationDateString(), out DateTime expiry);

            {
                var sb = new StringBuilder();
                sb.Length = 0;

                var summary = new StringBuilder();

                // A certificate counts as self-signed when its subject and issuer strings are
                // equal, which holds for the certificates that CreateSelfSignedCertificate makes.
                if (certificate.Subject == certificate.Issuer) {
                    isValid = false;
                    summary.Append("Self signed certificate");
                    summary.Append(Environment.NewLine);
                }

                if (!nameValid) {
                    isValid = false;
                    summary.Append("Name is not valid or does not match server name");
                    summary.Append(Environment.NewLine);
                }

                if (hashChanged) {
                    isValid = false;
                    summary.Append("Certificate hash has changed");
                    summary.Append(Environment.NewLine);
                }

                if (expiry < DateTime.Now) {
                    isValid = false;
                    summary.Append("Expired");
                    summary.Append(Environment.NewLine);
                }

                // The Summary block appears only when at least one check failed. It lists one
                // reason per line.
                if (summary.Length > 0) {
                    sb.Append("Summary");
                    sb.Append(Environment.NewLine);
                    sb.Append(summary);
                    sb.Append(Environment.NewLine);
                }

                // Issuer and subject fields are printed only when they were found. Dates are
                // printed as day/month/year in the invariant culture.
                sb.Append("Issuer");
                sb.Append(Environment.NewLine);
                if (!string.IsNullOrEmpty(issuerOrganizationName)) {
                    sb.Append("Organization: ");
                    sb.Append(issuerOrganizationName);
                    sb.Append(Environment.NewLine);
                }
                if (!string.IsNullOrEmpty(issuerHostName)) {
                    sb.Append("Host: ");
                    sb.Append(issuerHostName);
                    sb.Append(Environment.NewLine);
                }
                if (!string.IsNullOrEmpty(issuerCountryName)) {
                    sb.Append("Country: ");
                    sb.Append(issuerCountryName);
                    sb.Append(Environment.NewLine);
                }
                sb.Append(Environment.NewLine);
                sb.Append("Subject");
                sb.Append(Environment.NewLine);
                if (!string.IsNullOrEmpty(subjectOrganizationName)) {
                    sb.Append("Organization: ");
                    sb.Append(subjectOrganizationName);
                    sb.Append(Environment.NewLine);
                }
                if (!string.IsNullOrEmpty(subjectHostname)) {
                    sb.Append("Host: ");
                    sb.Append(subjectHostname);
                    sb.Append(Environment.NewLine);
                }
                // Trims the trailing ", " that the extension loop leaves after the last DNS name.
                if (dnsnames.Length > 0) {
                    var names = dnsnames.ToString();
                    if (names.EndsWith(", ", StringComparison.Ordinal))
                        names = names.Substring(0, names.Length - 2);
                    sb.Append("Dns: ");
                    sb.Append(names);
                    sb.Append(Environment.NewLine);
                }
                if (!string.IsNullOrEmpty(subjectCountryName)) {
                    sb.Append("Country: ");
                    sb.Append(subjectCountryName);
                    sb.Append(Environment.NewLine);
                }

                sb.Append(Environment.NewLine);
                sb.Append("Valid from ");
                sb.Append(valid.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture));
                sb.Append(" to ");
                sb.Append(expiry.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture));

                sb.Append(Environment.NewLine);
                sb.Append(Environment.NewLine);
                sb.Append("SHA256 fingerprint:");
                sb.Append(Environment.NewLine);
                sb.Append(sha256Fingerprint);
                sb.Append(Environment.NewLine);
                sb.Append(Environment.NewLine);

                // The bubble-babble form is computed from the SHA-256 bytes. The later one is
                // computed from the SHA-1 certificate hash.
                if (hash != null) {
                    sb.Append("Bubble-babble:");
                    sb.Append(Environment.NewLine);
                    sb.Append(BubbleBabble.Convert(hash));
                    sb.Append(Environment.NewLine);
                    sb.Append(Environment.NewLine);
                }

                // The SHA-1 fingerprint in the report is in the same colon form that is compared
                // against Certificates.
                sb.Append("SHA1 fingerprint:");
                sb.Append(Environment.NewLine);
                sb.Append(sha1Fingerprint);

                sb.Append(Environment.NewLine);
                sb.Append(Environment.NewLine);
                sb.Append("Bubble-babble:");
                sb.Append(Environment.NewLine);
                sb.Append(BubbleBabble.Convert(certificate.GetCertHash()));

                return sb.ToString();

            }
        }

        /// <summary>
        /// Makes a certificate whose subject and issuer are the same name, with an enhanced key
        /// usage for server authentication, valid from now until expire. It is enrolled in the user
        /// context and returned with its private key, marked exportable.
        /// </summary>
        public static X509Certificate2 CreateSelfSignedCertificate(string subjectName, string subjectOrg, string subjectCountry, string subjectUnit, DateTime expire) {
            // create DN for subject and issuer
            var dn = new CERTENROLLLib.CX500DistinguishedName();
            // The values are joined into the DN without escaping, so a comma or '=' inside any
            // argument changes the parsed name.
            dn.Encode("CN=" + subjectName + ",O= " + subjectOrg + ",OU=" + subjectUnit + ",C=" + subjectCountry, CERTENROLLLib.X500NameFlags.XCN_CERT_NAME_STR_NONE);

            // create a new private key for the certificate
            var privateKey = new CERTENROLLLib.CX509PrivateKey {
                ProviderName = "Microsoft Base Cryptographic Provider v1.0",
                MachineContext = false,
                Length = 2048,
                KeySpec = CERTENROLLLib.X509KeySpec.XCN_AT_SIGNATURE,
                ExportPolicy = CERTENROLLLib.X509PrivateKeyExportFlags.XCN_NCRYPT_ALLOW_PLAINTEXT_EXPORT_FLAG
            };
            // Creates a 2048-bit signature key in the user context; the export policy allows it to
            // be exported into the PFX later on.
            privateKey.Create();

            // Use the stronger SHA512 hashing algorithm
            var hashobj = new CERTENROLLLib.CObjectId();
            hashobj.InitializeFromAlgorithmName(CERTENROLLLib.ObjectIdGroupId.XCN_CRYPT_HASH_ALG_OID_GROUP_ID,
                CERTENROLLLib.ObjectIdPublicKeyFlags.XCN_CRYPT_OID_INFO_PUBKEY_ANY,
                CERTENROLLLib.AlgorithmFlags.AlgorithmFlagsNone, "SHA512");

            // create extension for server authentication
            var hoid = new CERTENROLLLib.CObjectId();
            hoid.InitializeFromValue("1.3.6.1.5.5.7.3.1");

            // Add appropriate key usages to an extension.
            var oids = new CERTENROLLLib.CObjectIds();
            oids.Add(hoid);

            var extensions = new CERTENROLLLib.CX509ExtensionEnhancedKeyUsage();
            extensions.InitializeEncode(oids);

            // build the certificate request
            var certificate = new CERTENROLLLib.CX509CertificateRequestCertificate();
            // Binds the request to the new key in the user context, and the shared DN makes the
            // certificate its own issuer.
            certificate.InitializeFromPrivateKey(CERTENROLLLib.X509CertificateEnrollmentContext.ContextUser, privateKey, "");
            certificate.Subject = dn;
            certificate.Issuer = dn;
            certificate.NotBefore = DateTime.Now;
            certificate.NotAfter = expire;
            certificate.X509Extensions.Add((CERTENROLLLib.CX509Extension)extensions);
            certificate.HashAlgorithm = hashobj;
            certificate.Encode();

            // Create the actual certificate
            var enroll = new CERTENROLLLib.CX509Enrollment();
            enroll.InitializeFromRequest(certificate);
            enroll.CertificateFriendlyName = subjectName;
            var certdata = enroll.CreateRequest(CERTENROLLLib.EncodingType.XCN_CRYPT_STRING_BASE64);
            // Installs the request's own output as the response; the untrusted flag is needed
            // because no authority has signed it. The installed certificate is then exported as
            // base64 PFX with an empty password, decoded, and loaded with that same empty
            // password.
            enroll.InstallResponse(CERTENROLLLib.InstallResponseRestrictionFlags.AllowUntrustedCertificate, certdata,
                CERTENROLLLib.EncodingType.XCN_CRYPT_STRING_BASE64, "");

            // Return a C# certificate object
            return new X509Certificate2(Convert.FromBase64String(enroll.CreatePFX("", CERTENROLLLib.PFXExportOptions.PFXExportChainWithRoot, CERTENROLLLib.EncodingType.XCN_CRYPT_STRING_BASE64)), "", X509KeyStorageFlags.Exportable);
        }
    }
}
