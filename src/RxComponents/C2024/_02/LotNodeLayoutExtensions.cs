using Blazor.Diagrams.Core.Geometry;

namespace JalveTec.RxComponents.C2024._02
{
/// <summary>
/// Lays diagram nodes out as a left-to-right tree, one column per depth and one row per leaf
/// branch.
/// </summary>
public static class LotNodeLayoutExtensions
{
/// <summary>좌 → 우 트리 (리프 행 번호)</summary>
public static void AutoLayout(
this CustomLotNode root,
int w = 180, int h = 80, int padX = 120, int padY = 100)
{
// One row counter shared through the whole walk by ref, so each branch starts below the rows
// already used.
int curRow = 0; // 전체 그래프 위치추적
Walk(root, 0, ref curRow, w, h, padX, padY);
}

private static void Walk(CustomLotNode n, int depth, ref int curRow,
int w, int h, int padX, int padY)
{
  // A hidden node takes its parent's column, and its children then use that column plus one, so a
  // hidden node does not leave a gap column.
  if(n.IsDisplay == false)
    depth--;

  // With the defaults, column 2 of row 1 lands at (600, 180): 2×(180+120) and 1×(80+100).
  n.Position = new Point(depth * (w + padX), curRow * (h + padY));

if (n.Items.Count == 1)
{
// 단일 드로어 — 같은 행·다음 열
Walk(n.Items[0], depth + 1, ref curRow, w, h, padX, padY);
}
else
{
// 분기(병렬) — 각 가지마다 자기 행
for (int i = 0; i < n.Items.Count; i++)
{
Walk(n.Items[i], depth + 1, ref curRow, w, h, padX, padY);
// The row moves on only between siblings, not after the last one, so a single chain stays on one
// row and the parent sits in line with its first child.
if (i < n.Items.Count - 1) curRow++;
}
}
  }
}
}
