/*
 * Checks the Encrypt helpers against .NET's own MD5 and Base64 and against fixed digests.
 */
using System;
using System.IO;
using System.Text;
using DalviRia;
using Xunit;

// SqliteHelp keeps one static connection, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class EncryptTests
{
    [Fact]
    public void MDStringMatchesTheStandardDigestForEveryLength()
    {
        // Lengths 0 to 130 cover every padding case: MD5 needs an extra block once a message's
        // length mod 64 reaches 56, as at 56 and 120.
        for (int n = 0; n <= 130; n++)
        {
            string text = new string('a', n);
            // Convert gives upper-case hex, which is lowered to match MDString.
            string expected = Convert.ToHexString(System.Security.Cryptography.MD5.HashData(Encoding.ASCII.GetBytes(text))).ToLower();
            Assert.Equal(expected, Encrypt.MD5.MDString(text));
        }
    }

    [Fact]
    public void MDFileHashesTheFileContents()
    {
        string file = Path.GetTempFileName();
        File.WriteAllText(file, "message digest");
        // The digest depends only on the contents, so the random temp name doesn't matter.
        Assert.Equal("f96b697d7cb7938d525a2f31aaf161d0", Encrypt.MD5.MDFile(file));
        File.Delete(file);
    }

    [Fact]
    public void TestSuiteListsOneVectorALine()
    {
        // Empty entries are dropped, so a trailing line break doesn't count as a vector.
        string[] lines = Encrypt.MD5.TestSuite().Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal(7, lines.Length);
        Assert.Equal("MD5 () = d41d8cd98f00b204e9800998ecf8427e", lines[0]);
        Assert.Equal("MD5 (abc) = 900150983cd24fb0d6963f7d28e17f72", lines[2]);
        Assert.Equal("MD5 (12345678901234567890123456789012345678901234567890123456789012345678901234567890) = 57edf4a22be3c955ac49da2e2107b67a", lines[6]);
    }

    [Fact]
    public void Base64RoundTripsUtf8AndRefusesBadInput()
    {
        // Characters of two and three UTF-8 bytes check that text is turned into UTF-8 before
        // Base64.
        string text = "Größe 下载 ✓";
        Assert.Equal(Convert.ToBase64String(Encoding.UTF8.GetBytes(text)), Encrypt.Base64.encodeBase64String(text));
        Assert.Equal(text, Encrypt.Base64.decodeBase64String(Encrypt.Base64.encodeBase64String(text)));
        Assert.Throws<FormatException>(() => Encrypt.Base64.decodeBase64String("not base64!"));
    }
}
