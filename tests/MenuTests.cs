/*
 * Exercises the tray menu and the logon entry. Each autostart item must toggle a "true" or "false"
 * file that ReadParam turns into its flag. The logon entry must move between absent, disabled and
 * enabled. A wait form must close before it has a window, and the menu must list its items in
 * order. Dispose deletes the autostart files after each test so no flag carries over.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace WeightScale.Tests
{
	public class MenuTests : IDisposable
	{
		/// <summary>
		/// Same order as items and flags in the autostart test, which match them by index.
		/// </summary>
		private static readonly string[] files = { "autostart.config", "serialautostart.config", "socketautostart.config", "clientsocketautostart.config" };

		public void Dispose()
		{
			Helpers.DeleteSettingFiles(files);
		}

		[Fact]
		public void AutostartItemsWriteTheFlagThatReadParamReads()
		{
			MenuItem[] items = { MyMenu.autoStartMenuItem, MyMenu.serialAutoStartMenuItem, MyMenu.socketAutoStartMenuItem, MyMenu.clientsocketAutoStartMenuItem };
			Func<bool>[] flags = { () => GlobalStatic.autoStart, () => GlobalStatic.serialAutoStart, () => GlobalStatic.socketAutoStart, () => GlobalStatic.clientsocketAutoStart };
			// Deleting the files and rereading makes every flag start false, so the first click
			// turns each one on.
			Helpers.DeleteSettingFiles(files);
			GlobalStatic.ReadParam();
			MyMenu.Set();
			for (int i = 0; i < items.Length; i++)
			{
				items[i].PerformClick();
				Assert.Equal("true", File.ReadAllText(Helpers.SettingFile(files[i])));
				// The mark is taken from the flag when the menu is built and before each menu shows.
				MyMenu.Set();
				Assert.True(items[i].Checked);
				MyMenu.RefreshItems();
				Assert.True(items[i].Checked);
				GlobalStatic.ReadParam();
				Assert.True(flags[i]());

				items[i].PerformClick();
				Assert.Equal("false", File.ReadAllText(Helpers.SettingFile(files[i])));
				MyMenu.RefreshItems();
				Assert.False(items[i].Checked);
				GlobalStatic.ReadParam();
				Assert.False(flags[i]());
			}
		}

		[Fact]
		public void LogonEntryIsCreatedDisabledThenEnabledAndDisabled()
		{
			// A name of its own keeps this test away from the program's own logon entry.
			Program.taskName = "LogonEntryTest";
			Assert.False(Program.CheckEnableScheduledTask());
			Program.CreateTask(false);
			Assert.False(Program.CheckEnableScheduledTask());
			Program.EnableScheduledTask(false);
			Assert.True(Program.CheckEnableScheduledTask());
			Program.DisableScheduledTask(false);
			Assert.False(Program.CheckEnableScheduledTask());

			// Enabling with no entry creates one already enabled.
			Program.taskName = "LogonEntryTest2";
			Program.EnableScheduledTask(false);
			Assert.True(Program.CheckEnableScheduledTask());
		}

		[Fact]
		public void RegisterDialogsWaitFormClosesBeforeItsWindowExists()
		{
			// The state between the wait thread's new WaitForm() and the window that ShowDialog makes.
			var waitForm = new WaitFormFunc();
			// Reflection sets the private wait field to a form whose window was never created, and
			// Close must then return without throwing.
			typeof(WaitFormFunc).GetField("wait", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(waitForm, new WaitForm());
			waitForm.Close();
		}

		[Fact]
		public void MenuHoldsTheItemsInOrderAndOffersRegisterOnly()
		{
			MyMenu.Set();
			string[] captions = { "关于", "设置", "HTTP端口", "WebSocket端口", "客户端WebSocket端口", "串口", "退出" };
			for (int i = 0; i < captions.Length; i++)
			{
				Assert.Equal(captions[i], MyMenu.contextMenu.MenuItems[i].Text);
			}
			Assert.True(MyMenu.registerMenuItem.Enabled);
			Assert.False(MyMenu.unRegisterMenuItem.Enabled);
		}
	}
}
