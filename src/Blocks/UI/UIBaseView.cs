namespace Blocks.UI
{
    /// <summary>
    /// Base of every view; a view is a subclass named after its prefab.
    /// </summary>
    public abstract class UIBaseView : UIBehavior
    {
        /// <summary>
        /// Pushed on UIManager's stack when opened, so Back can return to the view below.
        /// </summary>
        public bool pushStack;

        public abstract void UpdateView();
    }
}
