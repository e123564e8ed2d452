/*
 * Runs each social test against its own GameServer process, started in the constructor. The game
 * finds that process through the GAME_SERVER_HOST and GAME_SERVER_PORT environment variables. A
 * background thread copies the process's standard output into a locked list, and ServerLog returns
 * a snapshot of it for assertions. Tests sign in through the options or map window, then check UI
 * labels, Server.Instance state, the server log and the recorded VkApi calls. Dispose kills the
 * process before the base cleanup.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using CyroNor.Social;
using CyroNor.TapOdyssey;
using com.playGenesis.VkUnityPlugin;
using UnityEngine;
using Xunit;

/// <summary>Jobs 32-35: social login, the game server, map friends, invite; against the VK and game server stand-ins.</summary>
public class SocialTests : GameTest
{
	/// <summary>
	/// One process per test, since xUnit constructs a new class instance for each test method.
	/// </summary>
	readonly Process mServer;
	/// <summary>
	/// Each line the server writes to standard output, appended by the reader thread; access is
	/// guarded by locking on the list itself.
	/// </summary>
	readonly List<string> mServerLog = new List<string>();

	/// <summary>Starts the game server stand-in on a free loopback port and points the game at it.</summary>
	public SocialTests()
	{
		// Uses the host from DOTNET_HOST_PATH when it is set, otherwise dotnet on the PATH.
		// Redirecting output, which needs UseShellExecute false, lets the port be read back.
		var info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
		info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "GameServer.dll"));
		// The chosen port is not known in advance; it is parsed from the first output line below.
		info.ArgumentList.Add("0");
		mServer = Process.Start(info);
		// The reader loop ends when ReadLine returns null at end of stream; as a background
		// thread, it cannot keep the test run alive.
		new Thread(() => { string line; while ((line = mServer.StandardOutput.ReadLine()) != null) lock (mServerLog) mServerLog.Add(line); }) { IsBackground = true }.Start();
		// Waits up to 200 times 50 ms, 10 seconds in all, for the first line; if none arrives,
		// ServerLog[0] below throws.
		for (int i = 0; i < 200 && ServerLog.Length == 0; i++)
			Thread.Sleep(50);
		Environment.SetEnvironmentVariable("GAME_SERVER_HOST", "127.0.0.1");
		Environment.SetEnvironmentVariable("GAME_SERVER_PORT", Regex.Match(ServerLog[0], @":(\d+)").Groups[1].Value);
	}

	/// <summary>
	/// Copies the list under the lock so callers can enumerate the result while the reader keeps
	/// adding lines.
	/// </summary>
	string[] ServerLog { get { lock (mServerLog) return mServerLog.ToArray(); } }

	public override void Dispose()
	{
		// WaitForExit after Kill makes sure the process is gone before the base cleanup runs.
		mServer.Kill();
		mServer.WaitForExit();
		base.Dispose();
	}

	/// <summary>Signs in from the options window and runs until the server has answered.</summary>
	void SocialLogin()
	{
		// The 2-second wait covers the server round trips that sign-in makes.
		Play("press ShowOptions", "press OnBtnSocialLogin", "wait 2");
	}

	[Fact]
	public void LoginFromOptionsRegistersStoresTheLevelShowsTheNameAndLogoutClearsIt()
	{
		StartGame();
		// Moving to stage 4 before signing in makes the stored level 4, which the attr.set check
		// below expects.
		Game.ChangeStage(4, true, true);
		SocialLogin();
		var options = UnityEngine.Object.FindObjectOfType<OptionsWindow>();
		Assert.Equal("Ivan Localov", options.labelPlayerName.text);
		Assert.True(options.panelUserInfo.activeSelf && !options.panelSocialLogin.activeSelf);
		Assert.NotNull(options.imageAvatar.image.sprite);
		Assert.True(Server.Instance.LoggedIn);
		string[] log = ServerLog;
		// Each log line holds a request and its answer, so these checks need the request type and
		// an ok error code on the same line.
		Assert.Contains(log, l => l.Contains("\"type\":\"user.register\",\"name\":\"$VK$100001\"") && l.Contains("\"errorCode\":\"ok\""));
		Assert.Contains(log, l => l.Contains("\"type\":\"user.login\"") && l.Contains("\"errorCode\":\"ok\""));
		Assert.Contains(log, l => l.Contains("{\"type\":\"kit/attr.set\",\"key\":\"level\",\"val\":4} -> {\"type\":\"kit/attr.set\",\"errorCode\":\"ok\"}"));

		// The next start logs in again without registering.
		Restart();
		// Two seconds pass with no presses, so the login after restart must happen on its own.
		Engine.Run(2f);
		Assert.True(Server.Instance.LoggedIn);
		// Exactly one register line across both starts.
		Assert.Single(ServerLog, l => l.Contains("user.register"));

		Play("press ShowOptions", "press OnBtnSocialLogout", "wait 0.5");
		options = UnityEngine.Object.FindObjectOfType<OptionsWindow>();
		Assert.True(options.panelSocialLogin.activeSelf && !options.panelUserInfo.activeSelf);
		Assert.False(Server.Instance.LoggedIn || SocialNetwork.Initialized);
		Assert.False(PlayerPrefs.HasKey("com.cyronor.tapodyssey.LoginNetwork"));
		Assert.Contains(ServerLog, l => l.Contains("{\"type\":\"common/user.logout\"}"));

		// Logging in again connects and stores the level once.
		int stored = ServerLog.Count(l => l.Contains("kit/attr.set"));
		Play("press OnBtnSocialLogin", "wait 2");
		Assert.Equal(stored + 1, ServerLog.Count(l => l.Contains("kit/attr.set")));
	}

	[Fact]
	public void LoginFromTheMapPlacesFriendsAtTheirLevels()
	{
		StartGame();
		// Once opened, the options window asks for the profile too: both answers place each friend once.
		Play("press ShowOptions", "press CloseWindow", "press ShowMap", "wait 0.5");
		var map = UnityEngine.Object.FindObjectOfType<MapWindow>();
		var social = map.GetComponent<MapWindowSocialController>();
		Assert.True(social.panelLogin.activeSelf);
		Play("press OnButonLoginPressed", "wait 2");
		Assert.Equal("Ivan", social.labelPlayerName.text);
		Assert.NotNull(social.imageAvatar.sprite);
		var friends = map.GetComponentsInChildren<MapWindowFriendItem>();
		// Friend items are compared in child order, and each one's y position must match the map's
		// y for that friend's level to 3 decimal places.
		Assert.Equal(new[] { "Anna", "Pyotr" }, friends.Select(f => f.labelName.text));
		Assert.Equal(map.CalculateYForLevel(7), friends[0].transform.position.y, 3);
		Assert.Equal(map.CalculateYForLevel(12), friends[1].transform.position.y, 3);
	}

	[Fact]
	public void AfterAPrestigeTheLevelStillReachesTheServerAndTheMapShowsFriends()
	{
		StartGame();
		// Reaches stage 11 and signs in, then prestiges; after 20 seconds of holding, the log must
		// show level 2 being stored.
		Game.ChangeStage(11, true, true);
		SocialLogin();
		Play("press CloseWindow", "press ShowHideUpgradePanel", "wait 1", "press UnlocksTabButton", "press Prestige", "press PrestigeRestart", "wait 1");
		Play("hold 20", "press ShowMap", "wait 1");
		Assert.Contains(ServerLog, l => l.StartsWith("[GameServer] {\"type\":\"kit/attr.set\",\"key\":\"level\",\"val\":2}"));
		// The map must still hold exactly two friend items after the prestige.
		Assert.Equal(2, UnityEngine.Object.FindObjectOfType<MapWindow>().GetComponentsInChildren<MapWindowFriendItem>().Length);
	}

	[Fact]
	public void InviteWindowListsInvitableFriendsAndSendsAnInvite()
	{
		StartGame();
		SocialLogin();
		Play("press CloseWindow", "press ShowMap", "press OnBtnInvitePressed", "wait 0.5");
		var rows = MITUI.instance.inviteWindow.GetComponentsInChildren<InviteWindowItem>();
		// Each name spans two lines, with a newline between the first and last name.
		Assert.Equal(new[] { "Maria\nZvezdina", "Oleg\nKrylov", "Olga\nNebesnaya" }, rows.Select(r => r.labelName.text));
		Assert.True(rows.All(r => r.imageAvatar.image.sprite != null && r.imageAvatar.image.gameObject.activeSelf));

		// Presses the first instantiated row; afterwards that row is the one marked Sent, and the
		// request goes to user_id 100004.
		Play("press InviteWindowItem(Clone)");
		Engine.Run(0.5f);
		Assert.Contains(VkApi.Calls, c => c.StartsWith("apps.sendRequest?user_id=100004&") && c.Contains("type=invite"));
		// Only the pressed row changes: it reads Sent and its button is disabled, while the next
		// row still offers Invite.
		Assert.Equal("Sent", rows[0].labelInvite.textfield.text);
		Assert.False(rows[0].GetComponent<UnityEngine.UI.Button>().interactable);
		Assert.Equal("Invite", rows[1].labelInvite.textfield.text);
	}
}
