using System;

namespace Syvolio.HomeDJ.Client.UnEncrypted
{
    public static class ExceptionExt
    {
        /// <summary>The exception's type name, as the server's ExceptionFactory expects it.</summary>
        public static string GetName(this Exception ex)
        {
            return ex.GetType().Name;
        }
    }
}
