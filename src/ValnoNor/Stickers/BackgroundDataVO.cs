namespace ValnoNor.Stickers
{
	/// <summary>
	/// One background of the config's background list: its id, name, whether it can be used, the far and very far
	/// regions and the medium and close scales of the stickers placed on it.
	/// </summary>
	public class BackgroundDataVO
	{
		public int id;
		public string name;
		public bool enabled;
		public float veryFar;
		public float far;
		public float close;
		public float medium;

		public BackgroundDataVO(int id, string name, bool enabled, float veryFar, float far, float close, float medium)
		{
			this.id = id;
			this.name = name;
			this.enabled = enabled;
			this.veryFar = veryFar;
			this.far = far;
			this.close = close;
			this.medium = medium;
		}
	}
}
