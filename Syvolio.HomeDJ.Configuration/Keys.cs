namespace Syvolio.HomeDJ.Configuration
{
    /// <summary>
    /// Shared keys of this build (Crypto key strings) and the product version it reports.
    /// </summary>
    public static class Class1
    {
        public const string Sec1 = "3GYZA222S1Xdlg9fDOAZwIoY";
        public const string Sec2 = "eHAKlOXbTv7rRrd5FzooMEix";
        public const string SecStream = "FYwimqIygglEgFov0jkVf3Bk";
        public const string Version = "9.1.0.0";
    }
}
