using System;
using System.IO;
using Xunit;
using DalvoDex.player.data;
using DalvoDex.player.utils;

namespace DalvoDex.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void IniRoundTrip()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "a.ini");
            WinApiUtils.WritePrivateProfileString("port", "main", "123", file);
            Assert.Equal(123, WinApiUtils.GetPrivateProfileInt("port", "main", 5, file));
        }
    }
}
