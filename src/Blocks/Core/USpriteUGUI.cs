using UnityEngine.UI;

namespace Blocks.Core
{
    /// <summary>
    /// A uGUI image component, drawn by uGUI like Image.
    /// </summary>
    public class USpriteUGUI : Image
    {
    }
}
