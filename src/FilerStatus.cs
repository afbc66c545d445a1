namespace ZwXML
{
	/// <summary>
	/// Explicit values keep each status's integer code fixed even if members are reordered.
	/// </summary>
	public enum FilerStatus : int
	{
		Ok              = 0,
		InvalidFormat   = 1,
		InvalidArgument = 2,
		EncodingError   = 3,
		OutOfDiskSpace  = 4,
		UnknownError    = 5,
	}
}
