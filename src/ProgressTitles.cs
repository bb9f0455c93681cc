/// <summary>
/// Callback signature that receives the new progress title as a string.
/// </summary>
public delegate void ProgressTitleChanged(string newTitle);
