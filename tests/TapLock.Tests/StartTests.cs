/*
 * Starts a PhoneHost process for each test. The tests check the first screen, the music prompt and
 * closing. They also check the request sent through the proxy at start, and navigation to the
 * About page and the links.
 */
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Xunit;

namespace TapLock.Tests
{
	// Start, the music prompt, closing, the statistics hit, the About page and the links
	public class StartTests
	{
		[Fact]
		public void StartsOnMainPageInTheEnterState()
		{
			using (var phone = new Phone())
			{
				var screen = phone.WaitFor("MainPage");
				Assert.Contains("请输入六次点击的组合", screen);
				Assert.Contains("[Lock4] 锁", screen);
				Assert.Contains("slider 580", screen);
				// Start leaves exactly one alarm.mp3 in the phone's temporary storage.
				Assert.Single(Directory.GetFiles(phone.Storage, "alarm.mp3", SearchOption.AllDirectories));
			}
		}

		[Fact]
		public void MusicPlayingAsksToStopIt()
		{
			using (var phone = new Phone(args: "--music"))
			{
				phone.WaitFor("停止音乐播放吗?");
				phone.Send("cancel");
				// Cancel makes the app throw. PhoneHost's Main catches the exception that ends the
				// dispatcher loop, prints its type name and returns 1.
				Assert.Equal(1, phone.Close());
				Assert.Contains("TapLock.ApplicationExitException", phone.Output);
			}
			using (var phone = new Phone(args: "--music"))
			{
				phone.WaitFor("停止音乐播放吗?");
				phone.Send("ok");
				phone.WaitFor("请输入六次点击的组合");
			}
		}

		[Fact]
		public void BackInTheEnterStateClosesTheApp()
		{
			using (var phone = new Phone())
			{
				phone.Send("back");
				Assert.Equal(0, phone.Close());
				// The Closing handler that Start attaches prints closed; with no empty line after
				// it, Output takes it from the unfinished screen.
				Assert.EndsWith("closed\n", phone.Output);
			}
		}

		[Fact]
		public void StartSendsItsStatisticsHit()
		{
			// Skipped where no network interface is up.
			if (!NetworkInterface.GetIsNetworkAvailable()) return;
			// Port 0 lets the system choose a free port; LocalEndpoint then carries that port into
			// the proxy address.
			var proxy = new TcpListener(IPAddress.Loopback, 0);
			proxy.Start();
			using (var phone = new Phone("http://" + proxy.LocalEndpoint))
			using (var client = proxy.AcceptTcpClient())
			{
				var request = new StreamReader(client.GetStream());
				// A request sent through a proxy names the absolute URI in its request line.
				Assert.Equal("GET http://bit.ly/taplock11_home HTTP/1.1", request.ReadLine());
				string header;
				// Skips headers until User-Agent or the blank line that ends them.
				while ((header = request.ReadLine()) != "" && !header.StartsWith("User-Agent")) { }
				Assert.Equal("User-Agent: Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; Trident/5.0; TapLock 1.0)", header);
			}
			proxy.Stop();
		}

		[Fact]
		public void AboutOpensTheAboutPageAndBackReturns()
		{
			using (var phone = new Phone())
				// twice: coming back loads MainPage again
				for (var i = 0; i < 2; i++)
				{
					phone.Send("tap About");
					phone.WaitFor("AboutPage");
					phone.Send("back");
					phone.WaitFor("MainPage");
				}
		}

		[Fact]
		public void LinksOpenWhatTheyName()
		{
			using (var phone = new Phone())
			{
				phone.Send("tap Support");
				phone.WaitFor("browser: http://www.vendor.example/TapLock.htm");
				phone.Send("tap Twitter");
				phone.WaitFor("browser: http://social.example/supportapp/");
				phone.Send("tap Review");
				phone.WaitFor("marketplace review");
			}
		}
	}
}
