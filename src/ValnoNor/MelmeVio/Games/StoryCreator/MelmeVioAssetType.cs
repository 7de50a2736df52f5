namespace ValnoNor.MelmeVio.Games.StoryCreator
{
	/// <summary>
	/// The kinds of pack asset (one a group of the pack XML), and the subtypes of characters, bios and monster parts.
	/// Story files save an asset's type by its name here. Background (value 0) is the subtype of an asset whose pack XML
	/// names none.
	/// </summary>
	public enum MelmeVioAssetType
	{
		Background,
		ColouringIn,
		AllCharacters,
		Doctor,
		Companion,
		Monster,
		Prop,
		VisualEffect,
		SoundEffect,
		SpeechBubble,
		Biography,
		MonsterMakerParts,
		MonsterMakerCreations,
		Head,
		Torso,
		Arm,
		Leg,
		Misc
	}
}
