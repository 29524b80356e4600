using Xamarin.Forms;

using ProMISe.Entities;

namespace ProMISe
{
    /// <summary>
    /// A button that shows a tree node's name in the current translation language. On iOS it gets a
    /// light gray background and black text.
    /// </summary>
    public class TreeNodeButton : Button
    {
        private readonly GwtTreeNode treeNode;
        private readonly Context context;

        public TreeNodeButton(Context context, GwtTreeNode treeNode)
        {
            this.treeNode = treeNode;
            this.context = context;
            if (Device.RuntimePlatform == Device.iOS)
            {
                BackgroundColor = Color.LightGray;
                TextColor = Color.Black;
            }
            UpdateText();
        }

        /// <summary>
        /// Reads the language id anew on each call, so calling it again after a language change
        /// relabels the button.
        /// </summary>
        public void UpdateText()
        {
            Text = treeNode.GetName(this.context.Translations.GetLanguage().Id);
        }

        /// <summary>
        /// Lets code holding the button reach the node it was built with.
        /// </summary>
        public GwtTreeNode GetTreeNode()
        {
            return treeNode;
        }
    }
}
