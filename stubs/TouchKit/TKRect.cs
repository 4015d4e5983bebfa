// Stand-in for prime31's TouchKit: TKRect, a rectangle in screen pixels (origin bottom left)
// that limits where a recogniser starts tracking a touch.
using UnityEngine;

public struct TKRect
{
	public float x;
	public float y;
	public float width;
	public float height;

	public float xMin { get { return x; } }
	public float xMax { get { return x + width; } }
	public float yMin { get { return y; } }
	public float yMax { get { return y + height; } }

	public TKRect(float x, float y, float width, float height)
	{
		this.x = x;
		this.y = y;
		this.width = width;
		this.height = height;
	}

	public TKRect(float width, float height, Vector2 center)
	{
		this.width = width;
		this.height = height;
		this.x = center.x - width / 2f;
		this.y = center.y - height / 2f;
	}

	public bool contains(Vector2 point)
	{
		return point.x >= xMin && point.x <= xMax && point.y >= yMin && point.y <= yMax;
	}

	public override string ToString()
	{
		return string.Format("TKRect: x: {0}, y: {1}, w: {2}, h: {3}", x, y, width, height);
	}
}
