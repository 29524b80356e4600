/*
 * Builds an in-memory tree from a flat TreeDTO. Every node becomes a GwtTreeNode keyed by its
 * NodeId and carrying only that node's translations. Each link then attaches a child to its
 * parent's Children map. Links that name an unknown node on either side are skipped, and duplicate
 * NodeIds make ToDictionary throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ProMISe.Entities;
using ProMISe.Json;

namespace ProMISe
{
    public class Tree
    {
        public Tree(TreeDTO tree)
        {
            Version = tree.Version;
            Dictionary<int, GwtTreeNode> nodeMap = tree.TreeNodes.ToDictionary(n => n.NodeId, n => ConvertTreeNodeToGwtTreeNode(n, tree.TreeNodeTranslations));

            foreach (TreeLinkDTO linkNode in tree.LinkNodes)
            {
                int childId = linkNode.ChildId;
                int parentId = linkNode.ParentId;
                if (nodeMap.ContainsKey(parentId) && nodeMap.ContainsKey(linkNode.ChildId))
                {
                    GwtTreeNode parentNode = nodeMap[linkNode.ParentId];
                    GwtTreeNode childNode = nodeMap[childId];
                    // Keyed by child id, so a repeated link replaces the child instead of adding
                    // it twice.
                    parentNode.Children[childId] = childNode;
                }
            }

            AllNodesMap = nodeMap;
        }

        GwtTreeNode ConvertTreeNodeToGwtTreeNode(TreeNodeDTO treeNode, List<TreeNodeTranslationDTO> nodeTranslations)
        {
            return new GwtTreeNode(treeNode.NodeId, treeNode.DefaultName, treeNode.Description,
                treeNode.Active, treeNode.Object, nodeTranslations.Where(n => n.NodeId == treeNode.NodeId).ToList());
        }

        public Dictionary<int, GwtTreeNode> AllNodesMap { get; private set; }
        public int Version { get; private set; }
    }
}
