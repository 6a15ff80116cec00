/*
 * Drives the HTTP listener through the tray menu and directly. It checks each route's answer, that
 * stopping closes the port, and how GetLastPart picks the last non-empty piece of a reading.
 */
using System.Net;
using Xunit;

namespace WeightScale.Tests
{
	public class HttpListenerTests
	{
		[Fact]
		public void RoutesAnswerAfterStartAndNothingAfterStop()
		{
			MyMenu.Set();
			// A port that FreePort has just found unused keeps this test off any port already
			// taken.
			GlobalStatic.port = Helpers.FreePort();
			GlobalStatic.readserialdata = "ST,GS,+12.50kg";
			GlobalStatic.separatorUnescape = ",";
			string root = "http://localhost:" + GlobalStatic.port + "/";
			var web = new WebClient();

			MyMenu.startMenuItem.PerformClick();
			Assert.False(MyMenu.startMenuItem.Enabled);
			Assert.Equal("welcome to weightscale httplistener", web.DownloadString(root + "welcome"));
			// With separator "," the reading splits into ST, GS and +12.50kg, and GetLastValue
			// answers the last part.
			Assert.Equal("+12.50kg", web.DownloadString(root + "GetLastValue"));
			Assert.Equal("ST,GS,+12.50kg", web.DownloadString(root + "GetRealTime"));
			string help = web.DownloadString(root + "anything");
			Assert.StartsWith(GlobalStatic.welcome, help);
			Assert.Contains(root + "GetRealTime", help);

			MyMenu.stopMenuItem.PerformClick();
			Assert.True(MyMenu.startMenuItem.Enabled);
			// Once stopped nothing listens on the port, so the request fails.
			Assert.Throws<WebException>(() => web.DownloadString(root + "welcome"));
		}

		[Fact]
		public void GetLastValueAnswersEmptyBeforeAnyReading()
		{
			GlobalStatic.port = Helpers.FreePort();
			GlobalStatic.readserialdata = "";
			GlobalStatic.myHttpListener.Start(false);
			try
			{
				Assert.Equal("", new WebClient().DownloadString("http://localhost:" + GlobalStatic.port + "/GetLastValue"));
			}
			finally
			{
				GlobalStatic.myHttpListener.Stop(false);
			}
		}

		/// <summary>
		/// The last case is all separators, so no part is non-empty and the result is empty.
		/// </summary>
		[Theory]
		[InlineData("1.5kg\r\n2.5kg\r\n", "\r\n", "2.5kg")]
		[InlineData("+12.50kg", ",", "+12.50kg")]
		[InlineData(",,,", ",", "")]
		public void GetLastPartTakesTheLastNonEmptyPart(string text, string separator, string expected)
		{
			Assert.Equal(expected, MyHttpListener.GetLastPart(text, separator));
		}
	}
}
