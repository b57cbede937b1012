/*
 * Turns a tree of CustomLotNode objects into a Blazor.Diagrams diagram. Build first runs
 * AutoLayout on the tree, then flattens it, gives visible nodes the ports they need, adds each
 * visible node, and links every visible node's right port to each visible child's left port with
 * an orthogonal router and a straight path. A node reached through several parents is added once.
 */
using System.Collections.Generic;
using System.Linq;

using Blazor.Diagrams.Core;
using Blazor.Diagrams.Core.Layers;
using Blazor.Diagrams.Core.Models;
using Blazor.Diagrams.Core.PathGenerators;
using Blazor.Diagrams.Core.Routers;

using JalveTec.RxComponents.C2024._02;

namespace JalveTec.RxComponents.C2024._02
{

    public static class DiagramBuilder
    {
        public static void Build(Diagram diagram, CustomLotNode root,
                                 int w = 180, int h = 80, int gapX = 70, int gapY = 70)
        {
            // 레이아웃-좌표
            LotNodeLayoutExtensions.AutoLayout(root, w, h, gapX, gapY);

            // 모든 노드 리스트
            var all = Flatten(root).Distinct().ToList();

            // 눈에 보이는 노드들
            var visibleNodes = all.Where(n => n.IsDisplay).ToList();
            foreach (var target in visibleNodes)
            {
                // A root has no parents, and All over an empty sequence is true, so the root gets
                // no left port.
                var targetParents = all.Where(p => p.Items.Contains(target));

                bool allParentsInvisible = targetParents.All(p => !p.IsDisplay);

                // The GetPort checks stop a second Build over the same nodes from adding duplicate
                // ports. A node with children gets a right port and a visible child of a visible
                // node gets a left port, so each link below finds both its ports.
                if (target.Items.Count > 0 && target.GetPort(PortAlignment.Right) is null)
                    target.AddPort(PortAlignment.Right);
                if (!allParentsInvisible && target.GetPort(PortAlignment.Left) is null)
                         target.AddPort(PortAlignment.Left);                   // ↖ 수신
                
                
            }

            // Node/Port/Link 추가
            foreach (var n in visibleNodes) diagram.Nodes.Add(n);

            foreach (var target in visibleNodes)
            {
                foreach (var child in target.Items.Where(c => c.IsDisplay))
                {
                    diagram.Links.Add(new LinkModel(target.GetPort(PortAlignment.Right),
                                                    child.GetPort(PortAlignment.Left))
                    {
                        Router = new OrthogonalRouter(),      // 직각
                        PathGenerator = new StraightPathGenerator() // 직선
                    });
                }
            }
        }

        /// <summary>
        /// Yields the node before its descendants, depth first; a shared child appears once per
        /// parent, which the Distinct call removes.
        /// </summary>
        private static IEnumerable<CustomLotNode> Flatten(CustomLotNode n)
        {
            yield return n;
            foreach (var c in n.Items.SelectMany(Flatten)) yield return c;
        }
    }


}
