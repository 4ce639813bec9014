// The start's scene table: the scenes of My Cards, evolve, enhance and collections.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	static readonly Dictionary<string, Obj[]> Cards = new Dictionary<string, Obj[]>
	{
		{"DeckBuilder", new[]{ O("Script", typeof(DeckBuilder), typeof(TabSelecting), typeof(MyCardTutorial), typeof(OpenCardDetail), typeof(CardEvolutionDisplay), typeof(EnhanceStatusDisplay), typeof(DeckSorting)), O("Canvas", typeof(Canvas)), TopBar() }},
		{"CardCollections", new[]{ O("Script", typeof(CardCollectionsManager), typeof(CardCollectionTutorial), typeof(OpenCardDetail)), O("Canvas", new[]{ O("Background") }, typeof(Canvas)), TopBar() }},
		{"EvolveScreen", new[]{ O("Script", CardSlots("evolveCardInfo", "evolvingCardInfo", typeof(EvolveCardInfo)), typeof(EvolutionManager), typeof(EvolutionTutorial)), TopBar() }},
		{"EnhanceScreen", new[]{ O("Script", CardSlots("enhanceCardInfo", "enhancingCardInfo", typeof(EnhanceCardInfo)), typeof(EnhancementManager), typeof(EnhancementTutorial)), TopBar() }},
	};
}
