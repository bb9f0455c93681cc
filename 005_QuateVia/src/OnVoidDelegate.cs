public delegate void OnVoidDelegate();
