// Test harness: each test boots the game (server stand-in, persistent objects, first scene) and drives it as the start's commands do.
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
	protected readonly GameServer.Server Server;

	protected GameTest(string firstScene = "ChooseAvatar", string playerId = null)
	{
		// The chat stand-in's hub (its clients and channel history) starts empty, as the server's store does.
		foreach (var f in typeof(ExitGames.Client.Photon.Chat.ChatClient).GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)) f.FieldType.GetMethod("Clear").Invoke(f.GetValue(null), null);
		Server = Boot.Start(firstScene, playerId);
	}

	public virtual void Dispose() { Boot.Stop(); EngineHost.Reset(); }

	protected static bool RunUntil(Func<bool> done, float timeoutSeconds = 20f) { return EngineHost.RunUntil(done, timeoutSeconds); }

	protected static bool StartupLoaded(float timeoutSeconds = 30f) { return RunUntil(() => ServerData.Instance != null && ServerData.Instance.allStartupDataLoaded, timeoutSeconds); }

	protected static void LoadScene(string name) { Commands.LoadScene(name); }

	protected static object Tap(string type, string method, params string[] args)
	{
		object result = Commands.Tap(type, method, args);
		EngineHost.RunFor(0.2f);
		return result;
	}

	protected static void Press(string name)
	{
		Commands.Press(name);
		EngineHost.RunFor(0.2f);
	}

	protected static List<string> Show() { return Commands.Show(); }

	protected static object Field(object o, string name) { return o.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(o); }
}
