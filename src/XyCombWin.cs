/// <summary>
/// Callback delegate that receives a single integer tag.
/// </summary>
public delegate void CallbackXyComb(int tag);
