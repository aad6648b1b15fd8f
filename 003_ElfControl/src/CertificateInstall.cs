namespace ElfControl
{
    public static class CertificateInstall
    {
        /// <summary>
        /// The certificate this installed is not part of the sources, so there is nothing to install.
        /// </summary>
        public static void Install()
        {
        }
    }
}
