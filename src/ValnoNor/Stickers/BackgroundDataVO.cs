namespace ValnoNor.Stickers
{
	/// <summary>
	/// One background of the config's background list: its id and whether it can be used. The constructor takes the
	/// background's other values as its caller reads them; nothing reads them from here.
	/// </summary>
	public class BackgroundDataVO
	{
		public int id;
		public bool enabled;

		public BackgroundDataVO(int id, string name, bool enabled, float veryFar, float far, float close, float medium)
		{
			this.id = id;
			this.enabled = enabled;
		}
	}
}
