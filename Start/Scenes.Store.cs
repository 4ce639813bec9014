// The start's scene table: the scenes of the Store.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	static readonly Dictionary<string, Obj[]> Store = new Dictionary<string, Obj[]>
	{
		{"Store", new[]{ O("Canvas", typeof(Canvas), typeof(Store_Canvas)), TopBar() }},
	};
}
