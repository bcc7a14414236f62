/*
 * Checks the configurator's start-up self-check literal, read from its Program.cs by regex:
 * decrypting it twice gives the expected sentence only with the keys in the right order. Also
 * checks that a WebSocketAuthorizationRequest encrypted as a string or as bytes is read back by a
 * fresh instance.
 */
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Syvolio.HomeDJ.Configuration;
using Syvolio.HomeDJ.ServiceModel.RelayContracts;
using Xunit;

namespace Configuration.Tests;

public class CryptoTests
{
    const string Sentence = "Developed by Sam Example";

    // The literal the configurator checks at start (017 DJ_Configurator/Program.cs), read from its source.
    static string SelfCheckLiteral()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        // Walks up parent folders until one contains the configurator project. If none does,
        // Parent becomes null at the root and the next iteration throws.
        while (!Directory.Exists(Path.Combine(dir.FullName, "Syvolio.HomeDJ.Configurator")))
            dir = dir.Parent!;
        string source = File.ReadAllText(Path.Combine(dir.FullName, "Syvolio.HomeDJ.Configurator", "Program.cs"));
        // Takes the first quoted value assigned to code; if nothing matches, the result is an
        // empty string.
        return Regex.Match(source, "String code = \"([^\"]+)\"").Groups[1].Value;
    }

    // The check's own sequence: Crypto(Sec2+Sec1) over Crypto(Sec1+Sec2).
    static string? SelfCheck(string innerKey, string outerKey, string code)
    {
        try
        {
            // The outer key decrypts first, and its output is the input for the inner key.
            return new Crypto(innerKey).DecryptFromBase64(new Crypto(outerKey).DecryptFromBase64(code));
        }
        catch (Exception ex) when (ex is CryptographicException or FormatException)
        {
            return null;
        }
    }

    [Fact]
    public void ConfiguratorSelfCheckLiteralDecryptsOnlyUnderThisBuildsKeys()
    {
        string code = SelfCheckLiteral();

        Assert.Equal(Sentence, SelfCheck(Class1.Sec2 + Class1.Sec1, Class1.Sec1 + Class1.Sec2, code));
        // The same two parts in swapped order must not decrypt to the sentence.
        Assert.NotEqual(Sentence, SelfCheck(Class1.Sec1 + Class1.Sec2, Class1.Sec1 + Class1.Sec2, code));
        Assert.NotEqual(Sentence, SelfCheck(Class1.Sec2 + Class1.Sec1, Class1.SecStream, code));
    }

    [Fact]
    public void StringAndBytesEncryptedByOneCryptoAreReadByAnotherOfTheSameKey()
    {
        var request = new WebSocketAuthorizationRequest { Token = Guid.NewGuid(), RequestTime = DateTime.UtcNow };

        // A new, empty instance decrypts both forms, so nothing beyond the shared key passes
        // between instances.
        Assert.Equal(request.Token, new WebSocketAuthorizationRequest().Decrypt(request.Encrypt()).Token);
        Assert.Equal(request.Token, new WebSocketAuthorizationRequest().Decrypt(request.EncryptToByte()).Token);
    }
}
