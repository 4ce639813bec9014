// The start's scene table: the scenes of ChooseAvatar, HomeScreen and the start menu.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	static readonly Dictionary<string, Obj[]> Home = new Dictionary<string, Obj[]>
	{
		{"MainMenu", new[]{ O("Script", typeof(MainMenu)) }},
		{"ChooseAvatar", new[]{ O("Script", typeof(ChooseAvatar)) }},
		{"TestScreen", new Obj[0]},
		{"HomeScreen", new[]{ O("Script", typeof(HomeScreenManager), typeof(OpenCardDetail)), O("Canvas", typeof(Canvas)), TopBar(), O("SettingsWindow", typeof(SettingsWindow)) }},
	};
}
