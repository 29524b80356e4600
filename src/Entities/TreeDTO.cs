using System.Collections.Generic;
using Newtonsoft.Json;
using ProMISe.Json;

namespace ProMISe.Entities
{
    /// <summary>
    /// Server payload describing the service tree. Nodes, links and translations are separate flat
    /// lists that are joined by id.
    /// </summary>
    public class TreeDTO
    {
        [JsonProperty(PropertyName = "version")] public int Version { get; set; }

        /// <summary>
        /// Root node of the tree, i.e., Project/Service visit
        /// </summary>
        [JsonProperty(PropertyName = "rootNodeId")] public int RootNodeId { get; set; }

        /// <summary>
        /// (Integer) If there were more root nodes, it may be necessary to print these root nodes in the tree.
        /// In this case, the id of the last root node should be indicated.
        /// </summary>
        [JsonProperty(PropertyName = "maxRootNodeId")] public int MaxRootNodeId { get; set; }

        /// <summary>
        /// A node's parent and child relations come only from LinkNodes, not from this list.
        /// </summary>
        [JsonProperty(PropertyName = "treeNodes")] public List<TreeNodeDTO> TreeNodes { get; set; }

        /// <summary>
        /// Contains Links to the children/nodes.
        /// The hierarchy from the TreeNode with parentID=MaxRootNodeId=rootNodeID, over the TreeNodeLinks with parentId=MaxRootNodeId, to the child (which is identified with the ID from the link) is the path to this node: 
        /// [      {                   
        ///             "childId": 19
        ///             "sort": null
        ///         },
        ///         {
        ///         "childId": 51,
        ///         "parentId": 19,
        ///         "sort": null
        ///        }
        /// </summary>
        [JsonProperty(PropertyName = "linkNodes")] public List<TreeLinkDTO> LinkNodes { get; set; }
        
        /// <summary>
        /// If, in this frame, a node was put down and later for some reason removed from the view, those nodes re-appear in this list.
        /// If, in this frame, a new node was added, this node is added to the UnusedNodesList.
        /// If a client is resend the complete tree, the unusedNodesList has to be set to empty.
        /// Of course, if the new Json of the tree now includes this node, it has to be used.
        /// So, before the new data is stored, the UnusedNodesList has top be cleared. 
        /// [  ]
        /// </summary>
        [JsonProperty(PropertyName = "unusedNodes")] public List<TreeNodeDTO> UnusedNodes { get; set; }
        
        /// <summary>
        /// Joined to nodes by id; one node can have a translation for each language.
        /// </summary>
        [JsonProperty(PropertyName = "treeNodeTranslations")] public List<TreeNodeTranslationDTO> TreeNodeTranslations { get; set; }
    }
}
