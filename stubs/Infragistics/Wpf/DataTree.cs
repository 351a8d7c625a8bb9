// Stands in for Infragistics' WPF data tree (Infragistics.Controls.Menus: XamDataTree and its nodes)
// and its base collection (Infragistics.Collections). WPF does not run here: these compile, bind,
// and build the nodes of the ItemsSource, the children of each from the property that the node
// layout's Key names.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Infragistics.Collections
{
    public class CollectionBase<T> : Collection<T> { }
}

namespace Infragistics.Controls.Menus
{
    public class TreeEditingSettings
    {
        public bool AllowEditing { get; set; }
    }

    public class TreeEditingSettingsOverride
    {
        public bool? AllowEditing { get; set; }
    }

    public class NodeLayout
    {
        /// <summary>The property of a data item that holds its children.</summary>
        public string Key { get; set; }
        public string TargetTypeName { get; set; }
        public string DisplayMemberPath { get; set; }
        public TreeEditingSettingsOverride EditingSettings { get; } = new TreeEditingSettingsOverride();
    }

    public class NodeLayoutCollection : ObservableCollection<NodeLayout> { }

    public class XamDataTreeNodesCollection : Infragistics.Collections.CollectionBase<XamDataTreeNode> { }

    public class XamDataTreeNodesManager
    {
        internal XamDataTreeNodesManager(XamDataTree tree, XamDataTreeNode parentNode)
        {
            Tree = tree;
            ParentNode = parentNode;
        }

        internal XamDataTree Tree { get; }
        public XamDataTreeNode ParentNode { get; }
    }

    public class XamDataTreeNodeDataContext
    {
        internal XamDataTreeNodeDataContext(XamDataTreeNode node) { Node = node; }
        public XamDataTreeNode Node { get; }
        public object Data => Node.Data;
    }

    public class XamDataTreeNode
    {
        XamDataTreeNodesCollection nodes;
        bool isSelected;

        public XamDataTreeNode(int index, XamDataTreeNodesManager manager, object data, bool isExpanded, NodeLayout layout)
        {
            Manager = manager;
            Data = data;
            IsExpanded = isExpanded;
            NodeLayout = layout;
            Control = new ContentControl { DataContext = new XamDataTreeNodeDataContext(this) };
        }

        public object Data { get; }
        public XamDataTreeNodesManager Manager { get; }
        public NodeLayout NodeLayout { get; }
        public Control Control { get; }
        public bool IsExpanded { get; set; }
        public bool IsEditing => Manager.Tree.NodeEnEdicion == this;
        public bool HasChildren => Nodes.Count > 0;

        public bool IsActive
        {
            get { return Manager.Tree.ActiveNode == this; }
            set { if (value) Manager.Tree.ActiveNode = this; else if (IsActive) Manager.Tree.ActiveNode = null; }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected == value) return;
                isSelected = value;
                Manager.Tree.SeleccionCambiada();
            }
        }

        /// <summary>The children: the items of the property that the layout's Key names.</summary>
        public XamDataTreeNodesCollection Nodes
        {
            get
            {
                if (nodes == null)
                {
                    nodes = new XamDataTreeNodesCollection();
                    string clave = NodeLayout?.Key;
                    if (Data != null && clave != null && TypeDescriptor.GetProperties(Data)[clave]?.GetValue(Data) is IEnumerable hijos)
                        Manager.Tree.Llenar(nodes, hijos, this);
                }
                return nodes;
            }
        }
    }

    public class ActiveNodeChangingEventArgs : EventArgs
    {
        public XamDataTreeNode OriginalActiveTreeNode { get; internal set; }
        public XamDataTreeNode NewActiveTreeNode { get; internal set; }
        public bool Cancel { get; set; }
    }

    public class ActiveNodeChangedEventArgs : EventArgs
    {
        public XamDataTreeNode OriginalActiveTreeNode { get; internal set; }
        public XamDataTreeNode NewActiveTreeNode { get; internal set; }
    }

    public class NodeEventArgs : EventArgs
    {
        public XamDataTreeNode Node { get; internal set; }
    }

    public class NodeSelectionEventArgs : EventArgs
    {
        public IList<XamDataTreeNode> CurrentSelectedNodes { get; internal set; }
    }

    public class TreeEditingNodeEventArgs : EventArgs
    {
        public XamDataTreeNode Node { get; internal set; }
        public FrameworkElement Editor { get; internal set; }
    }

    public class TreeExitEditingEventArgs : EventArgs
    {
        public XamDataTreeNode Node { get; internal set; }
        public bool EditingCanceled { get; internal set; }
        public bool Cancel { get; set; }
    }

    public class XamDataTree : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(IEnumerable), typeof(XamDataTree),
            new PropertyMetadata(null, (d, e) => ((XamDataTree)d).Reconstruir()));

        XamDataTreeNode activeNode;
        readonly XamDataTreeNodesCollection nodes = new XamDataTreeNodesCollection();

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public XamDataTreeNodesCollection Nodes => nodes;
        public NodeLayoutCollection GlobalNodeLayouts { get; } = new NodeLayoutCollection();
        public TreeEditingSettings EditingSettings { get; } = new TreeEditingSettings();
        internal XamDataTreeNode NodeEnEdicion { get; private set; }

        public event EventHandler<ActiveNodeChangingEventArgs> ActiveNodeChanging;
        public event EventHandler<ActiveNodeChangedEventArgs> ActiveNodeChanged;
        public event EventHandler<NodeSelectionEventArgs> SelectedNodesCollectionChanged;
        public event EventHandler<TreeEditingNodeEventArgs> NodeEnteredEditMode;
        public event EventHandler<TreeExitEditingEventArgs> NodeExitingEditMode;
        public event EventHandler<NodeEventArgs> NodeExitedEditMode;

        public XamDataTreeNode ActiveNode
        {
            get { return activeNode; }
            set
            {
                if (activeNode == value) return;
                var changing = new ActiveNodeChangingEventArgs { OriginalActiveTreeNode = activeNode, NewActiveTreeNode = value };
                ActiveNodeChanging?.Invoke(this, changing);
                if (changing.Cancel) return;
                XamDataTreeNode anterior = activeNode;
                activeNode = value;
                ActiveNodeChanged?.Invoke(this, new ActiveNodeChangedEventArgs { OriginalActiveTreeNode = anterior, NewActiveTreeNode = value });
            }
        }

        public object ActiveDataItem
        {
            get { return activeNode?.Data; }
            set { ActiveNode = value == null ? null : Todos(nodes).FirstOrDefault(n => Equals(n.Data, value)); }
        }

        /// <summary>The data items of the selected nodes; setting it selects the nodes of those items.</summary>
        public object[] SelectedDataItems
        {
            get { return Todos(nodes).Where(n => n.IsSelected).Select(n => n.Data).ToArray(); }
            set
            {
                foreach (XamDataTreeNode n in Todos(nodes))
                    n.IsSelected = value != null && value.Any(d => Equals(d, n.Data));
            }
        }

        public bool EnterEditMode(XamDataTreeNode node)
        {
            bool? permitido = node?.NodeLayout?.EditingSettings.AllowEditing;
            if (node == null || !(permitido ?? EditingSettings.AllowEditing)) return false;
            NodeEnEdicion = node;
            NodeEnteredEditMode?.Invoke(this, new TreeEditingNodeEventArgs { Node = node, Editor = node.Control });
            return true;
        }

        public bool ExitEditMode(bool cancel)
        {
            XamDataTreeNode node = NodeEnEdicion;
            if (node == null) return false;
            var saliendo = new TreeExitEditingEventArgs { Node = node, EditingCanceled = cancel };
            NodeExitingEditMode?.Invoke(this, saliendo);
            if (saliendo.Cancel) return false;
            NodeEnEdicion = null;
            NodeExitedEditMode?.Invoke(this, new NodeEventArgs { Node = node });
            return true;
        }

        internal void SeleccionCambiada()
        {
            SelectedNodesCollectionChanged?.Invoke(this, new NodeSelectionEventArgs { CurrentSelectedNodes = Todos(nodes).Where(n => n.IsSelected).ToList() });
        }

        internal void Llenar(XamDataTreeNodesCollection destino, IEnumerable datos, XamDataTreeNode padre)
        {
            var manager = new XamDataTreeNodesManager(this, padre);
            foreach (object d in datos)
            {
                NodeLayout layout = GlobalNodeLayouts.FirstOrDefault(l => l.TargetTypeName == d.GetType().Name)
                    ?? GlobalNodeLayouts.FirstOrDefault();
                destino.Add(new XamDataTreeNode(destino.Count, manager, d, false, layout));
            }
        }

        void Reconstruir()
        {
            activeNode = null;
            NodeEnEdicion = null;
            nodes.Clear();
            if (ItemsSource != null) Llenar(nodes, ItemsSource, null);
        }

        static IEnumerable<XamDataTreeNode> Todos(IEnumerable<XamDataTreeNode> nivel)
        {
            foreach (XamDataTreeNode n in nivel)
            {
                yield return n;
                foreach (XamDataTreeNode h in Todos(n.Nodes)) yield return h;
            }
        }
    }
}
