using System.Collections.Generic;
using TaldaRio.UI.Extensions;
using UnityEngine;

/// Lays the active children out in a grid centred on this object, row by row (Columns per row, all in one row when 0).
/// Every cell is as big as the biggest child, plus Padding between cells.
public class GridLayout : MonoBehaviour
{
	public int Columns;
	public Vector2 Padding;

	private bool layoutPending;

	public void Layout()
	{
		layoutPending = false;
		var children = new List<Transform>();
		var cell = Vector2.zero;
		foreach (Transform child in transform)
		{
			if (!child.gameObject.activeSelf)
			{
				continue;
			}
			children.Add(child);
			var size = child.gameObject.GetMaxBounds().size;
			cell = new Vector2(Mathf.Max(cell.x, size.x), Mathf.Max(cell.y, size.y));
		}
		if (children.Count == 0)
		{
			return;
		}
		var scale = transform.lossyScale;
		var stepX = scale.x != 0f ? (cell.x + Padding.x) / scale.x : 0f;
		var stepY = scale.y != 0f ? (cell.y + Padding.y) / scale.y : 0f;
		var columns = Columns > 0 ? Columns : children.Count;
		var rows = (children.Count + columns - 1) / columns;
		for (var i = 0; i < children.Count; i++)
		{
			int row = i / columns, column = i % columns;
			var inRow = Mathf.Min(columns, children.Count - row * columns);
			var z = children[i].localPosition.z;
			children[i].localPosition = new Vector3((column - (inRow - 1) / 2f) * stepX, ((rows - 1) / 2f - row) * stepY, z);
		}
	}

	/// Lays out at the end of this frame (or of the first frame the grid is active again)
	public void LayoutLater()
	{
		layoutPending = true;
	}

	void LateUpdate()
	{
		if (layoutPending)
		{
			Layout();
		}
	}
}
