namespace Blocks.UI
{
    /// <summary>
    /// The lifecycle of a UI part: created once, opened and closed with its view, then destroyed.
    /// </summary>
    public interface IUIBehaviour
    {
        void OnCreate();
        void OnOpen();
        void OnClose();
        void OnDestroy();
    }
}
