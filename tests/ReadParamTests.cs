/*
 * Checks how GlobalStatic.ReadParam turns the settings files beside the executable into static
 * fields. A present file gives its value, and a missing or unparsable one gives the default.
 * Parity and stop bits accept names and letters, and the settings window writes through to both
 * the files and the fields. The constructor and Dispose delete all fourteen files, so each test
 * starts from the defaults.
 */
using System;
using System.IO;
using RJCP.IO.Ports;
using Xunit;

namespace WeightScale.Tests
{
	public class ReadParamTests : IDisposable
	{
		private static readonly string[] files = { "port.config", "socketPort.config", "clientsocketPort.config", "ComPort.config", "vid.config", "baudrate.config", "databits.config", "parity.config", "stopbits.config", "separator.config", "autostart.config", "serialautostart.config", "socketautostart.config", "clientsocketautostart.config" };

		public ReadParamTests()
		{
			Helpers.DeleteSettingFiles(files);
		}

		public void Dispose()
		{
			Helpers.DeleteSettingFiles(files);
		}

		private static void Write(string name, string text)
		{
			File.WriteAllText(Helpers.SettingFile(name), text);
		}

		[Fact]
		public void EachSettingIsReadFromItsFile()
		{
			// The spaces around 9100 must not stop the number from being read.
			Write("port.config", " 9100 ");
			Write("socketPort.config", "50100");
			Write("clientsocketPort.config", "26100");
			Write("ComPort.config", "/tmp/port");
			Write("baudrate.config", "19200");
			Write("databits.config", "7");
			Write("parity.config", "E");
			Write("stopbits.config", "OnePointFive");
			// The file holds a backslash, r, a backslash and n; separator keeps that text, and
			// separatorUnescape turns it into a real CR LF.
			Write("separator.config", "\\r\\n");
			// Upper-case TRUE must still set the flag.
			Write("autostart.config", "TRUE");
			Write("serialautostart.config", "true");
			Write("socketautostart.config", "true");
			Write("clientsocketautostart.config", "true");

			GlobalStatic.ReadParam();

			Assert.Equal(9100, GlobalStatic.port);
			Assert.Equal("50100", GlobalStatic.socketPort);
			Assert.Equal("26100", GlobalStatic.clientsocketPort);
			Assert.Equal("/tmp/port", GlobalStatic.comPort);
			Assert.Equal(19200, GlobalStatic.baudrate);
			Assert.Equal(7, GlobalStatic.dataBits);
			Assert.Equal(Parity.Even, GlobalStatic.parity);
			Assert.Equal(StopBits.OnePointFive, GlobalStatic.stopBits);
			Assert.Equal("\\r\\n", GlobalStatic.separator);
			Assert.Equal("\r\n", GlobalStatic.separatorUnescape);
			Assert.True(GlobalStatic.autoStart && GlobalStatic.serialAutoStart && GlobalStatic.socketAutoStart && GlobalStatic.clientsocketAutoStart);
		}

		[Fact]
		public void MissingFilesGiveTheDefaults()
		{
			GlobalStatic.ReadParam();

			Assert.Equal(9000, GlobalStatic.port);
			Assert.Equal("50000", GlobalStatic.socketPort);
			Assert.Equal("26023", GlobalStatic.clientsocketPort);
			Assert.Equal(9600, GlobalStatic.baudrate);
			Assert.Equal(8, GlobalStatic.dataBits);
			Assert.Equal(Parity.None, GlobalStatic.parity);
			Assert.Equal(StopBits.One, GlobalStatic.stopBits);
			Assert.Equal("", GlobalStatic.separator);
			Assert.False(GlobalStatic.autoStart || GlobalStatic.serialAutoStart || GlobalStatic.socketAutoStart || GlobalStatic.clientsocketAutoStart);
		}

		[Fact]
		public void BadTextFallsBackToTheDefault()
		{
			// Each text here is unparsable for its setting and must leave the same value as a
			// missing file.
			Write("port.config", "90x0");
			Write("socketPort.config", " \r\n");
			Write("baudrate.config", "99999999999");
			Write("databits.config", "   ");
			Write("parity.config", "even\r\n");
			// "1.5" must fall back to One, although the name OnePointFive is accepted.
			Write("stopbits.config", "1.5");
			// A trailing line break must leave the flag false, even though the spaces around the
			// port number above were accepted.
			Write("autostart.config", "true\r\n");

			GlobalStatic.ReadParam();

			Assert.Equal(9000, GlobalStatic.port);
			Assert.Equal("50000", GlobalStatic.socketPort);
			Assert.Equal(9600, GlobalStatic.baudrate);
			Assert.Equal(8, GlobalStatic.dataBits);
			Assert.Equal(Parity.None, GlobalStatic.parity);
			Assert.Equal(StopBits.One, GlobalStatic.stopBits);
			Assert.False(GlobalStatic.autoStart);
		}

		[Fact]
		public void ParityAndStopBitsTakeNamesAndLetters()
		{
			// Each row is parity text, stop-bits text, the expected parity name and the expected
			// stop-bits name. The rows mix upper and lower case, single letters and full names.
			string[,] cases = { { "n", "N", "None", "One" }, { "O", "o", "Odd", "OnePointFive" }, { "mark", "two", "Mark", "Two" }, { "s", "e", "Space", "Two" } };
			for (int i = 0; i < cases.GetLength(0); i++)
			{
				Write("parity.config", cases[i, 0]);
				Write("stopbits.config", cases[i, 1]);
				GlobalStatic.ReadParam();
				Assert.Equal(cases[i, 2], GlobalStatic.parity.ToString());
				Assert.Equal(cases[i, 3], GlobalStatic.stopBits.ToString());
			}
		}

		[Fact]
		public void SettingsWindowSavesEachBoxToItsFile()
		{
			var form = new Form1();
			form.Show();
			// Index 0 is port.config, 3 is ComPort.config and 7 is parity.config, by the order of
			// Form1's settingFiles.
			form.settingBoxes[0].Text = "9200";
			form.settingBoxes[3].Text = "/tmp/other";
			form.settingBoxes[7].Text = "Odd";
			// Saving writes every box and rereads the files, so the new values reach the fields at
			// once. Boxes that were not edited keep the values that Load put in them when the form
			// was shown.
			form.cmdsave.PerformClick();
			form.Close();

			Assert.Equal("9200", File.ReadAllText(Helpers.SettingFile("port.config")));
			Assert.Equal(9200, GlobalStatic.port);
			Assert.Equal("/tmp/other", GlobalStatic.comPort);
			Assert.Equal(Parity.Odd, GlobalStatic.parity);
		}
	}
}
