namespace Fennelia.Networking
{
	public enum ConnectAuthenticationType
	{
		/// <summary>
		/// None (0) and Invalid (999) bracket the real platform values.
		/// </summary>
		None, // Do not use this explicitly, this is just to be able to break automatic serializing
		
		Xbox,
		Playstation5,

		Invalid = 999, //Do not use this explicitly, this is just to be able to break automatic serializing
	}
}
