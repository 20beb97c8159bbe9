namespace CommonNet.Interop
{
	/// <summary>
	/// COM HRESULT values returned by the MTP channel operations, with their Windows values.
	/// </summary>
	public enum HResult : int
	{
		S_OK = 0,
		E_Fail = unchecked((int)0x80004005)
	}
}
