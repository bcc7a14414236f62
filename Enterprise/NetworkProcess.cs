namespace Enterprise
{
    using System.Diagnostics;

    /// <summary>A process that can be started under another account (BackgroundProcess.Start with a credential).</summary>
    public class NetworkProcess : Process
    {
        public string ClearTextPassword
        {
            set { StartInfo.PasswordInClearText = value; }
        }
    }
}
