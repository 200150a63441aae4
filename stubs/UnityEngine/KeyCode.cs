// Stand-in for the Unity engine's KeyCode: the keys the plug-in's config and the host name.
namespace UnityEngine
{
    public enum KeyCode
    {
        None, Backspace, Return, Escape, Space, Comma, Period,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow, Home, End, PageUp, PageDown,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt
    }
}
