// Stand-in for glTFast's GltfAsset: loads the .glb at Url with SharpGLTF and adds the nodes of its
// default scene as child GameObjects named as the nodes (no meshes are drawn).
using System.Collections.Generic;
using SharpGLTF.Schema2;
using UnityEngine;

namespace GLTFast
{
    public class GltfAsset : MonoBehaviour
    {
        public string Url;

        void Start() => AddNodes(ModelRoot.Load(Url).DefaultScene.VisualChildren, transform);

        static void AddNodes(IEnumerable<Node> nodes, Transform parent)
        {
            foreach (Node node in nodes)
            {
                var child = new GameObject(node.Name);
                child.transform.SetParent(parent, false);
                AddNodes(node.VisualChildren, child.transform);
            }
        }
    }
}
