// The start: does the engine's part of the first scene (persistent objects, server stand-in, scene loader).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Boot
{
	public static GameServer.Server Server;

	// playerId: the player this device played as before (kept in PlayerPrefs as the game keeps it); null for a new player.
	public static GameServer.Server Start(string firstScene = "ChooseAvatar", string playerId = null)
	{
		Stop();
		EngineHost.Reset();
		if (playerId != null) PlayerPrefs.SetString("playerObjectId", playerId);
		Server = GameServer.Server.Start(0);
		EngineHost.SceneNames = Values.scenes;
		EngineHost.SceneBuilder = Scenes.Build;
		EngineHost.SceneOnly = Scenes.InScene;

		// The scene's music object holds its one built-in clip; the others are downloaded later.
		GameObject music = Make("musicObj", typeof(AudioSource), typeof(GameMusic));
		music.GetComponent<GameMusic>().audioClips = new List<AudioClip> { Resources.Load<AudioClip>("Music/mainTitle") };
		music.SetActive(true);
		Make("soundObj", typeof(AudioSource), typeof(GameSound)).SetActive(true);

		GameObject rest = Make("RestAPI", typeof(RestAPI));
		Set(rest.GetComponent<RestAPI>(), "configServerUrl", Server.Url + "/config");
		Set(rest.GetComponent<RestAPI>(), "parseUrl", Server.Url);
		Set(rest.GetComponent<RestAPI>(), "backendService", "parse");
		rest.SetActive(true);
		Make("ServerData", typeof(ServerData)).SetActive(true);
		Make("PushBehaviors", typeof(PushBehaviors)).SetActive(true);

		SceneManager.LoadScene(firstScene);
		EngineHost.RunUntil(() => Application.loadedLevelName == firstScene, 10f);
		return Server;
	}

	public static void Stop()
	{
		if (Server != null) Server.Stop();
		Server = null;
	}

	// Built inactive so that fields set before activation are in place when Awake runs.
	static GameObject Make(string name, params Type[] components)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		foreach (Type t in components) go.AddComponent(t);
		UnityEngine.Object.DontDestroyOnLoad(go);
		return go;
	}

	static void Set(object target, string field, object value)
	{
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
	}
}
