namespace ValnoNor.Utils
{
	/// <summary>
	/// Names of the parameters that analytics events carry.
	/// </summary>
	public static class GAEvents
	{
		/// <summary>
		/// The asset chosen (its file).
		/// </summary>
		public const string PARAMETER_ITEM = "Item";

		/// <summary>
		/// The character whose poses are opened.
		/// </summary>
		public const string PARAMETER_POSE = "Pose";
	}
}
