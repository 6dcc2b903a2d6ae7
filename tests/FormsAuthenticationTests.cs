using System;
using System.IO;
using System.Linq;
using Xunit;

namespace telneno.Tests
{
    /// <summary>
    /// Job W1: the data that FormsAuthenticationStorage keeps in the forms authentication ticket of a page's cookie, in
    /// Mono's ASP.NET runtime.
    /// </summary>
    public class FormsAuthenticationTests
    {
        [Fact]
        public void Storage_KeepsTheDataOfTheTicketAcrossRequestsAndUsers()
        {
            string sFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(sFolder);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Web", "Storage.aspx"), Path.Combine(sFolder, "Storage.aspx"));
            WebHost oHost = WebHost.Create(sFolder);

            Func<string, string> fGet = sQuery => oHost.Get("Storage.aspx", sQuery);

            // without a ticket nothing is added
            fGet("key=Hub&value=KCH0");
            Assert.Equal("", fGet("key=Hub"));
            fGet("user=alice&key=Seat&value=3&keep=0");
            // the ticket's cookie is out of scripts' reach, on the configured path
            Assert.EndsWith("; path=/; HttpOnly", oHost.SetCookies.Last());
            fGet("key=Hub&value=KCH1");
            Assert.Equal("3", fGet("key=Seat"));
            Assert.Equal("KCH1", fGet("key=Hub"));
            fGet("user=bob&key=Seat&value=7&keep=1");
            Assert.Equal("7", fGet("key=Seat"));
            Assert.Equal("KCH1", fGet("key=Hub"));
            // a switch that does not keep the earlier data drops it
            fGet("user=carol&key=Seat&value=1&keep=0");
            Assert.Equal("", fGet("key=Hub"));
        }
    }
}
