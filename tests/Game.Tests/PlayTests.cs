/*
 * Runs the real game scenes through GameTest and checks the first play loop: which balance config
 * wins at start (bundled, cached or served), enemy spawning and flight, firing by tap and hold,
 * steering by drag, kills that pay and advance stages, location transitions and boss fights. Tests
 * drive the game with Player commands and Engine.Run and read the results back from the singletons
 * MITGameController, MITPlayer, MITUI and MITSpawner. Restart checks what a second start on the
 * same data folder brings back.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using CyroNor.Utils;
using UnityEngine;
using Xunit;

/// <summary>Jobs 1-5: start, fire, steer, kill and earn, boss; and the rules they rest on.</summary>
public class PlayTests : GameTest
{
	static string Bundled { get { return File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "gameparams.cfg")); } }

	static string WithVersion(int version, string moveSpeed)
	{
		// Relies on the bundled text holding the exact lines "version = 1" and "moveSpeed = 10"
		// with "\n" endings; if either is written differently, Replace changes nothing and the
		// config keeps its bundled values.
		return Bundled.Replace("version = 1\n", "version = " + version + "\n").Replace("moveSpeed = 10\n", "moveSpeed = " + moveSpeed + "\n");
	}

	/// <summary>At least the first count spawns came, each one spawn interval after the one before.</summary>
	static void AssertSpawnedOneIntervalApart(System.Collections.Generic.List<float> spawns, int count)
	{
		// With a spawn interval of 2 s, each gap between consecutive spawn times must lie between
		// 1.9 and 2.1 s; only the gaps among the first count spawns are checked, and later spawns
		// may follow.
		Assert.True(spawns.Count >= count);
		for (int i = 1; i < count; i++)
			Assert.InRange(spawns[i] - spawns[i - 1], MITSpawner.instance.timeBetweenSpawns - 0.1f, MITSpawner.instance.timeBetweenSpawns + 0.1f);
	}

	[Fact]
	public void StartLoadsBundledConfigAndStringsAndEnemiesFly()
	{
		var spawns = new System.Collections.Generic.List<float>();
		// The handler is attached after the scene is loaded but before any frame runs, so the time
		// of the very first spawn is recorded.
		StartGame(beforeFirstFrame: () => MITGameController.EnemySpawnEvent += e => spawns.Add(Time.time));
		Assert.Equal("1", GameConfigReader.BalanceVersion.Trim());
		Assert.Equal("en", LocaleManager.GetString("STRINGS_LOADED_LOCALE"));
		Assert.Equal(1, MITGameController.CurrentStage.num);
		Assert.All(MITGameController.CurrentStage.enemies, e => Assert.NotEmpty(e.enemyHealth)); // the last mob too
		Engine.Run(4f);
		var enemy = Game.enemies.First();
		// Distance along y between the enemy and the player; a second later it must be smaller, so
		// the enemy closes in.
		float y = enemy.transform.position.y - MITPlayer.instance.transform.position.y;
		Engine.Run(1f);
		Assert.True(enemy.transform.position.y - MITPlayer.instance.transform.position.y < y);

		// A wave sends its spawn count of enemies one spawn interval apart.
		Engine.Run(2f);
		AssertSpawnedOneIntervalApart(spawns, MITSpawner.instance.waves[0].spawnCount);
	}

	[Fact]
	public void NewerServerConfigWinsAndIsRemembered()
	{
		var listener = new HttpListener();
		// Next(20000) gives 0 to 19999, so the port falls in 20000 to 39999.
		int port = 20000 + new System.Random().Next(20000);
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		var server = new Thread(() =>
		{
			try
			{
				while (listener.IsListening)
				{
					var context = listener.GetContext();
					// Paths ending in ".ver" answer "5" and every other path gets the config
					// rewritten to version 5 with moveSpeed 12, a newer version than the bundled
					// 1.
					byte[] body = Encoding.UTF8.GetBytes(context.Request.Url.AbsolutePath.EndsWith(".ver") ? "5" : WithVersion(5, "12"));
					context.Response.OutputStream.Write(body, 0, body.Length);
					context.Response.Close();
				}
			}
			catch (HttpListenerException) { }
		});
		server.Start();
		// Overrides the closed port that GameTest sets, so the game's config requests reach this
		// server.
		Environment.SetEnvironmentVariable("GAME_CONFIG_URL", "http://127.0.0.1:" + port + "/gameparams.cfg");
		// The clock request reads the Date header that HttpListener sends with each answer.
		Environment.SetEnvironmentVariable("GAME_TIME_URL", "http://127.0.0.1:" + port + "/");
		try
		{
			StartGame();
		}
		finally
		{
			// Stopped in finally, so GetContext throws HttpListenerException and the server thread
			// ends even when StartGame fails; the Restart below then finds no server.
			listener.Stop();
		}
		Assert.Equal("5", GameConfigReader.BalanceVersion);
		Assert.Equal(12f, MITPlayer.instance.moveSpeed);
		Assert.Equal("5", PlayerPrefs.GetString(GameConfigReader.CONFIG_VERSION_KEY));
		Assert.True(Logged("Internet UTC:"));

		// The next start, with the server gone, takes the downloaded copy.
		Restart();
		Assert.Equal("5", GameConfigReader.BalanceVersion.Trim());
		Assert.Equal(12f, MITPlayer.instance.moveSpeed);
	}

	[Fact]
	public void NewerCachedConfigWinsOverBundledOne()
	{
		// A cached config of version 3 with its version recorded: 3 is newer than the bundled 1,
		// so moveSpeed is 14.
		File.WriteAllText(GameConfigReader.GetConfigFilePath(), WithVersion(3, "14"));
		PlayerPrefs.SetString(GameConfigReader.CONFIG_VERSION_KEY, "3");
		StartGame();
		Assert.Equal(14f, MITPlayer.instance.moveSpeed);

		// The file stays, but with its recorded version back at 1 it is no longer newer than the
		// bundled config, so the next start has moveSpeed 10 again.
		PlayerPrefs.SetString(GameConfigReader.CONFIG_VERSION_KEY, "1");
		Restart();
		Assert.Equal(10f, MITPlayer.instance.moveSpeed);
	}

	[Fact]
	public void TapsAndHoldsFireTheMainGunAndTheDpsLabelFollows()
	{
		StartGame();
		Assert.Equal("0", MITUI.instance.damageIndicator.text);
		Play("tap", "wait 0.1");
		Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<MITShell>());
		Play("wait 1", "hold 2");
		Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<MITShell>());
		Assert.NotEqual("0", MITUI.instance.damageIndicator.text);
		Play("hold 2"); // shells live 1 s, so these are the second hold's
		Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<MITShell>());
	}

	[Fact]
	public void DraggingSteersTheAircraftSideways()
	{
		StartGame();
		float x = MITPlayer.instance.model.position.x;
		// A drag from x 540 to 900 at the same height must move the model more than one unit
		// toward +x; the drag back to 100 must leave it more than one unit left of where it
		// started.
		Play("drag 540 900 900 900", "wait 1");
		Assert.True(MITPlayer.instance.model.position.x > x + 1f);
		Play("drag 540 900 100 900", "wait 1");
		Assert.True(MITPlayer.instance.model.position.x < x - 1f);

		// Another collider in front of the drag plane does not stop the steering.
		var front = new GameObject("Front");
		front.transform.position = MITPlayer.instance.transform.position + new Vector3(0f, 12f, -5f);
		front.AddComponent<BoxCollider>().size = new Vector3(200f, 200f, 0.1f);
		x = MITPlayer.instance.model.position.x;
		Play("drag 900 900 540 900", "wait 1");
		Assert.True(MITPlayer.instance.model.position.x < x - 1f);
	}

	[Fact]
	public void KillsPayGoldAndScoreAndAdvanceTheStage()
	{
		StartGame();
		Play("hold 20");
		Assert.True(Game.money.Value > 0);
		Assert.True(Game.score > 0);
		Assert.True(MITGameController.CurrentStage.num >= 2);
		Assert.Equal(MITGameController.CurrentStage.num.ToString(), MITUI.instance.commonProgressIndicator.textCurrentLevel.text);

		// The stage restored at the next start spawns from one loop, one spawn interval apart.
		Restart();
		var spawns = new System.Collections.Generic.List<float>();
		// Attached after the restart has already loaded, and every recorded gap is checked, so two
		// spawn loops running side by side would show up as short gaps.
		MITGameController.EnemySpawnEvent += e => spawns.Add(Time.time);
		Engine.Run(4f);
		Assert.True(spawns.Count >= 3);
		AssertSpawnedOneIntervalApart(spawns, spawns.Count);
	}

	[Fact]
	public void NewLocationPlaysItsTransitionThenSwitches()
	{
		StartGame();
		Game.ChangeStage(6, true, true);
		// An interstitial comes before the new location: the game and its sound pause until it ends.
		Assert.Equal(0f, Time.timeScale);
		Assert.False(MITSoundDispatcher.soundEnabled);
		Engine.Run(0.2f);
		Assert.Equal(1f, Time.timeScale);
		Assert.True(MITSoundDispatcher.soundEnabled);
		var transition = UnityEngine.Object.FindObjectsOfType<Lev_Transition>().Single();
		Assert.Equal("Transition_Loc_2(Clone)", transition.name);
		// While the transition plays, the old location stays current; it switches to 2 only once
		// the transition reports ready.
		Assert.Equal(1, Game.currentLocation);
		Engine.Run(1.5f);
		Assert.True(transition.isReady);
		Assert.Equal(2, Game.currentLocation);
		Assert.True(Game.locations[2].activeSelf);
		Assert.False(Game.locations[1].activeSelf);
	}

	[Fact]
	public void KilledBossMovesOnAndTimeoutDropsBackWithRetryAfterCooldown()
	{
		StartGame();
		Game.ChangeStage(5, true, true);
		Engine.Run(3f);
		Assert.True(MITGameController.CurrentStage.isBoss);
		Assert.NotNull(Game.boss);
		Assert.NotEmpty(MITUI.instance.bossButton.timerText.text);
		// Damage of 1e6 is more than the boss can take at this stage, so the kill moves the game
		// on to stage 6.
		Game.boss.ChangeHealth(new MITNumberValue(1e6), 0, false);
		Engine.Run(2f);
		Assert.Equal(6, MITGameController.CurrentStage.num);

		Game.ChangeStage(5, true, true);
		// Forty seconds with no damage lets the boss timer run out, and the game drops back one
		// stage, from 5 to 4.
		Engine.Run(40f);
		Assert.Equal(4, MITGameController.CurrentStage.num);
		Assert.True(MITUI.instance.bossButton.isWaitingCooldown || MITUI.instance.bossButton.button.interactable);
		Play("press BossButton");
		Assert.Equal(4, MITGameController.CurrentStage.num);
		// After ten more seconds the cooldown is over, so neither the cooldown text nor the boss
		// health shows, and the next press starts the boss fight at stage 5.
		Engine.Run(10f);
		var button = MITUI.instance.bossButton;
		Assert.False(button.cooldownText.gameObject.activeInHierarchy || button.bossHPText.gameObject.activeInHierarchy);
		Play("press BossButton", "wait 3");
		Assert.Equal(5, MITGameController.CurrentStage.num);
		Assert.True(button.bossHPText.gameObject.activeInHierarchy);
	}
}
