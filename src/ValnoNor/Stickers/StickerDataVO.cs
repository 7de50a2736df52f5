namespace ValnoNor.Stickers
{
	/// <summary>
	/// One sticker of the config's sticker list: its id, the sprite name it shows, its animation, whether the player
	/// has collected it, whether it can be won (a locked pack's stickers are not enabled) and its sticker type.
	/// </summary>
	public class StickerDataVO
	{
		public int id;
		public string name;
		public string anim;
		public bool collected;
		public bool enabled;
		public int type;

		public StickerDataVO(int id, string name, string anim, bool collected, bool enabled, int type)
		{
			this.id = id;
			this.name = name;
			this.anim = anim;
			this.collected = collected;
			this.enabled = enabled;
			this.type = type;
		}
	}
}
