using System;
using System.Collections.Generic;
using System.Linq;
using ProMISe.Entities;
using ProMISe.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ProMISe
{
    /// <summary>
    /// Picks a place in the service tree. A path is the node ids from the root down, joined by
    /// "/", and every selection starts with the user's access point.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TreePage : ContentPage
    {
        public delegate void TreePageApplyClickedDelegate(string path);
        public event TreePageApplyClickedDelegate OnTreePageApplyClicked;

        private readonly Context context;
        private Tree tree;
        private string selectedPath;
        private List<int> shownPath = new List<int>();

        public TreePage(Context context)
        {
            this.context = context;
            tree = context.Tree;
            BindingContext = new TreeViewModel(context);
            InitializeComponent();
            context.Translations.LanguageChanged += languageId => UpdateButtonTexts();
        }

        /// <summary>
        /// True only after Apply; Clear sets it back to false.
        /// </summary>
        public bool PathApplied { get; private set; }

        public string SelectedPath
        {
            get => selectedPath;
            set
            {
                selectedPath = value;
                ShowPath(ToIds(value));
            }
        }

        public void SetTree(Tree tree)
        {
            this.tree = tree;
            ShowPath(shownPath);
        }

        /// <summary>
        /// Selection back to the user's access point, not applied.
        /// </summary>
        public void Clear()
        {
            PathApplied = false;
            SelectedPath = context.AccessPoint;
        }

        /// <summary>
        /// Discards taps that were not applied.
        /// </summary>
        public void Reset()
        {
            ShowPath(ToIds(selectedPath));
        }

        public string GetAccessPointFullTextMultiLine()
        {
            return FullText(context.AccessPoint, Environment.NewLine);
        }

        /// <summary>
        /// The names along the selected path, or null when nothing is selected.
        /// </summary>
        public string GetFullTextSelectedPath()
        {
            return string.IsNullOrEmpty(selectedPath) ? null : FullText(selectedPath, " > ");
        }

        private string FullText(string path, string separator)
        {
            return string.Join(separator, Nodes(ToIds(path)).Select(node => node.GetName(LanguageId())));
        }

        private int LanguageId()
        {
            return context.Translations.GetLanguage()?.Id ?? 0;
        }

        private static List<int> ToIds(string path)
        {
            return string.IsNullOrEmpty(path)
                ? new List<int>()
                : path.Split('/').Select(int.Parse).ToList();
        }

        private IEnumerable<GwtTreeNode> Nodes(List<int> ids)
        {
            return ids.Where(id => tree.AllNodesMap.ContainsKey(id)).Select(id => tree.AllNodesMap[id]);
        }

        /// <summary>
        /// Shows the nodes of the path and, under them, the active children of the last one.
        /// </summary>
        private void ShowPath(List<int> ids)
        {
            shownPath = ids;
            SelectedLayout.Children.Clear();
            ChildrenLayout.Children.Clear();
            int accessPointLength = ToIds(context.AccessPoint).Count;
            List<GwtTreeNode> nodes = Nodes(ids).ToList();
            for (int i = 0; i < nodes.Count; i++)
            {
                // A tap on a selected node goes back to it, but never above the access point.
                int length = Math.Max(i + 1, accessPointLength);
                SelectedLayout.Children.Add(NodeButton(nodes[i], "TreeSelectedButtonColor", () => ShowPath(ids.Take(length).ToList())));
            }

            if (nodes.Count == 0)
            {
                return;
            }

            foreach (GwtTreeNode child in nodes.Last().Children.Select(entry => entry.Item1).Where(node => node.Active))
            {
                ChildrenLayout.Children.Add(NodeButton(child, "TreeAvailableButtonColor", () => ShowPath(ids.Append(child.Id).ToList())));
            }
        }

        private void UpdateButtonTexts()
        {
            foreach (TreeNodeButton button in SelectedLayout.Children.Concat(ChildrenLayout.Children).OfType<TreeNodeButton>())
            {
                button.UpdateText();
            }
        }

        private TreeNodeButton NodeButton(GwtTreeNode node, string colorKey, Action onClicked)
        {
            var button = new TreeNodeButton(context, node);
            button.SetDynamicResource(BackgroundColorProperty, colorKey);
            button.Clicked += (sender, e) => onClicked();
            return button;
        }

        private async void Apply_Clicked(object sender, EventArgs e)
        {
            selectedPath = string.Join("/", shownPath);
            PathApplied = true;
            OnTreePageApplyClicked?.Invoke(selectedPath);
            await Navigation.PopAsync();
        }

        private async void Cancel_Clicked(object sender, EventArgs e)
        {
            Reset();
            await Navigation.PopAsync();
        }
    }
}
