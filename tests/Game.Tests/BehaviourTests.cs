using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Components that need only the engine's frame loop.
public class BehaviourTests : IDisposable
{
	public BehaviourTests() { EngineHost.Reset(); }
	public void Dispose() { EngineHost.Reset(); }

	// An object built inactive, so fields can be set before its components wake.
	internal static GameObject Obj(string name, Transform parent = null, params Type[] components)
	{
		// Only a root is deactivated. A child is parented with worldPositionStays false, so it
		// keeps its local transform, and it stays active itself, so it wakes once its parent's
		// hierarchy turns active.
		var go = new GameObject(name);
		if (parent != null) go.transform.SetParent(parent, false);
		else go.SetActive(false);
		foreach (Type t in components) go.AddComponent(t);
		return go;
	}

	static void Frames(float seconds, int frames = 1)
	{
		// Splits the time evenly: Frames(1f, 10) moves the clock 0.1 s and then runs one step, ten
		// times, so per-frame logic sees ten deltas of 0.1 s rather than one of 1 s.
		for (int i = 0; i < frames; i++) { EngineHost.FastForward(seconds / frames); EngineHost.Step(); }
	}

	[Fact]
	public void LoadingOverlayPulsesUntilLockedThenHoldsTheLockMessage()
	{
		GameObject go = Obj("Loading", null, typeof(Image));
		Text text = Obj("text", go.transform, typeof(Text)).GetComponent<Text>();
		var load = go.AddComponent<LoadingScript>();
		load.loadText = "Loading";
		load.loadingTextColor = Color.white;
		// The root is activated only after loadText and loadingTextColor are set, so the script
		// sees them as it wakes.
		go.SetActive(true);
		EngineHost.Step();
		Image image = go.GetComponent<Image>();
		Assert.Equal("Loading", text.text);

		// LoadScreenOn is expected to set the panel's alpha to 0.5 at once. One 0.1 s frame then
		// lowers the alpha of both image and text to 0.45.
		load.LoadScreenOn();
		Assert.Equal(0.5f, image.color.a, 3);
		Frames(0.1f);
		Assert.Equal(0.45f, image.color.a, 3);
		Assert.Equal(0.45f, text.color.a, 3);

		// Once locked, the text and colours stay fixed: ten more 0.1 s frames leave the alpha at
		// 0.5, so the pulse has stopped. Turning the screen off then clears both colours.
		load.LockScreen("Please wait");
		EngineHost.Step();
		Assert.Equal(("Please wait", Color.black, new Color(0, 0, 0, 0.5f)), (text.text, text.color, image.color));
		Frames(1f, 10);
		Assert.Equal(0.5f, image.color.a, 3);

		load.LoadScreenOff();
		Assert.Equal((Color.clear, Color.clear), (image.color, text.color));
	}

	[Fact]
	public void DeckSortsVisibleCardsByTheStatTheIconOffers()
	{
		TabSelecting.currentScrollPanelName = "Character Scroll Panel";
		GameObject panel = Obj("Character Scroll Panel");
		int[][] stats = { new[] { 3, 7 }, new[] { 9, 1 }, new[] { 0, 8 }, new[] { 100, 100 }, new[] { 5, 2 } };
		for (int i = 0; i < stats.Length; i++)
		{
			GameObject card = Obj("c" + i, panel.transform);
			Obj("attack", card.transform, typeof(Text)).GetComponent<Text>().text = stats[i][0].ToString();
			Obj("health", card.transform, typeof(Text)).GetComponent<Text>().text = stats[i][1].ToString();
			// c2 shows no attack text and c3 is inactive as a whole. c3 holds the largest stats,
			// yet it is expected last in both orders, so inactive cards are left out of the sort.
			if (i == 2) card.transform.Find("attack").gameObject.SetActive(false);
			if (i == 3) card.SetActive(false);
		}
		panel.SetActive(true);
		GameObject sorterObj = Obj("Script", null, typeof(DeckSorting));
		sorterObj.SetActive(true);
		var sorter = sorterObj.GetComponent<DeckSorting>();
		Func<string> order = () => string.Join(",", Enumerable.Range(0, panel.transform.childCount).Select(i => panel.transform.GetChild(i).name));

		// With the attack icon hidden first, the first press sorts by attack, 9, 5, 3 and then c2,
		// and shows the attack icon. The second press sorts by health, 8, 7, 2, 1, and swaps the
		// icons back.
		sorter.attackIcon.SetActive(false);
		sorter.FilterByButton();
		Assert.Equal("c1,c4,c0,c2,c3", order());
		Assert.Equal((false, true, "attack"), (sorter.heartIcon.activeSelf, sorter.attackIcon.activeSelf, sorter.currentSortType));
		sorter.FilterByButton();
		Assert.Equal("c2,c0,c4,c1,c3", order());
		Assert.True(sorter.heartIcon.activeSelf && !sorter.attackIcon.activeSelf);
	}

	[Fact]
	public void TextSortingMovesTheRendererToItsLayer()
	{
		GameObject go = Obj("label", null, typeof(SpriteRenderer), typeof(TextMesh), typeof(TextSorting));
		var sorting = go.GetComponent<TextSorting>();
		// laryerOrder is the component's field as spelled. Both fields are set while the object is
		// inactive, and the Step after activation lets the component copy them onto the
		// SpriteRenderer.
		sorting.layerName = "Layer5";
		sorting.laryerOrder = 7;
		go.SetActive(true);
		EngineHost.Step();
		Assert.Equal(("Layer5", 7), (go.GetComponent<SpriteRenderer>().sortingLayerName, go.GetComponent<SpriteRenderer>().sortingOrder));
	}

	[Fact]
	public void SpriteAnimationStepsFramesAndStopsOrLoopsAtTheEnd()
	{
		GameObject go = Obj("anim", null, typeof(SpriteRenderer), typeof(AnimateComponent));
		var anim = go.GetComponent<AnimateComponent>();
		Sprite[] frames = { Resources.Load<Sprite>("f0"), Resources.Load<Sprite>("f1"), Resources.Load<Sprite>("f2") };
		anim.spriteList = frames;
		go.SetActive(true);
		EngineHost.Step();
		var sr = go.GetComponent<SpriteRenderer>();
		Assert.False(sr.enabled);

		anim.Play();
		Assert.True(sr.enabled);
		var shown = new System.Collections.Generic.List<Sprite>();
		// Each 0.25 s frame advances one sprite. Without looping, the fourth frame still shows f2
		// and isPlaying is false, so the last sprite is held.
		for (int i = 0; i < 4; i++) { Frames(0.25f); shown.Add(sr.sprite); }
		Assert.Equal(new[] { frames[0], frames[1], frames[2], frames[2] }, shown);
		Assert.False(anim.isPlaying);

		anim.loop = true;
		// With loop set, Restart and four frames run f0, f1 and f2, then wrap back to f0 while
		// still playing.
		anim.Restart();
		for (int i = 0; i < 4; i++) Frames(0.25f);
		Assert.Same(frames[0], sr.sprite);
		Assert.True(anim.isPlaying);
	}

	[Fact]
	public void YesNoDialogFadesInThenRunsOrDismissesItsAction()
	{
		GameObject go = Obj("YesNo", null, typeof(Image), typeof(YesNoButton));
		var dialog = go.GetComponent<YesNoButton>();
		dialog.panelColor = new Color(0, 0, 0, 0.6f);
		go.SetActive(true);
		// The dialog hides its own object as it wakes, so it stays hidden until CreateButton shows
		// it.
		Assert.False(go.activeSelf);

		int yes = 0;
		dialog.CreateButton("Spend 10 gold?", () => yes++);
		Assert.True(go.activeSelf);
		Assert.Equal("Spend 10 gold?", dialog.messageText.text);
		// Twenty frames of 0.05 s make one second of fade-in. After that both buttons accept
		// input, and the panel alpha has not passed panelColor's 0.6.
		Frames(1f, 20);
		Assert.True(dialog.YesButton.interactable && dialog.NoButton.interactable);
		Assert.True(go.GetComponent<Image>().color.a <= 0.6f);

		dialog.OnButtonPressYes();
		Assert.Equal(1, yes);
		Assert.True(dialog.loadScreen.gameObject.activeSelf);

		// After Yes has run the action once, No hides the dialog and disables both buttons without
		// running the action again.
		dialog.OnButtonPressNo();
		Assert.False(go.activeSelf || dialog.YesButton.interactable || dialog.NoButton.interactable);
		Assert.Equal(1, yes);
	}

	[Fact]
	public void InvalidSessionPanelRunsItsRestartOnceAndRaisesItsCanvas()
	{
		GameObject canvas = Obj("Canvas", null, typeof(Canvas));
		GameObject go = Obj("InvalidToken", canvas.transform, typeof(InvalidTokenPanel));
		canvas.SetActive(true);
		var panel = go.GetComponent<InvalidTokenPanel>();
		panel.Disable();
		// Disable has hidden the panel, so the button is searched with includeInactive. Single
		// also asserts that there is exactly one Button.
		Button restart = go.GetComponentsInChildren<Button>(true).Single();

		int restarts = 0;
		panel.Enable(() => restarts++);
		Assert.True(go.activeSelf);
		Assert.Equal(100, canvas.GetComponent<Canvas>().sortingOrder);
		restart.onClick.Invoke();
		Assert.Equal(1, restarts);
		Assert.False(go.activeSelf);

		// When the panel is enabled again without a callback, a click leaves the count at 1, so
		// the earlier callback does not carry over.
		panel.Enable();
		restart.onClick.Invoke();
		Assert.Equal(1, restarts);
	}

	[Fact]
	public void HourGlassTurnsHalfWayThenDrainsItsSpritesTheWayItPoints()
	{
		GameObject go = Obj("HourGlass", null, typeof(Image), typeof(HourGlassScript));
		Sprite[] sand = { Resources.Load<Sprite>("s0"), Resources.Load<Sprite>("s1"), Resources.Load<Sprite>("s2") };
		go.GetComponent<HourGlassScript>().hourGlassSprites = sand;
		go.SetActive(true);
		EngineHost.Step();
		Image img = go.GetComponent<Image>();
		Frames(1f);
		Assert.Null(img.sprite);
		// eulerAngles.z lies in 0..360, so Math.Min accepts a turn of about 100 degrees in either
		// direction.
		float z = go.transform.rotation.eulerAngles.z;
		Assert.InRange(Math.Min(z, 360f - z), 95f, 105f);
		Frames(1f);
		Assert.Equal(180f, go.transform.rotation.eulerAngles.z, 2);
		// At 180 degrees the sprites run in reverse, s2, s1, s0, one every 0.1 s. s0 is still
		// shown after two more seconds, and the next 0.1 s shows s1.
		var shown = new System.Collections.Generic.List<Sprite> { img.sprite };
		for (int i = 0; i < 3; i++) { Frames(0.1f); shown.Add(img.sprite); }
		Frames(2f);
		shown.Add(img.sprite);
		Frames(0.1f);
		shown.Add(img.sprite);
		Assert.Equal(new[] { sand[2], sand[1], sand[0], sand[0], sand[0], sand[1] }, shown);
	}

	[Fact]
	public void TitleArrowBobsTowardsItsSideAndStartsOver()
	{
		GameObject go = Obj("titleLeftArrow");
		var arrow = go.AddComponent<ArrowMover>();
		go.SetActive(true);
		EngineHost.FastForward(0.5f);
		EngineHost.Step();
		Assert.True(arrow.isLeft);
		// steps counts the speed-sized moves needed to cover xOffset. Counting the first Step, the
		// loop leaves steps - 1 moves done, so x lies within one speed of -xOffset, with 0.0001
		// allowed for float error. The next Step sends the arrow back to the origin.
		int steps = (int)Math.Ceiling(arrow.xOffset / arrow.speed);
		for (int i = 2; i < steps; i++) EngineHost.Step();
		Assert.InRange(go.transform.position.x, -arrow.xOffset, -arrow.xOffset + arrow.speed + 0.0001f);
		EngineHost.Step();
		Assert.Equal(Vector3.zero, go.transform.position);
	}

	[Fact]
	public void EffectsMoveToTheirSortingLayersAndSpentParticlesGo()
	{
		GameObject sparks = Obj("sparks", null, typeof(ParticleSystem), typeof(SpriteRenderer), typeof(ParticleSortingFix));
		sparks.GetComponent<ParticleSortingFix>().setLayer("Layer3", 4);
		GameObject smoke = Obj("particleSmokeCardDrop(Clone)", null, typeof(ParticleSystem), typeof(SpriteRenderer), typeof(ParticleSortingFix));
		smoke.GetComponent<ParticleSortingFix>().selfDestruct = false;
		GameObject trail = Obj("trail", null, typeof(TrailRenderer), typeof(trailEffectLayerFix));
		foreach (GameObject g in new[] { sparks, smoke, trail }) g.SetActive(true);
		// One Step is enough here. sparks, moved to Layer3 by setLayer, has destroyed itself, and
		// Unity's == reports a destroyed object as null. smoke, named as a clone with selfDestruct
		// off, keeps Default and 0. The trail moves to Layer9.
		EngineHost.Step();
		Assert.True(sparks == null);
		Assert.Equal(("Default", 0), (smoke.GetComponent<SpriteRenderer>().sortingLayerName, smoke.GetComponent<SpriteRenderer>().sortingOrder));
		Assert.Equal(("Layer9", 0), (trail.GetComponent<TrailRenderer>().sortingLayerName, trail.GetComponent<TrailRenderer>().sortingOrder));

		GameObject kept = Obj("glow", null, typeof(ParticleSystem), typeof(SpriteRenderer), typeof(ParticleSortingFix));
		kept.GetComponent<ParticleSortingFix>().selfDestruct = false;
		kept.SetActive(true);
		EngineHost.Step();
		EngineHost.Step();
		Assert.False(kept == null);
		// This effect, named glow and with selfDestruct off, moves to Particles at order -1 and is
		// still alive after two steps.
		Assert.Equal(("Particles", -1), (kept.GetComponent<SpriteRenderer>().sortingLayerName, kept.GetComponent<SpriteRenderer>().sortingOrder));
	}
}
