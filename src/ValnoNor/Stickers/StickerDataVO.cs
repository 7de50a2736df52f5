namespace ValnoNor.Stickers
{
	/// <summary>
	/// One sticker of the config's sticker list: its id, the sprite name it shows, whether the player has collected
	/// it and whether it can be won (a locked pack's stickers are not enabled). The constructor takes the sticker's
	/// other values as its caller reads them; nothing reads them from here.
	/// </summary>
	public class StickerDataVO
	{
		public int id;
		public string name;
		public bool collected;
		public bool enabled;

		public StickerDataVO(int id, string name, string anim, bool collected, bool enabled, int type)
		{
			this.id = id;
			this.name = name;
			this.collected = collected;
			this.enabled = enabled;
		}
	}
}
