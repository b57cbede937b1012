/*
 * A diagram node holding label/content pairs, child nodes in Items and an IsDisplay flag that
 * DiagramBuilder uses to leave nodes and their links out. Both constructors pass a null position;
 * AddData returns the node for chaining, and the indexer returns the first matching label's
 * content or an empty string.
 */
using Blazor.Diagrams.Core.Geometry;
using Blazor.Diagrams.Core.Models;
using System.Collections.Generic;
using System.Linq;
using JalveTec.RxComponents.C2024._02;

namespace JalveTec.RxComponents.C2024._02
{
    public class CustomLotNode : NodeModel
    {
        public List<DataPair> Data { get; set; } = new List<DataPair>();
        public List<CustomLotNode> Items { get; set; } = new List<CustomLotNode>();

        public bool IsDisplay { get; set; } = true;

        public CustomLotNode() : base((Point)null) { }

        public CustomLotNode(string title) : base((Point)null) => Title = title;

        public CustomLotNode AddData(string label, string content)
        {
            Data.Add(new DataPair(label, content));
            return this;
        }

        // props["WORK_TYPE"] 형태 지원
        public string this[string label] =>
            Data.FirstOrDefault(d => d.Label == label)?.Content ?? string.Empty;



    }
}
