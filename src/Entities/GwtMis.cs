/*
 * Holds the JSON shapes for a tree's nodes and parent-child links, and GwtTreeNode, an in-memory
 * node with ordered children and per-language names. GwtLinkNode records one edge by ids, and
 * AppTree carries a version together with the node and link arrays.
 */
using System.Collections.Generic;
using System.Linq;
using ProMISe.Custom;
using Newtonsoft.Json;
using ProMISe.Json;

namespace ProMISe.Entities
{
    internal class GwtLinkNode
    {
        [JsonProperty(PropertyName = "parentId")] public int ParentId { get; set; }
        [JsonProperty(PropertyName = "childId")] public int ChildId { get; set; }
    }

    internal class GwtMisNode
    {
        [JsonProperty(PropertyName = "id")] public int Id { get; set; }
        [JsonProperty(PropertyName = "text")] public string Text { get; set; }
        [JsonProperty(PropertyName = "description")] public string Description { get; set; }
    }

    internal class AppTree
    {
        [JsonProperty(PropertyName = "version")] public int Version { get; set; }
        [JsonProperty(PropertyName = "gwtMisNodes")]
        public GwtMisNode[] GwtMisNodes { get; set; }
        [JsonProperty(PropertyName = "gwtLinkNodes")]
        public GwtLinkNode[] GwtLinkNodes { get; set; }
        [JsonProperty(PropertyName = "accessPoint")] public string AccessPoint { get; set; }

         public LinkedHashMap<int, GwtTreeNode> AllNodesMap()
         {
            return null;
         }
    }

    public class GwtTreeNode
    {
        public int Id { get; set; }
        public int ParentId { get; set; }
        public string DefaultName { get; set; }
        /// <summary>
        /// LinkedHashMap keeps the children in insertion order, keyed by id.
        /// </summary>
        public LinkedHashMap<int, GwtTreeNode> Children { get; set; }
        public string Description { get; set; }
        public Dictionary<int, string> TreeNodeLanguagesMap { get; set; }
        public bool Active { get; set; }
        public bool Object { get; set; }

        /// <summary>
        /// Both path lists start empty for callers to fill.
        /// </summary>
        public List<string> paths = new List<string>();
        public List<LinkedList<int>> PathIds = new List<LinkedList<int>>();

        /// <summary>
        /// Children starts empty and ParentId is left at 0, so callers fill both. ToDictionary
        /// throws if two translations share a LanguageId, and it also throws on a null list.
        /// </summary>
        public GwtTreeNode(int id, string defaultName, string description, bool active, bool @object, List<TreeNodeTranslationDTO> nodeLanguages)
        {
            Id = id;
            DefaultName = defaultName;
            Description = description;
            Active = active;
            Object = @object;
            Children = new LinkedHashMap<int, GwtTreeNode>();
            TreeNodeLanguagesMap = nodeLanguages.ToDictionary(l => l.LanguageId, l => l.Name);
        }

        /// <summary>
        /// Falls back to DefaultName when the language has no entry or an empty one. With {1: "A",
        /// 2: ""}, GetName(1) gives "A", while GetName(2) and GetName(3) give DefaultName.
        /// </summary>
        public string GetName(int selectedLanguage)
        {
            if (TreeNodeLanguagesMap.ContainsKey(selectedLanguage) && TreeNodeLanguagesMap[selectedLanguage].Length != 0)
            {
                return TreeNodeLanguagesMap[selectedLanguage];
            }

            return DefaultName;
        }
    }
}
