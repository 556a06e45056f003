// Stand-in for WPF's System.Windows.Window, which Mono lacks: nothing runs in it.
namespace System.Windows
{
    /// <summary>
    /// Unlike WPF's Window, this has no members.
    /// </summary>
    public class Window
    {
    }
}
