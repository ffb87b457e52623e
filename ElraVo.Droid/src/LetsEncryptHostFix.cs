using System;
using System.Collections.Generic;
using System.Net.Http;
using Android.Content.Res;
using Java.Interop;
using Javax.Net.Ssl;
using Java.Security.Cert;

[assembly: Xamarin.Forms.Dependency(typeof(ElraVo.Droid.LetsEncryptHostFix))]
namespace ElraVo.Droid
{
    public class LetsEncryptHostFix: ILetsEncryptHostFix
    {

        public HttpClientHandler CreateHttpClientHandler()
        {
            //The standard android client doesn't allow/host connecting over an SslStream to a host with an new/ unknown/ untrusted Android cert.
            //Instead, we need to use an AndroidClientHandler and tell it we trust some of Let's Encrypt's chain, which we do.

            //Default TrustedCerts are not public, but we do have access to the default SslSocketFactory's trusted certs, which is ok.
            var handler = new Xamarin.Android.Net.AndroidClientHandler();
            // Setting any trusted list replaces the handler's default trust, so the platform roots
            // are copied in first.
            if (handler.TrustedCerts == null) handler.TrustedCerts = new List<Certificate>();

            foreach (var cert in GetPlatformTrustedCerts())
            {
                handler.TrustedCerts.Add(cert);
            }
            // The bundled root is added on top of the platform roots, so hosts chained to it
            // validate even where the device store lacks it.
            var newCert = GetNewProdCert();

            if (newCert != null)
            {
                handler.TrustedCerts.Add(newCert);
            }

            return handler;
        }

        private X509Certificate GetNewProdCert()
        {
            // Yields null when there is no activity or asset manager, and the certificate is then
            // simply not added.
            using (var inputStream = MainActivity.Instance?.Assets?.Open("ISRG_Root_X1.cer"))
            {
                return CertificateFactory.GetInstance("X.509")?.GenerateCertificate(inputStream) as X509Certificate;
            }
        }

        private X509Certificate[] GetPlatformTrustedCerts()
        {
            var trustManagerFactory = TrustManagerFactory.GetInstance(TrustManagerFactory.DefaultAlgorithm);
            // A null KeyStore makes the factory load the platform's default CA store.
            trustManagerFactory?.Init((Java.Security.KeyStore)null); //loads default CA certs
            var trustManagers = trustManagerFactory?.GetTrustManagers();
            if (trustManagers == null || trustManagers.Length == 0)
            {
                System.Console.WriteLine($"{nameof(LetsEncryptHostFix)}: Unexpected default trust managers");
                return Array.Empty<X509Certificate>();
            }

            // Only the first trust manager's issuers are used; on Android it is the X509 one.
            var firstTrustManager = trustManagers[0].JavaCast<IX509TrustManager>();
            X509Certificate[] systemCerts = firstTrustManager?.GetAcceptedIssuers();
            // An empty array means only the bundled root, if any, is trusted.
            return systemCerts ?? Array.Empty<X509Certificate>();
        }
    }
}
