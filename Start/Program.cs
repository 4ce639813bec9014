// The start program: boots the game, then runs frames while reading typed commands from standard input.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

public static class Program
{
	// Optional argument: the id of a player who played on this device before (e.g. p_rowan).
	public static int Main(string[] args)
	{
		Boot.Start("ChooseAvatar", args.Length > 0 ? args[0] : null);
		var lines = new BlockingCollection<string>();
		new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Add(l); lines.CompleteAdding(); }) { IsBackground = true }.Start();
		while (!EngineHost.QuitRequested)
		{
			string line;
			if (!lines.TryTake(out line))
			{
				if (lines.IsCompleted) break;
				// Idle frames are paced as every other, so a typed line's frame comes a frame's time after the one before.
				EngineHost.Tick();
				continue;
			}
			Console.WriteLine("> " + line);
			if (!Commands.Execute(line, Console.Out)) break;
			EngineHost.RunFor(0.2f);
		}
		Boot.Stop();
		return 0;
	}
}
